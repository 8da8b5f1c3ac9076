/*
 * The four screen edges, numbered 0 to 3 counterclockwise from the left edge.
 */
namespace mivaVel.Controls
{
	public enum EdgeDock
	{
		LeftEdge = 0,
		BottomEdge,
		RightEdge,
		TopEdge
	}
}
