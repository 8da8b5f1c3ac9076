/*
 * Maps named image assets to resource URIs under an "Images/" root, using nested static classes
 * that mirror the folder tree. Each nested class has its own private GetResourceUri that prepends
 * its folder name and passes the result to its enclosing class's GetResourceUri. The path grows
 * one segment per level until ImageLibrary.GetResourceUri adds "Images/" and calls
 * ResourceHelper.GetLocalResourceUri. Every property recomputes its URI on each read, and nothing
 * is cached. Several properties choose between two files by calling IsStandardAspectRatio at the
 * moment they are read.
 */
using System;
using mivaVel.Resources;

namespace ActivityCenter.Resources
{
    /// <summary>
    /// IsStandardAspectRatio is not declared here, so it comes from ImageLibraryBase. The class
    /// keeps no instance state, and every asset is reached through static members.
    /// </summary>
    public class ImageLibrary : ImageLibraryBase
    {
        /// <summary>
        /// Every nested GetResourceUri chain ends here, so changing the "Images/" prefix moves all
        /// assets at once. Nested classes may call this private method because C# gives nested
        /// types access to their enclosing type's private members.
        /// </summary>
        private static Uri GetResourceUri(string resourcePath)
        {
            return ResourceHelper.GetLocalResourceUri("Images/" + resourcePath);
        }

        /// <summary>
        /// A true result from IsStandardAspectRatio selects the 4x3 file, and false selects the
        /// 16x9 file. The check runs on every read, so the result follows the aspect ratio at that
        /// moment.
        /// </summary>
        public static Uri Background { get { return IsStandardAspectRatio() ? GetResourceUri("background_4x3.png") : GetResourceUri("background_16x9.png"); } }
        /// <summary>
        /// The name is passed unchanged, giving "Images/Tab Icons_USB_Black_128x128.png".
        /// </summary>
        public static Uri USBIcon { get { return GetResourceUri("Tab Icons_USB_Black_128x128.png"); } }
        public static Uri TableIcon { get { return GetResourceUri("Tab Icons_Table_Black_128x128.png"); } }
        public static Uri Signatures { get { return GetResourceUri("signatures.jpg"); } }
        public static Uri DoNotUnplug { get { return GetResourceUri("do_not_unplug.png"); } }

        public static Uri DialogWindow { get { return GetResourceUri("dialog_window_black.png"); } }

        /// <summary>
        /// Resolves under "Images/TeacherButtons/" and is also the parent folder for Volume.
        /// </summary>
        public class TeacherButtons
        {
            private static Uri GetResourceUri(string resourcePath)
            {
                // The call is qualified with ImageLibrary because an unqualified call here would
                // bind to this class's own GetResourceUri and recurse forever.
                return ImageLibrary.GetResourceUri("TeacherButtons/" + resourcePath);
            }

            public static Uri TotalLearners { get { return GetResourceUri("total_learners.png"); } }
            public static Uri Content { get { return GetResourceUri("sync_content.png"); } }
            public static Uri Orient { get { return GetResourceUri("orient.png"); } }
            public static Uri About { get { return GetResourceUri("about_icon.png"); } }
            public static Uri Settings { get { return GetResourceUri("settings.png"); } }
            public static Uri SmartProductUpdate { get { return GetResourceUri("SPU_2011_48x48.png"); } }

            /// <summary>
            /// This is the third level of nesting: Knob resolves to
            /// "Images/TeacherButtons/Volume/volume_knob.png".
            /// </summary>
            public class Volume
            {
                private static Uri GetResourceUri(string resourcePath)
                {
                    // The call goes through TeacherButtons rather than straight to ImageLibrary,
                    // so the "TeacherButtons/" segment is inserted before "Images/".
                    return ImageLibrary.TeacherButtons.GetResourceUri("Volume/" + resourcePath);
                }

