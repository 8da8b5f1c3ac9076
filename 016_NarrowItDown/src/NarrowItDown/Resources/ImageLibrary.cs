/*
 * A static catalogue of image resource URIs, grouped by game area in nested classes. Every
 * property builds a new URI on each read through GetResourceUri. That helper prefixes "Images/"
 * and resolves the path against the executing assembly's simple name via ResourceHelper. The
 * nested classes call the outer private helper directly, which C# allows for nested types.
 * NarrowItDownBG chooses between two background files each time it is read.
 */
using System;
using System.Reflection;

using mivaVel.Resources;
using mivaVel.Table;

namespace NarrowItDown.Resources
{
    class ImageLibrary : ImageLibraryBase
    {
        // Places in the game
        public static Uri DropZoneSquare { get { return GetResourceUri(@"Drop-Zone-Square.png"); } }
        public static Uri DropZoneRounded { get { return GetResourceUri(@"Drop-Zone-Rounded.png"); } }
        public static Uri DropZone { get { return GetResourceUri(@"dropzone.png"); } }

        // In activity.xml
        public static Uri CardBlackBlueSmall { get { return GetResourceUri(@"card_back_blue_small.png"); } }
        public static Uri DefaultIcon { get { return GetResourceUri(@"icon.png"); } }
        public static Uri DefaultActivityImage { get { return GetResourceUri(@"DefaultActivityImage.png"); } }
        public static Uri NarrowItDownBG
        {
            get
            {
                // The check runs on every read, so the background chosen follows the current
                // aspect ratio rather than the one at startup.
                if (IsStandardAspectRatio())
                    return GetResourceUri(@"Narrow_it_down_BG_4x3.png");
                else
                    return GetResourceUri(@"Narrow_it_down_BG.png");
            }
        }

        public static Uri AccessBlocked { get { return GetResourceUri(@"access_blocked.png"); } }

        // Circle mask
        public static Uri CircleMask { get { return GetResourceUri(@"CircleMask.png"); } }

        // Life stuff
        public class Star
        {
            /// <summary>
            /// Lit and Dim are the two star faces that LifesLeft swaps between.
            /// </summary>
            public static Uri Lit { get { return GetResourceUri(@"star_lit.png"); } }
            public static Uri Dim { get { return GetResourceUri(@"star_dim.png"); } }
        }

        // Trash can images
        public class TrashCan
        {
            /// <summary>
            /// Each property maps one trash-can state to its file.
            /// </summary>
            public static Uri ClosedEnabled { get { return GetResourceUri(@"trash_can_normal.png"); } }
            public static Uri OpenEnabled { get { return GetResourceUri(@"trash_can_open_disabled.png"); } }
            public static Uri OpenDisabled2 { get { return GetResourceUri(@"trash_can_open_disabled2.png"); } }
            public static Uri ClosedConfirmed { get { return GetResourceUri(@"trash_can_frozen.png"); } }
        }

        // Arrow Sprite for card compare screen
        public class Arrow
        {
            /// <summary>
            /// Each arrow direction has a normal and a disabled image.
            /// </summary>
            public static Uri Left { get { return GetResourceUri(@"ArrowLeft.png"); } }
            public static Uri Right { get { return GetResourceUri(@"ArrowRight.png"); } }

            public static Uri LeftDisabled { get { return GetResourceUri(@"ArrowLeftDisabled.png"); } }
            public static Uri RightDisabled { get { return GetResourceUri(@"ArrowRightDisabled.png"); } }
        }

        // Spinner
        public class Spinner
        {
            /// <summary>
            /// Used by Spinner for its canvas background and for its sharp and blurred arrow
            /// images.
            /// </summary>
            public static Uri Background { get { return GetResourceUri(@"spinner_BG3.png"); } }
            public static Uri Arrow { get { return GetResourceUri(@"spinner_arrow3.png"); } }
            public static Uri ArrowBlur { get { return GetResourceUri(@"spinner_arrow3blur.png"); } }
        }

        // CardParking
        public class CardParking
        {
            public static Uri EyesClosed { get { return GetResourceUri(@"eyes_closed.png"); } }
            public static Uri TurnAroundRounded { get { return GetResourceUri(@"Turn-Around-Rounded.png"); } }
            public static Uri TurnAroundSquare { get { return GetResourceUri(@"Turn-Around-Square.png"); } }
            /// <summary>
            /// EyesClosed and Eyes_Closed both resolve to the same file.
            /// </summary>
            public static Uri Eyes_Closed { get { return GetResourceUri(@"eyes_closed.png"); } }
            public static Uri CheckMark { get { return GetResourceUri(@"check_mark.png"); } }
            public static Uri QuestionMark { get { return GetResourceUri(@"question_mark.png"); } }
        }

        // From private assembly resources
        private static Uri GetResourceUri(string resourcePath)
        {
            // An assembly's FullName starts with its simple name followed by a comma, so the first
            // split part is that name.
            string assemblyName = Assembly.GetExecutingAssembly().FullName.Split(',')[0];
            return ResourceHelper.GetAssemblyResourceUri(assemblyName, @"Images/" + resourcePath);
        }
    }
}
