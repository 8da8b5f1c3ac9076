using System;
using System.IO;
using System.Xml;
using System.Collections.Generic;
using System.Reflection;
using mivaVel.Resources;
using mivaVel.Table.Utilities;
using CuttingEdge.Logging;
using AppSign;
using ActivityCenter.LocalContent.Models;

namespace ActivityCenter
{
    //-------------------------------------------------------------------------
    //
    //  Class: TableApplication
    //
    //-------------------------------------------------------------------------

    public class TableApplication
    {
        //---------------------------------------------------------------------
        //
        //  Public Properties
        //
        //---------------------------------------------------------------------

        // Held as object so that the class loads where WPF is absent (the model runs under Mono).
        private object m_iconImage;
        public System.Windows.Media.Imaging.BitmapImage IconImage
        {
            get { return (System.Windows.Media.Imaging.BitmapImage)m_iconImage; }
            private set { m_iconImage = value; }
        }

        public string DisplayName { get; private set; }
        public string RootFolder { get; private set; }
        public string ExePath { get; private set; }
        public string ContentPath { get; private set; }
        public AppSigner.SignatureLevel SignatureLevel { get; private set; }
        public bool ValidApplication { get; private set; }

        public string BaseName { get; private set; }

        public string Version { get; private set; }
        public bool HasCustomization { get; private set; }
        public string IconPath { get; private set; }

        public TableApplication()
        {
            SignatureLevel = AppSigner.SignatureLevel.UNSIGNED;
            InstallData = new InstallDataClass();
        }

        //---------------------------------------------------------------------
        //
        //  InstallData Class
        //
        //---------------------------------------------------------------------

        #region cflags InstallData Class
        
        public class InstallDataClass
        {
            public static InstallDataClass Load(string path)
            {
                System.Xml.Serialization.XmlSerializer ser = new System.Xml.Serialization.XmlSerializer(typeof(InstallDataClass));
                try
                {
                    using (FileStream read = new FileStream(Path.Combine(path, kFileName), FileMode.Open, FileAccess.Read))
                    {
                        return (InstallDataClass) ser.Deserialize(read);
                    }
                }
                catch
                {
                    return new InstallDataClass();
                }
            }

            public void Save(string path)
            {
                System.Xml.Serialization.XmlSerializer ser = new System.Xml.Serialization.XmlSerializer(typeof(InstallDataClass));
                using (FileStream write = new FileStream(Path.Combine(path, kFileName), FileMode.Create))
                {
                    ser.Serialize(write, this);
                }
            }

            public InstallDataClass()
            {
                ZALVINEXGuid = Guid.Empty;
                AttachedContent = Guid.Empty;
            }

            public Guid ZALVINEXGuid { get; set; }
            public Guid AttachedContent { get; set; }

            private const string kFileName = "InstallData.xml";
        }

        public InstallDataClass InstallData { get; private set; }

        #endregion

        //---------------------------------------------------------------------
        //
        //  Initialize
        //
        //---------------------------------------------------------------------

        #region cflags Initialize

        /// <summary>
        /// For an application bundle on disk
        /// </summary>
        public void InitializeFromFolder(string path)
        {
            // Reset first so that every early return below leaves the object marked invalid; only
            // a fully parsed info file with an icon and a signed exe sets it back to true.
            ValidApplication = false;

            if (!Directory.Exists(path))
                return;               

            RootFolder = path;
            BaseName = Path.GetFileNameWithoutExtension(path);
            
            // Load never throws; a missing or unreadable InstallData.xml yields a fresh instance
            // with both guids empty.
            InstallData = InstallDataClass.Load(RootFolder);     

            // Load up app info
            string xmlPath = Path.Combine(RootFolder, "info.xml");
            if (!LoadApplicationInfo(xmlPath))
                return;

            ValidApplication = true;
        }

        /// <summary>
        /// Given a path to an application archive, extract it and install
        /// The app, and the embedded content
        /// </summary>
        /// <param name="path">Path to the .app archive</param>
        public bool ExtractFromTableApplicationFile(string path, Guid zalvinexGuid)
        {
            // The archive is unzipped into the temp app folder, which is emptied first, so only
            // one bundle can be staged at a time.
            string unzippedPath = ExtractApplicationFile(path);

            InstallData.ZALVINEXGuid = zalvinexGuid;
            // Saved before InitializeFromFolder, because that method reloads InstallData from the
            // bundle folder and would otherwise drop the guid set here.
            InstallData.Save(unzippedPath);
            
            this.InitializeFromFolder(unzippedPath);           
        
            return ValidApplication;
        }

