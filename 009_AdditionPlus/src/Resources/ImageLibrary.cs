namespace AdditionPlus.Resources
{
    using mivaVel.Resources;
    using System;
    using System.Reflection;
    using System.Windows;

    public partial class ImageLibrary : ImageLibraryBase
    {
        /// <summary>
        /// Takes the simple assembly name, the text before the first comma of the full name. All
        /// image paths are rooted under "Images/".
        /// </summary>
        private static Uri GetResourceUri(string resourcePath)
        {
            // Get the assembly name of the current output
            // Image resources are relative to the root of the project
            string assemblyName = Assembly.GetExecutingAssembly().FullName.Split(new char[]{','})[0];

            // Create a URI for the asset
            return ResourceHelper.GetAssemblyResourceUri(assemblyName, "Images/" + resourcePath);
        }

        public partial class Backgrounds
        {
            private static Uri GetResourceUri(string resourcePath)
            {
                // Adds the "Backgrounds/" folder, so background images resolve under
                // "Images/Backgrounds/".
                return ImageLibrary.GetResourceUri("Backgrounds/" + resourcePath);
            }
        }
    }
}
