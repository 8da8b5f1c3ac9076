using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Interop;
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Media.Media3D;
using System.Windows.Media.Effects;
using mivaVel.Input.DragAndDrop;

namespace mivaVel.Input
{
    /// <summary>
    /// Provides static methods to manage touch input from all devices enumerated through any supported input framework.
    /// </summary>
    public sealed class TouchInputManager
    {
        /// <summary>
        /// Every public member of this class forwards to this single instance, so the whole touch
        /// input state is process-wide and shared by every window that uses the manager.
        /// </summary>
        private static InputFrameworkBase m_framework;

        /* Attached Events */

        /// <summary>
        /// Event that is raised prior to TouchContactDownEvent, using the tunneling routing strategy.
        /// This event occurs when a touch device comes into physical contact with digitizer, such as a monitor.
        /// </summary>
        public static readonly RoutedEvent PreviewTouchContactDownEvent;
        /// <summary>
        /// Event that is raised prior to TouchContactMoveEvent, using the tunneling routing strategy.
        /// This event occurs when a contact that is already in contact with a digitizer changes its position.
        /// </summary>
        public static readonly RoutedEvent PreviewTouchContactMoveEvent;
        /// <summary>
        /// Event that is raised prior to TouchContactUpEvent, using the tunneling routing strategy.
        /// This event occurs when a touch device breaks physical contact with digitizer, such as a monitor.
        /// </summary>
        public static readonly RoutedEvent PreviewTouchContactUpEvent;
        /// <summary>
        /// Event that is raised on the first frame a contact is in contact with an element, using the bubbling routing strategy.
        /// This event occurs when a touch device comes into physical contact with a Monitor.
        /// </summary>
        public static readonly RoutedEvent TouchContactDownEvent;
        /// <summary>
        /// Event that is raised when a contact that is already in contact with an element that is changes its position,
        /// using the bubbling routing strategy.
        /// </summary>
        public static readonly RoutedEvent TouchContactMoveEvent;
        /// <summary>
        /// Event that is raised on the first frame a contact is not in contact with an element, using the bubbling routing strategy.
        /// This event occurs when a touch device breaks physical contact with a Monitor.
        /// </summary>
        public static readonly RoutedEvent TouchContactUpEvent;
        /// <summary>
        /// Event that is raised when a contact is explicitly captured to an element, using the direct routing strategy.
        /// </summary>
        public static readonly RoutedEvent TouchContactCapturedEvent;
        /// <summary>
        /// Event that is raised when a contact has capture changed, meaning it lost it's capture,
        /// either because it was released or pre-empted, using the direct routing strategy.
        /// </summary>
        public static readonly RoutedEvent TouchContactCaptureLostEvent;
        /// <summary>
        /// Event that is raised when a preview drag is detected, using the bubbling routing strategy.
        /// </summary>
        public static readonly RoutedEvent TouchPreviewDragEvent;
        /// <summary>
        /// Event that is raised when a touch drag is detected over an element, using the bubbling routing strategy.
        /// </summary>
        public static readonly RoutedEvent TouchDragOverEvent;
        /// <summary>
        /// Event that is raised when a touch drag enters an element region, using the bubbling routing strategy.
        /// </summary>
        public static readonly RoutedEvent TouchDragEnterEvent;
        /// <summary>
        /// Event that is raised when a touch drag leaves an element region, using the bubbling routing strategy.
        /// </summary>
        public static readonly RoutedEvent TouchDragLeaveEvent;
        /// <summary>
        /// Event that is raised when a contact is dropped on an element, using the bubbling routing strategy.
        /// </summary>
        public static readonly RoutedEvent TouchDropEvent;

        #region Constructor

