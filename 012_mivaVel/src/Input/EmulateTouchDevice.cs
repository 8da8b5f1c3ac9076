/*
 * A touch device driven from code. Callers pass TouchContact snapshots to EmulateContact, which
 * maps each caller ID to a device-owned contact, copies the snapshot into it and raises it through
 * the input framework. The constructor registers the device with TableManager.TestManager. A lock
 * on the instance guards the contact map, while the copying and raising happen outside that lock.
 */
using System.Collections.Generic;
using mivaVel.Table;
using System.Collections.ObjectModel;

namespace mivaVel.Input
{
    public sealed class EmulateTouchDevice : TouchDeviceBase
    {
        private bool m_bIsInitialized = false;
        /// <summary>
        /// Keyed by the caller's contact ID; the stored contacts carry IDs from DeviceIDManager, so
        /// the two IDs differ.
        /// </summary>
        private Dictionary<int, TouchContact> m_TouchContacts = new Dictionary<int, TouchContact>();
        private bool m_bIsEnabled = true;   //Always enabled by default for emulation, prevents weird behavior when emulating in code at the same time as actual touch

        public EmulateTouchDevice(InputFrameworkBase framework)
            : base(framework)
        {
            m_bIsInitialized = true;
            TableManager.TestManager.SetEmulateTouchDevice(this);
        }

        public override ReadOnlyCollection<TouchContact> TouchContacts 
        {   
            get
            {
                lock (this)
                {
                    // Returns a copy, so contacts emulated later do not change a list that was
                    // already handed out.
                    var toReturn = new List<TouchContact>(m_TouchContacts.Count);
                    foreach (var contact in m_TouchContacts.Values) toReturn.Add(contact);
                    return toReturn.AsReadOnly();
                }
            }
        }

        public override bool IsInitialized
        {
            get
            {
                return m_bIsInitialized;
            }
        }

        public override bool IsEnabled
        {
            get
            {
                return m_bIsEnabled;
            }
            set
            {
                if (!m_bIsEnabled && m_bIsEnabled != value)
                {
                    m_TouchContacts.Clear();    // in the case that events are emulated but not ups, erase stored contacts if it was previously disabled
                }

                m_bIsEnabled = value;
            }
        }

        //Call this from code to emulate touches
        public void EmulateContact(TouchContact src)
        {
            TouchContact touchContact;
            lock (this)
            {
                if (m_TouchContacts.ContainsKey(src.ID)) 
                    touchContact = m_TouchContacts[src.ID];
                else
                {
                    // The first call with a caller ID allocates a fresh device ID; later calls
                    // with the same caller ID reuse this contact.
                    touchContact = new TouchContact(this, DeviceIDManager.Instance.AssignID());
                    m_TouchContacts.Add(src.ID, touchContact);
                }
            }

            touchContact.TimeStampTicks = src.TimeStampTicks;
            touchContact.State = src.State;
            touchContact.Position = src.Position;
            touchContact.Velocity = src.Velocity;
            touchContact.Size = src.Size;
            touchContact.Angle = src.Angle;
            touchContact.Intensity = src.Intensity;
            touchContact.AxisAlignedSize = src.AxisAlignedSize;
            RaiseTouchContactEvent(touchContact);

            // On up, the mapping and the allocated ID are released after the event is raised, so
            // an up for an unknown ID creates, raises and removes a contact in a single call.
            if (touchContact.State == TouchContactState.TouchContactUp)
            {
                lock (this)
                {
                    m_TouchContacts.Remove(src.ID);
                }
                DeviceIDManager.Instance.DeleteID(touchContact.ID);
            }
        }

        public override int MaxTouchCount { get { return 999; } }
    }
}
