using System.Windows;
using System.Windows.Media.Effects;

namespace NarrowItDown.Shaders
{
    /// <summary>
    /// Passes one Margin constant to Framed.ps.
    /// </summary>
    public class FramedEffect : ShaderEffectBase
    {
        /// <summary>
        /// Bound to shader constant register c0; the register number must match the one declared in
        /// Framed.ps.
        /// </summary>
        public static readonly DependencyProperty MarginProperty =
            DependencyProperty.Register("Margin", typeof(double), typeof(FramedEffect), new UIPropertyMetadata(
                    0.0, PixelShaderConstantCallback(0)));

        // Note that we use a static link constructor so that we can reuse one instance for all instances of this class:
        private static PixelShader pshader = new PixelShader() { UriSource = ShaderEffectBase.MakePackUri( "Framed.ps" )};

        /// <summary>
        /// Each UpdateShaderValue pushes the current value to the shader, because the constant
        /// callbacks fire only on later changes.
        /// </summary>
        public FramedEffect()
        {
            PixelShader = pshader;
            UpdateShaderValue(InputProperty);
            UpdateShaderValue(MarginProperty);
        }

        public double Margin
        {
            get { return (double)GetValue(MarginProperty); }
            set { SetValue(MarginProperty, (object)value); }
        }

    }
}