        /// <summary>
        /// Routed events must be registered once per owner type and name. The static constructor
        /// guarantees this happens before any field below is read, and before any Add/Remove helper
        /// can hand an event to AddHandler.
        /// </summary>
        static TouchInputManager()
        {
            // Create custom routed events
            PreviewTouchContactDownEvent = EventManager.RegisterRoutedEvent("PreviewTouchContactDown", RoutingStrategy.Tunnel, typeof(TouchContactEventHandler), typeof(TouchInputManager));
            // Preview events tunnel from the root down to the hit element. A handler that marks
            // the preview as handled can therefore stop work before the matching bubbling event is
            // raised.
            PreviewTouchContactMoveEvent = EventManager.RegisterRoutedEvent("PreviewTouchContactMove", RoutingStrategy.Tunnel, typeof(TouchContactEventHandler), typeof(TouchInputManager));
            PreviewTouchContactUpEvent = EventManager.RegisterRoutedEvent("PreviewTouchContactUp", RoutingStrategy.Tunnel, typeof(TouchContactEventHandler), typeof(TouchInputManager));
            // The bubbling counterparts share the handler type of the preview events, so one
            // TouchContactEventHandler method can be attached to either phase.
            TouchContactDownEvent = EventManager.RegisterRoutedEvent("TouchContactDown", RoutingStrategy.Bubble, typeof(TouchContactEventHandler), typeof(TouchInputManager));
            TouchContactMoveEvent = EventManager.RegisterRoutedEvent("TouchContactMove", RoutingStrategy.Bubble, typeof(TouchContactEventHandler), typeof(TouchInputManager));
            TouchContactUpEvent = EventManager.RegisterRoutedEvent("TouchContactUp", RoutingStrategy.Bubble, typeof(TouchContactEventHandler), typeof(TouchInputManager));
            // Capture notifications use the direct strategy, so only the element that gained or
            // lost the capture sees them. Ancestors must subscribe on that element itself.
            TouchContactCapturedEvent = EventManager.RegisterRoutedEvent("TouchContactCaptured", RoutingStrategy.Direct, typeof(TouchContactEventHandler), typeof(TouchInputManager));
            TouchContactCaptureLostEvent = EventManager.RegisterRoutedEvent("TouchContactCaptureLost", RoutingStrategy.Direct, typeof(TouchContactEventHandler), typeof(TouchInputManager));

            /* Touch Drag and Drop Events */
            TouchPreviewDragEvent = EventManager.RegisterRoutedEvent("TouchPreviewDrag", RoutingStrategy.Bubble, typeof(TouchDragAndDropHandler), typeof(TouchInputManager));
            // All drag and drop events bubble, so a container can observe drags over any of its
            // descendants. They use TouchDragAndDropHandler, not TouchContactEventHandler, so the
            // two handler kinds are not interchangeable.
            TouchDragOverEvent = EventManager.RegisterRoutedEvent("TouchDragOver", RoutingStrategy.Bubble, typeof(TouchDragAndDropHandler), typeof(TouchInputManager));
            TouchDragEnterEvent = EventManager.RegisterRoutedEvent("TouchDragEnter", RoutingStrategy.Bubble, typeof(TouchDragAndDropHandler), typeof(TouchInputManager));
            TouchDragLeaveEvent = EventManager.RegisterRoutedEvent("TouchDragLeave", RoutingStrategy.Bubble, typeof(TouchDragAndDropHandler), typeof(TouchInputManager));
            TouchDropEvent = EventManager.RegisterRoutedEvent("TouchDrop", RoutingStrategy.Bubble, typeof(TouchDragAndDropHandler), typeof(TouchInputManager));

            // The WPF-based framework is chosen unconditionally here. Changing the backing
            // framework means changing this line, because nothing else assigns the field.
            m_framework = new InputFrameworkWPF();
        }

        #endregion

        /// <summary>
        /// Gets and sets the value indicating whether input events raised from touch devices are supressed
        /// from the input framework in order to avoid duplicate events. This is used internally to support drag and drop support.
        /// </summary>
        public static bool SupressInputEvents
        {
            // The value lives in the framework, so it persists across calls and applies to all
            // devices, not just to one element.
            get { return m_framework.SupressInputEvents; }
            set { m_framework.SupressInputEvents = value; }
        }
        
