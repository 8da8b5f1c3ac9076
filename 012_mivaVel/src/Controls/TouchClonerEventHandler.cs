/*
 * Delegate signature for events that carry TouchClonerEventArgs.
 */
namespace mivaVel.Controls
{
	public delegate void TouchClonerEventHandler(object sender, TouchClonerEventArgs e);
}
