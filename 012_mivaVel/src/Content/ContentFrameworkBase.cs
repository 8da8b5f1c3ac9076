/*
 * Abstract base for content loaders: derived classes implement the load methods and report results
 * through four events, raised via the protected On methods.
 */
using System;

namespace mivaVel.Content
{
    /// <summary>
    /// Base of the content frameworks behind ContentManager: loads an app's content files and
    /// reports each result through Loaded.
    /// </summary>
    public abstract class ContentFrameworkBase
    {
        public event ContentEventHandler Loaded;
        public event ContentEventHandler Saved;
        public event ContentProgressEventHandler LoadingProgressChanged;
        public event ContentProgressEventHandler SavingProgressChanged;

        /// <summary>
        /// In ContentFrameworkWPF the bool only says whether the file existed at call time; the
        /// content or error arrives through Loaded.
        /// </summary>
        public abstract bool LoadImage(string fileName);
        public abstract bool LoadSound(string fileName);
        public abstract bool LoadVideo(string fileName);
        public abstract bool LoadXml(string fileName);
        public abstract bool LoadText(string fileName);
        public abstract string GetContentFolderForApp();
        /// <summary>
        /// Returns nothing; the deserialized object comes through Loaded.
        /// </summary>
        public abstract void Deserialize(Type type, string fileName);

        /// <summary>
        /// With no handler attached nothing is raised, so derived classes may call these at any
        /// time.
        /// </summary>
        protected void OnLoaded(ContentEventArgs e)
        {
            if (Loaded != null)
            {
                Loaded(this, e);
            }
        }

        protected void OnSaved(ContentEventArgs e)
        {
            if (Saved != null)
            {
                Saved(this, e);
            }
        }

        protected void OnLoadingProgressChanged(ContentProgressEventArgs e)
        {
            if (LoadingProgressChanged != null)
            {
                LoadingProgressChanged(this, e);
            }
        }

        protected void OnSavingProgressChanged(ContentProgressEventArgs e)
        {
            if (SavingProgressChanged != null)
            {
                SavingProgressChanged(this, e);
            }
        }
    }
}