        /// <summary>
        /// Gets the list of touch devices.
        /// </summary>
        public static List<TouchDeviceBase> TouchDevices
        {
            // This returns the framework's own list rather than a copy. Callers that modify it
            // change the device set seen by the framework.
            get { return m_framework.TouchDevices; }
        }

        /// <summary>
        /// Gets the root control for which this TouchInputManager was initialized.
        /// </summary>
        public static System.Windows.Controls.Control RootControl
        {
            get
            {
                // This stays unset until InitializeTouchDevices has been called with a control.
                return m_framework.RootControl;
            }
        }
        /// <summary>
        /// Gets and sets a value indicating whether tracking input from touch devices is enabled.
        /// </summary>
        public static bool IsTouchEnabled
        {
            get
            {
                // Reads and writes pass straight through to the framework. This class keeps no
                // cached copy that could go stale.
                return m_framework.IsTouchEnabled;
            }
            set
            {
                m_framework.IsTouchEnabled = value;
            }
        }
        /// <summary>
        /// Gets and set a value indicating whether to emluate a touch device from input received from a mouse.
        /// </summary>
        public static bool IsMouseTouchEmulationEnabled
        {
            get
            {
                // Mouse emulation is a framework-wide switch, so toggling it affects input for
                // every element at once.
                return m_framework.IsMouseTouchEmulationEnabled;
            }
            set
            {
                m_framework.IsMouseTouchEmulationEnabled = value;
            }
        }
        /// <summary>
        /// Gets and set a value indicating whether to distingush input received from mouse and touch devices.
        /// </summary>
        public static bool IsMultiMouseEnabled
        {
            get
            {
                // This setting is forwarded as-is, so its interaction with mouse emulation is
                // decided entirely by the framework.
                return m_framework.IsMultiMouseEnabled;
            }
            set
            {
                m_framework.IsMultiMouseEnabled = value;
            }
        }

        /// <summary>
        /// Gets and sets a value indicating whether the X-coordinate of devices mapped to the window are flipped
        /// horizontally with respect to what is reported by the hardware.
        /// </summary>
        public static bool IsFlipHorizontalCoords
        {
            // Flipping is applied by the framework when it maps device coordinates to the window.
            // It is not applied to positions that have already been delivered.
            get { return m_framework.IsFlipHorizontalCoords; }
            set { m_framework.IsFlipHorizontalCoords = value; }
        }
        /// <summary>
        /// Initializes the framework to receive input from Touch Devices, and associate
        /// those input events to the input framework's internal mechanisms for processing
        /// and routing those events through the picking and event routing systems.
        /// </summary>
        /// <param name="rootControl"></param>
        public static void InitializeTouchDevices(System.Windows.Controls.Control rootControl)
        {
            // Call this before relying on RootControl or on any device input, since the framework
            // records the root control here.
            m_framework.InitializeTouchDevices(rootControl);
        }
        /// <summary>
        /// Gets the list of TouchContacts that have been captured by the specified 
        /// framework element.
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        public static ReadOnlyCollection<TouchContact> GetTouchContactsCaptured(UIElement element)
        {
            // The result is read-only, so capture can only be changed through the framework's own
            // capture methods, not by editing this collection.
            return m_framework.GetTouchContactsCaptured(element);
        }
        /// <summary>
        /// Gets the list of all current TouchContacts
        /// </summary>
        /// <returns></returns>
        public static ReadOnlyCollection<TouchContact> GetAllTouchContacts()
        {
            // The collection is read-only, and it reflects whatever contacts the framework is
            // tracking at the moment of the call.
            return m_framework.GetAllTouchContacts();
        }
        /// <summary>
        /// Releases the list of all current TouchContacts.
        /// </summary>
        public static void ReleaseAllTouchContacts()
        {
            // The framework releases every contact it is tracking, regardless of which element
            // captured it.
            m_framework.ReleaseAllTouchContacts();
        }
        /// <summary>
        /// Adds a handler for the PreviewTouchContactDown attached event.
        /// </summary>
        /// <param name="element">DependencyObject that listens to this attached event.</param>
        /// <param name="handler">Event handler.</param>
        public static void AddPreviewTouchContactDownHandler(DependencyObject element, TouchContactEventHandler handler)
        {
            // Only UIElements can hold routed event handlers. Any other DependencyObject, and
            // null, is silently ignored rather than raising an error. Every Add/Remove helper
            // below follows the same rule.
            UIElement ui = element as UIElement;
            if (ui != null)
            {
                // AddHandler does not check for duplicates. Adding the same handler twice makes it
                // run twice per event, and each copy needs its own Remove call.
                ui.AddHandler(TouchInputManager.PreviewTouchContactDownEvent, handler);
            }
        }

