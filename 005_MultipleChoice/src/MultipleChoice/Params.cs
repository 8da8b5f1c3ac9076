using System.Windows;
using System.Windows.Media;

namespace MultipleChoice
{
    public class Params
    {
        public Params()
        {
        }


        /// <summary>
        /// this Class is used to define properties for the
        /// feedback question type.
        /// </summary>
        public class QuestionControlFeedbackTextParams
        {
            public double FontSize = 15.0d;
            public double MaxWidth = 200.0d;

            public Thickness Margin = new Thickness(20);
            public TextWrapping TextWrapping = TextWrapping.Wrap;
            public Color Foreground = Colors.Yellow;
        }
    }
}
