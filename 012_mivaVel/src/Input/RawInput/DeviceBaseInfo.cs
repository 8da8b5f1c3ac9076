using System;

namespace mivaVel.Input.RawInput
{
    /// <summary>
    /// The raw input device enum indicating the device type. 
    /// </summary>
    public enum DeviceType
    {
        /// <summary>
        /// The device type is mouse.
        /// </summary>
        eMouse,

        /// <summary>
        /// The device type is keyboard.
        /// </summary>
        eKeyboard,

        /// <summary>
        /// The device type is HID.
        /// </summary>
        eHID,
    }

    /// <summary>
    /// The struct contains the basic device information.
    /// </summary>
    public struct DeviceBaseInfo
    {
        /// <summary>
        /// The handle of the device.
        /// </summary>
        public IntPtr hDevice;

        /// <summary>
        /// The device type.
        /// </summary>
        public DeviceType eType;
    }
}
