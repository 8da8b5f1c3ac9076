using System;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Controls;
using mivaVel.Input;

namespace mivaVel.Controls
{
    /// <summary>
    /// Touch Button allows creation of a button as defined in System.Windows.Controls.Button and adds the ability to
    /// create an auto-repeating button.
    /// </summary>
    public class TouchButton : Button
    {
        bool bAutoRepeat;

        DispatcherTimer repeatTimer;
        DispatcherTimer startRepeatTimer;

        /// <summary>
        /// Constructor
        /// </summary>
        public TouchButton()
            : base()
        {
            // Touch input goes through TouchInputManager routed events rather than WPF's own mouse
            // or stylus events.
            TouchInputManager.AddTouchContactDownHandler(this, TouchButton_TouchContactDown);
            TouchInputManager.AddTouchContactUpHandler(this, TouchButton_TouchContactUp);

            repeatTimer = new DispatcherTimer();
            // After the 0.5 s hold delay, a held button clicks about 20 times per second.
            repeatTimer.Interval = TimeSpan.FromSeconds(0.05);
            repeatTimer.Tick += new EventHandler(repeatTimer_Tick);

            startRepeatTimer = new DispatcherTimer();
            startRepeatTimer.Interval = TimeSpan.FromSeconds(0.5);
            startRepeatTimer.Tick += new EventHandler(startRepeatTimer_Tick);

            AutoRepeat = false;
        }

        /// <summary>
        /// Handles the tick of the delay timer that starts the auto-repeat functionality
        /// </summary>
        /// <param name="sender">Object that sent the event</param>
        /// <param name="e">Event parameters (unused)</param>
        void startRepeatTimer_Tick(object sender, EventArgs e)
        {
            // The delay timer is stopped so it fires only once per press and hands over to the
            // repeat timer.
            startRepeatTimer.Stop();
            repeatTimer.Start();
        }
        /// <summary>
        /// Handles the tick of the repeat timer that initiates the repeated clicks
        /// </summary>
        /// <param name="sender">Object that sent the event</param>
        /// <param name="e">Event parameters (unused)</param>
        void repeatTimer_Tick(object sender, EventArgs e)
        {
            // The click happens only while the button is still pressed, so a tick that arrives
            // after release does nothing.
            if (IsPressed)
            {
                OnClick();
            }
        }
        void TouchButton_TouchContactDown(object sender, TouchContactEventArgs e)
        {
            // Capture makes the later contact-up reach this button even if the touch has moved off
            // it.
            e.TouchContact.Capture(this);

            IsPressed = true;

            if (AutoRepeat)
            {
                startRepeatTimer.Start();
            }
        }
        void TouchButton_TouchContactUp(object sender, TouchContactEventArgs e)
        {
            // Only a contact that this button captured produces a click, so a touch that began
            // elsewhere and ends here is ignored.
            if (e.TouchContact.CapturedElement == this)
            {
                IsPressed = false;

                // Releasing always gives one more click, including after auto-repeat clicks.
                OnClick();

                e.TouchContact.Release();

                // The timers are stopped only if AutoRepeat is still on, so turning it off during
                // a hold leaves them running.
                if (AutoRepeat)
                {
                    startRepeatTimer.Stop();
                    repeatTimer.Stop();
                }
            }
        }

        /// <summary>
        /// Gets/Sets a boolean value which determines whether the button should auto-repeat when "clicked"
        /// </summary>
        public bool AutoRepeat
        {
            get
            {
                return bAutoRepeat;
            }
            set
            {
                bAutoRepeat = value;
            }
        }
    }
}
