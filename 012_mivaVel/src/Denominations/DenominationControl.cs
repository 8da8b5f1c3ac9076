using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using mivaVel.Resources;

namespace mivaVel.Denominations.Controls
{
    /// <summary>
    /// The face of one piece: the art of its denomination type with its value written on it.
    /// Money values are in hundredths of the unit (25 is 0.25); blocks are counted as they are.
    /// </summary>
    public class DenominationControl : Grid
    {
        public const double SIZE = 80;

        private const double FONT_SIZE = 22;

        private const double PULSE_OPACITY = 0.6;

        private const double PULSE_SECONDS = 0.8;

        public DenominationControl(int value, DenominationType type, DenominationStyle style)
        {
            Width = SIZE;
            Height = SIZE;

            Image image = new Image();
            image.Source = new BitmapImage(ResourceHelper.GetSharedResourceUri("Images/Denominations/" + type + ".png"));
            image.Stretch = Stretch.Fill;
            Children.Add(image);

            TextBlock text = new TextBlock();
            text.Text = type == DenominationType.Block ? value.ToString() : (value / 100.0).ToString("0.00");
            text.FontSize = FONT_SIZE;
            text.FontWeight = FontWeights.Bold;
            text.HorizontalAlignment = HorizontalAlignment.Center;
            text.VerticalAlignment = VerticalAlignment.Center;
            Children.Add(text);

            if (style == DenominationStyle.Animated)
            {
                DoubleAnimation pulse = new DoubleAnimation(1.0, PULSE_OPACITY, TimeSpan.FromSeconds(PULSE_SECONDS));
                pulse.AutoReverse = true;
                pulse.RepeatBehavior = RepeatBehavior.Forever;
                BeginAnimation(OpacityProperty, pulse);
            }
        }
    }
}
