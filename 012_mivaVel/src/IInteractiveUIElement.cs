/*
 * Contract shared by elements that can be touched, manipulated and animated. It covers touch
 * events, a transform group with separate rotate, scale and translate transforms, and the captured
 * touch contacts. It also covers scale limits, behavior attachment, notification methods and
 * animation calls.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Interactivity;
using System.Windows.Media;
using mivaVel.Input;

namespace mivaVel
{
	public interface IInteractiveUIElement
	{
		#region Events

		event TouchContactEventHandler TouchDown;
		event TouchContactEventHandler TouchMove;
		event TouchContactEventHandler TouchUp;

		event EventHandler RestPositionReached;
		event EventHandler RotateTransformUpdated;
		event EventHandler ScaleTransformUpdated;
		event EventHandler TranslateTransformUpdated;
		event EventHandler InteractiveTransformAnimated;

		#endregion

		#region Re-Named AssociatedObject for common interface

		/// <summary>
		/// Exposes the implementing wrapper under one name so that behaviors can reach it through
		/// the interface.
		/// </summary>
		InteractiveUIElement InteractiveUIElement { get; }

		#endregion

		#region Transforms

		TransformGroup InteractiveTransform { get; }

		RotateTransform RotateTransform { get; }
		ScaleTransform ScaleTransform { get; }
		TranslateTransform TranslateTransform { get; }

		#endregion

		#region Touch Management

		/// <summary>
		/// Captured contacts are keyed by an int, so several contacts can be tracked at once.
		/// </summary>
		Dictionary<int, TouchContact> CapturedTouchContacts { get; }

		#endregion

		bool IsAnimating { get; }

		#region Scale Constraints

		double MinScale  { get; set; }
		double MaxScale  { get; set; }

		#endregion

		#region Behaviors

		/// <summary>
		/// These overloads take behaviors typed on InteractiveUIElement; the derived interface adds
		/// overloads typed on InteractiveFrameworkElement.
		/// </summary>
		void Attach(Behavior<InteractiveUIElement> behavior);
		void Detach(Behavior<InteractiveUIElement> behavior);

		#endregion

		#region Event Invocators
		// NOTE: These CAN be virtual, must be public

		void NotifyRotateTransformUpdated();
		void NotifyScaleTransformUpdated();
		void NotifyTranslateTransformUpdated();
		void NotifyInteractiveTransformAnimated();

		#endregion

		#region Animation

		/// <summary>
		/// Each animation takes a target, acceleration and deceleration values and a duration; the
		/// combined forms take targets for two or all three transform parts in one call.
		/// </summary>
		void AnimateRotate(double angle, double acceleration, double deceleration, TimeSpan duration);
		void AnimateScale(double scaleX, double scaleY, double acceleration, double deceleration, TimeSpan duration);
		void AnimateTranslate(double translateX, double translateY, double acceleration, double deceleration, TimeSpan duration);

		void AnimateRotateScale(double angle, double scaleX, double scaleY, double acceleration, double deceleration, TimeSpan duration);
		void AnimateScaleTranslate(double scaleX, double scaleY, double translateX, double translateY, double acceleration, double deceleration, TimeSpan duration);
		void AnimateRotateTranslate(double angle, double translateX, double translateY, double acceleration, double deceleration, TimeSpan duration);

		void AnimateRotateScaleTranslate(double angle, double scaleX, double scaleY, double translateX, double translateY, double acceleration, double deceleration, TimeSpan duration);

		#endregion
	}
}
