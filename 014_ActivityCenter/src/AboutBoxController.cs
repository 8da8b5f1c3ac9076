/*
 * Builds a dialog of tabs, one per RTF file found in a folder picked by the current UI culture,
 * and shows or hides it on request. The constructor does all the work: it resolves the folder,
 * creates a tab and rich text box for each file, fills each box through LoadFile, and wires the
 * close button, the OK button and the model's view changes so that all three end in HideAbout.
 * LoadFile fills in #VERSION# and #BUILD_DATE# placeholders by round-tripping the loaded content
 * through XAML text. Tabs for technical support also get two buttons, one of which runs a launch
 * call on a background worker while an overlay covers the main canvas.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using mivaVel.Controls;
using ActivityCenter.DialogUI;
using System.Globalization;
using System.Threading;
using mivaVel.Input;
using mivaVel.Table.Utilities;
using mivaVel.Resources;
using System.IO;
using ActivityCenter.DialogDomain;
using ActivityCenter.Resources;
using Table = mivaVel.Table;

namespace ActivityCenter
{
    /// <summary>
    /// The constructor builds the whole dialog at once and subscribes to
    /// ActivityCenterModel.Instance.ViewChanged, so the model must be reachable when this is
    /// created, and each new instance adds another handler to that event.
    /// </summary>
    public class AboutBoxController
    {
        /// <summary>
        /// Resolved culture folder, always ending in a backslash.
        /// </summary>
        private string aboutBoxPath;
        /// <summary>
        /// Full paths of the .rtf files in GetFiles order; empty when no culture folder matched,
        /// which turns DisplayAbout into a no-op.
        /// </summary>
        private string[] aboutBoxesToDisplay;
        /// <summary>
        /// Parallel to aboutBoxesToDisplay: index i holds the text box loaded from file i.
        /// </summary>
        private TouchRichTextBoxWrapper[] richTextBoxes;

        private const int TAB_CONTROL_HEIGHT = 330;
        private const int TAB_FONT_SIZE = 14;
        private const int TAB_MIN_WIDTH = 100;
        private const int TAB_MIN_HEIGHT = 34;

        private const int BUTTON_FONT_SIZE = 20;
        private const int BUTTON_MIN_WIDTH = 160;
        private const int BUTTON_HEIGHT = 56;
        private const int BUTTON_MARGIN = 5;

        /// <summary>
        /// Built once here and reused for every show and hide.
        /// </summary>
        private Dialog currentDialog;

        #region Constructor
        public AboutBoxController()
        {
            CultureInfo ci = Thread.CurrentThread.CurrentUICulture;
            // Three folder names are tried in order, e.g. for culture fr-CA: About\fr-CA\, then
            // About\fr_CA\, then About\fr\; if none exists, no tabs are built.
            aboutBoxPath = Table.Utilities.FileSystem.RootPath + @"About\" + ci.Name  + @"\";

            if(System.IO.Directory.Exists(aboutBoxPath)){
                aboutBoxesToDisplay = System.IO.Directory.GetFiles(aboutBoxPath, "*.rtf");
            
            }else{
                aboutBoxPath = Table.Utilities.FileSystem.RootPath + @"About\" + ci.Name.Replace('-', '_') + @"\";

                if(System.IO.Directory.Exists(aboutBoxPath)){
                    aboutBoxesToDisplay = System.IO.Directory.GetFiles(aboutBoxPath, "*.rtf");
                
                }else if(System.IO.Directory.Exists(Table.Utilities.FileSystem.RootPath + @"About\" + ci.TwoLetterISOLanguageName + @"\")){
                    aboutBoxPath = Table.Utilities.FileSystem.RootPath + @"About\" + ci.TwoLetterISOLanguageName + @"\";
                    aboutBoxesToDisplay = System.IO.Directory.GetFiles(aboutBoxPath, "*.rtf");
                
                }else{
                    // An empty array keeps the sizing, the loop and the Length check in
                    // DisplayAbout valid.
                    aboutBoxesToDisplay = new String[0];
                }
            }

            richTextBoxes = new TouchRichTextBoxWrapper[aboutBoxesToDisplay.Length];

            currentDialog = DialogFactory.CreateSimpleDialog();
            // The dialog's own close button hides the dialog, just as OK does.
            currentDialog.CloseButtonClicked += this.OnDialogClose_Click;

            TabControl tabControl = new TabControl();
            tabControl.Height = TAB_CONTROL_HEIGHT;

            StackPanel sp = new StackPanel();
            sp.Orientation = Orientation.Horizontal;

            for(int i = 0; i < aboutBoxesToDisplay.Length; i++){
                bool isLicense = false;
                bool isRTFWithImageAndButton = false;
                string filePath = aboutBoxesToDisplay[i];
                string fileName = Path.GetFileNameWithoutExtension(filePath);
                // Names are matched by substring in this order, so a name containing both License
                // and Description becomes a License tab; a name matching none of them keeps its
                // bare file name as the tab title.
                if (fileName.Contains("License"))
                {
                    // Makes LoadFile try the culture's license data before the file itself.
                    isLicense = true;
                    fileName = StringLibrary.License;
                }
                else if (fileName.Contains("Description"))
                {
                    fileName = StringLibrary.Description;
                }
                else if (fileName.Contains("Technical Support") || fileName.Contains("TechnicalSupport"))
                {
                    isRTFWithImageAndButton = true;
                    fileName = StringLibrary.TechnicalSupport;
                }
                else if (fileName.Contains("Intellectual Property") || fileName.Contains("IntellectualProperty"))
                {
                    fileName = StringLibrary.IntellectualProperty;
                }

                TabItem item = new TabItem();

                // A touch contact selects the tab directly through OnTabTouch.
                TouchInputManager.AddTouchContactDownHandler(item, OnTabTouch);
                
                TextBlock tabText = new TextBlock();
                tabText.FontSize = TAB_FONT_SIZE;
                tabText.Text = fileName;
                item.MinHeight = TAB_MIN_HEIGHT;
                item.MinWidth = TAB_MIN_WIDTH;
                item.Header = tabText;

                TouchRichTextBoxWrapper rtbw = new TouchRichTextBoxWrapper();
                LoadFile(aboutBoxesToDisplay[i], rtbw, isLicense);
                richTextBoxes[i] = rtbw;

                // The text box is docked on top above a button row; both buttons dock right, and
                // because the row's last child fills the remaining space, the settings button sits
                // at the far right with the update button to its left.
                if(isRTFWithImageAndButton){
                    DockPanel dpMain = new DockPanel();
                    dpMain.Children.Add(rtbw);

                    DockPanel btnSMART_Settings = CreateTextImageButton(Resources.ImageLibrary.TeacherButtons.Settings, StringLibrary.SMARTSettings, new RoutedEventHandler(this.btnSMARTSettings_Click));
                    DockPanel btnSPU = CreateTextImageButton(Resources.ImageLibrary.TeacherButtons.SmartProductUpdate, StringLibrary.CheckForUpdates, new RoutedEventHandler(this.btnSPU_Click));                    

                    DockPanel dpButtons = new DockPanel();
                    dpButtons.Children.Add(btnSMART_Settings);
                    dpButtons.Children.Add(btnSPU);

                    DockPanel.SetDock(btnSPU, Dock.Right);
                    DockPanel.SetDock(btnSMART_Settings, Dock.Right);

                    dpMain.Children.Add(dpButtons);
                    
                    // Caps the text box so the 56-high button row still fits inside the 330-high
                    // tab control.
                    rtbw.MaxHeight = 214;
                    DockPanel.SetDock(rtbw, Dock.Top);
                    DockPanel.SetDock(dpButtons, Dock.Bottom);
			
                    item.Content = dpMain;
                }
                else
                {
                    item.Content = rtbw;
                }

                tabControl.Items.Add(item);
            }

            currentDialog.Contents.Children.Add(tabControl);
            currentDialog.AddButton(StringLibrary.OK, this.OnOkay_Click);
            
            // Lets a switch to student view close the dialog.
            ActivityCenterModel.Instance.ViewChanged += this.OnActivityCenterViewChanged;
        }
        #endregion

        #region Event Handling Methods
        private void OnActivityCenterViewChanged(object sender, DataEventArgs<ActivityCenterViewType> e)
        {
            // Only student view closes the dialog; other view changes leave it open.
            if(e.Data == ActivityCenterViewType.StudentView)
            {
                this.HideAbout();
            }
        }

        private void OnDialogClose_Click(object sender, RoutedEventArgs e)
        {
            this.HideAbout();
        }

        private void OnOkay_Click(object sender, RoutedEventArgs e){
            this.HideAbout();
        }

        private void OnTabTouch(object sender, TouchContactEventArgs e){
            TabItem item = sender as TabItem;
            // sender is the TabItem registered in the constructor, so selecting it switches tabs
            // on touch.
            item.IsSelected = true;
        }

        public void DisplayAbout()
        {
            // Does nothing when no RTF files were found, so a dialog with no tabs is never shown.
            if (aboutBoxesToDisplay.Length > 0)
                this.DisplayAboutBox();
        }

        /// <summary>
        /// Reached from the close button, the OK button and the switch to student view.
        /// </summary>
        public void HideAbout()
        {
            this.currentDialog.Dismiss();
        }

        #endregion

        #region Helper Methods

        private void DisplayAboutBox()
        {
            ActivityCenterController.Instance.ShowDialog(currentDialog);
        }

        private void btnSMARTSettings_Click(object sender, RoutedEventArgs e)
        {
            // Starts an executable in the drivers install folder read from Registry.
            Table.Utilities.Utilities.LaunchExternalApp("QWidget", "SMART Settings", Registry.SMARTDriversInstallFolder + @"SMARTBrd.exe", "", false);
        }

        /// <summary>
        /// Runs on the worker thread and blocks there during the launch; the overlay teardown goes
        /// through SafeInvoke, since WPF elements may only be touched on the thread that created
        /// them.
        /// </summary>
        private static void LaunchSPU_worker(Object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            Table.Utilities.SPU.LaunchSPU();
            Table.Utilities.Utilities.SafeInvoke(delegate
            {
                LightBox lightbox = e.Argument as LightBox;
                // Removal waits for HideComplete, so the overlay leaves the canvas only after Hide
                // finishes.
                lightbox.HideComplete += delegate(Object s, EventArgs args)
                {
                    ActivityCenterModel.Instance.Window.MainCanvas.Children.Remove(lightbox);

                };
                lightbox.Hide();
                // Undoes the subscription made in btnSPU_Click once the launch returns.
                Application.Current.Activated -= SPU_Raiser;
            });
        }

        /// <summary>
        /// While a launch is pending, every activation of the application calls RaiseSPU.
        /// </summary>
        public static void SPU_Raiser(Object sender, EventArgs e)
        {
            Table.Utilities.SPU.RaiseSPU();
        }

        /// <summary>
        /// Shows an overlay on the main canvas, hooks activation to SPU_Raiser and starts the
        /// worker with the overlay as its argument; LaunchSPU_worker reverses both steps when the
        /// launch returns.
        /// </summary>
        private void btnSPU_Click(object sender, RoutedEventArgs e)
        {

            Panel sp = ActivityCenterModel.Instance.Window.MainCanvas;
            LightBox lightbox = new LightBox();
            sp.Children.Add(lightbox);
            lightbox.Show();
            Application.Current.Activated += SPU_Raiser;
            System.ComponentModel.BackgroundWorker worker = new System.ComponentModel.BackgroundWorker();
            worker.DoWork += LaunchSPU_worker;
            worker.RunWorkerAsync(lightbox);
        }

        private void LoadFile(String file, TouchRichTextBoxWrapper rtb, bool isLicense)
        {
            // The range spans the whole document, so each Load replaces everything in the box.
            System.Windows.Documents.TextRange range = new System.Windows.Documents.TextRange(rtb.RichTextBox.Document.ContentStart, rtb.RichTextBox.Document.ContentEnd);

            // Ordinary tabs load straight from disk; license tabs first try the culture's license
            // data and fall back to the RTF file if that throws, e.g. when no license file exists.
            if (!isLicense && File.Exists(file))
            {
                FileStream fileStream = new FileStream(file, FileMode.OpenOrCreate);
                range.Load(fileStream, System.Windows.DataFormats.Rtf);
                fileStream.Close();
            }
            else
            {
                try
                {
                    byte[] byteArray = this.GetTableLicense();
                    MemoryStream memoryStream = new MemoryStream(byteArray);
                    range.Load(memoryStream, System.Windows.DataFormats.Rtf);
                    memoryStream.Close();
                }
                catch (Exception)
                {
                    FileStream fileStream = new FileStream(file, FileMode.OpenOrCreate);
                    range.Load(fileStream, System.Windows.DataFormats.Rtf);
                    fileStream.Close();
                }
            }

            // If no variable replacements, just display the richtextbox.
            MemoryStream stream = new MemoryStream();
            // XAML gives a text form in which placeholders can be searched and replaced while the
            // formatting is kept.
            range.Save(stream, System.Windows.DataFormats.Xaml);
            string asXaml = Encoding.UTF8.GetString(stream.ToArray());
            // Files without the version placeholder skip the replacement pass, so their build-date
            // placeholder is left as is too.
            if (!asXaml.Contains("#VERSION#"))
            {
                return;
            }

            // version replacement
            asXaml = asXaml.Replace("#VERSION#", Table.Utilities.Utilities.Version);

            string builddate = Table.Utilities.Utilities.BuildDate;

            // build date replacement.  If it doesn't contain what we expect, default to the default
            if (System.IO.Path.GetExtension(builddate) != ".txt")
            {
                try
                {
                    String[] monthsDayYearArray = Table.Utilities.Utilities.BuildDate.Split(new char[] { ' ' }, 2);

                    // convert string to a date
                    CultureInfo us = CultureInfo.GetCultureInfo("en-US"); // uses 3 letter month abbreviations
                    DateTimeFormatInfo dateProperties = DateTimeFormatInfo.GetInstance(us);
                    // Holds a 1-based month number; an unknown abbreviation gives -1 + 1 = 0, and
                    // GetMonthName(0) throws, as does [1] when there is no space, so both cases
                    // fall back to the raw BuildDate.
                    int daysInMonth = Array.IndexOf(dateProperties.AbbreviatedMonthNames, monthsDayYearArray[0]) + 1;

                    // convert date back into a string with the local month
                    dateProperties = DateTimeFormatInfo.GetInstance(Thread.CurrentThread.CurrentUICulture);
                    builddate = dateProperties.GetMonthName(daysInMonth) + " " + monthsDayYearArray[1];

                }
                catch (Exception)
                {
                    builddate = Table.Utilities.Utilities.BuildDate;
                }

            }
            asXaml = asXaml.Replace("#BUILD_DATE#", builddate);


            // Writes the edited XAML back through StreamWriter's default UTF-8 encoding and
            // rewinds, so Load reads from the start.
            MemoryStream newMemStream = new MemoryStream();
            StreamWriter writer = new StreamWriter(newMemStream);
            writer.Write(asXaml);
            writer.Flush();

            newMemStream.Seek(0, SeekOrigin.Begin);
            range.Load(newMemStream, System.Windows.DataFormats.Xaml);

        }


        /// <summary>
        /// Tries the locale in three forms, e.g. for pt-BR: License_pt-BR.dat, then
        /// License_pt_BR.dat, then License_pt.dat; the last name is opened without an existence
        /// check, so a missing file throws, and LoadFile catches that.
        /// </summary>
        public byte[] GetTableLicense()
        {
            // Get localized license info
            string licensePath = Table.Utilities.FileSystem.EulaRootPath + @"Licenses\";
            string currentUILocale = Thread.CurrentThread.CurrentUICulture.Name;

            string licenseFile = licensePath + @"License_" + currentUILocale + ".dat";
            if (!File.Exists(licenseFile))
            {
                // Swaps the separator in either direction, so both hyphen and underscore spellings
                // get tried.
                if (currentUILocale.Contains("-"))
                {
                    currentUILocale = currentUILocale.Replace("-", "_");
                }
                else
                {
                    currentUILocale = currentUILocale.Replace("_", "-");
                }

                licenseFile = licensePath + @"License_" + currentUILocale + ".dat";
                if (!File.Exists(licenseFile))
                {
                    // Keeps the first two characters as the language code.
                    currentUILocale = currentUILocale.Substring(0, 2);
                }
            }
            string licenseuiLocaleFile = licensePath + @"License_" + currentUILocale + ".dat";

            FileStream fileStream = System.IO.File.OpenRead(licenseuiLocaleFile);
            try
            {
                // The buffer is sized to the whole file so the license is read in one call.
                byte[] buffer = new byte[fileStream.Length];
                fileStream.Read(buffer, 0, Convert.ToInt32(fileStream.Length));
                fileStream.Close();
                return buffer;
            }
            finally
            {
                fileStream.Close();
            }
        }

        /// <summary>
        /// Puts the image on the left and the label on the right inside a touch button, and wraps
        /// it in a DockPanel with LastChildFill off, so the button keeps its own width and sits at
        /// the right of its slot.
        /// </summary>
        private DockPanel CreateTextImageButton(Uri image, string label, RoutedEventHandler handler)
        {
            Image img = new Image();
            img.Source = new System.Windows.Media.Imaging.BitmapImage(image);
            img.Margin = new Thickness(BUTTON_MARGIN);

            TextBlock txt = new TextBlock();
            txt.FontSize = BUTTON_FONT_SIZE;
            txt.Text = label;
            txt.Margin = new Thickness(BUTTON_MARGIN);
            txt.VerticalAlignment = System.Windows.VerticalAlignment.Center;

            DockPanel dp_inner = new DockPanel();
            dp_inner.Children.Add(img);
            dp_inner.Children.Add(txt);

            DockPanel.SetDock(img, Dock.Left);
            DockPanel.SetDock(txt, Dock.Right);

            TouchButton tb = new TouchButton();
            DockPanel.SetDock(tb, Dock.Right);
            tb.Height = BUTTON_HEIGHT;
            tb.MinWidth = BUTTON_MIN_WIDTH;
            tb.FontSize = BUTTON_FONT_SIZE;
            tb.Content = dp_inner;;
            tb.Click += new System.Windows.RoutedEventHandler(handler);
            
            DockPanel dp = new DockPanel();
            dp.Children.Add(tb);
            dp.LastChildFill = false;
            dp.Margin = new Thickness(0, BUTTON_MARGIN - 1, BUTTON_MARGIN - 1, 0);
            return dp;
        }

        #endregion
    }

}
