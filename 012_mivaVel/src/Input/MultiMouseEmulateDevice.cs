/*
 * Simulates a multi-touch device with the mouse by keeping a list of emulated contacts and raising
 * touch events for them. Right-click toggles a persistent contact. Left-click picks a
 * TransformMode from the modifier keys and the contact under the cursor. Mouse moves then pass
 * deltas to that mode's handler, and mouse-up hands the mode its final position and returns to
 * idle. The handlers share the contact list and a center point, which rotation and wheel scaling
 * pivot around. The wheel either changes the intensity of the hovered contact or scales every
 * contact's distance from that center.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Ink;
using System.Windows.Input;
using mivaVel.Table;

namespace mivaVel.Input
{
#region defines - Debug/TUIO "Emulated Input Devices"

    #region MultiMouseEmulateDevice - Debug TUIO

    /// <summary>
    /// Allows you to have any number of contacts on the table, using the mouse.
    /// With No Keyboard/Mouse modifiers a new temp contact is created on mouse down and should be removed on mouse up
    /// </summary>
    public class MultiMouseEmulateDevice : TouchDeviceBase
    {
        /// <summary>
        /// A small strategy object: each mode differs only in which Move and MouseUp handlers the
        /// constructor attaches, and it holds the contact that the current drag acts on.
        /// </summary>
        private class TransformMode
        {
            public delegate void OnMoveHandler(object sender, Point delta);

            public delegate void OnMouseUpHandler(object sender, Point position);

            private EmulatedTouchContact mContact;
            private OnMoveHandler On_move;
            private OnMouseUpHandler mouseup;


            public void OnMove(Point delta)
            {
                // A mode with no Move subscriber, such as idle, makes mouse moves do nothing.
                if (On_move != null)
                {
                    On_move(this, delta);
                }
            }


            public void OnMouseUp(Point position)
            {
                if (mouseup != null)
                {
                    mouseup(this, position);
                }
            }

            public EmulatedTouchContact Contact
            {
                get
                {
                    return mContact;
                }
                set
                {
                    mContact = value;
                }
            }

            /// <summary>
            /// Adds handlers without a lock. It reads the current delegate, builds the combined
            /// one, and swaps it in only if the field still holds what was read; otherwise it
            /// retries with the newer value.
            /// </summary>
            public event OnMoveHandler Move
            {
                add
                {
                    OnMoveHandler localMove;
                    OnMoveHandler observed = On_move;
                    do
                    {
                        localMove = observed;
                        OnMoveHandler newHandler = localMove + value;
                        observed = Interlocked.CompareExchange(ref On_move, newHandler, localMove);
                    }

                    while (observed != localMove);
                }

                remove
                {
                    OnMoveHandler localMove;
                    OnMoveHandler observed = On_move;
                    do
                    {
                        localMove = observed;
                        OnMoveHandler newHandler = localMove - value;
                        observed = Interlocked.CompareExchange(ref On_move, newHandler, localMove);
                    }

                    while (observed != localMove);
                }
            }

            /// <summary>
            /// Same compare-and-swap retry loop as Move, applied to the mouse-up delegate.
            /// </summary>
            public event OnMouseUpHandler MouseUp
            {
                add
                {
                    OnMouseUpHandler localMouseUp;
                    OnMouseUpHandler observed = mouseup;
                    do
                    {
                        localMouseUp = observed;
                        OnMouseUpHandler newHandler = localMouseUp + value;
                        observed = Interlocked.CompareExchange(ref mouseup, newHandler, localMouseUp);
                    }

                    while (observed != localMouseUp);
                }

                remove
                {
                    OnMouseUpHandler localMouseUp;
                    OnMouseUpHandler observed = mouseup;
                    do
                    {
                        localMouseUp = observed;
                        OnMouseUpHandler newHandler = localMouseUp - value;
                        observed = Interlocked.CompareExchange(ref mouseup, newHandler, localMouseUp);
                    }

                    while (observed != localMouseUp);
                }
            }
        }

        private const int kDefaultIntensity = 127;

        /// <summary>
        /// Every contact created by AddNewContact gets this size as both Size and AxisAlignedSize.
        /// </summary>
        private readonly Size kDefaultTouchSize = new Size(20, 25);
        private bool bEnabled;
        private List<TouchContact> mTouchContacts;
        /// <summary>
        /// The pivot for rotation and wheel scaling. CalculateCenter sets it to the mean position
        /// of all contacts; translate-all shifts it by the same delta instead.
        /// </summary>
        private Point center;

        /// <summary>
        /// The active mode for the current drag; it is idle between a mouse-up and the next
        /// left-button down.
        /// </summary>
        private TransformMode mouseMode;
        private TransformMode mTranslateOneMode;
        private TransformMode mTranslateAllMode;
        private TransformMode mIdleMode;
        private TransformMode mRotateMode;
        private TransformMode mTemporaryContact;

        /// <summary>
        /// The last mouse position seen by MouseMove, used to turn absolute positions into deltas.
        /// </summary>
        private Point mLastPos;

        /// <summary>
        /// Refreshed on every mouse move; when it is set, the wheel changes this contact's
        /// intensity instead of scaling all contacts.
        /// </summary>
        private TouchContact mHoverOver;


        public MultiMouseEmulateDevice(InputFrameworkBase framework) : base(framework)
        {
            // RootControl must be a Window here; any other type leaves root null, and the first
            // subscription then throws.
            var root = TableManager.RootControl as Window;
            root.Loaded += m_RootControl_Loaded;
            root.MouseDown += m_RootControl_MouseDown;
            root.MouseMove += m_RootControl_MouseMove;
            root.MouseUp += m_RootControl_MouseUp;
            root.MouseWheel += m_RootControl_MouseWheel;

            bEnabled = false;
            mTouchContacts = new List<TouchContact>();

            mIdleMode = new TransformMode();
            mTranslateOneMode = new TransformMode();
            // Only the four active modes get handlers; idle gets none, and only the
            // temporary-contact mode reacts to mouse-up.
            mTranslateOneMode.Move += mTranslateOneMode_Move;
            mTranslateAllMode = new TransformMode();
            mTranslateAllMode.Move += mTranslateAllMode_Move;
            mRotateMode = new TransformMode();
            mRotateMode.Move += mRotateMode_Move;
            mTemporaryContact = new TransformMode();
            mTemporaryContact.Move += mTemporaryContactMode_Move;
            mTemporaryContact.MouseUp += mTemporaryContactMode_MouseUp;
            mouseMode = mIdleMode;

            mHoverOver = null;
            center = new Point();
        }

        private void mTemporaryContactMode_MouseUp(object sender, Point position)
        {
            // Removes the contact made on mouse-down, so a plain left-click-drag produces a
            // contact that lives only for the drag.
            if (mouseMode.Contact != null)
            {
                RemoveContact(mouseMode.Contact);
                mouseMode.Contact = null;
                CalculateCenter();
            }
        }

        private void mTemporaryContactMode_Move(object sender, Point delta)
        {
            if (mouseMode.Contact != null)
            {
                MoveTouchContact(mouseMode.Contact, delta);
                CalculateCenter();
            }
        }

        /// <summary>
        /// Moves only the contact grabbed on mouse-down and then recomputes the center from all
        /// contacts.
        /// </summary>
        private void mTranslateOneMode_Move(object sender, Point delta)
        {
            if (mouseMode.Contact != null)
            {
                MoveTouchContact(mouseMode.Contact, delta);
                CalculateCenter();
            }
        }

        /// <summary>
        /// Rotation leaves center unchanged, so the pivot stays put across the whole drag.
        /// </summary>
        private void mRotateMode_Move(object sender, Point delta)
        {
            foreach (EmulatedTouchContact contact in mTouchContacts)
            {
                RotateContact(contact, delta);
            }
        }

        /// <summary>
        /// Turns the contact's offset from center into polar form, adds the horizontal mouse delta
        /// as degrees, and converts back. Example: with an offset of (10,0) and delta.X of 90, th
        /// goes from 0 to π/2, giving an offset of (0,10), which is then shifted back by center.
        /// </summary>
        private void RotateContact(EmulatedTouchContact contact, Point delta)
        {
            var pos = contact.Position;
            pos.X -= center.X;
            pos.Y -= center.Y;
            var dist = Math.Sqrt(pos.X * pos.X + pos.Y * pos.Y);
            // A contact within 1 unit of the center has no reliable angle, so it is neither moved
            // nor reported.
            if (dist >= 1)
            {
                var cos_th = pos.X / dist;
                var th = Math.Acos(cos_th);
                // Acos only returns 0..π, so a negative Y maps the angle into π..2π to recover the
                // full circle.
                if (pos.Y < 0) // y going down
                {
                    th = 2 * Math.PI - th;
                }
                th += Math.PI * delta.X / 180;
                Point current;

                current = new Point();
                current.X = Math.Cos(th) * dist;
                current.Y = Math.Sin(th) * dist;
                current.Offset(center.X, center.Y);
                contact.Position = current;
                contact.State = TouchContactState.TouchContactMove;
                contact.TimeStampTicks = ContactTimeController.Instance.GetCurrentTime();
                RaiseTouchContactEvent(contact);
            }
        }

        private void mTranslateAllMode_Move(object sender, Point delta)
        {
            foreach (EmulatedTouchContact contact in mTouchContacts)
            {
                MoveTouchContact(contact, delta);
            }

            // Shifting the center by the same delta keeps it equal to the mean of the contacts
            // without recomputing it.
            center.Offset(delta.X, delta.Y);
        }

        /// <summary>
        /// Every move stamps the current time and raises the event, even with a zero delta.
        /// </summary>
        private void MoveTouchContact(EmulatedTouchContact contact, Point delta)
        {
            contact.State = TouchContactState.TouchContactMove;

            Point current = contact.Position;
            current.Offset(delta.X, delta.Y);
            contact.Position = current;
            contact.TimeStampTicks = ContactTimeController.Instance.GetCurrentTime();

            RaiseTouchContactEvent(contact);
        }

        private void m_RootControl_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (mHoverOver != null)
            {
                const int wheelFactor = 60;
                // Delta is an int, so the division truncates: one notch of 120 adds 2 and a small
                // delta of 50 adds nothing. The result is then clamped to 0..127.
                mHoverOver.Intensity += e.Delta / wheelFactor;
                mHoverOver.Intensity = Math.Min(mHoverOver.Intensity, 127);
                mHoverOver.Intensity = Math.Max(mHoverOver.Intensity, 0);
            } else
            {
                if (mTouchContacts.Count > 0)
                {
                    // Each 60 units of delta scale distances by 1%, compounded: one notch of 120
                    // gives 1.01² = 1.0201, and -120 gives about 0.980.
                    var distScale = Math.Pow(1.01, e.Delta / 60d);
                    foreach (EmulatedTouchContact contact in mTouchContacts)
                    {
                        Point pos = contact.Position;
                        pos.X -= center.X;
                        pos.Y -= center.Y;
                        pos.X *= distScale;
                        pos.Y *= distScale;
                        Point current = center;
                        current.Offset(pos.X, pos.Y);
                        contact.Position = current;
                        contact.State = TouchContactState.TouchContactMove;
                        contact.TimeStampTicks = ContactTimeController.Instance.GetCurrentTime();
                        RaiseTouchContactEvent(contact);
                    }
                }
            }
        }

        private void m_RootControl_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // The mode gets the release point, then is reset to idle for every button, so any
            // release ends the drag.
            var pt = e.GetPosition(TableManager.RootControl);
            mouseMode.OnMouseUp(pt);
            mouseMode = mIdleMode;
        }

        private void m_RootControl_MouseMove(object sender, MouseEventArgs e)
        {
            Point pt = e.GetPosition(TableManager.RootControl);
            mHoverOver = FindContactAt(pt);
            // The delta is measured from mLastPos, which starts at (0,0), so the first move
            // reports the full position as its delta.
            Point delta = pt;

            delta.X -= mLastPos.X;
            delta.Y -= mLastPos.Y;
            mouseMode.OnMove(delta);

            // Adding the delta back makes mLastPos equal to pt for the next move.
            mLastPos.X += delta.X;
            mLastPos.Y += delta.Y;
        }

        private void m_RootControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            switch (e.ChangedButton)
            {
                case MouseButton.Right:
                    ToggleTouchContact(e);
                    break;
                case MouseButton.Left:
                    StartTransformingContacts(e);
                    break;
            }
        }

        private void StartTransformingContacts(MouseButtonEventArgs e)
        {
            Point point = e.GetPosition(TableManager.RootControl);
            var o = FindContactAt(point);

            // Shift takes precedence over Ctrl, and both take precedence over hitting a contact;
            // only an unmodified click on empty space creates a contact.
            if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))//Translate all mode
            {
                mouseMode = mTranslateAllMode;
            }else if(Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))//Rotate mode
            {
                mouseMode = mRotateMode;
            } else if (o != null) // Translate one mode
            {
                mouseMode = mTranslateOneMode;
            } else // No Keyboard Commands and no contact means create a temp contact
            {
                mouseMode = mTemporaryContact;
                o = AddNewContact(point);
            }

            // In translate-all and rotate modes this may be null or the contact that was hit;
            // their handlers do not read it.
            mouseMode.Contact = o;
        }

        /// <summary>
        /// Recomputes the pivot as the average position of all contacts. With an empty list both
        /// coordinates are 0/0 on doubles and become NaN.
        /// </summary>
        private void CalculateCenter()
        {
            center = new Point(0, 0);
            foreach (TouchContact contact in mTouchContacts)
            {
                center.Offset(contact.Position.X, contact.Position.Y);
            }
            center.X /= mTouchContacts.Count;
            center.Y /= mTouchContacts.Count;
        }

        /// <summary>
        /// A right-click on a contact removes it; a right-click elsewhere adds one that stays until
        /// it is right-clicked again.
        /// </summary>
        private void ToggleTouchContact(MouseButtonEventArgs e)
        {
            Point point = e.GetPosition(TableManager.RootControl);

            EmulatedTouchContact o = FindContactAt(point);
            if (o != null) // remove ourselves
            {
                RemoveContact(o);
            } else // add a new one!
            {
                o = AddNewContact(point);
            }
            CalculateCenter();
        }

        private void RemoveContact(EmulatedTouchContact contact)
        {
            contact.State = TouchContactState.TouchContactUp;
            contact.TimeStampTicks = ContactTimeController.Instance.GetCurrentTime();

            // The contact leaves the list before the Up event is raised, so TouchContacts no
            // longer includes it during that event. Its ID is released only afterwards.
            mTouchContacts.Remove(contact);
            RaiseTouchContactEvent(contact);
            DeviceIDManager.Instance.DeleteID(contact.ID);
        }

        /// <summary>
        /// Takes a fresh ID, sets default intensity and size, and reports the contact as Down at
        /// the click point.
        /// </summary>
        private EmulatedTouchContact AddNewContact(Point position)
        {
            var o = new EmulatedTouchContact(this, DeviceIDManager.Instance.AssignID());
            o.Intensity = kDefaultIntensity;
            o.Size = kDefaultTouchSize;
            o.AxisAlignedSize = o.Size;
            o.State = TouchContactState.TouchContactDown;
            o.Position = position;
            o.TimeStampTicks = ContactTimeController.Instance.GetCurrentTime();

            mTouchContacts.Add(o);
            RaiseTouchContactEvent(o);

            // Two zero-delta moves follow the Down event, so listeners see move events for the new
            // contact before the mouse has moved.
            MoveTouchContact(o, new Point(0, 0));
            MoveTouchContact(o, new Point(0, 0));

            return o;
        }

        private EmulatedTouchContact FindContactAt(Point point)
        {
            // Returns the first contact in insertion order that IsCloseTo reports near the point,
            // so where contacts overlap the oldest one wins.
            foreach (EmulatedTouchContact contact in mTouchContacts)
            {
                if (contact.IsCloseTo(point))
                {
                    return contact;
                }
            }
            return null;
        }

        private void m_RootControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Capturing the mouse on the root sends its mouse events to the root wherever the
            // pointer is.
            TableManager.RootControl.CaptureMouse();
        }

        public override System.Collections.ObjectModel.ReadOnlyCollection<TouchContact> TouchContacts
        {
            get
            {
                return mTouchContacts.AsReadOnly();
            }
        }

        public override bool IsInitialized
        {
            get
            {
                return true;
            }
        }

        public override bool IsEnabled
        {
            get
            {
                return bEnabled;
            }

            set
            {
                bEnabled = value;
            }
        }

        public override int MaxTouchCount
        {
            get
            {
                // A fixed value; the contact count is not limited anywhere in this class.
                return 999;
            }
        }
    }

    #endregion
#endregion
}
