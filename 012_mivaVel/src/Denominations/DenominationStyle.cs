namespace mivaVel.Denominations.Controls
{
    /// <summary>
    /// How a denomination piece is drawn: Normal is still; Animated pulses gently, as the pieces
    /// waiting to be picked up do.
    /// </summary>
    public enum DenominationStyle
    {
        Normal,
        Animated
    }
}
