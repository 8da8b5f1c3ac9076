/*
 * Builds resource URIs for images compiled into this assembly under an Images folder.
 * GetResourceUri takes the assembly's short name from the text before the first comma of its full
 * name, then passes it with the path to ResourceHelper. The nested DocumentCamera class adds its
 * own DocumentCamera/ prefix before delegating. Every property builds a new Uri on each access.
 */
using System.Windows;
using System;

namespace Media.Resources
{
    public class ImageLibrary : mivaVel.Resources.ImageLibraryBase
    {
        static Uri GetResourceUri(string resourcePath)
        {
            string myAssemblyName = System.Reflection.Assembly.GetExecutingAssembly().FullName.Split(',')[0];
            string imagesPath = "Images/" + resourcePath;
            return mivaVel.Resources.ResourceHelper.GetAssemblyResourceUri(myAssemblyName, imagesPath);
        }

        /// <summary>
        /// For example, Accept resolves to the path Images/DocumentCamera/accept.png. Each Active
        /// variant is the file with a _down suffix.
        /// </summary>
        public class DocumentCamera
        {
            static Uri GetResourceUri(string resourcePath)
            {
                string documentCameraPath = "DocumentCamera/" + resourcePath;
                return ImageLibrary.GetResourceUri(documentCameraPath);
            }

            public static Uri Button
            {
                get { return GetResourceUri("corner_button.png"); }
            }

            public static Uri Accept
            {
                get { return GetResourceUri("accept.png"); }
            }

            public static Uri AcceptActive
            {
                get { return GetResourceUri("accept_down.png"); }
            }

            public static Uri Decline
            {
                get { return GetResourceUri("decline.png"); }
            }

            public static Uri DeclineActive
            {
                get { return GetResourceUri("decline_down.png"); }
            }

            public static Uri ZoomIn
            {
                get { return GetResourceUri("zoom_in.png"); }
            }

            public static Uri ZoomInActive
            {
                get { return GetResourceUri("zoom_in_down.png"); }
            }

            public static Uri ZoomOut
            {
                get { return GetResourceUri("zoom_out.png"); }
            }

            public static Uri ZoomOutActive
            {
                get { return GetResourceUri("zoom_out_down.png"); }
            }

            public static Uri Tail
            {
                get { return GetResourceUri("tail.png"); }
            }
        }

        /// <summary>
        /// This image sits directly under Images, without the DocumentCamera prefix.
        /// </summary>
        public static Uri VideoIcon
        {
            get { return GetResourceUri("video_icon.png"); }
        }
    }
}
