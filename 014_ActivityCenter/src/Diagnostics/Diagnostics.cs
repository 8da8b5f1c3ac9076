namespace ActivityCenter.Diagnostics
{
    #region enumerations

    /// <summary>
    /// severity of problems with the hardware.
    /// </summary>
    public enum Severity
    {
        /// <summary>
        /// Critical Error - Requires Service
        /// </summary>
        CriticalError,
        /// <summary>
        /// Critical warning table is broken
        /// </summary>
        CriticalWarning,
        /// <summary>
        /// Non critical warning table might not perform well
        /// </summary>
        NonCriticalWarning,
        /// <summary>
        /// No fault any more; State drops such messages
        /// </summary>
        Good
    }

    /// <summary>
    /// Diagnostic codes raised by the test mode keys F1 to F5.
    /// </summary>
    public enum Codes
    {
        CriticalOverheatError,
        HighTemperatureWarning,
        CameraMalfunctionWarning,
        CalibrationWarning,
        FanMalfunctionWarning
    }
    #endregion
}
