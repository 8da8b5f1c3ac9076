namespace Table_Service.Model
{
    /// <summary>
    /// The Casio serial commands; the values index CasioProjector's command strings, RUN_TIME last.
    /// </summary>
    public enum CasioProjectorCommands
    {
        Power,
        Source,
        Blank,
        Volume,
        PowerSaving,
        AspectRatio,
        OverScan,
        OnOffTimer,
        LampMode,
        RUN_TIME
    }
}
