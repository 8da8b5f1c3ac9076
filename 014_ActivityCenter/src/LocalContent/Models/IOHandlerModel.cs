using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.IO;
using mivaVel.Table.Utilities;
using System.Windows.Threading;
using System.Reflection;
using CuttingEdge.Logging;

namespace ActivityCenter.LocalContent.Models
{
    /// <summary>Monitors volume arrival/removal and file changes in a watched directory</summary>
    public sealed class IOHandlerModel
    {
        /// <summary>Exception thrown when a problem occurs in DeviceVolumeMonitor</summary>
        public class DeviceVolumeMonitorException : ApplicationException
        {
            public DeviceVolumeMonitorException(string aMessage) : base(aMessage) { }
        }
        
        /// <summary>For catching WM_DEVICECHANGE and filtering appropriate messages</summary>
        internal class _DeviceVolumeMonitor : NativeWindow
        {
            private const int WM_DEVICECHANGE = 0x0219;
        
            public enum DeviceEvent
            {
                Arrival = 0x8000,
                QueryRemove = 0x8001,
                QueryRemoveFailed = 0x8002,
                RemovePending = 0x8003,
                RemoveComplete = 0x8004,
                Specific = 0x8005,
                Custom = 0x8006
            }

            public enum DeviceType
            {
                OEM = 0,
                DeviceNode = 1,
                Volume = 2,
                Port = 3,
                Net = 4
            }

            public enum VolumeFlags
            {
                Media = 1,
                Net = 2
            }

            [StructLayout(LayoutKind.Sequential)]
            public struct BroadcastHeader
            {
                public int Size;
                public DeviceType Type;
                private int Reserved;
            }

            [StructLayout(LayoutKind.Sequential)]
            public struct Volume
            {
                public int Size;
                public DeviceType Type;
                private int Reserved;
                public int Mask;
                public int Flags;
            }

            private IOHandlerModel fMonitor;

            public _DeviceVolumeMonitor(IOHandlerModel aMonitor) : base()
            {
                fMonitor = aMonitor;
            }

            protected override void WndProc(ref Message aMessage)
            {
                base.WndProc(ref aMessage);

                // Device messages are still passed to the base handler first; events fire only
                // while the monitor is enabled.
                if (aMessage.Msg == WM_DEVICECHANGE && fMonitor.Enabled)
                {
                    if (fMonitor.OnDeviceChanged != null)
                        fMonitor.OnDeviceChanged(this, new EventArgs());

                    // Only arrival and remove-complete carry a volume to report; query and pending
                    // messages just raise OnDeviceChanged.
                    DeviceEvent ev = (DeviceEvent)aMessage.WParam.ToInt32();
                    if (ev == DeviceEvent.Arrival || ev == DeviceEvent.RemoveComplete)
                    {
                        // The header is read first to learn the broadcast type, because LParam
                        // only holds the larger Volume layout when the type is Volume.
                        BroadcastHeader bh = (BroadcastHeader)Marshal.PtrToStructure(aMessage.LParam, typeof(BroadcastHeader));
                        if (bh.Type == DeviceType.Volume)
                        {
                            Volume vol = (Volume)Marshal.PtrToStructure(aMessage.LParam, typeof(Volume));
                            fMonitor.TriggerEvents(ev == DeviceEvent.Arrival, vol.Mask);
                        }
                    }
                }
            }
        }

        #region imp Singleton
        /// <summary>
        /// Note: We need to be super careful here about thread safety since the 
        /// file system is the one calling us.
        /// </summary>
        private static object m_SyncRoot = new object();

        public static IOHandlerModel Instance
        {
            get
            {
                // Double-checked locking; the volatile field keeps other threads from seeing a
                // half-built instance.
                if (m_Instance == null)
                {
                    lock (m_SyncRoot)
                    {
                        if (m_Instance == null)
                            m_Instance = new IOHandlerModel();
                    }
                }
                return m_Instance;
            }
        }
        private static volatile IOHandlerModel m_Instance;
        #endregion

        #region events
        /// <summary>Occurs when a new logical volume is inserted</summary>
        public event EventHandler<DataEventArgs<int>> OnVolumeInserted;
        /// <summary>Occurs when a logical volume is removed</summary>
        public event EventHandler<DataEventArgs<int>> OnVolumeRemoved;
        /// <summary>Occurs when a file in added to watcher directory </summary>
        public event EventHandler<DataEventArgs<string>> OnDirWatcherFileCreated;
        /// <summary>Occurs when a device changed</summary>
        public event EventHandler OnDeviceChanged;
        #endregion
        /// <summary>Device handlder </summary>
        private _DeviceVolumeMonitor fInternal;
        /// <summary>Window handle used for this monitor</summary>
        private IntPtr fHandle;
        /// <summary>Monitor enabled? </summary>
        private bool fEnabled;
        /// <summary>If asynchronous is set to true, the events are triggered assynchronously</summary>
        private bool fAsync;

