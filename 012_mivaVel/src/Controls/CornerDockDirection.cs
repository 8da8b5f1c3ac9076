/*
 * Direction of travel around the corners: counterclockwise 0, clockwise 1.
 */
namespace mivaVel.Controls
{
	public enum CornerDockDirection
	{
		CounterClockwise = 0,
		Clockwise = 1
	}
}
