using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using mivaVel.Preview;
using mivaVel.Content;
using mivaVel.Overlay;
using mivaVel.Controls;
using mivaVel.Table;
using mivaVel.Testing;
using mivaVel.Resources;
using Media.Resources;
using System.Threading;
using System.Windows.Threading;
using mivaVel.ContentConverter;
using Converters;

namespace Media
{
  /// <summary>
  /// MediaManager class
  /// </summary>
  public class MediaManager : TableApplicationManager, INavigable
  {
    /// <summary>
    /// Target Width of Media file
    /// </summary>
    private static readonly int TARGET_WIDTH = 200;

    /// <summary>
    /// Target Height of Media file
    /// </summary>
    private static readonly int TARGET_HEIGHT = 200;

    /// <summary>
    /// Random range value of angle
    /// </summary>
    private static readonly int ANGLE_RANDOM = 100;

    /// <summary>
    /// Angle Adjustment value
    /// </summary>
    private static readonly int ANGLE_ADJUSTMENT = 50;

    /// <summary>
    /// Video Load Wait Count
    /// </summary>
    private static readonly int VIDEO_LOAD_WAIT_COUNT = 250;

    /// <summary>
    /// Video Load Sleep
    /// </summary>
    private static readonly int VIDEO_LOAD_SLEEP = 20;

    /// <summary>
    /// Tolerance point for assert position value.
    /// </summary>
    private static readonly int TESTING_RESTPOSITION_TOLERANCE = 15;

    /// <summary>
    /// Tolerance point for assert Angle value.
    /// </summary>
    private static readonly int TESTING_RESTANGLE_TOLERANCE = 10;

    /// <summary>
    /// Camera test delay in milisecond
    /// </summary>
    private static readonly int CHECK_CAMERA_DELAY = 500;

    /// <summary>
    /// The Document camera refreshing delay
    /// </summary>
    private static readonly int DOC_CAM_REFRESH = 67;

    /// <summary>
    /// Media Canvas
    /// </summary>
    private Canvas m_MediaCanvas;

    /// <summary>
    /// Indicates the table is used for Presentation or not
    /// </summary>
    private bool m_Presentation;

    /// <summary>
    /// Min value of Zooming query scale
    /// </summary>
    private double m_MinScale;

    /// <summary>
    /// Max Value of Zooming query scale
    /// </summary>
    private double m_MaxScale;

    /// <summary>
    /// Corner Dock Panel Control
    /// </summary>
    private CornerDockPanel m_cornerDockPanel;

    /// <summary>
    /// Document Camera Control
    /// </summary>
    private DraggableDocumentCamera m_docCamControl;

    /// <summary>
    /// Document Camera Button
    /// </summary>
    private TouchImageButton m_docCamButton;

    /// <summary>
    /// Threading using to fetch the image from camera
    /// </summary>
    private Action m_docCamFetcher;

    /// <summary>
    /// The running fetch, handed back to EndInvoke
    /// </summary>
    private IAsyncResult m_docCamFetchResult;

    /// <summary>
    /// Dispatcher timer for repeating capturing
    /// </summary>
    private DispatcherTimer m_docCamChecker;

    /// <summary>
    /// Boolean checker for refreshing the camera 
    /// </summary>
    private bool m_docCamRefresh;

    /// <summary>
    /// Content Loader instance
    /// </summary>
    private ContentLoader mLoader;

    /// <summary>
    /// MediaManager contractor
    /// </summary>
    public MediaManager()
      : base()
    {
      // The canvas is pinned to the fixed presentation size so that the random placement and the
      // centred camera position below always use the same bounds.
      m_MediaCanvas = new Canvas();
      m_MediaCanvas.MinWidth = WIDTH;
      m_MediaCanvas.MinHeight = HEIGHT;
      m_MediaCanvas.MaxWidth = WIDTH;
      m_MediaCanvas.MaxHeight = HEIGHT;
      Children.Add(m_MediaCanvas);
      Loaded += new RoutedEventHandler(MediaManager_Loaded);
      Unloaded += new RoutedEventHandler(MediaManager_Unloaded);
    }

