using System.Windows.Threading;
using System.Collections.ObjectModel;

namespace mivaVel.Input
{
    /// <summary>
    /// This is our input device base class. Base implementations of TouchDevice derive from it.
    /// </summary>
    public abstract class TouchDeviceBase
    {
        public delegate void DeviceInput(TouchContact record);

        public event DeviceInput OnDeviceInput;
        protected InputFrameworkBase m_framework;

        /// <summary>
        /// The framework must not be null, because RaiseTouchContactEvent passes every contact to
        /// it.
        /// </summary>
        public TouchDeviceBase(InputFrameworkBase framework)
        {
            m_framework = framework;
        }

        /// <summary>
        /// Retrieves the TouchContact points of a TouchDevice. Although typically this will be a very small
        /// set of points, on some platforms a TouchDevice has an uncapped number of points and this call will
        /// be potentially more expensive as a result.
        /// </summary>
        public abstract System.Collections.ObjectModel.ReadOnlyCollection<TouchContact> TouchContacts
        {
            get;
        }

        public abstract bool IsInitialized
        {
            get;
        }
        
        public abstract bool IsEnabled
        {
            get;
            set;
        }
        
        
        /// <summary>
        /// Retrieves the maximum number of contacts stored for this device. If the number of contacts exceeds the maximum,
        /// TouchContactAdded is not sent until some other touch contacts are removed. 0 is returned if an
        /// unbounded number of contacts are stored.
        /// </summary>
        public abstract int MaxTouchCount
        {
            get;
        }
        
        /// <summary>
        /// Protected method. Raises a public TouchContact event for the TouchDevice.
        /// </summary>
        /// <param name="touchContact">TouchContact that was dispatched.</param>
        protected bool RaiseTouchContactEvent(TouchContact touchContact)
        {
            // Listeners only receive Down, Move and Up. Contacts in any other state still reach
            // the framework below.
            if (this.OnDeviceInput != null)
            {
                switch (touchContact.State)
                {
                    case TouchContactState.TouchContactDown:
                    case TouchContactState.TouchContactMove:
                    case TouchContactState.TouchContactUp:
                        OnDeviceInput(touchContact);
                        break;

                    default:

                        break;
                }
            }

            // The framework is called whether or not anyone listens, and this method returns its
            // result.
            return m_framework.RaiseTouchContactEvent(touchContact);
        }
    }
}
