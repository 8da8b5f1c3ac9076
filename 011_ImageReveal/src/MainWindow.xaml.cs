/*
 * Runs a multi-player picture-guessing quiz on a touch table. A randomly chosen image is drawn on
 * a background canvas, and a grid of tile buttons is hidden one tile at a time as the team answers
 * questions correctly. The Loaded handler reads config.xml, GameImages.xml and Subjects.xml from
 * the application content folder and builds the per-seat controls, and the game-length buttons
 * build the tile grid. Touching a tile calls GetQuestion on the chosen subject file. CheckAnswer
 * evaluates the players' responses in GlobalVariables and continues, through a compliment callback
 * or a DispatcherTimer, to TeamSucceeded, TeamFailed, TeamFailedWithSolve or ImageSolved, which
 * reset the shared response state and pass the turn on. NewGameButton_Click restarts everything
 * through ResetGame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using mivaVel;
using System.Xml.XPath;
using System.Xml;
using System.IO;
using mivaVel.Controls;
using System.Windows.Threading;
using mivaVel.Table;
using mivaVel.Testing;
using System.Xml.Linq;
using Utilities = mivaVel.Table.Utilities;


namespace ImageReveal
{
    public partial class MainWindow : Window
    {
        // Application config filenames.
        private const string CONFIG_XML = "config.xml";

        // Application config mappings
        private const string TABLE_APPLICATION_ELEMENT = "TableApplication";
        /// <summary>
        /// Element and attribute names read by LoadInstructionsConfig through LINQ to XML. The
        /// intro sound is the first child of the sounds element whose Name attribute equals
        /// INTRODUCTION_ATTRIBUTE's text and that also carries a SoundFile attribute.
        /// </summary>
        private const string INSTRUCTIONS_ELEMENT = "Instructions";
        private const string SOUNDS_ELEMENT = "sounds";
        private const string SOUND_ELEMENT = "sound";
        private const string SOUND_NAME_ATTRIBUTE = "Name";
        private const string SOUND_FILE_ATTRIBUTE = "SoundFile";
        private const string INTRODUCTION_ATTRIBUTE = "Introduction";
        /// <summary>
        /// Message codes for SwitchQuestionWindowByType, which compares them with ==. Each value
        /// must stay distinct, and a code that matches none of them leaves every part of qw
        /// unchanged.
        /// </summary>
        private const int TEXT_QUESTION = 1;
        private const int IMAGE_QUESTION = 2;
        private const int SUCCESS_MSG = 3;
        private const int TRY_AGAIN_MSG = 4;
        private const int PICK_SUBJECT = 5;
        private const int IMAGE_ANSWER_1 = 6;
        private const int IMAGE_ANSWER_2 = 7;
        private const int IMAGE_ANSWER_3 = 8;
        private const int TEXT_ANSWER_1 = 9;
        private const int TEXT_ANSWER_2 = 10;
        private const int TEXT_ANSWER_3 = 11;
        /// <summary>
        /// Attribute names for per-question and per-answer audio, read in GetQuestion, SolveImage
        /// and SetAudioModeAndContent. The two text strings are spoken through
        /// TableManager.PlayAudio in Speak mode after a success or a failure, but only when the
        /// current question set an audio mode.
        /// </summary>
        private const string kAudioMode = "audioMode";
        private const string kAudioContent = "audioContent";
        private const string kComplimentText = "great job";
        private const string kTryAgainText = "please try again";
        private const int NUM_ANSWERS = 3;

        /// <summary>
        /// Subject question file opened by GetQuestion, relative to contentDir. SetSubject replaces
        /// it with "Subject" + id + ".xml" for the list item that was picked.
        /// </summary>
        private string selectedFile = "Subject1";
        /// <summary>
        /// A value of 1 selects the 2x3 grid and a threshold of 3 solved tiles for offering the
        /// solve-image controls. A value of 2 selects the 4x6 grid and a threshold of 12. The
        /// game-length handlers set it just before LoadSpots.
        /// </summary>
        private int gameComplexity = 2;
        /// <summary>
        /// Every SubjectQuestion answered correctly in this game. getQuestionId checks it so no
        /// question is asked twice, and TeamSucceeded counts the entries for the selected subject
        /// to tell when that subject has run out.
        /// </summary>
        private List<SubjectQuestion> subjectQuestionsUsed = new List<SubjectQuestion>();
        /// <summary>
        /// Sum of the Count attributes of every subject in Subjects.xml, active or not. Half of it,
        /// by integer division, is a second and possibly lower threshold for showing the
        /// solve-image controls.
        /// </summary>
        private int totalQuestionCount;
        /// <summary>
        /// Tile touched last. CheckAnswer hides it once the team answers its question correctly.
        /// </summary>
        private TouchButton selectedSquare;
        private double userOrient;
        private Logger logger;
        private string buttonUid = "";
        /// <summary>
        /// Id of the image chosen in LoadHiddenImage, drawn from 1 to the number of image elements.
        /// SolveImage looks up the same image element to get the answers for the final guess.
        /// </summary>
        private int selectedImage;
        /// <summary>
        /// True from SolveImage until the team's guess is evaluated. CheckAnswer uses it to decide
        /// whether the result ends the game or only concerns a tile.
        /// </summary>
        private bool solvingImage;
        /// <summary>
        /// Number of tiles built by LoadSpots, 6 or 24. When solvedSquares reaches it, the subject
        /// lists are collapsed and no further pick-subject prompt is shown.
        /// </summary>
        private int availableSpots = 0;
        /// <summary>
        /// Question count of the selected subject, parsed from the list item's Tag. Question
        /// numbers are drawn from 1 up to this value.
        /// </summary>
        private int questionCount = 16;
        /// <summary>
        /// Tiles answered correctly in this game. Only ResetGame sets it back to zero.
        /// </summary>
        private int solvedSquares;
        /// <summary>
        /// One-based position of the question element in the subject file, used directly as the
        /// XPath index.
        /// </summary>
        private int currentQuestionNo;
        /// <summary>
        /// A new timer is created for each failed attempt, and its own Tick handler stops it and
        /// clears this field, so it fires once.
        /// </summary>
        private DispatcherTimer msgCloseTimer;
        /// <summary>
        /// Created in LoadNotepads and shown by LoadNotePad. ResizeControls adds to their transform
        /// groups, so LoadNotepads has to run before it.
        /// </summary>
        private Notepad notepad1;
        private Notepad notepad2;
        private Notepad notepad3;
        private Notepad notepad4;
        /// <summary>
        /// One-based seat whose subject list is shown and toward which qw is turned: 0, 90, 180 or
        /// 270 degrees for seats 1 to 4. It advances after each correctly answered tile.
        /// </summary>
        private int currentPlayer = 1;
        /// <summary>
        /// Content folder ending in a backslash. Every XML and image path is built by string
        /// concatenation onto it.
        /// </summary>
        private string contentDir;
        /// <summary>
        /// Overwritten with the number of image elements in GameImages.xml when an image is loaded.
        /// </summary>
        private int NoOfImages = 3;
        /// <summary>
        /// Read from /TableApplication/AnswerOptions. A value of 1 selects shape brushes for the
        /// answer markers, and any other value, including the default 0, selects letter brushes.
        /// </summary>
        private int AnswerOptions;

        /// <summary>
        /// selectedSubjectIndex is the list position of the chosen subject, which is the same in
        /// all four lists because they are filled in the same order. selectedSubjectId and
        /// selectedQuestionId form the pair compared against subjectQuestionsUsed.
        /// </summary>
        private int selectedSubjectIndex, selectedSubjectId, selectedQuestionId;
        /// <summary>
        /// Number of active seats, capped at 4. It decides which per-seat controls are hidden and
        /// how many responses CheckAnswer waits for.
        /// </summary>
        private int totalLearners = 4;
        /// <summary>
        /// Set by getQuestionId. GetQuestion keeps drawing new numbers while it is true.
        /// </summary>
        private bool generatedQuestionNoUsed = false;
        /// <summary>
        /// Subject and question ids from the latest getQuestionId draw. TeamSucceeded adds it to
        /// subjectQuestionsUsed once that question is answered correctly.
        /// </summary>
        private SubjectQuestion sq;


        // Corner Button
        CornerDockPanel m_corner;
        /// <summary>
        /// Close button docked to the top-right corner. ResizeControls gives it the
        /// aspect-preserving scale factors.
        /// </summary>
        CornerCloseButton m_button;

        // effect and background along with values required to resize them
        TouchEffectCanvas m_effect;
        /// <summary>
        /// Image chosen by LoadHiddenImage. AdjustHiddenImage reads its pixel size.
        /// </summary>
        BitmapImage m_backgroundImage;
        /// <summary>
        /// Last window size reported by SizeChanged. ResizeControls and AdjustHiddenImage both read
        /// it, and it stays 0 by 0 until the first SizeChanged.
        /// </summary>
        Size m_lastSize = new Size(0, 0);
        /// <summary>
        /// LoadHiddenImage replaces this canvas with a new one on every load. The canvas from this
        /// initializer is only a placeholder until then.
        /// </summary>
        Canvas m_backgroundCanvas = new Canvas();

        /// <summary>
        /// Sets up the table framework, the effect canvas and the close button, then computes the
        /// content folder and the player count. All XML loading waits for the Loaded event.
        /// TableManager.Initialize is called before the other TableManager calls made here.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();

            // Subscribe to resizing events
            this.SizeChanged += MainWindow_SizeChanged;

            // Initialize the Table Manager
            TableManager.Initialize(this, MainCanvas);

            TableManager.SetFullScreen();

            // Set the size of the background image on the table
            Utilities.Display.SetBackgroundSize(1024, 768, false);

            // Create the effect canvas
            m_effect = new TouchEffectCanvas();
            // m_effect lives inside MainCanvas, so the scale that ResizeControls gives it combines
            // with MainCanvas's own stretch.
            MainCanvas.Children.Add(m_effect);

            // Create the CornerDockPanel
            m_corner = new CornerDockPanel();

            // Create the Close Button
            m_button = new CornerCloseButton();
            m_button.StartingDock = CornerDock.TopRightCorner;
            m_corner.Children.Add(m_button);

            // The corner panel is added to LayoutRoot rather than MainCanvas, and ResizeControls
            // scales the close button on its own.
            LayoutRoot.Children.Add(m_corner);

            // Computed once here. Every later file access builds on this value.
            contentDir = GetApplicationContentFolder();

            //Used to limit the number of players to 4.
            totalLearners = TableManager.TotalLearners;
            // Every per-seat control exists in four copies (AnswerButtons1 to 4, SubjectList1 to
            // 4, notepad1 to 4), so larger values are cut to 4. Zero or negative values pass
            // through unchanged and match no branch in ObjectsVisibilityBasedonPlayers, so nothing
            // is hidden for them.
            if (totalLearners >= 4)
            {
                totalLearners = 4;
            }
            // Config, image, subjects, notepads and layout are loaded in MainWindow_Loaded, once
            // the XAML elements exist.
            this.Loaded += new RoutedEventHandler(MainWindow_Loaded);
        }
        /// <summary>
        /// Whenever the window is resized, save the size and resize the hidden image.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void MainWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            m_lastSize.Width = e.NewSize.Width;
            m_lastSize.Height = e.NewSize.Height;

            // The hidden image is resized on every size change so it follows the window.
            AdjustHiddenImage();
        }

        /// <summary>
        /// Sizes the background canvas so the image fits inside the window minus a scaled margin on
        /// each side. It does nothing until LoadHiddenImage has set an image and a nonzero width
        /// has been recorded.
        /// </summary>
        private void AdjustHiddenImage()
        {
            if (m_backgroundImage != null && m_lastSize.Width > 0)
            {
                // The margins are given for a 1024x768 layout and scaled to the window. At
                // 1920x1080, xOffset = 1920/1024*78 = 146.25 and yOffset = 1080/768*96 = 135.
                double xOffset = (m_lastSize.Width / 1024) * 78;
                double yOffset = (m_lastSize.Height / 768) * 96;

                Point backgroundSize = new Point(m_backgroundImage.PixelWidth, m_backgroundImage.PixelHeight);
                // The available area removes the margin on both sides plus 15 more. At 1920x1080
                // that is 1920 - 292.5 - 15 = 1612.5 wide by 1080 - 270 - 15 = 795 high.
                Point windowSize = new Point(
                    m_lastSize.Width - 2 * xOffset + -15,
                    m_lastSize.Height - 2 * yOffset + -15);

                // ScalingHelper maps the image's pixel size into that area using the framework's
                // stretch-or-scale setting. The canvas size is the pixel size times the resulting
                // factors.
                Utilities.ScalingHelper helper = new Utilities.ScalingHelper(backgroundSize, windowSize, TableManager.StretchOrScale);

                m_backgroundCanvas.Width = m_backgroundImage.PixelWidth * helper.Scaling.X;
                m_backgroundCanvas.Height = m_backgroundImage.PixelHeight * helper.Scaling.Y;
            }
        }

        private string GetApplicationContentFolder()
        {
            // The folder name comes from Application.Current.ToString(), which for an Application
            // subclass is its full type name, cut at the last dot. For a type named Sample.App
            // this gives Sample. A string with no dot makes LastIndexOf return -1 and Substring
            // throw.
            string assemblyName = Application.Current.ToString().Substring(0, Application.Current.ToString().LastIndexOf('.'));
            return (TableManager.ContentDirectory + assemblyName + '\\');
        }

        /// <summary>
        /// The order matters. The logger comes first because the loaders' catch blocks use it.
        /// LoadApplicationConfig sets AnswerOptions before any question is built. LoadNotepads runs
        /// before ResizeControls, which dereferences notepad1 to notepad4. The instructions play
        /// last, after the layout is set.
        /// </summary>
        void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            logger = new Logger();
            LoadApplicationConfig();
            LoadHiddenImage();
            LoadSubjects();
            LoadNotepads();
            ObjectsVisibilityBasedonPlayers();
            ResizeControls();
            LoadInstructionsConfig();
        }

        /// <summary>
        /// Maps the 1024x768 design onto the current window. MainCanvas is stretched unevenly, and
        /// children that must keep their proportions get the helper's Recovery scale to undo that
        /// distortion. Each call appends quarterScale to several transform groups again, so
        /// repeated calls compound the scale.
        /// </summary>
        private void ResizeControls()
        {
            // AspectRatio<1 = portrait
            // AspectRatio>1 = landscape
            // AspectRatio=1 = square
            // aspectRatio = width/height
            Point controlResolution = new Point(1024, 768);
            // The centre of the design, (512, 384), is the pivot for both full-canvas transforms.
            Point controlCenter = new Point(controlResolution.X / 2, controlResolution.Y / 2);
            Point windowResolution = new Point(m_lastSize.Width, m_lastSize.Height);

            // 1ScaleTransform for stretch, 1ScaleTransform for scale.  
            // Thrice used, but stored only once.
            Utilities.ScalingHelper helper = new Utilities.ScalingHelper(controlResolution, windowResolution, TableManager.DisplayType.Stretch);
            // Both helpers work from the same pair of sizes. Stretch yields separate X and Y
            // factors, while Scale yields the aspect-preserving factors used for the close button
            // and for the centring offset.
            Utilities.ScalingHelper helperScale = new Utilities.ScalingHelper(controlResolution, windowResolution, TableManager.DisplayType.Scale);

            // Whole Canvas gets Stretch ScaleTransform
            ScaleTransform canvasStretch = new ScaleTransform(helper.Scaling.X, helper.Scaling.Y, controlCenter.X, controlCenter.Y);
            // Top 4 get a ScaleTransform
            ScaleTransform topScaling = new ScaleTransform(helperScale.Scaling.X, helperScale.Scaling.Y, controlCenter.X, controlCenter.Y);
            // Quarter  Scale ScaleTransform
            ScaleTransform quarterScale = new ScaleTransform(helper.Recovery.X, helper.Recovery.Y);

            // Now we must find projected center points to move the controls
            Point calccenter = canvasStretch.Transform(controlResolution);
            // Projecting the corner (1024, 768) through both transforms, each pivoted at (512,
            // 384), gives a point at 512 + s*512 on each axis. Half of the gap between the two
            // points becomes the centerer offset. For example, stretch X 1.875 against scale X
            // 1.40625 gives 512*0.46875 = 240, so the offset is 120.
            Point calctop = topScaling.Transform(controlResolution);

            // Translation for the scale won't line up with the expected location, so compensate in the Canvas
            TranslateTransform centerer = new TranslateTransform(Math.Abs(calccenter.X - calctop.X) / 2.0,
                Math.Abs(calccenter.Y - calctop.Y) / 2.0);

            // Everything inside MainCanvas inherits this stretch, so every child transform below
            // composes with it.
            MainCanvas.RenderTransform = canvasStretch;

            // The close button sits outside MainCanvas and takes the aspect-preserving factors
            // directly.
            m_button.SetScaleTransform(topScaling.ScaleX, topScaling.ScaleY);

            // Quarter Effect gets Scale and Reversion ScaleTransform
            m_effect.RenderTransform = quarterScale;

            #region all elements need custom scaling transform

            // Question Window needs only scale transform  (1/4 effect-3)
            qw.ScaleTransform.ScaleX = quarterScale.ScaleX;
            qw.ScaleTransform.ScaleY = quarterScale.ScaleY;

            // qw starts hidden. GetQuestion, SolveImage and DisplayMessage fade it in later.
            qw.Visibility = Visibility.Hidden;


            // Answer buttons need only scale transform (1/4 effect-1)
            AnswerButtons1.TransformGroup.Children.Add(quarterScale);
            // One ScaleTransform instance is shared by all these groups, so changing it later
            // would rescale every one of these controls together.
            AnswerButtons2.TransformGroup.Children.Add(quarterScale);
            AnswerButtons3.TransformGroup.Children.Add(quarterScale);
            AnswerButtons4.TransformGroup.Children.Add(quarterScale);

            // personalized rotations
            TransformGroup topGroup = new TransformGroup();
            // Each seat's group rotates first and scales second, so the recovery factors act along
            // screen axes after rotation. A control turned 90 degrees therefore has its own width
            // scaled by the Y factor.
            topGroup.Children.Add(quarterScale);

            TransformGroup leftGroup = new TransformGroup();
            // Seat rotations are 0 for seat 1 (topGroup), then 90, 180 and 270 for seats 2, 3 and
            // 4. These match the angles SetSubject, TeamSucceeded and TeamFailedWithSolve give to
            // qw.
            leftGroup.Children.Add(new RotateTransform(90));
            leftGroup.Children.Add(quarterScale);

            TransformGroup bottomGroup = new TransformGroup();
            bottomGroup.Children.Add(new RotateTransform(180));
            bottomGroup.Children.Add(quarterScale);

            TransformGroup rightGroup = new TransformGroup();
            rightGroup.Children.Add(new RotateTransform(270));
            rightGroup.Children.Add(quarterScale);

            TransformGroup centeredGroup = new TransformGroup();
            // Translate first, then scale, so the centring offset computed above is itself shrunk
            // or enlarged by the recovery factors.
            centeredGroup.Children.Add(centerer);
            centeredGroup.Children.Add(quarterScale);

            // Hiddenimage needs only scale (1/4 effect-2)
            InitalCanvas.RenderTransform = centeredGroup;

            // these get Rotation ScaleTransforms (1/4 effect-3)
            LoadNotePad1.RenderTransform = topGroup;
            LoadNotePad2.RenderTransform = leftGroup;
            LoadNotePad3.RenderTransform = bottomGroup;
            LoadNotePad4.RenderTransform = rightGroup;

            // following controls need custom scaling due to use of rotate\scale (1/4 effect-4)
            SolveImage1.RenderTransform = topGroup;
            SolveImage2.RenderTransform = leftGroup;
            SolveImage3.RenderTransform = bottomGroup;
            SolveImage4.RenderTransform = rightGroup;

            // Only two new-game buttons exist, at 0 and 180 degrees.
            NewGameButton1.RenderTransform = topGroup;
            NewGameButton2.RenderTransform = bottomGroup;

            SubjectList1.RenderTransform = topGroup;
            SubjectList2.RenderTransform = leftGroup;
            SubjectList3.RenderTransform = bottomGroup;
            SubjectList4.RenderTransform = rightGroup;

            // notepads are a special case because they are created at runtime (1/4 effect-5)
            notepad1.TransformGroup.Children.Add(quarterScale);
            notepad2.TransformGroup.Children.Add(quarterScale);
            notepad3.TransformGroup.Children.Add(quarterScale);
            notepad4.TransformGroup.Children.Add(quarterScale);
            #endregion
        }

        /// <summary>
        /// Picks an image at random from GameImages.xml, wraps it in a hidden background canvas and
        /// swaps that canvas into LayoutRoot in place of any earlier one. The draw assumes ids run
        /// from 1 to the element count. An id with no matching element makes SelectSingleNode
        /// return null, and the resulting exception is handled by the catch.
        /// </summary>
        private void LoadHiddenImage()
        {
            try
            {
                // The file is parsed again on every call; nothing is cached between games.
                XPathDocument answersDoc = new XPathDocument(contentDir + "GameImages.xml");
                XPathNavigator navigator = answersDoc.CreateNavigator();

                XmlNamespaceManager ns = new XmlNamespaceManager(navigator.NameTable);
                NoOfImages = navigator.Select("/images/image").Count;

                // NoOfImages + 1 is passed as the upper bound, so with three image elements the
                // draw covers ids 1 to 3 when the upper bound is exclusive. selectedImage then
                // stays fixed until the next load.
                selectedImage = GetRandomNumber(1, NoOfImages + 1);

                XPathNavigator answerNode = navigator.SelectSingleNode("/images/image[@id='" + selectedImage.ToString() + "']");
                // The path attribute is relative and is appended to contentDir.
                string imagefile = answerNode.GetAttribute("path", ns.DefaultNamespace);

                string image = contentDir + imagefile;

                // UriKind.Absolute needs contentDir to be an absolute path; otherwise the Uri
                // constructor throws and the catch takes over.
                m_backgroundImage = new BitmapImage(new Uri(image, UriKind.Absolute));

                ImageBrush ib = new ImageBrush();
                ib.ImageSource = m_backgroundImage;
                // Stretch.Fill makes the image cover exactly the canvas size set by
                // AdjustHiddenImage, whatever that size's aspect.
                ib.Stretch = Stretch.Fill;

                // Get rid of old background canvas, if applicable
                if (m_backgroundCanvas != null)
                {
                    // On a new game the previous canvas is removed first, so LayoutRoot holds a
                    // single background canvas.
                    LayoutRoot.Children.Remove(m_backgroundCanvas);
                }

                //Create background canvas and add to Window
                m_backgroundCanvas = new Canvas();
                m_backgroundCanvas.Background = ib;
                // It stays hidden until a game-length button is pressed, and NewGameButton_Click
                // hides it again.
                m_backgroundCanvas.Visibility = Visibility.Hidden;
                Canvas.SetZIndex(m_backgroundCanvas, -1000);
                // ZIndex -1000 keeps it under the other LayoutRoot children. It is sized right
                // after being added, since a SizeChanged that came before the image existed
                // returned early in AdjustHiddenImage.
                LayoutRoot.Children.Add(m_backgroundCanvas);

                // Size background appropriately
                AdjustHiddenImage();
                {
                    // Reports the chosen file to the framework's test manager.
                    var milestone = new Milestone("LoadHiddenImage");
                    milestone.Attach(new MilestoneProperty("Background-Image", imagefile));
                    TableManager.TestManager.ProcessMilestone(milestone);
                }
            }
            catch (Exception ex)
            {
                // Allow application bypass if missing image.
                if (!File.Exists(contentDir + "customization_placeholder_data_please_ignore.dat"))
                {
                    // The error is logged and shown only when the placeholder .dat file is absent
                    // from the content folder. When that file exists, the failure passes silently
                    // and the game goes on without an image.
                    logger.logException("Error loading hidden images. ", ex);
                    MessageBox.Show("This activity doesn't include a Hidden Image.", "Warning");
                }
            }
        }

        /// <summary>
        /// Sets the two bundled prompt sounds and reads AnswerOptions from config.xml. A missing
        /// AnswerOptions element makes SelectSingleNode return null, so the Value read throws and
        /// the catch runs. The sounds are assigned before that read, so they survive a missing
        /// setting but not a config file that fails to open.
        /// </summary>
        private void LoadApplicationConfig()
        {
            try
            {
                XPathDocument answersDoc = new XPathDocument(contentDir + CONFIG_XML);
                XPathNavigator navigator = answersDoc.CreateNavigator();
                XmlNamespaceManager ns = new XmlNamespaceManager(navigator.NameTable);

                // RelativeOrAbsolute lets these resolve against the application folder. SetSubject
                // and DisplayMessage rewind and play them.
                PickSubjectSound.Source = new Uri("Resources\\PickSubject.mp3", UriKind.RelativeOrAbsolute);
                PickSquareSound.Source = new Uri("Resources\\PickSquare.mp3", UriKind.RelativeOrAbsolute);

                /////// Get settings from application data ////////
                XPathNavigator ImageCellAnswerOptions = navigator.SelectSingleNode("/TableApplication/AnswerOptions");
                // Non-numeric text makes Convert.ToInt16 throw. AnswerOptions then keeps its
                // default of 0, which selects letter brushes.
                AnswerOptions = Convert.ToInt16(ImageCellAnswerOptions.Value);

            }
            catch (Exception ex)
            {
                if (File.Exists(contentDir + "customization_placeholder_data_please_ignore.dat"))
                {
                    // With the placeholder file present, a config failure collapses the whole
                    // MainCanvas instead of showing an error.
                    MainCanvas.Visibility = Visibility.Collapsed;
                }
                else
                {
                    logger.logException("Error loading config file", ex);
                    MessageBox.Show("An error has occurred while loading the application configuration. " + ex.Message, "Error");
                }
            }
        }

        /// <summary>
        /// Reads config.xml a second time, through LINQ to XML, to get the instruction text and the
        /// Introduction sound. It plays the instruction if either one is non-empty, then reports
        /// both values. A root element other than TableApplication leaves tableApp null and the
        /// next call throws. The catch only logs, so no message box appears for instruction
        /// problems.
        /// </summary>
        private void LoadInstructionsConfig()
        {
            try
            {
                string introAudio = string.Empty, introText = string.Empty;
                XDocument configDoc = XDocument.Load(contentDir + CONFIG_XML);
                XElement tableApp = configDoc.Element(TABLE_APPLICATION_ELEMENT);

                XElement instructionsElement = tableApp.Element(INSTRUCTIONS_ELEMENT);
                if (instructionsElement != null)
                {
                    // Value concatenates all text inside the element, including text in nested
                    // elements.
                    introText = instructionsElement.Value;
                }

                XElement soundsElement = tableApp.Element(SOUNDS_ELEMENT);
                if (soundsElement != null)
                {
                    IEnumerable<XElement> sounds = soundsElement.Elements();
                    // The loop stops at the first sound named Introduction that also has a
                    // SoundFile attribute. A matching Name without SoundFile is skipped and the
                    // search goes on.
                    foreach (XElement sound in sounds)
                    {
                        XAttribute nameAttribute = sound.Attribute(SOUND_NAME_ATTRIBUTE);
                        if (nameAttribute != null)
                        {
                            if (nameAttribute.Value == INTRODUCTION_ATTRIBUTE)
                            {
                                XAttribute fileAttribute = sound.Attribute(SOUND_FILE_ATTRIBUTE);
                                if (fileAttribute != null)
                                {
                                    introAudio = fileAttribute.Value;
                                    break;
                                }
                            }
                        }
                    }
                }

                if (introText != string.Empty || introAudio != string.Empty)
                {
                    // File mode is passed even when only text exists, in which case introAudio is
                    // empty.
                    TableManager.PlayInstruction(introText, mivaVel.Overlay.AudioMode.File, introAudio);
                }

                // The milestone is reported even when both values are empty.
                var milestone = new Milestone("LoadInstructionsConfig");
                milestone.Attach(new MilestoneProperty("Instruction-Test", introText));
                milestone.Attach(new MilestoneProperty("Instruction-Audio", introAudio));
                TableManager.TestManager.ProcessMilestone(milestone);
            }
            catch (Exception ex)
            {
                logger.logException("Error loading instructions from config file", ex);
            }
        }

        /// <summary>
        /// Hides the per-seat controls of unused seats. Seat 1 is never hidden. With two players
        /// seats 1 and 3 remain, the pair rotated 0 and 180 degrees; with three, seats 1 to 3
        /// remain; with four or any other count, nothing is hidden. It only hides and never shows,
        /// so ResetGame makes everything visible before calling it.
        /// </summary>
        private void ObjectsVisibilityBasedonPlayers()
        {
            if (totalLearners == 1)
            {
                AnswerButtons2.Visibility = Visibility.Hidden;
                AnswerButtons3.Visibility = Visibility.Hidden;
                AnswerButtons4.Visibility = Visibility.Hidden;
                LoadNotePad2.Visibility = Visibility.Hidden;
                LoadNotePad3.Visibility = Visibility.Hidden;
                LoadNotePad4.Visibility = Visibility.Hidden;
                SolveImage2.Visibility = Visibility.Hidden;
                SolveImage3.Visibility = Visibility.Hidden;
                SolveImage4.Visibility = Visibility.Hidden;
            }
            else if (totalLearners == 2)
            {
                AnswerButtons2.Visibility = Visibility.Hidden;
                AnswerButtons4.Visibility = Visibility.Hidden;
                LoadNotePad2.Visibility = Visibility.Hidden;
                LoadNotePad4.Visibility = Visibility.Hidden;
                SolveImage2.Visibility = Visibility.Hidden;
                SolveImage4.Visibility = Visibility.Hidden;
            }
            else if (totalLearners == 3)
            {
                AnswerButtons4.Visibility = Visibility.Hidden;
                LoadNotePad4.Visibility = Visibility.Hidden;
                SolveImage4.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Rebuilds ButtonsGrid as a 2x3 grid for complexity 1 or a 4x6 grid for complexity 2, with
        /// one TouchButton per cell wired to OnTouchButtonClick, and counts the buttons into
        /// availableSpots. Any other complexity leaves an empty grid and 0 spots.
        /// </summary>
        private void LoadSpots()
        {
            // Reset before the try, so if the build fails partway the count covers only the
            // buttons added before the exception.
            availableSpots = 0;

            try
            {
                int x = 0, y = 0;

                // Clearing children and definitions first lets ResetGame and the game-length
                // buttons call this again without leftover tiles or rows.
                ButtonsGrid.Children.Clear();
                ButtonsGrid.ColumnDefinitions.Clear();
                ButtonsGrid.RowDefinitions.Clear();
                if (gameComplexity == 1)
                {
                    //2 x 3 Grid
                    for (y = 0; y < 2; y++)
                    {
                        ButtonsGrid.RowDefinitions.Add(new RowDefinition());
                    }
                    for (x = 0; x < 3; x++)
                    {
                        ButtonsGrid.ColumnDefinitions.Add(new ColumnDefinition());
                    }
                }
                else if (gameComplexity == 2)
                {
                    //4 x 6 Grid
                    for (y = 0; y < 4; y++)
                    {
                        ButtonsGrid.RowDefinitions.Add(new RowDefinition());
                    }
                    for (x = 0; x < 6; x++)
                    {
                        ButtonsGrid.ColumnDefinitions.Add(new ColumnDefinition());
                    }
                }

                {
                    // The milestone is reported after the rows and columns exist but before any
                    // button is added.
                    var milestone = new Milestone("LoadSpots");
                    milestone.Attach(new MilestoneProperty("Game-Complexity", gameComplexity));
                    TableManager.TestManager.ProcessMilestone(milestone);
                }
                if (gameComplexity == 1)
                {
                    for (y = 0; y < 2; y++)
                    {
                        for (x = 0; x < 3; x++)
                        {
                            TouchButton button = new TouchButton();
                            Image image = new Image();
                            image.Source = new BitmapImage(new Uri("Resources\\tile1.jpg", UriKind.RelativeOrAbsolute));
                            // The ClearButton style comes from the application resources; the as
                            // cast gives null if that key holds something other than a Style.
                            button.Style = Application.Current.Resources["ClearButton"] as Style;
                            button.Content = image;
                            // Names are "Cell" + row + column, so row 1, column 2 gives Cell12.
                            // With at most 4 rows and 6 columns these names stay distinct.
                            button.Name = "Cell" + y + x;
                            // Release mode fires the click when the finger lifts rather than on
                            // touch-down.
                            button.ClickMode = ClickMode.Release;
                            button.Click += new RoutedEventHandler(OnTouchButtonClick);

                            Grid.SetRow(button, y);
                            Grid.SetColumn(button, x);
                            ButtonsGrid.Children.Add(button);

                            availableSpots++;
                        }
                    }
                }
                else if (gameComplexity == 2)
                {
                    for (y = 0; y < 4; y++)
                    {
                        for (x = 0; x < 6; x++)
                        {
                            TouchButton button = new TouchButton();
                            Image image = new Image();
                            // The large grid uses a different tile image from the small one; apart
                            // from that, each button is built the same way.
                            image.Source = new BitmapImage(new Uri("Resources\\tile2.jpg", UriKind.RelativeOrAbsolute));
                            button.Style = Application.Current.Resources["ClearButton"] as Style;
                            button.Content = image;
                            button.Name = "Cell" + y + x;
                            button.ClickMode = ClickMode.Release;                            
                            button.Click += new RoutedEventHandler(OnTouchButtonClick);

                            Grid.SetRow(button, y);
                            Grid.SetColumn(button, x);
                            ButtonsGrid.Children.Add(button);

                            availableSpots++;
                        }
                    }
                }                
            }
            catch (System.Exception ex)
            {
                logger.logException("Error loading grid spots. ", ex);
                MessageBox.Show("Error loading grid spots. " + ex.Message);
            }
        }

        /// <summary>
        /// Creates the four notepads on MainCanvas, each placed at its own edge and rotated toward
        /// its seat, and gives the matching AnswerButtons the same angle. The loop with an index
        /// switch runs each branch exactly once, in order. Only notepad1 gets an explicit width and
        /// height.
        /// </summary>
        private void LoadNotepads()
        {
            try
            {
                
                for (int i = 0; i < 4; i++)
                {
                    
                    if (i == 0)
                    {
                        notepad1 = new Notepad();
                        notepad1.Width = 244.75;
                        notepad1.Height = 330;
                        notepad1.Name = "Notepad1";
                        this.MainCanvas.Children.Add(notepad1);
                        // Positions are in MainCanvas's 1024x768 design units, which
                        // ResizeControls later stretches to the window.
                        Canvas.SetRight(notepad1, 40);
                        Canvas.SetBottom(notepad1, 0);
                        notepad1.Visibility = Visibility.Hidden;
                        // Setting each seat's answer-button angle alongside its notepad keeps both
                        // facing the same edge.
                        AnswerButtons1.RotateTransform.Angle = 0;
                    }
                    else if (i == 1)
                    {
                        notepad2 = new Notepad();
                        notepad2.Name = "Notepad2";
                        notepad2.RotateTransform.Angle = 90;
                        this.MainCanvas.Children.Add(notepad2);
                        Canvas.SetLeft(notepad2, 330);
                        Canvas.SetBottom(notepad2, -20);
                        notepad2.Visibility = Visibility.Hidden;
                        AnswerButtons2.RotateTransform.Angle = 90;
                    }
                    else if (i == 2)
                    {
                        notepad3 = new Notepad();
                        notepad3.Name = "Notepad3";
                        notepad3.RotateTransform.Angle = 180;
                        this.MainCanvas.Children.Add(notepad3);
                        Canvas.SetTop(notepad3, 330);
                        Canvas.SetLeft(notepad3, 290);
                        notepad3.Visibility = Visibility.Hidden;
                        AnswerButtons3.RotateTransform.Angle = 180;
                    }
                    else if (i == 3)
                    {
                        notepad4 = new Notepad();
                        notepad4.Name = "Notepad4";
                        notepad4.RotateTransform.Angle = 270;
                        this.MainCanvas.Children.Add(notepad4);
                        Canvas.SetRight(notepad4, 85.25);
                        Canvas.SetTop(notepad4, 300);
                        notepad4.Visibility = Visibility.Hidden;
                        AnswerButtons4.RotateTransform.Angle = 270;
                    }
                }
            }
            catch (System.Exception ex)
            {
                logger.logException("Error Loading Notepads.", ex);
                MessageBox.Show("Error loading notepads. " + ex.Message, "Error");
            }
        }
        /// <summary>
        /// Fills the four subject lists with identical items, one per subject whose Active
        /// attribute is exactly "true", and adds every subject's Count to totalQuestionCount. Each
        /// item's Tag is "Count;id", which SetSubject splits. Because all four lists get the same
        /// items in document order, one index names the same subject in each list, which
        /// TeamSucceeded relies on.
        /// </summary>
        private void LoadSubjects()
        {
            totalQuestionCount = 0;
            try
            {
                // Clearing stops a reload from ResetGame from duplicating items.
                SubjectList1.Items.Clear();
                SubjectList2.Items.Clear();
                SubjectList3.Items.Clear();
                SubjectList4.Items.Clear();
                XPathDocument answersDoc = new XPathDocument(contentDir + "Subjects.xml");
                XPathNavigator navigator = answersDoc.CreateNavigator();
                XmlNamespaceManager ns = new XmlNamespaceManager(navigator.NameTable);

                // "//subjects/subject" matches subject elements under a subjects element at any
                // depth.
                XPathNodeIterator navigate = navigator.Select("//subjects/subject", ns);
                XPathNavigator node = null;
                ListBoxItem item = null;
                // The used-question list is reset here as well, so reloading the subjects makes
                // every question available again.
                this.subjectQuestionsUsed = new List<SubjectQuestion>();
                while (navigate.MoveNext())
                {
                    node = navigate.Current;
                    // Every subject's Count is added, inactive ones included. A missing Count
                    // comes back as an empty string and Convert.ToInt32 throws, ending the load
                    // with only part of the items added.
                    totalQuestionCount = totalQuestionCount + Convert.ToInt32(node.GetAttribute("Count", ns.DefaultNamespace));
                    // The comparison is exact and case-sensitive, so "True" leaves the subject out
                    // of the lists even though its Count was already added.
                    if (node.GetAttribute("Active", ns.DefaultNamespace).ToString() == "true")
                    {
                        item = new ListBoxItem();
                        item.Style = (Style)this.FindResource("SubjectListItem_Style");//this is a style refer it at app.xaml
                        item.Width = 140;
                        item.Content = node.GetAttribute("Name", ns.DefaultNamespace);
                        // For example, Count 10 and id 2 give the Tag "10;2", so SetSubject opens
                        // Subject2.xml and draws question numbers 1 to 10.
                        item.Tag = node.GetAttribute("Count", ns.DefaultNamespace) + ";" + node.GetAttribute("id", ns.DefaultNamespace);
                        item.Foreground = Brushes.Gray;
                        // SubjectList2 is filled before SubjectList1, but since each list receives
                        // the same sequence the indices still line up.
                        SubjectList2.Items.Add(item);

                        item = new ListBoxItem();
                        item.Style = (Style)this.FindResource("SubjectListItem_Style");//this is a style refer it at app.xaml
                        item.Width = 140;
                        item.Content = node.GetAttribute("Name", ns.DefaultNamespace);
                        item.Tag = node.GetAttribute("Count", ns.DefaultNamespace) + ";" + node.GetAttribute("id", ns.DefaultNamespace);
                        item.Foreground = Brushes.Gray;
                        SubjectList1.Items.Add(item);

                        item = new ListBoxItem();
                        item.Style = (Style)this.FindResource("SubjectListItem_Style");//this is a style refer it at app.xaml
                        item.Width = 140;
                        item.Content = node.GetAttribute("Name", ns.DefaultNamespace);
                        item.Tag = node.GetAttribute("Count", ns.DefaultNamespace) + ";" + node.GetAttribute("id", ns.DefaultNamespace);
                        item.Foreground = Brushes.Gray;
                        SubjectList3.Items.Add(item);

                        item = new ListBoxItem();
                        item.Style = (Style)this.FindResource("SubjectListItem_Style");//this is a style refer it at app.xaml
                        item.Width = 140;
                        item.Content = node.GetAttribute("Name", ns.DefaultNamespace);
                        item.Tag = node.GetAttribute("Count", ns.DefaultNamespace) + ";" + node.GetAttribute("id", ns.DefaultNamespace);
                        item.Foreground = Brushes.Gray;
                        SubjectList4.Items.Add(item);
                    }
                }

                {
                    var milestone = new Milestone("LoadSubjects");
                    milestone.Attach(new MilestoneProperty("Question-Count", totalQuestionCount));
                    TableManager.TestManager.ProcessMilestone(milestone);
                }
            }
            catch (Exception ex)
            {
                logger.logException("Error Loading Subjects.", ex);
                MessageBox.Show("Error loading subjects. " + ex.Message, "Error");
            }
        }

        /// <summary>
        /// Handles a released tile. It records the tile, loads a fresh question for the current
        /// subject and swaps the subject lists for the answer buttons. It also shows the
        /// solve-image controls once enough tiles are done: 3 for complexity 1, 12 for complexity
        /// 2, or earlier at half of totalQuestionCount. With complexity 2 and 20 questions in
        /// total, the controls appear after 10 solved tiles.
        /// </summary>
        private void OnTouchButtonClick(object sender, RoutedEventArgs e)
        {            
            lock (this)
            {
                try
                {
                    selectedSquare = (TouchButton)sender;
                    this.buttonUid = selectedSquare.GetValue(UIElement.UidProperty).ToString();
                    // GetQuestion catches its own errors, so the containers below still switch
                    // even if no question loaded.
                    GetQuestion(userOrient);
                    this.SubjectButtonsContainer.Visibility = Visibility.Hidden;
                    this.AnswerButtonsContainer.Visibility = Visibility.Visible;

                    if (this.gameComplexity == 1)
                    {
                        if (this.solvedSquares >= 3 || this.solvedSquares >= totalQuestionCount / 2)
                        {
                            this.SolveImageContainer.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            this.SolveImageContainer.Visibility = Visibility.Collapsed;
                        }
                    }
                    else
                    {
                        if (this.solvedSquares >= 12 || this.solvedSquares >= totalQuestionCount / 2)
                        {
                            this.SolveImageContainer.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            this.SolveImageContainer.Visibility = Visibility.Collapsed;
                        }
                    }
                    // This button, even if masked, freezes controls
                    ButtonsGrid.IsEnabled = false;
                }
                catch (Exception ex)
                {
                    logger.logException("Error selecting a spot on the grid. ", ex);
                    MessageBox.Show("Error selecting a spot on the grid. " + ex.Message, "Error");
                }
            }
        }
        /// <summary>
        /// Draws one candidate question number from 1 to questionCount for the selected subject and
        /// sets generatedQuestionNoUsed when that subject and question pair is already in
        /// subjectQuestionsUsed. GetQuestion repeats the draw until an unused pair comes up, so at
        /// least one question of the subject must still be unused. TeamSucceeded disables a subject
        /// in the lists once all of its questions are used.
        /// </summary>
        private void getQuestionId()
        {
            // questionCount + 1 is passed as the upper bound, so with questionCount 10 the draw
            // covers 1 to 10 when the upper bound is exclusive.
            selectedQuestionId = GetRandomQuestionNo(1, questionCount + 1);
            sq = new SubjectQuestion();
            sq.subjectId = this.selectedSubjectId;
            sq.questionId = selectedQuestionId;
            if (subjectQuestionsUsed.Exists(FindQuestionInSubjectList))
            {
                generatedQuestionNoUsed = true;
            }
            else
            {
                generatedQuestionNoUsed = false;
            }
        }

        /// <summary>
        /// Predicate for List.Exists. Its parameter shadows the sq field, and it compares each
        /// entry with the selected id fields rather than with that field.
        /// </summary>
        private bool FindQuestionInSubjectList(SubjectQuestion sq)
        {
            if ((sq.questionId == this.selectedQuestionId) && (sq.subjectId == this.selectedSubjectId))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the image named by the given attribute, resolved against contentDir. When the
        /// conversion throws, the bundled Delete-icon image created up front is returned instead,
        /// so a bad path shows that icon rather than failing the question.
        /// </summary>
        private ImageSource TryLoadQuestionImage(XPathNavigator xn, XmlNamespaceManager ns, string nodename)
        {
            ImageSource img = new BitmapImage(new Uri("pack://application:,,,/Resources/Delete-icon.png", UriKind.RelativeOrAbsolute));
            try
            {
                string path = contentDir + xn.GetAttribute(nodename, ns.DefaultNamespace);
                var con = new ImageSourceConverter();
                // The as cast yields null if the converter returns some type other than
                // ImageSource.
                img = con.ConvertFromString(path) as ImageSource;
            }
            catch (Exception)
            {
            }
            return img;
        }

        /// <summary>
        /// Loads one unused question from the selected subject file and fills qw with it.
        /// ImageQuestion equal to "false" gives a text question; any other value, including a
        /// missing attribute (returned as an empty string), loads the Question attribute as an
        /// image. ImageAnsN equal to "true" shows answer N as an image from AnsN; any other value
        /// shows it as text. CorrectAnswer is stored in GlobalVariables for CheckAnswer.
        /// </summary>
        public void GetQuestion(double userOrient)
        {
            try
            {
                // Fresh arrays for every question keep answer audio from the previous question
                // from carrying over. They are filled only when the question element has children.
                GlobalVariables.audioContents = new string[3];
                GlobalVariables.audioModes = new mivaVel.Overlay.AudioMode[3];
                qw.AudioMode = mivaVel.Overlay.AudioMode.None;
                // The subject file is parsed again for every tile.
                XPathDocument answersDoc = new XPathDocument(contentDir + selectedFile);
                XPathNavigator navigator = answersDoc.CreateNavigator();
                XmlNamespaceManager ns = new XmlNamespaceManager(navigator.NameTable);
                do
                {
                    getQuestionId();
                }
                while (generatedQuestionNoUsed);
                currentQuestionNo = selectedQuestionId;

                // The index is positional, not an id match: question 3 means the third question
                // element under /questions.
                XPathNavigator qtn = navigator.SelectSingleNode("/questions/question[" + currentQuestionNo.ToString() + "]");
                string questionImage = qtn.GetAttribute("ImageQuestion", ns.DefaultNamespace);
                string choice1Image = qtn.GetAttribute("ImageAns1", ns.DefaultNamespace);
                string choice2Image = qtn.GetAttribute("ImageAns2", ns.DefaultNamespace);
                string choice3Image = qtn.GetAttribute("ImageAns3", ns.DefaultNamespace);
                string questionAudioMode = qtn.GetAttribute(kAudioMode, ns.DefaultNamespace);
                if (questionAudioMode != "")
                {
                    // Enum.Parse ignores case here, so "speak" and "Speak" both parse. An unknown
                    // name throws and is caught below.
                    qw.AudioMode = (mivaVel.Overlay.AudioMode)Enum.Parse(typeof(mivaVel.Overlay.AudioMode), questionAudioMode, true);
                    qw.AudioContent = qtn.GetAttribute(kAudioContent, ns.DefaultNamespace);
                }
                if (qw.AudioMode != mivaVel.Overlay.AudioMode.None)
                {
                    // Question audio starts as soon as it is read, before the window fades in.
                    TableManager.PlayAudio(qw.AudioMode, qw.AudioContent, null);
                }

                if ((questionImage == null) || questionImage.Equals("false"))
                {
                    SwitchQuestionWindowByType(TEXT_QUESTION);
                    qw.TextQuestion.Text = qtn.GetAttribute("Question", ns.DefaultNamespace);
                }
                else
                {
                    SwitchQuestionWindowByType(IMAGE_QUESTION);
                    qw.ImageQuestion.Source = TryLoadQuestionImage(qtn, ns, "Question");
                }
                if ((choice1Image == null) || choice1Image.Equals("true"))
                {
                    SwitchQuestionWindowByType(IMAGE_ANSWER_1);
                    qw.AnswerImageA.Source = TryLoadQuestionImage(qtn, ns, "Ans1");
                }
                else
                {
                    qw.AnswerA.Text = qtn.GetAttribute("Ans1", ns.DefaultNamespace);
                    SwitchQuestionWindowByType(TEXT_ANSWER_1);
                }
                if ((choice2Image == null) || choice2Image.Equals("true"))
                {
                    SwitchQuestionWindowByType(IMAGE_ANSWER_2);
                    qw.AnswerImageB.Source = TryLoadQuestionImage(qtn, ns, "Ans2");
                }
                else
                {
                    qw.AnswerB.Text = qtn.GetAttribute("Ans2", ns.DefaultNamespace);
                    SwitchQuestionWindowByType(TEXT_ANSWER_2);
                }
                if ((choice3Image == null) || choice3Image.Equals("true"))
                {
                    SwitchQuestionWindowByType(IMAGE_ANSWER_3);
                    qw.AnswerImageC.Source = TryLoadQuestionImage(qtn, ns, "Ans3");
                }
                else
                {
                    qw.AnswerC.Text = qtn.GetAttribute("Ans3", ns.DefaultNamespace);
                    SwitchQuestionWindowByType(TEXT_ANSWER_3);
                }
                // CheckAnswer compares each player's response with this value.
                GlobalVariables.correctAnswer = Convert.ToInt16(qtn.GetAttribute("CorrectAnswer", ns.DefaultNamespace));

                // qw fades from opacity 0 to 1 over one second.
                DoubleAnimation anim = new DoubleAnimation(0, 1, TimeSpan.FromMilliseconds(1000));
                qw.Opacity = 0;
                qw.Visibility = Visibility.Visible;
                qw.BeginAnimation(FrameworkElement.OpacityProperty, anim);

                // MoveToFirstChild moves qtn onto the question's first child node.
                // SetAudioModeAndContent reads that node as answer A and its next two siblings as
                // B and C.
                if (qtn.MoveToFirstChild())
                {
                    SetAudioModeAndContent(qtn, ns);
                }
                // Answer markers are reapplied for every question from AnswerOptions, which only
                // changes during loading.
                SetChoiceImages();
            }
            catch (Exception ex)
            {
                logger.logException("Error Getting Question.", ex);
                MessageBox.Show("Error Getting Question. " + ex.Message, "Error");
            }
        }

        /// <summary>
        /// Fills audioModes and audioContents for answers A, B and C from three consecutive sibling
        /// elements. A sibling without an audio mode leaves None. If the siblings run out,
        /// MoveToNext stays on the last node, so its values are read again.
        /// </summary>
        private void SetAudioModeAndContent(XPathNavigator navigator, XmlNamespaceManager ns)
        {
            string modeStr;
            for (int i = 0; i < 3; i++)
            {
                // audioContents[i] is written only when a mode is present, so a slot without a
                // mode keeps null from the fresh array.
                GlobalVariables.audioModes[i] = mivaVel.Overlay.AudioMode.None;
                modeStr = navigator.GetAttribute(kAudioMode, ns.DefaultNamespace);
                if (modeStr != "")
                {
                    GlobalVariables.audioModes[i] = (mivaVel.Overlay.AudioMode)Enum.Parse(typeof(mivaVel.Overlay.AudioMode), modeStr, true);
                    GlobalVariables.audioContents[i] = navigator.GetAttribute(kAudioContent, ns.DefaultNamespace);
                }
                navigator.MoveToNext();
            }
        }

        /// <summary>
        /// Chooses shape brushes when AnswerOptions is 1 and letter brushes otherwise, for all four
        /// seats' answer buttons and qw's option markers, including seats hidden for fewer players.
        /// A missing resource key makes FindResource throw, which ends GetQuestion in its catch.
        /// </summary>
        private void SetChoiceImages()
        {
            if (AnswerOptions == 1)
            {
                // Set images for shapes
                AnswerButtons1.AAnswer.Background = (ImageBrush)this.FindResource("AShape");
                AnswerButtons1.BAnswer.Background = (ImageBrush)this.FindResource("BShape");
                AnswerButtons1.CAnswer.Background = (ImageBrush)this.FindResource("CShape");

                AnswerButtons2.AAnswer.Background = (ImageBrush)this.FindResource("AShape");
                AnswerButtons2.BAnswer.Background = (ImageBrush)this.FindResource("BShape");
                AnswerButtons2.CAnswer.Background = (ImageBrush)this.FindResource("CShape");

                AnswerButtons3.AAnswer.Background = (ImageBrush)this.FindResource("AShape");
                AnswerButtons3.BAnswer.Background = (ImageBrush)this.FindResource("BShape");
                AnswerButtons3.CAnswer.Background = (ImageBrush)this.FindResource("CShape");

                AnswerButtons4.AAnswer.Background = (ImageBrush)this.FindResource("AShape");
                AnswerButtons4.BAnswer.Background = (ImageBrush)this.FindResource("BShape");
                AnswerButtons4.CAnswer.Background = (ImageBrush)this.FindResource("CShape");

                qw.AOption.Background = (ImageBrush)this.FindResource("AShapeOption");
                qw.BOption.Background = (ImageBrush)this.FindResource("BShapeOption");
                qw.COption.Background = (ImageBrush)this.FindResource("CShapeOption");

            }
            else
            {
                //Set images for letters 
                AnswerButtons1.AAnswer.Background = (ImageBrush)this.FindResource("ALetter");
                AnswerButtons1.BAnswer.Background = (ImageBrush)this.FindResource("BLetter");
                AnswerButtons1.CAnswer.Background = (ImageBrush)this.FindResource("CLetter");

                AnswerButtons2.AAnswer.Background = (ImageBrush)this.FindResource("ALetter");
                AnswerButtons2.BAnswer.Background = (ImageBrush)this.FindResource("BLetter");
                AnswerButtons2.CAnswer.Background = (ImageBrush)this.FindResource("CLetter");

                AnswerButtons3.AAnswer.Background = (ImageBrush)this.FindResource("ALetter");
                AnswerButtons3.BAnswer.Background = (ImageBrush)this.FindResource("BLetter");
                AnswerButtons3.CAnswer.Background = (ImageBrush)this.FindResource("CLetter");

                AnswerButtons4.AAnswer.Background = (ImageBrush)this.FindResource("ALetter");
                AnswerButtons4.BAnswer.Background = (ImageBrush)this.FindResource("BLetter");
                AnswerButtons4.CAnswer.Background = (ImageBrush)this.FindResource("CLetter");

                qw.AOption.Background = (ImageBrush)this.FindResource("AOption");
                qw.BOption.Background = (ImageBrush)this.FindResource("BOption");
                qw.COption.Background = (ImageBrush)this.FindResource("COption");
            }
        }

        /// <summary>
        /// Turns qw into the final guess about the hidden image. The question text is fixed; the
        /// three text answers and CorrectAnswer come from the image element chosen in
        /// LoadHiddenImage; solvingImage tells CheckAnswer that success ends the game. The tile
        /// grid stays disabled while the guess is open. Failures are only logged, with no message
        /// box.
        /// </summary>
        public void SolveImage(object sender, RoutedEventArgs e)
        {
            lock (this)
            {
                try
                {
                    GlobalVariables.audioModes = new mivaVel.Overlay.AudioMode[3];
                    GlobalVariables.audioContents = new string[3];
                    // Setting the text-question layout first hides any image question left from
                    // the last tile.
                    SwitchQuestionWindowByType(TEXT_QUESTION);
                    this.SubjectButtonsContainer.Visibility = Visibility.Hidden;
                    this.AnswerButtonsContainer.Visibility = Visibility.Visible;
                    // This button, even if masked, freezes controls
                    ButtonsGrid.IsEnabled = false;

                    XPathDocument answersDoc = new XPathDocument(contentDir + "GameImages.xml");
                    XPathNavigator navigator = answersDoc.CreateNavigator();
                    XmlNamespaceManager ns = new XmlNamespaceManager(navigator.NameTable);

                    // Uses the same selectedImage as LoadHiddenImage, so the answers belong to the
                    // image on the background canvas.
                    XPathNavigator answerNode = navigator.SelectSingleNode("/images/image[@id='" + selectedImage.ToString() + "']");

                    qw.TextQuestion.Text = "What do you think the image is?";
                    // All three answers are shown as text for the final guess.
                    SwitchQuestionWindowByType(TEXT_ANSWER_1);
                    SwitchQuestionWindowByType(TEXT_ANSWER_2);
                    SwitchQuestionWindowByType(TEXT_ANSWER_3);
                    qw.AnswerA.Text = answerNode.GetAttribute("Ans1", ns.DefaultNamespace);
                    qw.AnswerB.Text = answerNode.GetAttribute("Ans2", ns.DefaultNamespace);
                    qw.AnswerC.Text = answerNode.GetAttribute("Ans3", ns.DefaultNamespace);
                    GlobalVariables.correctAnswer = Convert.ToInt16(answerNode.GetAttribute("CorrectAnswer", ns.DefaultNamespace));
                    string questionAudioMode = answerNode.GetAttribute(kAudioMode, ns.DefaultNamespace);
                    // A missing audio mode gives None, which also turns off the spoken praise or
                    // try-again message in CheckAnswer for this guess.
                    if (questionAudioMode == "")
                    {
                        qw.AudioMode = mivaVel.Overlay.AudioMode.None;
                    }
                    else
                    {
                        qw.AudioMode = (mivaVel.Overlay.AudioMode)Enum.Parse(typeof(mivaVel.Overlay.AudioMode), questionAudioMode, true);
                        qw.AudioContent = answerNode.GetAttribute(kAudioContent, ns.DefaultNamespace);
                    }
                    if (qw.AudioMode != mivaVel.Overlay.AudioMode.None)
                    {
                        TableManager.PlayAudio(qw.AudioMode, qw.AudioContent);
                    }
                    // Answer audio comes from the image element's children, laid out the same way
                    // as for a question.
                    if (answerNode.MoveToFirstChild())
                    {
                        SetAudioModeAndContent(answerNode, ns);
                    }
                    DoubleAnimation anim = new DoubleAnimation(0, 1, TimeSpan.FromMilliseconds(1000));
                    qw.Opacity = 0;
                    qw.Visibility = Visibility.Visible;
                    qw.BeginAnimation(FrameworkElement.OpacityProperty, anim);
                    // Set only after every step above has succeeded, so an exception leaves
                    // solvingImage at its previous value.
                    solvingImage = true;

                }
                catch (Exception ex)
                {
                    logger.logException("Error Getting Question.", ex);
                }
            }
        }

        /// <summary>
        /// Closes the window and then shuts down the application.
        /// </summary>
        private void OnClose(object sender, EventArgs args)
        {
            Close();
            Application.Current.Shutdown();
        }

        private void OnLoaded(object sender, EventArgs args)
        {
        }

        private int GetRandomNumber(int min, int max)
        {
            // Draws from the shared TableManager.Random, passing both bounds through unchanged.
            return TableManager.Random.Next(min, max);
        }

        private int GetRandomQuestionNo(int min, int max)
        {
            int number = TableManager.Random.Next(min, max);
            return number;
        }

        /// <summary>
        /// Selection handler shared by all four subject lists. A real selection, with index 0 or
        /// more, turns qw toward the current player, re-enables the tile grid and takes the subject
        /// file, id and question count from the item's Tag. ResetSubjects sets SelectedIndex to -1,
        /// which raises this handler again; the index guard makes those calls do nothing.
        /// </summary>
        private void SetSubject(object sender, SelectionChangedEventArgs e)
        {
            lock (this)
            {
                ListBox senderList = (ListBox)sender;
                try
                {
                    if (senderList.SelectedIndex >= 0)
                    {
                        // The index rather than the item is kept, because TeamSucceeded uses it to
                        // reach the same subject in every list.
                        this.selectedSubjectIndex = senderList.SelectedIndex;
                        qw.Visibility = Visibility.Hidden;
                        qw.picksquare.Visibility = Visibility.Hidden;
                        // unfreeze controls
                        ButtonsGrid.IsEnabled = true;
                        // These angles match the seat rotations set up in ResizeControls.
                        if (this.currentPlayer == 1)
                        {
                            qw.RotateTransform.Angle = 0;
                        }
                        else if (this.currentPlayer == 2)
                        {
                            qw.RotateTransform.Angle = 90;
                        }
                        else if (this.currentPlayer == 3)
                        {
                            qw.RotateTransform.Angle = 180;
                        }
                        else if (this.currentPlayer == 4)
                        {
                            qw.RotateTransform.Angle = 270;
                        }
                        ListBoxItem SelectedListBoxItem = (ListBoxItem)senderList.SelectedItem;
                        string selectedData = SelectedListBoxItem.Tag.ToString();
                        // With the Tag "10;2" this gives Subject2.xml, selectedSubjectId 2 and
                        // questionCount 10. The file name uses the id text as written before it is
                        // parsed, so "02" opens Subject02.xml but gives the id 2.
                        this.selectedFile = "Subject" + selectedData.Split(';').ElementAt(1).ToString() + ".xml";
                        this.selectedSubjectId = Convert.ToInt16(selectedData.Split(';').ElementAt(1).ToString());
                        this.questionCount = Convert.ToInt16(selectedData.Split(';').ElementAt(0).ToString());
                        // Rewinding to zero lets the cue play from the start on every selection.
                        PickSquareSound.Position = new TimeSpan(0);
                        PickSquareSound.Play();
                    }
                }
                catch (Exception ex)
                {
                    logger.logException("Error Setting the Subject. ", ex);
                }
            }
        }

        /// <summary>
        /// Plays the pick-subject cue and shows the PICK_SUBJECT panel. The second animation on the
        /// same property replaces the first, and since it starts explicitly at 1 the net effect is
        /// a two-second fade from fully visible to transparent. qw stays Visible at opacity 0
        /// afterwards.
        /// </summary>
        private void DisplayMessage()
        {
            PickSubjectSound.Position = new TimeSpan(0);
            PickSubjectSound.Play();

            SwitchQuestionWindowByType(PICK_SUBJECT);
            DoubleAnimation anim = new DoubleAnimation(0, 1, TimeSpan.FromMilliseconds(1000));
            qw.Opacity = 0;
            qw.Visibility = Visibility.Visible;
            qw.BeginAnimation(FrameworkElement.OpacityProperty, anim);
            DoubleAnimation anim1 = new DoubleAnimation(1, 0, TimeSpan.FromMilliseconds(2000));
            qw.BeginAnimation(FrameworkElement.OpacityProperty, anim1);
        }

        /// <summary>
        /// Evaluates the team's responses in GlobalVariables each time the answer control's
        /// DataContext changes. A round is correct only when exactly totalLearners responses are in
        /// and every active seat's response equals correctAnswer. The active seats are 1 to 4 for
        /// four players, 1 to 3 for three, 1 and 3 for two, and seat 1 alone for one. Inactive
        /// seats' slots are first filled with the correct answer, so the later four-way mismatch
        /// test ignores them.
        /// </summary>
        private void CheckAnswer()
        {
            try
            {
                bool correctAnswers;
                lock (this)
                {
                    GlobalVariables.playersAnswers = GlobalVariables.playerRespond[0] + GlobalVariables.playerRespond[1] + GlobalVariables.playerRespond[2] + GlobalVariables.playerRespond[3];
                    correctAnswers = false;
                    if (this.totalLearners == 4)
                    {
                        // numberOfResponses must equal the player count exactly; more responses
                        // than players also fails this test.
                        if (GlobalVariables.numberOfResponses == 4 &&
                            GlobalVariables.playerRespond[0] == GlobalVariables.correctAnswer &&
                            GlobalVariables.playerRespond[1] == GlobalVariables.correctAnswer &&
                            GlobalVariables.playerRespond[2] == GlobalVariables.correctAnswer &&
                            GlobalVariables.playerRespond[3] == GlobalVariables.correctAnswer)
                        {
                            correctAnswers = true;
                        }
                    }
                    else if (this.totalLearners == 3)
                    {
                        GlobalVariables.playerRespond[3] = GlobalVariables.correctAnswer;
                        if (GlobalVariables.numberOfResponses == 3 &&
                            GlobalVariables.playerRespond[0] == GlobalVariables.correctAnswer &&
                            GlobalVariables.playerRespond[1] == GlobalVariables.correctAnswer &&
                            GlobalVariables.playerRespond[2] == GlobalVariables.correctAnswer)
                        {
                            correctAnswers = true;
                        }
                    }
                    else if (this.totalLearners == 2)
                    {
                        // With two players, slots 1 and 3 (seats 2 and 4) are filled, because the
                        // two-player layout uses the opposite seats 1 and 3.
                        GlobalVariables.playerRespond[1] = GlobalVariables.correctAnswer;
                        GlobalVariables.playerRespond[3] = GlobalVariables.correctAnswer;
                        if (GlobalVariables.numberOfResponses == 2 &&
                            GlobalVariables.playerRespond[0] == GlobalVariables.correctAnswer &&
                            GlobalVariables.playerRespond[2] == GlobalVariables.correctAnswer)
                        {
                            correctAnswers = true;
                        }
                    }
                    else if (this.totalLearners == 1)
                    {
                        GlobalVariables.playerRespond[1] = GlobalVariables.correctAnswer;
                        GlobalVariables.playerRespond[2] = GlobalVariables.correctAnswer;
                        GlobalVariables.playerRespond[3] = GlobalVariables.correctAnswer;
                        if (GlobalVariables.numberOfResponses == 1 &&
                            GlobalVariables.playerRespond[0] == GlobalVariables.correctAnswer)
                        {
                            correctAnswers = true;
                        }
                    }

                    {
                        // The verdict is reported on every call, including calls made while
                        // responses are still coming in.
                        var milestone = new Milestone("CheckAnswer");
                        milestone.Attach(new MilestoneProperty("Correct-Answers", correctAnswers));
                        TableManager.TestManager.ProcessMilestone(milestone);
                    }

                    // On success, a final guess ends the game through ImageSolved. Otherwise the
                    // tile is hidden, the turn advances and TeamSucceeded follows.
                    if (correctAnswers)
                    {
                        // unfreeze controls
                        ButtonsGrid.IsEnabled = true;
                        if (this.solvingImage)
                        {
                            // Clearing the grid removes every remaining tile at once.
                            this.ButtonsGrid.Children.Clear();
                            this.solvingImage = false;
                            SwitchQuestionWindowByType(SUCCESS_MSG);
                            // Response state is cleared here, before the callback, and again
                            // inside ImageSolved.
                            GlobalVariables.playersAnswers = 0;
                            GlobalVariables.numberOfResponses = 0;
                            GlobalVariables.playerRespond = new int[4];
                            try
                            {
                                // PlayCompliment receives the next step as a callback. If it
                                // throws, that step runs right away so the game still moves on.
                                TableManager.PlayCompliment(new Action(ImageSolved));
                            }
                            catch (Exception ex)
                            {
                                ImageSolved();
                                logger.logException("Error playing visual effort for solve image.", ex);
                            }
                        }
                        else
                        {
                            // Incremented before the threshold test so the tile just solved
                            // counts. With complexity 1, the third correct tile shows the
                            // solve-image controls.
                            solvedSquares++;
                            if (this.gameComplexity == 1)
                            {
                                if (this.solvedSquares >= 3 || this.solvedSquares >= totalQuestionCount / 2)
                                {
                                    this.SolveImageContainer.Visibility = Visibility.Visible;
                                }
                                else
                                {
                                    this.SolveImageContainer.Visibility = Visibility.Collapsed;
                                }
                            }
                            else
                            {
                                if (this.solvedSquares >= 12 || this.solvedSquares >= totalQuestionCount / 2)
                                {
                                    this.SolveImageContainer.Visibility = Visibility.Visible;
                                }
                                else
                                {
                                    this.SolveImageContainer.Visibility = Visibility.Collapsed;
                                }
                            }
                            // The button is hidden, not removed, so it keeps its grid cell until
                            // the grid is cleared by a solved guess or by LoadSpots.
                            this.selectedSquare.Visibility = Visibility.Hidden;
                            SwitchQuestionWindowByType(SUCCESS_MSG);
                            // Answer and solve controls are disabled and dimmed while the success
                            // message shows; TeamSucceeded enables them again.
                            this.AnswerButtonsContainer.IsEnabled = false;
                            this.SolveImageContainer.IsEnabled = false;
                            this.SolveImageContainer.Opacity = 0.25;
                            // freeze controls
                            ButtonsGrid.IsEnabled = false;

                            // Once every tile is solved, the subject lists are collapsed.
                            if (this.solvedSquares == this.availableSpots)
                            {
                                this.SubjectButtonsContainer.Visibility = Visibility.Collapsed;
                            }
                            GlobalVariables.playersAnswers = 0;
                            GlobalVariables.numberOfResponses = 0;
                            GlobalVariables.playerRespond = new int[4];
                            // Turn order: four players go 1, 2, 3, 4, 1; three players go 1, 2, 3,
                            // 1; two players step by 2, so seat 1 goes to 3 and seat 3 back to 1,
                            // matching the seats left visible; one player stays at seat 1.
                            if (this.totalLearners == 4)
                            {
                                if (this.currentPlayer == 4)
                                {
                                    this.currentPlayer = 1;
                                }
                                else
                                {
                                    this.currentPlayer = this.currentPlayer + 1;
                                }
                            }
                            else if (this.totalLearners == 3)
                            {
                                if (this.currentPlayer == 3)
                                {
                                    this.currentPlayer = 1;
                                }
                                else
                                {
                                    this.currentPlayer = this.currentPlayer + 1;
                                }
                            }
                            else if (this.totalLearners == 2)
                            {
                                if (this.currentPlayer == 3)
                                {
                                    this.currentPlayer = 1;
                                }
                                else
                                {
                                    this.currentPlayer = this.currentPlayer + 2;
                                }
                            }
                            else if (this.totalLearners == 1)
                            {
                                this.currentPlayer = 1;
                            }
                            try
                            {
                                TableManager.PlayCompliment(new Action(TeamSucceeded));
                            }
                            catch (Exception ex)
                            {
                                TeamSucceeded();
                                logger.logException("Error playing visual effect for check answer.", ex);
                            }
                            // Spoken praise follows only questions that set their own audio mode,
                            // because qw.AudioMode was taken from the question.
                            if (qw.AudioMode != mivaVel.Overlay.AudioMode.None)
                            {
                                TableManager.PlayAudio(mivaVel.Overlay.AudioMode.Speak, kComplimentText);
                            }
                        }
                    }
                    else
                    {
                        // Nothing happens until every active seat has responded; an incomplete set
                        // waits for the next call.
                        if (GlobalVariables.numberOfResponses == this.totalLearners)
                        {
                            // Inactive slots already hold the correct answer, so this test fails
                            // only because of an active seat's wrong answer.
                            if (GlobalVariables.playerRespond[0] != GlobalVariables.correctAnswer ||
                                GlobalVariables.playerRespond[1] != GlobalVariables.correctAnswer ||
                                GlobalVariables.playerRespond[2] != GlobalVariables.correctAnswer ||
                                GlobalVariables.playerRespond[3] != GlobalVariables.correctAnswer)
                            {
                                // A failed final guess closes the guess after 3 seconds through
                                // TeamFailedWithSolve. A failed tile question keeps the same
                                // question open, and TeamFailed turns qw toward another seat after
                                // 4 seconds without changing currentPlayer.
                                if (this.solvingImage)
                                {
                                    SwitchQuestionWindowByType(TRY_AGAIN_MSG);
                                    this.solvingImage = false;
                                    this.AnswerButtonsContainer.IsEnabled = false;
                                    this.SolveImageContainer.IsEnabled = false;
                                    this.SolveImageContainer.Opacity = 0.25;
                                    GlobalVariables.playersAnswers = 0;
                                    GlobalVariables.numberOfResponses = 0;
                                    GlobalVariables.playerRespond = new int[4];
                                    // A new timer is created for each failure; its handler stops
                                    // it and clears the field, so it fires once.
                                    msgCloseTimer = new DispatcherTimer();
                                    msgCloseTimer.Tick += new EventHandler(this.TeamFailedWithSolve);
                                    msgCloseTimer.Interval = new TimeSpan(0, 0, 3);
                                    msgCloseTimer.Start();
                                }
                                else
                                {
                                    SwitchQuestionWindowByType(TRY_AGAIN_MSG);
                                    this.AnswerButtonsContainer.IsEnabled = false;
                                    this.SolveImageContainer.IsEnabled = false;
                                    this.SolveImageContainer.Opacity = 0.25;
                                    GlobalVariables.playersAnswers = 0;
                                    GlobalVariables.numberOfResponses = 0;
                                    GlobalVariables.playerRespond = new int[4];
                                    msgCloseTimer = new DispatcherTimer();
                                    msgCloseTimer.Tick += new EventHandler(this.TeamFailed);
                                    msgCloseTimer.Interval = new TimeSpan(0, 0, 4);
                                    msgCloseTimer.Start();
                                }
                                if (qw.AudioMode != mivaVel.Overlay.AudioMode.None)
                                {
                                    TableManager.PlayAudio(mivaVel.Overlay.AudioMode.Speak, kTryAgainText);
                                }
                            }
                        }
                    }
                }
            }	// lock (this)
            catch (Exception ex)
            {
                logger.logException("Error checking the answer. ", ex);
            }
        }

        /// <summary>
        /// Predicate for FindAll that matches entries of the selected subject by subject id alone.
        /// </summary>
        private bool FindSelectedSubjectQuestions(SubjectQuestion sq)
        {
            if (sq.subjectId == this.selectedSubjectId)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Timer handler after a wrong tile answer. It clears the responses, re-enables and un-dims
        /// the answer and solve controls, restores qw's question layout and turns qw while the same
        /// question stays open. Two players add 180 degrees. Three players add 180 when
        /// currentPlayer is 3 and 90 otherwise. Four players add 90. The angle is never wrapped, so
        /// 270 + 90 gives 360, which looks the same as 0.
        /// </summary>
        private void TeamFailed(object sender, EventArgs e)
        {
            var milestone = new Milestone("TeamFailed");
            TableManager.TestManager.ProcessMilestone(milestone);

            GlobalVariables.playersAnswers = 0;
            GlobalVariables.numberOfResponses = 0;
            GlobalVariables.playerRespond = new int[4];
            this.AnswerButtonsContainer.IsEnabled = true;
            this.SolveImageContainer.IsEnabled = true;
            this.SolveImageContainer.Opacity = 1;
            ResetAnswerButtons();
            qw.questionbg.Visibility = Visibility.Visible;
            qw.QuestionGrid.Visibility = Visibility.Visible;
            qw.success.Visibility = Visibility.Hidden;
            qw.picksquare.Visibility = Visibility.Hidden;
            qw.tryagain.Visibility = Visibility.Hidden;
            if (this.totalLearners == 2)
            {
                qw.RotateTransform.Angle = qw.RotateTransform.Angle + 180;
            }
            else if (this.totalLearners == 3)
            {
                if (this.currentPlayer == 3)
                {
                    qw.RotateTransform.Angle = qw.RotateTransform.Angle + 180;
                }
                else
                {
                    qw.RotateTransform.Angle = qw.RotateTransform.Angle + 90;
                }
            }
            else if (this.totalLearners == 4)
            {
                qw.RotateTransform.Angle = qw.RotateTransform.Angle + 90;
            }
            // The timer is stopped before the field is cleared so it does not tick again.
            msgCloseTimer.Stop();
            msgCloseTimer = null;
        }

        /// <summary>
        /// Timer handler after a wrong final guess. Like TeamFailed, it clears the responses and
        /// restores the controls, but it closes qw, shows the subject lists again unless every tile
        /// is solved and hides the answer buttons. It then reapplies the solve-image threshold,
        /// turns qw back to the current player's seat and prompts for a subject if tiles remain.
        /// currentPlayer does not advance after a failed guess.
        /// </summary>
        private void TeamFailedWithSolve(object sender, EventArgs e)
        {
            var milestone = new Milestone("TeamFailedWithSolve");
            TableManager.TestManager.ProcessMilestone(milestone);

            GlobalVariables.playersAnswers = 0;
            GlobalVariables.numberOfResponses = 0;
            GlobalVariables.playerRespond = new int[4];
            this.AnswerButtonsContainer.IsEnabled = true;
            this.SolveImageContainer.IsEnabled = true;
            this.SolveImageContainer.Opacity = 1;
            ResetAnswerButtons();
            // Unlike TeamFailed, qw is collapsed, so the same guess is not shown again.
            this.qw.Visibility = Visibility.Collapsed;
            qw.questionbg.Visibility = Visibility.Visible;
            qw.QuestionGrid.Visibility = Visibility.Visible;
            qw.success.Visibility = Visibility.Hidden;
            qw.picksquare.Visibility = Visibility.Hidden;
            qw.tryagain.Visibility = Visibility.Hidden;
            // ResetSubjects shows the list of currentPlayer, which has not changed since the
            // guess.
            ResetSubjects();
            if (this.solvedSquares == this.availableSpots)
            {
                this.SubjectButtonsContainer.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.SubjectButtonsContainer.Visibility = Visibility.Visible;
            }
            this.AnswerButtonsContainer.Visibility = Visibility.Collapsed;
            if (this.gameComplexity == 1)
            {
                if (this.solvedSquares >= 3 || this.solvedSquares >= totalQuestionCount / 2)
                {
                    this.SolveImageContainer.Visibility = Visibility.Visible;
                }
                else
                {
                    this.SolveImageContainer.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                if (this.solvedSquares >= 12 || this.solvedSquares >= totalQuestionCount / 2)
                {
                    this.SolveImageContainer.Visibility = Visibility.Visible;
                }
                else
                {
                    this.SolveImageContainer.Visibility = Visibility.Collapsed;
                }
            }
            this.SolveImageContainer.IsEnabled = true;
            if (this.currentPlayer == 1)
            {
                qw.RotateTransform.Angle = 0;
            }
            else if (this.currentPlayer == 2)
            {
                qw.RotateTransform.Angle = 90;
            }
            else if (this.currentPlayer == 3)
            {
                qw.RotateTransform.Angle = 180;
            }
            else if (this.currentPlayer == 4)
            {
                qw.RotateTransform.Angle = 270;
            }
            if (this.solvedSquares < this.availableSpots)
            {
                this.DisplayMessage();
            }
            msgCloseTimer.Stop();
            msgCloseTimer = null;
        }

        /// <summary>
        /// Compliment callback after a correct tile answer. It records sq as used. When the
        /// selected subject's used count equals its questionCount, it colours that subject red and
        /// disables it at selectedSubjectIndex in all four lists. It then resets the round:
        /// responses cleared, controls enabled, qw closed, the new current player's subject list
        /// shown and qw turned toward that seat.
        /// </summary>
        private void TeamSucceeded()
        {
            var milestone = new Milestone("TeamSucceeded");
            TableManager.TestManager.ProcessMilestone(milestone);

            // sq still holds the pair drawn for the question just answered, since a new draw
            // happens only when a tile is touched.
            subjectQuestionsUsed.Add(sq);
            List<SubjectQuestion> sqTemp = this.subjectQuestionsUsed.FindAll(FindSelectedSubjectQuestions);
            // For example, a subject with Count 5 reaches sqTemp.Count 5 after its fifth correct
            // answer and is disabled, because getQuestionId would find no unused question left in
            // it.
            if (sqTemp.Count == this.questionCount)
            {
                // selectedSubjectIndex reaches the same subject in each list because LoadSubjects
                // fills them identically.
                ListBoxItem item = (ListBoxItem)SubjectList1.Items[this.selectedSubjectIndex];
                item.Foreground = Brushes.Red;
                item.IsEnabled = false;
                item = (ListBoxItem)SubjectList2.Items[this.selectedSubjectIndex];
                item.Foreground = Brushes.Red;
                item.IsEnabled = false;
                item = (ListBoxItem)SubjectList3.Items[this.selectedSubjectIndex];
                item.Foreground = Brushes.Red;
                item.IsEnabled = false;
                item = (ListBoxItem)SubjectList4.Items[this.selectedSubjectIndex];
                item.Foreground = Brushes.Red;
                item.IsEnabled = false;
            }
            GlobalVariables.playersAnswers = 0;
            GlobalVariables.numberOfResponses = 0;
            GlobalVariables.playerRespond = new int[4];
            this.AnswerButtonsContainer.IsEnabled = true;
            this.SolveImageContainer.IsEnabled = true;
            this.SolveImageContainer.Opacity = 1;
            ResetAnswerButtons();
            this.qw.Visibility = Visibility.Collapsed;
            qw.questionbg.Visibility = Visibility.Visible;
            qw.QuestionGrid.Visibility = Visibility.Visible;
            qw.success.Visibility = Visibility.Hidden;
            qw.picksquare.Visibility = Visibility.Hidden;
            qw.tryagain.Visibility = Visibility.Hidden;
            // currentPlayer has already advanced in CheckAnswer, so the next player's list is the
            // one shown.
            ResetSubjects();
            if (this.solvedSquares == this.availableSpots)
            {
                this.SubjectButtonsContainer.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.SubjectButtonsContainer.Visibility = Visibility.Visible;
            }
            this.AnswerButtonsContainer.Visibility = Visibility.Collapsed;
            if (this.gameComplexity == 1)
            {
                if (this.solvedSquares >= 3 || this.solvedSquares >= totalQuestionCount / 2)
                {
                    this.SolveImageContainer.Visibility = Visibility.Visible;
                }
                else
                {
                    this.SolveImageContainer.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                if (this.solvedSquares >= 12 || this.solvedSquares >= totalQuestionCount / 2)
                {
                    this.SolveImageContainer.Visibility = Visibility.Visible;
                }
                else
                {
                    this.SolveImageContainer.Visibility = Visibility.Collapsed;
                }
            }
            this.SolveImageContainer.IsEnabled = true;
            if (this.currentPlayer == 1)
            {
                qw.RotateTransform.Angle = 0;
            }
            else if (this.currentPlayer == 2)
            {
                qw.RotateTransform.Angle = 90;
            }
            else if (this.currentPlayer == 3)
            {
                qw.RotateTransform.Angle = 180;
            }
            else if (this.currentPlayer == 4)
            {
                qw.RotateTransform.Angle = 270;
            }
            // Once every tile is solved, no pick-subject prompt is shown.
            if (this.solvedSquares < this.availableSpots)
            {
                this.DisplayMessage();
            }
        }

        /// <summary>
        /// Compliment callback after a correct final guess. It fades in the new-game controls over
        /// one second, clears the responses, hides the subject, answer and solve containers and qw,
        /// and keeps the tile grid disabled until a new game is started.
        /// </summary>
        private void ImageSolved()
        {
            var milestone = new Milestone("ImageSolved");
            TableManager.TestManager.ProcessMilestone(milestone);

            DoubleAnimation anim = new DoubleAnimation(0, 1, TimeSpan.FromMilliseconds(1000));
            this.StartNewGameContainer.Opacity = 0;
            this.StartNewGameContainer.Visibility = Visibility.Visible;
            this.StartNewGameContainer.BeginAnimation(FrameworkElement.OpacityProperty, anim);
            GlobalVariables.playersAnswers = 0;
            GlobalVariables.numberOfResponses = 0;
            GlobalVariables.playerRespond = new int[4];
            ResetAnswerButtons();
            ResetSubjects();
            this.SubjectButtonsContainer.Visibility = Visibility.Collapsed;
            this.AnswerButtonsContainer.Visibility = Visibility.Collapsed;
            this.SolveImageContainer.Visibility = Visibility.Collapsed;
            qw.questionbg.Visibility = Visibility.Visible;
            qw.QuestionGrid.Visibility = Visibility.Visible;
            qw.success.Visibility = Visibility.Hidden;
            qw.picksquare.Visibility = Visibility.Hidden;
            qw.tryagain.Visibility = Visibility.Hidden;
            this.qw.Visibility = Visibility.Collapsed;
            // Should not progress until responses recieved
            ButtonsGrid.IsEnabled = false;
        }

        /// <summary>
        /// Puts everything back to a starting state: player 1, qw unrotated, used questions and
        /// solved count cleared, a new random image, fresh subject lists, and per-seat controls
        /// shown and then hidden again for the current TotalLearners. NewGameButton_Click also
        /// shows the initial canvas, where a game length is chosen again.
        /// </summary>
        private void ResetGame()
        {
            var milestone = new Milestone("ResetGame");
            TableManager.TestManager.ProcessMilestone(milestone);

            this.currentPlayer = 1;
            qw.RotateTransform.Angle = 0;
            ResetSubjects();
            this.StartNewGameContainer.Visibility = Visibility.Hidden;
            this.SubjectButtonsContainer.Visibility = Visibility.Visible;
            // The grid is built here with the previous game's complexity, and the game-length
            // button pressed next builds it again.
            LoadSpots();
            this.solvingImage = false;
            this.subjectQuestionsUsed = new List<SubjectQuestion>();
            this.solvedSquares = 0;
            // LoadHiddenImage swaps in a new background canvas, created hidden until a game length
            // is chosen.
            LoadHiddenImage();
            LoadSubjects();
            //Used to limit the number of Players to 4.
            totalLearners = TableManager.TotalLearners;
            // TotalLearners is read again, so a change in the number of players between games
            // takes effect.
            if (totalLearners > 4)
            {
                totalLearners = 4;
            }
            // Everything is made visible first, because ObjectsVisibilityBasedonPlayers only hides
            // controls.
            AnswerButtons2.Visibility = Visibility.Visible;
            AnswerButtons3.Visibility = Visibility.Visible;
            AnswerButtons4.Visibility = Visibility.Visible;
            LoadNotePad2.Visibility = Visibility.Visible;
            LoadNotePad3.Visibility = Visibility.Visible;
            LoadNotePad4.Visibility = Visibility.Visible;
            SolveImage2.Visibility = Visibility.Visible;
            SolveImage3.Visibility = Visibility.Visible;
            SolveImage4.Visibility = Visibility.Visible;
            ObjectsVisibilityBasedonPlayers();
        }

        /// <summary>
        /// Shows only the current player's subject list and clears the selection in all four lists.
        /// </summary>
        private void ResetSubjects()
        {
            if (this.currentPlayer == 1)
            {
                this.SubjectList1.Visibility = Visibility.Visible;
                this.SubjectList2.Visibility = Visibility.Hidden;
                this.SubjectList3.Visibility = Visibility.Hidden;
                this.SubjectList4.Visibility = Visibility.Hidden;
            }
            else if (this.currentPlayer == 2)
            {
                this.SubjectList1.Visibility = Visibility.Hidden;
                this.SubjectList2.Visibility = Visibility.Visible;
                this.SubjectList3.Visibility = Visibility.Hidden;
                this.SubjectList4.Visibility = Visibility.Hidden;
            }
            else if (this.currentPlayer == 3)
            {
                this.SubjectList1.Visibility = Visibility.Hidden;
                this.SubjectList2.Visibility = Visibility.Hidden;
                this.SubjectList3.Visibility = Visibility.Visible;
                this.SubjectList4.Visibility = Visibility.Hidden;
            }
            else if (this.currentPlayer == 4)
            {
                this.SubjectList1.Visibility = Visibility.Hidden;
                this.SubjectList2.Visibility = Visibility.Hidden;
                this.SubjectList3.Visibility = Visibility.Hidden;
                this.SubjectList4.Visibility = Visibility.Visible;
            }
            // Setting -1 raises SelectionChanged on lists that had a selection; SetSubject's index
            // guard ignores it.
            this.SubjectList1.SelectedIndex = -1;
            this.SubjectList2.SelectedIndex = -1;
            this.SubjectList3.SelectedIndex = -1;
            this.SubjectList4.SelectedIndex = -1;
        }

        /// <summary>
        /// Clears each seat's selected option so the next question starts with nothing chosen.
        /// </summary>
        private void ResetAnswerButtons()
        {
            this.AnswerButtons1.OptionsAvailable.SelectedIndex = -1;
            this.AnswerButtons2.OptionsAvailable.SelectedIndex = -1;
            this.AnswerButtons3.OptionsAvailable.SelectedIndex = -1;
            this.AnswerButtons4.OptionsAvailable.SelectedIndex = -1;
        }

        private void AnswerButtons1_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // CheckAnswer takes no action until numberOfResponses reaches totalLearners, so
            // calling it on every change is harmless before then.
            this.CheckAnswer();
        }

        /// <summary>
        /// Shows the notepad whose number matches the button's Tag, "1" to "4"; any other Tag shows
        /// nothing. Nothing else in this class hides a notepad once it has been shown.
        /// </summary>
        private void LoadNotePad(object sender, RoutedEventArgs e)
        {
            Button senderButton = (Button)sender;

            if (senderButton.Tag.ToString() == "1")
            {
                this.notepad1.Visibility = Visibility.Visible;
            }
            else if (senderButton.Tag.ToString() == "2")
            {
                this.notepad2.Visibility = Visibility.Visible;
            }
            else if (senderButton.Tag.ToString() == "3")
            {
                this.notepad3.Visibility = Visibility.Visible;
            }
            else if (senderButton.Tag.ToString() == "4")
            {
                this.notepad4.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Short game: complexity 1 and a 2x3 grid. It shows the game and the background image,
        /// hides the initial canvas and prompts for a subject.
        /// </summary>
        private void GameLengthButton_Click(object sender, RoutedEventArgs e)
        {
            Button senderButton = (Button)sender;

            this.gameComplexity = 1;
            LoadSpots();
            this.AppContainer.Visibility = Visibility.Visible;
            this.m_backgroundCanvas.Visibility = Visibility.Visible;
            this.InitalCanvas.Visibility = Visibility.Hidden;
            // DisplayMessage leaves qw visible but faded out.
            DisplayMessage();
        }

        /// <summary>
        /// Long game: complexity 2 and a 4x6 grid; everything else matches GameLengthButton_Click.
        /// </summary>
        private void GameLengthButton_Click1(object sender, RoutedEventArgs e)
        {
            Button senderButton = (Button)sender;

            this.gameComplexity = 2;
            LoadSpots();
            this.AppContainer.Visibility = Visibility.Visible;
            this.m_backgroundCanvas.Visibility = Visibility.Visible;
            this.InitalCanvas.Visibility = Visibility.Hidden;
            DisplayMessage();
        }

        private void NewGameButton_Click(object sender, RoutedEventArgs e)
        {
            // This is the final game container... and hides everything
            this.AppContainer.Visibility = Visibility.Hidden;
            // The background canvas is hidden along with the game, and ResetGame then replaces it
            // with a new hidden one.
            this.m_backgroundCanvas.Visibility = Visibility.Hidden;
            this.InitalCanvas.Visibility = Visibility.Visible;
            ResetGame();
        }

        /// <summary>
        /// Sets which parts of qw are visible for one message code. Question and answer codes show
        /// questionbg and QuestionGrid and hide the three status panels. Each answer code toggles
        /// only its own image and text pair, so a full question needs one question code plus three
        /// answer codes. SUCCESS_MSG, TRY_AGAIN_MSG and PICK_SUBJECT hide both question parts and
        /// show a single panel.
        /// </summary>
        private void SwitchQuestionWindowByType(int messageType)
        {
            if (messageType == TEXT_QUESTION)
            {
                qw.picksquare.Visibility = Visibility.Hidden;
                qw.success.Visibility = Visibility.Hidden;
                qw.tryagain.Visibility = Visibility.Hidden;
                qw.questionbg.Visibility = Visibility.Visible;
                qw.ImageQuestion.Visibility = Visibility.Hidden;
                qw.TextQuestion.Visibility = Visibility.Visible;
                qw.QuestionGrid.Visibility = Visibility.Visible;
            }
            else if (messageType == IMAGE_QUESTION)
            {
                qw.picksquare.Visibility = Visibility.Hidden;
                qw.success.Visibility = Visibility.Hidden;
                qw.tryagain.Visibility = Visibility.Hidden;
                qw.questionbg.Visibility = Visibility.Visible;
                qw.ImageQuestion.Visibility = Visibility.Visible;
                qw.TextQuestion.Visibility = Visibility.Hidden;
                qw.QuestionGrid.Visibility = Visibility.Visible;
            }
            else if (messageType == IMAGE_ANSWER_1)
            {
                qw.picksquare.Visibility = Visibility.Hidden;
                qw.success.Visibility = Visibility.Hidden;
                qw.tryagain.Visibility = Visibility.Hidden;
                qw.questionbg.Visibility = Visibility.Visible;
                qw.AnswerImageA.Visibility = Visibility.Visible;
                qw.AnswerA.Visibility = Visibility.Hidden;
                qw.QuestionGrid.Visibility = Visibility.Visible;
            }
            else if (messageType == IMAGE_ANSWER_2)
            {
                qw.picksquare.Visibility = Visibility.Hidden;
                qw.success.Visibility = Visibility.Hidden;
                qw.tryagain.Visibility = Visibility.Hidden;
                qw.questionbg.Visibility = Visibility.Visible;
                qw.AnswerImageB.Visibility = Visibility.Visible;
                qw.AnswerB.Visibility = Visibility.Hidden;
                qw.QuestionGrid.Visibility = Visibility.Visible;
            }
            else if (messageType == IMAGE_ANSWER_3)
            {
                qw.picksquare.Visibility = Visibility.Hidden;
                qw.success.Visibility = Visibility.Hidden;
                qw.tryagain.Visibility = Visibility.Hidden;
                qw.questionbg.Visibility = Visibility.Visible;
                qw.AnswerImageC.Visibility = Visibility.Visible;
                qw.AnswerC.Visibility = Visibility.Hidden;
                qw.QuestionGrid.Visibility = Visibility.Visible;
            }
            else if (messageType == TEXT_ANSWER_1)
            {
                qw.picksquare.Visibility = Visibility.Hidden;
                qw.success.Visibility = Visibility.Hidden;
                qw.tryagain.Visibility = Visibility.Hidden;
                qw.questionbg.Visibility = Visibility.Visible;
                qw.AnswerImageA.Visibility = Visibility.Hidden;
                qw.AnswerA.Visibility = Visibility.Visible;
                qw.QuestionGrid.Visibility = Visibility.Visible;
            }
            else if (messageType == TEXT_ANSWER_2)
            {
                qw.picksquare.Visibility = Visibility.Hidden;
                qw.success.Visibility = Visibility.Hidden;
                qw.tryagain.Visibility = Visibility.Hidden;
                qw.questionbg.Visibility = Visibility.Visible;
                qw.AnswerImageB.Visibility = Visibility.Hidden;
                qw.AnswerB.Visibility = Visibility.Visible;
                qw.QuestionGrid.Visibility = Visibility.Visible;
            }
            else if (messageType == TEXT_ANSWER_3)
            {
                qw.picksquare.Visibility = Visibility.Hidden;
                qw.success.Visibility = Visibility.Hidden;
                qw.tryagain.Visibility = Visibility.Hidden;
                qw.questionbg.Visibility = Visibility.Visible;
                qw.AnswerImageC.Visibility = Visibility.Hidden;
                qw.AnswerC.Visibility = Visibility.Visible;
                qw.QuestionGrid.Visibility = Visibility.Visible;
            }
            else if (messageType == SUCCESS_MSG)
            {
                // Status codes hide the question parts but leave each answer's image and text
                // settings as they were, ready for the next question.
                qw.picksquare.Visibility = Visibility.Hidden;
                qw.success.Visibility = Visibility.Visible;
                qw.tryagain.Visibility = Visibility.Hidden;
                qw.questionbg.Visibility = Visibility.Hidden;
                qw.QuestionGrid.Visibility = Visibility.Hidden;
            }
            else if (messageType == TRY_AGAIN_MSG)
            {
                qw.picksquare.Visibility = Visibility.Hidden;
                qw.success.Visibility = Visibility.Hidden;
                qw.tryagain.Visibility = Visibility.Visible;
                qw.questionbg.Visibility = Visibility.Hidden;
                qw.QuestionGrid.Visibility = Visibility.Hidden;
            }
            else if (messageType == PICK_SUBJECT)
            {
                qw.picksquare.Visibility = Visibility.Visible;
                qw.success.Visibility = Visibility.Hidden;
                qw.tryagain.Visibility = Visibility.Hidden;
                qw.questionbg.Visibility = Visibility.Hidden;
                qw.QuestionGrid.Visibility = Visibility.Hidden;
            }
        }
    }
}
