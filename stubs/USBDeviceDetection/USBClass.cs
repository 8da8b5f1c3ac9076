// Stand-in for USBDeviceDetection's USBClass (USB device enumeration): reads the devices the
// system lists under /sys/bus/usb/devices; where there is no such folder no device is seen.
using System;
using System.Collections.Generic;
using System.IO;

namespace USBDeviceDetection
{
    public class USBClass
    {
        private const string DEVICES = "/sys/bus/usb/devices";

        /// <summary>Whether a device with this vendor and product id (hex) is plugged in.</summary>
        public bool IfUSBDevicesContain(string vid, string pid)
        {
            return Find(vid, pid).Count > 0;
        }

        /// <summary>Whether the device with this vendor and product id shares its hub with another device.</summary>
        public bool CheckIfUSBDeviceSharesHub(string vid, string pid)
        {
            foreach (string device in Find(vid, pid))
            {
                string name = Path.GetFileName(device);
                int dot = name.LastIndexOf('.');
                string hubPrefix = dot > 0 ? name.Substring(0, dot + 1) : null;
                if (hubPrefix == null) continue;
                foreach (string other in Devices())
                {
                    string otherName = Path.GetFileName(other);
                    if (otherName != name && otherName.StartsWith(hubPrefix) && otherName.IndexOf('.', hubPrefix.Length) < 0)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        private static List<string> Find(string vid, string pid)
        {
            List<string> found = new List<string>();
            foreach (string device in Devices())
            {
                if (Same(Read(device, "idVendor"), vid) && Same(Read(device, "idProduct"), pid))
                {
                    found.Add(device);
                }
            }
            return found;
        }

        private static IEnumerable<string> Devices()
        {
            if (!Directory.Exists(DEVICES)) return new string[0];
            List<string> devices = new List<string>();
            foreach (string entry in Directory.GetDirectories(DEVICES))
            {
                if (File.Exists(Path.Combine(entry, "idVendor")) && Path.GetFileName(entry).IndexOf(':') < 0)
                {
                    devices.Add(entry);
                }
            }
            return devices;
        }

        private static string Read(string device, string file)
        {
            try { return File.ReadAllText(Path.Combine(device, file)).Trim(); }
            catch (IOException) { return null; }
        }

        private static bool Same(string a, string b)
        {
            if (a == null || string.IsNullOrEmpty(b)) return false;
            b = b.Trim();
            if (b.StartsWith("0x", StringComparison.OrdinalIgnoreCase)) b = b.Substring(2);
            return string.Equals(a.TrimStart('0'), b.TrimStart('0'), StringComparison.OrdinalIgnoreCase);
        }
    }
}
