/*
 * Turns several physical mice into separate touch contacts, using raw input captured by an
 * InputSink control. The constructor loads up to ten cursor images and builds a handle-to-Mouse
 * map. Only when that map has more than the default entry does it hide the system cursor, hook raw
 * input and enable itself. Each raw event updates the matching Mouse's position, then creates or
 * looks up a TouchContact through DeviceIDManager's mouse-ID to contact-ID mapping and raises
 * down, move or up events. The contact list is shared between the event handler, FindTouch and the
 * TouchContacts property. Dispose, also called when the root window closes, releases capture and
 * shows the system cursor again.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using mivaVel.Input.RawInput;
using Mouse = mivaVel.Input.RawInput.Mouse;
using System.Windows;
using Extensions = mivaVel.Extensions.Extensions;
using System.Windows.Media.Animation;
using Table = mivaVel.Table;
using System.Windows.Media;
using System.Windows.Input;
using Drawing = System.Drawing;
using Forms = System.Windows.Forms;
using System.IO;
using mivaVel.Resources.Images;

namespace mivaVel.Input
{
    public class MultiMouseTouchDevice : TouchDeviceBase, IDisposable
    {
        private bool m_bEnabled = false;

        private InputSink               mControl;
        private Dictionary<IntPtr, Mouse> aMiceMap;
        private Forms.Cursor[]          mouseCursors;
        private Drawing.Graphics        gr;

        private List<TouchContact>      mTouchContacts;
        private Drawing.Point           mSnapPosition;
        private Boolean                 bUsable;

        private double m_dScreenWidth;
        private double m_dScreenHeight;
        private Rect m_rAllScreens = new Rect();

        public MultiMouseTouchDevice(InputFrameworkBase framework)
            : base(framework)
        {
            // Closing the root window disposes the device, which restores the system cursor.
            Window window = Table.TableManager.RootControl as System.Windows.Window;
            window.Closed += m_RootControl_Closed;

            string[] mouseCursorPaths = new string[]{
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Resources\Images\Input\Cursor1.cur"),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Resources\Images\Input\Cursor2.cur"),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Resources\Images\Input\Cursor3.cur"),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Resources\Images\Input\Cursor4.cur"),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Resources\Images\Input\Cursor5.cur"),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Resources\Images\Input\Cursor6.cur"),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Resources\Images\Input\Cursor7.cur"),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Resources\Images\Input\Cursor8.cur"),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Resources\Images\Input\Cursor9.cur"),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Resources\Images\Input\Cursor10.cur"),
            };
            mouseCursors = new Forms.Cursor[mouseCursorPaths.Length];
            LocatorClass l = new LocatorClass();
            for (int i = 0; i < mouseCursorPaths.Length; i++)
            {
                // A missing cursor file falls back to the standard hand cursor, so every slot of
                // the array is filled.
                if (File.Exists(mouseCursorPaths[i]))
                {
                    mouseCursors[i] = new System.Windows.Forms.Cursor(mouseCursorPaths[i]);
                }
                else
                {
                    mouseCursors[i] = Forms.Cursors.Hand;
                }
            }

            mTouchContacts = new List<TouchContact>();
            AcquireMiceInfo();
            // AcquireMiceInfo always adds the zero-handle entry, so a count above one means at
            // least one device passed its filter.
            if (aMiceMap.Count > 1)
            {
                bUsable = true;
                mControl = new InputSink();
                gr = mControl.CreateGraphics();
                mControl.Capture = true;
                mControl.CausesValidation = false;
                mControl.mouseInput += mControl_mouseInput;

                mSnapPosition = new Drawing.Point();
                // Half the virtual screen, e.g. 3840 x 1080 gives (1920, 540).
                mSnapPosition.X = Forms.SystemInformation.VirtualScreen.Width / 2;
                mSnapPosition.Y = Forms.SystemInformation.VirtualScreen.Height / 2;

                // The system cursor stays hidden until Dispose, because each mouse draws its own
                // cursor instead.
                Aux.ShowCursor(false);
                IsEnabled = true;
            }
            else
            {
                IsEnabled = false;
                bUsable = false;
            }
        }

        void mControl_mouseInput(object sender, InputSink.RawInputMouseEventArgs args)
        {
            // While disabled, every raw event is dropped before any Mouse state changes.
            if (IsEnabled == false)
                return;

            TouchContact contact = null;
            // Events from handles that are not in the map are ignored.
            if (!aMiceMap.ContainsKey(args.hMouse))
                return;
            Mouse SaMouse = aMiceMap[args.hMouse];

            RawMouseFlags flag = (RawMouseFlags)args.data.usFlags;
            // Absolute raw-input coordinates are normalized to 0-65535 and are scaled to pixels
            // below.
            if ((RawMouseFlags.MoveAbsolute & flag) == RawMouseFlags.MoveAbsolute)
            {
                if ((RawMouseFlags.VirtualDesktop & flag) == RawMouseFlags.VirtualDesktop)
                {
                    // The union of all screen bounds is computed on the first virtual-desktop
                    // event only and reused while its width is nonzero.
                    if (m_rAllScreens.Width == 0)
                    {
                        foreach (Forms.Screen screen in Forms.Screen.AllScreens)
                        {
                            Drawing.Rectangle rect = screen.Bounds;
                            Rect wpfRect = new Rect(rect.Left, rect.Top, rect.Width, rect.Height);
                            m_rAllScreens.Union(wpfRect);
                        }
                    }

                    // E.g. a union 3840 wide starting at 0 and args.X = 32768 gives 0 + 3840 *
                    // 32768 / 65536 = 1920.
                    SaMouse.SetPosition((int)(m_rAllScreens.Left + m_rAllScreens.Width * args.X / 65536.0),
                                        (int)(m_rAllScreens.Top + m_rAllScreens.Height * args.Y / 65536.0));
                }
                else
                {
                    // Primary screen size is read once and then cached in the two fields.
                    if (m_dScreenWidth == 0)
                    {
                        m_dScreenWidth = SystemParameters.PrimaryScreenWidth;
                        m_dScreenHeight = SystemParameters.PrimaryScreenHeight;
                    }

                    SaMouse.SetPosition((int)(m_dScreenWidth * args.X / 65536.0),
                                        (int)(m_dScreenHeight * args.Y / 65536.0));
                }
            }
            else if (flag == RawMouseFlags.MoveRelative)
            {
                SaMouse.MoveBy(args.X, args.Y);
            }

            // FindTouch returns null when this mouse has no contact in the list; a contact built
            // in that case is added to the list only further down.
            contact = FindTouch(SaMouse.ID);
            bool existing = true;
            if (contact == null)
            {
                existing = false;
                contact = new TouchContact(this, SaMouse.ID);
                contact.Intensity = SaMouse.Intensity;                
                
                contact.Size = SaMouse.TouchSize;                
                contact.AxisAlignedSize = SaMouse.TouchSize;
            }
            contact.Position = new System.Windows.Point( SaMouse.Position.X, SaMouse.Position.Y);
            // The real system cursor follows whichever mouse sent the latest event.
            Aux.SetCursorPos(SaMouse.Position.X, SaMouse.Position.Y);

            if (args.IsLButtonDown)
            {
                // A press always builds a new contact whose ID comes from DeviceIDManager's
                // mapping of this mouse's ID; later FindTouch calls locate it through that
                // mapping.
                contact = new TouchContact(this, DeviceIDManager.Instance.AssignID(SaMouse.ID));
                contact.Intensity = SaMouse.Intensity;
                contact.Size = SaMouse.TouchSize;
                contact.AxisAlignedSize = SaMouse.TouchSize;
                contact.Position = new System.Windows.Point( SaMouse.Position.X, SaMouse.Position.Y);
                contact.State = TouchContactState.TouchContactDown;
                contact.TimeStampTicks = ContactTimeController.Instance.GetCurrentTime();
                SaMouse.SetLButtonDown();
                if (!existing)
                    mTouchContacts.Add(contact);
                RaiseTouchContactEvent(contact);
                // Straight after the down event, two move events are raised at the unchanged
                // position, since the delta is zero.
                MoveTouchContact( contact, new Point( 0, 0 ));
                MoveTouchContact( contact, new Point( 0, 0 ));
            }
            else if (args.IsLButtonUp)
            {
                // On release, the contact found or built above gets the up state. It leaves the
                // list only if it was found there.
                contact.State = TouchContactState.TouchContactUp;
                contact.TimeStampTicks = ContactTimeController.Instance.GetCurrentTime();
                SaMouse.SetLButtonUp();
                if (existing)
                    mTouchContacts.Remove(contact);
                RaiseTouchContactEvent(contact);
                // The mouse-to-contact mapping is removed after the up event, so the next press
                // gets a fresh contact ID.
                if (DeviceIDManager.Instance.DoesIDExist(SaMouse.ID))
                {
                    int contactID = DeviceIDManager.Instance.GetID(SaMouse.ID);
                    DeviceIDManager.Instance.DeleteID(contactID);
                }
            }
            else
            {
                // Movement with the left button up only redraws this mouse's cursor; a move event
                // is raised only while this mouse holds its left button down.
                contact.State = TouchContactState.TouchContactMove;
                SaMouse.Redraw();
                if (SaMouse.IsLButtonDown)
                {
                    contact.TimeStampTicks = ContactTimeController.Instance.GetCurrentTime();
                    if (!existing)
                        mTouchContacts.Add(contact);
                    RaiseTouchContactEvent(contact);
                }
            }
        }

        /// <summary>
        /// Shifts the contact by delta, sets it to the move state and raises a single event for it.
        /// </summary>
        private void MoveTouchContact(TouchContact contact, System.Windows.Point delta)
        {
            contact.State = TouchContactState.TouchContactMove;
            System.Windows.Point position = contact.Position;
            position.Offset(delta.X, delta.Y);
            contact.Position = position;
            RaiseTouchContactEvent(contact);
        }
        /// <summary>
        /// Maps a mouse ID to its contact ID through DeviceIDManager and scans the list for that
        /// ID. It returns null when there is no mapping or no listed contact with that ID.
        /// </summary>
        private TouchContact FindTouch(int id)
        {
            if (DeviceIDManager.Instance.DoesIDExist(id))
            {
                int contactID = DeviceIDManager.Instance.GetID(id);
                foreach (TouchContact TC in mTouchContacts)
                {
                    if (TC.ID == contactID)
                        return TC;
                }
            }
            return null;
        }

        /// <summary>
        /// Builds the handle-to-mouse map. Only devices for which neither IsBraneTia nor IsSysMouse
        /// is set become separate pointers.
        /// </summary>
        private void AcquireMiceInfo()
        {
            DeviceManager dm = new DeviceManager();
            DeviceBaseInfo[] dbis = dm.GetMiceBaseInfo();
            // Every Mouse starts at the center of the root control, e.g. 1024 x 768 gives (512,
            // 384).
            Drawing.Point CenterPoint = new Drawing.Point((int)(Table.TableManager.RootControl.Width / 2.0), (int)(Table.TableManager.RootControl.Height / 2.0));

            aMiceMap = new Dictionary<IntPtr, Mouse>();
            foreach (DeviceBaseInfo dbi in dbis)
            {
                DeviceInfo di = dm.GetDeviceInfo(dbi);
                // Devices for which either flag in this condition is set get no entry of their
                // own.
                if (!di.mouse.IsSMARTBoard && !di.mouse.IsSysMouse)
                {
                    Forms.Cursor mouseCur = null;
                    // Cursors are handed out in map order; the eleventh accepted device and every
                    // later one reuse the last cursor.
                    if (aMiceMap.Count < mouseCursors.Length)
                        mouseCur = mouseCursors[aMiceMap.Count];
                    else
                        mouseCur = mouseCursors[mouseCursors.Length - 1];
                    // IDs run negative from -1: the first accepted device is -1, the second -2,
                    // and so on.
                    aMiceMap.Add(dbi.hDevice, new Mouse(-1 - aMiceMap.Count, di, CenterPoint, mouseCur));
                }
            }
            // important !!!! : always add zero handle mouse to map.
            aMiceMap.Add(IntPtr.Zero, new Mouse(-1 - aMiceMap.Count, new DeviceInfo(), CenterPoint, mouseCursors[mouseCursors.Length-1]));
        } 
        
        private void m_RootControl_Closed(object sender, EventArgs e)
        {
            Dispose();
        }

        public int MiceCount
        {
            // Includes the zero-handle entry, so it is one more than the number of accepted
            // devices.
            get { return aMiceMap.Count; }
        }
        #region TouchDevice overrides

        /// <summary>
        /// Returns the TouchContacts for all touch contact currently on this TouchDevice.
        /// </summary>
        public override ReadOnlyCollection<TouchContact> TouchContacts
        {
            get
            {
                // A read-only view over the live list, not a snapshot, so it reflects later adds
                // and removes.
                return mTouchContacts.AsReadOnly();
            }
        }

        /// <summary>
        /// Indicates whether the TouchDevice is initialized.
        /// </summary>
        public override bool IsInitialized
        {
            get { return true; }
        }

        /// <summary>
        /// Allows for disabling or enabling the TouchDevice.
        /// </summary>
        public override bool IsEnabled
        {
            get
            {
                return m_bEnabled;
            }
            set
            {
                // Only a flag; it is checked at the start of each raw input event and hooks or
                // unhooks nothing.
                m_bEnabled = value;
            }
        }

        public override int MaxTouchCount
        {
            get { return 999; }
        }
        /// <summary>
        /// Releases the raw input sink and shows the system cursor again.
        /// </summary>
        public void Dispose()
        {
            // mControl exists only when the constructor found more than one mouse, so this
            // restores the cursor only in the case where the constructor hid it.
            if (mControl != null)
            {
                mControl.Capture = false;
                mControl.Dispose();
                Aux.ShowCursor(true);
            }
        }
        #endregion
    }
}
