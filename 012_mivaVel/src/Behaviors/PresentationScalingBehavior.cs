using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Interactivity;
using System.Windows.Media;
using System.Windows.Media.Animation;
using mivaVel.Input;
using mivaVel.Extensions;
using mivaVel.Table.Utilities;

namespace mivaVel.Behaviors
{
	/// <summary>
	/// PresentationScalingBehavior is a behavior for FrameworkElements that 
	/// allows a yellow box to be automatically animated to a proper zoom factor
	/// when a yellow box is touched.
	/// </summary>
	public class PresentationScalingBehavior : Behavior<InteractiveFrameworkElement>
	{
		/// <summary>
		/// Declared but not passed to the animation; only DecelerationRatio is used.
		/// </summary>
		private const double AccelerationRatio = 0.1;
		private const double DecelerationRatio = 0.9;
		private const double AnimationDuration = 400; //ms
		/// <summary>
		/// This value serves both as the tolerance below MaxScale within which a release triggers
		/// fitting and as an argument passed to the animation.
		/// </summary>
		private const double MaxScaleOffset = 0.1;

		private FrameworkElement m_element;
		private Dictionary<int, TouchContact> m_capturedTouchContacts;
		private Point m_originalScale = new Point(1.0, 1.0);

		public void SetOriginalScaleTransform(double scaleX, double scaleY)
		{
			m_originalScale.X = scaleX;
			m_originalScale.Y = scaleY;
		}

		/// <summary>
		/// This method is called when a behavior has just been attached to AssociatedObject.
		/// </summary>
		protected override void OnAttached()
		{
			base.OnAttached();

			m_element = AssociatedObject.FrameworkElement;
			m_capturedTouchContacts = AssociatedObject.CapturedTouchContacts;

			// Subscribe to the object's TouchContactUp event.
			TouchInputManager.AddTouchContactUpHandler
				(m_element, FrameworkElement_TouchContactUp);
		}

		/// <summary>
		/// This method is called after the behavior is detached from its AssociatedObject, but before 
		/// actual detaching is performed
		/// </summary>
		protected override void OnDetaching()
		{
			TouchInputManager.RemoveTouchContactUpHandler
				(m_element, FrameworkElement_TouchContactUp);
		}

		/// <summary>
		/// Standard TouchContactUp handler for framework element
		/// </summary>
		private void FrameworkElement_TouchContactUp(object sender, TouchContactEventArgs e)
		{
			//don't do anything if there is still a contact on the yellow box.
			if (m_capturedTouchContacts.Count > 1)
			{
				return;
			}

			//don't animate if it's not close to the max scale
			if((AssociatedObject.ScaleTransform.ScaleX < AssociatedObject.MaxScale - MaxScaleOffset)
				&& AssociatedObject.ScaleTransform.ScaleY < AssociatedObject.MaxScale - MaxScaleOffset)
			{
				return;
			}
			//sanity check -- parent must be a FrameworkElement
			FrameworkElement parent = m_element.Parent as FrameworkElement;
			if (parent == null)
			{
				return;
			}

			/**
 			 * ANGLE
			 */
			double angle = AssociatedObject.RotateTransform.Angle % 360.0;
			if(angle > 180.0)
			{
				 angle -= 360.0;
			}
			else if (angle < -180.0)
			{
				angle += 360.0;
			}

			if (angle > 90.0)
			{
				angle = -180.0 + angle;
			}
			else if (angle < -90.0)
			{
				angle = 180.0 + angle;
			}

			// This turns the angle into the nearest multiple of 180 (e.g. 170 becomes 180), so the
			// item ends upright or upside down, whichever is closer.
			angle = AssociatedObject.RotateTransform.Angle - angle;
			
			/**
			 * X and Y
			 */
			double x = parent.ActualWidth / 2.0 - m_element.ActualWidth / 2.0;
			double y = parent.ActualHeight / 2.0 - m_element.ActualHeight / 2.0;

			/**
 			 * SCALE
			 */
			double scaleX;
			double scaleY;

			double screenWidth = Display.GetScreenRectInBackgroundCoords().Width;
			double screenHeight = Display.GetScreenRectInBackgroundCoords().Height;

			// These are divided by the swapped axes of the original scale, Y for width and X for
			// height. The same swap is used for scaleX and scaleY below.
			double displayedWidth = m_element.ActualWidth / m_originalScale.Y;
			double displayedHeight = m_element.ActualHeight / m_originalScale.X;

			// The smaller ratio makes the element fit on both axes. For example, a 1024x768 screen
			// and a 512x256 element give min(2, 3) = 2.
			double scaleToFit = Math.Min(screenWidth / displayedWidth, screenHeight / displayedHeight);

			scaleX = scaleToFit / m_originalScale.Y;
			scaleY = scaleToFit / m_originalScale.X;

			AssociatedObject.AnimateRotateScaleTranslate(angle, scaleX, scaleY, x, y, MaxScaleOffset, DecelerationRatio, TimeSpan.FromMilliseconds(AnimationDuration));
		}
	}
}
