/*
 * Wraps a native document-camera library as a process-wide singleton, using a lock on the instance
 * to keep calls apart. GetInstance creates it and runs native initialization once. Open must then
 * succeed before zoom, focus or brightness commands are accepted, because those check the m_ready
 * flag that Open sets. Each command clears m_ready, runs its native call asynchronously and sets
 * m_ready again when that returns, so only one command is in flight at a time. GetImage copies a
 * JPEG frame out of native memory and records the frame rate that GetFPS reports.
 */
using System;
using System.Threading;
using System.Windows;
using System.Runtime.InteropServices;

namespace Media
{
    internal class DocumentCameraWrapper
    {
        private const string DLLNAME = "SDC330Dll.dll";

        /// <summary>
        /// Milliseconds slept before each native call.
        /// </summary>
        private const int COMMAND_DELAY = 50;

        /// <summary>
        /// Created by GetInstance under m_threadlock and never reset, even when native
        /// initialization fails.
        /// </summary>
        private static DocumentCameraWrapper m_instance = null;
        private static readonly Object m_threadlock = new Object();

        /// <summary>
        /// True only after fnInitializeCamera returned true; all methods except GetID and GetFPS
        /// check it before touching the device.
        /// </summary>
        private bool m_initialized;
        /// <summary>
        /// Set by a successful Open and cleared by Close and while an asynchronous command runs;
        /// commands are refused while it is false.
        /// </summary>
        private bool m_ready;
        /// <summary>
        /// Written by fnGetJpegImage on each GetImage call; stays 0 until the first frame.
        /// </summary>
        private double m_framerate;

        [DllImport(DLLNAME, EntryPoint = "InitializeCamera")]
        [return: MarshalAs(UnmanagedType.I1)] //Designate as bool return type
        private static extern bool fnInitializeCamera();

        [DllImport(DLLNAME, EntryPoint = "GetActiveCamera")]
        [return: MarshalAs(UnmanagedType.I1)] //Designate as bool return type
        private static extern bool fnGetActiveCamera(out Int32 id);

        [DllImport(DLLNAME, EntryPoint = "OpenDocumentCamera")]
        [return: MarshalAs(UnmanagedType.I1)] //Designate as bool return type
        private static extern bool fnOpenDocumentCamera(int id);

        [DllImport(DLLNAME, EntryPoint = "GetLastDocCamError")]
        private static extern int fnGetLastDocCamError();

        [DllImport(DLLNAME, EntryPoint = "CloseDocumentCamera")]
        [return: MarshalAs(UnmanagedType.I1)] //Designate as bool return type
        private static extern bool fnCloseDocumentCamera();

        /// <summary>
        /// Returns a native buffer of size bytes that GetImage frees with Marshal.FreeHGlobal after
        /// copying it.
        /// </summary>
        [DllImport(DLLNAME, EntryPoint = "GetJpegImage")]
        private static extern IntPtr fnGetJpegImage(out int size, out int width, out int height, out double framerate);

        [DllImport(DLLNAME, EntryPoint = "ZoomIn")]
        [return: MarshalAs(UnmanagedType.I1)] //Designate as bool return type
        private static extern bool fnZoomIn();

        [DllImport(DLLNAME, EntryPoint = "ZoomOut")]
        [return: MarshalAs(UnmanagedType.I1)] //Designate as bool return type
        private static extern bool fnZoomOut();

        [DllImport(DLLNAME, EntryPoint = "FocusIn")]
        [return: MarshalAs(UnmanagedType.I1)] //Designate as bool return type
        private static extern bool fnFocusIn();

        [DllImport(DLLNAME, EntryPoint = "FocusOut")]
        [return: MarshalAs(UnmanagedType.I1)] //Designate as bool return type
        private static extern bool fnFocusOut();

        [DllImport(DLLNAME, EntryPoint = "AutoFocus")]
        [return: MarshalAs(UnmanagedType.I1)] //Designate as bool return type
        private static extern bool fnAutoFocus();

        [DllImport(DLLNAME, EntryPoint = "BrightnessUp")]
        [return: MarshalAs(UnmanagedType.I1)] //Designate as bool return type
        private static extern bool fnBrightnessUp();

        [DllImport(DLLNAME, EntryPoint = "BrightnessDown")]
        [return: MarshalAs(UnmanagedType.I1)] //Designate as bool return type
        private static extern bool fnBrightnessDown();

        private DocumentCameraWrapper()
        {
        }