    /// <summary>
    /// Media Manager loaded event control.
    /// </summary>
    /// <param name="sender">source object</param>
    /// <param name="e">event args</param>
    private void MediaManager_Loaded(object sender, RoutedEventArgs e)
    {
      // If converting the configuration to the current format fails, nothing is loaded and the
      // document camera is never created.
      if (!ContentConverter.Convert(ConverterFactory.CreateConverters()))
      {
        return;
      }
      // Loading is chained: the config is read first, then its background, and only after that are
      // the media placed (see PostBackgroundLoaded).
      var manager = new ContentManager();
      manager.Loaded += new ContentEventHandler(Content_Loaded);
      manager.LoadXml("config.xml");

      // For document camera scene.
      InitializeDocumentCamera();
    }

    /// <summary>
    /// MediaManager Unloaded Event control
    /// </summary>
    /// <param name="sender">source</param>
    /// <param name="e">event args</param>
    private void MediaManager_Unloaded(object sender, RoutedEventArgs e)
    {
      Milestone milestone = new Milestone("Close-Media");
      milestone.Attach(new MilestoneProperty("Close-Media", true));
      TableManager.TestManager.ProcessMilestone(milestone);

      // Clearing the refresh flag ends the fetch loop on its worker thread after its current
      // sleep.
      StopDocumentCameraFetch();
      // This relies on InitializeDocumentCamera having run; if Loaded returned early after a
      // failed conversion, the fetcher and the timer are still null here.
      m_docCamFetcher.EndInvoke(m_docCamFetchResult);
      m_docCamChecker.Stop();
    }

    /// <summary>
    /// Content Loaded event control
    /// </summary>
    /// <param name="sender">source object</param>
    /// <param name="e">event args</param>
    private void Content_Loaded(object sender, ContentEventArgs e)
    {
      // Content that is not an XML document is ignored, so no background or media get loaded.
      var doc = e.Content as System.Xml.Linq.XDocument;
      if (doc == null)
      {
        return;
      }

      mLoader = new ContentLoader(doc);
      var manager = new ContentManager();
      manager.Loaded += new ContentEventHandler(Background_Loaded);
      manager.LoadImage(mLoader.Background);
    }

    /// <summary>
    /// Post background loaded event control
    /// </summary>
    protected override void PostBackgroundLoaded()
    {
      // The presentation flag and scale limits are copied out here because mLoader is dropped at
      // the end of this method.
      m_Presentation = mLoader.Presentation;
      m_MinScale = mLoader.MinScale;
      m_MaxScale = mLoader.MaxScale;

      // Load media
      foreach (var model in mLoader.MediaModels)
      {
        // Pictures and videos load asynchronously, so controls are added to the canvas in the
        // order their loads finish, not in config order.
        LoadModel(model);
      }

      // Play instruction
      if (mLoader.InstructionsAudioMode != AudioMode.None || mLoader.InstructionsText != null)
      {
        TableManager.PlayInstruction(mLoader.InstructionsText, mLoader.InstructionsAudioMode, mLoader.InstructionsAudioContent);
      }

      // Dropping the loader releases the parsed config; nothing may read mLoader after this point.
      mLoader = null;
    }

