namespace mivaVel.Input
{
    /// <summary>
    /// How to behave when capturing the input.
    /// </summary>
    public enum TouchContactCaptureMode
    {
        /// <summary>
        /// Do not capture the input.
        /// </summary>
        None,

        /// <summary>
        /// Only route the input to the given element.
        /// </summary>
        Element,

        /// <summary>
        /// Route the input to the direct ancestor and its subtree.
        /// </summary>
        SubTree
    }

    /// <summary>
    /// Represends the state of a contact
    /// </summary>
    public enum TouchContactState
    {
        /// <summary>
        /// Indicates the contact is undetermined.
        /// </summary>
        TouchContactUndetermined,

        /// <summary>
        /// Indicates the contact is down.
        /// </summary>
        TouchContactDown,

        /// <summary>
        /// Indicates the countact is moving.
        /// </summary>
        TouchContactMove,

        /// <summary>
        /// Indicates the contact is up.
        /// </summary>
        TouchContactUp
    }

    /// <summary>
    /// The delegate of the touch contact event.
    /// </summary>
    /// <param name="sender">
    /// The sender.
    /// </param>
    /// <param name="e">
    /// The event information.
    /// </param>
    public delegate void TouchContactEventHandler(object sender, TouchContactEventArgs e);
}
