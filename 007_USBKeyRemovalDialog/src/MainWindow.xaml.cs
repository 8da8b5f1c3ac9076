/*
 * Sets the UI culture from a registry locale value, sizes the dialog to the primary screen and
 * hides the cursor, then picks one of two paths based on the native getDriveCount result. If it is
 * above zero, the window starts an external removal executable, shows a message and exits with
 * that process's exit code once it ends. Otherwise it shows a five-second countdown and exits with
 * code 0. A click handler rotates the dialog by 180 degrees, and the static m_angle keeps the
 * current angle for later displays.
 */
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using USBKeyRemovalDialog.Resources;
using System.Threading;
using System.Globalization;

namespace USBKeyRemovalDialog
{
  /// <summary>
  /// Interaction logic for MainWindow.xaml
  /// </summary>
  public partial class MainWindow : Window
  {
    [DllImport("USBKeyPlugin.dll")]
    public static extern int getDriveCount();

    public static double m_angle = 0;
    public event EventHandler IsActiveChanged;

    private const string SMARTTableRegistryKey = "HKEY_LOCAL_MACHINE\\Software\\DaltaTor\\SMART Table";
    private const string TableLocaleKey = "TableLocale";
    private string m_CurrentLocale = "en-US";
    /// <summary>
    /// Returns "en-US" when Registry.GetValue yields null, which covers a missing value.
    /// </summary>
    private string TableLocale
    {
      get
      {
        var ret = Registry.GetValue(SMARTTableRegistryKey, TableLocaleKey, null);
        return ret != null ? ret.ToString() : "en-US";
      }
    }

    public MainWindow()
    {
      InitializeComponent();
      m_CurrentLocale = TableLocale;
      // The culture has to be set before ShowWindow reads StringLibrary text, or the messages
      // would load in the default language.
      Thread.CurrentThread.CurrentUICulture = new CultureInfo(m_CurrentLocale);
      ShowWindow();
    }

    private void rotateButton_MouseLeftButtonUp(object sender, RoutedEventArgs e)
    {
      DoubleAnimation animation = new DoubleAnimation();

      animation.AccelerationRatio = 0.2;
      animation.DecelerationRatio = 0.1;
      animation.Duration = new Duration(TimeSpan.FromSeconds(0.5));
      animation.From = m_angle;
      // Toggles between 0 and 180, for example 0 becomes 180 and 180 becomes (360 % 360) = 0.
      m_angle = (m_angle + 180) % 360;
      animation.To = m_angle; ;

      DialogCanvasTransform.BeginAnimation(RotateTransform.AngleProperty, animation);
    }

    public void ShowWindow()
    {
      // The outer transform stretches unevenly to fill the screen, and the inner one divides that
      // stretch back out to a uniform scale. For a 1920x1080 screen and a 960x720 canvas, xScale
      // is 2 and yScale is 1.5, so the inner ScaleX is 0.75 and the net scale is 1.5 on both axes.
      double xScale = SystemParameters.PrimaryScreenWidth / DialogCanvas.Width;
      double yScale = SystemParameters.PrimaryScreenHeight / DialogCanvas.Height;
      double smallestScale = Math.Min(xScale, yScale);
      mainCanvasScaleTransform.ScaleX = xScale;
      mainCanvasScaleTransform.ScaleY = yScale;
      mainCanvasScaleTransform.CenterX = DialogCanvas.Width / 2;
      mainCanvasScaleTransform.CenterY = DialogCanvas.Height / 2;
      DialogCanvasScaleTransform.ScaleX = smallestScale / xScale;
      DialogCanvasScaleTransform.ScaleY = smallestScale / yScale;

      Mouse.OverrideCursor = Cursors.None;

      if (getDriveCount() > 0)
      {
        Process p = new Process();
        string target = "USBKeyRemoval.exe";

        // The relative name is resolved against the current directory; if it is absent, the chosen
        // install path depends on whether the x86 Program Files folder exists.
        if (!File.Exists(target))
        {
          if (Directory.Exists("C:\\Program Files (x86)\\"))
          {
            target = "C:\\Program Files (x86)\\DaltaTor\\SMART Table\\Runtimes\\USBKeyRemovalDialog\\USBKeyRemoval.exe";
          }
          else
          {
            target = "C:\\Program Files\\DaltaTor\\SMART Table\\Runtimes\\USBKeyRemovalDialog\\USBKeyRemoval.exe";
          }
        }
        p.StartInfo.FileName = target;
        p.Start();
        MessageText.Text = StringLibrary.RestartTable;
        MessageText.Visibility = Visibility.Visible;
        DialogCanvasTransform.Angle = m_angle;
        if (IsActiveChanged != null)
        {
          IsActiveChanged(this, new EventArgs());
        }
        Show();
        Focus();
        // Exited is raised only after EnableRaisingEvents is set below; the dialog then exits with
        // the child's exit code.
        p.Exited += (s, e) =>
        {
          p.WaitForExit();
          int exitCode = p.ExitCode;
          Environment.Exit(exitCode);
        };
        p.EnableRaisingEvents = true;
      }
      else
      {
        int ticksLeft = 5;
        MessageText.Text = StringLibrary.RestartRequired + "\n\n" + ticksLeft.ToString();
        MessageText.Visibility = Visibility.Visible;
        DialogCanvasTransform.Angle = m_angle;
        if (IsActiveChanged != null)
        {
          IsActiveChanged(this, new EventArgs());
        }
        Show();
        Focus();
        // Each tick lowers the shown number from 5 down to 0, and the process exits on the fifth
        // tick, about five seconds later.
        DispatcherTimer timer = new DispatcherTimer();
        timer.Interval = TimeSpan.FromSeconds(1);
        timer.Tick += (s, e) =>
        {
          ticksLeft--;
          MessageText.Text = StringLibrary.RestartRequired + "\n\n" + ticksLeft.ToString();
          if (ticksLeft == 0)
          {
            Environment.Exit(0);
          }
        };
        timer.Start();
      }
    }
  }
}