                public static Uri Knob { get { return GetResourceUri("volume_knob.png"); } }
                public static Uri MutedBackground { get { return GetResourceUri("volume_muted_background.png"); } }
                public static Uri NormalBackground { get { return GetResourceUri("volume_unmuted_background.png"); } }
            }
        }

        /// <summary>
        /// Resolves under "Images/CornerButtons/".
        /// </summary>
        public class CornerButtons
        {
            private static Uri GetResourceUri(string resourcePath)
            {
                return ImageLibrary.GetResourceUri("CornerButtons/" + resourcePath);
            }

            public static Uri Shutdown { get { return GetResourceUri("corner_shutdown_button.png"); } }
            public static Uri Teacher { get { return GetResourceUri("corner_teacher_button.png"); } }
        }

        /// <summary>
        /// Resolves under "Images/Controls/". The two envelope properties point at two distinct
        /// files.
        /// </summary>
        public class Controls
        {
            private static Uri GetResourceUri(string resourcePath)
            {
                return ImageLibrary.GetResourceUri("Controls/" + resourcePath);
            }

            public static Uri Back { get { return GetResourceUri("back_arrow.png"); } }
            public static Uri BackDisabled { get { return GetResourceUri("back_arrow_disabled.png"); } }
            public static Uri Forward { get { return GetResourceUri("forward_arrow.png"); } }
            public static Uri ForwardDisabled { get { return GetResourceUri("forward_arrow_disabled.png"); } }
            public static Uri EnvelopeL2R { get { return GetResourceUri("envelope.png"); } }
            public static Uri EnvelopeR2L { get { return GetResourceUri("envelope-r2l.png"); } }
        }

        /// <summary>
        /// Images for the ZALVINEX tab live under "Images/ZALVINEXButtons/". Several file names contain
        /// spaces, and those spaces are part of the resource path.
        /// </summary>
        public class ZALVINEXButtons
        {
            private static Uri GetResourceUri(string resourcePath)
            {
                return ImageLibrary.GetResourceUri("ZALVINEXButtons/" + resourcePath);
            }

            /// <summary>
            /// Resolves to "Images/ZALVINEXButtons/Tab Icons_ZALVINEX_Black_128x128.png".
            /// </summary>
            public static Uri ZALVINEXIcon { get { return GetResourceUri("Tab Icons_ZALVINEX_Black_128x128.png"); } }

            public static Uri Down { get { return GetResourceUri("down_arrow.png"); } }
            public static Uri Up { get { return GetResourceUri("up_arrow.png"); } }

            /// <summary>
            /// Each search control has an up image and a down image in the same folder, and the two
            /// differ only by their suffix.
            /// </summary>
            public static Uri SearchButtonUp { get { return GetResourceUri("search_button_up.png"); } }
            public static Uri SearchButtonDown { get { return GetResourceUri("search_button_down.png"); } }
            public static Uri SearchToolbarUp { get { return GetResourceUri("search_toolbar_up.png"); } }
            public static Uri SearchToolbarDown { get { return GetResourceUri("search_toolbar_down.png"); } }
            public static Uri SearchStopUp { get { return GetResourceUri("search_stop_up.png"); } }
            public static Uri SearchStopDown { get { return GetResourceUri("search_stop_down.png"); } }

            public static Uri SearchWhite { get { return GetResourceUri("Search_Icon_White_48x48.png"); } }

            public static Uri Cancel { get { return GetResourceUri("cancel.png"); } }
            public static Uri ZALVINEX_Error { get { return GetResourceUri("zalvinex_error.png"); } }

            public static Uri ZALVINEX_NumPad { get { return GetResourceUri("NumberPad_300x180.png"); } }
            public static Uri NumPad_Backspace { get { return GetResourceUri("NumberPad_Backspace 48x48.png"); } }
            public static Uri NumPad_Checkmark { get { return GetResourceUri("NumberPad_Checkmark 48x48.png"); } }
            public static Uri Checkmark { get { return GetResourceUri("blue_checkmark.png"); } }
        }

