/*
 * Exposes the two life-change sound URIs, which ResourceHelper resolves as local resource paths,
 * building a new URI on each read.
 */
using System;
using System.Media;

using mivaVel.Resources;
using mivaVel.Table;

namespace NarrowItDown.Resources
{
    class SoundLibrary
    {
        public static Uri LifeLost { get { return GetResourceUri(@"Sounds/LifeLost.wav"); } }
        public static Uri LifeWon { get { return GetResourceUri(@"Sounds/LifeWon.wav"); } }

        private static Uri GetResourceUri(string resourcePath)
        {
            return ResourceHelper.GetLocalResourceUri(resourcePath);
        }
    }
}
