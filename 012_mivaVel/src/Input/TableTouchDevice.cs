using System;
using System.Windows;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using mivaVel.Table;
using mivaVel.Table.Utilities;


namespace mivaVel.Input
{
    /// <summary>
    /// This class gives us the tables Touch Device.
    /// </summary>
    internal sealed partial class TableTouchDevice : TouchDeviceBase
    {
        /// <summary>
        /// The nm distance between old and new positions allowed before the point moves.
        /// </summary>
        const double STABILITY_THRESOLD = 10;

        /// <summary>
        /// Maintains whether the touch device has been successfully initialized or not.
        /// </summary>
        private bool m_bIsInitialized = false;

        #region Constants
        /// <summary>
        /// The number of ms between each complete SBSDK loop.
        /// </summary>
        private const int SBSDK_TIMEOUT = 30;
        #endregion

        /// <summary>
        /// A static reference to the SBSDK base class. This should never be null.
        /// </summary>
        private static SBSDKComWrapperLib.ISBSDKBaseClass2_4 m_sbsdk = null;

        /// <summary>
        /// The SBSDK event events. This allows us to handle SBSDKBaseClass2_4 events.
        /// </summary>
        static SBSDKComWrapperLib._ISBSDKBaseClass2_4Events_Event m_sbsdkEvents = null;
        
        /// <summary>
        /// The TouchContacts which are maintained in this device.
        /// </summary>
        private Dictionary<int, TouchContact> m_touchContacts = new Dictionary<int, TouchContact>();

        /// <summary>
        /// The touch contacts which are in an TouchContactUp state.
        /// </summary>
        private List<TouchContact> m_touchUpContacts = new List<TouchContact>();

        /// <summary>
        /// This variable determines if TouchEvents are going to be dispatched or not.
        /// </summary>
        private Boolean m_bIsEnabled = true;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="framework">The InputFramework being used for this device.</param>
        public TableTouchDevice(InputFrameworkBase framework) : base(framework)
        {
            // RootControl must be a Window, because the as cast gives null otherwise and IsLoaded
            // then throws. If the window is not loaded yet, initialization waits for its Loaded
            // event.
            Window rootWindow = TableManager.RootControl as Window;

            if (rootWindow.IsLoaded == true)
            {
                // m_sbsdk is static, so initialization runs only while it is still null.
                if (m_sbsdk == null)
                    this.m_bIsInitialized = InitializeSBSDK();
            }
            else
                rootWindow.Loaded += Window_Loaded;
        }

        /// <summary>
        /// Retrieves the TouchContact points of a TouchDevice. Although typically this will be a very small
        /// set of points, on some platforms a TouchDevice has an uncapped number of points and this call will
        /// be potentially more expensive as a result.
        /// </summary>
        public override ReadOnlyCollection<TouchContact> TouchContacts
        {
            get
            {
                // Returns a copy, so callers can keep or enumerate it while contacts change.
                List<TouchContact> contacts = new List<TouchContact>(m_touchContacts.Count);

                foreach (TouchContact contact in m_touchContacts.Values)
                {
                    contacts.Add(contact);
                }

                return contacts.AsReadOnly();
            }
        }

        /// <returns>Whether the table touch device has been properly initialized and is functioning.</returns>
        public override bool IsInitialized
        {
            get { return this.m_bIsInitialized; }
        }

        /// <summary>
        /// Gets or sets whether this device is enabled or not. If it is false, no TouchContact events 
        /// will be received. This overrides the enable behavior in both the component and the input framework.
        /// </summary>
        public override Boolean IsEnabled
        {
            get
            {
                return m_bIsEnabled;
            }
            set
            {
                // Clears state only on a change from disabled to enabled. While disabled,
                // OnMultiPointContact never updates the contacts, so the ones left from before
                // would be stale.
                if (m_bIsEnabled == false
                    && m_bIsEnabled != value)
                {
                    // We're resetting low-level state
                    m_touchContacts.Clear();
                    m_touchUpContacts.Clear();
                }

                m_bIsEnabled = value;
            }
        }