        private string m_watcherFile = string.Empty;
        private Dispatcher m_dispatcher;

        ///Represents an object that listens for file system changes.
        private FileSystemWatcher m_fileSystemWatcher;

        /// <summary> For monitoring directory changes </summary>
        private IOHandlerModel()
        {
            // Enabled is set inside Initialize while fHandle is still zero, so no window is
            // attached until Setup supplies a handle.
            Initialize();

            fHandle = IntPtr.Zero;
            m_fileSystemWatcher = new FileSystemWatcher();
        }

        /// <summary>Watch the directory for file changes</summary>
        public void SetupDirectoryWatcher(string path, Dispatcher dispatcher)
        {
            try
            {
                m_dispatcher = dispatcher;
                m_fileSystemWatcher = new FileSystemWatcher(path);
                m_fileSystemWatcher.IncludeSubdirectories = true;
                m_fileSystemWatcher.Filter = "*.*";
                m_fileSystemWatcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.LastWrite | NotifyFilters.LastAccess;
                m_fileSystemWatcher.Changed += new FileSystemEventHandler(m_fileSystemWatcher_Changed);
                m_fileSystemWatcher.Created += new FileSystemEventHandler(m_fileSystemWatcher_Changed);
                m_fileSystemWatcher.Deleted += new FileSystemEventHandler(m_fileSystemWatcher_Changed);
                m_fileSystemWatcher.EnableRaisingEvents = true; 
            }
            catch (Exception exception)
            {
                Logger.Log(LoggingEventType.Error, "Caught Exception", exception, MethodBase.GetCurrentMethod());
            }
        }

