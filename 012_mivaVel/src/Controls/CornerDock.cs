/*
 * The four screen corners, numbered counterclockwise from the top left.
 */
namespace mivaVel.Controls
{
	public enum CornerDock
	{
		TopLeftCorner = 0,
		BottomLeftCorner = 1,
		BottomRightCorner = 2,
		TopRightCorner = 3
	}
}
