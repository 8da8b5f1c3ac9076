using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using mivaVel.Input;
using mivaVel.Resources;
using mivaVel.Table;
using mivaVel.Table.Utilities;
using mivaVel.Content;

using System.Windows.Media.Imaging;


namespace mivaVel.Controls
{
    /// <summary>
    /// A wrapper that exists in every table application
    /// </summary>
    public class TableApplicationManager : Canvas
    {
        #region Static Vars

        /// <summary>
        /// The whole layout is authored at this fixed logical size, and the real screen is reached
        /// only through m_ScaleTransform.
        /// </summary>
        public const int WIDTH = 1024;
        public const int HEIGHT = 768;

        public const string CONFIG_FILE = "config.xml";

        #endregion Static Vars

        #region Protected Member Vars

        /// <summary>
        /// If this is null and the loaded content is not a BitmapImage, the built-in green
        /// background is used instead.
        /// </summary>
        protected Uri m_defaultBackground; // the default background to display if the file passed to Background_Loaded could not be found

        // these values hold the difference between the screen size and the 1024x768 resources if a screen has an aspect-ratio different than 4:3
        protected double m_HorizontalRecovery;
        protected double m_VerticalRecovery;

        /// <summary>
        /// This is the same instance that the constructor assigns to RenderTransform, so changing
        /// its scale factors rescales the whole control without replacing the transform.
        /// </summary>
        protected ScaleTransform m_ScaleTransform;

        #endregion Protected Member Vars

        #region Indirect Member Vars

        /// <summary>
        /// Gets or sets the background that will display if Background_Loaded is passed a non-existent file
        /// </summary>
        public Uri DefaultBackground
        {
            get
            {
                return m_defaultBackground;
            }
            set
            {
                m_defaultBackground = value;
            }
        }


        /// <summary>
        /// Returns the UIElementCollection inside the encapsulated canvas
        /// </summary>
        public new UIElementCollection Children
        {
            get
            {
                // This returns the inner canvas's children rather than the Canvas base collection,
                // so callers add content beside the background canvas. That canvas is only
                // attached to this control once Background_Loaded has run.
                return m_MainCanvas.Children;
            }
        }

        /// <summary>
        /// Gets the horizontal bar size of the backgorund stretch
        /// </summary>
        public double HorizontalRecovery
        {
            get
            {
                return m_HorizontalRecovery;
            }
        }

        /// <summary>
        /// Gets the vertical blank size of the background stretch
        /// </summary>
        public double VerticalRecovery
        {
            get
            {
                return m_VerticalRecovery;
            }
        }

        public ScaleTransform ScaleTransform
        {
            get
            {
                return m_ScaleTransform;
            }
        }


        #endregion Indirect Member Vars

        #region Private Member Vars

        private Canvas m_MainCanvas = new Canvas(); // the main canvas that everything is added to

        #endregion Priavate Member Vars

        #region Constructors

        /// <summary>
        /// Standard constructor
        /// </summary>
        public TableApplicationManager()
        {
            // These are placeholders until ApplyStretchOrScale computes the real values from the
            // screen and background sizes.
            m_HorizontalRecovery = 1.0f;
            m_VerticalRecovery = 1.0f;
            
            // set size constraints for this control -- don't let people mess this up
            MinWidth = WIDTH;
            MinHeight = HEIGHT;
            MaxWidth = WIDTH;
            MaxHeight = HEIGHT;

            m_ScaleTransform = new ScaleTransform();
            // The centre is the middle of the logical 1024x768 area, so scaling grows the content
            // outward from the centre rather than from the top-left corner.
            m_ScaleTransform.CenterX = WIDTH / 2;
            m_ScaleTransform.CenterY = HEIGHT / 2;
            RenderTransform = m_ScaleTransform;
        }

        #endregion Constructors

        #region Abstract Methods

        /// <summary>
        /// Implement this function and it will be called automatically after your background is loaded.
        /// </summary>
        protected virtual void PostBackgroundLoaded()
        {
        }

        #endregion Abstract Methods

        #region Helper Methods

