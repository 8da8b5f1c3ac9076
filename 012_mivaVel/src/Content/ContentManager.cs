using System;
using System.Collections.Generic;
using System.Windows.Media.Imaging;
using Microsoft.Win32;
using mivaVel.IO;
using Image = System.Windows.Controls.Image;
using System.Globalization;
using System.Windows;
using mivaVel.Table;
using mivaVel.Table.Utilities;

namespace mivaVel.Content
{
    /// <summary>
    /// Implements the content manager
    /// </summary>
    public sealed class ContentManager
    {
        /// <summary>
        /// Every call is forwarded to this framework, and its four events are re-raised from this
        /// manager with the same arguments.
        /// </summary>
        private ContentFrameworkBase m_framework;

        /// <summary>
        /// Fired when loading content is completed
        /// </summary>
        public event ContentEventHandler Loaded;
        /// <summary>
        /// Fired when saving content is completed
        /// </summary>
        public event ContentEventHandler Saved;
        /// <summary>
        /// Fired when loading progress changes
        /// </summary>
        public event ContentProgressEventHandler LoadingProgressChanged;
        /// <summary>
        /// Fired when saving progress changes
        /// </summary>
        public event ContentProgressEventHandler SavingProgressChanged;
        void OnLoaded(ContentEventArgs e)
        {            
            if (Loaded != null)
            {
                Loaded(this, e);
            }
        }

        void OnSaved(ContentEventArgs e)
        {            
            if (Saved != null)
            {
                Saved(this, e);
            }
        }
       
        void OnLoadingProgressChanged(ContentProgressEventArgs e)
        {            
            if (LoadingProgressChanged != null)
            {
                LoadingProgressChanged(this, e);
            }
        }

        void OnSavingProgressChanged(ContentProgressEventArgs e)
        {            
            if (SavingProgressChanged != null)
            {
                SavingProgressChanged(this, e);
            }
        }


        /// <summary>
        /// Constructor. Sets up the content framework.
        /// </summary>
        public ContentManager()
        {
            // The handlers are attached right after the framework is built, so every completion or
            // progress event it raises reaches this manager's subscribers.
            m_framework = new ContentFrameworkWPF();

            m_framework.Loaded += new ContentEventHandler(ContentFramework_Loaded);
            m_framework.Saved += new ContentEventHandler(ContentFramework_Saved);
            m_framework.LoadingProgressChanged += new ContentProgressEventHandler(ContentFramework_LoadingProgressChanged);
            m_framework.SavingProgressChanged += new ContentProgressEventHandler(ContentFramework_SavingProgressChanged);
        }
        /// <summary>
        /// Loads an image from the specified file asynchronously.
        /// </summary>
        /// <param name="fileName">name of image file to open</param>
        /// <returns>true if valid</returns>
        public bool LoadImage(string fileName)
        {
            return m_framework.LoadImage(fileName);
        }

        /// <summary>
        /// Load a sound
        /// </summary>
        /// <param name="fileName">path of sound file to load</param>
        /// <returns></returns>
        public bool LoadSound(string fileName)
        {
            return m_framework.LoadSound(fileName);
        }

        /// <summary>
        /// Load a video
        /// </summary>
        /// <param name="fileName">path to file</param>
        /// <returns></returns>
        public bool LoadVideo(string fileName)
        {
            return m_framework.LoadVideo(fileName);
        }

        /// <summary>
        /// Load an XML file
        /// </summary>
        /// <param name="fileName">path of XML file to load</param>
        /// <returns></returns>
        public bool LoadXml(string fileName)
        {
            return m_framework.LoadXml(fileName);
        }

        public bool LoadText(string fileName)
        {
            return m_framework.LoadText(fileName);
        }
  
        /// <summary>
        /// Returns the folder name which contains the app's content files
        /// </summary>
        /// <returns>Content folder as a string</returns>
        public string GetContentFolderForApp()
        {
            return m_framework.GetContentFolderForApp();
        }

        /// <summary>
        /// Each handler checks for subscribers before re-raising, so a framework event with nobody
        /// listening here does nothing.
        /// </summary>
        private void ContentFramework_Loaded(object sender, ContentEventArgs e)
        {
            if (Loaded != null)
            {
                OnLoaded(e);
            }
        }

        private void ContentFramework_Saved(object sender, ContentEventArgs e)
        {
            if (Saved != null)
            {
                OnSaved(e);
            }
        }

        private void ContentFramework_LoadingProgressChanged(object sender, ContentProgressEventArgs e)
        {
            if (LoadingProgressChanged != null)
            {
                OnLoadingProgressChanged(e);
            }
        }

