namespace mivaVel.Input.RawInput
{
    /// <summary>
    /// The type of device a raw input message comes from (RAWINPUTHEADER.dwType).
    /// </summary>
    public enum InputType : uint
    {
        RIM_TYPEMOUSE = 0,
        RIM_TYPEKEYBOARD = 1,
        RIM_TYPEHID = 2
    }

    /// <summary>
    /// HID usage pages used to register for raw input.
    /// </summary>
    public enum InputPage : ushort
    {
        HID_USAGE_PAGE_GENERIC = 0x01
    }

    /// <summary>
    /// HID usages of the generic desktop page used to register for raw input.
    /// </summary>
    public enum InputUsage : ushort
    {
        HID_USAGE_GENERIC_MOUSE = 0x02
    }
}
