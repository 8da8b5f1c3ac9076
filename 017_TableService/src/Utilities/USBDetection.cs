using System;
using System.Management;

namespace Table_Service.Utilities
{
    /// <summary>
    /// Looks for an attached USB device by vendor and product ID in the system's device list.
    /// </summary>
    public class USBDetection
    {
        /// <summary>
        /// True when a device whose ID holds "VID_vid&amp;PID_pid" is attached; a missing ID or a
        /// failed device query gives false.
        /// </summary>
        public bool IfUSBDevicesContain(string vid, string pid)
        {
            if (string.IsNullOrEmpty(vid) || string.IsNullOrEmpty(pid))
                return false;

            string ids = ("VID_" + vid + "&PID_" + pid).ToUpper();
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(@"root\CIMV2", "SELECT DeviceID FROM Win32_PnPEntity"))
                {
                    foreach (ManagementObject device in searcher.Get())
                    {
                        object deviceID = device["DeviceID"];
                        if (deviceID != null && deviceID.ToString().ToUpper().Contains(ids))
                            return true;
                    }
                }
            }
            catch (Exception)
            {
            }
            return false;
        }
    }
}