    /// <summary>
    /// Load a media model
    /// </summary>
    /// <param name="model">media model</param>
    private void LoadModel(MediaModel model)
    {
      // The top-left corner is chosen so a 200 by 200 item stays inside the canvas; with a 1024 by
      // 768 presentation, X falls in 0..823 and Y in 0..567.
      var position = new Point(
        TableManager.Random.Next(WIDTH - TARGET_WIDTH),
        TableManager.Random.Next(HEIGHT - TARGET_HEIGHT));
      var size = new Size(TARGET_WIDTH, TARGET_HEIGHT);
      // Random.Next(100) gives 0..99, so the starting tilt is between -50 and 49 degrees.
      double angle = TableManager.Random.Next(ANGLE_RANDOM) - ANGLE_ADJUSTMENT;

      // The extension check is case-sensitive, and any file with another extension is skipped
      // without a control or a milestone.
      if (model.FileName.EndsWith(".jpg") ||
        model.FileName.EndsWith(".png") ||
        model.FileName.EndsWith(".gif"))
      {
        var manager = new ContentManager();
        manager.Loaded += new ContentEventHandler(
          delegate(object sender, ContentEventArgs e)
          {
            // A picture that fails to load is still placed, showing the unsupported-content image.
            var image = e.Content as BitmapImage;
            if (image == null)
            {
              image = ResourceHelper.UnsupportedContentImage;
            }

            var control = new DraggableImage(position, size, angle, image, m_Presentation, m_MinScale, m_MaxScale);
            control.AudioMode = model.AudioMode;
            control.AudioContent = model.AudioContent;
            control.SetScaleTransformForPresentation(HorizontalRecovery, VerticalRecovery);
            control.RestPositionReached += new EventHandler(Image_RestPositionReached);
            m_MediaCanvas.Children.Add(control);
          });
        manager.LoadImage(model.FileName);

        // Store Test Milestone
        Milestone milestone = new Milestone("Load-Image");
        milestone.Attach(new MilestoneProperty("Image-AudioMode", model.AudioMode));
        if (model.AudioContent != null)
        {
          milestone.Attach(new MilestoneProperty("Image-AudioContent", model.AudioContent));
        }
        milestone.Attach(new MilestoneProperty("Image-Loading", model.FileName));
        milestone.Attach(new MilestoneProperty("Image-Position", position.ToString()));
        milestone.Attach(new MilestoneProperty("Image-Size", size.ToString()));
        milestone.Attach(new MilestoneProperty("Image-Angle", angle, 0));
        TableManager.TestManager.ProcessMilestone(milestone);
      }
      else if (model.FileName.EndsWith(".avi") ||
        model.FileName.EndsWith(".wmv"))
      {
        var manager = new ContentManager();
        manager.Loaded += new ContentEventHandler(
          delegate(object sender, ContentEventArgs e)
          {
            // A failed video load is shown as an unsupported-content image with no audio and no
            // rest-position milestone.
            var video = e.Content as MediaElement;
            if (video == null)
            {
              // The video failed to load.
              ///////////////////////////////////////////////////////////////////////
              var image = ResourceHelper.UnsupportedContentImage;
              var control = new DraggableImage(position, size, angle, image, m_Presentation, m_MinScale, m_MaxScale);
              control.SetScaleTransformForPresentation(HorizontalRecovery, VerticalRecovery);
              m_MediaCanvas.Children.Add(control);

              // Store Test Milestone
              Milestone failedMilestone = new Milestone("Video-Load");
              // The property key "Video-Unsupportred" is a milestone name; tests may match it
              // exactly as written.
              failedMilestone.Attach(new MilestoneProperty("Video-Unsupportred", control.ToString()));
              failedMilestone.Attach(new MilestoneProperty("Video-Position", position.ToString()));
              failedMilestone.Attach(new MilestoneProperty("Video-Size", size.ToString()));
              failedMilestone.Attach(new MilestoneProperty("Video-Angle", angle, 0));
              TableManager.TestManager.ProcessMilestone(failedMilestone);
            }
            else
            {
              // The video loaded successfully.
              ///////////////////////////////////////////////////////////////////////
              var control = new DraggableVideo(position, size, angle, video, m_Presentation, m_MinScale, m_MaxScale);
              control.AudioMode = model.AudioMode;
              control.AudioContent = model.AudioContent;
              control.SetScaleTransformForPresentation(HorizontalRecovery, VerticalRecovery);
              control.RestPositionReached += new EventHandler(Video_RestPositionReached);
              m_MediaCanvas.Children.Add(control);
            }

          });
        manager.LoadVideo(model.FileName);

        // Store Test Milestone
        Milestone milestone = new Milestone("Load-Video");
        milestone.Attach(new MilestoneProperty("Video-AudioMode", model.AudioMode));
        if (model.AudioContent != null)
        {
          milestone.Attach(new MilestoneProperty("Video-AudioContent", model.AudioContent));
        }
        milestone.Attach(new MilestoneProperty("Video-Loading", model.FileName));
        milestone.Attach(new MilestoneProperty("Video-Position", position.ToString()));
        milestone.Attach(new MilestoneProperty("Video-Size", size.ToString()));
        milestone.Attach(new MilestoneProperty("Video-Angle", angle, 0));
        TableManager.TestManager.ProcessMilestone(milestone);
      }
    }

