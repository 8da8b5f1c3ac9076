/*
 * Static entry point a table application uses for setup, test mode, settings, audio and closing.
 * Initialize or RunTable stores the root control and layout panel, reads the command line for a
 * test mode, seeds the shared Random to match, and initialises the test manager and mouse filter.
 * Most settings and localisation calls are then forwarded to one TableFrameworkWPF instance held
 * in a static field. Overlay playback goes through a lazily created OverlayClient, and touch input
 * is suppressed while compliments and instructions play.
 */
namespace mivaVel.Table
{
    using System;
    using System.Linq;
    using System.Windows.Controls;
    using System.Windows.Threading;
    using mivaVel.Overlay;
    using mivaVel.Testing;
    using mivaVel.Input;

    #region TableManager

    public sealed class TableManager
    {
        #region Table.exe testing parameters

        /// <summary>
        /// Relative folder name returned by TestingDirectory.
        /// </summary>
        private const string TESTING_DIR = @"Testing\";
        /// <summary>
        /// Command-line switches, compared exactly, case included, against each argument after the
        /// program path.
        /// </summary>
        private const string ARGUMENT_PLAY = "-play";
        private const string ARGUMENT_RECORD = "-record";
        private const string ARGUMENT_UPDATE = "-update";

        #endregion

        #region Statics

        /// <summary>
        /// Shared random source; setup replaces it, so an instance read before Initialize or
        /// RunTable is not the one used afterwards.
        /// </summary>
        private static Random m_Random = new Random();

        public static Random Random
        {
            get { return m_Random; }
        }

        public static string TestingDirectory
        {
            get { return TESTING_DIR; }
        }

        /// <summary>
        /// Stays None until setup parses the command line.
        /// </summary>
        private static TestState m_TableTestState = TestState.None;

        public static TestState TableTestState
        {
            get { return m_TableTestState; }
        }

        public enum TestState
        {
            None = 0,
            Play = 1,
            Record = 2,
            Update = 3
        }

        /// <summary>
        /// Created at type initialisation; Initialize replaces it with a fresh instance, while
        /// RunTable keeps this one.
        /// </summary>
        private static TestManager m_TestManager = new TestManager();

        public static TestManager TestManager
        {
            get { return m_TestManager; }
        }

        /// <summary>
        /// A handler returning false is a vote to cancel the close.
        /// </summary>
        public delegate bool BoolEventHandler(object sender, EventArgs e);

        public static event BoolEventHandler CloseRequested;

        private static Control m_RootControl;

        public static Control RootControl
        {
            get { return m_RootControl; }
        }

        private static Panel m_LayoutRoot;

        public static Panel LayoutRoot
        {
            get { return m_LayoutRoot; }
        }

        #endregion

        #region Framework

        /// <summary>
        /// Every framework-backed member below forwards to this single instance, so values set
        /// through them are stored there.
        /// </summary>
        private static TableFrameworkBase m_framework = new TableFrameworkWPF();

        public static string ContentDirectory
        {
            get { return m_framework.ContentDirectory; }
        }

        public static int TotalLearners
        {
            get { return m_framework.TotalLearners; }
            set { m_framework.TotalLearners = value; }
        }

        public static double TapRadius
        {
            get { return m_framework.TapRadius; }
        }

        public enum DisplayType
        {
            Stretch,
            Scale
        }

        public static DisplayType StretchOrScale
        {
            get { return m_framework.StretchOrScale; }
            set { m_framework.StretchOrScale = value; }
        }

        public static string TableLocale
        {
            get { return m_framework.TableLocale; }
            set { m_framework.TableLocale = value; }
        }

        public static bool IsFullScreen
        {
            get { return m_framework.IsFullScreen; }
            set { m_framework.IsFullScreen = value; }
        }

        /// <summary>
        /// Subscriptions go straight to the framework's event, so the framework raises it, and
        /// removal must pass the same delegate.
        /// </summary>
        public static event EventHandler FullScreenChanged
        {
            add { m_framework.FullScreenChanged += value; }
            remove { m_framework.FullScreenChanged -= value; }
        }

