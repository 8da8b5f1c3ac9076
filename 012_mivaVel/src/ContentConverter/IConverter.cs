/*
 * One conversion step: a version check, then deserializing and serializing a directory.
 */
namespace mivaVel.ContentConverter
{
	public interface IConverter
	{
		bool CheckVersion(string dir, string ver);

		bool Serialize(string dir);
		bool Deserialize(string dir);
	}
}
