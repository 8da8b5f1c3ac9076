#pragma warning disable 1591

namespace AdditionPlus.Resources {
    
    
    /// <summary>
    /// ImageLibrary
    /// </summary>
    public partial class ImageLibrary : mivaVel.Resources.ImageLibraryBase {
        
        /// <summary>
        /// Backgrounds
        /// </summary>
        public partial class Backgrounds {
            
            /// <summary>
            /// Black
            /// </summary>
            public static System.Uri Black {
                get {
                    return GetResourceUri(mivaVel.Resources.ImageLibraryBase.BuildAspectImage("black"));
                }
            }
        }
    }
}
