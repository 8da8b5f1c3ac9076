/*
 * Turns a short, nearly stationary touch on the attached element into an audio playback request.
 * On attach, it registers contact-down and contact-up handlers with TouchInputManager.
 * Contact-down records the touch position and time. Contact-up checks the elapsed time against
 * TAP_TIME and the distance moved against the tap radius, and on success calls PlayAudio.
 * PlayAudio sets m_Playing from TableManager.PlayAudio's return value, and that flag is cleared
 * when PlayAudioFinished is invoked.
 */
using System;
using System.Windows;
using System.Windows.Interactivity;

using mivaVel.Input;
using mivaVel.Extensions;
using mivaVel.Overlay;
using mivaVel.Table;

namespace mivaVel.Behaviors
{
    /// <summary>
    /// Behavior that will play audio on single tap if AudioMode is not None and AudioContent is not null.
    /// </summary>
    public class AudioBehavior : Behavior<InteractiveFrameworkElement>
    {
        /// <summary>
        /// Seconds allowed between contact-down and contact-up; a press held for 0.5 s or longer is
        /// not treated as a tap.
        /// </summary>
        private const double TAP_TIME = 0.5;

        private AudioMode m_AudioMode;
        public AudioMode AudioMode
        {
            get { return m_AudioMode; }
            set { m_AudioMode = value; }
        }

        private string m_AudioContent;
        public string AudioContent
        {
            get { return m_AudioContent; }
            set { m_AudioContent = value; }
        }

        /// <summary>
        /// The constructor replaces this value with TableManager.TapRadius.
        /// </summary>
        private double m_TapRadius = 10.0;

        private FrameworkElement m_Element;
        private DateTime m_LastTapTime;
        private bool m_Playing;
        private Point m_Position;

        public AudioBehavior()
        {
            m_TapRadius = TableManager.TapRadius;
        }

        protected override void OnAttached()
        {
            base.OnAttached();

            m_Element = AssociatedObject.FrameworkElement;

            m_LastTapTime = DateTime.Now;
            m_Playing = false;
            TouchInputManager.AddTouchContactDownHandler(m_Element, new TouchContactEventHandler(AudioBehavior_ContactDown));
            TouchInputManager.AddTouchContactUpHandler(m_Element, new TouchContactEventHandler(AudioBehavior_ContactUp));
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();

            TouchInputManager.RemoveTouchContactDownHandler(m_Element, new TouchContactEventHandler(AudioBehavior_ContactDown));
            TouchInputManager.RemoveTouchContactUpHandler(m_Element, new TouchContactEventHandler(AudioBehavior_ContactUp));
        }

        private void AudioBehavior_ContactDown(object sender, TouchContactEventArgs e)
        {
            m_Position = e.TouchContact.Position;
            m_LastTapTime = DateTime.Now;
        }

        private void AudioBehavior_ContactUp(object sender, TouchContactEventArgs e)
        {
            // For example, down at 0 s and up at 0.3 s after moving 4 units plays audio if the tap
            // radius is above 4; a release at 0.6 s plays nothing.
            var elapsed = DateTime.Now - m_LastTapTime;
            if (elapsed.TotalSeconds < TAP_TIME)
            {
                double dist = m_Position.Distance(e.TouchContact.Position);
                if (dist < m_TapRadius)
                {
                    PlayAudio();
                }
            }
            m_LastTapTime = DateTime.Now;
        }

        private void PlayAudio()
        {
            if (m_AudioMode == AudioMode.None)
                return;
            if (m_AudioContent == null)
                return;
            // Stops a second tap from starting another playback while one is still marked as
            // running.
            if (m_Playing)
                return;

            // If TableManager.PlayAudio returns false, m_Playing stays false, so a later tap can
            // try again.
            m_Playing = TableManager.PlayAudio(m_AudioMode, m_AudioContent, PlayAudioFinished);
        }

        private void PlayAudioFinished()
        {
            m_Playing = false;
        }
    }
}
