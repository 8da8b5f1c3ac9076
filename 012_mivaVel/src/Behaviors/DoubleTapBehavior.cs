/*
 * Detects double taps on an element: two touch contacts that land less than half a second apart
 * and less than 10 units apart raise DoubleTapped, with the element as sender. OnAttached records
 * the element and a start time, then subscribes to the element's touch-down events through
 * TouchInputManager; OnDetaching unsubscribes. The handler keeps the previous contact's time and
 * position between calls.
 */
using System;
using System.Windows;
using System.Windows.Interactivity;
using mivaVel.Input;

namespace mivaVel.Behaviors
{
	public class DoubleTapBehavior : Behavior<InteractiveFrameworkElement>
	{
		#region Private Members

		private const double TAP_TIME = 0.5;
		/// <summary>
		/// Compared against a squared distance so no square root is needed; 100 means a radius of
		/// 10.
		/// </summary>
		private const double TAP_RADIUS_SQUARED = 100;

		#endregion

		#region Public Events + Invocators

		public delegate void DoubleTappedHandler(object sender);
		public event DoubleTappedHandler DoubleTapped;
		protected void OnDoubleTapped(object sender)
		{
			if (DoubleTapped != null)
				DoubleTapped(sender);
		}

		#endregion

		#region Behavior Overrides

		protected override void OnAttached()
		{
			base.OnAttached();

			m_element = AssociatedObject.FrameworkElement;
			m_prevStartTime = DateTime.Now;

			TouchInputManager.AddTouchContactDownHandler(m_element, FrameworkElement_TouchContactDown);
		}

		protected override void OnDetaching()
		{
			base.OnDetaching();

			TouchInputManager.RemoveTouchContactDownHandler(m_element, FrameworkElement_TouchContactDown);
			m_element = null;
		}

		#endregion

		#region Event Handlers

		private FrameworkElement m_element;
		private DateTime m_prevStartTime;
		private Point m_prevPosition;
		private void FrameworkElement_TouchContactDown(object sender, TouchContactEventArgs e)
		{
			DateTime newStartTime = DateTime.Now;
			TimeSpan timeSpent = newStartTime - m_prevStartTime;
			m_prevStartTime = newStartTime;

			if (timeSpent.TotalSeconds < TAP_TIME)
			{
				Point position = e.TouchContact.Position;
				double dx = m_prevPosition.X - position.X;
				double dy = m_prevPosition.Y - position.Y;

				// Example: previous (50,50) and new (56,57) give 36+49=85, which fires; (56,58)
				// gives 100, not below the limit, so it does not fire.
				if (dx * dx + dy * dy < TAP_RADIUS_SQUARED)
				{
					OnDoubleTapped(m_element);
					// Returning here skips storing the position, so a further quick tap is still
					// measured from the earlier point.
					return;
				}
			}
			m_prevPosition = e.TouchContact.Position;
		}

		#endregion
	}
}
