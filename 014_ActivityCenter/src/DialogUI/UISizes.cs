/*
 * Shared integer constants for the standard icon margin and font size, and for the dialog bottom
 * buttons' font size, margin and width.
 */
namespace ActivityCenter.DialogUI
{
    internal class UISizes
    {
        public const int STANDARD_ICON_MARGIN = 5;
        public const int STANDARD_FONT_SIZE = 18;
        public const int DIALOG_BOTTOM_BUTTON_FONT_SIZE = 36;
        public const int DIALOG_BOTTOM_BUTTON_MARGIN = 10;
        public const int DIALOG_BOTTOM_BUTTON_WIDTH = 220;
    }
}
