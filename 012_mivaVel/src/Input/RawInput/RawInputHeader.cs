using System;

namespace mivaVel.Input.RawInput
{
    /// <summary>
    /// The struct containing the raw input device common information.
    /// </summary>
    public struct RawInputHeader
    {
        /// <summary>
        /// The source device type.
        /// </summary>
        public DeviceType dwType;

        /// <summary>
        /// The size.
        /// </summary>
        public int dwSize;

        /// <summary>
        /// Handle to the source device.
        /// </summary>
        public IntPtr hDevice;

        /// <summary>
        /// WPARAM input.
        /// </summary>
        public IntPtr wParam;
    }
}
