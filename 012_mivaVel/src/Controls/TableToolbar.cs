/*
 * Builds a vertical touch toolbar with a top cap, a strip of previous, full-screen and next
 * buttons, and a bottom cap. Each button takes a touch contact on contact-down and acts on
 * contact-up only if that contact is still captured by the same button. Previous and next are
 * reported through the NextButtonClick and PreviousButtonClick events. The full-screen button
 * flips the shared TableManager.IsFullScreen flag. The toolbar listens to
 * TableManager.FullScreenChanged to swap that button's icon, so the icon follows the flag even
 * when it is changed elsewhere.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using mivaVel.Input;
using mivaVel.Table;
using mivaVel.Resources;

namespace mivaVel.Controls
{
    /// <summary>
    /// Its own children are stacked in the StackPanel's default vertical orientation: the top cap,
    /// the inner button strip, then the bottom cap.
    /// </summary>
    public class TableToolbar : StackPanel
    {
        /// <summary>
        /// Raised on contact-up over the next button, only when the contact was captured by that
        /// button on contact-down.
        /// </summary>
        public event EventHandler NextButtonClick;
        public event EventHandler PreviousButtonClick;

        #region Private Members

        /// <summary>
        /// Both caps show the same bitmap; the bottom one is mirrored vertically in the
        /// constructor.
        /// </summary>
        private Image m_topCap = new Image();
        private Image m_bottomCap = new Image();

        private StackPanel m_toolbar = new StackPanel();
        private Image m_nextButton = new Image();
        private Image m_previousButton = new Image();
        private Image m_fullScreenButton = new Image();

        /// <summary>
        /// These initial BitmapImage instances are replaced in the constructor by ones loaded from
        /// ImageLibrary URIs.
        /// </summary>
        private System.Windows.Media.Imaging.BitmapImage m_leftArrowImage = new System.Windows.Media.Imaging.BitmapImage();
        private System.Windows.Media.Imaging.BitmapImage m_rightArrowImage = new System.Windows.Media.Imaging.BitmapImage();
        private System.Windows.Media.Imaging.BitmapImage m_fullScreenImage = new System.Windows.Media.Imaging.BitmapImage();
        private System.Windows.Media.Imaging.BitmapImage m_normalScreenImage = new System.Windows.Media.Imaging.BitmapImage();

        /// <summary>
        /// Backing flags for the visibility properties; setting each one also collapses or shows
        /// its element.
        /// </summary>
        private bool m_bIsEnabled = true;
        private bool m_bIsNextButtonEnabled = true;
        private bool m_bIsPreviousButtonEnabled = true;
        private bool m_bIsFullScreenButtonEnabled = true;
        #endregion

        #region Constructors
        /// <summary>
        /// The order of the buttons added to m_toolbar sets their top-to-bottom order: previous,
        /// full screen, then next.
        /// </summary>
        public TableToolbar()
        {
            System.Uri imageCapUri = ImageLibrary.Controls.Toolbar.Cap;

            // A single BitmapImage is shared as the source of both cap images.
            System.Windows.Media.Imaging.BitmapImage cap = new System.Windows.Media.Imaging.BitmapImage(imageCapUri);
            m_topCap.Source = cap;
            m_topCap.Stretch = Stretch.None;

            m_bottomCap.Source = cap;
            m_bottomCap.Stretch = Stretch.None;

            // ScaleY of -1 flips the bottom cap upside down; with RenderTransformOrigin at (.5,
            // .5) it flips about its own centre and stays in its layout slot.
            ScaleTransform capScale = new ScaleTransform();
            capScale.ScaleX = 1;
            capScale.ScaleY = -1;

            m_bottomCap.RenderTransformOrigin = new Point(.5, .5);
            m_bottomCap.RenderTransform = capScale;

            System.Uri imageBackgroundUri = ImageLibrary.Controls.Toolbar.Background;
            // The background image goes on the inner strip only, so the caps keep their own
            // artwork.
            ImageBrush backgroundImageBrush = new ImageBrush();
            backgroundImageBrush.ImageSource = new System.Windows.Media.Imaging.BitmapImage(imageBackgroundUri);
            m_toolbar.Background = backgroundImageBrush;

            System.Uri leftArrowUri = ImageLibrary.Controls.Toolbar.LeftArrow;
            System.Uri rightArrowUri = ImageLibrary.Controls.Toolbar.RightArrow;
            System.Uri fullScreenUri = ImageLibrary.Controls.Toolbar.FullscreenIcon;
            System.Uri normalScreenUri = ImageLibrary.Controls.Toolbar.NormalIcon;

            m_leftArrowImage = new System.Windows.Media.Imaging.BitmapImage(leftArrowUri);
            m_rightArrowImage = new System.Windows.Media.Imaging.BitmapImage(rightArrowUri);
            m_fullScreenImage = new System.Windows.Media.Imaging.BitmapImage(fullScreenUri);
            m_normalScreenImage = new System.Windows.Media.Imaging.BitmapImage(normalScreenUri);

            m_nextButton.Source = m_rightArrowImage;
            m_nextButton.Stretch = Stretch.None;
            m_nextButton.Margin = new Thickness(0, 5, 0, 5);

            // Down captures the contact and up checks the capture, so a touch that starts
            // elsewhere and ends on a button does not count as a press.
            TouchInputManager.AddTouchContactDownHandler(m_nextButton, NextButton_TouchContactDown);
            TouchInputManager.AddTouchContactUpHandler(m_nextButton, NextButton_TouchContactUp);

            m_previousButton.Source = m_leftArrowImage;
            m_previousButton.Stretch = Stretch.None;
            m_previousButton.Margin = new Thickness(0, 5, 0, 5);

            TouchInputManager.AddTouchContactDownHandler(m_previousButton, PreviousButton_TouchContactDown);
            TouchInputManager.AddTouchContactUpHandler(m_previousButton, PreviousButton_TouchContactUp);

            m_fullScreenButton.Source = m_fullScreenImage;
            m_fullScreenButton.Stretch = Stretch.None;
            m_fullScreenButton.Margin = new Thickness(0, 5, 0, 5);

            TouchInputManager.AddTouchContactDownHandler(m_fullScreenButton, FullScreenButton_TouchContactDown);
            TouchInputManager.AddTouchContactUpHandler(m_fullScreenButton, FullScreenButton_TouchContactUp);

            // Static event on TableManager: the icon swap happens here rather than in the button
            // handler, so it tracks every change of IsFullScreen.
            TableManager.FullScreenChanged += new EventHandler(Content_FullScreenChanged);

            m_toolbar.Children.Add(m_previousButton);
            m_toolbar.Children.Add(m_fullScreenButton);
            m_toolbar.Children.Add(m_nextButton);

            Children.Add(m_topCap);
            Children.Add(m_toolbar);
            Children.Add(m_bottomCap);

            HorizontalAlignment = HorizontalAlignment.Left;
            VerticalAlignment = VerticalAlignment.Center;

           // Next and previous start collapsed; the owner must turn them on through these
           // properties when navigation is possible.
           IsNextButtonEnabled = false;
           IsPreviousButtonEnabled = false;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Setting false collapses the whole toolbar, so it takes no layout space; setting true
        /// makes it visible again.
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                return m_bIsEnabled;
            }
            set
            {
                m_bIsEnabled = value;

                if (m_bIsEnabled)
                {
                    this.Visibility = Visibility.Visible;
                }
                else
                {
                    this.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Collapsing the button also removes its space from the strip, so the remaining buttons
        /// close up.
        /// </summary>
        public bool IsNextButtonEnabled
        {
            get
            {
                return m_bIsNextButtonEnabled;
            }
            set
            {
                m_bIsNextButtonEnabled = value;

                if (m_bIsNextButtonEnabled)
                {
                    m_nextButton.Visibility = Visibility.Visible;
                }
                else
                {
                    m_nextButton.Visibility = Visibility.Collapsed;
                }
            }
        }

        public bool IsPreviousButtonEnabled
        {
            get
            {
                return m_bIsPreviousButtonEnabled;
            }
            set
            {
                m_bIsPreviousButtonEnabled = value;

                if (m_bIsPreviousButtonEnabled)
                {
                    m_previousButton.Visibility = Visibility.Visible;
                }
                else
                {
                    m_previousButton.Visibility = Visibility.Collapsed;
                }
            }
        }

        public bool IsFullScreenButtonEnabled
        {
            get
            {
                return m_bIsFullScreenButtonEnabled;
            }
            set
            {
                m_bIsFullScreenButtonEnabled = value;

                if (m_bIsFullScreenButtonEnabled)
                {
                    m_fullScreenButton.Visibility = Visibility.Visible;
                }
                else
                {
                    m_fullScreenButton.Visibility = Visibility.Collapsed;
                }
            }
        }

        #endregion

        #region Event Handling

        /// <summary>
        /// Capturing here is what NextButton_TouchContactUp checks for before raising the click.
        /// </summary>
        private void NextButton_TouchContactDown(object sender, TouchContactEventArgs e)
        {
            e.TouchContact.Capture(m_nextButton);
        }

        private void NextButton_TouchContactUp(object sender, TouchContactEventArgs e)
        {
            // Fires only when the lifted contact is still captured by this button.
            if(m_nextButton == e.TouchContact.CapturedElement)
            {
                if (NextButtonClick != null)
                    NextButtonClick(this, new EventArgs());
            }
        }

        private void PreviousButton_TouchContactDown(object sender, TouchContactEventArgs e)
        {
            e.TouchContact.Capture(m_previousButton);
        }

        private void PreviousButton_TouchContactUp(object sender, TouchContactEventArgs e)
        {
            if (m_previousButton == e.TouchContact.CapturedElement)
            {
                if (PreviousButtonClick != null)
                    PreviousButtonClick(this, new EventArgs());
            }
        }

        private void FullScreenButton_TouchContactDown(object sender, TouchContactEventArgs e)
        {
            e.TouchContact.Capture(m_fullScreenButton);
        }

        /// <summary>
        /// Toggles the shared flag rather than changing the icon directly; the icon change arrives
        /// through Content_FullScreenChanged.
        /// </summary>
        private void FullScreenButton_TouchContactUp(object sender, TouchContactEventArgs e)
        {
            if (m_fullScreenButton == e.TouchContact.CapturedElement)
            {
                TableManager.IsFullScreen = !TableManager.IsFullScreen;
            }
        }

        /// <summary>
        /// In full screen the button shows the normal-screen icon, offering the way back; otherwise
        /// it shows the full-screen icon.
        /// </summary>
        private void Content_FullScreenChanged(object sender, EventArgs e)
        {
            if (TableManager.IsFullScreen)
            {
                m_fullScreenButton.Source = m_normalScreenImage;
            }
            else
            {
                m_fullScreenButton.Source = m_fullScreenImage;
            }
        }

        #endregion
    }
}