        /// <summary>
        /// Removes a handler for the PreviewTouchContactDown attached event.
        /// </summary>
        /// <param name="element">DependencyObject that listens to this attached event.</param>
        /// <param name="handler">Event handler.</param>
        public static void RemovePreviewTouchContactDownHandler(DependencyObject element, TouchContactEventHandler handler)
        {
            UIElement ui = element as UIElement;
            if (ui != null)
            {
                // Removing a handler that was never added does nothing, so unbalanced Remove calls
                // are harmless.
                ui.RemoveHandler(TouchInputManager.PreviewTouchContactDownEvent, handler);
            }
        }

        /// <summary>
        /// Adds a handler for the PreviewTouchContactMove attached event.
        /// </summary>
        /// <param name="element">DependencyObject that listens to this attached event.</param>
        /// <param name="handler">Event handler.</param>
        public static void AddPreviewTouchContactMoveHandler(DependencyObject element, TouchContactEventHandler handler)
        {
            UIElement ui = element as UIElement;
            if (ui != null)
            {
                ui.AddHandler(TouchInputManager.PreviewTouchContactMoveEvent, handler);
            }
        }

        /// <summary>
        /// Removes a handler for the PreviewTouchContactMove attached event.
        /// </summary>
        /// <param name="element">DependencyObject that listens to this attached event.</param>
        /// <param name="handler">Event handler.</param>
        public static void RemovePreviewTouchContactMoveHandler(DependencyObject element, TouchContactEventHandler handler)
        {
            UIElement ui = element as UIElement;
            if (ui != null)
            {
                ui.RemoveHandler(TouchInputManager.PreviewTouchContactMoveEvent, handler);
            }
        }

        /// <summary>
        /// Adds a handler for the PreviewTouchContactUp attached event.
        /// </summary>
        /// <param name="element">DependencyObject that listens to this attached event.</param>
        /// <param name="handler">Event handler.</param>
        public static void AddPreviewTouchContactUpHandler(DependencyObject element, TouchContactEventHandler handler)
        {
            UIElement ui = element as UIElement;
            if (ui != null)
            {
                ui.AddHandler(TouchInputManager.PreviewTouchContactUpEvent, handler);
            }
        }

        /// <summary>
        /// Removes a handler for the PreviewTouchContactUp attached event.
        /// </summary>
        /// <param name="element">DependencyObject that listens to this attached event.</param>
        /// <param name="handler">Event handler.</param>
        public static void RemovePreviewTouchContactUpHandler(DependencyObject element, TouchContactEventHandler handler)
        {
            UIElement ui = element as UIElement;
            if (ui != null)
            {
                ui.RemoveHandler(TouchInputManager.PreviewTouchContactUpEvent, handler);
            }
        }
        /// <summary>
        /// Adds a handler for the TouchContactDown attached event.
        /// </summary>
        /// <param name="element">DependencyObject that listens to this attached event.</param>
        /// <param name="handler">Event handler.</param>
        public static void AddTouchContactDownHandler(DependencyObject element, TouchContactEventHandler handler)
        {
            UIElement ui = element as UIElement;
            if (ui != null)
            {
                // Handlers added this way are not invoked for events already marked handled,
                // because the overload that takes handledEventsToo is not used.
                ui.AddHandler(TouchInputManager.TouchContactDownEvent, handler);
            }
        }

