/*
 * WPF shader effect that feeds five values into the Darken.ps pixel shader. Each dependency
 * property is tied to a constant register, 0 to 4, through PixelShaderConstantCallback, so setting
 * the property updates that register. The PixelShader object is static and shared by every
 * DarkenEffect. The constructor pushes the input sampler and each property's default value into
 * the shader once, because registers are otherwise written only when a value changes.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace NarrowItDown.Shaders
{
    public class DarkenEffect : ShaderEffectBase
    {
        /// <summary>
        /// Register 0, default 0.0; registers 1 to 4 follow in declaration order. The number is the
        /// register the shader reads, so a property's index and the shader have to agree.
        /// </summary>
        public static readonly DependencyProperty MarginProperty =
            DependencyProperty.Register("Margin", typeof(double), typeof(DarkenEffect), new UIPropertyMetadata(
                    0.0, PixelShaderConstantCallback(0)));

        public static readonly DependencyProperty BrightnessProperty =
            DependencyProperty.Register("Brightness", typeof(double), typeof(DarkenEffect), new UIPropertyMetadata(
                    1.0, PixelShaderConstantCallback(1)));

        public static readonly DependencyProperty IntensityBaseProperty =
            DependencyProperty.Register("IntensityBase", typeof(double), typeof(DarkenEffect), new UIPropertyMetadata(
                    0.0, PixelShaderConstantCallback(2)));

        public static readonly DependencyProperty IntensityRangeProperty =
            DependencyProperty.Register("IntensityRange", typeof(double), typeof(DarkenEffect), new UIPropertyMetadata(
                    1.0, PixelShaderConstantCallback(3)));

        public static readonly DependencyProperty MarginColorProperty =
            DependencyProperty.Register("MarginColor", typeof(Color), typeof(DarkenEffect), new UIPropertyMetadata(
                    Colors.Black, PixelShaderConstantCallback(4)));

        // Note that we use a static link constructor so that we can reuse one instance for all instances of this class:
        private static PixelShader pshader = new PixelShader() { UriSource = ShaderEffectBase.MakePackUri( "Darken.ps" )};

        public DarkenEffect()
        {
            PixelShader = pshader; // Static link.

            // Without these calls the shader would hold no values until each property first
            // changes.
            UpdateShaderValue(InputProperty);
            UpdateShaderValue(MarginProperty);
            UpdateShaderValue(BrightnessProperty);
            UpdateShaderValue(IntensityBaseProperty);
            UpdateShaderValue(IntensityRangeProperty);
            UpdateShaderValue(MarginColorProperty);
        }

        /// <summary>
        /// Assignments go through SetValue, which triggers the property's register callback.
        /// </summary>
        public double Margin
        {
            get { return (double)GetValue(MarginProperty); }
            set { SetValue(MarginProperty, (object)value); }
        }

        public double Brightness
        {
            get { return (double)GetValue(BrightnessProperty); }
            set { SetValue(BrightnessProperty, (object)value); }
        }

        public double IntensityBase
        {
            get { return (double)GetValue(IntensityBaseProperty); }
            set { SetValue(IntensityBaseProperty, (object)value); }
        }

        public double IntensityRange
        {
            get { return (double)GetValue(IntensityRangeProperty); }
            set { SetValue(IntensityRangeProperty, (object)value); }
        }

        public Color MarginColor
        {
            get { return (Color)GetValue(MarginColorProperty); }
            set { SetValue(MarginColorProperty, (object)value); }
        }

    }
}
