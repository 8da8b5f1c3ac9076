namespace Table_Service
{
    /// <summary>
    /// Called on the form's thread when TableServiceEvent sees the quit event signalled.
    /// </summary>
    public delegate void EventSignalledHandler();
}