    /// <summary>
    /// Image Rest Position Reached event control
    /// </summary>
    /// <param name="sender">source object</param>
    /// <param name="e">event args</param>
    private void Image_RestPositionReached(object sender, EventArgs e)
    {
      // The sender is expected to be a DraggableImage; any other sender would make the property
      // reads throw.
      var image = sender as DraggableImage;
      Milestone milestone = new Milestone("Image-RestPositionReached");
      // Position and angle are compared with tolerances of 15 and 10, while scale is compared
      // exactly.
      milestone.Attach(new MilestoneProperty("Image-TransformX", image.TranslateTransform.X, TESTING_RESTPOSITION_TOLERANCE));
      milestone.Attach(new MilestoneProperty("Image-TransformY", image.TranslateTransform.Y, TESTING_RESTPOSITION_TOLERANCE));
      milestone.Attach(new MilestoneProperty("Image-Angle", image.RotateTransform.Angle, TESTING_RESTANGLE_TOLERANCE));
      milestone.Attach(new MilestoneProperty("Image-ScaleX", image.ScaleTransform.ScaleX, 0));
      milestone.Attach(new MilestoneProperty("Image-ScaleY", image.ScaleTransform.ScaleY, 0));
      TableManager.TestManager.ProcessMilestone(milestone);
    }

    /// <summary>
    /// Video Rest Position Reached event control
    /// </summary>
    /// <param name="sender">source object</param>
    /// <param name="e">event args</param>
    private void Video_RestPositionReached(object sender, EventArgs e)
    {
      var video = sender as DraggableVideo;
      Milestone milestone = new Milestone("Video-RestPositionReached");
      milestone.Attach(new MilestoneProperty("Video-TransformX", video.TranslateTransform.X, TESTING_RESTPOSITION_TOLERANCE));
      milestone.Attach(new MilestoneProperty("Video-TransformY", video.TranslateTransform.Y, TESTING_RESTPOSITION_TOLERANCE));
      milestone.Attach(new MilestoneProperty("Video-Angle", video.RotateTransform.Angle, TESTING_RESTANGLE_TOLERANCE));
      milestone.Attach(new MilestoneProperty("Video-ScaleX", video.ScaleTransform.ScaleX, 0));
      milestone.Attach(new MilestoneProperty("Video-ScaleY", video.ScaleTransform.ScaleY, 0));
      TableManager.TestManager.ProcessMilestone(milestone);
    }

