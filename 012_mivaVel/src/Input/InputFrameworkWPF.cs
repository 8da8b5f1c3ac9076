/*
 * Sets up the WPF touch devices and routes each touch contact to a UI element as routed events.
 * InitializeTouchDevices must be given the root control. Once that control is loaded, and only if
 * it is a Window, AttachInputDevices creates the table device, an optional multi-mouse device
 * chosen by the static multiMouse field, a plain mouse device when there is no multi-mouse device,
 * and the emulation device. It then pushes the stored enable flags onto them through the property
 * setters. Devices call RaiseTouchContactEvent, which picks the target element from the contact's
 * capture mode and raises either preview/bubble pairs or the drag-and-drop sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using mivaVel.Table;
using mivaVel.Input.DragAndDrop;
using DragEventArgs = mivaVel.Input.DragAndDrop.DragEventArgs;

namespace mivaVel.Input
{
    public sealed class InputFrameworkWPF : InputFrameworkBase
    {
        public enum PreferredMultiMouse
        {
            MultiMouse = 0,
            Emulate,
            Undefined,
            None,
        }
        /// <summary>
        /// Read by the constructor and when devices are attached, so it must be set before
        /// InitializeTouchDevices runs; None, or Undefined mapped to None, yields no multi-mouse
        /// device.
        /// </summary>
        public static PreferredMultiMouse multiMouse = PreferredMultiMouse.None;

        private List<TouchDeviceBase> m_touchDevices;
        private TableTouchDevice m_tableTouchDevice;
        private MouseTouchDevice m_mouseTouchDevice;
        private EmulateTouchDevice m_emulateTouchDevice;
        private TouchDeviceBase mMouseInput;

        private System.Windows.Controls.Control m_rootControl;

        private bool m_bIsTouchEnabled = true;
        private bool m_bIsMouseTouchEmulationEnabled = true;

        private bool m_bIsMultiMouseEnabled;
        private bool m_bIsMultiMouseDefined;

        private bool m_flipHorizontalCoords;

        private bool m_supressInputEvents;
        /// <summary>
        /// IDs whose down was swallowed while events were suppressed; the set is emptied only when
        /// suppression is switched off.
        /// </summary>
        private HashSet<int> m_TouchDownEvents;

        public override bool SupressInputEvents
        {
            get
            {
                return m_supressInputEvents;
            }
            set
            {
                m_supressInputEvents = value;
                if (!m_supressInputEvents) //when setting to false, clean up the touch down events
                {
                    m_TouchDownEvents.Clear();
                }
            }
        }

        public InputFrameworkWPF()
        {
            if (multiMouse == PreferredMultiMouse.Undefined)
            {
                multiMouse = PreferredMultiMouse.None;      //MultiMouseTouchDevice is currently broken. Use MouseTouchDevice by default.
            }
            m_TouchDownEvents = new HashSet<int>();
        }

        public override List<TouchDeviceBase> TouchDevices
        {
            get
            {
                return m_touchDevices;
            }
        }

        public override System.Windows.Controls.Control RootControl
        {
            get
            {
                return m_rootControl;
            }
        }

        public override bool IsTouchEnabled
        {
            get
            {
                return m_bIsTouchEnabled;
            }
            set
            {
                // Only the table device follows this flag; the mouse and emulation devices keep
                // their own state.
                if (m_tableTouchDevice != null)
                {
                    m_tableTouchDevice.IsEnabled = value;
                }
                m_bIsTouchEnabled = value;
            }
        }

        public override bool IsMouseTouchEmulationEnabled
        {
            get
            {
                return m_bIsMouseTouchEmulationEnabled;
            }
            set
            {
                // Disabling switches both mouse devices off, whereas enabling turns on just one
                // and leaves the other's state untouched.
                if (value)
                {
                    // Enabling emulation re-enables whichever mouse device is in use.
                    if (m_bIsMultiMouseEnabled && mMouseInput != null)
                    {
                        mMouseInput.IsEnabled = true;    //make sure to set the multiTouch device enable state
                    }
                    else if (m_mouseTouchDevice != null)
                    {
                        m_mouseTouchDevice.IsEnabled = true;       //make sure to set the multiTouch device enable state
                    }
                }
                else
                {
                    if (mMouseInput != null) 
                        mMouseInput.IsEnabled = false;
                    if (m_mouseTouchDevice != null) 
                        m_mouseTouchDevice.IsEnabled = false;
                }
                m_bIsMouseTouchEmulationEnabled = value;
            }
        }

        // do not enable MultiMouse device unless in a borderless fullscreen app
        public override bool IsMultiMouseEnabled
        {
            get
            {
                return m_bIsMultiMouseEnabled;
            }
            set
            {
                // Device states change only while mouse emulation is on; otherwise only the flag
                // is stored, and the emulation setter reads it later.
                if (m_bIsMouseTouchEmulationEnabled)
                {
                    if (value)
                    {
                        Window window = m_rootControl as Window;
                        // Multi-mouse is switched on only for a maximized Window root; for any
                        // other root the flag is still set but no device changes. The plain mouse
                        // device is turned off only when the multi-mouse device handles more than
                        // one touch.
                        if (window != null && WindowState.Maximized == window.WindowState)
                        {
                            if (mMouseInput != null)
                            {
                                mMouseInput.IsEnabled = true;
                                if (m_mouseTouchDevice != null && mMouseInput.MaxTouchCount > 1)
                                {
                                    m_mouseTouchDevice.IsEnabled = false;
                                }
                            }
                        }
                    }
                    else if (mMouseInput != null)
                    {
                        mMouseInput.IsEnabled = false;
                        if (m_mouseTouchDevice != null) 
                            m_mouseTouchDevice.IsEnabled = true;
                    }
                }
                m_bIsMultiMouseEnabled = value;
                // Marks the choice as made, so AttachInputDevices re-applies it instead of picking
                // its own default.
                m_bIsMultiMouseDefined = true;
            }
        }

        public override bool IsFlipHorizontalCoords
        {
            get
            {
                return m_flipHorizontalCoords;
            }

            set
            {
                m_flipHorizontalCoords = value;
            }
        }

        public override void InitializeTouchDevices(System.Windows.Controls.Control rootControl)
        {
            // Starts the contact timer and replaces the device list; the devices themselves are
            // created only in AttachInputDevices.
            ContactTimeController.Instance.StartTimer();
            m_rootControl = rootControl;
            m_touchDevices = new List<TouchDeviceBase>();

            //Attaching to the root window doesn't have availalbe hwnd 
            //make sure we're loaded beforehand
            if (m_rootControl.IsLoaded)
            {
                AttachInputDevices();
            }
            else
            {
                m_rootControl.Loaded += (s, e) =>
                {
                    AttachInputDevices();
                };
            }
        }

        private void AttachInputDevices()
        {
            // A root that is not a Window gets no devices at all, and the list stays empty.
            Window window = m_rootControl as Window;
            if (window != null)
            {
                m_tableTouchDevice = new TableTouchDevice(this);
                m_touchDevices.Add(m_tableTouchDevice);

                // The table and mouse devices are registered with TableManager.TestManager here;
                // the emulation device registers itself in its constructor.
                TableManager.TestManager.AttachTouchDevice(m_tableTouchDevice);

                CreateMultiMouseDevice(window);

                if (mMouseInput == null)    //if multiMouse is null, there must have been an error setting it up.  The mouseTouchDevice should be used.
                {
                    m_mouseTouchDevice = new MouseTouchDevice(this);
                    m_touchDevices.Add(m_mouseTouchDevice);
                    TableManager.TestManager.AttachTouchDevice(m_mouseTouchDevice);
                }

                m_emulateTouchDevice = new EmulateTouchDevice(this);
                m_touchDevices.Add(m_emulateTouchDevice);

                // Right-to-left windows flip horizontal coordinates.
                m_flipHorizontalCoords = window.FlowDirection == FlowDirection.RightToLeft;

                // Re-assigning the stored values runs each setter now that the devices exist, so
                // flags set before attaching reach the new devices; both branches assign the value
                // the field already holds.
                if (m_bIsTouchEnabled)
                {
                    IsTouchEnabled = true;
                }
                else
                {
                    IsTouchEnabled = false;
                }

                if (m_bIsMouseTouchEmulationEnabled)
                {
                    IsMouseTouchEmulationEnabled = true;
                }
                else
                {
                    IsMouseTouchEmulationEnabled = false;
                }

                if (m_bIsMultiMouseDefined)
                {
                    if (IsMultiMouseEnabled)
                    {
                        IsMultiMouseEnabled = true;
                    }
                    else
                    {
                        IsMultiMouseEnabled = false;
                    }
                }
                else
                {
                    // With no earlier choice, multi-mouse is turned on only when the table device
                    // failed to initialize.
                    if (!m_tableTouchDevice.IsInitialized)
                    {
                        IsMultiMouseEnabled = true;
                    }
                }
            }
        }

        // extracted this out so multiMouse can be set from code before initializing
        private void CreateMultiMouseDevice(Window window)
        {
            // create multiMouse device
            switch(multiMouse)
            {
                // Any other value leaves mMouseInput null, which makes AttachInputDevices fall
                // back to MouseTouchDevice.
                case InputFrameworkWPF.PreferredMultiMouse.Emulate:
                    mMouseInput = new MultiMouseEmulateDevice(this);
                    break;
                case InputFrameworkWPF.PreferredMultiMouse.MultiMouse:
                    mMouseInput = new MultiMouseTouchDevice(this);
                    break;
            }

            if (mMouseInput != null)
                m_touchDevices.Add(mMouseInput);
        }

        public override bool RaiseTouchContactEvent(TouchContact touchContact)
        {
            // While suppressed, downs and moves are dropped, and a down's ID is remembered so its
            // up is dropped too. An up whose down came before suppression still goes through.
            // Example: finger 5 goes down, suppression turns on, and finger 5's up is delivered;
            // finger 6 going down while suppressed has its up swallowed.
            if(m_supressInputEvents)
            {
                switch (touchContact.State)
                {
                    case TouchContactState.TouchContactDown:
                        //record that we suppressed a TouchDownEvent so we won't forward the TouchUp event
                        m_TouchDownEvents.Add(touchContact.ID);
                        return false;
                    case TouchContactState.TouchContactUp:
                        if (m_TouchDownEvents.Contains(touchContact.ID))
                        {
                            return false;
                        }
                        else
                        {
                            break;
                        }
                    case TouchContactState.TouchContactMove:
                    default:
                        return false;
                }
            }
            UIElement element = null;
            var root = TableManager.RootControl;

            // Element mode sends to a visible captured element, otherwise to whatever the hit test
            // finds. SubTree hit-tests inside the visible captured element using a position
            // relative to it, and falls back to the captured element when nothing visible is hit.
            switch (touchContact.CaptureMode)
            {
                case TouchContactCaptureMode.None:
                    element = root.InputHitTest(touchContact.Position) as UIElement;
                    break;
                case TouchContactCaptureMode.Element:
                    if (null != touchContact.CapturedElement && touchContact.CapturedElement.IsVisible)
                    {
                        element = touchContact.CapturedElement;
                    }
                    else
                    {
                        element = root.InputHitTest(touchContact.Position) as UIElement;
                    }
                    break;
                case TouchContactCaptureMode.SubTree:
                    if (null != touchContact.CapturedElement && touchContact.CapturedElement.IsVisible)
                    {
                        element = touchContact.CapturedElement.InputHitTest(touchContact.GetPosition(touchContact.CapturedElement)) as UIElement;
                        if (null == element || !element.IsVisible)
                        {
                            element = touchContact.CapturedElement;
                        }
                    }
                    else
                    {
                        element = root.InputHitTest(touchContact.Position) as UIElement;
                    }
                    break;
                default:
                    return false;
            }
            
            // No element under the contact means nothing is raised and false is returned.
            if (null == element)
            {
                return false;
            }

            if (touchContact.IsDragAndDrop)
            {
                return RaiseDragNDropEvent(touchContact, element);
            }
            else
            {
                return RaiseNormalEvent(touchContact, element);
            }
        }

        /// <summary>
        /// Down contacts during drag-and-drop raise nothing, yet every state returns true.
        /// </summary>
        private static bool RaiseDragNDropEvent(TouchContact touchContact, UIElement element)
        {
            switch (touchContact.State)
            {
                case TouchContactState.TouchContactMove:
                    HandleDnDMove(touchContact, element);
                    break;
                case TouchContactState.TouchContactUp:
                    HandleDrop(touchContact, element);
                    break;
            }
            return true;
        }

        private static void HandleDrop(TouchContact touchContact, UIElement element)
        {
            // The preview up is raised first; no bubbling up event is raised on a drop.
            TouchContactEventArgs args = new TouchContactEventArgs(touchContact);
            args.RoutedEvent = TouchInputManager.PreviewTouchContactUpEvent;
            element.RaiseEvent(args);

            DragEventArgs dnd = new DragEventArgs(touchContact.DragAndDropData.DataObject, touchContact.DragAndDropData.Source);

            // first we need to make sure nothing cancels the drop (whether purposefully or accidentally)
            dnd.RoutedEvent = TouchInputManager.TouchPreviewDragEvent;
            element.RaiseEvent(dnd);

            // Only a handled preview-drag leads to TouchDropEvent; the shared args have Handled
            // and Handler reset first so the drop does not start out marked handled. Dropped
            // receives the target's IsDropAccepted, or false when nobody handled the preview.
            if (dnd.Handled)
            {
                // now tell someone that we're actually dropping something
                dnd.RoutedEvent = TouchInputManager.TouchDropEvent;
                dnd.Handled = false;
                dnd.Handler = null;
                element.RaiseEvent(dnd);
                touchContact.DragAndDropData.Dropped(dnd.IsDropAccepted);
            }
            else
            {
                touchContact.DragAndDropData.Dropped(false);
            }

            // Runs on both the accepted and the unhandled path.
            touchContact.EndDragAndDrop();
        }

        private static void HandleDnDMove(TouchContact touchContact, UIElement element)
        {
            // Always raise a PreviewTouchContactMove because we can be captured to something else
            TouchContactEventArgs args = new TouchContactEventArgs(touchContact);
            args.RoutedEvent = TouchInputManager.PreviewTouchContactMoveEvent;
            element.RaiseEvent(args);

            // The handler of the preview-drag event is the current target, compared with the one
            // stored by the previous move.
            UIElement previousElement = touchContact.DragAndDropData.PreviousElement;
            UIElement currentElement = null;

            DragEventArgs dnd = new DragEventArgs(touchContact.DragAndDropData.DataObject, touchContact.DragAndDropData.Source);
            dnd.RoutedEvent = TouchInputManager.TouchPreviewDragEvent;
            element.RaiseEvent(dnd);

            if (dnd.Handled)
            {
                currentElement = dnd.Handler;
            }

            // Same target as on the last move gives DragOver; otherwise DragLeave goes to the old
            // target and DragEnter to the new one, each after resetting Handled and Handler.
            // DragOver and DragEnter are raised at the hit element, while DragLeave starts at the
            // previous target.
            if (previousElement == currentElement && currentElement != null)
            {
                dnd.RoutedEvent = TouchInputManager.TouchDragOverEvent;
                dnd.Handled = false;
                dnd.Handler = null;
                element.RaiseEvent(dnd);
            }
            else
            {
                if (previousElement != null)
                {
                    dnd.RoutedEvent = TouchInputManager.TouchDragLeaveEvent;
                    dnd.Handled = false;
                    dnd.Handler = null;
                    previousElement.RaiseEvent(dnd);
                }

                if (currentElement != null)
                {
                    dnd.RoutedEvent = TouchInputManager.TouchDragEnterEvent;
                    dnd.Handled = false;
                    dnd.Handler = null;
                    element.RaiseEvent(dnd);
                }
            }

            // Null when nothing handled the preview. The feedback below reads Indicator from the
            // args after the last event raised on this move.
            touchContact.DragAndDropData.PreviousElement = currentElement;

            // update the feedback of the drop effect
            touchContact.UpdateDnDFeedback(dnd.Indicator);
        }

        private static bool RaiseNormalEvent(TouchContact touchContact, UIElement element)
        {
            // One args object serves both events, so the bubbling event is raised only when no
            // preview handler set Handled; on up, Release runs even when a handler handled the
            // event.
            TouchContactEventArgs args = new TouchContactEventArgs(touchContact);
            switch (touchContact.State)
            {
                case TouchContactState.TouchContactDown:
                    {
                        args.RoutedEvent = TouchInputManager.PreviewTouchContactDownEvent;
                        element.RaiseEvent(args);
                        if (!args.Handled)
                        {
                            args.RoutedEvent = TouchInputManager.TouchContactDownEvent;
                            element.RaiseEvent(args);
                        }
                    }
                    break;
                case TouchContactState.TouchContactMove:
                    {
                        args.RoutedEvent = TouchInputManager.PreviewTouchContactMoveEvent;
                        element.RaiseEvent(args);
                        if (!args.Handled)
                        {
                            args.RoutedEvent = TouchInputManager.TouchContactMoveEvent;
                            element.RaiseEvent(args);
                        }
                    }
                    break;
                case TouchContactState.TouchContactUp:
                    {
                        args.RoutedEvent = TouchInputManager.PreviewTouchContactUpEvent;
                        element.RaiseEvent(args);
                        if (!args.Handled)
                        {
                            args.RoutedEvent = TouchInputManager.TouchContactUpEvent;
                            element.RaiseEvent(args);
                        }
                        touchContact.Release();
                    }
                    break;
                // Any other state raises nothing and reports false.
                default:
                    return false;
            }
            return true;
        }
    }
}