        /// <summary>
        /// Full screen unless the exact argument -WINDOWED is present; the match is case-sensitive,
        /// so -windowed still gives full screen.
        /// </summary>
        public static void SetFullScreen()
        {
            var isFullScreen = true;

            try
            {
                var arguments = Environment.GetCommandLineArgs();
                if (arguments.Contains("-WINDOWED"))
                {
                    isFullScreen = false;
                }
            }
            catch (NotSupportedException)
            {
            }

            // If the command line could not be read, the NotSupportedException was ignored and the
            // default true is kept.
            IsFullScreen = isFullScreen;
        }

        public static bool IsTouchEnabled
        {
            get { return m_framework.IsTouchEnabled; }
            set { m_framework.IsTouchEnabled = value; }
        }

        public static bool IsMouseTouchEmulationEnabled
        {
            get { return m_framework.IsMouseTouchEmulationEnabled; }
            set { m_framework.IsMouseTouchEmulationEnabled = value; }
        }

        public static bool IsMultiMouseEnabled
        {
            get { return m_framework.IsMultiMouseEnabled; }
            set { m_framework.IsMultiMouseEnabled = value; }
        }

        #endregion

        #region Setup / Closing

        public static void RunTable(Control rootControl, Panel layoutRoot)
        {
            m_RootControl = rootControl;
            m_LayoutRoot = layoutRoot;

            m_TableTestState = TestState.None;

            // parse flags
            foreach (var arg in Environment.GetCommandLineArgs().Skip(1))
            {
                // Unknown arguments are ignored, and when several test switches appear the last
                // one wins: -record -play ends in Play.
                switch (arg)
                {
                    case ARGUMENT_PLAY:
                        m_TableTestState = TestState.Play;
                        break;

                    case ARGUMENT_RECORD:
                        m_TableTestState = TestState.Record;
                        break;

                    case ARGUMENT_UPDATE:
                        m_TableTestState = TestState.Update;
                        break;
                }
            }

            // Outside test modes Random is time-seeded. Any test mode seeds it from the test
            // manager, so runs sharing that Seed draw the same number sequence.
            switch (m_TableTestState)
            {
                case TestState.None:
                    m_Random = new Random();
                    break;

                case TestState.Play:
                case TestState.Record:
                case TestState.Update:
                    m_Random = new Random(m_TestManager.Seed);
                    break;
            }

            // The seed is taken above, before the test manager's Initialize call, so it is
            // whatever Seed holds at that point.
            m_TestManager.Initialize();
            TableMouseFilter.Initialize();
                
        }

        /// <summary>
        /// Repeats the parsing and seeding of RunTable, but with a new TestManager and a framework
        /// Initialize call at the end.
        /// </summary>
        public static void Initialize(Control rootControl, Panel layoutRoot)
        {
            m_RootControl = rootControl;
            m_LayoutRoot = layoutRoot;

            m_TableTestState = TestState.None;

            // parse flags
            foreach (var arg in Environment.GetCommandLineArgs().Skip(1))
            {
                switch (arg)
                {
                    case ARGUMENT_PLAY:
                        m_TableTestState = TestState.Play;
                        break;
                    
                    case ARGUMENT_RECORD:
                        m_TableTestState = TestState.Record;
                        break;

                    case ARGUMENT_UPDATE:
                        m_TableTestState = TestState.Update;
                        break;
                }
            }

            // The new test manager replaces the one from type initialisation, so Seed below is
            // read from this instance.
            m_TestManager = new TestManager();
            switch (m_TableTestState)
            {
                case TestState.None:
                    m_Random = new Random();
                    break;

                case TestState.Play:
                case TestState.Record:
                case TestState.Update:
                    m_Random = new Random(m_TestManager.Seed);
                    break;
            }

            m_TestManager.Initialize();
            TableMouseFilter.Initialize();

            // Framework setup comes last, after test state and mouse filtering are in place.
            m_framework.Initialize(rootControl, layoutRoot);
        }

        public static void InitializeResources(Panel layoutRoot)
        {
            m_framework.InitializeResources(layoutRoot);
        }

        public static void InitializeTouchDevices(Control rootControl)
        {
            m_framework.InitializeTouchDevices(rootControl);
        }

        /// <summary>
        /// Any close handler that returns false cancels the whole close. With several subscribers,
        /// every handler is asked. The test manager closes before the
        /// framework.
        /// </summary>
        public static void Close()
        {
            if (CloseRequested != null)
            {
                var cancel = false;
                // Handlers are called one by one because invoking a multicast delegate directly
                // returns only the last handler's result; each gets a new object as sender.
                foreach (BoolEventHandler handler in CloseRequested.GetInvocationList())
                {
                    if (!handler(new object(), new EventArgs()))
                    {
                        cancel = true;
                    }
                }
                if (cancel)
                {
                    return;
                }
            }

            m_TestManager.Close();

            m_framework.Close();
        }