        /// <summary>
        /// Extract an application file
        /// </summary>
        /// <returns>Returns the path to the app bundle</returns>
        private string ExtractApplicationFile(string applicationArchive)
        {
            // Clear out the Application/temp folder
            FileSystem.EmptyTempAppDirectory();

            // Copy the file there
            string temp = FileSystem.AppTempPath + System.IO.Path.GetFileName(applicationArchive);
            // File.Copy without overwrite throws if the target already exists, so this relies on
            // the temp folder having just been emptied.
            System.IO.File.Copy(applicationArchive, temp);

            // Create the destination path
            string filenameWithoutApp = System.IO.Path.GetFileNameWithoutExtension(applicationArchive);
            // The bundle folder is named after the archive with ".app" as its extension, so
            // BaseName later equals the archive name minus its extension.
            string bundlePath = FileSystem.AppTempPath + filenameWithoutApp + ".app";
            System.IO.Directory.CreateDirectory(bundlePath);

            // Unzip the file
            FileSystem.Unzip(applicationArchive, bundlePath, "");
   
            return bundlePath;
        }

        public void InstallInMainAppFolder()
        {
            // The old install is deleted first so files missing from the new bundle don't linger
            // from a previous version.
            string newRootFolder = FileSystem.ApplicationRootPath + BaseName + ".app";
            if (Directory.Exists(newRootFolder))
                FileSystem.BruteForceDelete(newRootFolder);

            // The folder is copied under the application root; newRootFolder assumes the copy
            // keeps the "<BaseName>.app" folder name.
            FileSystem.CopyFolderToFolder(RootFolder, FileSystem.ApplicationRootPath);
            RootFolder = newRootFolder;

            // Re-read so that ExePath, IconPath and the signature check point at the installed
            // copy instead of the temp folder; the result is ignored.
            LoadApplicationInfo(Path.Combine(RootFolder, "info.xml"));
        }

        #endregion

        //---------------------------------------------------------------------
        //
        //  Public Methods for App Info
        //
        //---------------------------------------------------------------------

        #region cflags Public Methods for App Info
        
        /// <summary>
        /// Given a set of paths for the application, load up the data from
        /// the info.xml file
        /// </summary>
        private bool LoadApplicationInfo(string xmlPath)
        {
            // This one is critical, bail if we're missing it
            if (!File.Exists(xmlPath))
                return false;

            try
            {
                if (!File.Exists(xmlPath))
                {
                    Logger.Log(LoggingEventType.Error, "Missing XML file: " + xmlPath);
                    return false;
                }

                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load(xmlPath);

                // Now grab the data
                bool legacy = true;
                // A "TableApplicationInfo" root means the legacy format; otherwise a
                // "TableApplication" root is required, and any other root rejects the file.
                XmlNode node = doc.SelectSingleNode("TableApplicationInfo");
                if (node == null)
                {
                    node = doc.SelectSingleNode("TableApplication");
                    if (node != null)
                        legacy = false;
                    else
                    {
                        Logger.Log(LoggingEventType.Error, "Missing application tags in XML file at: " + xmlPath);
                        return false;
                    }
                }


                XmlNode subNode;
                // Defaults used by the legacy format; the new format may override the icon, the
                // exe and the content folder.
                IconPath = Path.Combine(RootFolder, "icon.png");

                // Figure out where the .exe should be
                ExePath = Path.Combine(RootFolder, BaseName + ".exe");

                // Figure out where the app starts up looking for content...
                ContentPath = FileSystem.ContentRootPath + BaseName;

                // Legacy files carry no version, so they are treated as "1.0".
                Version = "1.0";

                if (legacy)
                {
                    if ((subNode = node.SelectSingleNode("applicationDisplayName")) != null)
                        DisplayName = subNode.InnerText.Trim();
                    else
                        DisplayName = BaseName;
                }
                else
                {
                    // New info structure, overrides some of the above
                    if ((subNode = node.SelectSingleNode("DisplayName")) != null)
                        DisplayName = subNode.InnerText.Trim();
                    else
                    {
                        // In the new format DisplayName, Exe, Version and HasCustomization are all
                        // required; a missing one makes the app invalid.
                        Logger.Log(LoggingEventType.Error, "Missing DisplayName tag in " + xmlPath);
                        return false;
                    }

                    if ((subNode = node.SelectSingleNode("Exe")) != null)
                        ExePath = Path.Combine(RootFolder, subNode.InnerText.Trim());
                    else
                    {
                        Logger.Log(LoggingEventType.Error, "Missing Exe tag in " + xmlPath);
                        return false;
                    }

                    if ((subNode = node.SelectSingleNode("Version")) != null)
                        Version = subNode.InnerText.Trim();
                    else
                    {
                        Logger.Log(LoggingEventType.Error, "Missing Version tag in " + xmlPath);
                        return false;
                    }

                    if ((subNode = node.SelectSingleNode("HasCustomization")) != null)
                        HasCustomization = subNode.InnerText.Trim() == "true" ? true : false;
                    else
                    {
                        Logger.Log(LoggingEventType.Error, "Missing HasCustomization tag in " + xmlPath);
                        return false;
                    }

                    if ((subNode = node.SelectSingleNode("ContentFolder")) != null)
                    {
                        // If there is content embedded in the package, it must be broken out before
                        // the app launches (so that we know where to find it)...
                        string contentName = subNode.InnerText.Trim();

                        // An empty ContentFolder keeps the default content path of ContentRootPath
                        // plus BaseName.
                        if (contentName != "")
                        {
                            // Strip the end if needed (.tableContentPack, for instance)...
                            contentName = Path.GetFileNameWithoutExtension(contentName);
                            ContentPath = FileSystem.ContentRootPath + contentName;
                        }
                    }

                    if ((subNode = node.SelectSingleNode("Icon")) != null)
                        IconPath = Path.Combine(RootFolder, subNode.InnerText.Trim());
                }
            }
            catch (System.Exception e)
            {
                Logger.Log(LoggingEventType.Error, "Caught Exception parsing XML file", e, MethodBase.GetCurrentMethod());
                // Parse errors are rethrown instead of returning false, so callers must be ready
                // for an exception as well as for an invalid app.
                throw new Exception(xmlPath + StringLibrary.Invalid);
            }

            // App requirements
            if (!File.Exists(IconPath))
                return false;

            // The icon image is built through SafeInvoke, since the WPF BitmapImage is created as
            // part of loading the app info.
            Utilities.SafeInvoke(() =>
                {
                    // Generate the image
                    GenerateIconImage(IconPath);
                });
            
            if (!File.Exists(ExePath))
                return false;

            // An unsigned exe makes the app invalid even when everything else is present.
            SignatureLevel = AppSigner.GetSignatureLevel(ExePath);
            if (SignatureLevel == AppSigner.SignatureLevel.UNSIGNED)
                return false;

            return true;

        }

