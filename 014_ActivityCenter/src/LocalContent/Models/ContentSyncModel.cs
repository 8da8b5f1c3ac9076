/*
 * Works out which content folders under a given path lack a TableApplication that supports them,
 * and builds a message listing them. Each subfolder becomes a ContentVersion, read from its
 * config.xml when one is found and given default values otherwise. Every installed application is
 * then asked whether it supports that version. Static helpers check whether a file was synced
 * before, by looking for its folder under the archive or application root, and pick a name with a
 * numbered suffix that does not clash. FixupAppsMissingContent unzips an application's bundled
 * content into the folder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using CuttingEdge.Logging;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Linq;

using mivaVel.Table;
using mivaVel.Table.Utilities;

namespace ActivityCenter.LocalContent.Models
{
	public class ContentSyncModel
	{
		const string kInfoFile = "info.xml";
		const string kConfigFile = "config.xml";
		const string kTableApplicationInfo = "TableApplicationInfo";
		const string kTableApplication = "TableApplication";
		const string kName = "name";
		const string kVersion = "version";
		const string kAppVersion = "Version";

		/// <summary>
		/// Subfolder names to skip, kept in upper case so the test in GetContentVersions ignores
		/// case.
		/// </summary>
		List<String> m_IgnoredContentFolders;
		public ContentSyncModel()
		{
			m_IgnoredContentFolders = new List<string>();
			m_IgnoredContentFolders.Add("HOME");
			m_IgnoredContentFolders.Add("BASECONFIG");
		}

		public string GetMissingApplicationsMessage(string folderPath)
		{
			List<string> missingApps = GetMissingApplications(folderPath, true);

			return GetMissingApplicationsMessage(missingApps);
		}


		static public string GetMissingApplicationsMessage(List<string> missingApps)
		{
			// An empty list gives an empty string, so callers can test for "" to know nothing is
			// missing. Otherwise the result is the heading line followed by one line for each
			// entry.
			if (missingApps.Count == 0)
			{
				return string.Empty;
			}

			StringBuilder builder = new StringBuilder();

			builder.AppendLine(mivaVel.Resources.StringLibrary.CannotFindApplications);


			foreach (string str in missingApps)
			{
				builder.AppendLine(str);
			}

			return builder.ToString();
		}




		/// <summary>
		/// A version counts as missing when no application's SupportsContent accepts it. With
		/// wantVersion the entries read "Name Version", otherwise they are folder base names. The
		/// Contains test compares against the "Name Version" text.
		/// </summary>
		public List<string> GetMissingApplications(string folderPath, bool wantVersion)
		{
			List<String> missingApps = new List<string>();

			List<ContentVersion> versions = GetContentVersions(folderPath);
			List<TableApplication> apps = TableApplicationManager.Instance.Applications;
			bool supportsContent = false;

			foreach (ContentVersion version in versions)
			{
				supportsContent = false;
				foreach (TableApplication app in apps)
				{
					if (app.SupportsContent(version))
					{
						supportsContent = true;
						break;
					}
				}

				if (supportsContent == false && !(missingApps.Contains(version.ToString())))
				{
					if (wantVersion)
					{
						missingApps.Add(version.ToString());
					}
					else
					{
						missingApps.Add(version.BaseName);
					}
				}				
			}

			return missingApps;
		}


		/// <summary>
		/// Yields one entry for each subfolder that is not ignored, in the order GetDirectories
		/// returns them.
		/// </summary>
		public List<ContentVersion> GetContentVersions(string folderPath)
		{
			List<ContentVersion> versions = new List<ContentVersion>();

			string[] ttcContentFiles = System.IO.Directory.GetDirectories(folderPath.ToString());

			foreach (string directory in ttcContentFiles)
			{
				string dir = Path.GetFileName(directory);
				if (m_IgnoredContentFolders.Contains(dir.ToUpper()))
				{
					continue;
				}

				List<string> infoFiles = FileSearchModel.Instance.GetFilesFromFolder(kConfigFile, System.IO.Path.Combine(folderPath, directory));

				// Only the first config.xml found is used. The root passed in is folderPath, so
				// BaseName becomes the name of the subfolder.
				if (infoFiles.Count > 0)
				{
					versions.Add(new ContentVersion(infoFiles[0], folderPath));
				}
				else
				{
					// With no config.xml the folder name serves as both Name and BaseName, with
					// version "1.0".
					versions.Add(new ContentVersion(dir, "1.0", dir));
				}
			}

			return versions;
		}


		/// <summary>
		/// Returns true as soon as any file's folder exists. For a content file whose name without
		/// extension is Maps, it checks ArchivesRootPath + "Maps" + separator. For an application
		/// file it checks ApplicationRootPath + "Maps.app" + separator. Files of neither kind are
		/// skipped.
		/// </summary>
		public static bool IsPreviouslySyncedFile(List<String> fileList)
		{
			foreach (string file in fileList)
			{
				if (FileSystem.IsTableContentFile(file))
				{
					string specialFolderPath = FileSystem.ArchivesRootPath + System.IO.Path.GetFileNameWithoutExtension(file) + Path.DirectorySeparatorChar;
					if(System.IO.Directory.Exists(specialFolderPath))
					{
						return true;
					}
				}
				else if (FileSystem.IsTableApplicationFile(file))
				{
					string appName = System.IO.Path.GetFileNameWithoutExtension(file) + ".app";
					string specialFolderPath = FileSystem.ApplicationRootPath + appName + Path.DirectorySeparatorChar;
					if (System.IO.Directory.Exists(specialFolderPath))
					{
						return true;
					}
				}

			}


			return false;
		}

		public static string GetNonClashingContentName(string fileName)
		{
			// Only content files that were synced before are renamed. Any other input comes back
			// unchanged.
			if (IsPreviouslySyncedFile(new List<string> { fileName }) && FileSystem.IsTableContentFile(fileName))
			{
				int count = 2;
				string appName = Path.GetFileNameWithoutExtension(fileName);
				string newAppName = "";
				string specialFolderPath = "";
				// Tries suffixes from " (2)" upward until no archive folder exists. For example,
				// if "Maps" and "Maps (2)" both exist, the result is "Maps (3).tableContent". That
				// result is a bare file name with no directory.
				do
				{
					newAppName = appName.Replace(appName, appName + " (" + count + ")");
					specialFolderPath = FileSystem.ArchivesRootPath + newAppName + Path.DirectorySeparatorChar;
					++count;
				} while (System.IO.Directory.Exists(specialFolderPath));

				return newAppName + ".tableContent";
			}

			return fileName;
		}




		public void FixupAppsMissingContent(string folderPath)
		{
			List<ContentVersion> versions = GetContentVersions(folderPath);
			List<TableApplication> apps = TableApplicationManager.Instance.Applications;
			foreach (ContentVersion version in versions)
			{
				foreach (TableApplication app in apps)
				{
					// Only applications without customization are touched. Every matching
					// application with a bundled file unzips into folderPath, so several may write
					// to the same place.
					if (app.SupportsContent(version) && app.HasCustomization == false)
					{
						// copy because if they don't like their new version, we want to be able to revert like last time.
						// this is copy not move since we need the default configuration for configuration to work..
						string contentPath = Path.Combine(app.RootFolder, app.BaseName + ".tableContent");
						if (File.Exists(contentPath))
						{
							FileSystem.Unzip(contentPath, folderPath, "");
						}
					}
				}
			}

		}



		/// <summary>
		/// Names a content folder and its version, either from a config file or from values given
		/// directly.
		/// </summary>
		public class ContentVersion
		{
			/// <summary>
			/// BaseName is the first path segment below rootDirectory. For example,
			/// "C:\Content\Maps\cfg\config.xml" with root "C:\Content" gives "Maps". file must
			/// start with rootDirectory and contain a path separator after that segment.
			/// </summary>
			public ContentVersion(string file, string rootDirectory)
			{
				Name = string.Empty;
				Version = "0.0";
				BuildFromFile(file);

				// The +1 skips the separator when rootDirectory lacks a trailing one, so BaseName
				// never starts with a separator.
				if (rootDirectory.EndsWith(Path.DirectorySeparatorChar.ToString()))
				{
					BaseName = file.Substring(rootDirectory.Length);
				}
				else
				{
					BaseName = file.Substring(rootDirectory.Length + 1);
				}

				BaseName = BaseName.Substring(0, BaseName.IndexOf(Path.DirectorySeparatorChar));
			}

			public ContentVersion(string name, string version, string basename)
			{
				Name = name;
				Version  = version;
				BaseName = basename;
			}

			public string Name
			{
				get;
				private set;
			}

			public string Version
			{
				get;
				private set;
			}

			public string BaseName
			{
				get;
				private set;
			}

			public override string ToString()
			{
				return Name + " " + Version;
			}

			/// <summary>
			/// If the file cannot be loaded, Name stays empty and Version stays "0.0" as set by the
			/// constructor. A file that loads gets its folder name and "1.0". Only when the root
			/// element is TableApplication, and not TableApplicationInfo, do its name and version
			/// attributes (matched without regard to case) replace those defaults.
			/// </summary>
			private void BuildFromFile(string file)
			{
				FileInfo info = new FileInfo(file);


				XmlDocument doc = new XmlDocument();
				try
				{
					doc.Load(file);
				}
				catch (Exception)
				{
					return;
				}

				Name = info.Directory.Name;
				Version = "1.0";

				XmlNode tableInstallInfo = doc.SelectSingleNode(kTableApplicationInfo);
				if (tableInstallInfo == null)
				{
					tableInstallInfo = doc.SelectSingleNode(kTableApplication);
					if (tableInstallInfo != null)
					{
						foreach (XmlAttribute attribute in tableInstallInfo.Attributes)
						{
							if (attribute.Name.Equals(kName, StringComparison.CurrentCultureIgnoreCase) && attribute.Value != null)
							{
								Name = attribute.Value;
							}

							if (attribute.Name.Equals(kVersion, StringComparison.CurrentCultureIgnoreCase) && attribute.Value != null)
							{
								Version = attribute.Value;
							}
						}
					}
				}				
			}

		}


	}
}