        /// <summary>
        /// On finalization, closes the device if initialization succeeded, whether or not Open was
        /// called.
        /// </summary>
        ~DocumentCameraWrapper()
        {
            lock (this)
            {
                if (m_initialized)
                {
                    System.Threading.Thread.Sleep(COMMAND_DELAY);
                    fnCloseDocumentCamera();
                }
            }
        }

        /// <summary>
        /// Returns null only on the call whose initialization fails; that instance stays stored, so
        /// later calls return it with m_initialized false, and its checked methods then return
        /// false, -1 or null.
        /// </summary>
        public static DocumentCameraWrapper GetInstance()
        {
            lock (m_threadlock)
            {
                if (m_instance == null)
                {
                    m_instance = new DocumentCameraWrapper();
                    if (!m_instance.Initiliaze())
                    {
                        return null;
                    }
                }

                return m_instance;
            }
        }

        /// <summary>
        /// Any exception from the native call, such as a missing DLL or entry point, counts as
        /// failure.
        /// </summary>
        private bool Initiliaze()
        {
            try
            {
                System.Threading.Thread.Sleep(COMMAND_DELAY);
                m_initialized = fnInitializeCamera();
            }
            catch (System.Exception)
            {
                m_initialized = false;
            }

            return m_initialized;
        }

        /// <summary>
        /// Takes no lock and skips the m_initialized check; a native failure comes back as id 0, so
        /// it cannot be told apart from a camera whose id is 0.
        /// </summary>
        public int GetID()
        {
            System.Threading.Thread.Sleep(COMMAND_DELAY);
            Int32 id;
            if (fnGetActiveCamera(out id))
                return id;

            return 0;
        }

        /// <summary>
        /// A failed open leaves m_ready false, so every command is refused until Open succeeds.
        /// </summary>
        public bool Open(int id)
        {
            lock (this)
            {
                if (m_initialized)
                {
                    System.Threading.Thread.Sleep(COMMAND_DELAY);
                    if (fnOpenDocumentCamera(id))
                    {
                        m_ready = true;
                        return true;
                    }

                    m_ready = false;
                    return false;
                }
                else
                    return false;
            }
        }

        /// <summary>
        /// If the native close fails, m_ready is set true and the camera is treated as still open.
        /// </summary>
        public bool Close()
        {
            lock (this)
            {
                if (m_initialized)
                {
                    System.Threading.Thread.Sleep(COMMAND_DELAY);
                    if (fnCloseDocumentCamera())
                    {
                        m_ready = false;
                        return true;
                    }

                    m_ready = true;
                    return false;
                }
                else
                    return false;
            }
        }

        /// <summary>
        /// True means the command was started, not finished, and the native result is discarded.
        /// Until the worker finishes m_ready stays false, so a second command issued within the 50
        /// ms delay plus the native call time returns false.
        /// </summary>
        public bool FocusIn()
        {
            lock (this)
            {
                if (m_initialized && m_ready)
                {
                    m_ready = false;

                    // create a new thread and callback to the function when done
                    Action startFunc = new Action(_FocusIn);
                    // No callback or EndInvoke is used; the lock is released before the worker's
                    // native call starts.
                    startFunc.BeginInvoke(null, null);

                    return true;
                }
                else
                    return false;
            }
        }

        /// <summary>
        /// The delay and native call run outside the lock so GetImage is not blocked; the lock is
        /// taken again only to mark the camera ready.
        /// </summary>
        private void _FocusIn()
        {
            System.Threading.Thread.Sleep(COMMAND_DELAY);
            fnFocusIn();

            lock (this)
            {
                m_ready = true;
            }
        }

        /// <summary>
        /// Same start-and-return pattern as FocusIn, dispatching _FocusOut.
        /// </summary>
        public bool FocusOut()
        {
            lock (this)
            {
                if (m_initialized && m_ready)
                {
                    m_ready = false;

                    // create a new thread and callback to the function when done
                    Action startFunc = new Action(_FocusOut);
                    startFunc.BeginInvoke(null, null);

                    return true;
                }
                else
                    return false;
            }
        }

        private void _FocusOut()
        {
            System.Threading.Thread.Sleep(COMMAND_DELAY);
            fnFocusOut();

            lock (this)
            {
                m_ready = true;
            }
        }

        /// <summary>
        /// Same pattern as FocusIn, dispatching _AutoFocus.
        /// </summary>
        public bool AutoFocus()
        {
            lock (this)
            {
                if (m_initialized && m_ready)
                {
                    m_ready = false;

                    // create a new thread and callback to the function when done
                    Action startFunc = new Action(_AutoFocus);
                    startFunc.BeginInvoke(null, null);

                    return true;
                }
                else
                    return false;
            }
        }

