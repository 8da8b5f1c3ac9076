using System;

namespace mivaVel.Input.RawInput
{
    /// <summary>
    /// The struct containing the information about the Keyboard raw input.
    /// </summary>
    public struct RawKeyboard
    {
        /// <summary>
        /// The scan code from the key depression.
        /// </summary>
        public short MakeCode;

        /// <summary>
        /// Flags
        /// </summary>
        public short Flags;

        /// <summary>
        /// Reserved member.
        /// </summary>
        public short Reserved;

        /// <summary>
        /// Virtual Key Code.
        /// </summary>
        public short VKey;

        /// <summary>
        /// Windows message compatible message (such as WM_KEYDOWN, WM_KEYUP, WM_SYSKEYDOWN, and WM_SYSKEYUP).
        /// </summary>
        public int Message;

        /// <summary>
        /// Device-specific additional information for the event.
        /// </summary>
        public int ExtraInformation;
    }
}
