namespace mivaVel.Input.RawInput
{
    /// <summary>
    /// Information about raw input device.
    /// </summary>
    internal enum RawInputDeviceInfoCommand
    {
        /// <summary>
        /// Return ppData as a pointer to the previously parsed data for the specified HANDLE. 
        /// </summary>
        ePreparseData = 0x20000005,

        /// <summary>
        /// Return ppData as a pointer to the WCHAR array as the name string. 
        /// </summary>
        eDeviceName = 0x20000007,

        /// <summary>
        /// Return ppData as a pointer to the RID_DEVICE_INFO structure for the specified HANDLE.
        /// </summary>
        eDeviceInfo = 0x2000000b
    }
}
