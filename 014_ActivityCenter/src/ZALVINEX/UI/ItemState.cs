namespace ActivityCenter.ZALVINEX.UI
{
    /// <summary>
    /// backing field for 'Status' on an application.
    /// </summary>
    public enum ItemState
    {
        /// <summary>third button state</summary>
        Download,
        /// <summary>third button state</summary>
        Open,
        /// <summary>third button state</summary>
        Install,
        /// <summary>third button state</summary>
        Installing,
        /// <summary>third button state</summary>
        Installed,
        /// <summary>third button state</summary>
        Downloading,
        /// <summary>third button state</summary>
        Disabled,
        /// <summary>third button state</summary>
        Failed,
        /// <summary>third button state</summary>
        Queued,
        /// <summary>third button state</summary>
        InvalidLink
    }
}
