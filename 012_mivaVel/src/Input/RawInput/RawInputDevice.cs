using System;
using System.Runtime.InteropServices;

namespace mivaVel.Input.RawInput
{
    /// <summary>
    /// Defines information for the raw input devices.
    /// </summary>
    /// <remarks>
    /// http://msdn.microsoft.com/en-us/library/ms645565(VS.85).aspx        
    /// </remarks>
    public struct RawInputDevice
    {
        /// <summary>
        /// Top level collection Usage page for the raw input device. 
        /// </summary>
        public ushort usUsagePage;

        /// <summary>
        /// Top level collection Usage for the raw input device. 
        /// </summary>
        public ushort usUsage;

        /// <summary>
        /// Flag specifying how to interpret the information provided by usUsagePage and usUsage. 
        /// </summary>
        [MarshalAs(UnmanagedType.I4)]
        public RawInputDeviceFlag dwFlags;

        /// <summary>
        /// Handle to the target window.  
        /// If NULL it follows the keyboard focus.
        /// </summary>
        public IntPtr hwndTarget;
    }

    /// <summary>
    /// Available flags that specify how to interpret the usUsagePage and usUsage information in the RawInputDevice structure.
    /// </summary>
    /// <remarks>
    /// http://msdn.microsoft.com/en-us/library/ms645565(VS.85).aspx      
    /// </remarks>
    public enum RawInputDeviceFlag
    {
        /// <summary>
        /// No flags.
        /// </summary>
        None = 0x00000000,

        /// <summary>
        /// If set, the application command keys are handled. 
        /// </summary>
        AppKeys = 0x00000400,

        /// <summary>
        /// Remove the top level collection from the inclusion list. 
        /// This tells the operating system to stop reading from a device which matches the top level collection. 
        /// </summary>
        Remove = 0x00000001,

        /// <summary>
        /// Exclude the top level collection.
        /// </summary>
        Exclude = 0x00000010,

        /// <summary>
        /// If set, this specifies all devices whose top level collection is from the specified usage page.
        /// </summary>
        PageOnly = 0x00000020,

        /// <summary>
        /// If set, this prevents the legacy messages from being generated.
        /// </summary>
        NoLegacy = 0x00000030,

        /// <summary>
        /// If set, the mouse button click does not activate the other window.
        /// </summary>
        CaptureMouse = 0x00000200,

        /// <summary>
        /// If set, the application-defined keyboard device hotkeys are not handled.
        /// </summary>
        NoHotkeys = 0x00000200,

        /// <summary>
        /// The mask of the exclusion mode flags.
        /// </summary>
        ExModeMask = 0x000000F0
    }
}
