/*
 * Lets the user pick one of the preset names from ConfigurationManager and reports the choice
 * through PresetName. OK is enabled only while a preset is selected.
 */
using System.Windows;
using System.Windows.Controls;
using libHardwareConfiguration;

namespace HardwareConfigurationGUI
{
    /// <summary>
    /// Interaction logic for PresetDialog.xaml
    /// </summary>
    public partial class PresetDialog : Window
    {
        /// <summary>
        /// Null when nothing is selected.
        /// </summary>
        public string PresetName { get { return (string)this.lstPresets.SelectedItem; } }

        public PresetDialog()
        {
            InitializeComponent();

            this.lstPresets.ItemsSource = ConfigurationManager.GetPresetNames();
        }

        private void lstPresets_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Keeps OK from confirming an empty choice.
            if (this.lstPresets.SelectedItem != null)
            {
                this.btnOkay.IsEnabled = true;
            }
            else this.btnOkay.IsEnabled = false;
        }

        private void btnOkay_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the window, and ShowDialog returns true, which the
            // caller checks.
            this.DialogResult = true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
