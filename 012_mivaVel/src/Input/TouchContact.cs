using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using mivaVel.Controls;
using mivaVel.Input.DragAndDrop;
using mivaVel.Table;

namespace mivaVel.Input
{
    public class TouchContact
    {
        private TouchDeviceBase m_touchDevice;
        private int m_iID;
        private long m_timeStampTicks;
        private double m_dIntensity;
        private double m_dAngle;
        private Point m_position;
        private Point m_velocity;
        private Size m_size;
        private Size m_axisAlignedSize;
        private TouchContactState m_state;
        private UIElement m_capturedElement;
        private TouchContactCaptureMode m_captureMode;
        private DragAndDropData m_dndData;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="touchDevice">Touch Device associated with contact</param>
        /// <param name="id">ID of the contact</param>
        public TouchContact(TouchDeviceBase touchDevice, int id)
        {
            m_touchDevice = touchDevice;
            m_iID = id;
            m_dIntensity = 0;
            m_dAngle = 0;
            m_position = new Point();
            m_velocity = new Point();
            m_size = new Size();
            m_axisAlignedSize = new Size();
            m_state = TouchContactState.TouchContactUndetermined;
            m_capturedElement = null;
            m_captureMode = TouchContactCaptureMode.None;
            m_timeStampTicks = 0;
            m_dndData = null;
        }

        /// <summary>
        /// Gets the Touch Device object associated with this contact
        /// </summary>
        public TouchDeviceBase TouchDevice
        {
            get
            {
                return m_touchDevice;
            }
        }

        /// <summary>
        /// Gets the ID associated with this contact
        /// </summary>
        public int ID
        {
            get
            {
                return m_iID;
            }
        }

        /// <summary>
        /// Gets or sets a double indicating intensity of the touch contact
        /// </summary>
        public double Intensity
        {
            get
            {
                return m_dIntensity;
            }
            set
            {
                m_dIntensity = value;
            }
        }

        /// <summary>
        /// Gets or sets a double indicating angle of the touch contact
        /// </summary>
        public double Angle
        {
            get
            {
                return m_dAngle;
            }
            set
            {
                m_dAngle = value;
            }
        }

        /// <summary>
        /// Gets or sets a point indicating the position of the touch contact
        /// in table coordinates
        /// </summary>
        public Point Position
        {
            get
            {
                return m_position;
            }
            set
            {
                m_position = value;
            }
        }

        /// <summary>
        /// Gets or sets a point indicating the velocity of the touch contact
        /// in table coordinates
        /// </summary>
        public Point Velocity
        {
            get
            {
                return m_velocity;
            }
            set
            {
                m_velocity = value;
            }
        }

