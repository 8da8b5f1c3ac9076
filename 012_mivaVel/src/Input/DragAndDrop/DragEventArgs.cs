using System;
using System.Windows;
using mivaVel.Input.DragAndDrop;

namespace mivaVel.Input.DragAndDrop
{
    /// <summary>
    /// Represents the routed event arguments used exclusively during drag and drop operations.
    /// </summary>
    /// @date 07/25/2012
    public class DragEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DragEventArgs"/> class
        /// </summary>
        /// <param name="data">The drag data</param>
        /// <param name="dropSource">The drop source</param>
        public DragEventArgs(IDataObject data, DependencyObject dropSource)
            : base()
        {
            // Drop feedback starts as not accepted with no indicator; drop targets set these while
            // the drag passes over them.
            this.Data = data;
            IsDropAccepted = false;
            // DropSource is fixed at creation; Handler stays null until a target takes the drop.
            DropSource = dropSource;
            Indicator = DragAndDropData.IndicatorMode.None;
        }
        /// <summary>
        /// Gets the drop data
        /// </summary>
        /// <value>
        /// An <see cref="IDataObject"/> representing the drop data.
        /// </value>
        public IDataObject Data { get; private set; }
        /// <summary>
        /// Gets or sets the drop handler
        /// </summary>
        /// <value>
        /// The <see cref="UIElement"/> handling the drop
        /// </value>
        public UIElement Handler { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether the drop is accepted
        /// </summary>
        /// <value>
        /// A <see cref="Boolean"/> value indicating whether the drop is accepted.
        /// </value>
        public bool IsDropAccepted { get; set; }
        /// <summary>
        /// Gets the dependency object that is the source of the drag and drop
        /// </summary>
        /// <value>
        /// The source of the drop
        /// </value>
        public DependencyObject DropSource { get; private set; }
        /// <summary>
        /// Gets or sets the feedback indicator
        /// </summary>
        /// <value>
        /// The indicator to be used by the instigator (indicates whether the current drop target will
        /// accept the dragged item)
        /// </value>
        public DragAndDropData.IndicatorMode Indicator { get; set; }
    }
}
