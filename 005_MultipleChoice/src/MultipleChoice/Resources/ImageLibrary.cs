using System;
using System.Reflection;
using mivaVel.Resources;

namespace MultipleChoice.Resources
{
    /// <summary>
    /// Provides a convenient wrapper for accessing image resources.
    /// </summary>
    public class ImageLibrary : ImageLibraryBase
    {
        /// <summary>
        /// Gets a URI to a resource based on the specified path.
        /// </summary>
        /// <param name="resourcePath">A path to a resource.</param>
        /// <returns>A URI to the specified resource.</returns>
        private static Uri GetResourceUri(string resourcePath)
        {
            string name = Assembly.GetExecutingAssembly().FullName.Split(',')[0];
            // Every resource path is rooted under the "Images/" folder of this assembly.
            return ResourceHelper.GetAssemblyResourceUri(name, "Images/" + resourcePath);
        }

        /// <summary>
        /// Provides a convenient wrapper for the images in the Backgrounds folder.
        /// </summary>
        public class Backgrounds
        {
            /// <summary>
            /// Gets a URI to a resource based on the specified path.
            /// </summary>
            /// <param name="resourcePath">A path to a resource.</param>
            /// <returns>A URI to the specified resource.</returns>
            private static Uri GetResourceUri(string resourcePath)
            {
                return ImageLibrary.GetResourceUri("Backgrounds/" + resourcePath);
            }

            /// <summary>
            /// Gets the purple aspect.
            /// </summary>
            /// <value>The purple aspect.</value>
            public static Uri Purple
            {
                get
                {
                    // The file name comes from BuildAspectImage in the base class, not from a
                    // fixed name.
                    return GetResourceUri(BuildAspectImage("purple"));
                }
            }
        }

        /// <summary>
        /// Provides a convenient wrapper for the images in the Gumdrops folder.
        /// </summary>
        public class Gumdrops
        {
            /// <summary>
            /// Gets a URI to a resource based on the specified path.
            /// </summary>
            /// <param name="resourcePath">A path to a resource.</param>
            /// <returns>A URI to the specified resource.</returns>
            private static Uri GetResourceUri(string resourcePath)
            {
                return ImageLibrary.GetResourceUri("Gumdrops/" + resourcePath);
            }

            /// <summary>
            /// Gets the img_1.
            /// </summary>
            /// <value>The img_1.</value>
            public static Uri Drop1
            {
                get
                {
                    return GetResourceUri("drop1.png");
                }
            }

            /// <summary>
            /// Gets the img_2.
            /// </summary>
            /// <value>The img_2.</value>
            public static Uri Drop2
            {
                get
                {
                    return GetResourceUri("drop2.png");
                }
            }

            /// <summary>
            /// Gets the img_3.
            /// </summary>
            /// <value>The img_3.</value>
            public static Uri Drop3
            {
                get
                {
                    return GetResourceUri("drop3.png");
                }
            }

            /// <summary>
            /// Gets the img_4.
            /// </summary>
            /// <value>The img_4.</value>
            public static Uri Drop4
            {
                get
                {
                    return GetResourceUri("drop4.png");
                }
            }

            /// <summary>
            /// Gets the img_5.
            /// </summary>
            /// <value>The img_5.</value>
            public static Uri Drop5
            {
                get
                {
                    return GetResourceUri("drop5.png");
                }
            }

            /// <summary>
            /// Gets the img_6.
            /// </summary>
            /// <value>The img_6.</value>
            public static Uri Drop6
            {
                get
                {
                    return GetResourceUri("drop6.png");
                }
            }
        }
    }
}