        /// <summary>
        /// Handler for background loading asynchrously
        /// </summary>
        /// <param name="sender">The loadable content</param>
        /// <param name="e">The bare minimum arguments</param>
        protected void Background_Loaded(object sender, ContentEventArgs e)
        {
            // On the first call the canvas is not yet a child, so it is sized from the current
            // scale, which is 1 until ApplyStretchOrScale runs. On later calls it is only detached
            // and re-added, and it keeps its earlier size.
            if (base.Children.Contains(m_MainCanvas))
                base.Children.Remove(m_MainCanvas);
            else
            {
                m_MainCanvas.Width = ScaleTransform.ScaleX * WIDTH;
                m_MainCanvas.Height = ScaleTransform.ScaleY * HEIGHT;
            }

            // This is null whenever the loaded content is not a BitmapImage. That null triggers
            // the fallback path below.
            BitmapImage image = e.Content as BitmapImage;

            // The canvas is re-added here before the null check, so it is attached even when the
            // fallback loads asynchronously and this method returns early.
            base.Children.Add(m_MainCanvas);

            if (image == null)
            {
                // fall back to the default background
                if (m_defaultBackground != null)
                {
                    // The fallback path returns here. OnResourceBackgroundLoaded will later finish
                    // the scaling and call PostBackgroundLoaded, so it must not run twice.
                    ResourceHelper.LoadImageFromResources(m_defaultBackground, new EventHandler(OnResourceBackgroundLoaded));
                    return;
                }
                image = new BitmapImage(ImageLibrary.Backgrounds.Green);
            }

            // base of MultiTouch is always a 1024 by 768
            // so we scale the backgorund image, if needed; it is also anchored to the upper left corner
            ImageBrush ibrush = new ImageBrush();
            ibrush.ImageSource = image;
            ibrush.Stretch = Stretch.Fill;
            m_MainCanvas.Background = ibrush;

            SetValue(BackgroundProperty, new SolidColorBrush(Colors.White));

            // Width and Height are computed from the scale as it stood before ApplyStretchOrScale
            // below, so they reflect the previous scale and not the one about to be applied.
            Width = ScaleTransform.ScaleX * WIDTH;
            Height = ScaleTransform.ScaleY * HEIGHT;

            ApplyStretchOrScale(image.PixelWidth, image.PixelHeight);

            // Subclasses rely on this running after the scale and the recovery values have been
            // updated.
            PostBackgroundLoaded();
        }

        /// <summary>
        /// Event handler for an OnResourceBackgroundLoaded event
        /// </summary>
        /// <param name="sender">The object that raised the event</param>
        /// <param name="e">Event Arguments</param>
        public void OnResourceBackgroundLoaded(object sender, EventArgs e)
        {
            // The fallback loader is expected to pass the loaded BitmapImage as the sender. Any
            // other type makes this cast throw.
            BitmapImage backgroundImage = (BitmapImage)sender;

            // base of MultiTouch is always a 1024 by 768
            // so we scale the backgorund image, if needed; it is also anchored to the upper left corner
            ImageBrush ibrush = new ImageBrush();
            ibrush.ImageSource = backgroundImage;
            ibrush.Stretch = Stretch.Fill;
            // Unlike Background_Loaded, this brush is set on this control itself and not on the
            // inner canvas.
            Background = ibrush;

            ApplyStretchOrScale(backgroundImage.PixelWidth, backgroundImage.PixelHeight);

            PostBackgroundLoaded();
        }

        /// <summary>
        /// Scales the background based on the chosen stretch or scale
        /// </summary>
        /// <param name="backgroundWidth">background width to base aspect ratio on</param>
        /// <param name="backgroundHeight">background height to base aspect ratio on</param>
        public void ApplyStretchOrScale(int backgroundWidth, int backgroundHeight)
        {
            // Aspect ratios are the same, so we should scale to fill the screen
            bool useScale = false;

            double actualWidth = 0;
            double actualHeight = 0;

            if (((backgroundWidth * Display.GetScreenHeight()) / (backgroundHeight * Display.GetScreenWidth())) == 1)
            {
                useScale = true;
            }
            else
            {
                // The stored preference is only consulted when the aspect check above does not
                // already choose scaling.
                useScale = TableManager.StretchOrScale == TableManager.DisplayType.Stretch;
            }
            if (!useScale)
            {
                actualWidth = WIDTH;
                actualHeight = (WIDTH * backgroundHeight) / backgroundWidth;

                double xRatio = Display.GetScreenWidth() / actualWidth;
                double yRatio = Display.GetScreenHeight() / actualHeight;

                double scaleRatio = Math.Min(xRatio, yRatio);

                m_ScaleTransform.ScaleX = scaleRatio;
                // Multiplying by actualHeight/HEIGHT stretches the fixed 768-high layout to the
                // image-derived height, so the image proportions are kept on screen.
                m_ScaleTransform.ScaleY = scaleRatio * (actualHeight / HEIGHT);
            }
            else
            {
                actualWidth = Display.GetScreenWidth();
                actualHeight = Display.GetScreenHeight();
                m_ScaleTransform.ScaleX = Display.GetScreenWidth() / WIDTH;
                m_ScaleTransform.ScaleY = Display.GetScreenHeight() / HEIGHT;
            }

            // The recovery values are recalculated on every call from the sizes chosen above, so
            // they always match the most recently applied mode.
            m_HorizontalRecovery = Display.GetHorizontalStretchRecovery(actualWidth, WIDTH, actualHeight, HEIGHT);
            m_VerticalRecovery = Display.GetVerticalStretchRecovery(actualWidth, WIDTH, actualHeight, HEIGHT);

            Display.SetBackgroundSize(backgroundWidth, backgroundHeight, false);
        }

        #endregion Helper Methods
    }
}
