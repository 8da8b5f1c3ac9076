using System;
using System.IO;
using System.Threading;
using System.Globalization;
using System.Diagnostics;
using System.Collections.Generic;

namespace mivaVel.Table.Utilities
{
    /// <summary>
    /// This helper starts, raises and ends the PririMex update tool. It finds the tool by its
    /// window class and title, and by its process name.
    /// </summary>
    public class SPU
    {
        static string spuWindowClass = "QWidget";
        static string spuWindowTitle = "PririMex";
        static string checkForUpdatesSubPath = @"DaltaTor\AltaRen\checkforupdates.exe";
        static string SPUSubPath = @"DaltaTor\PririMex\PririMex.exe";

        static public void RunCheckForUpdates()
        {
            string pf = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            pf = Path.Combine(pf, checkForUpdatesSubPath);

            // The UI culture is mapped to the locale format the update tool uses. Any culture not
            // listed, for example "fr-CA", falls back to en_US.
            Dictionary<string, string> dictCulture = new Dictionary<string, string>();
            dictCulture.Add("en-US", "en_US");
            dictCulture.Add("en-GB", "en_GB");
            dictCulture.Add("ar-SA", "ar");
            dictCulture.Add("fr-FR", "fr");
            dictCulture.Add("de-DE", "de");
            dictCulture.Add("ru-RU", "ru");
            dictCulture.Add("zh-CN", "zh_CN");
            dictCulture.Add("es-ES", "es");
            dictCulture.Add("da-DK", "da");
            dictCulture.Add("nl-NL", "nl");
            dictCulture.Add("it-IT", "it");
            dictCulture.Add("pt-BR", "pt_BR");

            CultureInfo ci = Thread.CurrentThread.CurrentUICulture;
            string locale = "en_US";
            if (!dictCulture.TryGetValue(ci.Name, out locale))
            {
                locale = "en_US";
            }

            // The update checker is started with fixed options, and its window is brought to the
            // front afterwards.
            string arguments = String.Format("--check --days 5 --locale {0}", locale);

            Utilities.RunCommand(pf, arguments, false);

            RaiseSPU();
        }
        
        static public void LaunchSPU()
        {
            // The update checker is under Program Files, but PririMex is under Common Program
            // Files.
            string pf = Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles);
            pf = Path.Combine(pf, SPUSubPath);

            Utilities.LaunchExternalApp(spuWindowClass, spuWindowTitle, pf, "", true);
            
            RaiseSPU();
        }

        static public void KillSPU()
        {
            // This matches the process name "PririMex" without the .exe and kills every instance,
            // with no chance for the tool to close cleanly.
            Process[] spuProcesses = Process.GetProcessesByName("PririMex");

            foreach(Process p in spuProcesses)
            {
                p.Kill();
            }

        }

        static public void RaiseSPU()
        {
            Utilities.RaiseWindow(spuWindowClass, spuWindowTitle, "true");
        }
    }
}
