using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using CuttingEdge.Logging;
using mivaVel.Table.Utilities;

namespace ActivityCenter
{
    /// <summary>
    /// The table's installed activities: every valid "&lt;name&gt;.app" bundle under
    /// FileSystem.ApplicationRootPath. Bundles (.tableApplication files) are installed through
    /// TableApplication and join the list at once. (Not the same thing as mivaVel's
    /// TableApplicationManager canvas.)
    /// </summary>
    public class TableApplicationManager
    {
        private const string APP_FOLDER_EXTENSION = ".app";
        private const string TABLE_APPLICATION_EXTENSION = ".tableApplication";

        private static TableApplicationManager m_instance;
        private List<TableApplication> m_applications;

        public static TableApplicationManager Instance
        {
            get
            {
                if (m_instance == null)
                {
                    m_instance = new TableApplicationManager();
                }
                return m_instance;
            }
        }

        /// <summary>
        /// The installed activities, read from disk on first use.
        /// </summary>
        public List<TableApplication> Applications
        {
            get
            {
                if (m_applications == null)
                {
                    Refresh();
                }
                return m_applications;
            }
        }

        /// <summary>
        /// Reads the application folder again.
        /// </summary>
        public void Refresh()
        {
            List<TableApplication> apps = new List<TableApplication>();
            string root = FileSystem.ApplicationRootPath;
            if (Directory.Exists(root))
            {
                foreach (string folder in Directory.GetDirectories(root, "*" + APP_FOLDER_EXTENSION))
                {
                    try
                    {
                        TableApplication app = new TableApplication();
                        app.InitializeFromFolder(folder);
                        if (app.ValidApplication)
                        {
                            apps.Add(app);
                        }
                    }
                    catch (Exception exc)
                    {
                        Logger.Log(LoggingEventType.Error, "Skipping application " + folder, exc, MethodBase.GetCurrentMethod());
                    }
                }
            }
            apps.Sort((a, b) => string.Compare(a.DisplayName, b.DisplayName, StringComparison.CurrentCultureIgnoreCase));
            m_applications = apps;
        }

        /// <summary>
        /// Unpacks a .tableApplication bundle, checks it (info.xml, icon, signed exe) and installs it
        /// into the application folder, replacing an older install of the same name. With
        /// extractEmbeddedContent the bundle's content pack is added to the content library.
        /// </summary>
        /// <returns>false if the bundle is not a valid activity; nothing is installed then.</returns>
        public bool AddAppFromTableApplicationFile(string path, Guid zalvinexGuid, bool extractEmbeddedContent, out Guid contentGuid)
        {
            contentGuid = Guid.Empty;
            TableApplication app = new TableApplication();
            if (!app.ExtractFromTableApplicationFile(path, zalvinexGuid))
            {
                Logger.Log(LoggingEventType.Error, "Not a valid table application: " + path);
                return false;
            }

            app.InstallInMainAppFolder();

            Applications.RemoveAll(installed => string.Equals(installed.BaseName, app.BaseName, StringComparison.CurrentCultureIgnoreCase));
            Applications.Add(app);

            if (extractEmbeddedContent)
            {
                app.InstallContent(out contentGuid);
            }
            return true;
        }

        /// <summary>
        /// The installed activity that came from the exchange item with this id, or null.
        /// </summary>
        public TableApplication FindApp(Guid zalvinexGuid)
        {
            if (zalvinexGuid == Guid.Empty)
            {
                return null;
            }
            return Applications.Find(app => app.InstallData.ZALVINEXGuid == zalvinexGuid);
        }

        /// <summary>
        /// Whether an activity of this name (a bundle's file name without extension) is installed.
        /// </summary>
        public bool IsInstalled(string appName)
        {
            return Applications.Exists(app => string.Equals(app.BaseName, appName, StringComparison.CurrentCultureIgnoreCase));
        }

        /// <summary>
        /// Mends an activity link so it names the bundle file: surrounding blanks go, backslashes
        /// become slashes, and a file name without extension gets ".tableApplication".
        /// </summary>
        public string FixupBrokenAppUrl(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return url;
            }
            string fixedUrl = url.Trim().Replace('\\', '/');
            string fileName = fixedUrl.Substring(fixedUrl.LastIndexOf('/') + 1);
            if (fileName != "" && Path.GetExtension(fileName) == "")
            {
                fixedUrl += TABLE_APPLICATION_EXTENSION;
            }
            return fixedUrl;
        }
    }
}
