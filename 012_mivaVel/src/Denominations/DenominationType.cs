namespace mivaVel.Denominations.Controls
{
    /// <summary>
    /// The set a denomination piece belongs to: a country's currency, or counting blocks.
    /// The names are the countItemType values of the content and what the text-to-speech
    /// currency helpers take (e.g. "Mexico").
    /// </summary>
    public enum DenominationType
    {
        Canada,
        US,
        Europe,
        UK,
        Brazil,
        Russia,
        Australia,
        Mexico,
        China,
        Block
    }
}
