/*
 * Loads table applications and content packs into the table from file lists, and watches for
 * inserted and removed volumes. IOHandlerModel reports volume changes: an insertion starts
 * application and content searches through FileSearchModel, whose results fill
 * AvailableApplications and AvailableContent, while a removal empties both and raises
 * SyncUnavailable. The two load methods sort a list into applications and content, install all
 * applications before any content, and AND the per-file results. Each content file is first
 * checked for missing applications, which are searched for by name and installed, and is loaded
 * only if that check passes. The model is a lazily created, lock-guarded singleton whose
 * constructor wires up these handlers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using mivaVel.Table.Utilities;
using CuttingEdge.Logging;
using System.Reflection;
using System.Windows;
using System.IO;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Windows.Controls;
using mivaVel.Controls;
using System.Windows.Automation.Provider;
using System.Security;
using ActivityCenter.DialogDomain;
using System.Windows.Automation;
using CM;

namespace ActivityCenter.LocalContent.Models
{
    public sealed class USBSyncModel
    {
        private static volatile USBSyncModel m_Instance;
        /// <summary>
        /// Lock for the first creation in Instance; together with the volatile field and the second
        /// null check inside the lock it stops two threads from each building a model.
        /// </summary>
        private static object m_SyncRoot = new Object();

        public event EventHandler SyncAvailable;
        public event EventHandler SyncUnavailable;
        public event EventHandler OnNetworkSyncCompleted;

        /// <summary>
        /// Starts as a folder under FileSystem.RootPath and is replaced by DoFileSearch with
        /// whatever folder it is asked to search.
        /// </summary>
        public string USBDriveFolder;

        private string[] m_availableApplications;
        private string[] m_availableContent;
        /// <summary>
        /// The dispatcher from the last load call; LoadFilesFromSynchroneyes posts its completion
        /// event through it.
        /// </summary>
        private Dispatcher m_dispatcher;


        public string[] AvailableApplications { get { return m_availableApplications; } }
        /// <summary>
        /// Unlike the other two lists, this is read from the archives directory on every access
        /// rather than cached from a search.
        /// </summary>
        public string[] AvailableArchives 
        { 
            get
            {
                string[] result = System.IO.Directory.GetDirectories(FileSystem.ArchivesDirectory);
                return result;
            }
        }
        public string[] AvailableContent { get { return m_availableContent; } }

        /// <summary>
        /// Handlers are wired before USBDriveFolder gets its default, which holds until a volume
        /// insertion or a DoFileSearch call replaces it.
        /// </summary>
        private USBSyncModel()
        {
            SetupUSBSync();
            USBDriveFolder = FileSystem.RootPath + "FakeUSBDrive" + Path.DirectorySeparatorChar;
        }

        public static USBSyncModel Instance
        {
            get
            {
                if (m_Instance == null)
                {
                    lock (m_SyncRoot)
                    {
                        if (m_Instance == null)
                        {
                            m_Instance = new USBSyncModel();
                        }
                    }
                }

                return m_Instance;
            }
        }

        /// <summary>
        /// Any exception is logged and swallowed, and OnNetworkSyncCompleted is still posted to the
        /// dispatcher; the result, as LoadFilesFromUSB's, is false when a file failed or threw.
        /// </summary>
        public bool LoadFilesFromSynchroneyes(IList<string> filesToSync, Dispatcher dispatcher)
        {
            bool result = true;
            try
            {
                m_dispatcher = dispatcher;

                List<string> applications = new List<string>();

                List<string> content = new List<string>();

                foreach (string filePath in filesToSync)
                {
                    // Group the files into categories
                    if (FileSystem.IsTableApplicationFile(filePath))
                    {
                        applications.Add(filePath);
                    }

                    if (FileSystem.IsTableContentFile(filePath))
                    {
                        content.Add(filePath);
                    }
                }

                // result starts true and is ANDed with each load; & does not short-circuit, so
                // later files are still tried after a failure, e.g. true, false, true gives false.
                foreach (string application in applications)
                {
                    result &= LoadApplicationFromUSB(application, true);
                }

                // Let content load second
                foreach (string contentFile in content)
                {
                    result &= SyncContentFileMissingChecks(contentFile);
                }
            }
            catch (Exception exception)
            {
                Logger.Log(LoggingEventType.Error, "Caught Exception", exception, MethodBase.GetCurrentMethod());
                result = false;
            }
            finally
            {
                if (OnNetworkSyncCompleted != null)
                {
                    // Posted to the dispatcher's thread rather than run inside this call, with
                    // this model as sender, so handlers see the sync as finished whether it
                    // succeeded or threw.
                    m_dispatcher.BeginInvoke(DispatcherPriority.Normal,
                            new EventHandler(OnNetworkSyncCompleted), this, new EventArgs());
                }
            }
            return result;
        }


        // This function is used by the TAM to load applications/Content from the specified 'FilesToSync'
        public bool LoadFilesFromUSB(IList filesToSync, Dispatcher dispatcher)
        {
            m_dispatcher = dispatcher;

            List<string> applications = new List<string>();

            List<string> content = new List<string>();


            // Items of the non-generic list are cast to string by the foreach, so a non-string
            // item throws InvalidCastException.
            foreach (string filePath in filesToSync)
            {
                // Group the files into categories
                if (FileSystem.IsTableApplicationFile(filePath))
                {
                    applications.Add(filePath);
                }

                if (FileSystem.IsTableContentFile(filePath))
                {
                    // Content is copied to the temp folder under a name that does not clash with
                    // existing content. The name is cut after the last path separator.
                    string nonClashingContentName = ContentSyncModel.GetNonClashingContentName(filePath);
                    nonClashingContentName = nonClashingContentName.Substring(nonClashingContentName.LastIndexOf(Path.DirectorySeparatorChar) + 1);
                    string temporaryPath = Path.GetTempPath() + nonClashingContentName;
                    
                    // A source that already is the temp path is used in place; otherwise an older
                    // temp file of that name is deleted first, because FileInfo.CopyTo without
                    // overwrite throws when the target exists.
                    if (!filePath.Equals(temporaryPath))
                    {
                        if (File.Exists(temporaryPath))
                        {
                            File.Delete(temporaryPath);
                        }
                        FileInfo fileInfo = new FileInfo(filePath);
                        fileInfo.CopyTo(temporaryPath);
                    }
                    // The content list holds the temp copy, so the later check and load read that
                    // copy instead of the source file.
                    content.Add(temporaryPath);
                }
            }

            bool result = true;
            foreach (string application in applications)
            {
                result &= LoadApplicationFromUSB(application, true);
            }

            // Let content load second
            foreach (string contentFile in content)
            {
                result &= SyncContentFileMissingChecks(contentFile);
            }

            return result;
        }

        /// <summary>
        /// The request ID from AddAppFromTableApplicationFile is discarded; only its success flag
        /// is returned.
        /// </summary>
        private bool LoadApplicationFromUSB(string applicationFile, bool extractEmbeddedContent)
        {
            FileSystem.VerifyFileExists(applicationFile, "tableApplication");

            Guid appRequestID = Guid.Empty;

            if (!TableApplicationManager.Instance.AddAppFromTableApplicationFile(applicationFile, Guid.Empty,
                extractEmbeddedContent, out appRequestID))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Extracts only config.xml from the pack into the emptied temp content directory. An unzip
        /// failure returns false with an empty list. Otherwise missing applications are looked up
        /// with false, any found are searched for and installed, and a second lookup with true
        /// gives the list handed back through missingApps.
        /// </summary>
        public bool CheckForMissingApps(string contentFile, out List<string> missingApps)
        {
            FileSystem.EmptyTempContentDirectory(); 
            try
            {
                FileSystem.Unzip(contentFile, FileSystem.ContentTempPath, "config.xml");
            }
            catch (Exception)
            {
                missingApps = new List<string>();
                return false;
            }

            ContentSyncModel contentSyncModel = new ContentSyncModel();
            string unzippedTempContentDirectory = FileSystem.ContentTempPath;
            // Drops the trailing separator because the directory is passed without one to
            // GetMissingApplications and GetContentVersions.
            if (unzippedTempContentDirectory.EndsWith(Path.DirectorySeparatorChar.ToString()))
                unzippedTempContentDirectory = unzippedTempContentDirectory.Substring(0, unzippedTempContentDirectory.Length - 1);

            List<string> missingApplications = contentSyncModel.GetMissingApplications(unzippedTempContentDirectory, false);
            if (missingApplications.Count > 0)
            {
                SearchUSBForMissingTableApps(missingApplications);
            }

            missingApplications = contentSyncModel.GetMissingApplications(unzippedTempContentDirectory, true);

            missingApps = missingApplications;


            List<ContentSyncModel.ContentVersion> contentVersions = contentSyncModel.GetContentVersions(unzippedTempContentDirectory);

            // Judged by counts alone: 3 content versions and 3 missing apps refuse the pack, 3 and
            // 1 allow it, and a pack with no versions and no missing apps is refused because 0
            // equals 0.
            if (contentVersions.Count == missingApplications.Count)
            {
                return false;
            }
 
            return true;
        }

        /// <summary>
        /// Any apps still missing after installation are reported in an alert through
        /// Utilities.SafeInvoke, even when the pack is loaded anyway; loading goes ahead only if
        /// CheckForMissingApps returned true.
        /// </summary>
        private bool SyncContentFileMissingChecks(string contentFile)
        {
            List<string> missingApps;
            bool canLoadContent = CheckForMissingApps(contentFile, out missingApps);
            if (missingApps.Count > 0)
            {
                string errorMessage = ContentSyncModel.GetMissingApplicationsMessage(missingApps);
                if (errorMessage.Length > 0)
                {
                    Utilities.SafeInvoke(() => DialogFactory.Alert(errorMessage));
                }
            }

            if (!canLoadContent)
            {
                return false;
            }

            return SyncContentNoMissingChecks(contentFile, true);
        }

        /// <summary>
        /// An empty GUID from AddTableContentFile means the pack was not added; otherwise it is
        /// unpacked into ContentDirectory and recorded in the registry as the last opened content.
        /// </summary>
        private bool SyncContentNoMissingChecks(string fileName, bool removePreviousContent)
        {
            FileSystem.VerifyFileExists(fileName, "tableContent");

            ITableContent content = ContentDatabaseManager.GetContentDatabase();

            Guid contentId = content.AddTableContentFile(fileName, Guid.Empty, null, content.RootFolderId, string.Empty);

            if (contentId != Guid.Empty)
            {
                content.RetrieveContentPack(contentId, FileSystem.ContentDirectory);
                mivaVel.Table.Utilities.Registry.LastOpenedContent = contentId;
            }
            return contentId != Guid.Empty;
        }

        /// <summary>
        /// Every file found under each name plus ".tableApplication" is installed without
        /// extracting embedded content, and the results are ignored; the caller's second
        /// missing-apps lookup shows what is still absent.
        /// </summary>
        private void SearchUSBForMissingTableApps(List<string> missingApps)
        {
            if (missingApps.Count > 0)
            {
                foreach (string missingApp in missingApps)
                {
                    List<string> fileByName = FileSearchModel.Instance.GetFileByName(missingApp + ".tableApplication");

                    foreach (string filePath in fileByName)
                    {
                        LoadApplicationFromUSB(filePath, false);
                    }
                }
            }
            return;
        }



        /// <summary>
        /// If any step throws, the model has no volume or search events, so AvailableApplications
        /// and AvailableContent stay null rather than empty.
        /// </summary>
        private void SetupUSBSync()
        {
            try
            {
                // Setup file search
                IntPtr handle = MainWindowHandle();

                IOHandlerModel.Instance.Setup(handle);

                IOHandlerModel.Instance.OnVolumeInserted += new EventHandler<DataEventArgs<int>>(OnVolumeInserted);
                IOHandlerModel.Instance.OnVolumeRemoved += new EventHandler<DataEventArgs<int>>(OnVolumeRemoved);

                // The file searching gives us the file list
                FileSearchModel.Instance.OnUSBApplicationFileFound += new EventHandler<DataEventArgs<List<string>>>(OnUSBApplicationFileFound);
                FileSearchModel.Instance.OnUSBContentFileFound += new EventHandler<DataEventArgs<List<string>>>(OnUSBContentFileFound);
            }
            catch (Exception)
            {
                // Some platforms do not have this DLL installed
            }
        }

        // Apart so that SetupUSBSync compiles where WPF is absent and its catch takes the failure.
        private static IntPtr MainWindowHandle()
        {
            return new WindowInteropHelper(Application.Current.MainWindow).Handle;
        }

        private void OnUSBContentFileFound(object sender, DataEventArgs<List<string>> e)
        {
            // ToArray copies the search list into a new array, so callers holding the previous
            // array keep it unchanged.
            m_availableContent = e.Data.ToArray();
        }

        private void OnUSBApplicationFileFound(object sender, DataEventArgs<List<string>> e)
        {
            m_availableApplications = e.Data.ToArray();
        }

        private void OnVolumeInserted(object sender, DataEventArgs<int> e)
        {
            // Setup the drive letter we want to search
            string drive = IOHandlerModel.Instance.MaskToLogicalPaths(e.Data) + Path.DirectorySeparatorChar;

            // Search the drive for files
            DoFileSearch(drive);
        }

        /// <summary>
        /// Can also be called directly with any folder. SyncAvailable fires as soon as both
        /// searches are started, so its handlers may run before the found-file handlers fill
        /// AvailableApplications and AvailableContent.
        /// </summary>
        public void DoFileSearch(string usb)
        {
            USBDriveFolder = usb;

            // Setup and start the background search
            FileSearchModel.Instance.StartApplicationFilesSearch(this, new EventArgs());
            FileSearchModel.Instance.StartContentFilesSearch(this, new EventArgs());

            // Tell people we have data
            if (SyncAvailable != null)
            {
                SyncAvailable(this, new EventArgs());
            }
        }

        private void OnVolumeRemoved(object sender, DataEventArgs<int> e)
        {
            // Clear out our available files (Note: The original array still holds true when loading from USB since we have our temp directory cached in USBDriveFolder)
            m_availableApplications = new string[0];
            // Empty arrays rather than null, so readers after a removal see zero files instead of
            // a missing list.
            m_availableContent = new string[0];

            // Tell people we can't sync anymore
            if (SyncUnavailable != null)
            {
                // Raised on whichever thread IOHandlerModel reports the removal from, not through
                // a dispatcher.
                SyncUnavailable(this, new EventArgs());
            }
        }
    }
}
