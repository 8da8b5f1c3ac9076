extern alias Shell;
using System;
using System.IO;
using System.IO.Compression;
using System.Threading;
using System.Windows.Threading;
using Shell::ActivityCenter.LocalContent.Models;
using Shell::AppSign;
using mivaVel.Table.Utilities;

namespace Tests.Shell
{
    /// <summary>
    /// One table install for the shell's content jobs, shared by the process (the content database,
    /// the installed-activity list and the file models are process-wide, as in the shell): an install
    /// root with `_Archives` holding "Default" and "Science", the registry values 012's FileSystem
    /// reads pointing at it, and a UI dispatcher that never runs (the WPF work the models queue for
    /// the window is left undone). Mono's registry is the test run's own (tests.runsettings).
    /// </summary>
    internal static class ContentInstall
    {
        public static readonly string Root = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "shell-install");
        public static readonly string ContentDirectory = Path.Combine(Root, "Content", "Current");
        public static readonly string Archives = Path.Combine(Root, "_Archives");

        static ContentInstall()
        {
            if (Directory.Exists(Root)) Directory.Delete(Root, true);
            Write(Path.Combine(Archives, "Default", "Home", "Background.jpg"), "jpg");
            Write(Path.Combine(Archives, "Science", "Home", "icon.png"), "png");
            Microsoft.Win32.Registry.SetValue(Registry.AltaRenRegistryKey + "\\Install Information", "Install Path", Root + Path.DirectorySeparatorChar);
            Microsoft.Win32.Registry.SetValue(Registry.AltaRenRegistryKey, "ContentDirectory", ContentDirectory);
            Microsoft.Win32.Registry.SetValue(Registry.AltaRenRegistryKey, "ArchivesDirectory", Archives);

            Thread ui = new Thread(() => Utilities.UIDispatcher = Dispatcher.CurrentDispatcher);
            ui.Start();
            ui.Join();

            // The shell's first start: the library is created from _Archives.
            ContentDatabaseManager.GetContentDatabase();
        }

        public static void Write(string path, string text)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
        }

        /// <summary>A .tableContent: Home/icon.png and one folder with a config.xml per activity ("Name:Version").</summary>
        public static string Pack(string folder, string name, params string[] activities)
        {
            string source = Path.Combine(Root, "src", Guid.NewGuid().ToString("N"));
            Write(Path.Combine(source, "Home", "icon.png"), "png");
            foreach (string activity in activities)
            {
                string[] nameVersion = activity.Split(':');
                Write(Path.Combine(source, nameVersion[0], "config.xml"),
                      "<TableApplication name=\"" + nameVersion[0] + "\" version=\"" + nameVersion[1] + "\" />");
            }
            string file = Path.Combine(folder, name + ".tableContent");
            Directory.CreateDirectory(folder);
            ZipFile.CreateFromDirectory(source, file);
            return file;
        }

        /// <summary>
        /// A .tableApplication of activity `name` (version 1.0, info.xml in its new form, exe, icon and
        /// its own content pack), its exe signed by the code's own signer when `signed`.
        /// </summary>
        public static string Bundle(string folder, string name, bool signed)
        {
            string source = Path.Combine(Root, "src", Guid.NewGuid().ToString("N"));
            Write(Path.Combine(source, "info.xml"), "<TableApplication><DisplayName>" + name + "</DisplayName><Exe>" + name +
                  ".exe</Exe><Version>1.0</Version><HasCustomization>false</HasCustomization></TableApplication>");
            Write(Path.Combine(source, name + ".exe"), "MZ " + name);
            Write(Path.Combine(source, "icon.png"), "png");
            Pack(source, name, name + ":1.0");
            if (signed)
            {
                AppSigner.SignApplication(Path.Combine(source, name + ".exe"), AppSigner.SignatureLevel.DEVELOPER_SIGNED);
            }
            string file = Path.Combine(folder, name + ".tableApplication");
            Directory.CreateDirectory(folder);
            ZipFile.CreateFromDirectory(source, file);
            return file;
        }
    }
}