        /// <summary>
        /// Gets or sets the Size of the touch contact
        /// </summary>
        public Size Size
        {
            get
            {
                return m_size;
            }
            set
            {
                m_size = value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the contact is for drag-and-drop functionality
        /// </summary>
        public bool IsDragAndDrop
        {
            get
            {
                return m_dndData != null;
            }
        }

        /// <summary>
        /// Gets DragAndDropData associated with the touch contact, if
        /// IsDragAndDrop returns true
        /// </summary>
        public DragAndDropData DragAndDropData
        {
            get
            {
                return m_dndData;
            }
        }

        /// <summary>
        /// Gets or sets the size of the touch contact as measured
        /// in table coordinates in aligned to the X,Y axis
        /// </summary>
        public Size AxisAlignedSize
        {
            get
            {
                return m_axisAlignedSize;
            }
            set
            {
                m_axisAlignedSize = value;
            }
        }

        /// <summary>
        /// Gets or sets a variable indicating the state of the touch contact
        /// </summary>
        public TouchContactState State
        {
            get
            {
                return m_state;
            }
            set
            {
                m_state = value;
            }
        }

        /// <summary>
        /// Gets the element which captured the touch contact
        /// </summary>
        public UIElement CapturedElement
        {
            get
            {
                return m_capturedElement;
            }
        }

        /// <summary>
        /// Gets the capture mode of the touch contact
        /// </summary>
        public TouchContactCaptureMode CaptureMode
        {
            get
            {
                return m_captureMode;
            }
        }

        /// <summary>
        /// Gets or sets the time stamp of the touch contact in ticks
        /// </summary>
        public long TimeStampTicks
        {
            get
            {
                return m_timeStampTicks;
            }
            set
            {
                m_timeStampTicks = value;
            }
        }

        /// <summary>
        /// Attributes the given uielement as capturing the touch contact
        /// </summary>
        /// <param name="element">element to capture the touch contact</param>
        /// <returns>Whether the touch contact was captured by the given element</returns>
        public bool Capture(UIElement element)
        {
            // Only capture the touch contact if it meets the following criteria
            // It is not already captured
            // It is currently down
            // It will stay down (it has not been released yet)
            if (m_capturedElement == null &&
                m_state != TouchContactState.TouchContactUndetermined &&
                TouchContactState.TouchContactUp != m_state)
            {
                m_capturedElement = element;

                m_captureMode = TouchContactCaptureMode.Element;

                // Fire the touch contact captured event
                m_capturedElement.RaiseEvent(new TouchContactEventArgs(TouchInputManager.TouchContactCapturedEvent, this));

                return true;
            }
            else
            {
                return false;
            }
        }

        public bool Capture(UIElement element , TouchContactCaptureMode captureMode)
        {
            // Only capture the touch contact if it meets the following criteria
            // It is not already captured
            // It is currently down
            // It will stay down (it has not been released yet)
            if (m_capturedElement == null &&
                m_state != TouchContactState.TouchContactUndetermined &&
                TouchContactState.TouchContactUp != m_state)
            {
                m_capturedElement = element;

                m_captureMode = captureMode;

                // Fire the touch contact captured event
                m_capturedElement.RaiseEvent(new TouchContactEventArgs(TouchInputManager.TouchContactCapturedEvent, this));

                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Release captured focus from a touch contact
        /// </summary>
        public void Release()
        {
            // The drag-and-drop operation is ended even when nothing was captured, so Release
            // always removes any feedback.
            m_captureMode = TouchContactCaptureMode.None;

            if (m_capturedElement != null)
            {
                m_capturedElement.RaiseEvent(new TouchContactEventArgs(TouchInputManager.TouchContactCaptureLostEvent, this));
                m_capturedElement = null;
            }

            // Expire drag and drop operation
            EndDragAndDrop();
        }

        /// <summary>
        /// Gets the position of the contact relative to a given ui element
        /// </summary>
        /// <param name="relativeTo">element to which to translate the coordinates</param>
        /// <returns>Translated point on success, point will 0, 0 if the transform fails</returns>
        public Point GetPosition(UIElement relativeTo)
        {
           // Position is stored in the root control's coordinates and translated to the target
           // element.
           return TableManager.RootControl.TranslatePoint(m_position, relativeTo);
        }

        /// <summary>
        /// Starts a DragAndDrop operation using this TouchContact
        /// </summary>
        /// <param name="source">source of the DragAndDropData</param>
        /// <param name="data">data to use in the DragAndDropData</param>
        /// <param name="type">data type in use for DragAndDropData</param>
        /// <param name="feedback">feedback to show while the operation is active</param>
        public void StartDragAndDrop(DependencyObject source, object data, Type type, FrameworkElement feedback)
        {
            // Starting a drag drops any element capture without raising the capture-lost event.
            m_dndData = new DragAndDropData(source, new DataObject(type, data), feedback);

            m_captureMode = TouchContactCaptureMode.None;
            m_capturedElement = null;

            if (DragAndDropData.Feedback != null)
            {
                // Ensure the object has a Translate transform for setting position
                TranslateTransform moveFeedback = new TranslateTransform();
                // The feedback's RenderTransform is replaced, so any transform the caller had set
                // on it is lost.
                DragAndDropData.Feedback.RenderTransform = moveFeedback;

                // Add the Feedback to the TouchEffectCanvas to ensure we see it regardless of the targeted visual
                TouchEffectCanvas.Instance.Children.Add(DragAndDropData.Feedback);
            }

            // Places the feedback at the contact right away, so it does not first appear at 0,0.
            UpdateDnDFeedback(DragAndDropData.IndicatorMode.None);
        }

        /// <summary>
        /// Ends a DragAndDrop operation, if one is currently active
        /// </summary>
        public void EndDragAndDrop()
        {
            if (IsDragAndDrop && DragAndDropData.Feedback != null)
            {
                TouchEffectCanvas.Instance.Children.Remove(DragAndDropData.Feedback);
            }

            // The data is cleared after the feedback is removed, because the removal reads the
            // feedback through it.
            m_dndData = null;
        }
        
        /// <summary>
        /// Update the DragAndDropData's feedback to a specific indicator and position based on the current 
        /// touch contact
        /// </summary>
        /// <param name="indicator">indicator to set</param>
        public void UpdateDnDFeedback(DragAndDropData.IndicatorMode indicator)
        {
            // Assumes a drag is active; DragAndDropData is null otherwise.
            if (DragAndDropData.Feedback != null)
            {
                // Use position to move feedback around
                TranslateTransform moveFeedback = DragAndDropData.Feedback.RenderTransform as TranslateTransform;

                Point p = GetPosition(TouchEffectCanvas.Instance);
                moveFeedback.X = p.X;
                if (!double.IsNaN(DragAndDropData.Feedback.Width))
                {
                    // Centres the feedback on the contact; for example, a width of 40 at x=100
                    // puts its left edge at 80. An auto (NaN) size leaves that axis uncentred.
                    moveFeedback.X -= DragAndDropData.Feedback.Width / 2;
                }
                moveFeedback.Y = p.Y;
                if (!double.IsNaN(DragAndDropData.Feedback.Height))
                {
                    moveFeedback.Y -= DragAndDropData.Feedback.Height / 2;
                }
            }

            if (DragAndDropData.Indicators != null)
            {
                DragAndDropData.Indicators.Indicator = indicator;
            }
        }
    }

 }