        #endregion

        #region Localization

        public static string GetLocalizedString(string str)
        {
            return m_framework.GetLocalizedString(str);
        }

        public static void PlayLocalizedAudio(MediaElement mediaElement, string filename)
        {
            m_framework.PlayLocalizedAudio(mediaElement, filename);
        }

        #endregion

        #region Overlay Methods

        public static void PlayAudio(AudioMode audioMode, string audioContent) { PlayAudio(audioMode, audioContent, null); }

        /// <summary>
        /// Gates only PlayAudio and StopAudio; compliments, instructions and replays are forwarded
        /// whatever its value.
        /// </summary>
        private static bool m_AudioEnabled = true;


        /// <summary>
        /// Returns whether the request reached the overlay client, and false while audio is
        /// disabled.
        /// </summary>
        public static bool StopAudio()
        {
            if (m_AudioEnabled == true)
            {
                GetOverlayClient().StopAudio();
                return(true);
            }

            return(false);
        }
        /// <summary>
        /// The callback goes to the overlay unchanged, and it is not passed on at all while audio
        /// is disabled.
        /// </summary>
        public static bool PlayAudio(AudioMode audioMode, string audioContent, Action callback)
        {
            if (m_AudioEnabled == true)
            {
                GetOverlayClient().PlayAudio(audioMode, audioContent, callback);
                return(true);
            }

            return(false);
        }

        public static void EnableAudio()
        {
            m_AudioEnabled = true;
        }

        public static void DisableAudio()
        {
            m_AudioEnabled = false;
        }

        public static void PlayCompliment() { PlayCompliment(null); }

        /// <summary>
        /// Input events are suppressed before playback and re-enabled in the completion delegate,
        /// before the caller's callback runs; if the overlay never invokes that delegate, input
        /// stays suppressed.
        /// </summary>
        public static void PlayCompliment(Action callback)
        {
            TouchInputManager.SupressInputEvents = true;

            GetOverlayClient().PlayCompliment(delegate()
                                                  {
                                                      TouchInputManager.SupressInputEvents = false;
                                                      if (callback != null)
                                                      {
                                                          callback();
                                                      }
                                                  });
        }

        public static void PlayInstruction(string instruction, AudioMode audioMode, string audioContent) { PlayInstruction(instruction, audioMode, audioContent, null); }

        /// <summary>
        /// Same suppression pattern as PlayCompliment, with the caller's callback wrapped after
        /// input is restored.
        /// </summary>
        public static void PlayInstruction(string instruction, AudioMode audioMode, string audioContent, Action callback)
        {
            TouchInputManager.SupressInputEvents = true;

            GetOverlayClient().PlayInstruction(instruction, audioMode, audioContent, delegate()
                                                                                         {
                                                                                             TouchInputManager.SupressInputEvents = false;
                                                                                             if (callback != null)
                                                                                             {
                                                                                                 callback();
                                                                                             }
                                                                                         });
        }

        public static void ReplayCompliment() { ReplayCompliment(null); }

        /// <summary>
        /// Unlike PlayCompliment, input is not suppressed here, and the callback is passed through
        /// as given, null included.
        /// </summary>
        public static void ReplayCompliment(Action callback)
        {
            GetOverlayClient().ReplayCompliment(callback);
        }

        #endregion

        #region App exe methods 

        public static void BuildLocalizedStrings()
        {
            m_framework.BuildLocalizedStrings();
        }

        public static void PlayResourceAudio(MediaElement soundPlayer, Uri uri, string extension)
        {
            m_framework.PlayResourceAudio(soundPlayer, uri, extension);
        }

        #endregion

        #region overlaymanager

        private static OverlayClient m_overlayClient;
        /// <summary>
        /// Creates the client on first use and returns that same instance afterwards, so no client
        /// exists until an overlay call is made.
        /// </summary>
        private static OverlayClient GetOverlayClient()
        {
            if (m_overlayClient == null)
            {
                m_overlayClient = new OverlayClient();
            }
            return m_overlayClient;
        }
        #endregion
    }

    #endregion
}
