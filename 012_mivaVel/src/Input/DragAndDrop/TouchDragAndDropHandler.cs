namespace mivaVel.Input.DragAndDrop
{
    /// <summary>
    /// The delegate of the touch drag-and-drop event.
    /// </summary>
    /// <param name="sender">
    /// The sender.
    /// </param>
    /// <param name="e">
    /// The event information.
    /// </param>
    public delegate void TouchDragAndDropHandler(object sender, DragEventArgs e);
}
