using System;
using System.Reflection;
using mivaVel.Resources;

namespace HotSpots.Resources
{
    /// <summary>
    /// The table user interface (UI) image library used in by the HotSpots application,
    /// including all content not configurable by the user.
    /// </summary>
#pragma warning disable 1591
    public class ImageLibrary : ImageLibraryBase
    {
        /// <summary>
        /// Gets the table user interface (UI) background images used in HotSpots.
        /// </summary>
        public class Backgrounds
        {
            /// <summary>
            /// Gets the resource uri for table background resources.
            /// </summary>
            /// <param name="resourcePath">The background resource path.</param>
            private static Uri GetResourceUri(string resourcePath)
            {
                // Background paths are resolved under Images/Backgrounds/ in this assembly.
                return ImageLibrary.GetResourceUri("Backgrounds/" + resourcePath);
            }

            /// <summary>
            /// Gets the purple application background image.
            /// </summary>
            public static Uri Purple
            {
                get
                {
                    // BuildAspectImage picks the file name for the table's aspect ratio, so one
                    // name can map to several image files.
                    return GetResourceUri(BuildAspectImage("purple"));
                }
            }
        }

        private static Uri GetResourceUri(string resourcePath)
        {
            string assemblyName = Assembly.GetExecutingAssembly().FullName;
            // The simple assembly name is the part of the full name before the first comma, as in
            // "HotSpots, Version=..." giving "HotSpots".
            string projectName = assemblyName.Split(',')[0];

            return ResourceHelper.GetAssemblyResourceUri(projectName,
                "Images/" + resourcePath);
        }
    }
#pragma warning restore 1591
}
