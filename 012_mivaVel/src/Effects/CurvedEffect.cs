/*
 * Wraps a compiled pixel shader, loaded from an application resource, as a WPF effect whose one
 * sampler input (register 0) is exposed as the Input brush; all instances share a single static
 * shader object.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace mivaVel.Effects
{
    public class CurvedEffect : ShaderEffect
    {
        private static PixelShader m_shader;
        public static readonly DependencyProperty InputProperty;

        static CurvedEffect()
        {
            InputProperty = ShaderEffect.RegisterPixelShaderSamplerProperty("Input", typeof(CurvedEffect), 0);
            m_shader = new PixelShader();

            // If building the URI or setting the source throws, the exception is caught and the
            // type still initializes, leaving the shared shader without a source.
            try
            {
                m_shader = new PixelShader();

                Uri uri = new Uri("/mivaVel;component/Resources/Shaders/Curver.ps", UriKind.Relative);
                m_shader.UriSource = uri;
            }
            catch (Exception)
            {
            }
        }

        public CurvedEffect()
        {
            this.PixelShader = m_shader;
            // Pushes the current Input value to the shader's sampler register.
            this.UpdateShaderValue(InputProperty);
        }

        public Brush Input
        {
            get { return (Brush)this.GetValue(InputProperty); }
            set { this.SetValue(InputProperty, value); }
        }
    }
}
