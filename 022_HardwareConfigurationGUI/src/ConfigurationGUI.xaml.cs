/*
 * Runs the main configuration window over the model held by ConfigurationManager. The constructor
 * builds one ConfigurationControl per item name, loads config.xml and copies the model into the
 * controls. Menu handlers replace the model with a blank, a preset or a file, then resync the
 * controls. Saving writes the model to m_Path and clears every control's changed flag, and closing
 * asks about unsaved changes.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Microsoft.Win32;

namespace HardwareConfigurationGUI
{
    /// <summary>
    /// Interaction logic for ConfigurationGUI.xaml
    /// </summary>
    public partial class ConfigurationGUI : Window
    {
        private const string HARDWARE_CONFIGURATION_TITLE = "Hardware Configuration";
        private const string CONFIG = "config.xml";

        /// <summary>
        /// Full path of the file last opened or saved, or null after a blank or preset load. A null
        /// value sends Save to config.xml in the current directory.
        /// </summary>
        private string m_Path;

        private List<ConfigurationControl> m_ConfigurationControls = new List<ConfigurationControl>();

        public ConfigurationGUI()
        {
            InitializeComponent();
            this.Closing += new System.ComponentModel.CancelEventHandler(ConfigurationGUI_Closing);

            List<string> names = libHardwareConfiguration.ConfigurationManager.GetAllItemNames();
            ConfigurationControl control;

            foreach (string name in names)
            {
                control = new ConfigurationControl(name, libHardwareConfiguration.ConfigurationManager.GetItemValues(name));
                this.m_ConfigurationControls.Add(control);
                this.MainStack.Children.Add(control);
            }

            // Runs after all controls exist, so the sync below reaches every item.
            libHardwareConfiguration.ConfigurationManager.LoadRelativeModel(ConfigurationGUI.CONFIG);
            this.SyncToInstance();
        }

        void ConfigurationGUI_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Closing is always cancelled here; the process ends only through Environment.Exit in
            // Exit_Click.
            e.Cancel = true;
            this.Exit_Click(null, null);
        }

        private void SyncToInstance()
        {
            foreach (ConfigurationControl control in this.m_ConfigurationControls)
            {
                control.SyncToInstance();
            }
        }

        private Boolean IsChanged()
        {
            foreach (ConfigurationControl control in this.m_ConfigurationControls)
            {
                if (control.IsChanged) return true;
            }

            return false;
        }

        private void SaveTo(string path)
        {
            if (path != null)
            {
                libHardwareConfiguration.ConfigurationManager.SaveModel(path);
                // Clears the flags only after SaveModel returns, so a save that throws leaves them
                // set.
                this.SetControlChangedStatus(false);
            }
        }

        private void SetControlChangedStatus(Boolean status)
        {
            foreach (ConfigurationControl control in this.m_ConfigurationControls)
            {
                control.IsChanged = status;
            }
        }

        private void BlankConfiguration_Click(object sender, RoutedEventArgs e)
        {
            this.m_Path = null;
            this.Title = ConfigurationGUI.HARDWARE_CONFIGURATION_TITLE;

            libHardwareConfiguration.ConfigurationManager.ResetModel();
            this.SyncToInstance();

            // The whole model now differs from any file, so every item counts as unsaved.
            this.SetControlChangedStatus(true);
        }

        private void PresetConfiguration_Click(object sender, RoutedEventArgs e)
        {
            PresetDialog pd = new PresetDialog();

            if (pd.ShowDialog() == true)
            {
                this.m_Path = null;
                this.Title = ConfigurationGUI.HARDWARE_CONFIGURATION_TITLE;

                libHardwareConfiguration.ConfigurationManager.LoadModelPreset(pd.PresetName);
                this.SyncToInstance();

                this.SetControlChangedStatus(true);
            }
        }

        private void Open_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog ofd = new OpenFileDialog();

            ofd.AddExtension = true;
            ofd.CheckFileExists = true;
            ofd.Filter = libHardwareConfiguration.ConfigurationManager.GetFileFilter();

            if (this.m_Path != null) ofd.InitialDirectory = this.m_Path;
            else ofd.InitialDirectory = Environment.CurrentDirectory;
            
            ofd.Multiselect = false;

            if (ofd.ShowDialog() == true)
            {
                // A false return keeps the path, title and controls as they were.
                if (libHardwareConfiguration.ConfigurationManager.LoadModel(ofd.FileName))
                {
                    this.m_Path = ofd.FileName;
                    this.UpdateTitle();

                    this.SyncToInstance();
                }
            }
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            if (this.m_Path == null)
            {
                // With the current directory C:\work, this gives C:\work\config.xml.
                this.m_Path = Environment.CurrentDirectory + "\\" + ConfigurationGUI.CONFIG;
            }

            this.UpdateTitle();
            this.SaveTo(this.m_Path);
        }

        private void UpdateTitle()
        {
            // Keeps the text after the last backslash, so C:\cfg\rig.xml gives "Hardware
            // Configuration - rig.xml". With no backslash, LastIndexOf returns -1 and the whole
            // path is kept. m_Path must not be null.
            this.Title = "Hardware Configuration - " + (this.m_Path.Substring(this.m_Path.LastIndexOf("\\") + 1));
        }

        private void SaveAs_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog sfd = new SaveFileDialog();

            sfd.AddExtension = true;
            sfd.CheckFileExists = false;
            sfd.CheckPathExists = true;
            sfd.CreatePrompt = false;
            sfd.Filter = libHardwareConfiguration.ConfigurationManager.GetFileFilter();

            if (this.m_Path != null) sfd.InitialDirectory = this.m_Path;
            else sfd.InitialDirectory = Environment.CurrentDirectory;

            sfd.OverwritePrompt = true;

            if (sfd.ShowDialog() == true)
            {
                // The path is taken before saving, so it and the title stay even if SaveModel
                // throws.
                this.m_Path = sfd.FileName;
                this.UpdateTitle();
                this.SaveTo(this.m_Path);
            }
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            // With no changes the process exits at once.
            if (this.IsChanged())
            {
                MessageBoxResult mbr = MessageBox.Show("Do you want to save the changes?", ConfigurationGUI.HARDWARE_CONFIGURATION_TITLE, MessageBoxButton.YesNoCancel);

                if (mbr == MessageBoxResult.Yes)
                {
                    // Yes saves, but does not exit, and the window stays open. A cancelled Save As
                    // dialog leaves the flags set, so the prompt shows again on the next close.
                    if (this.m_Path != null)
                    {
                        this.Save_Click(null, null);
                    }
                    else this.SaveAs_Click(null, null);
                }
                else if (mbr == MessageBoxResult.No) Environment.Exit(0);
            }
            else Environment.Exit(0);
        }
    }
}
