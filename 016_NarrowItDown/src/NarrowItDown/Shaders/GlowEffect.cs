/*
 * Shader effect that draws with Glow.ps using three inputs: GlowSize in register 0 (default 0.1),
 * GlowColor in register 1 (default green) and GlowMargin in register 2 (default 0.0). One static
 * PixelShader serves every instance, and the constructor pushes the sampler input and each default
 * into the shader.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace NarrowItDown.Shaders
{
    public class GlowEffect : ShaderEffectBase
    {
        /// <summary>
        /// Changing any of these properties runs its register callback, so the shader receives the
        /// new value.
        /// </summary>
        public static readonly DependencyProperty GlowSizeProperty =
                DependencyProperty.Register("GlowSize", typeof(double), typeof(GlowEffect), new UIPropertyMetadata(
                        0.1, PixelShaderConstantCallback(0)));

        public static readonly DependencyProperty GlowColorProperty =
                DependencyProperty.Register("GlowColor", typeof(Color), typeof(GlowEffect), new UIPropertyMetadata(
                        Colors.Green, PixelShaderConstantCallback(1)));

        public static readonly DependencyProperty GlowMarginProperty =
                DependencyProperty.Register("GlowMargin", typeof(double), typeof(GlowEffect), new UIPropertyMetadata(
                        0.0, PixelShaderConstantCallback(2)));

        // Note that we use a static link constructor so that we can reuse one instance for all instances of this class:
        private static PixelShader pShader = new PixelShader() { UriSource = ShaderEffectBase.MakePackUri( "Glow.ps" )};

        public GlowEffect()
        {
            PixelShader = pShader;
            UpdateShaderValue(InputProperty); // called only once at object constructor time
            // The order of these calls does not matter, since each one writes its own register.
            UpdateShaderValue(GlowColorProperty);
            UpdateShaderValue(GlowSizeProperty);
            UpdateShaderValue(GlowMarginProperty);
        }

        public double GlowSize
        {
            get { return (double)GetValue(GlowSizeProperty); }
            set { SetValue(GlowSizeProperty, (object)value); }
        }

        public Color GlowColor
        {
            get { return (Color)GetValue(GlowColorProperty); }
            set { SetValue(GlowColorProperty, (object)value); }
        }

        public double GlowMargin
        {
            get { return (double)GetValue(GlowMarginProperty); }
            set { SetValue(GlowMarginProperty, (object)value); }
        }
    }
}