        /// <summary>
        /// Removes a handler for the TouchContactDown attached event.
        /// </summary>
        /// <param name="element">DependencyObject that listens to this attached event.</param>
        /// <param name="handler">Event handler.</param>
        public static void RemoveTouchContactDownHandler(DependencyObject element, TouchContactEventHandler handler)
        {
            UIElement ui = element as UIElement;
            if (ui != null)
            {
                ui.RemoveHandler(TouchInputManager.TouchContactDownEvent, handler);
            }
        }

        /// <summary>
        /// Adds a handler for the TouchContactMove attached event.
        /// </summary>
        /// <param name="element">DependencyObject that listens to this attached event.</param>
        /// <param name="handler">Event handler.</param>
        public static void AddTouchContactMoveHandler(DependencyObject element, TouchContactEventHandler handler)
        {
            UIElement ui = element as UIElement;
            if (ui != null)
            {
                ui.AddHandler(TouchInputManager.TouchContactMoveEvent, handler);
            }
        }

        /// <summary>
        /// Removes a handler for the TouchContactMove attached event.
        /// </summary>
        /// <param name="element">DependencyObject that listens to this attached event.</param>
        /// <param name="handler">Event handler.</param>
        public static void RemoveTouchContactMoveHandler(DependencyObject element, TouchContactEventHandler handler)
        {
            UIElement ui = element as UIElement;
            if (ui != null)
            {
                ui.RemoveHandler(TouchInputManager.TouchContactMoveEvent, handler);
            }
        }

        /// <summary>
        /// Adds a handler for the TouchContactUp attached event.
        /// </summary>
        /// <param name="element">DependencyObject that listens to this attached event.</param>
        /// <param name="handler">Event handler.</param>
        public static void AddTouchContactUpHandler(DependencyObject element, TouchContactEventHandler handler)
        {
            UIElement ui = element as UIElement;
            if (ui != null)
            {
                ui.AddHandler(TouchInputManager.TouchContactUpEvent, handler);
            }
        }

        /// <summary>
        /// Removes a handler for the TouchContactUp attached event.
        /// </summary>
        /// <param name="element">DependencyObject that listens to this attached event.</param>
        /// <param name="handler">Event handler.</param>
        public static void RemoveTouchContactUpHandler(DependencyObject element, TouchContactEventHandler handler)
        {
            UIElement ui = element as UIElement;
            if (ui != null)
            {
                ui.RemoveHandler(TouchInputManager.TouchContactUpEvent, handler);
            }
        }

        /// <summary>
        /// Adds a handler for the TouchContactCaptured attached event.
        /// </summary>
        /// <param name="element">DependencyObject that listens to this attached event.</param>
        /// <param name="handler">Event handler.</param>
        public static void AddTouchContactCapturedHandler(DependencyObject element, TouchContactEventHandler handler)
        {
            UIElement ui = element as UIElement;
            if (ui != null)
            {
                // Direct routing means this handler only fires when this element itself is the
                // capture target.
                ui.AddHandler(TouchInputManager.TouchContactCapturedEvent, handler);
            }
        }

        /// <summary>
        /// Removes a handler for the TouchContactCaptured attached event.
        /// </summary>
        /// <param name="element">DependencyObject that listens to this attached event.</param>
        /// <param name="handler">Event handler.</param>
        public static void RemoveTouchContactCapturedHandler(DependencyObject element, TouchContactEventHandler handler)
        {
            UIElement ui = element as UIElement;
            if (ui != null)
            {
                ui.RemoveHandler(TouchInputManager.TouchContactCapturedEvent, handler);
            }
        }

        /// <summary>
        /// Adds a handler for the TouchContactCaptureLost attached event.
        /// </summary>
        /// <param name="element">DependencyObject that listens to this attached event.</param>
        /// <param name="handler">Event handler.</param>
        public static void AddTouchContactCaptureLostHandler(DependencyObject element, TouchContactEventHandler handler)
        {
            UIElement ui = element as UIElement;
            if (ui != null)
            {
                ui.AddHandler(TouchInputManager.TouchContactCaptureLostEvent, handler);
            }
        }

