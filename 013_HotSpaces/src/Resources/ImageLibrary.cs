/*
 * Builds resource URIs for images embedded in this assembly; Backgrounds.Purple resolves to
 * Images/Backgrounds/ plus the name BuildAspectImage produces from purple.
 */
using System;
using System.Reflection;
using mivaVel;
using mivaVel.Resources;
using mivaVel.Content;

namespace HotSpaces.Resources
{
    public class ImageLibrary : ImageLibraryBase
    {
        public class Backgrounds
        {
            private static Uri GetResourceUri(string resourcePath)
            {
                return ImageLibrary.GetResourceUri("Backgrounds/" + resourcePath);
            }

            public static Uri Purple 
            { 
                get { return GetResourceUri(ImageLibraryBase.BuildAspectImage("purple")); } 
            }
        }

        private static Uri GetResourceUri(string resourcePath)
        {
            // Determine assembly name based on the assembly that declared the class
            String[] assemblyNameParts = Assembly.GetExecutingAssembly().FullName.Split(',');
            // FullName begins with the simple name, followed by comma-separated version, culture
            // and key parts; only the name is kept.
            String assemblyName = assemblyNameParts[0];

            return ResourceHelper.GetAssemblyResourceUri(assemblyName, "Images/" + resourcePath);
        }
    }
}
