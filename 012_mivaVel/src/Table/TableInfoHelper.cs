namespace mivaVel.Table
{
    /// <summary>
    /// Table type.
    /// </summary>
    public enum TableType { None, Table230i, Table442i };

    /// <summary>
    /// Enumeration for table effects
    /// </summary>
    public enum TableEffectType { Instruction, Compliment};
}