        ///Occurs when a file or directory in the specified System.IO.FileSystemWatcher.Path is changed.
        private void m_fileSystemWatcher_Changed(object sender, FileSystemEventArgs e)
        {
            if (File.Exists(e.FullPath))
            {
                if (e.ChangeType == WatcherChangeTypes.Created || e.ChangeType == WatcherChangeTypes.Changed)
                {
                    string path = e.FullPath;
                    // The FileSystemWatcher raises events on a pool thread; the update is
                    // marshalled to the dispatcher, which stores each path just before notifying it.
                    m_dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() => { m_watcherFile = path; NotifyFileUpdate(this, new EventArgs()); }));
                }
            }
        }

        /// <summary> Response to  OnDirWatcherFileCreated event</summary>
        /// <remarks>The notification is done in the dispatcher thread context</remarks>
        private void NotifyFileUpdate(object sender, EventArgs e)
        {
            if (OnDirWatcherFileCreated != null)
                OnDirWatcherFileCreated(this, new DataEventArgs<string>(m_watcherFile));
        }

    
        /// <summary>
        /// if set to true monitor is enabled
        /// </summary>
        public bool Enabled
        {
            get { return fEnabled; }
            set
            {
                if (!fEnabled)
                {
                    if (value)
                    {
                        // AssignHandle subclasses the given window so WndProc sees its
                        // WM_DEVICECHANGE messages; ReleaseHandle below undoes it.
                        if (fInternal.Handle == IntPtr.Zero)
                            fInternal.AssignHandle(fHandle);
                        fEnabled = true;
                    }
                }
                if ((fEnabled) && (!value))
                {
                    if (fInternal.Handle != IntPtr.Zero)
                        fInternal.ReleaseHandle();
                    fEnabled = false;
                }
            }
        }
        /// <summary>Indicates whether events will be triggered asynchronously</summary>
        public bool AsynchronousEvents
        {
            get { return fAsync; }
            set { fAsync = value; }
        }
        /// <summary>Setup the device manager to monitor the device changes </summary>
        public void Setup(IntPtr aHandle)
        {
            if (aHandle != IntPtr.Zero)
                fHandle = aHandle;
            else
                throw new DeviceVolumeMonitorException("Invalid handle!");
            // Builds a new _DeviceVolumeMonitor and enables it with the given handle, replacing
            // the monitor made in the constructor.
            Initialize();
        }

        /// <summary>Enable the monitoring of device changes</summary>
        private void Initialize()
        {
            fInternal = new _DeviceVolumeMonitor(this);
            fEnabled = false;
            fAsync = false;
            this.Enabled = true;
            // -1 means no volume is known to be inserted, so GetAvailableDrive falls back to
            // scanning the drives.
            this.m_insertedMask = -1;
        }

        /// <summary>
        /// return the path of available drive for import
        /// </summary>
        public string GetAvailableDrive()
        {
            if (-1 == m_insertedMask)
                return this.FindRemovableDrive();
            int mask = this.m_insertedMask;
            char drive = 'A';
            // Finds the letter of the highest set bit; for example mask 8 (bit 3) gives "D:\".
            // When several bits are set, only the highest one counts.
            while (mask > 0x01)
            {
                drive++;
                mask /= 2;
            }
            return String.Format("{0}:\\", drive);
        }

        public string FindRemovableDrive()
        {
            System.IO.DriveInfo[] drives = System.IO.DriveInfo.GetDrives();
            foreach (System.IO.DriveInfo info in drives)
            {
                if (info.DriveType == System.IO.DriveType.Removable && info.IsReady == true)
                {
                    return info.Name;
                }
            }
            return string.Empty;
        }

        private int m_insertedMask;

        /// <summary>Trigger relevant events</summary>
        internal void TriggerEvents(bool aInserted, int aMask)
        {
            // Only an insertion keeps the mask; a removal clears it to -1.
            m_insertedMask = aInserted ? aMask : -1;
            if (AsynchronousEvents)
            {
                if (aInserted)
                    OnVolumeInserted.BeginInvoke(this, new DataEventArgs<int>(aMask), null, null);
                else
                    OnVolumeRemoved.BeginInvoke(this, new DataEventArgs<int>(aMask), null, null);
            }
            else
            {
                if (aInserted)
                {
                    FileSearchModel.Instance.PopulateFileList(this.MaskToLogicalPaths(aMask));
                    OnVolumeInserted(this, new DataEventArgs<int>(aMask));
                }
                else
                {
                    FileSearchModel.Instance.Initialize();
                    OnVolumeRemoved(this, new DataEventArgs<int>(aMask));
                }
            }
        }


        [DllImport("kernel32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        private static extern int QueryDosDevice(string aName, [Out] System.Text.StringBuilder aPath, int aCapacity);


        /// <summary>Convert a volume mask to a list of logical devices (e.g. 8 ==> D:, 13 ==> A:,C:,D:)</summary>
        public string MaskToLogicalPaths(int aMask)
        {
            int mask = aMask;
            int j = 0;
            var logicalPaths = new StringBuilder(128);
            try
            {
                logicalPaths = new StringBuilder(128);
                // A zero or negative mask gives an empty string. Example: 13 (binary 1101) gives
                // "A:,C:,D:", with the trailing comma removed.
                if (aMask > 0)
                {
                    while (mask != 0)
                    {
                        if ((mask & 0x0001) != 0)
                        {
                            logicalPaths.Append((char)('A' + j));
                            logicalPaths.Append(":,");
                        }
                        mask = mask >> 1;
                        ++j;
                    }
                    logicalPaths.Remove(logicalPaths.Length - 1, 1);
                }
                return logicalPaths.ToString();
            }
            finally
            {
                logicalPaths = null;
            }
        }



        /// <summary>Convert a volume mask to a list of device paths (e.g. 8 ==> \Device\CdRom0)</summary>
        private string MaskToDevicePaths(int aMask)
        {
            // QueryDosDevice expects names like "D:" without a backslash, which is the form
            // MaskToLogicalPaths produces.
            string[] logical = MaskToLogicalPaths(aMask).Split(Convert.ToChar(","));
            var deviceName = new StringBuilder(256);
            var devicePaths = new StringBuilder(256);
            try
            {
                deviceName = new StringBuilder(256);
                devicePaths = new StringBuilder(256);
                foreach (string s in logical)
                {
                    if (QueryDosDevice(s, deviceName, deviceName.Capacity) > 0)
                    {
                        devicePaths.Append(deviceName.ToString());
                        devicePaths.Append(",");
                    }
                }
                // If no device name resolved, devicePaths is empty and Remove throws.
                devicePaths.Remove(devicePaths.Length - 1, 1); //remove additional comma
                return devicePaths.ToString();
            }
            finally
            {
                deviceName = null;
                devicePaths = null;
            }
        }


    }
}