    /// <summary>
    /// Initialize Document Camera 
    /// </summary>
    private void InitializeDocumentCamera()
    {
      // The guard lets this setup run only once, even if Loaded fires again.
      if (m_docCamControl == null)
      {
        // Create Button
        BitmapImage bmp = new BitmapImage(Media.Resources.ImageLibrary.DocumentCamera.Button);
        m_docCamButton = new TouchImageButton(bmp, bmp.PixelWidth, bmp.PixelHeight);
        m_docCamButton.Click += OnDocumentCameraOpened;
        Main main = TableManager.RootControl as Main;
        // This assumes the root control is Main and that its corner dock panel already exists;
        // otherwise the cast yields null and this line throws.
        main.m_cornerDockPanel.Children.Insert(0, m_docCamButton);
        CornerDockPanel.SetCornerDock(m_docCamButton, CornerDock.BottomRightCorner, true);
        // The button is scaled by both this manager's scale and the presentation recovery factors,
        // so it matches the scaled table content.
        m_docCamButton.SetScaleTransform(ScaleTransform.ScaleX * HorizontalRecovery, ScaleTransform.ScaleY * VerticalRecovery);
        // The button stays hidden until CheckCamera detects a camera.
        HideDocumentCameraButton();

        // Create Control
        Point position = new Point(
          (m_MediaCanvas.MaxWidth - TARGET_WIDTH) / 2,
          (m_MediaCanvas.MaxHeight - TARGET_HEIGHT) / 2);
        Size size = new Size(TARGET_WIDTH, TARGET_HEIGHT);
        double angle = TableManager.Random.Next(ANGLE_RANDOM) - ANGLE_ADJUSTMENT;
        Milestone milestone = new Milestone("Init-DocCam");
        milestone.Attach(new MilestoneProperty("DocCam-position", position.ToString()));
        milestone.Attach(new MilestoneProperty("DocCam-size", size.ToString()));
        milestone.Attach(new MilestoneProperty("DocCam-angle", angle, 0));
        TableManager.TestManager.ProcessMilestone(milestone);

        m_docCamControl = new DraggableDocumentCamera(position, size, angle, m_Presentation, m_MinScale, m_MaxScale);
        m_docCamControl.OnImageCaptured += OnDocumentCameraCapturedImage;
        m_docCamControl.OnClosedDocumentCamera += OnDocumentCameraClosed;
        // The camera starts hidden, so frames are fetched in the background before the user opens
        // it.
        m_docCamControl.Visibility = Visibility.Hidden;
        m_docCamControl.SetScaleTransformForPresentation(HorizontalRecovery, VerticalRecovery);
        m_MediaCanvas.Children.Add(m_docCamControl);

        // The fetch loop starts before the presence timer, so it polls the camera even while the
        // control is hidden.
        StartDocumentCameraFetch();

        // Set up dispatcher timer to periodically check (twice a second) for a camera.
        m_docCamChecker = new DispatcherTimer();
        m_docCamChecker.Tick += new EventHandler(CheckCamera);
        m_docCamChecker.Interval = TimeSpan.FromMilliseconds(CHECK_CAMERA_DELAY);
        m_docCamChecker.Start();
      }
    }

    /// <summary>
    /// Check the camera is plugged in or not
    /// </summary>
    /// <param name="sender">the object that sent the event</param>
    /// <param name="args">any extra event args</param>
    private void CheckCamera(object sender, EventArgs args)
    {
      // With no camera, both the button and the open camera are hidden. With a camera, the button
      // is shown only while the camera itself is hidden, so the two are never visible together.
      if (!m_docCamControl.CheckCamera())
      {
        // if no camera
        HideDocumentCameraButton();
        HideDocumentCamera();
        return;
      }
      // if one camera
      if (m_docCamControl.Visibility == Visibility.Hidden)
      {
        ShowDocumentCameraButton();
      }
      else
      {
        HideDocumentCameraButton();
      }
    }

    /// <summary>
    /// Start the document camera fetch thread
    /// </summary>
    private void StartDocumentCameraFetch()
    {
      // The refresh flag stops a second fetch loop from starting while one is already running.
      if (m_docCamControl != null && !m_docCamRefresh)
      {
        m_docCamRefresh = true;
        m_docCamFetcher = new Action(DocumentCameraFetch);
        // BeginInvoke runs the loop on a thread-pool thread, so it never blocks the UI thread.
        m_docCamFetchResult = m_docCamFetcher.BeginInvoke(null, null);
      }
    }

    /// <summary>
    /// Stops the live thread
    /// </summary>
    private void StopDocumentCameraFetch()
    {
      // Clearing the flag only asks the loop to stop; it finishes its current sleep before it sees
      // the change.
      m_docCamRefresh = false;
      m_docCamControl.Visibility = Visibility.Hidden;
    }

    /// <summary>
    /// Captures a frame from the web cam and displays it
    /// </summary>
    private void DocumentCameraFetch()
    {
      while (m_docCamRefresh)
      {
        // UpdateCamera runs on the worker thread; drawing is handed to the dispatcher because UI
        // elements may only be touched on their own thread.
        if (m_docCamControl.UpdateCamera())
        {
          m_docCamControl.Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(DocumentCameraUpdate));
          // A delay of 67 ms gives about 15 frames a second, while a missing frame backs off to
          // the 500 ms presence-check rate.
          Thread.Sleep(DOC_CAM_REFRESH);
        }
        else
        {
          Thread.Sleep(CHECK_CAMERA_DELAY);
        }
      }
    }

