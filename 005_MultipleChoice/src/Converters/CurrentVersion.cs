namespace Converters
{
    /// <summary>
    /// Dummy converter for the current version of the AP (2.5)
    /// so that the ConversionManager will accept Workspaces/Notebooks
    /// authored in the most recent version to not need conversions.
    /// </summary>
    class CurrentVersion : mivaVel.ContentConverter.IConverter
    {
        #region Constants
        private const string VERSION = "2.5";
        #endregion

        #region Initialization
        /// <summary>
        /// Checks whether the content is already at the current version.
        /// </summary>
        /// <param name="dir">path name of the content</param>
        /// <param name="ver">version</param>
        /// <returns>true if the version is the current one, false otherwise</returns>
        public bool CheckVersion(string dir, string ver)
        {
            if (ver != VERSION)
            {
                return false;
            }
            return true;
        }
        #endregion

        #region API

        /// <summary>
        /// Always returns true, it is a dummy converter.
        /// </summary>
        /// <param name="dir">path name of the content</param>
        /// <returns>true</returns>
        public bool Deserialize(string dir)
        {
            return true;
        }

        /// <summary>
        /// Always returns true, it is a dummy converter.
        /// </summary>
        /// <param name="dir">path name of the content</param>
        /// <returns>true</returns>
        public bool Serialize(string dir)
        {
            return true;
        }
        #endregion
    }
}