        /// <summary>
        /// Only the first zip entry that IsTableContentFile accepts is extracted; an unreadable
        /// archive leaves contentGuid empty without an error.
        /// </summary>
        public void InstallContent(string tableApplicationFile, out Guid contentGuid)
        {
            contentGuid = Guid.Empty;

            // Find a .tableContentPack
            List<String> names;
            try
            {
                names = FileSystem.ListZipContent(tableApplicationFile);
            }
            catch (System.Exception)
            {
                return;
            }
            string search = names.Find((string filename)=>
            {
                return FileSystem.IsTableContentFile(filename);
            });
            
            if (search != null)
            {
                // Then, unzip it to the app folder...
                FileSystem.Unzip(tableApplicationFile, RootFolder, search);

                // Finally, call our installer on it
                ExtractEmbeddedContentFromApp(out contentGuid);
            }
        }

        /// <summary>
        /// Deletes and recreates the whole content root, not just this app's folder, so content
        /// from other apps is removed too.
        /// </summary>
        public void ExtractEmbeddedContentFromApp(out Guid contentGuid)
        {
            // Blow away whatever is in the Content folder and recreate it.   
            // Brute force delete handles read-only contents, which tend to get everywhere...
            FileSystem.BruteForceDelete(FileSystem.ContentRootPath);
            System.IO.Directory.CreateDirectory(FileSystem.ContentRootPath);

            // Grab either the .tableContent or .tableContentPack (and if both exist, don't freak out... either one will find it later)...
            string contentPack = Path.Combine(RootFolder, BaseName + ".tableContent");
            // Falls back to the exe's name when no "<BaseName>.tableContent" exists.
            if (!File.Exists(contentPack))
                contentPack = Path.Combine(RootFolder, Path.GetFileNameWithoutExtension(ExePath) + ".tableContent");

            contentGuid = Guid.Empty;
            if (File.Exists(contentPack))
            {          
                CM.ITableContent contentDatabase = ContentDatabaseManager.GetContentDatabase();
                var content = contentDatabase.AddTableContentFile(contentPack, Guid.Empty, IconPath, contentDatabase.RootFolderId, string.Empty);

                // Get the folders installed if the content was added...
                if (content != Guid.Empty)
                {
                    // Install the content into the deep directory
                    contentDatabase.RetrieveContentPack(content, FileSystem.ContentDirectory);

                    // Recorded as the last opened content and saved in InstallData, so the pack
                    // stays linked to this app across restarts.
                    Registry.LastOpenedContent = content;

                    InstallData.AttachedContent = content;

                    InstallData.Save(RootFolder);

                    // Return value is guid.
                    contentGuid = content;
                }                
            }     
            else
                ValidApplication = false;
        }

