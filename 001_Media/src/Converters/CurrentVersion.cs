using mivaVel.ContentConverter;

namespace Converters
{
  /// <summary>
  /// This entry recognises files already at 2.5 and leaves them unchanged: reading and writing both
  /// just succeed.
  /// </summary>
  class CurrentVersion : IConverter
  {
    private const string VERSION = "2.5";

    /// <summary>
    /// Check version is valid
    /// </summary>
    /// <param name="dir">directory path</param>
    /// <param name="ver">version string</param>
    public bool CheckVersion(string dir, string ver)
    {
      // Version matching is exact, so "2.5" and "2.50" count as different versions.
      if (ver != VERSION)
      {
        return false;
      }
      return true;
    }

    /// <summary>
    /// Unserializing.
    /// </summary>
    /// <param name="dir">directory path</param>
    public bool Deserialize(string dir) 
    {
      return true;
    }

    /// <summary>
    /// Serializing.
    /// </summary>
    /// <param name="dir">directory path</param>
    public bool Serialize(string dir)
    {
      return true;
    }
  }
}
