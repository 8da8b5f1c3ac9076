using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace mivaVel.Input
{
    /// <summary>
    /// Base of the input frameworks behind TouchInputManager: owns the touch devices and routes
    /// their contacts; the contact queries work over the devices' own contact lists.
    /// </summary>
    public abstract class InputFrameworkBase
    {
        public abstract bool SupressInputEvents { get; set; }

        public abstract List<TouchDeviceBase> TouchDevices { get; }

        public abstract System.Windows.Controls.Control RootControl { get; }

        public abstract bool IsTouchEnabled { get; set; }

        public abstract bool IsMouseTouchEmulationEnabled { get; set; }

        public abstract bool IsMultiMouseEnabled { get; set; }

        public abstract bool IsFlipHorizontalCoords { get; set; }

        public abstract void InitializeTouchDevices(System.Windows.Controls.Control rootControl);

        public abstract bool RaiseTouchContactEvent(TouchContact touchContact);

        /// <summary>
        /// Every current contact of every device, in device order; empty before the devices exist.
        /// </summary>
        public virtual ReadOnlyCollection<TouchContact> GetAllTouchContacts()
        {
            List<TouchContact> contacts = new List<TouchContact>();
            if (TouchDevices != null)
            {
                foreach (TouchDeviceBase device in TouchDevices)
                {
                    contacts.AddRange(device.TouchContacts);
                }
            }
            return contacts.AsReadOnly();
        }

        public virtual ReadOnlyCollection<TouchContact> GetTouchContactsCaptured(UIElement element)
        {
            return GetAllTouchContacts().Where(contact => contact.CapturedElement == element).ToList().AsReadOnly();
        }

        public virtual void ReleaseAllTouchContacts()
        {
            foreach (TouchContact contact in GetAllTouchContacts())
            {
                contact.Release();
            }
        }
    }
}
