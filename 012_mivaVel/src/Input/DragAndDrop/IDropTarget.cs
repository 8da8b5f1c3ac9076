namespace mivaVel.Input.DragAndDrop
{
    /// <summary>
    /// The interface that implemented by awesome UI component which will serve as a drag-and-drop target.
    /// </summary>
    public interface IDropTarget
    {
        /// <summary>
        /// Called when the awesome UI component receives a touch contact which the data inside can be dragged.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The event argument which contains the drag-and-drop data.
        /// </param>
        void TouchPreviewDrag(object sender, DragEventArgs e);

        /// <summary>
        /// Called when the awesome UI component receives a touch contact which has dragging-over data.
        /// This occurs when a drag-and-drop is currently in progress.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The event argument which contains the drag-and-drop data.
        /// </param>
        void TouchDragOver(object sender, DragEventArgs e);

        /// <summary>
        /// Called when a touch contact enters the awesome UI component while the data can be dragged.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The event argument which contains the drag-and-drop data.
        /// </param>
        void TouchDragEnter(object sender, DragEventArgs e);

        /// <summary>
        /// Called when a touch contact leaves the awesome UI component while the data can be dragged.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The event argument which contains the drag-and-drop data.
        /// </param>
        void TouchDragLeave(object sender, DragEventArgs e);

        /// <summary>
        /// Called when the touch contact drops the data on to the awesome UI component.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The event argument which contains the drag-and-drop data.
        /// </param>
        void TouchDrop(object sender, DragEventArgs e);
    }
}