        private void ContentFramework_SavingProgressChanged(object sender, ContentProgressEventArgs e)
        {
            if (SavingProgressChanged != null)
            {
                OnSavingProgressChanged(e);
            }
        }
         /// <summary>
        /// Convenience utility class to iterate through an array of filenames
        /// and load each one as a image for the user.
        /// </summary>
        public class ImageArrayLoader
        {
            public delegate void ImagesLoadedHandler(Object sender, System.EventArgs e);
            /// <summary>
            /// After the images have been loaded, this event will be triggered.
            /// </summary>
            public event ImagesLoadedHandler Completed;

            /// <summary>
            /// The loader keeps the caller's array as given, so its length fixes the size of Images
            /// and the number of completions Go waits for.
            /// </summary>
            string[] m_FNames;
            BitmapImage[] m_Images;
            Dictionary<string, BitmapImage> mLoadedContent;
            /// <summary>
            /// The counter is decremented without a lock, so two completions on different threads
            /// could both read the same value before writing.
            /// </summary>
            volatile int m_ImagesToLoad;  // When this goes to zero we're all done loading.

            /// <summary>
            /// Returns all the processed images after Go() and the <see cref="Completed"/> event.
            /// </summary>
            public BitmapImage[] Images
            {
                get { return m_Images; }
            }

            /// <summary>
            /// Constructs an instance of the ImageArrayLoader class. 
            /// </summary>
            /// <param name="fnames">List of filenames to use for FileOpen operations.</param>
            public ImageArrayLoader(string[] fnames)
            {
                m_FNames = fnames;
                m_Images = new BitmapImage[m_FNames.Length];
            }

            /// <summary>
            /// Kicks off the processing of all the images.
            /// </summary>
            public void Go()
            {
                // An empty file list sets the counter to zero, and since no load is started,
                // Completed never fires.
                m_ImagesToLoad = m_FNames.Length;
                mLoadedContent = new Dictionary<string, BitmapImage>();

                foreach (string fileName in m_FNames)
                {
                    // A separate ContentManager is made per file so that each Loaded event belongs
                    // to exactly one load.
                    ContentManager contentManager = new ContentManager();
                    contentManager.Loaded += new ContentEventHandler(singleImage_Loaded);
                    contentManager.LoadImage(fileName);
                }
            }

            void singleImage_Loaded(object sender, ContentEventArgs e)
            {
                BitmapImage img = e.Content as BitmapImage;

                lock (mLoadedContent)
                {
                    // Results are keyed by file name, so a name listed twice is stored once, and a
                    // null or empty name is never stored.
                    if (!string.IsNullOrEmpty(e.ContentFileName) && !mLoadedContent.ContainsKey(e.ContentFileName))
                    {
                        mLoadedContent.Add(e.ContentFileName, img);
                    }
                }

                // When this goes to zero be sure to fire the loadComplete event.
                m_ImagesToLoad--;

                if (m_ImagesToLoad == 0)
                {
                    if (Completed != null)
                    {
                        // Results are copied back in the order of the input names, so Images[i]
                        // matches fnames[i], and any file without a result is left null.
                        for (int i = 0; i < m_FNames.Length; ++i)
                        {
                            if (!string.IsNullOrEmpty(m_FNames[i]) && mLoadedContent.ContainsKey(m_FNames[i]))
                            {
                                m_Images[i] = mLoadedContent[m_FNames[i]];
                            }
                            else
                            {
                                m_Images[i] = null;
                            }
                        }
                        // Completed receives the event arguments of whichever load happened to
                        // finish last.
                        Completed(this, e);
                    }
                }
            }
        }

        public void Deserialize(Type type, string fileName)
        {
            m_framework.Deserialize(type, fileName);
        }
        
        public static double ToDouble(string value)
        {
            // Invariant culture keeps "." as the decimal separator whatever the machine's regional
            // settings are, so "1.5" parses as 1.5.
            return Double.Parse(value, NumberStyles.Float, CultureInfo.InvariantCulture.NumberFormat);
        }

        public static DateTime ToDateTime(string value)
        {
            // The escaped pattern matches "GMT" followed by a two-digit offset and a literal "00",
            // for example "Mon Jan 5 14:03:09 GMT+0100 2015".
            DateTime dateTime = DateTime.ParseExact(value,
                                @"ddd MMM d HH:mm:ss \G\M\Tzz\00\ yyyy",
                                CultureInfo.InvariantCulture);
            return dateTime;
        }
    }
}