        /// <summary>
        /// Groups diagnostic images under "Images/Diagnostics/". Its nested classes add the
        /// subfolders Common, 230i and 442i.
        /// </summary>
        public class Diagnostics
        {
            private static Uri GetResourceUri(string resourcePath)
            {
                return ImageLibrary.GetResourceUri("Diagnostics/" + resourcePath);
            }

            /// <summary>
            /// Resolves under "Images/Diagnostics/Common/". Its Background is a different file from
            /// ImageLibrary.Background and has no aspect variant.
            /// </summary>
            public class Common
            {
                private static Uri GetResourceUri(string resourcePath)
                {
                    return ImageLibrary.Diagnostics.GetResourceUri("Common/" + resourcePath);
                }

                public static Uri Background { get { return GetResourceUri("Background.png"); } }

                public static Uri Close { get { return GetResourceUri("Close.png"); } }
                public static Uri Rotate { get { return GetResourceUri("Rotate.png"); } }
            }

            /// <summary>
            /// The class name and the folder name differ: Table230i maps to the folder "230i", so
            /// renaming the class does not move any files.
            /// </summary>
            public class Table230i
            {
                private static Uri GetResourceUri(string resourcePath)
                {
                    return ImageLibrary.Diagnostics.GetResourceUri("230i/" + resourcePath);
                }

                public class Camera
                {
                    private static Uri GetResourceUri(string resourcePath)
                    {
                        // Trace for Concept01: "Camera/Concept-01-01.png", then "230i/Camera/...",
                        // then "Diagnostics/230i/Camera/...", and finally
                        // "Images/Diagnostics/230i/Camera/Concept-01-01.png".
                        return ImageLibrary.Diagnostics.Table230i.GetResourceUri("Camera/" + resourcePath);
                    }

                    /// <summary>
                    /// Concept01 through Concept17 each map their number to the two-digit suffix of
                    /// "Concept-01-NN.png", so Concept17 gives "Concept-01-17.png".
                    /// </summary>
                    public static Uri Concept01 { get { return GetResourceUri("Concept-01-01.png"); } }
                    public static Uri Concept02 { get { return GetResourceUri("Concept-01-02.png"); } }
                    public static Uri Concept03 { get { return GetResourceUri("Concept-01-03.png"); } }
                    public static Uri Concept04 { get { return GetResourceUri("Concept-01-04.png"); } }
                    public static Uri Concept05 { get { return GetResourceUri("Concept-01-05.png"); } }
                    public static Uri Concept06 { get { return GetResourceUri("Concept-01-06.png"); } }
                    public static Uri Concept07 { get { return GetResourceUri("Concept-01-07.png"); } }
                    public static Uri Concept08 { get { return GetResourceUri("Concept-01-08.png"); } }
                    public static Uri Concept09 { get { return GetResourceUri("Concept-01-09.png"); } }
                    public static Uri Concept10 { get { return GetResourceUri("Concept-01-10.png"); } }
                    public static Uri Concept11 { get { return GetResourceUri("Concept-01-11.png"); } }
                    public static Uri Concept12 { get { return GetResourceUri("Concept-01-12.png"); } }
                    public static Uri Concept13 { get { return GetResourceUri("Concept-01-13.png"); } }
                    public static Uri Concept14 { get { return GetResourceUri("Concept-01-14.png"); } }
                    public static Uri Concept15 { get { return GetResourceUri("Concept-01-15.png"); } }
                    public static Uri Concept16 { get { return GetResourceUri("Concept-01-16.png"); } }
                    public static Uri Concept17 { get { return GetResourceUri("Concept-01-17.png"); } }
                }
            }

