using System.Linq;
using mivaVel.Table.Utilities;

namespace mivaVel.Resources
{
  /// <summary>
  /// A collection of methods useful when working with images.
  /// </summary>
  public abstract class ImageLibraryBase
  {
    /// <summary>
    /// Read once, when the type is first used; after that it changes only through
    /// PreferredAspectRatio.
    /// </summary>
    protected static Display.AspectRatio m_aspectRatio = Display.ScreenAspectRatio;

    /// <summary>
    /// True: using the Standard 4x3 Aspect Ratio.
    /// </summary>
    /// <returns></returns>
    protected static bool IsStandardAspectRatio()
    {
      return m_aspectRatio == Display.AspectRatio.Standard;
    }

    /// <summary>
    /// True: using the Widescreen 16x9 Aspect Ratio.
    /// </summary>
    /// <returns></returns>
    protected static bool IsWidescreenAspectRatio()
    {
      return m_aspectRatio == Display.AspectRatio.Widescreen;
    }

    /// <summary>
    /// Get or Set the Preferred Aspect Ratio to be used when selecting a resource style.
    /// </summary>
    public static Display.AspectRatio PreferredAspectRatio
    {
      get
      {
        return m_aspectRatio;
      }
      set
      {
        m_aspectRatio = value;
      }
    }

    /// <summary>
    /// Constructs a URI based on available images and preferred aspect ratio.
    /// </summary>
    /// <param name="image">The relative path from the "Resources" folder.</param>
    /// <returns>The URI for the image corresponding to the current aspect ratio.</returns>
    protected static string BuildAspectImage(string image)
    {
      if (IsStandardAspectRatio())
      {
        // Example: "bg" becomes "bg_4x3.png". Any ratio other than Standard, widescreen included,
        // falls back to "_16x9.png".
        return image + "_4x3.png";
      }
      else
      {
        return image + "_16x9.png";
      }
    }
  }
}
