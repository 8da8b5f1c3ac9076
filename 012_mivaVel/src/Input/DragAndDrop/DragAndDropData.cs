using System;
using System.Linq;
using System.Windows;

namespace mivaVel.Input.DragAndDrop
{
    /// <summary>
    /// A class which exists to assist in tracking drag and drop data and their operations
    /// </summary>
    /// @date 07/23/2012
    public class DragAndDropData
    {
        /// <summary>
        /// A public class which is an event argument tailored for drop accepted information
        /// </summary>
        public class DropAcceptedEventArgs : EventArgs
        {
            /// <summary>
            /// Constructor for the drop accepted event arguments class
            /// </summary>
            /// <param name="obj">The data which originated the drag and drop operation</param>
            /// <param name="bAccepted">A bool representing whether or not the drop has been accepted</param>
            /// <param name="source">The beginning point of drag and drop</param>
            public DropAcceptedEventArgs(IDataObject obj, bool bAccepted, DependencyObject source)
            {
                Obj = obj;
                IsAccepted = bAccepted;
                Source = source;
            }

            /// <summary>
            /// The data which originated the drag and drop operation
            /// </summary>
            public IDataObject Obj { get; private set; }

            /// <summary>
            /// A bool representing whether the drop was accepted at the drop target
            /// </summary>
            public bool IsAccepted { get; private set; }

            /// <summary>
            /// The beginning point of drag and drop
            /// </summary>
            public DependencyObject Source { get; private set; }
        }

        /// <summary>
        /// Constructor for the drag and drop data information
        /// </summary>
        /// <param name="source">The drag source</param>
        /// <param name="obj">The drag data</param>
        /// <param name="feedback">The drag feedback</param>
        public DragAndDropData(DependencyObject source, IDataObject obj, FrameworkElement feedback)
        {
            Source = source;
            DataObject = obj;
            // No target has been visited yet; this is updated as the drag moves between elements.
            PreviousElement = null;
            Feedback = feedback;
            // This is null when the feedback element does not implement IIndicatorSupport, so
            // callers must check before using it.
            Indicators = Feedback as IIndicatorSupport;
        }

        /// <summary>
        /// A public property which can access the last drop target that the drag visited
        /// </summary>
        /// <value>
        /// The previous <see cref="UIElement"/> visited by the drag feedback
        /// </value>
        public UIElement PreviousElement { get; set; }

        /// <summary>
        /// A public property which can access the element visually captured as drag feedback
        /// </summary>
        /// <value>
        /// The <see cref="FrameworkElement"/> being dragged
        /// </value>
        public FrameworkElement Feedback { get; set; }

        /// <summary>
        /// A public property which can access where the drag was initiated
        /// </summary>
        /// <value>
        /// The ancestral <see cref="DependencyObject"/> of the origin object.
        /// </value>
        public DependencyObject Source { get; private set; }

        /// <summary>
        /// A public property which can access the original data which is being dragged
        /// </summary>
        /// <value>
        /// The <see cref="IDataObject"/> being dragged, as grabbed from original source
        /// </value>
        public IDataObject DataObject { get; private set; }

        /// <summary>
        /// Gets or sets the feedback indicator
        /// </summary>
        /// <value>
        /// The indicator to be used by the instigator (indicates whether the current drop target will
        /// accept the dragged item)
        /// </value>
        public IndicatorMode Indicator { get; set; }

        /// <summary>
        /// Gets or sets the feedback indicator that supports a RemoveDragObjectIndicator function
        /// </summary>
        /// <value>
        /// The indicator that supports a RemoveDragObjectIndicator function
        /// </value>
        public IIndicatorSupport Indicators { get; private set; }

        /// <summary>
        /// The public enumerated values for drag and drop feedback, swiped and overwritten by the drop target
        /// </summary>
        public enum IndicatorMode
        {
            /// <summary>
            /// No indicator
            /// </summary>
            None,//starting value
            /// <summary>
            /// Positive feedback for drop target
            /// </summary>
            Plus,
            /// <summary>
            /// Positive feedback for horizontal lanes
            /// </summary>
            MoveRight,
            /// <summary>
            /// Positive feedback for horizontal lanes
            /// </summary>
            MoveLeft,
            /// <summary>
            /// Negative feedback
            /// </summary>
            NoEntry//finish value
        }

        /// <summary>
        /// A public event handler for when a drop is completed
        /// </summary>
        public event EventHandler<DropAcceptedEventArgs> DropAccepted;

        /// <summary>
        /// A public function to notify listening objects that a drop has been completed
        /// </summary>
        /// <param name="bAccepted">A bool representing whether the drop was accepted</param>
        public void Dropped(bool bAccepted)
        {
            // With no subscribers the drop result is discarded. The event carries the original
            // data and source, so listeners need no reference back to this object.
            if (this.DropAccepted != null)
            {
                DropAccepted(this, new DropAcceptedEventArgs(DataObject, bAccepted, Source));
            }
        }
    }
}
