using System.Runtime.InteropServices;

namespace mivaVel.Input.RawInput
{
    /// <summary>
    /// The information about the raw input device.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Size = 32)]
    public struct DeviceInfo
    {
        /// <summary>
        /// The size of the structure.
        /// </summary>
        [FieldOffset(0)]
        public int cbSize;

        /// <summary>
        /// The device type.
        /// </summary>
        [FieldOffset(4)]
        public DeviceType eType;

        /// <summary>
        /// The mouse information.
        /// </summary>
        [FieldOffset(8)]
        public MouseDeviceInfo mouse;

        /// <summary>
        /// The keyboard information.
        /// </summary>
        [FieldOffset(8)]
        public KeyboardDeviceInfo keyboard;

        /// <summary>
        /// The HID information.
        /// </summary>
        [FieldOffset(8)]
        public HIDInfo HID;
    }

    /// <summary>
    /// The struct representing HID information.
    /// </summary>
    public struct HIDInfo
    {
        /// <summary>
        /// The device vendor ID.
        /// </summary>
        public int dwVendorId;

        /// <summary>
        /// The device product ID.
        /// </summary>
        public int dwProductId;

        /// <summary>
        /// The device version number.
        /// </summary>
        public int dwVersionNumber;

        /// <summary>
        /// The device Usage Page.
        /// </summary>
        public ushort usUsagePage;

        /// <summary>
        /// The device Usage.
        /// </summary>
        public ushort usUsage;
    }
}