        /// <summary>
        /// Parses the new device events and calls methods to create appropriately merged 
        /// (i.e. possibly ignoring low-level driver renaming) device events.
        /// </summary>
        /// <param name="numContacts">The number of contacts.</param>
        private void OnMultiPointContact(int numContacts)
        {
            // Read once, so every contact touched in this call gets the same timestamp.
            long currentTime = ContactTimeController.Instance.GetCurrentTime();

            lock (this)
            {
                // Returns before changing any state, so tracked contacts stay as they were while
                // disabled.
                if (this.m_bIsEnabled == false)
                    return;

                // Contacts reported Up in the previous call are removed now and their IDs freed.
                // This way each Up event is raised once before the contact disappears.
                foreach (TouchContact contact in m_touchUpContacts)
                {
                    m_touchContacts.Remove(contact.ID);

                    DeviceIDManager.Instance.DeleteID(contact.ID);
                }

                // Every tracked contact starts this call as Undetermined. Any contact the driver
                // loop below does not match is turned into Up after it.
                foreach (TouchContact contact in m_touchContacts.Values)
                {
                    contact.State = TouchContactState.TouchContactUndetermined;
                }
                m_touchUpContacts.Clear();

                // With zero contacts, every tracked contact goes Up in this call.
                if (numContacts > 0)
                {
                    for (int i = 0; i < numContacts; ++i)
                    {
                        int pnStatus = 0,
                            pnDeviceId = 0,
                            pnId = 0;
                        
                        SBSDKComWrapperLib._SBCSDK_CONTACT_STATE peState = SBSDKComWrapperLib._SBCSDK_CONTACT_STATE._SBCSDK_CONTACT_STATE_NONE;
                        float x=0, 
                              y=0,
                              pnVelocityX = 0, 
                              pnVelocityY = 0, 
                              pnAxisAlignedSizeCX = 0, 
                              pnAxisAlignedSizeCY = 0, 
                              pnAngle = 0, 
                              pnIntensity = 0, 
                              pnSizeCX = 0, 
                              pnSizeCY = 0;

                        m_sbsdk.SBSDKGetContactData(i,
                                                    ref pnStatus,
                                                    ref peState,
                                                    ref pnDeviceId,
                                                    ref pnId,
                                                    ref x,
                                                    ref y,
                                                    ref pnVelocityX,
                                                    ref pnVelocityY,
                                                    ref pnAxisAlignedSizeCX,
                                                    ref pnAxisAlignedSizeCY,
                                                    ref pnAngle,
                                                    ref pnIntensity,
                                                    ref pnSizeCX,
                                                    ref pnSizeCY);
                        
                        // A skipped reading leaves its contact Undetermined, so that contact is
                        // reported Up.
                        if (peState == SBSDKComWrapperLib._SBCSDK_CONTACT_STATE._SBCSDK_CONTACT_STATE_EXTEND)
                        {
                            // Ignore false TabletPC readings
                            continue;
                        }

                        // Mirrors x across the root control's width and the angle around 90. On a
                        // width of 1920, x 100 becomes 1820 and an angle of 30 becomes 150.
                        if (m_framework.IsFlipHorizontalCoords)
                        {
                            x = (float)(TableManager.RootControl.ActualWidth - x);
                            pnAngle = 180 - pnAngle;
                        }
                        


                        // A driver ID counts as known only when it is mapped and the mapped
                        // contact is still tracked. Otherwise the contact gets a new ID and is
                        // reported Down.
                        if (DeviceIDManager.Instance.DoesIDExist(pnId)
                            && m_touchContacts.ContainsKey(DeviceIDManager.Instance.GetID(pnId)))
                        {
                            // We have an existing ID for this contact, so we're updating
                            TouchContact existingContact = m_touchContacts[DeviceIDManager.Instance.GetID(pnId)];

                            double deltaX = existingContact.Position.X - x;
                            double deltaY = existingContact.Position.Y - y;
                            double distanceBetweenPoints = deltaX * deltaX + deltaY * deltaY;
                            // The squared offset scaled by 1000 over the screen width. A move of 3
                            // by 4 gives 25, and on a width of 1920 that is about 13, which is
                            // above the threshold.
                            double perspectiveNm = (distanceBetweenPoints * 1000) / Display.GetScreenWidth();

                            // Below the threshold the position stays put. Above it the position
                            // moves halfway to the reading, so 100 with a reading of 120 gives
                            // 110.
                            if (perspectiveNm > STABILITY_THRESOLD)
                            {
                                // the movement is greater than the allowed jitter, so reflect it
                                existingContact.Position = new Point((x + existingContact.Position.X) / 2,
                                                                     (y + existingContact.Position.Y) / 2);
                            }

                            // Intensity and angle are averaged with the previous value. Velocity
                            // and axis-aligned size take the new reading as is.
                            existingContact.Intensity = (pnIntensity + existingContact.Intensity) / 2;
                            existingContact.Angle = (pnAngle + existingContact.Angle) / 2;
                            existingContact.Velocity = new Point(pnVelocityX, pnVelocityY);
                            // The new reading counts one third, so a width of 30 with a reading of
                            // 60 gives 40.
                            existingContact.Size = new Size((pnSizeCX + 2 * existingContact.Size.Width) / 3,
                                                            (pnSizeCY + 2 * existingContact.Size.Height) / 3);
                            existingContact.AxisAlignedSize = new Size(pnAxisAlignedSizeCX, pnAxisAlignedSizeCY);
                            existingContact.State = TouchContactState.TouchContactMove;
                            existingContact.TimeStampTicks = currentTime;
                        }
                        else
                        {
                            // This is a new contact in the system, so we need a new ID for it
                            int newID = DeviceIDManager.Instance.AssignID(pnId);

                            TouchContact touchContact = new TouchContact(this, newID);
                            touchContact.Intensity = pnIntensity;
                            touchContact.Angle = pnAngle;
                            touchContact.Position = new Point(x, y);
                            touchContact.Velocity = new Point(pnVelocityX, pnVelocityY);

                            touchContact.Size = new Size(pnSizeCX, pnSizeCY);
                            touchContact.AxisAlignedSize = new Size(pnAxisAlignedSizeCX, pnAxisAlignedSizeCY);
                            touchContact.State = TouchContactState.TouchContactDown;
                            touchContact.TimeStampTicks = currentTime;

                            m_touchContacts.Add(newID, touchContact);
                        }
                    }
                }

                // Raises an event for every tracked contact on every call, including unchanged
                // ones, which are reported as Move.
                foreach (TouchContact contact in m_touchContacts.Values)
                {
                    if (contact.State == TouchContactState.TouchContactUndetermined)
                    {
                        // Up contacts stay in the dictionary until the next call removes them.
                        contact.State = TouchContactState.TouchContactUp;
                        contact.TimeStampTicks = currentTime;
                        m_touchUpContacts.Add(contact);
                    }

                    RaiseTouchContactEvent(contact);
                }
            } // Lock
        }


        #region SBSDK Implementation
        /// <summary>
        /// Called when the touch surface's window is initially loaded.
        /// </summary>
        /// <param name="sender">The object which sent the event.</param>
        /// <param name="e">The arguments for this event.</param>
        /// <remarks>
        /// Initializes the SBSDK.
        /// </remarks>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Same static guard as in the constructor.
            if (m_sbsdk == null)
                this.m_bIsInitialized = InitializeSBSDK();
        }
        #endregion

        #region Unused TouchDevice methods
        /// <summary>
        /// Retrieves the maximum number of contacts stored for this device. If the number of contacts exceeds the maximum,
        /// TouchContactAdded is not sent until some other touch contacts are removed. 0 is returned if an
        /// unbounded number of contacts are stored.
        /// </summary>
        public override int MaxTouchCount
        {
            // A fixed value. This class itself does not limit how many contacts it tracks.
            get { return 999; }
        }
        #endregion
    }
}
