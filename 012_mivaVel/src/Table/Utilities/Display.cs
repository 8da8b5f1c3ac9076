using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace mivaVel.Table.Utilities
{
    /// <summary>
    /// Utility class for displaying stuff.
    /// </summary>
    /// 
    public class Display
    {
        public enum AspectRatio
        {
            Standard = 0,
            Widescreen = 1,
            AutoDetect = 2
        }

        /// <summary>
        /// Cached after the first AutoDetect lookup; later screen changes are not detected unless
        /// this field is reset.
        /// </summary>
        public static AspectRatio m_AspectRatio = AspectRatio.AutoDetect;

        public static Point SDDimension
        {
            get { return new Point(TEMPLATE_SCREEN_WIDTH,TEMPLATE_SCREEN_HEIGHT); }
        }

        public static Point HDDimension
        {
            get { return new Point(1920,1080); }
        }
        static ScaleTransform m_ScaleTransform = new ScaleTransform();
        static double m_HorizontalRecovery = 1.0;
        static double m_VerticalRecovery = 1.0;

		/// <summary>
		/// The screen rectangle in background coordinates.
		/// Empty until a background size has been set.
		/// </summary>
		static private Rect m_screenRectInBackgroundCoords = new Rect(0, 0, 0, 0);

        /// <summary>
        /// Get the width of the screen.
        /// </summary>
        /// <returns>The width of the screen.</returns>
        public static double GetScreenWidth()
        {
            return SystemParameters.PrimaryScreenWidth;
        }

        /// <summary>
        /// Get the height of the screen.
        /// </summary>
        /// <returns>The height of the screen.</returns>
        public static double GetScreenHeight()
        {
            return SystemParameters.PrimaryScreenHeight;
        }

        public static AspectRatio ScreenAspectRatio
        {
            get
            {
                if (m_AspectRatio == AspectRatio.AutoDetect)
                {
					// The screen counts as Standard only if its ratio is within 0.001 of 4:3. For
					// example, 1280x1024 (1.25) is classed as Widescreen.
					if ((Math.Abs((GetScreenWidth() / GetScreenHeight()) - STANDARD_ASPECT_RATIO) < 0.001))
                    {
                        m_AspectRatio = AspectRatio.Standard;
                    }
                    else
                    {
                        m_AspectRatio = AspectRatio.Widescreen;
                    }

                }
                return m_AspectRatio;
            }
        }

        /// <summary>
        /// Deprecated.  See ScreenAspectRatio
        /// </summary>
        public static AspectRatio ScreenAspectRadio
        {
            get
            {
                return ScreenAspectRatio;
            }
        }

        public const double TEMPLATE_SCREEN_WIDTH = 1024.0;
        public const double TEMPLATE_SCREEN_HEIGHT = 768.0;
        public const double STANDARD_ASPECT_RATIO = 1024.0 / 768.0;
        public const double WIDESCREEN_ASPECT_RATIO = 1920.0 / 1080.0;

        /// <summary>
        /// Returns the current scale transform.
        /// </summary>
        /// <returns></returns>
        public static ScaleTransform ScaleTransform
        {
            get
            {
                return m_ScaleTransform;
            }
        }

        public static double HorizontalRecovery
        {
            get { return m_HorizontalRecovery; }
        }

        public static double VerticalRecovery
        {
            get { return m_VerticalRecovery; }
        }

        #region STRETCHING.

        /// <summary>
        /// Returns a value below 1 only when the target is relatively wider than the source. For
        /// example, a 1920x1080 target on a 1024x768 source gives (1.40625 * 1024) / 1920 = 0.75.
        /// </summary>
        public static double GetHorizontalStretchRecovery(double targetWidth, double sourceWidth, double targetHeight, double sourceHeight)
        {
            double sx, sy;

            sx = targetWidth / sourceWidth;
            sy = targetHeight / sourceHeight;

            double horizontalRecovery = 1.0;

            //Calculate the smallest scale value.
            if (sx > sy)
            {
                horizontalRecovery = ((targetHeight / sourceHeight) * sourceWidth) / targetWidth;
            }
            return horizontalRecovery;
        }

        #endregion

        #region STRETCHING.

        /// <summary>
        /// This mirrors the horizontal case and returns a value below 1 only when the target is
        /// relatively taller than the source.
        /// </summary>
        public static double GetVerticalStretchRecovery(double targetWidth, double sourceWidth, double targetHeight, double sourceHeight)
        {
            double sx, sy;
            double verticalRecovery = 1;

            sx = targetWidth / sourceWidth;
            sy = targetHeight / sourceHeight;


            //Calculate the smallest scale value.
            if (sx < sy)
            {
                verticalRecovery = ((targetWidth / sourceWidth) * sourceHeight) / targetHeight;
            }
            return verticalRecovery;
        }

        #endregion

        /// <summary>
        /// Applies stretching/scaling if required and returns new scale transform.
        /// </summary>
        public static ScaleTransform ApplyStretchOrScale(int backgroundWidth, int backgroundHeight)
        {

            double ratioOfSource = (double)backgroundWidth / (double)backgroundHeight;
            double ratioOfScreen = GetScreenWidth() / GetScreenHeight();

            bool donotApplyStretchOrScale = false;

            // Exact floating-point equality, so nearly equal ratios still go through the scale
            // branch unless stretch mode is set.
            if (ratioOfSource / ratioOfScreen == 1)
            {
                donotApplyStretchOrScale = true;
            }
            else
            {
                donotApplyStretchOrScale = (((TableManager.StretchOrScale == TableManager.DisplayType.Stretch)));
            }


            double workingWidth = 0.0;
            double workingHeight = 0.0;

            if (!donotApplyStretchOrScale)
            {

                /* Scale:
                 * We want to check that our content is the same ratio as our background
                 * if it's not (therefore we're not stretching) - we want to scale so the content is larger. And, we want it
                 * to fit perfectly inside the screen bounds
                 */
                
                double worldWidth = TEMPLATE_SCREEN_WIDTH;
                // The world is 1024 wide, with its height taken from the background's ratio. For
                // example, a 1920x1080 background gives 576.
                double worldHeight = TEMPLATE_SCREEN_WIDTH * backgroundHeight / backgroundWidth;
                double scaleX = GetScreenWidth() / worldWidth;
                double scaleY = GetScreenHeight() / worldHeight;

                double ratio = Math.Min(scaleX, scaleY);

                m_ScaleTransform.ScaleX = ratio;
                // On a 1920x1080 screen this gives ratio = min(1.875, 1.875) = 1.875, and ScaleY =
                // 1.875 * 576 / 768 = 1.40625.
                m_ScaleTransform.ScaleY = ratio * (worldHeight / TEMPLATE_SCREEN_HEIGHT);

                workingWidth = worldWidth;
                workingHeight = worldHeight;
            }
            else
            {
                workingWidth = Display.GetScreenWidth();
                workingHeight = Display.GetScreenHeight();

                m_ScaleTransform.ScaleX = Display.GetScreenWidth() / TEMPLATE_SCREEN_WIDTH;
                m_ScaleTransform.ScaleY = Display.GetScreenHeight() / TEMPLATE_SCREEN_HEIGHT;
            }

            //Calculate the recovery for scaling and stretching.
            m_HorizontalRecovery = Display.GetHorizontalStretchRecovery(workingWidth, TEMPLATE_SCREEN_WIDTH, workingHeight, TEMPLATE_SCREEN_HEIGHT);
            m_VerticalRecovery = Display.GetVerticalStretchRecovery(workingWidth, TEMPLATE_SCREEN_WIDTH, workingHeight, TEMPLATE_SCREEN_HEIGHT);


			return m_ScaleTransform;
        }

		/// <summary>
		/// A zero height means SetBackgroundSize has never been called.
		/// </summary>
		public static Rect GetScreenRectInBackgroundCoords()
		{
			// If no background size has been set... use the 1024x768 background size.
			if (m_screenRectInBackgroundCoords.Height == 0)
			{
				return new Rect(0, 0, TEMPLATE_SCREEN_WIDTH, TEMPLATE_SCREEN_HEIGHT);
			}

			return m_screenRectInBackgroundCoords;
		}

		/// <summary>
		/// bForceScale applies the scale-mode extension even when the table is set to stretch.
		/// </summary>
		public static void SetBackgroundSize(double backgroundWidth, double backgroundHeight, bool bForceScale = false)
		{

			double usedScreenWidth = TEMPLATE_SCREEN_WIDTH;
			double usedScreenHeight = TEMPLATE_SCREEN_HEIGHT;

			// in scale mode the screen rectangle is larger than the available 1024x768 screen on one axis
			if (TableManager.StretchOrScale != TableManager.DisplayType.Stretch || bForceScale)
			{
				double displayRatio = Display.GetScreenWidth() / Display.GetScreenHeight();
				double backgroundRatio = backgroundWidth / backgroundHeight;

				// if the background is narrower than the screen
				// the scale factor is computed based on the height
				if (backgroundRatio < displayRatio)
				{
					// we then need to extend the available screen width
					usedScreenWidth = usedScreenWidth * displayRatio / backgroundRatio;
				}
				// if the background is wider than the screen
				// the scale factor is computed based on the width
				// we then need to extend the available screen height
				else
				{
                    // extend the height by the same ratio we extended the width by above
                    usedScreenHeight = usedScreenHeight * (1/ displayRatio) / (1/backgroundRatio);
                }
			}

			double cX = TEMPLATE_SCREEN_WIDTH / 2.0;
			double cY = TEMPLATE_SCREEN_HEIGHT / 2.0;

			double sX = usedScreenWidth / 2;
			double sY = usedScreenHeight / 2;

			// this rect stores the position in pixel of the corners of the screen
			// its coordinates are relative to the background space
			m_screenRectInBackgroundCoords = new Rect(cX - sX, cY - sY, usedScreenWidth, usedScreenHeight);
		}

		/// <summary>
		/// A centre outside the bounds is moved back inside, 20 units past the edge.
		/// </summary>
		public static void FixTranslateForClipRect(ref double translateX, ref double translateY, Point center, Rect rBounds)
		{
			if (center.X < rBounds.Left)
				translateX += rBounds.Left - center.X + 20;
			else if (center.X > rBounds.Right)
				translateX += rBounds.Right - center.X - 20;

			if (center.Y < rBounds.Top)
				translateY += rBounds.Top - center.Y + 20;
			else if (center.Y > rBounds.Bottom)
				translateY += rBounds.Bottom - center.Y - 20;
		}
    }
}
