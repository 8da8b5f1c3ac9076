using System;

namespace mivaVel.Resources
{
    /// <summary>
    /// Base of the resource frameworks behind ResourceHelper: resource URIs and image loading.
    /// </summary>
    public abstract class ResourceFrameworkBase
    {
        public abstract Uri GetSharedResourceUri(string resourcePath);
        public abstract Uri GetLocalResourceUri(string resourcePath);
        public abstract Uri GetAssemblyResourceUri(string assembly, string resourcePath);
        public abstract void LoadImageFromResource(Uri uri, EventHandler handler);
    }
}
