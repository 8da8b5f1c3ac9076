/*
 * An empty public class with only a parameterless constructor.
 */
namespace mivaVel.Resources.Images
{
	public class LocatorClass
	{
		public LocatorClass()
		{
		}
	}
}
