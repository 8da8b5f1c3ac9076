using System.Runtime.InteropServices;

namespace mivaVel.Input.RawInput
{
    /// <summary>
    /// Raw input command
    /// </summary>
    internal enum RawInputCommand
    {
        /// <summary>
        /// Input command.
        /// </summary>
        Input = 0x10000003,

        /// <summary>
        /// Header command.
        /// </summary>
        Header = 0x10000005
    }

    /// <summary>
    /// The struct containing the complete information about the raw input data.
    /// </summary>
    public struct RawInput
    {
        /// <summary>
        /// Header of the raw input information.
        /// </summary>
        public RawInputHeader header;

        /// <summary>
        /// Complete raw input data.
        /// </summary>
        public RawInputData data;
    }

    /// <summary>
    /// The union of all possible raw input data.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct RawInputData
    {
        /// <summary>
        /// Mouse raw input data.
        /// </summary>
        [FieldOffset(0)]
        public RawMouse mouse;

        /// <summary>
        /// Keyboard raw input data.
        /// </summary>
        [FieldOffset(0)]
        public RawKeyboard keyboard;
    }
}
