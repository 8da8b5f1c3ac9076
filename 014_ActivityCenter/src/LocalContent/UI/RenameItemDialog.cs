/*
 * Shows a full-screen rename popup over a caller's canvas. The constructor builds a transparent,
 * screen-sized canvas holding the shared touch-effect layer and a centred RenameItem. Show
 * attaches the dialog to the owner canvas and fades it in, and Dismiss fades it out and then
 * detaches it. Pressing OK raises OnOK before dismissing, while closing dismisses without raising
 * it. Text reads and writes the popup's content text directly.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using mivaVel;
using mivaVel.Controls;
using mivaVel.Input;
using mivaVel.Resources;
using mivaVel.Table.Utilities;

namespace ActivityCenter.LocalContent.UI
{
    internal class RenameItemDialog : UserControl
    {
        /// <summary>
        /// Show applies this Z-index so the dialog is drawn above sibling elements on the owner
        /// canvas that have a lower one.
        /// </summary>
        const int Z_ORDER_INDEX = 100;

        Canvas m_FullScreenCanvas = null;
        TouchEffectCanvas m_TouchEffect = null;
        Canvas m_Owner = null;
        RenameItem m_Popup = null;

        /// <summary>
        /// The fade-in ends at this opacity, and the fade-out in Dismiss starts from the same
        /// value.
        /// </summary>
        const double kAlmostOpaque = 0.96;

        private Canvas Owner { get { return m_Owner; } }

        public RenameItem Popup
        {
            get { return m_Popup; }
        }

        public event EventHandler OnOK;

        public string Text
        {
            get
            {
                return m_Popup.mContent.Text;
            }
            set
            {
                m_Popup.mContent.Text = value;
            }
        }

        public RenameItemDialog()
        {
            Width = mivaVel.Table.Utilities.Display.GetScreenWidth();
            Height = mivaVel.Table.Utilities.Display.GetScreenHeight();

            m_FullScreenCanvas = new Canvas();
            m_FullScreenCanvas.Width = mivaVel.Table.Utilities.Display.GetScreenWidth();
            m_FullScreenCanvas.Height = mivaVel.Table.Utilities.Display.GetScreenHeight();
            m_FullScreenCanvas.Background = Brushes.Transparent;

            Content = m_FullScreenCanvas;

            m_TouchEffect = TouchEffectCanvas.Instance;
            m_FullScreenCanvas.Children.Add(m_TouchEffect);

            m_Popup = new RenameItem();
            m_Popup.OnClose += OnClose;
            m_Popup.OnOK += OnOKPressed;
            m_FullScreenCanvas.Children.Add(m_Popup);
            // This centres the popup on the screen: with a 1920-wide screen and a 600-wide popup,
            // the left edge is (1920 - 600) / 2 = 660.
            Canvas.SetLeft(m_Popup, (Width - m_Popup.Width) / 2.0);
            Canvas.SetTop(m_Popup, (Height - m_Popup.Height) / 2.0);
        }

        public void Show(Canvas owner)
        {
            // The dialog starts fully transparent so nothing flashes on screen before FadeIn
            // animates the opacity from 0 to kAlmostOpaque.
            Opacity = 0;

            m_Owner = owner;
            Owner.Children.Add(this);
            Panel.SetZIndex(this, Z_ORDER_INDEX);
            Canvas.SetLeft(this, 0);
            Canvas.SetTop(this, 0);
            FadeIn();
        }

        private void FadeIn()
        {
            DoubleAnimation animation = Utilities.GetDefaultAnimation(0.0, kAlmostOpaque);
            animation.Completed += (s, e) =>
            {
                // Focus is requested only after the fade-in has finished.
                Focus();
                Opacity = kAlmostOpaque;
            };
            BeginAnimation(OpacityProperty, animation);
        }

        public void Dismiss()
        {
            DoubleAnimation animation = Utilities.GetDefaultAnimation(kAlmostOpaque, 0.0);
            animation.Completed += (s, e) =>
            {
                // Removal waits until the fade-out finishes, and the owner reference is cleared
                // only then.
                Owner.Children.Remove(this);
                m_Owner = null;
            };
            BeginAnimation(OpacityProperty, animation);
        }

        private void OnOKPressed(object sender, EventArgs e)
        {
            if (OnOK != null)
                OnOK(this, e);

            Dismiss();
        }

        private void OnClose(object sender, EventArgs e)
        {
            Dismiss();
        }
    }
}
