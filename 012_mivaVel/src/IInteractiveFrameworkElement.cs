/*
 * Extends the interactive element contract with a framework-element wrapper, behaviors attached to
 * that wrapper, and z-order assignment.
 */
using System.Windows;
using System.Windows.Interactivity;

namespace mivaVel
{
	public interface IInteractiveFrameworkElement : IInteractiveUIElement
	{
		InteractiveFrameworkElement InteractiveFrameworkElement { get; }

		void Attach(Behavior<InteractiveFrameworkElement> behavior);
		void Detach(Behavior<InteractiveFrameworkElement> behavior);

		void AssignNextZIndex();
	}
}