        private void _AutoFocus()
        {
            System.Threading.Thread.Sleep(COMMAND_DELAY);
            fnAutoFocus();

            lock (this)
            {
                m_ready = true;
            }
        }

        /// <summary>
        /// Same pattern as FocusIn, dispatching _BrightnessUp.
        /// </summary>
        public bool BrightnessUp()
        {
            lock (this)
            {
                if (m_initialized && m_ready)
                {
                    m_ready = false;

                    // create a new thread and callback to the function when done
                    Action startFunc = new Action(_BrightnessUp);
                    startFunc.BeginInvoke(null, null);

                    return true;
                }
                else
                    return false;
            }
        }

        private void _BrightnessUp()
        {
            System.Threading.Thread.Sleep(COMMAND_DELAY);
            fnBrightnessUp();

            lock (this)
            {
                m_ready = true;
            }
        }

        /// <summary>
        /// Same pattern as FocusIn, dispatching _BrightnessDown.
        /// </summary>
        public bool BrightnessDown()
        {
            lock (this)
            {
                if (m_initialized && m_ready)
                {
                    m_ready = false;

                    // create a new thread and callback to the function when done
                    Action startFunc = new Action(_BrightnessDown);
                    startFunc.BeginInvoke(null, null);

                    return true;
                }
                else
                    return false;
            }
        }

        private void _BrightnessDown()
        {
            System.Threading.Thread.Sleep(COMMAND_DELAY);
            fnBrightnessDown();

            lock (this)
            {
                m_ready = true;
            }
        }

        /// <summary>
        /// Same pattern as FocusIn, dispatching _ZoomIn.
        /// </summary>
        public bool ZoomIn()
        {
            lock (this)
            {
                if (m_initialized && m_ready)
                {
                    m_ready = false;

                    // create a new thread and callback to the function when done
                    Action startFunc = new Action(_ZoomIn);
                    startFunc.BeginInvoke(null, null);

                    return true;
                }
                else
                    return false;
            }
        }

        private void _ZoomIn()
        {
            System.Threading.Thread.Sleep(COMMAND_DELAY);
            fnZoomIn();

            lock (this)
            {
                m_ready = true;
            }
        }

        /// <summary>
        /// Same pattern as FocusIn, dispatching _ZoomOut.
        /// </summary>
        public bool ZoomOut()
        {
            lock (this)
            {
                if (m_initialized && m_ready)
                {
                    m_ready = false;

                    // create a new thread and callback to the function when done
                    Action startFunc = new Action(_ZoomOut);
                    startFunc.BeginInvoke(null, null);

                    return true;
                }
                else
                    return false;
            }
        }

        private void _ZoomOut()
        {
            System.Threading.Thread.Sleep(COMMAND_DELAY);
            fnZoomOut();

            lock (this)
            {
                m_ready = true;
            }
        }

        /// <summary>
        /// Reads the rate stored by the latest GetImage without locking; 0 before any frame.
        /// </summary>
        public double GetFPS()
        {
            return m_framerate;
        }

        /// <summary>
        /// A return of -1 means the camera was never initialized, not that the library reported an
        /// error.
        /// </summary>
        public int GetLastDocCamError()
        {
            lock (this)
            {
                if (m_initialized)
                {
                    System.Threading.Thread.Sleep(COMMAND_DELAY);
                    return fnGetLastDocCamError();
                }

                return -1;
            }
        }

        public byte[] GetImage()
        {
            // m_initialized is read before locking, and m_ready is not checked, so frames can be
            // fetched while a command is in flight.
            if (m_initialized)
            {
                lock (this)
                {
                    byte[] result = null;

                    int size, width, height;
                    // The out argument writes m_framerate directly while the lock is held.
                    IntPtr ptr = fnGetJpegImage(out size, out width, out height, out m_framerate);
                    // The using block frees the native buffer even when size is 0 or the copy
                    // throws.
                    using (AutoFreeIntPtr outIntPtr = new AutoFreeIntPtr(ptr))
                    {
                        // A zero size or a null pointer yields null; for example, size 4096 with a
                        // valid pointer copies 4096 bytes into a new array.
                        if (size > 0 && outIntPtr.Ptr != IntPtr.Zero)
                        {
                            result = new byte[size];
                            Marshal.Copy(outIntPtr.Ptr, result, 0, size);
                        }
                    }

                    return result;
                }
            }

            return null;
        }
    }
}
