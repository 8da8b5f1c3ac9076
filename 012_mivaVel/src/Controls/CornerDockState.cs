/*
 * Whether a corner dock is open (0) or closed (1).
 */
namespace mivaVel.Controls
{
	public enum CornerDockState
	{
		CornerDockOpen = 0,
		CornerDockClosed = 1
	}
}
