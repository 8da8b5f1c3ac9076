/*
 * Provides a centered circular touch target, visible only in the student view, that detects a
 * multi-finger hold. Each touch that lands on it gets a PointerStabilityState, and a touch that
 * drifts too far is dropped. When at least five touches have stayed in place for over six seconds,
 * GestureCompleted fires once; GestureRelease fires when that count later falls below five. The
 * count is checked only on tracked moves and lifts, so a perfectly still hold is reported on the
 * next move event. Any visibility change clears the tracked touches, and debug mode paints the
 * target half-transparent pink.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using mivaVel.Input;
using mivaVel.Table.Utilities;
using ActivityCenter;
using System.Collections;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using Microsoft.Win32;

namespace mivaVel.Controls
{
    public class SecretTeacherButton : UserControl
    {
        const int BUTTON_SIZE = 325; 
        const int MIN_NUM_STABLE = 5;
        

        private System.Windows.Shapes.Ellipse m_ellipse = new System.Windows.Shapes.Ellipse(); 
        private Hashtable m_contacts = new Hashtable(); 
        public event EventHandler GestureCompleted;
        public event EventHandler GestureRelease;
        private bool m_gesture; 

        /// <summary>
        /// Tracks one touch: it stays fixed while each move lands within 14 units of a smoothed
        /// position on both axes, and once it strays it is never fixed again.
        /// </summary>
        class PointerStabilityState
        {
            const double MAX_MOVEMENT = 14.0;
            const double BLEND_PERCENT = .1; 
            const int STABLIZED_AGE = 6000; 

            Point m_position;
            bool m_fixed; 
            DateTime m_time; 

            public PointerStabilityState(Point pt)
            {
                m_fixed = true; 
                m_position = pt;
                m_time = System.DateTime.Now;
            }

            public bool Update(Point pt)
            {
                if (m_fixed)
                {
                    if (Math.Abs(pt.X - m_position.X) < MAX_MOVEMENT &&
                        Math.Abs(pt.Y - m_position.Y) < MAX_MOVEMENT)
                    {
                        // The stored point moves 10% toward each new one; for example, X at 100
                        // with a touch at 110 becomes 90 + 11 = 101, so slow drift is followed
                        // without breaking the limit.
                        m_position.X = m_position.X * (1.0 - BLEND_PERCENT) + pt.X * BLEND_PERCENT;
                        m_position.Y = m_position.Y * (1.0 - BLEND_PERCENT) + pt.Y * BLEND_PERCENT;
                        return true;
                    }
                    m_fixed = false;
                    return false; 
                }
                return false; 
            }

            public bool IsStablized()
            {
                TimeSpan elapsed = System.DateTime.Now - m_time; 
                // Age counts from first contact, not from the last move, so a touch that never
                // strayed counts as stabilized 6000 ms after it lands.
                return m_fixed && elapsed.TotalMilliseconds > STABLIZED_AGE; 
            }
        }


        public SecretTeacherButton()
        {
            this.Width = BUTTON_SIZE;
            this.Height = BUTTON_SIZE;
            
            m_ellipse.Width = BUTTON_SIZE;
            m_ellipse.Height = BUTTON_SIZE;
            
            if( ActivityCenterModel.Instance.DebugMode )
            {
                m_ellipse.Fill = Brushes.Pink;
                m_ellipse.Opacity = 0.5; 
            }
            else
            {
                m_ellipse.Fill = Brushes.Transparent;
            }

            TouchInputManager.AddTouchContactDownHandler(this, OnTouchContactDown);
            TouchInputManager.AddTouchContactUpHandler(this, OnTouchContactUp);
            TouchInputManager.AddTouchContactMoveHandler(this, OnTouchContactMove);

            TranslateTransform translation = new TranslateTransform();
            // Puts the square's center at (512, 384): with a width and height of 325, the offsets
            // are 512 - 162.5 = 349.5 and 384 - 162.5 = 221.5.
            translation.X = 512 - this.Width / 2;
            translation.Y = 384 - this.Height / 2;

            this.RenderTransform = translation; 

            this.Content = m_ellipse;

            IsVisibleChanged += new DependencyPropertyChangedEventHandler(OnVisiblilityChanged); 
            ActivityCenterModel.Instance.ViewChanged += new EventHandler<DataEventArgs<ActivityCenterViewType>>(OnActivityCenterViewChanged);
        }
        void OnActivityCenterViewChanged(object sender, DataEventArgs<ActivityCenterViewType> e)
        {
            if (e.Data == ActivityCenterViewType.StudentView)
                this.Visibility = Visibility.Visible;
            else
                this.Visibility = Visibility.Hidden; 
        }

        private void OnVisiblilityChanged ( Object sender, DependencyPropertyChangedEventArgs e)
        {
            // Touches held across a show or hide stop counting; m_gesture is not reset here and
            // changes only on the next CheckGestureState.
            m_contacts.Clear();
        }

        public bool IsGestureComplete()
        {
            return m_gesture; 
        }

        private void CheckGestureState()
        {
            int num_active = 0; 
            foreach( DictionaryEntry entry in m_contacts )
            {
                PointerStabilityState state = (PointerStabilityState)entry.Value; 
                if ( state != null && state.IsStablized()) 
                {
                    num_active++; 
                }
            }
            // Events fire only on transitions, both with null event args: GestureCompleted when
            // the stable count first reaches five, and GestureRelease when it later drops below
            // that.
            if( num_active >= MIN_NUM_STABLE)
            {
                if (m_gesture == false)
                {
                    m_gesture = true;
                    if (GestureCompleted != null)
                    {
                        GestureCompleted(this, null);
                    }
                }
            }
            else if ( m_gesture)
            {
                m_gesture = false; 
                if (GestureRelease != null) 
                {
                    GestureRelease(this, null); 
                }
            }
        }

        private void OnTouchContactDown(Object sender, TouchContactEventArgs e)
        {
            e.TouchContact.Capture(this, TouchContactCaptureMode.Element);
            // Hashtable.Add throws if this contact ID is already tracked, for example on a second
            // down without an up in between.
            m_contacts.Add(e.TouchContact.ID, new PointerStabilityState(e.TouchContact.Position));
        }

        private void OnTouchContactUp(Object sender, TouchContactEventArgs e)
        {
            // Only lifts of contacts this control captured are handled, and removing a tracked
            // contact rechecks the count so GestureRelease can fire.
            if (e.TouchContact.CapturedElement == this)
            {
                e.TouchContact.Release();
                if( m_contacts.ContainsKey(e.TouchContact.ID) )
                {
                    m_contacts.Remove(e.TouchContact.ID); 
                    CheckGestureState(); 
                }
            }
        }

        private void OnTouchContactMove(Object sender, TouchContactEventArgs e)
        {
            if( m_contacts.ContainsKey(e.TouchContact.ID))
            {
                Object o = m_contacts[e.TouchContact.ID];
                if (o != null)
                {
                    PointerStabilityState state = (PointerStabilityState)o;
                    if (state != null)
                    {
                        if ( !state.Update(e.TouchContact.Position))
                        {
                            // A contact that strays is forgotten for good, and its later moves are
                            // ignored; the recheck below may then release the gesture.
                            m_contacts.Remove(e.TouchContact.ID); 
                        }
                    }
                    else
                    {
                        m_contacts.Remove(e.TouchContact.ID);
                    }
                    CheckGestureState();
                }
            }
        }
    }
}
