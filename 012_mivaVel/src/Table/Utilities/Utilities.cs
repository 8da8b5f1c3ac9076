/*
 * Static helpers for a WPF desktop program: reading version text from a file, naming the Windows
 * version, keeping a learner count in the registry, building standard animations, running work on
 * the UI dispatcher, launching or raising other programs' windows through Win32 calls, creating
 * symbolic links and cropping transparent rows from thumbnails. All state sits in static fields.
 * Version info is read when first asked for, and the unit-test flag is computed once when the type
 * initializes. UIDispatcher must be assigned before SafeInvoke is called outside a test run. The
 * window helpers find windows by class and title, poll for up to about five seconds, then restore,
 * focus and strip caption buttons.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using CuttingEdge.Logging;
using Microsoft.Win32;
using System.Diagnostics;
using System.ServiceModel;
using System.Threading;
using System.Windows.Media.Imaging;
using System.Management;

namespace mivaVel.Table.Utilities
{
    /// <summary>
    /// Common utility functions
    /// </summary>
    public class Utilities
    {
        private const string VistaStartMenuCaption = "Start";

        private delegate bool EnumThreadProc(IntPtr hwnd, IntPtr lParam);

        private static bool _loadedVersionInfo = false;

        private static string _version;

        private static string _build_date;

        private static IntPtr vistaStartMenuWnd = IntPtr.Zero;

        /// <summary>
        /// Inclusive bounds for the learner count; TotalLearners uses them both when reading and
        /// when writing.
        /// </summary>
        private static int NUM_LEARNERS_MIN = 1;
        private static int NUM_LEARNERS_MAX = 8;

        // Held as object and made on first use so that the class loads where WPF is absent (its
        // file and link helpers run under Mono).
        private static object m_standardFontFamily;
        public static FontFamily STANDARD_FONT_FAMILY
        {
            // The null-coalescing assignment builds the Arial family on the first get and returns
            // the cached instance after that.
            get { return (FontFamily)(m_standardFontFamily ?? (m_standardFontFamily = new FontFamily("Arial"))); }
        }

        /// <summary>
        /// Reads the first line of version.txt under FileSystem.RootPath as the version and the
        /// second as the build date; ReadLine yields null for a missing line. The flag is set only
        /// on success, so after a failure every later Version or BuildDate access retries the read
        /// and logs again.
        /// </summary>
        private static void LoadVersionInfo()
        {
            if (!Utilities._loadedVersionInfo)
            {
                try
                {
                    TextReader reader = new StreamReader(FileSystem.RootPath + "version.txt");
                    Utilities._version = reader.ReadLine();
                    Utilities._build_date = reader.ReadLine();
                    Utilities._loadedVersionInfo = true;
                }
                catch (Exception exception)
                {
                    Logger.Log(LoggingEventType.Error, "Caught Exception", exception, MethodInfo.GetCurrentMethod());
                    // Placeholder text is returned until a later read succeeds.
                    Utilities._version = "missing version.txt";
                    Utilities._build_date = "missing version.txt";
                }
            }
        }

        public static String Version
        {
            get
            {
                if (!Utilities._loadedVersionInfo)
                {
                    LoadVersionInfo();
                }
                return Utilities._version;
            }
        }

        public static String BuildDate
        {
            get
            {
                if (!Utilities._loadedVersionInfo)
                {
                    LoadVersionInfo();
                }
                return Utilities._build_date;
            }
        }

        /// <summary>
        /// Maps Environment.OSVersion to a short name. Any combination not matched below returns
        /// the empty string; for example, a major version of 10 has no case.
        /// </summary>
        public static string GetCurrentOSName()
        {
            OperatingSystem os_info = Environment.OSVersion;
            Version version = os_info.Version;
            string op_system = "";

            switch (os_info.Platform)
            {
                case PlatformID.Win32Windows:
                    {
                        switch (version.Minor)
                        {
                            case 0: op_system = "95"; break;
                            case 10: op_system = (version.Revision.ToString() == "2222A")?"98SE":"98"; break;
                            case 90: op_system = "Me"; break;
                        }
                        break;
                    }
                case PlatformID.Win32NT:
                    {
                        switch (version.Major)
                        {
                            case 3: op_system = "NT 3.51"; break;
                            case 4: op_system = "NT 4.0"; break;
                            case 5:
                                {
                                    if (version.Minor == 0) op_system = "2000";
                                    else op_system = "XP";
                                    break;
                                }
                            case 6:
                                {
                                    // Every 6.x other than 6.0 falls to the else branch, so 6.1,
                                    // 6.2 and 6.3 all give "7".
                                    if (version.Minor == 0) op_system = "Vista";
                                    else op_system = "7";
                                    break;
                                }
                        }
                        break;
                    }
            }
            return op_system;
        }

        /// <summary>
        /// Fully qualified because Registry.AltaRenRegistryKey comes from a different class named
        /// Registry. The getter returns 1 when the value is absent, is not a DWORD int, or lies
        /// outside 1 to 8, so a stored 0 or 9 reads back as 1.
        /// </summary>
        public static int TotalLearners
        {
            get
            {
                object o = Microsoft.Win32.Registry.GetValue(Registry.AltaRenRegistryKey, "Learners", null);
                if (o != null && (o is int))
                {
                    int i = (int)o;
                    if (i >= NUM_LEARNERS_MIN && i <= NUM_LEARNERS_MAX)
                    {
                        return i;
                    }
                    else
                    {
                        return 1;
                    }
                }
                else
                {
                    return 1;
                }
            }
            set
            {
                // Out-of-range values are dropped without an error and leave the stored count
                // unchanged.
                if (value >= NUM_LEARNERS_MIN && value <= NUM_LEARNERS_MAX)
                {
                    Microsoft.Win32.Registry.SetValue(Registry.AltaRenRegistryKey, "Learners", value, RegistryValueKind.DWord);
                    // Flushes the local machine hive so the new count is written to disk right
                    // away.
                    Microsoft.Win32.Registry.LocalMachine.Flush();
                }
            }
        }

        /// <summary>
        /// FillBehavior.Stop returns the property to its base value when the animation ends, so
        /// callers must set the final value themselves if it should stay. With 500 ms, the first 50
        /// ms accelerate and the remaining 450 ms decelerate.
        /// </summary>
        public static DoubleAnimation GetDefaultAnimation(double startValue, double endValue, Duration duration)
        {
            var animation = new DoubleAnimation()
            {
                From = startValue,
                To = endValue,
                Duration = duration,
                FillBehavior = FillBehavior.Stop,
                AccelerationRatio = .10,
                DecelerationRatio = .90
            };

            return animation;
        }
        
        public static DoubleAnimation GetDefaultAnimation(double startValue, double endValue)
        {
            return GetDefaultAnimation(startValue, endValue, TimeSpan.FromMilliseconds(500));
        }

        /// <summary>
        /// Dispatcher of the UI thread, assigned by the application; SafeInvoke reads its Thread
        /// and will fail if it is still null outside a test run.
        /// </summary>
        public static System.Windows.Threading.Dispatcher UIDispatcher
        {
            get;
            set;
        }

        /// <summary>
        /// Evaluated once in the static initializer, so only assemblies already loaded at that
        /// moment are seen.
        /// </summary>
        private static bool m_unitTest = InitUnitTest();

        public static bool IsUnitTestRunning
        {
            get { return m_unitTest;  }
        }

        /// <summary>
        /// Matches assembly full names by lower-cased prefix, so letter case in the assembly name
        /// does not matter.
        /// </summary>
        private static bool InitUnitTest()
        {
            // Look for the NUnit framework assembly or the unit test assembly
            // If either is loaded, we're unit testing, which isn't super-interactive.
            bool nunit_framework_found = AppDomain.CurrentDomain.GetAssemblies().Any(
                assembly => assembly.FullName.ToLowerInvariant().StartsWith("nunit.framework"));

            bool unittest_found = AppDomain.CurrentDomain.GetAssemblies().Any(
                assembly => assembly.FullName.ToLowerInvariant().StartsWith("unittests"));

            return nunit_framework_found || unittest_found;
        }

        /// <summary>
        /// Under tests the action runs at once on the calling thread. On the UI thread it also runs
        /// synchronously; from any other thread it is queued, and the call returns without waiting
        /// for it to run.
        /// </summary>
        public static void SafeInvoke(Action action)
        {
            if (IsUnitTestRunning)
            {
                action();
                return;
            }

            if (UIDispatcher.Thread == System.Threading.Thread.CurrentThread)
            {
                action();
                return;
            }

            // Normal is the priority the plain BeginInvoke queues at, named here for Mono's WindowsBase,
            // which has only the overloads that take one.
            UIDispatcher.BeginInvoke(DispatcherPriority.Normal, action);
        }

        /// <summary>
        /// Starts the executable only if the file exists; a missing file does nothing, and launch
        /// exceptions are logged rather than rethrown.
        /// </summary>
        public static void RunCommand(string exeFileName, string arguments, bool waitForExit)
        {
            try
            {
                if (File.Exists(exeFileName))
                {
                    Process process = new Process();
                    process.StartInfo = new ProcessStartInfo();
                    process.StartInfo.Arguments = arguments;
                    process.StartInfo.FileName = exeFileName;
                    // Exited is raised only when EnableRaisingEvents is true; the handler then
                    // moves the cursor off screen.
                    process.EnableRaisingEvents = true;
                    process.Exited += (s, args) => Win32.MoveCursorOffScreen(); 
                    process.Start();
                    if (waitForExit)
                    {
                        process.WaitForExit();
                    }
                }
            }
            catch (Exception exc)
            {
                Logger.Log(LoggingEventType.Error, "Caught Exception launching " + exeFileName, exc, MethodInfo.GetCurrentMethod());
            }
        }

        /// <summary>
        /// Does the search on a BackgroundWorker so the caller is not blocked by the polling; the
        /// three strings travel to the worker as one array.
        /// </summary>
        public static void RaiseWindow(String className, String windowTitle, String hideMinimize)
        {
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += new DoWorkEventHandler(RaiseWindow_worker);
            string[] args = new string[] { className, windowTitle, hideMinimize };
            worker.RunWorkerAsync(args);
        }

        private static void RaiseWindow_worker(object sender, DoWorkEventArgs e)
        {
            string[] args = e.Argument as string[];
            string className = args[0];
            string windowTitle = args[1];
            string hideMinimize = args[2];

            // Makes up to 20 lookups with a 250 ms sleep after each, including the one that finds
            // the window, so the loop takes between 250 ms and about 5 seconds.
            int tries = 20;
            IntPtr winHandle = IntPtr.Zero;

            do
            {
                winHandle = Win32.FindWindow(className, windowTitle);
                Thread.Sleep(250);
                tries--;
            } while (tries > 0 && winHandle == IntPtr.Zero);

            if (winHandle != IntPtr.Zero)
            {
                Win32.ShowWindow(winHandle, Win32.SW_RESTORE);
                Win32.SetForegroundWindow(winHandle);
                Win32.SetFocus(winHandle);
                // Lower-casing makes the flag case-insensitive, so "True" also strips the buttons.
                if (String.Compare(hideMinimize.ToLower(), "true") == 0)
                {
                    //Do not show the minimize and maximize buttons
                    int windowLong = Win32.GetWindowLong(winHandle, Win32.GWL_STYLE);
                    // Clears the two style bits for the buttons named in the comment above, then
                    // writes the style back.
                    windowLong &= ~0x00030000;
                    Win32.SetWindowLong(winHandle, Win32.GWL_STYLE, windowLong);
                }
            }

            BackgroundWorker bw = sender as BackgroundWorker;
            // The worker disposes itself from inside DoWork once its job is done.
            bw.Dispose();
        }

        public static bool IsSPURunning()
        {
            // Reports whether a top-level window with this exact class and title exists right now;
            // it does not wait.
            IntPtr winHandle = Win32.FindWindow("QWidget", "SMART Product Update");
            return (winHandle != IntPtr.Zero);
        }

        /// <summary>
        /// If a matching window is already open, it is restored and focused instead of a second
        /// copy being started. Otherwise the process is launched, its main window has its caption
        /// buttons stripped, and the call may block until the process exits. Exceptions are logged,
        /// not rethrown.
        /// </summary>
        public static void LaunchExternalApp(string windowClass, string windowTitle, string exeFileName, string arguments, bool waitForExit)
        {
            try
            {
                IntPtr winHandle = Win32.FindWindow(windowClass, windowTitle);
                if (winHandle == IntPtr.Zero)
                {
                    Process process = new Process();
                    process.StartInfo = new ProcessStartInfo();
                    process.StartInfo.Arguments = arguments;
                    process.StartInfo.FileName = exeFileName;
                    process.EnableRaisingEvents = true;
                    process.Exited += (s, args) => Win32.MoveCursorOffScreen(); 
                    process.Start();
                    // This polls until the process reports a main window, giving up after about
                    // 5 seconds. WaitForInputIdle blocks until its message loop is idle, and
                    // Refresh is needed because MainWindowHandle is cached.
                    int tries = 20;
                    do
                    {
                        process.Refresh();
                        // WaitForInputIdle throws InvalidOperationException for a process without
                        // a message loop; the outer catch logs it.
                        process.WaitForInputIdle();
                        winHandle = process.MainWindowHandle;
                        if (winHandle == IntPtr.Zero)
                        {
                            Thread.Sleep(250);
                        }
                        tries--;
                    } while (tries > 0 && winHandle == IntPtr.Zero);
                    //Do not show the minimize and maximize buttons
                    int windowLong = Win32.GetWindowLong(winHandle, Win32.GWL_STYLE);
                    windowLong &= ~0x00030000;
                    Win32.SetWindowLong(winHandle, Win32.GWL_STYLE, windowLong);
                    // SWP_FRAMECHANGED makes the window apply the style written just before;
                    // NOSIZE and NOMOVE mean the zero position and size are ignored.
                    Win32.SetWindowPos(winHandle, IntPtr.Zero, 0, 0, 0, 0, Win32.SWP_NOSIZE | Win32.SWP_NOMOVE | Win32.SWP_FRAMECHANGED);
                    if (waitForExit)
                    {
                        process.WaitForExit();
                    }
                }
                else
                {
                    Win32.ShowWindow(winHandle, Win32.SW_RESTORE);
                    Win32.SetForegroundWindow(winHandle);
                    Win32.SetFocus(winHandle);
                }
            }
            catch (Exception exc)
            {
                Logger.Log(LoggingEventType.Error, "Caught Exception launching " + exeFileName, exc, MethodInfo.GetCurrentMethod());
            }
        }

        /// <summary>
        /// Passes 1 to the Win32 call for a directory target and 0 for a file target. A target that
        /// does not exist returns false without making the call.
        /// </summary>
        public static bool CreateSymbolicLink(string symlinkPath, string symlinkTarget)
        {
            if (Directory.Exists(symlinkTarget))
            {
                return Win32.CreateSymbolicLink(symlinkPath, symlinkTarget, UInt32.Parse("1"));
            }
            else if (File.Exists(symlinkTarget))
            {
                return Win32.CreateSymbolicLink(symlinkPath, symlinkTarget, UInt32.Parse("0"));
            }
            return false;
        }

        /// <summary>
        /// Only a 178 by 133 thumbnail is inspected; any other size returns the full image rect.
        /// The pixel data is read one row at a time as 4 bytes per pixel, and the fourth byte of
        /// each pixel is taken as its alpha.
        /// </summary>
        public static Int32Rect GetCropRectForIncorrectToolkitThumbnailAlpha(BitmapSource thumbnail)
        {
            Int32Rect cropRect = new Int32Rect(0, 0, thumbnail.PixelWidth, thumbnail.PixelHeight);
            // if it is our incorrect thumbnail (has incorrect alpha), then we need to crop it
            if (thumbnail.PixelWidth == 178 && thumbnail.PixelHeight == 133)
            {
                int xAxisLength = thumbnail.PixelWidth;
                byte[] imgData = new byte[xAxisLength * 4];
                bool foundAlpha = false;

                // from the top down
                while(!foundAlpha && cropRect.Height > 0)
                {
                    // Reads the single row at cropRect.Y; the stride is the row width times 4
                    // bytes.
                    thumbnail.CopyPixels(new Int32Rect(0, cropRect.Y, xAxisLength, 1), imgData, xAxisLength * 4, 0);
                    for (int i = 0; i < xAxisLength; i++)
                    {
                        if (imgData[i * 4 + 3] != 0)
                        {
                            foundAlpha = true;
                            break;
                        }
                    }
                    // Y and Height change after the row is checked, so the loop ends with Y
                    // already past the first row that has any nonzero alpha.
                    cropRect.Y += 1;
                    cropRect.Height -= 1;
                }

                // from the bottom up
                foundAlpha = false;
                while (!foundAlpha && cropRect.Height > 0)
                {
                    // Reads the current bottom row of the rect, which sits at Y plus Height minus
                    // 1.
                    thumbnail.CopyPixels(new Int32Rect(0, cropRect.Y + cropRect.Height - 1, xAxisLength, 1), imgData, xAxisLength * 4, 0);
                    for (int i = 0; i < xAxisLength; i++)
                    {
                        if (imgData[i * 4 + 3] != 0)
                        {
                            foundAlpha = true;
                            break;
                        }
                    }
                    // Only Height shrinks here, since trimming from the bottom leaves the top edge
                    // where the first loop put it.
                    cropRect.Height -= 1;
                }
            }
            return cropRect;
        }
    }
}