        /// <summary>
        /// Removes a handler for the TouchContactCaptureLost attached event.
        /// </summary>
        /// <param name="element">DependencyObject that listens to this attached event.</param>
        /// <param name="handler">Event handler.</param>
        public static void RemoveTouchContactCaptureLostHandler(DependencyObject element, TouchContactEventHandler handler)
        {
            UIElement ui = element as UIElement;
            if (ui != null)
            {
                ui.RemoveHandler(TouchInputManager.TouchContactCaptureLostEvent, handler);
            }
        }

        /// <summary>
        /// Adds an IDropTarget implementation as a target for IDraggable implementations.  This will associate the drop
        /// targets input events to event handlers that allow those events to be processed by the drop target.
        /// for TouchDragAndDrop.
        /// </summary>
        /// <param name="target"></param>
        public static void AddDropTarget(IDropTarget target)
        {
            // A target that is not a DependencyObject becomes null here, and every Add call below
            // then ignores it. The target's methods are still read to build the delegates, so a
            // null target would throw a NullReferenceException at that point.
            DependencyObject element = target as DependencyObject;
            // Each drag and drop event is wired to the matching IDropTarget method. Calling
            // AddDropTarget twice registers every handler twice.
            AddTouchPreviewDragHandler(element, new TouchDragAndDropHandler(target.TouchPreviewDrag));
            AddTouchDragOverHandler(element, new TouchDragAndDropHandler(target.TouchDragOver));
            AddTouchDragEnterHandler(element, new TouchDragAndDropHandler(target.TouchDragEnter));
            AddTouchDragLeaveHandler(element, new TouchDragAndDropHandler(target.TouchDragLeave));
            AddTouchDropHandler(element, new TouchDragAndDropHandler(target.TouchDrop));
        }
        /// <summary>
        /// Removes an IDropTarget implementation as a target for IDraggable implementations.  This will remove the
        /// associations between the drop target's input handlers and its input events, preventing those events from
        /// being processed by the drop target.
        /// </summary>
        /// <param name="target"></param>
        public static void RemoveDropTarget(IDropTarget target)
        {
            // The delegates are rebuilt rather than stored. Removal still works because delegate
            // equality compares the target object and the method, so each new delegate matches the
            // one added earlier.
            DependencyObject element = target as DependencyObject;
            // These must mirror AddDropTarget event for event. A handler added there but left out
            // here would keep the target receiving drag events after removal.
            RemoveTouchPreviewDragHandler(element, new TouchDragAndDropHandler(target.TouchPreviewDrag));
            RemoveTouchDragOverHandler(element, new TouchDragAndDropHandler(target.TouchDragOver));
            RemoveTouchDragEnterHandler(element, new TouchDragAndDropHandler(target.TouchDragEnter));
            RemoveTouchDragLeaveHandler(element, new TouchDragAndDropHandler(target.TouchDragLeave));
            RemoveTouchDropHandler(element, new TouchDragAndDropHandler(target.TouchDrop));
         }
        /// <summary>
        /// Adds a handler for the TouchPreviewDrag attached event.
        /// </summary>
        /// <param name="element">DependencyObject that listens to this attached event.</param>
        /// <param name="handler">Event handler.</param>
        public static void AddTouchPreviewDragHandler(DependencyObject element, TouchDragAndDropHandler handler)
        {
            // The null and non-UIElement rule of the other helpers applies here too. AddDropTarget
            // depends on it when its target is not an element.
            UIElement ui = element as UIElement;
            if (ui != null)
            {
                ui.AddHandler(TouchInputManager.TouchPreviewDragEvent, handler);
            }
        }

        /// <summary>
        /// Removes a handler for the TouchPreviewDrag attached event.
        /// </summary>
        /// <param name="element">DependencyObject that listens to this attached event.</param>
        /// <param name="handler">Event handler.</param>
        public static void RemoveTouchPreviewDragHandler(DependencyObject element, TouchDragAndDropHandler handler)
        {
            UIElement ui = element as UIElement;
            if (ui != null)
            {
                ui.RemoveHandler(TouchInputManager.TouchPreviewDragEvent, handler);
            }
        }
        /// <summary>
        /// Adds a handler for the TouchDragOver attached event.
        /// </summary>
        /// <param name="element">DependencyObject that listens to this attached event.</param>
        /// <param name="handler">Event handler.</param>
        public static void AddTouchDragOverHandler(DependencyObject element, TouchDragAndDropHandler handler)
        {
            UIElement ui = element as UIElement;
            if (ui != null)
            {
                ui.AddHandler(TouchInputManager.TouchDragOverEvent, handler);
            }
        }