        #endregion

        //---------------------------------------------------------------------
        //
        //  Icon Image
        //
        //---------------------------------------------------------------------

        #region cflags Icon Image

        // Initialize image we plan to use later for browser
        private bool GenerateIconImage(string iconFile)
        {
            System.Windows.Media.Imaging.BitmapImage img = new System.Windows.Media.Imaging.BitmapImage();
            img.BeginInit();
            // OnLoad together with IgnoreImageCache reads the file fully and releases it, so the
            // icon file can be deleted or replaced later.
            img.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
            img.CreateOptions = System.Windows.Media.Imaging.BitmapCreateOptions.IgnoreImageCache;
            img.UriSource = new Uri(iconFile);
            img.EndInit();

            IconImage = img;

            return true;
        }

        #endregion

        //---------------------------------------------------------------------
        //
        //  Private Methods
        //
        //---------------------------------------------------------------------
        
        /// <summary>
        /// For unspecified Version strings, or things like Version="1.2.4RC1", handle them gracefully
        /// </summary>
        public Version GetSystemVersion()
        {
            return SanitizeVersionString(Version);
        }

        /// <summary>
        /// Example: "1.2.0" becomes "1.2", and "3" becomes "3.0". A string such as "1.2.4RC1" still
        /// makes the Version constructor throw.
        /// </summary>
        private Version SanitizeVersionString(string s)
        {
            // Remove trailing 0s as they're not relevant, or Version does the wrong thing (1.2.0 != 1.2)
            while (s.EndsWith(".0"))
                s = s.Substring(0, s.Length - 2);

            // For Version, at least MajorVersion.MinorVersion is required...
            if (s.IndexOf(".") == -1)
                s += ".0";

            return new Version(s);
        }

        /// <summary>
        /// Determine if this application supports the provided content pack
        /// </summary>
        public bool SupportsContent(ActivityCenter.LocalContent.Models.ContentSyncModel.ContentVersion content)
        {
            bool valid = false;
            // ContentPack -> Application -> match Name to displayName
            if (content.Name == DisplayName)
                valid = true;

            // ContentPack -> Application -> match BaseName
            if (content.BaseName.Equals(BaseName, StringComparison.CurrentCultureIgnoreCase))
                valid = true;

            // ContentPack -> Application -> Exe -> match exe name to content pack name
            if (content.BaseName.Equals(Path.GetFileNameWithoutExtension(ExePath), StringComparison.CurrentCultureIgnoreCase))
                valid = true;

            // The content matches when any of display name, base name or exe name agrees; it is
            // then accepted only if the app's version is at least the content's version.
            if (valid)
            {
                // Check version to make sure they're the same or the app wrote for a newer revision than the content...
                Version contentVersion = SanitizeVersionString(content.Version);
                Version appVersion = SanitizeVersionString(this.Version);
                return appVersion >= contentVersion;   //TableActivityVersion is either greater or equal to the contentVersion
            }
            return false;
        }

        public bool InstallContent(out Guid contentGuid)
        {
            // Find a .tableContentPack
            string[] files = Directory.GetFiles(RootFolder, "*.tableContent");
            contentGuid = Guid.Empty;

            if (files.Length == 0)
                return false;
            else
            {
                string iconPath = string.Empty;
                if (File.Exists(IconPath))
                    iconPath = IconPath;
                CM.ITableContent contentDatabase = ContentDatabaseManager.GetContentDatabase();
                // Only the first "*.tableContent" file found is installed; its name without the
                // extension is passed as the last argument.
                var content = contentDatabase.AddTableContentFile(files[0], Guid.Empty, iconPath, contentDatabase.RootFolderId, System.IO.Path.GetFileNameWithoutExtension(files[0]));

                if (content != Guid.Empty)
                {
                    // Return value is guid.
                    contentGuid = content;
                    contentDatabase.RetrieveContentPack(content, FileSystem.ContentDirectory);

                    InstallData.AttachedContent = content;

                    InstallData.Save(RootFolder);
                    return true;
                }
            }

            return false;
        }
    }
}
