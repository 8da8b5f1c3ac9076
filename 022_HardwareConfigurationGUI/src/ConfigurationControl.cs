/*
 * Shows one named configuration item as a label beside a drop-down of its allowed values, tied to
 * the shared model in ConfigurationManager. SyncToInstance copies the model's value into the
 * drop-down. Closing the drop-down writes the shown value back and sets a changed flag, which the
 * owner reads and clears.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using libHardwareConfiguration;

namespace HardwareConfigurationGUI
{
    class ConfigurationControl : StackPanel
    {
        private const double LABEL_WIDTH = 120.0d;
        private const double LABEL_HEIGHT = 28.0d;

        private string m_Name;
        private Label m_Label;
        private ComboBox m_ComboBox;

        /// <summary>
        /// Set on every close of the drop-down, even when the same value is picked again; only the
        /// owner clears it.
        /// </summary>
        private Boolean m_Changed;

        public ConfigurationControl(string name, List<string> values)
        {
            this.Orientation = Orientation.Horizontal;

            this.m_Name = name;

            this.m_Label = new Label();
            this.m_Label.Content = name;
            this.m_Label.Width = LABEL_WIDTH;
            this.m_Label.Height = LABEL_HEIGHT;
            this.m_Label.HorizontalAlignment = HorizontalAlignment.Left;
            this.m_Label.VerticalAlignment = VerticalAlignment.Top;
            this.Children.Add(this.m_Label);

            this.m_ComboBox = new ComboBox();
            this.m_ComboBox.ItemsSource = values;
            // Only closing the drop-down writes back, so selections made in code by SyncToInstance
            // neither change the model nor set the flag.
            this.m_ComboBox.DropDownClosed += ConfigurationControl_DropDownClosed;
            this.Children.Add(this.m_ComboBox);
        }

        public void SyncToInstance()
        {
            // Any exception here is swallowed and the selection stays as it was.
            try
            {
                this.m_ComboBox.SelectedItem = libHardwareConfiguration.ConfigurationManager.GetModelValue(this.m_Name);
                // A model value not among the items leaves the index at -1, so the first item is
                // shown: value "X" with items A, B shows A, but the model is not updated.
                if (this.m_ComboBox.SelectedIndex == -1 && this.m_ComboBox.Items.Count > 0)
                {
                    this.m_ComboBox.SelectedIndex = 0;
                }
            }
            catch (System.Exception)
            {
            }
        }

        private void ConfigurationControl_DropDownClosed(object sender, EventArgs e)
        {
            libHardwareConfiguration.ConfigurationManager.SetModelValue(this.m_Name, (string)this.m_ComboBox.SelectedItem);
            this.m_Changed = true;
        }

        public Boolean IsChanged
        {
            get { return this.m_Changed; }
            set { this.m_Changed = value; }
        }
    }
}