            /// <summary>
            /// As with Table230i, the folder is "442i" without the class name's "Table" prefix.
            /// </summary>
            public class Table442i
            {
                private static Uri GetResourceUri(string resourcePath)
                {
                    return ImageLibrary.Diagnostics.GetResourceUri("442i/" + resourcePath);
                }

                public class Icons
                {
                    private static Uri GetResourceUri(string resourcePath)
                    {
                        return ImageLibrary.Diagnostics.Table442i.GetResourceUri("Icons/" + resourcePath);
                    }

                    public static Uri Overheated { get { return GetResourceUri("error_red_X.png"); } }
                    /// <summary>
                    /// Sick and Warning return the same file and so show the identical image, while
                    /// Overheated uses a separate file.
                    /// </summary>
                    public static Uri Sick { get { return GetResourceUri("warning_yellow_triangle.png"); } }
                    public static Uri Warning { get { return GetResourceUri("warning_yellow_triangle.png"); } }
                }
            }
        }

        public class DisplaySettings
        {
            private static Uri GetResourceUri(string resourcePath)
            {
                return ImageLibrary.GetResourceUri("DisplaySettings/" + resourcePath);
            }

            /// <summary>
            /// In this class a true IsStandardAspectRatio picks the 16x9 file and false picks the
            /// 4x3 file. The highlight variants follow the same pairing.
            /// </summary>
            public static Uri ScaleIcon { get { return IsStandardAspectRatio() ? GetResourceUri("scale_icon_16x9.png") : GetResourceUri("scale_icon_4x3.png"); } }
            public static Uri ScaleIconHighlight { get { return IsStandardAspectRatio() ? GetResourceUri("scale_icon_highlight_16x9.png") : GetResourceUri("scale_icon_highlight_4x3.png"); } }

            /// <summary>
            /// Stretch icons use the same pairing as the scale icons above: true gives the 16x9
            /// file.
            /// </summary>
            public static Uri StretchIcon { get { return IsStandardAspectRatio() ? GetResourceUri("stretch_icon_16x9.png") : GetResourceUri("stretch_icon_4x3.png"); } }
            public static Uri StretchIconHighlight { get { return IsStandardAspectRatio() ? GetResourceUri("stretch_icon_highlight_16x9.png") : GetResourceUri("stretch_icon_highlight_4x3.png"); } }

            /// <summary>
            /// DisplayScale has no aspect variant and always returns settings_scale.png.
            /// </summary>
            public static Uri DisplayScale { get { return GetResourceUri("settings_scale.png"); } }
            /// <summary>
            /// Here true selects settings_stretch_4x3.png and false selects
            /// settings_stretch_16x9.png.
            /// </summary>
            public static Uri DisplayStretch { get { return IsStandardAspectRatio() ? GetResourceUri("settings_stretch_4x3.png") : GetResourceUri("settings_stretch_16x9.png"); } }
        }

        public class ContentIcons
        {
            private static Uri GetResourceUri(string resourcePath)
            {
                return ImageLibrary.GetResourceUri("ContentIcons/" + resourcePath);
            }

            /// <summary>
            /// Folder icons follow the ScaleIcon pairing, so true gives the 16x9 file for both the
            /// plain and the special folder.
            /// </summary>
            public static Uri Folder { get { return IsStandardAspectRatio() ? GetResourceUri("folder_icon_16x9.png") : GetResourceUri("folder_icon_4x3.png"); } }
            public static Uri SpecialFolder { get { return IsStandardAspectRatio() ? GetResourceUri("special_folder_icon_16x9.png") : GetResourceUri("special_folder_icon_4x3.png"); } }
            public static Uri Activity { get { return GetResourceUri("table_file.png"); } }
            /// <summary>
            /// Activity16x9 returns table_file.png, the same file as Activity, whatever the aspect
            /// ratio.
            /// </summary>
            public static Uri Activity16x9 { get { return GetResourceUri("table_file.png"); } }
            public static Uri Application { get { return GetResourceUri("table_application.png"); } }
        }
    }
}
