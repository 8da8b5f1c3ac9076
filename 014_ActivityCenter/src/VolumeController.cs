using System;
using System.Reflection;
using System.Windows;
using CuttingEdge.Logging;
using mivaVel.TableWCFServiceReference;

namespace ActivityCenter
{
    /// <summary>
    /// Joins the teacher menu's volume dial to the table's volume and mute over the table service:
    /// the dial starts at the table's setting, turning it sets the volume (0 to 1) and a tap on the
    /// mute spot toggles mute.
    /// </summary>
    public class VolumeController
    {
        private VolumeDial m_dial;

        public VolumeController(VolumeDial dial)
        {
            m_dial = dial;
            try
            {
                using (TableWCFServiceClient client = new TableWCFServiceClient())
                {
                    m_dial.Value = client.GetVolume();
                    m_dial.Mute = client.GetMute();
                }
            }
            catch (Exception exc)
            {
                Logger.Log(LoggingEventType.Error, "Volume not available", exc, MethodBase.GetCurrentMethod());
            }

            m_dial.ValueChanged += OnValueChanged;
            m_dial.MuteClicked += OnMuteClicked;
        }

        private void OnValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            Call(client => client.SetVolume(e.NewValue));
        }

        private void OnMuteClicked(object sender, RoutedEventArgs e)
        {
            bool mute = !m_dial.Mute;
            if (Call(client => client.SetMute(mute)))
            {
                m_dial.Mute = mute;
            }
        }

        private static bool Call(Action<TableWCFServiceClient> call)
        {
            try
            {
                using (TableWCFServiceClient client = new TableWCFServiceClient())
                {
                    call(client);
                }
                return true;
            }
            catch (Exception exc)
            {
                Logger.Log(LoggingEventType.Error, "Table service call failed", exc, MethodBase.GetCurrentMethod());
                return false;
            }
        }
    }
}