        /// <summary>
        /// Removes a handler for the TouchDragOver attached event.
        /// </summary>
        /// <param name="element">DependencyObject that listens to this attached event.</param>
        /// <param name="handler">Event handler.</param>
        public static void RemoveTouchDragOverHandler(DependencyObject element, TouchDragAndDropHandler handler)
        {
            UIElement ui = element as UIElement;
            if (ui != null)
            {
                ui.RemoveHandler(TouchInputManager.TouchDragOverEvent, handler);
            }
        }

        /// <summary>
        /// Adds a handler for the TouchDragEnter attached event.
        /// </summary>
        /// <param name="element">DependencyObject that listens to this attached event.</param>
        /// <param name="handler">Event handler.</param>
        public static void AddTouchDragEnterHandler(DependencyObject element, TouchDragAndDropHandler handler)
        {
            UIElement ui = element as UIElement;
            if (ui != null)
            {
                ui.AddHandler(TouchInputManager.TouchDragEnterEvent, handler);
            }
        }

        /// <summary>
        /// Removes a handler for the TouchDragEnter attached event.
        /// </summary>
        /// <param name="element">DependencyObject that listens to this attached event.</param>
        /// <param name="handler">Event handler.</param>
        public static void RemoveTouchDragEnterHandler(DependencyObject element, TouchDragAndDropHandler handler)
        {
            UIElement ui = element as UIElement;
            if (ui != null)
            {
                ui.RemoveHandler(TouchInputManager.TouchDragEnterEvent, handler);
            }
        }

        /// <summary>
        /// Adds a handler for the TouchDragLeave attached event.
        /// </summary>
        /// <param name="element">DependencyObject that listens to this attached event.</param>
        /// <param name="handler">Event handler.</param>
        public static void AddTouchDragLeaveHandler(DependencyObject element, TouchDragAndDropHandler handler)
        {
            UIElement ui = element as UIElement;
            if (ui != null)
            {
                ui.AddHandler(TouchInputManager.TouchDragLeaveEvent, handler);
            }
        }

        /// <summary>
        /// Removes a handler for the TouchDragLeave attached event.
        /// </summary>
        /// <param name="element">DependencyObject that listens to this attached event.</param>
        /// <param name="handler">Event handler.</param>
        public static void RemoveTouchDragLeaveHandler(DependencyObject element, TouchDragAndDropHandler handler)
        {
            UIElement ui = element as UIElement;
            if (ui != null)
            {
                ui.RemoveHandler(TouchInputManager.TouchDragLeaveEvent, handler);
            }
        }

        /// <summary>
        /// Adds a handler for the TouchDrop attached event.
        /// </summary>
        /// <param name="element">DependencyObject that listens to this attached event.</param>
        /// <param name="handler">Event handler.</param>
        public static void AddTouchDropHandler(DependencyObject element, TouchDragAndDropHandler handler)
        {
            UIElement ui = element as UIElement;
            if (ui != null)
            {
                ui.AddHandler(TouchInputManager.TouchDropEvent, handler);
            }
        }

        /// <summary>
        /// Removes a handler for the TouchDrop attached event.
        /// </summary>
        /// <param name="element">DependencyObject that listens to this attached event.</param>
        /// <param name="handler">Event handler.</param>
        public static void RemoveTouchDropHandler(DependencyObject element, TouchDragAndDropHandler handler)
        {
            UIElement ui = element as UIElement;
            if (ui != null)
            {
                ui.RemoveHandler(TouchInputManager.TouchDropEvent, handler);
            }
        }
    }
}