    /// <summary>
    /// Update the Document Camera UI
    /// </summary>
    private void DocumentCameraUpdate()
    {
      m_docCamControl.UpdateUI();
    }

    /// <summary>
    /// Show the document camera.
    /// </summary>
    private void ShowDocumentCamera() 
    {
      m_docCamControl.Visibility = Visibility.Visible;
      // The camera is brought above the existing media whenever it is opened.
      m_docCamControl.AssignNextZIndex();
    }

    /// <summary>
    /// Hide the document camera.
    /// </summary>
    private void HideDocumentCamera() 
    {
      m_docCamControl.Visibility = Visibility.Hidden;
    }

    /// <summary>
    /// Show the document camera button.
    /// </summary>
    private void ShowDocumentCameraButton() 
    { 
      m_docCamButton.Visibility = Visibility.Visible;
    }

    /// <summary>
    /// Hide the document camera button.
    /// </summary>
    private void HideDocumentCameraButton() 
    { 
      m_docCamButton.Visibility = Visibility.Hidden;
    }

    /// <summary>
    /// Image Captured event control
    /// </summary>
    /// <param name="img">captured BitmapImage</param>
    private void OnDocumentCameraCapturedImage(BitmapImage img)
    {
      // The new picture takes the camera's position, angle and scale, so it appears where the
      // camera was.
      Point position = m_docCamControl.PicturePosition;
      Size size = new Size(TARGET_WIDTH, TARGET_HEIGHT);
      double angle = m_docCamControl.RotateTransform.Angle;
      var control = new DraggableImage(position, size, angle, img, m_Presentation, m_MinScale, m_MaxScale);
      control.RestPositionReached += new EventHandler(Image_RestPositionReached);
      control.SetScaleTransformForPresentation(HorizontalRecovery, VerticalRecovery);
      // These overwrite the scale that was just set for the presentation, so the camera's own
      // scale wins.
      control.ScaleTransform.ScaleX = m_docCamControl.ScaleTransform.ScaleX;
      control.ScaleTransform.ScaleY = m_docCamControl.ScaleTransform.ScaleY;
      m_MediaCanvas.Children.Add(control);

      // Bring the captured image to the front
      control.AssignNextZIndex();

      // Store Test Milestone
      Milestone milestone = new Milestone("DocCam-Capture");
      milestone.Attach(new MilestoneProperty("Capture-position", position.ToString()));
      milestone.Attach(new MilestoneProperty("Capture-size", size.ToString()));
      milestone.Attach(new MilestoneProperty("Capture-angle", angle, 0));
      TableManager.TestManager.ProcessMilestone(milestone);

      // Hide Camera
      HideDocumentCamera();
      ShowDocumentCameraButton();
    }

    /// <summary>
    /// Document Camera opened event control
    /// </summary>
    /// <param name="sender">source</param>
    /// <param name="args">event args</param>
    public void OnDocumentCameraOpened(object sender, EventArgs args)
    {
      ShowDocumentCamera();
      Milestone milestone = new Milestone("Open-DocCam");
      TableManager.TestManager.ProcessMilestone(milestone);
      // CheckCamera is called at once so the button hides now instead of waiting for the next
      // timer tick.
      CheckCamera(null, null);
    }

    /// <summary>
    /// Document Camera closed event control
    /// </summary>
    private void OnDocumentCameraClosed()
    {
      HideDocumentCamera();
      Milestone milestone = new Milestone("Close-DocCam");
      TableManager.TestManager.ProcessMilestone(milestone);
      CheckCamera(null, null);
    }

    #region Navigator

    /// <summary>
    /// The value indicates that the next question is supported or not.
    /// </summary>
    public bool IsNextQuestionSupported
    {
      // This app has no questions, so the navigation members do nothing.
      get { return false; }
    }

    /// <summary>
    /// The value indicates that the prev question is supported or not.
    /// </summary>
    public bool IsPrevQuestionSupported
    {
      get { return false; }
    }

    /// <summary>
    /// Goes to the next question.
    /// </summary>
    public void NextQuestion()
    {
    }

    /// <summary>
    /// Goes to the prev question.
    /// </summary>
    public void PrevQuestion()
    {
    }

    #endregion
  }
}
