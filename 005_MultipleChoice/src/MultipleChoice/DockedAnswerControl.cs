using System.Windows;
using System.Windows.Controls;

namespace MultipleChoice
{
    /// <summary>
    /// Answer control for docked Multiple Choice menu
    /// </summary>
    public class DockedAnswerControl : AnswerControl
    {
        /// <summary>
        /// Initialization
        /// </summary>
        public DockedAnswerControl(int id, AnswerModel model, int color)
            : base(id, model, color)
        {
            // These sizes are set after the base constructor has already run with its own values.
            WIDTH = 64;
            HEIGHT = 64;

            ANSWERTEXT_MARGIN = 5;
            ANSWERTEXT_FONT_SIZE_LARGE = 9;
            ANSWERTEXT_FONT_SIZE_SMALL = 8;

            this.Width = WIDTH;
            this.Height = HEIGHT;

            // Disable unused gestures so that the control acts more like a static item
            this.IsRadialOrientEnabled = false;
            this.IsTranslateEnabled = false;
            this.IsRotateEnabled = false;
            this.IsScaleEnabled = false;

            m_IsDocked = true;

            // Show the answertext
            this.Loaded += new RoutedEventHandler(DockedAnswerControl_Loaded);
        }

        private void DockedAnswerControl_Loaded(object sender, RoutedEventArgs e)
        {
            ShowText();
        }
    }
}
