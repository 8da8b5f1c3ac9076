/*
 * Runs a multi-player card guessing game on a table display. The game starts by loading an XML
 * configuration of activities, each with card images, labels, bank words and audio. The flow from
 * there is: pick an activity, spin to pick a chooser, the chooser drags a secret card into their
 * well, then the other players take turns as asker while cards are moved into parking areas and
 * confirmed with garbage buttons. The shared fields gameState, iChooser, iAsker and iSelectedItem
 * decide every panel's display state through UpdatePanels, and test milestones record each step.
 * SetMainControl and ConnectAll must run before LoadConfig, because the load callbacks use the
 * panels, the board and the main control. Loading then chains content_Loaded, SelectActivity,
 * activityChooser_ItemSelected, SetActivity, imageLoader_Completed, Reset and the spinner.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using mivaVel.Content;
using mivaVel.ContentConverter;
using mivaVel.Controls;
using mivaVel.Extensions;
using mivaVel.Input;
using mivaVel.Overlay;
using mivaVel.Resources;
using mivaVel.Table;
using mivaVel.Table.Utilities;
using mivaVel.Testing;
using NarrowItDown.Controls;
using Converters;
using NarrowItDown.Resources;
using ImageLibrary = NarrowItDown.Resources.ImageLibrary;
using SoundLibrary = NarrowItDown.Resources.SoundLibrary;
using Spinner = NarrowItDown.Controls.Spinner;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Xml.Linq;
using System.Globalization;

namespace NarrowItDown
{
    public class GameEngine
    {
        /// <summary>
        /// Design canvas size in pixels. Every scale transform here is centred on WIDTH / 2 and
        /// HEIGHT / 2, which is 512 and 384 with integer division. AdjustLayout measures how far
        /// the screen exceeds this size to offset the edge panels.
        /// </summary>
        public static int WIDTH = 1024;
        public static int HEIGHT = 768;

        /// <summary>
        /// Audio file names. The first two are played through TableManager.PlayLocalizedAudio. The
        /// config file is the root content loaded by LoadConfig, and the mp3 is loaded there as the
        /// sound player's source.
        /// </summary>
        private const string kChooseACardFilename = "ChooseACard.wav";
        private const string kAskAQuestionFilename = "AskAQuestion.wav";
        private const string kConfigFilename = "config.xml";
        private const string kGoodQuestionFilename = "GoodQuestion.mp3";

        /// <summary>
        /// XML element and attribute names for the configuration file. LoadContent accepts the file
        /// only if the root element is TableApplication with name equal to kAppName and version
        /// exactly equal to kVersion, compared as strings.
        /// </summary>
        private const string kTableApplication = "TableApplication";
        private const string kAppName = "NarrowItDown";
        private const string kNameTag = "name";
        private const string kVersionTag = "version";
        private const string kVersion = "2.5";
        private const string kImages = "Images";
        private const string kTries = "Tries";
        private const string kCards = "Cards";
        private const string kCard = "Card";
        private const string kFile = "File";
        private const string kLabel = "Label";
        private const string kBankWords = "BankWords";
        private const string kWord = "Word";
        private const string kActivities = "Activities";
        private const string kActivity = "Activity";

        /// <summary>
        /// Phases of a round. Spinning lasts until the spinner stops, Choosing while the chooser
        /// places the secret card, Guessing while the other players take turns asking, and GameOver
        /// once the secret card is revealed. UpdatePanels maps each phase to a layout of panel
        /// states.
        /// </summary>
        enum GameState
        {
            Spinning,
            Choosing,
            Guessing,
            GameOver
        }

        /// <summary>
        /// Index into mPlayerPanels of the player holding the secret card. It stays -1 until the
        /// spinner first stops, so ChooserPanel and IsIt throw IndexOutOfRangeException if used
        /// before then.
        /// </summary>
        private int iChooser = -1;
        /// <summary>
        /// Index of the panel whose question is being answered. StartGame sets it equal to the
        /// chooser, and GameLost and GameWon set it to -1.
        /// </summary>
        private int iAsker;
        /// <summary>
        /// Index of the secret card in mCards and cardBMPs. StartGame resets it to -1, and the
        /// shuffle timer in OnCardDropped sets it to the dropped card's ID.
        /// </summary>
        private int iSelectedItem;
        private int iCurrentActivity = -1;
        private Canvas mBackgroundCanvas;
        /// <summary>
        /// Edge-docked stack panels holding the player areas. They are used to offset panels on
        /// wide screens and to find each player's rotation.
        /// </summary>
        private StackPanel[] mStackPanels;
        private PlayerPanel[] mPlayerPanels;
        private MainBoard mBoard;
        private ActivityChooserBase mActivityChooser;
        /// <summary>
        /// Card images in the same order as FNames. SetActivity sizes this array and
        /// imageLoader_Completed fills it; a slot is null when its file name is null.
        /// </summary>
        private ImageSource[] cardBMPs;
        private BitmapImage mBackground;
        private BitmapImage[] mActivityImages;
        /// <summary>
        /// Activities parsed from the configuration, in document order. m_ActivityNames and
        /// mActivityImages follow the same order, and the chooser's item id indexes this array.
        /// </summary>
        private Activity[] m_Activities;
        private Activity m_currentActivity = null;
        private TableControl m_mainControl;
        private string[] m_ActivityNames;
        private Canvas m_whiteCanvas;

        /// <summary>
        /// These properties read through m_currentActivity, so they throw NullReferenceException
        /// until SetActivity has picked an activity.
        /// </summary>
        public string[] FNames
        {
            get { return m_currentActivity.FNames; }
        }

        private string BackgroundFName
        {
            get { return m_currentActivity.Background; }
        }

        public ImageSource[] Images
        {
            get { return cardBMPs; }
        }

        public BitmapImage BackgroundImage
        {
            get { return mBackground; }
        }

        public string[] Label
        {
            get { return m_currentActivity.Labels; }
        }
        public string[] BankWord
        {
            get { return m_currentActivity.BankWords; }
        }

        public AudioMode[] Modes
        {
            get { return m_currentActivity.Modes; }
        }

        public string[] Contents
        {
            get { return m_currentActivity.Contents;}
        }

        public string[] ActivityNames
        {
            get { return m_ActivityNames; }
        }

        /// <summary>
        /// AdjustLayout and BackgroundImage_Loaded replace this with the transform returned by
        /// Display.ApplyStretchOrScale. Each time, they set the centre back to the middle of the
        /// design canvas.
        /// </summary>
        private ScaleTransform m_ScaleTransform = new ScaleTransform();

        /// <summary>
        /// Cards built from the current activity, indexed by card ID. The board receives this same
        /// array reference in imageLoader_Completed before BuildImageCards fills it.
        /// </summary>
        private ImageCard[] mCards;
        private MediaElement soundPlayer;
        private DispatcherTimer mLifeLostTimer;
        /// <summary>
        /// Recreated on every successful secret-card drop. SwitchActivity stops the latest instance
        /// so a pending tick cannot reshuffle after the cards are removed.
        /// </summary>
        private DispatcherTimer mShuffleCardsTimer;
        private GameState gameState = GameState.Spinning;

        /// <summary>
        /// Switches the UI culture to the table's locale so that localized strings and audio match
        /// it. Any exception, such as an unknown culture name, is swallowed and the thread's
        /// existing culture stays in place.
        /// </summary>
        public GameEngine()
        {
            try
            {
                Thread.CurrentThread.CurrentUICulture = new CultureInfo(TableManager.TableLocale);
            }
            catch (Exception)
            {
            }

            // Integer division gives a centre of (512, 384) for the default size.
            m_ScaleTransform.CenterX = WIDTH / 2;
            m_ScaleTransform.CenterY = HEIGHT / 2;
        }

        /// <summary>
        /// Creates the timer only once, so repeated calls from ConnectAll do not add extra Tick
        /// handlers. The interval is the card sweep time plus the parking resize time, so the tick
        /// comes after both animations would have run their full length.
        /// </summary>
        private void BuildLifeLostTimer()
        {
            if (mLifeLostTimer == null)
            {
                mLifeLostTimer = new DispatcherTimer();
                mLifeLostTimer.Interval = TimeSpan.FromSeconds(Params.sParams.CardSweepTime + Params.sParams.CardParkingResizeTime);
                mLifeLostTimer.Tick += new EventHandler(mLifeLostTimer_Tick);
            }
        }
        /// <summary>
        /// Fires once per Start because it stops itself first. It then plays the life-lost sound
        /// and takes a life from whichever panel is the chooser at tick time.
        /// </summary>
        void mLifeLostTimer_Tick(object sender, EventArgs e)
        {
            mLifeLostTimer.Stop();
            TableManager.PlayResourceAudio(soundPlayer, SoundLibrary.LifeLost, ".wav");
            ChooserPanel.LifeLost();
        }

        public int NumOfTries { get { return m_currentActivity.NumOfTries; } }
        public PlayerPanel ChooserPanel { get { return mPlayerPanels[iChooser]; } }
        public bool IsChoosing { get { return gameState == GameState.Choosing; } }

        /// <summary>
        /// Wires the engine to its UI. It creates a manual-playback MediaElement inside the
        /// background canvas, stores the panels, board and chooser, and subscribes to their events,
        /// including the events of every player panel. It then starts an asynchronous load of the
        /// default background, which continues in OnChooserBackgroundLoaded.
        /// </summary>
        public void ConnectAll(PlayerPanel[] playerPanels, Canvas background, MainBoard board, ActivityChooserBase activityChooser,
            StackPanel[] stackPanels)
        {
            soundPlayer = new MediaElement();
            soundPlayer.SetManualPlayback(true);
            mBackgroundCanvas = background;
            mBackgroundCanvas.Children.Add(soundPlayer);

            mPlayerPanels = playerPanels;
            mStackPanels = stackPanels;
            mBoard = board;
            mActivityChooser = activityChooser;
            mBoard.SetActivityChooser(mActivityChooser);
            mBoard.SpinnerStopped += new Spinner.SpinnerStoppedHandler(mBoard_SpinnerStopped);
            mBoard.EndOfGamePressed += new MainBoard.EndOfGameHandler(mBoard_EndOfGamePressed);
            foreach (PlayerPanel panel in mPlayerPanels)
            {
                panel.CheckPressed += new PlayerPanel.ToggleButtonPressed(panel_CheckPressed);
                panel.ImageRemoved += new CardParking.ImageRemovedHandler(panel_ImageRemoved);
            }
            mActivityChooser.ItemSelected += new ActivityChooserBase.ItemSelectedHandler(activityChooser_ItemSelected);
            ResourceHelper.LoadImageFromResources(ImageLibrary.NarrowItDownBG, OnChooserBackgroundLoaded);
            BuildLifeLostTimer();
        }

        /// <summary>
        /// Runs when the default background bitmap arrives; the sender is that BitmapImage. It lays
        /// out the background canvas, tells Display the image size, and scales the main control's
        /// edge panel by TableControl's scale factors about the canvas centre. This requires
        /// SetMainControl to have been called first.
        /// </summary>
        public void OnChooserBackgroundLoaded(object sender, EventArgs e)
        {
            var image = (BitmapImage)sender;
            AdjustLayout(image);
            Display.SetBackgroundSize(image.Width, image.Height, false);
            ScaleTransform scaleTransform = new ScaleTransform();
            scaleTransform.CenterX = GameEngine.WIDTH / 2;
            scaleTransform.CenterY = GameEngine.HEIGHT / 2;
            scaleTransform.ScaleX = TableControl.SCALEX;
            scaleTransform.ScaleY = TableControl.SCALEY;
            m_mainControl.EdgePanel.RenderTransform = scaleTransform;
        }

        /// <summary>
        /// Paints the background image stretched over the canvas and asks Display for a
        /// stretch-or-scale transform that fits the image's pixel size. It then passes that scale
        /// and Display's recovery factors to the board, TableControl and EdgeDockPanel. Finally it
        /// shifts the edge panels by the screen space left over after scaling.
        /// </summary>
        private void AdjustLayout(BitmapImage image)
        {
            var imageBrush = new ImageBrush();
            imageBrush.ImageSource = image;
            imageBrush.Stretch = Stretch.Fill;
            double horz = 1;
            double vert = 1;
            // The initial values of 1 for horz and vert are overwritten here by Display's recovery
            // factors.
            m_ScaleTransform = Display.ApplyStretchOrScale(image.PixelWidth, image.PixelHeight);
            m_ScaleTransform.CenterX = WIDTH / 2;
            m_ScaleTransform.CenterY = HEIGHT / 2;
            horz = Display.HorizontalRecovery;
            vert = Display.VerticalRecovery;
            // Clearing the canvas also removes the sound player and any image canvas added by
            // BackgroundImage_Loaded. The sound player is therefore added back at once.
            mBackgroundCanvas.Children.Clear();
            mBackgroundCanvas.Children.Add(soundPlayer);
            mBackgroundCanvas.Background = imageBrush;
            mBackgroundCanvas.RenderTransform = m_ScaleTransform;
            mBoard.SetRecovery(horz, vert);
            mBoard.SetScaleTransform(m_ScaleTransform.ScaleX, m_ScaleTransform.ScaleY);
            mBoard.TransformCanvas(new Size(WIDTH, HEIGHT));
            TableControl.SetScaleTransform(m_ScaleTransform.ScaleX, m_ScaleTransform.ScaleY);
            EdgeDockPanel.SetScaleTransform(horz, vert);

            // Extra design-space width per side. For example, a 1920 pixel screen with ScaleX 1.5
            // gives 1920 / 1.5 = 1280, and (1280 - 1024) / 2 = 128, so side panels move 128 units
            // outward.
            double translateX = (Display.GetScreenWidth() / m_ScaleTransform.ScaleX - WIDTH) / 2;
            double translateY = (Display.GetScreenHeight() / m_ScaleTransform.ScaleY - HEIGHT) / 2;

            TranslateEdge(translateX, translateY);
        }

        /// <summary>
        /// Moves edge panels outward along only one axis. If translateX is non-zero, left panels
        /// move by -translateX and right panels by +translateX, and top and bottom panels are left
        /// alone. Only when translateX is exactly 0 are top and bottom panels moved vertically.
        /// When both offsets are zero nothing changes.
        /// </summary>
        private void TranslateEdge(double translateX, double translateY)
        {
            if (translateX != 0)
            {
                foreach (StackPanel panel in mStackPanels)
                {
                    EdgeDock dock = EdgeDockPanel.GetEdgeDock(panel);
                    switch (dock)
                    {
                        case EdgeDock.LeftEdge:
                            EdgeDockPanel.SetEdgeDockTranslateOffset(panel, -translateX, translateY);
                            break;
                        case EdgeDock.RightEdge:
                            EdgeDockPanel.SetEdgeDockTranslateOffset(panel, translateX, translateY);
                            break;
                        case EdgeDock.BottomEdge:
                        case EdgeDock.TopEdge:
                            break;
                    }
                }
            }
            else if (translateY != 0)
            {
                foreach (StackPanel panel in mStackPanels)
                {
                    EdgeDock dock = EdgeDockPanel.GetEdgeDock(panel);
                    switch (dock)
                    {
                        case EdgeDock.TopEdge:
                            EdgeDockPanel.SetEdgeDockTranslateOffset(panel, translateX, translateY);
                            break;
                        case EdgeDock.BottomEdge:
                            EdgeDockPanel.SetEdgeDockTranslateOffset(panel, translateX, -translateY);
                            break;
                        case EdgeDock.LeftEdge:
                        case EdgeDock.RightEdge:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Starts playback on the MediaElement that raised the event once its media has opened.
        /// </summary>
        void soundPlayer_MediaOpened(object sender, RoutedEventArgs e)
        {
            MediaElement player = sender as MediaElement;
            player.Play();
        }

        /// <summary>
        /// The id indexes m_Activities. The handler plays the activity's own audio, hides the
        /// chooser and loads the activity with its bitmaps; once the card images arrive,
        /// imageLoader_Completed calls Reset, which shows the spinner.
        /// </summary>
        void activityChooser_ItemSelected(object sender, int id)
        {
            TableManager.PlayAudio(m_Activities[id].AudioMode, m_Activities[id].AudioContent);
            mBoard.HideActivityChooser();
            SetActivity(id, true);
        }

        /// <summary>
        /// Gives every panel the activity's full number of tries, shows it, and returns to the
        /// spinning phase.
        /// </summary>
        public void Reset()
        {
            foreach (PlayerPanel panel in mPlayerPanels)
            {
                panel.SetNumOfTries(NumOfTries);
                panel.Show();
            }
            NextChooser();
        }

        /// <summary>
        /// Clears the secret card from the current chooser's well before returning all panels to
        /// activity selection.
        /// </summary>
        void mBoard_EndOfGamePressed(object sender)
        {
            ChooserPanel.Well.RemoveSecretCard();
            SelectActivity();
        }

        /// <summary>
        /// The spinner's value becomes the chooser's panel index, and a new round starts with that
        /// player choosing.
        /// </summary>
        void mBoard_SpinnerStopped(object sender, int iValue)
        {
            iChooser = iValue;
            StartGame();
            Milestone milestone = new Milestone("Spinner-Stop");
            milestone.Attach(new MilestoneProperty("Game-State", gameState));
            TableManager.TestManager.ProcessMilestone(milestone);
        }

        public void SetMainControl(TableControl control)
        {
            m_mainControl = control;
        }

        /// <summary>
        /// Begins a round. The asker is set to the chooser so that the first SetNextAsker call
        /// moves to the next player. Every panel's tries are reset, the board's cards are shuffled,
        /// and any playing prompt is stopped before the choose-a-card audio plays.
        /// </summary>
        public void StartGame()
        {
            iAsker = iChooser;
            iSelectedItem = -1;

            gameState = GameState.Choosing;
            foreach (PlayerPanel panel in mPlayerPanels)
            {
                panel.SetNumOfTries(NumOfTries);
            }
            UpdatePanels();
            mBoard.ShuffleCards();

            soundPlayer.Stop();
            TableManager.PlayLocalizedAudio(soundPlayer, kChooseACardFilename);
        }

        /// <summary>
        /// Acts only when exactly all panels but one have confirmed their garbage can. With four
        /// panels it runs on the third confirmation, and a press that makes the count different
        /// returns early. It then checks whether the asker discarded the secret card. If so, a
        /// discard of that single card ends the game as lost, while a larger discard costs a life,
        /// returns the parked cards and moves to the next asker. If the secret card was kept and is
        /// the last card on the board, the game is won. Otherwise the question is rated before the
        /// next asker takes over.
        /// </summary>
        void panel_CheckPressed(object sender)
        {
            int iPushed = 0;
            foreach (PlayerPanel panel in mPlayerPanels)
            {
                if (panel.GarbageIsConfirmed)
                    iPushed++;
            }
            if (iPushed != mPlayerPanels.Length - 1)
                return;

            if (DiscardedItem(iSelectedItem))
            {
                var discarded = mPlayerPanels[iAsker].GetDiscarded();
                if (discarded.Count == 1)
                {
                    mBoard.RemoveBankWords();
                    string instructionText = TableManager.GetLocalizedString("Secret Card - Play Again");
                    TableManager.PlayInstruction(instructionText, AudioMode.Speak, instructionText);
                    GameLost();
                }
                else
                {
                    // The life-lost timer starts only while lives remain. Its tick comes later,
                    // after SpitCardsBack has tossed the cards back to the board.
                    if (ChooserPanel.LifesLeft > 0) mLifeLostTimer.Start();
                    SpitCardsBack();
                    SetNextAsker();
                }
            }
            else
            {
                // One card left with the secret card not discarded means the remaining card is the
                // secret, so the players have won.
                if (mBoard.CardsLeft == 1)
                {
                    foreach (PlayerPanel panel in mPlayerPanels)
                    {
                        panel.GarbageReset(GarbageCan.State.ClosedConfirmed);
                        panel.SweepCards();
                    }
                    mBoard.RemoveBankWords();
                    string instructionText = TableManager.GetLocalizedString("Excellent Questions"); //"Excellent Questions";
                    TableManager.PlayInstruction(instructionText, AudioMode.Random, String.Empty);
                    GameWon();
                }
                else
                {
                    // The asker's discard count is read here, before SweepCards runs on the
                    // panels.
                    var bGoodResult = EvaluateQuestion(mPlayerPanels[iAsker].GetDiscarded().Count, mBoard.CardsLeft);
                    foreach (PlayerPanel panel in mPlayerPanels)
                    {
                        panel.GarbageReset(GarbageCan.State.ClosedConfirmed);
                        panel.SweepCards();
                    }

                    // A good question gives a life back only if one is missing. A poor question
                    // costs the chooser a life, as long as any remain.
                    if (bGoodResult)
                    {
                        if (!ChooserPanel.HasAllLifes())
                        {
                            TableManager.PlayResourceAudio(soundPlayer, SoundLibrary.LifeWon, ".wav");
                            ChooserPanel.LifeBack();
                        }
                    }
                    else if (ChooserPanel.LifesLeft > 0)
                    {
                        mLifeLostTimer.Start();
                    }
                    SetNextAsker();
                }
            }
        }

        /// <summary>
        /// Rates a question as good only when the total number of cards strictly exceeds
        /// MinTotalForReward and the discarded share strictly exceeds MinDiscardFactor. For
        /// example, 6 discarded with 4 left gives a total of 10 and a share of 0.6. That counts as
        /// good if the thresholds were 5 and 0.5, but not if the factor were 0.6. The counts and
        /// the result are also reported as a test milestone.
        /// </summary>
        private bool EvaluateQuestion(int iDiscardedCount, int iLeftCount)
        {
            var result = false;
            int iTotal = iDiscardedCount + iLeftCount;
            if (iTotal > Params.sParams.MinTotalForReward && (double)iDiscardedCount / (double)iTotal > Params.sParams.MinDiscardFactor)
                result = true;

            var milestone = new Milestone("Evaluate-Question");
            milestone.Attach(new MilestoneProperty("Discarded-Count", iDiscardedCount));
            milestone.Attach(new MilestoneProperty("Left-Count", iLeftCount));
            milestone.Attach(new MilestoneProperty("IsGood-Question", result));
            TableManager.TestManager.ProcessMilestone(milestone);
            return result;

        }

        /// <summary>
        /// Returns every panel's parked cards to the board. delay is passed by value, so each
        /// panel's staggering starts from 0.
        /// </summary>
        void SpitCardsBack()
        {
            double delay = 0;
            foreach (PlayerPanel panel in mPlayerPanels)
            {
                SpitCardsBack(panel, delay);
            }
        }

        /// <summary>
        /// Empties the panel's parking one image at a time. Owned images are tossed back from their
        /// parking location with a growing delay; with CardShuffleDelay 0.2 the tosses start at 0,
        /// 0.2 and 0.4 seconds. Images owned by other players are only removed. A null first image
        /// ends the loop, and Clear plus UpdateSpacer leave the parking empty and laid out.
        /// </summary>
        void SpitCardsBack(PlayerPanel panel, double delay)
        {
            CardParking parking = panel.Parking;
            while (!parking.IsEmpty)
            {
                var item = parking.GetFirstImage();
                if (item == null)
                    break;

                if (item.Owned)
                {
                    Point mBoardPoint = parking.ImageLocation(item.Index);
                    mBoard.TossCard(mBoardPoint, parking, item.Index, delay);

                    delay += Params.sParams.CardShuffleDelay;
                }
                parking.RemoveImage(item.Index);
            }
            parking.Clear();
            panel.UpdateSpacer();
        }

        /// <summary>
        /// Ends the round as lost. The panels are disabled in the game-over layout, and the secret
        /// card at SelectedItem is revealed to the chooser with 0 lives. SelectedItem must already
        /// hold the card ID set by the shuffle timer.
        /// </summary>
        private void GameLost()
        {
            iAsker = -1;
            gameState = GameState.GameOver;
            UpdatePanels();
            mBoard.RevealSecretCard(cardBMPs[SelectedItem], mCards[SelectedItem].Label, ChooserPanel, PanelRotation(ChooserPanel), 0);

            var milestone = new Milestone("Game-Lost");
            milestone.Attach(new MilestoneProperty("Game-State", gameState));
            TableManager.TestManager.ProcessMilestone(milestone);
        }

        /// <summary>
        /// Same as GameLost, except the chooser's remaining lives are passed to the reveal.
        /// </summary>
        private void GameWon()
        {
            iAsker = -1;
            gameState = GameState.GameOver;
            UpdatePanels();
            mBoard.RevealSecretCard(cardBMPs[SelectedItem], mCards[SelectedItem].Label, ChooserPanel, PanelRotation(ChooserPanel), ChooserPanel.LifesLeft);

            var milestone = new Milestone("Game-Won");
            milestone.Attach(new MilestoneProperty("Game-State", gameState));
            TableManager.TestManager.ProcessMilestone(milestone);
        }

        /// <summary>
        /// Asks the current asker's panel whether the given card is among its discards. iAsker must
        /// be a valid panel index when this runs.
        /// </summary>
        private bool DiscardedItem(int iSelectedItem)
        {
            return mPlayerPanels[iAsker].DiscardedItem(iSelectedItem);
        }

        /// <summary>
        /// Applies the layout for the current gameState. Callers change gameState first and then
        /// call this.
        /// </summary>
        private void UpdatePanels()
        {
            switch (gameState)
            {
                case GameState.Spinning:
                    UpdatePanelsSpinning();
                    break;

                case GameState.Choosing:
                    UpdatePanelsChoosing();
                    break;

                case GameState.Guessing:
                    UpdatePanelsGuessing();
                    break;

                case GameState.GameOver:
                    UpdatePanelsGameOver();
                    break;
            }
        }

        /// <summary>
        /// In the game-over layout the chooser hides their selection, everyone else becomes a
        /// guesser, and every panel is disabled.
        /// </summary>
        private void UpdatePanelsGameOver()
        {
            for (int iPanel = 0; iPanel < mPlayerPanels.Length; iPanel++)
            {
                if (iPanel == iChooser)
                    mPlayerPanels[iPanel].SetState(PlayerPanel.DisplayState.HideSelection);
                else
                    mPlayerPanels[iPanel].SetState(PlayerPanel.DisplayState.Guesser);
                mPlayerPanels[iPanel].Disable();
            }
        }

        private void UpdatePanelsSpinning()
        {
            foreach (PlayerPanel panel in mPlayerPanels)
            {
                panel.SetState(PlayerPanel.DisplayState.Spinning);
            }
        }

        /// <summary>
        /// While choosing, only the chooser is asked to pick an item and all other players are told
        /// to close their eyes.
        /// </summary>
        private void UpdatePanelsChoosing()
        {
            for (int iPanel = 0; iPanel < mPlayerPanels.Length; iPanel++)
            {
                if (iPanel == iChooser)
                    mPlayerPanels[iPanel].SetState(PlayerPanel.DisplayState.PickItem);
                else
                    mPlayerPanels[iPanel].SetState(PlayerPanel.DisplayState.CloseYourEyes);
            }
        }

        /// <summary>
        /// While guessing, the chooser hides the selection, the asker is prompted to ask, and any
        /// remaining players are guessers.
        /// </summary>
        private void UpdatePanelsGuessing()
        {
            for (int iPanel = 0; iPanel < mPlayerPanels.Length; iPanel++)
            {
                if (iPanel == iChooser)
                    mPlayerPanels[iPanel].SetState(PlayerPanel.DisplayState.HideSelection);
                else if (iPanel == iAsker)
                    mPlayerPanels[iPanel].SetState(PlayerPanel.DisplayState.AskQuestion);
                else
                    mPlayerPanels[iPanel].SetState(PlayerPanel.DisplayState.Guesser);
            }
        }

        /// <summary>
        /// Advances the chooser and wraps at Params.sParams.MaxNumPlayers rather than at the panel
        /// count. From -1 it gives 0, and with a maximum of 4 it goes from 3 to 0. The asker is set
        /// to the new chooser.
        /// </summary>
        private void ChooseNextPlayer()
        {
            iChooser = (iChooser + 1);
            if (iChooser == Params.sParams.MaxNumPlayers)
                iChooser = 0;
            iAsker = iChooser;
        }

        public int Chooser
        {
            get { return iChooser; }
        }

        /// <summary>
        /// True when the panel is the chooser's panel; this requires iChooser to be set.
        /// </summary>
        public bool IsIt(PlayerPanel panel)
        {
            return panel == mPlayerPanels[iChooser];
        }

        public int SelectedItem
        {
            get { return iSelectedItem; }
            set { iSelectedItem = value; }
        }

        /// <summary>
        /// Moves the asker round-robin over the panels and skips the chooser. With 4 panels and
        /// chooser 2, an asker of 1 becomes 2, which is the chooser, so it becomes 3; an asker of 3
        /// wraps to 0. The first call after StartGame, where the asker equals the chooser, gives
        /// the player after the chooser. Only the Choosing phase is moved on to Guessing here.
        /// </summary>
        public void SetNextAsker()
        {
            if (gameState == GameState.Choosing)
                gameState = GameState.Guessing;
            iAsker = (iAsker + 1) % mPlayerPanels.Length;
            if (iAsker == iChooser)
                iAsker = (iAsker + 1) % mPlayerPanels.Length;
            UpdatePanels();

            var milestone = new Milestone("Set-Next");
            milestone.Attach(new MilestoneProperty("Game-State", gameState));
            milestone.Attach(new MilestoneProperty("Game-Asker", iAsker));
            milestone.Attach(new MilestoneProperty("Game-Chooser", iChooser));
            TableManager.TestManager.ProcessMilestone(milestone);
        }

        /// <summary>
        /// Makes the activity at the given index current and clears the previous background.
        /// cardBMPs is sized to its file list. With bLoadBitmaps the background and card images are
        /// loaded asynchronously, and the activity's audio settings are attached to the milestone
        /// only when it has audio. Without it, cardBMPs stays full of nulls.
        /// </summary>
        public void SetActivity(int iActivity, bool bLoadBitmaps)
        {
            iCurrentActivity = iActivity;
            m_currentActivity = m_Activities[iCurrentActivity];
            cardBMPs = new BitmapImage[FNames.Length];
            mBackground = null;
            if (bLoadBitmaps)
            {
                LoadActivityBitmaps();
                var milestone = new Milestone("Audio-Test");
                if (m_currentActivity.AudioMode != AudioMode.None && m_currentActivity.AudioContent != null)
                {
                    milestone.Attach(new MilestoneProperty("Audio-Mode", m_currentActivity.AudioMode));
                    milestone.Attach(new MilestoneProperty("Audio-Content", m_currentActivity.AudioContent));
                }
                TableManager.TestManager.ProcessMilestone(milestone);
                
            }
        }

        /// <summary>
        /// Returns to the spinning phase and shows the spinner. The next SpinnerStopped picks the
        /// chooser.
        /// </summary>
        public void NextChooser()
        {
            gameState = GameState.Spinning;
            UpdatePanels();
            mBoard.ShowSpinner();
        }
        /// <summary>
        /// Abandons the current round. It stops the spinner, the sinking and the reshuffle timer,
        /// clears every parking and well, removes all cards and bank words from the board, and
        /// shows the activity chooser.
        /// </summary>
        public void SwitchActivity()
        {
            mBoard.StopSpinner();
            mBoard.StopSinking();
            mBoard.HideEOG();
            if (mShuffleCardsTimer != null)
            {
                mShuffleCardsTimer.Stop();
            }
            foreach (var panel in mPlayerPanels)
            {
                panel.ClearParking();
                panel.Well.RemoveSecretCard();
            }
            mBoard.RemoveAllCards();
            mBoard.RemoveBankWords();
            mBoard.HideSpinner();
            SelectActivity();
        }

        /// <summary>
        /// Puts every panel into activity-choosing state and reloads the default background.
        /// Through OnChooserBackgroundLoaded this also redoes the layout.
        /// </summary>
        void SelectActivity()
        {
            foreach (PlayerPanel panel in mPlayerPanels)
            {
                panel.SetState(PlayerPanel.DisplayState.ChooseActivity);
            }
            mBoard.ShowActivityChooser();
            ResourceHelper.LoadImageFromResources(ImageLibrary.NarrowItDownBG, OnChooserBackgroundLoaded);
        }

        /// <summary>
        /// Builds one card per file name and uses the index as the card ID, which
        /// panel_ImageRemoved later uses to look up mCards. Audio stays disabled until a secret
        /// card is dropped into a well in OnCardDropped. A card whose construction throws leaves
        /// its slot null; the loop stops only if the exception message is empty.
        /// </summary>
        private void BuildImageCards()
        {
            TableManager.DisableAudio();
            for (int i = 0; i < FNames.Length; i++)
            {
                try
                {
                    ImageCard card = new ImageCard(Images[i], Label[i], i, 0, 0, 0);
                    card.OnDropped += new ImageCard.CardDropped(OnCardDropped);
                    card.TouchMove += new TouchContactEventHandler(CardMoved);
                    card.AudioMode = Modes[i];
                    card.AudioContent = Contents[i];
                    mCards[i] = card;
                }
                catch (Exception e)
                {
                    if (e.Message.Length == 0)
                        break; // for debugging only
                }
            }
        }

        /// <summary>
        /// Lights the card's glow while it is over a valid drop target and turns it off otherwise.
        /// </summary>
        void CardMoved(object sender, TouchContactEventArgs e)
        {
            ImageCard card = sender as ImageCard;
            card.GlowTarget(IsCardOverDropTarget(card));
        }

        /// <summary>
        /// During Choosing the only target is the chooser's well, tested with the card centre in
        /// the chooser's area coordinates. Otherwise the target is any non-chooser parking, tested
        /// with the centre in board coordinates.
        /// </summary>
        bool IsCardOverDropTarget(ImageCard card)
        {
            if (IsChoosing)
            {
                var wellTransform = card.TransformToVisual(ChooserPanel.PlayersArea);
                Point cardPoint = card.Center;
                cardPoint = wellTransform.Transform(cardPoint);
                return ChooserPanel.IsAtWell(cardPoint, Params.sParams.CardDropRadius);
            }

            var transform = card.TransformToVisual(mBoard.UIElement);
            Point location = transform.Transform(card.Center);
            var parking = FindParkingAt(location, Params.sParams.CardDropRadius);
            return parking != null;
        }

        /// <summary>
        /// Ignores drops of anything that is not a card still on the board. During Choosing, a drop
        /// near the chooser's well switches to Guessing at once, so later drops go to the parking
        /// branch, and starts the delayed reshuffle. In any other phase, a drop near a non-chooser
        /// parking moves the card there.
        /// </summary>
        void OnCardDropped(object sender, Point cardPoint)
        {
            ImageCard card = sender as ImageCard;
            if (card == null)
                return;

            if (!mBoard.Contains(card))
                return;

            card.GlowTarget(false);
            if (IsChoosing)
            {
                GeneralTransform transform = card.TransformToVisual(ChooserPanel.PlayersArea);
                Point to = transform.Transform(cardPoint);
                if (ChooserPanel.IsAtWell(to, Params.sParams.CardDropRadius))
                {
                    gameState = GameState.Guessing;
                    SetSecretCard(card);
                    // A new timer is created for every secret-card drop; the field keeps only the
                    // latest one for SwitchActivity to stop.
                    mShuffleCardsTimer = new DispatcherTimer();
                    mShuffleCardsTimer.Interval = TimeSpan.FromSeconds(Params.sParams.CardReshuffleDelay);
                    TableManager.EnableAudio();
                    // The lambda captures this card. When the reshuffle delay ends, its ID becomes
                    // the selected item, the remaining cards shuffle, the activity's bank words
                    // are tossed onto the board and the first asker is prompted.
                    mShuffleCardsTimer.Tick += (s, e) =>
                    {
                        mShuffleCardsTimer.Stop();
                        SelectedItem = card.ID;
                        mBoard.ShuffleCards();
                        mBoard.CreateBankWords(BankWord);
                        SetNextAsker();
                        soundPlayer.Stop();
                        TableManager.PlayLocalizedAudio(soundPlayer, kAskAQuestionFilename);
                    };
                    mShuffleCardsTimer.Start();
                }
            }
            else
            {
                GeneralTransform transform = card.TransformToVisual(mBoard.UIElement);
                Point to = transform.Transform(cardPoint);
                var parking = FindParkingAt(to, Params.sParams.CardDropRadius);
                if (parking != null)
                {
                    TransferCardToParking(card, parking);
                }
            }
        }

        /// <summary>
        /// Shrinks the other cards and opens the chooser's well. It then sinks the chosen card into
        /// the well, rotated to match the edge that holds the chooser's panel.
        /// </summary>
        private void SetSecretCard(ImageCard card)
        {
            mBoard.ShrinkRemainigCards(card);
            ChooserPanel.OpenWell();
            mBoard.SinkCard(card, ChooserPanel, PanelRotation(ChooserPanel));
            var milestone = new Milestone("Set-SecretCard");
            milestone.Attach(new MilestoneProperty("Secret-Card", card.ToString()));
            TableManager.TestManager.ProcessMilestone(milestone);
        }

        /// <summary>
        /// Finds the stack panel that contains the player's area and returns the rotation of its
        /// docking edge. It returns 0 when no stack panel contains that area.
        /// </summary>
        double PanelRotation(PlayerPanel playerPanel)
        {
            foreach (var sp in mStackPanels)
            {
                if (sp.Children.Contains(playerPanel.PlayersArea))
                {
                    EdgeDock dock = EdgeDockPanel.GetEdgeDock(sp);
                    return EdgeDockPanel.GetRotation(dock);
                }
            }
            return 0;
        }

        /// <summary>
        /// Every panel gets the card: the owning parking as its own card and each other panel as
        /// someone else's. That ownership is what SpitCardsBack later checks to decide which images
        /// go back to the board. The card then leaves the board.
        /// </summary>
        void TransferCardToParking(ImageCard card, CardParking onParking)
        {
            foreach (PlayerPanel panel in mPlayerPanels)
            {
                if (panel.Parking == onParking)
                    panel.AddOwnCard(card);
                else
                    panel.AddOthersCard(card);
            }
            mBoard.RemoveCard(card);
        }

        /// <summary>
        /// Converts the board point into each non-chooser panel's coordinates and returns the first
        /// parking within the radius, in panel order. It returns null when none matches; the
        /// chooser's parking is never returned.
        /// </summary>
        CardParking FindParkingAt(Point boardPoint, double radius)
        {
            foreach (PlayerPanel panel in mPlayerPanels)
            {
                if (panel != ChooserPanel)
                {
                    var transform = mBoard.UIElement.TransformToVisual(panel.PlayersArea);
                    Point to = transform.Transform(boardPoint);
                    if (panel.InParking(to, radius))
                        return panel.Parking;
                }
            }
            return null;
        }

        /// <summary>
        /// Mirrors a removal from one parking on every other panel. It then puts the card with that
        /// ID back on the board at the release point, relative to the sending panel's area. args.ID
        /// must index a built card in mCards.
        /// </summary>
        private void panel_ImageRemoved(object sender, CardParking.ImageRemovedArgs args)
        {
            foreach (PlayerPanel panel in mPlayerPanels)
            {
                if (panel != sender)
                {
                    panel.RemoveImage(args.ID);
                }
            }
            ImageCard card = mCards[args.ID];
            mBoard.AddCardAt(card, ((PlayerPanel)sender).PlayersArea, args.ReleasePoint);
        }

        /// <summary>
        /// Allows closing only while the activity chooser is shown. Otherwise it abandons the
        /// round, returns to activity selection and refuses the close.
        /// </summary>
        public bool CloseRequested()
        {
            if (mBoard.IsChoosingActivity)
                return true;
            SwitchActivity();
            return false;
        }

        /// <summary>
        /// Raised by LoadError to report configuration load failures to subscribers.
        /// </summary>
        public event ContentEventHandler Loaded;

        /// <summary>
        /// Runs the content converters first and stops if they fail. It then starts two independent
        /// asynchronous loads, the XML configuration and the audio file, whose completion order is
        /// not fixed.
        /// </summary>
        public void LoadConfig()
        {
            if (!ContentConverter.Convert(ConverterFactory.CreateConverters()))
                return;

            ContentManager content = new ContentManager();
            content.Loaded += new ContentEventHandler(content_Loaded);
            content.LoadXml(kConfigFilename);

            // load audio source
            ContentManager audioContent = new ContentManager();
            audioContent.Loaded += new ContentEventHandler(audioContent_Loaded);
            audioContent.LoadSound(kGoodQuestionFilename);
        }

        /// <summary>
        /// On a successful load, the sound player field is replaced by the loaded MediaElement and
        /// set to manual playback. A cancelled or failed load leaves the existing player.
        /// </summary>
        void audioContent_Loaded(object sender, ContentEventArgs e)
        {
            if (!e.Cancelled && e.Error == null)
            {
                soundPlayer = e.Content as MediaElement;
                soundPlayer.SetManualPlayback(true);
            }
        }

        /// <summary>
        /// On failure it reports the error and hides every panel. Otherwise it parses the document
        /// into activities and shows the activity chooser.
        /// </summary>
        void content_Loaded(object sender, ContentEventArgs e)
        {
            if (e.Cancelled || e.Error != null)
            {
                LoadError(new ContentEventArgs(e.Error));
                foreach (PlayerPanel panel in mPlayerPanels)
                {
                    panel.Hide();
                }
                return;
            }

            var xml = e.Content as XDocument;
            LoadContent(xml, true);
            SelectActivity();
        }

        /// <summary>
        /// Returns false for a null document; otherwise it validates and loads it through the
        /// overload, with the activity images loaded when bLoadImages is true.
        /// </summary>
        public bool LoadContent(XDocument root, bool bLoadImages)
        {
            if (root != null)
            {
                XElement xlapp = null;
                return LoadContent(root, ref xlapp, bLoadImages);
            }
            return false;
        }

        /// <summary>
        /// Validates the root element, its name and its version in turn, reporting each mismatch
        /// through LoadError. A missing Activities element or zero Activity elements returns false
        /// without reporting. An Activity that Activity.Load rejects stops the load with the arrays
        /// only partly filled. On success xlapp holds the TableApplication element.
        /// </summary>
        public bool LoadContent(XDocument root, ref XElement xlapp, bool bLoadActivityImage)
        {
            xlapp = root.Element(kTableApplication);
            if (xlapp == null)
            {
                LoadError(String.Format("Missing [{0}] tag", kTableApplication));
                return false;
            }

            var attrib = xlapp.Attribute(kNameTag);
            if (attrib == null || attrib.Value != kAppName)
            {
                LoadError(String.Format("[{0}.name] attribute must be [{1}]", kTableApplication, kAppName));
                return false;
            }

            attrib = xlapp.Attribute(kVersionTag);
            if (attrib == null || attrib.Value != kVersion)
            {
                LoadError(String.Format("[{0}.version] attribute must be [{1}]", kTableApplication, kVersion));
                return false;
            }

            var xlActivities = xlapp.Element(kActivities);
            if (null == xlActivities)
                return false;
            var xlAllActivities =  xlActivities.Elements(kActivity);
            if (xlAllActivities.Count() == 0)
                return false;
            m_Activities = new Activity[xlAllActivities.Count()];
            m_ActivityNames = new string[xlAllActivities.Count()];
            int i = 0;
            foreach (var xlActivity in xlAllActivities)
            {
                m_Activities[i] = Activity.Load(xlActivity);
                if (m_Activities[i] == null)
                    return false;
                m_ActivityNames[i] = m_Activities[i].Name;
                ++i;
            }

            // Activity image names are collected in activity order, so the loaded images pair up
            // by index with ActivityNames in the chooser.
            var names = new string[m_Activities.Length];
            for (i = 0; i < names.Length; ++i)
                names[i] = m_Activities[i].ActivityImage;

            if (bLoadActivityImage)
            {
                var imageLoader = new ContentManager.ImageArrayLoader(names);
                imageLoader.Completed += new ContentManager.ImageArrayLoader.ImagesLoadedHandler(activityImages_Completed);
                imageLoader.Go();
            }
            return true;
        }

        /// <summary>
        /// Keeps the loaded activity images and passes them, with the names, to the activity
        /// chooser. If no chooser is connected yet, they are only stored.
        /// </summary>
        void activityImages_Completed(object sender, EventArgs e)
        {
            var loader = sender as ContentManager.ImageArrayLoader;
            mActivityImages = loader.Images;
            if (mActivityChooser != null)
            {
                mActivityChooser.SetData(mActivityImages, this.ActivityNames);
            }
        }

        /// <summary>
        /// The background loads only when the activity names one. The card images load through a
        /// separate loader, so the two can finish in any order.
        /// </summary>
        void LoadActivityBitmaps()
        {
            mBackground = null;
            if (!String.IsNullOrEmpty(BackgroundFName))
            {
                ContentManager content = new ContentManager();
                content.Loaded += new ContentEventHandler(BackgroundImage_Loaded);
                content.LoadImage(BackgroundFName);
            }
            var imageLoader = new ContentManager.ImageArrayLoader(FNames);
            imageLoader.Completed += new ContentManager.ImageArrayLoader.ImagesLoadedHandler(imageLoader_Completed);
            imageLoader.Go();
        }

        /// <summary>
        /// Copies loaded images into cardBMPs. A failed load whose file name exists gets the
        /// access-blocked placeholder, and a null file name stays null. The board is then given the
        /// card array, which BuildImageCards fills, and Reset starts the first spin.
        /// </summary>
        void imageLoader_Completed(object sender, EventArgs e)
        {
            var loader = sender as ContentManager.ImageArrayLoader;
            cardBMPs = new ImageSource[loader.Images.Length];
            for (int i = 0; i < loader.Images.Length; i++)
            {
                if (loader.Images[i] != null)
                    cardBMPs[i] = loader.Images[i];
                else if (FNames[i] != null)
                {
                    cardBMPs[i] = new BitmapImage(ImageLibrary.AccessBlocked);
                }
                else
                    cardBMPs[i] = null;
            }

            // load cards
            mCards = new ImageCard[FNames.Length];
            mBoard.SetCards(mCards);
            BuildImageCards();
            Reset();
        }

        /// <summary>
        /// Keeps the activity background if one arrived, and acts only once the main control is
        /// set. With an image, a new image canvas is sized to the background canvas and added over
        /// a white background, and the fitting scale transform is applied. Without one, the default
        /// background bitmap is used as the brush.
        /// </summary>
        void BackgroundImage_Loaded(object sender, ContentEventArgs e)
        {
            if (e.Content != null)
            {
                mBackground = e.Content as BitmapImage;
            }

            if (m_mainControl != null)
            {
                m_whiteCanvas = new Canvas();

                if (mBackground != null)
                {
                    var imageBrush = new ImageBrush();
                    imageBrush.ImageSource = mBackground;
                    imageBrush.Stretch = Stretch.Fill;
    

                    m_ScaleTransform = Display.ApplyStretchOrScale(mBackground.PixelWidth, mBackground.PixelHeight);
                    m_ScaleTransform.CenterX = WIDTH / 2;
                    m_ScaleTransform.CenterY = HEIGHT / 2;
                    double horz = Display.HorizontalRecovery;
                    double vert = Display.VerticalRecovery;

                    m_whiteCanvas.Background = imageBrush;

                    //Set the layout size
                    mBackgroundCanvas.SetValue(StackPanel.BackgroundProperty, new SolidColorBrush(Colors.White));
                    if (mBackgroundCanvas.Children.Contains(m_whiteCanvas))
                        mBackgroundCanvas.Children.Remove(m_whiteCanvas);
                    else
                    {
                        m_whiteCanvas.Width = mBackgroundCanvas.ActualWidth;
                        m_whiteCanvas.Height = mBackgroundCanvas.ActualHeight;
                    }
                    mBackgroundCanvas.Children.Add(m_whiteCanvas);

                    mBackgroundCanvas.RenderTransform = m_ScaleTransform;
                }
                else
                {
                    mBackgroundCanvas.Background = ImageLibrary.NarrowItDownBG.BrushFromBitmap();
                }
            }
        }

        /// <summary>
        /// Raises Loaded with the error arguments when there are subscribers; otherwise the error
        /// is dropped.
        /// </summary>
        private void LoadError(ContentEventArgs contentEventArgs)
        {
            if (Loaded != null)
                Loaded(this, contentEventArgs);
        }

        /// <summary>
        /// Wraps the message in an Exception so that string errors reach subscribers the same way
        /// as content errors.
        /// </summary>
        private void LoadError(string szMessage)
        {
            LoadError(new ContentEventArgs(new System.Exception(szMessage)));
        }
    }
}
