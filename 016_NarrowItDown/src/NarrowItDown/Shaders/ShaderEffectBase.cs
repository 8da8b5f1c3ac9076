using System;
using System.Windows;
using System.Windows.Media.Effects;
using System.Windows.Media;

namespace NarrowItDown.Shaders
{
    /// <summary>
    /// Base class for HLSL shader effects. The shader is embedded in the DLL as a pack resource,
    /// so the pixel shader can be constructed with only a file name.
    /// 
    /// To creat a new shader effect:
    /// 1. place the *.ps file in the Resources/Shaders directory.
    /// 2. In the Resources/Shaders/Makefile add the name of the new file (non .ps version) to the OBJ list.
    /// 3. Define your effect as a subclass of ShaderEffectBase, copy one of the existing ones, shortening is fine.
    /// 4. Define the constructor of the effect, with the name of the file only.
    /// 5. In the constructor call UpdateShaderValue for every Dependency property you create.
    /// 6. Call the SetResourceReference method on the effect, in order to reference the system color theme correctly.
    /// </summary>
    public abstract class ShaderEffectBase : ShaderEffect
    {
        #region Construction:

        /// <summary>
        /// Sampler register 0 carries the element being rendered, so every subclass's shader reads
        /// its input from s0.
        /// </summary>
        public static readonly DependencyProperty InputProperty = ShaderEffect.RegisterPixelShaderSamplerProperty(
                "Input", typeof(ShaderEffectBase), 0);

        public static Uri MakePackUri( String szFile ) {
            System.Reflection.Assembly a = typeof( ShaderEffectBase ).Assembly;
            // The assembly's full name starts with its simple name before the first comma, and
            // only that simple name goes in the URI.
            String szAsmName = a.ToString().Split(',')[0];
            String szSubPath = "/" + szAsmName + ";component/Resources/Shaders/" + szFile;
            return new Uri("pack://application:,,," + szSubPath );
        }

        public Brush Input {
            get { return (Brush)GetValue( InputProperty ); }
            set { SetValue( InputProperty, value ); }
        }

        #endregion
    }
}
