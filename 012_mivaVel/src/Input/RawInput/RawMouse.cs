using System.Runtime.InteropServices;

namespace mivaVel.Input.RawInput
{
    /// <summary>
    /// The mouse flags for raw mouse message.
    /// </summary>
    public enum RawMouseFlags : short
    {
        /// <summary>
        /// Mouse movement data is relative to the last mouse position. 
        /// </summary>
        MoveRelative = 0x00,      

        /// <summary>
        /// Mouse movement data is based on absolute position. 
        /// </summary>
        MoveAbsolute = 0x01,      

        /// <summary>
        /// Mouse coordinates are mapped to the virtual desktop (for a multiple monitor system). 
        /// </summary>
        VirtualDesktop = 0x02,

        /// <summary>
        /// Attributes for the mouse have changed.
        /// </summary>
        AttributesChanged = 0x04
    }

    /// <summary>
    /// The struct containing the raw mouse data.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Size = 24)]
    public struct RawMouse
    {
        /// <summary>
        /// Mouse state. This member can be any reasonable combination.
        /// </summary>
        [FieldOffset(0)]
        public short usFlags;

        /// <summary>
        /// Union to store either usButtonFlags or usButtonData.
        /// </summary>
        [FieldOffset(4)]
        public RawMouseUnion mouseUnion;

        /// <summary>
        /// Raw state of the mouse buttons.
        /// </summary>
        [FieldOffset(8)]
        public int ulRawButtons;

        /// <summary>
        /// Motion in the X direction. This is signed relative motion or absolute position.
        /// </summary>
        [FieldOffset(12)]
        public int lLastX;

        /// <summary>
        /// Motion in the Y direction. This is signed relative motion or absolute position.
        /// </summary>
        [FieldOffset(16)]
        public int lLastY;

        /// <summary>
        /// Device-specific additional information for the event.
        /// </summary>
        [FieldOffset(20)]
        public int ulExtraInformation;
    }
}
