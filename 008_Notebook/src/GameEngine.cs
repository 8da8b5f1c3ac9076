/*
 * Loads the application's XML configuration, checks its header, sets the background and builds the
 * list of activities, then fills the chooser once the thumbnails arrive and plays any
 * instructions. Loading is asynchronous: LoadConfig leads to content_Loaded, which parses the
 * document, while the background and thumbnail images arrive later through their own callbacks.
 * ConnectAll must run before loading, because those callbacks place and fill the chooser and the
 * background canvas it stores. Picking an item starts an external process, and the exit handlers
 * for that process and for the application share the field that holds it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml.Linq;
using Notebook.Controls;
using Notebook.Resources;
using mivaVel.Testing;
using mivaVel.Overlay;
using mivaVel.Table;
using mivaVel.Table.Utilities;
using mivaVel.Content;
using mivaVel.Extensions;
using System.Windows.Media.Imaging;
using System.Globalization;
using System.Threading;

namespace Notebook
{	
	/// <summary>
	/// Handles all the events and data for running the game and activites.
	/// </summary>
	public class GameEngine
	{
		#region constants
		private const string kConfigFilename = "config.xml";
		private const string kTableApplication = "TableApplication";
        private string[] SupportedVersions = new string [] { "1.2", "2.5" };
		private const string kAppName = "Notebook";
		private const string kNameTag = "name";
		private const string kVersionTag = "version";
		private const string kVersion = "2.5";
		private const string kBackgroundTag = "background";
		private const string kInstructions = "Instructions";
        private const string kAudioMode = "audioMode";
        private const string kAudioContent = "audioContent";
        private const string kNotebookFiles = "NotebookFiles";
		private const string kNotebookFile = "NotebookFile";
		private const int notebookCloseWaitTime = 2000;
        private const int APP_LAUNCH_TOUCH_SUSPEND_TIME = 2500;
		#endregion

		/// <summary>
		/// Raised only by LoadError, carrying the failure.
		/// </summary>
		public event ContentEventHandler Loaded;		

		#region public methods

		public void LoadConfig()
		{
			ContentManager content = new ContentManager();
			content.Loaded += new ContentEventHandler(content_Loaded);
			content.LoadXml(kConfigFilename);
		}

		/// <summary>
		/// A cancelled or failed load is forwarded through Loaded. Otherwise the document is parsed
		/// with thumbnail loading enabled and the chooser is made visible.
		/// </summary>
		void content_Loaded(object sender, ContentEventArgs e)
		{
			if (e.Cancelled || e.Error != null)
			{
				LoadError(new ContentEventArgs(e.Error));
				return;
			}

			// parse the results
			XDocument root = e.Content as XDocument;
			LoadContent(root, true);
			mActivityChooser.Show();
			return;
		}

		/// <summary>
		/// Returns false without reporting anything when root is null, which is the case when the
		/// loaded content is not an XDocument.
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
		/// Checks, in order, for the TableApplication element, a name attribute equal to Notebook,
		/// and a version of 1.2 or 2.5; each failure is reported through Loaded and returns false.
		/// A missing NotebookFiles element, an empty list or an incomplete entry returns false
		/// without a report. xlapp is set to the root element before any check runs.
		/// </summary>
		public bool LoadContent(XDocument root, ref XElement xlapp, bool bLoadActivityImage)
		{
			xlapp = root.Element(kTableApplication);
			if (xlapp == null)
			{
				LoadError(string.Format("Missing [{0}] tag", kTableApplication));
				return false;
			}

			XAttribute xa = xlapp.Attribute(kNameTag);
			if (xa == null || xa.Value != kAppName)
			{
				LoadError(string.Format("[{0}.name] attribute must be [{1}]", kTableApplication, kAppName));
				return false;
			}

			xa = xlapp.Attribute(kVersionTag);
			if (xa == null)
			{
				LoadError(string.Format("Missing [{0}] tag", kVersionTag));
				return false;
			}
			// accept any of the supported versions
			bool versionOk = false;
            foreach (string versionNumber in SupportedVersions)
            {
                if (xa.Value == versionNumber)
                {
                    versionOk = true;
                    break;
                }
            }
            if (!versionOk)
            {
                LoadError(string.Format("Version no. [{0}] is not supported", xa.Value));
                return false;
            }

			// the config background, else the built-in one
			XAttribute xbackground = xlapp.Attribute(kBackgroundTag);
			// A custom background loads asynchronously and is applied in Background_Loaded. An
			// absent or empty attribute applies the built-in background right away.
			if (xbackground != null && xbackground.Value.Length > 0)
			{
				ContentManager backgroundContent = new ContentManager();
				backgroundContent.Loaded += new ContentEventHandler(Background_Loaded);
				backgroundContent.LoadImage(xbackground.Value);
			}
			else
			{
				BitmapImage background = LoadDefaultBackground();
				SetBackground(background);
			}

			XElement xinstructions = xlapp.Element(kInstructions);
			if (xinstructions != null)
			{				
				// Empty instruction text leaves the field null, which activityImages_Completed
				// treats as having no text.
				if (xinstructions.Value.Length > 0)
				{
					m_InstructionsText = xinstructions.Value;
				}

                // NOTE: audio attributes aren't important that we spend much effort on them.
                // the content may or may not be there (title & data)
                //
                XAttribute audioMode = xinstructions.Attribute(kAudioMode);
                if (audioMode != null)
                {
                    m_InstructionsAudioMode = (AudioMode)Enum.Parse(typeof(AudioMode), audioMode.Value, true);

                    XAttribute audioContent = xinstructions.Attribute(kAudioContent);
                    if (audioContent != null)
                    {
                        m_InstructionsAudioContent = audioContent.Value;
                    }
                }
			}

			XElement xactivities = xlapp.Element(kNotebookFiles);
			if (xactivities == null)
			{
				return false;
			}

			IEnumerable<XElement> xActivityList = xactivities.Elements(kNotebookFile);
			if (xActivityList.Count() == 0)
			{
				return false;
			}

			// Both arrays are sized to the number of NotebookFile elements and filled in document
			// order, so an index refers to the same activity in each.
			m_Activities = new Activity[xActivityList.Count()];
			m_ActivityNames = new string[xActivityList.Count()];
			
			// load each activity from xml
			int i=0;
			foreach (XElement xactivity in xActivityList)
			{
				m_Activities[i] = Activity.Load(xactivity);
				if (m_Activities[i] == null)
				{
					return false;
				}

				m_ActivityNames[i] = m_Activities[i].DisplayName;
				i++;
			}

            // Thumbnail paths are gathered in activity order, so the loaded images line up with
            // the names given to the chooser.
            string[] thumbnails = new string[m_Activities.Length];
            for (i = 0; i < thumbnails.Length; i++)
            {
                thumbnails[i] = m_Activities[i].Thumbnail;
            }

			// When false, no images are requested and this call does not fill the chooser.
			if (bLoadActivityImage)
			{
                ContentManager.ImageArrayLoader thumbnailLoader = new ContentManager.ImageArrayLoader(thumbnails);
				thumbnailLoader.Completed += new ContentManager.ImageArrayLoader.ImagesLoadedHandler(activityImages_Completed);
				thumbnailLoader.Go();
			}
			return true;
		}

		/// <summary>
		/// Sizes the background canvas to the image's pixel size and centres the chooser on it. For
		/// example, a 1920x1080 image with a 500x500 chooser places it at left 710 and top 290, and
		/// the chooser is then scaled to fit.
		/// </summary>
		private void SetBackground(BitmapImage background)
		{
			Brush brush = background.BrushFromBitmap();
			mBackgroundCanvas.Background = brush;

			mBackgroundSize = new Point(background.PixelWidth, background.PixelHeight);

			mBackgroundCanvas.Width = mBackgroundSize.X;
			mBackgroundCanvas.Height = mBackgroundSize.Y;

			Canvas.SetLeft(mActivityChooser.Control, (mBackgroundCanvas.Width - mActivityChooser.Control.Width) / 2.0);
			Canvas.SetTop(mActivityChooser.Control, (mBackgroundCanvas.Height - mActivityChooser.Control.Height) / 2.0);

			mActivityChooser.AdjustSize(mBackgroundSize);
		}

		private BitmapImage LoadDefaultBackground()
		{
			if (Display.ScreenAspectRatio == Display.AspectRatio.Standard)
			{
				return new BitmapImage(ImageLibrary.Background);
			}
			return new BitmapImage(ImageLibrary.Background16x9);
		}

		void Background_Loaded(object sender, ContentEventArgs e)
		{
			// If the configured image could not be loaded, the built-in background is used
			// instead.
			BitmapImage background = e.Content as BitmapImage;
			if (background == null)
			{
				background = LoadDefaultBackground();
			}
			SetBackground(background);
		}

		/// <summary>
		/// Runs once every thumbnail has loaded. It passes the images and names to the chooser,
		/// then plays instructions if there is text or an audio mode other than None.
		/// </summary>
		void activityImages_Completed(object sender, EventArgs e)
		{
			ContentManager.ImageArrayLoader loader = sender as ContentManager.ImageArrayLoader;
			mActivityImages = loader.Images;
			if (mActivityChooser != null)
			{
				mActivityChooser.SetData(mActivityImages, ActivityNames);
			}

            bool hasAudio = m_InstructionsAudioMode != AudioMode.None;
			bool hasText = m_InstructionsText != null;

			if (hasAudio || hasText)
			{
				TableManager.PlayInstruction(m_InstructionsText, m_InstructionsAudioMode, m_InstructionsAudioContent);
			}
		}

		private void LoadError(ContentEventArgs contentEventArgs)
		{
			if (Loaded != null)
			{
				Loaded(this, contentEventArgs);
			}
		}

		private void LoadError(string szMessage)
		{
			LoadError(new ContentEventArgs(new Exception(szMessage)));
		}

		#endregion

		#region properties

		public Point BackgroundDimension
		{
			get { return mBackgroundSize; }
		}

		public string[] ActivityNames
		{
			get { return m_ActivityNames; }
		}

		#endregion

		#region constructor

		/// <summary>
		/// Starts with no activity selected and hooks application exit so that a running process is
		/// stopped. If the table locale is not a valid culture name, the current UI culture stays
		/// as it is.
		/// </summary>
		public GameEngine()
		{
			iCurrentActivity = -1;
			Application.Current.Exit += new ExitEventHandler(App_Exit);

            try
            {
                Thread.CurrentThread.CurrentUICulture = new CultureInfo(TableManager.TableLocale);
            }
            catch (Exception) // if there's a failure, our default can be assumed to remain.
            {
            }
		}

		/// <summary>
		/// The Exited handler is removed first so that killing the process does not run it; the
		/// wait is capped at 2000 ms before the process is disposed.
		/// </summary>
		void App_Exit(object sender, ExitEventArgs e)
		{
			if (IsNotebookRunning)
			{
				m_NotebookInstance.Exited -= m_NotebookInstance_Exited;
				m_NotebookInstance.Kill();
				m_NotebookInstance.WaitForExit(notebookCloseWaitTime);
				m_NotebookInstance.Dispose();
				m_NotebookInstance = null;
			}
			Win32.RestoreScreenOrientation();
			Win32.MoveCursorOffScreen();
		}

		/// <summary>
		/// Stores the canvas and the chooser that the load callbacks use, adds the chooser to the
		/// canvas, and routes selections to activityChooser_ItemSelected.
		/// </summary>
		public void ConnectAll(Canvas background, ActivityChooserBase activityChooser)
		{
			mBackgroundCanvas = background;
			mActivityChooser = activityChooser;

			mBackgroundCanvas.Children.Add(mActivityChooser.Control);
			mActivityChooser.ItemSelected += new ActivityChooserBase.ItemSelectedHandler(activityChooser_ItemSelected);

		}

		/// <summary>
		/// Selections are ignored while a launched process is still running, so only one runs at a
		/// time.
		/// </summary>
		private void activityChooser_ItemSelected(object sender, int id)
		{
			if (!IsNotebookRunning)
			{
				SetActivity(id, true);
			}
		}

		public void SetMainControl(Control control)
		{
			m_mainControl = control;
		}

		/// <summary>
		/// iActivity indexes the array built by LoadContent. A test milestone naming the file is
		/// recorded before launch.
		/// </summary>
		public void SetActivity(int iActivity, bool bLoadBitmaps)
		{
			iCurrentActivity = iActivity;
			m_currentActivity = m_Activities[iCurrentActivity];

			// milestone, launch notebook activity
			Milestone mile = new Milestone("Launch-Notebook");
			mile.Attach(new MilestoneProperty("Notebook-File", m_currentActivity.File));
			TableManager.TestManager.ProcessMilestone(mile);

			try
			{
				m_NotebookInstance = new Process();
				m_NotebookInstance.StartInfo.FileName = "notebook.exe";
				m_NotebookInstance.StartInfo.WorkingDirectory = 
					System.IO.Path.Combine(TableManager.ContentDirectory, "Notebook");
				// Double quotes are stripped from the path so that it stays a single quoted
				// argument.
				m_NotebookInstance.StartInfo.Arguments = 
					string.Format("--tablemode --file \"{0}\"",
								m_currentActivity.File.Replace("\"", string.Empty));
				m_NotebookInstance.EnableRaisingEvents = true;
				m_NotebookInstance.Exited += new System.EventHandler(m_NotebookInstance_Exited);
				m_NotebookInstance.Start();
                TouchService.SuspendTouchProcessing(APP_LAUNCH_TOUCH_SUSPEND_TIME);
			}
			catch (Exception)
			{
				// don't crash if app fails to load.
				if (m_NotebookInstance != null)
				{
					// If construction or start fails, the handler is detached and the process
					// discarded, which leaves the engine ready for another selection.
					m_NotebookInstance.Exited -= m_NotebookInstance_Exited;
					m_NotebookInstance.Dispose();
					m_NotebookInstance = null;
				}
			}
		}

		/// <summary>
		/// The Process class may raise Exited on a worker thread. The field is cleared atomically,
		/// and only if it still holds this instance; if App_Exit or a newer launch has already
		/// replaced it, the screen is not restored here.
		/// </summary>
		void m_NotebookInstance_Exited(object sender, EventArgs e)
		{
			Process exitedInstance = (Process)sender;
			exitedInstance.Dispose();
			if (Interlocked.CompareExchange(ref m_NotebookInstance, null, exitedInstance) != exitedInstance)
			{
				return;
			}
			Win32.RestoreScreenOrientation();
			Win32.MoveCursorOffScreen();
		}

		/// <summary>
		/// True only while a launched process exists and has not exited. A null field means nothing
		/// was launched, the launch failed, or the process was cleared on exit.
		/// </summary>
		public bool IsNotebookRunning
		{
			get
			{
				return m_NotebookInstance != null && !m_NotebookInstance.HasExited;
			}
		}
		#endregion

		#region constructor variables

		private int iCurrentActivity;
        private Canvas mBackgroundCanvas;
		private ActivityChooserBase mActivityChooser;
		private BitmapImage[] mActivityImages;
		private Activity[] m_Activities;
		private Activity m_currentActivity;
		private Control m_mainControl;
		private string[] m_ActivityNames;
		private Point mBackgroundSize;
		private Process m_NotebookInstance;
		private string m_InstructionsText;
        private AudioMode m_InstructionsAudioMode;
        private string m_InstructionsAudioContent;

		#endregion
	}
}
