using mivaVel.Input;
using System.Windows;
using System.Windows.Interactivity;

namespace mivaVel.Behaviors
{
	/// <summary>
	/// A behavior that draws the touched element to the front.
	/// </summary>
	/// <remarks>
	/// Note that the behavior does not change the Z-order of the element.  
	/// It assigns a higher value to the Z index attached property than any other element.
	/// </remarks>
	public class MoveToTopOnTouchBehavior : Behavior<InteractiveFrameworkElement>
	{
		/// <summary>
		/// Brings the element forward by raising its Z index on a touch-down and again when a
		/// contact is captured, so an item is raised even when capture happens without a touch-down
		/// on it.
		/// </summary>
		private FrameworkElement m_element;

		/// <summary>
		/// Called when the behavior is attached.
		/// </summary>
		protected override void OnAttached()
		{
			base.OnAttached();
			m_element = AssociatedObject.FrameworkElement;

			TouchInputManager.AddTouchContactDownHandler(m_element, FrameworkElement_TouchContactDown);
			TouchInputManager.AddTouchContactCapturedHandler(m_element, FrameworkElement_TouchContactCaptured);
		}

		/// <summary>
		/// Called when the behavior is detached.
		/// </summary>
		protected override void OnDetaching()
		{
			TouchInputManager.RemoveTouchContactDownHandler(m_element, FrameworkElement_TouchContactDown);
			TouchInputManager.RemoveTouchContactCapturedHandler(m_element, FrameworkElement_TouchContactCaptured);
		}

		private void FrameworkElement_TouchContactDown(object sender, TouchContactEventArgs e)
		{
			// Called on every touch, so the Z index keeps increasing with each contact.
			AssociatedObject.AssignNextZIndex();
		}

		private void FrameworkElement_TouchContactCaptured(object sender, TouchContactEventArgs e)
		{
			AssociatedObject.AssignNextZIndex();
		}
	}
}
