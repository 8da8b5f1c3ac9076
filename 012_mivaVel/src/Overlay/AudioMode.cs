namespace mivaVel.Overlay
{
    /// <summary>
    /// The audio mode..
    /// </summary>
    public enum AudioMode
    {
        /// <summary>
        /// No audio mode. Timer overlay only.
        /// </summary>
        None,

        /// <summary>
        /// Speak the number.
        /// </summary>
        Speak,

        /// <summary>
        /// Spell the number in the count-down.
        /// </summary>
        Spell,

        /// <summary>
        /// Play an audio file.
        /// </summary>
        File,

        /// <summary>
        /// A random audio file somewhere.
        /// </summary>
        Random
    }
}
