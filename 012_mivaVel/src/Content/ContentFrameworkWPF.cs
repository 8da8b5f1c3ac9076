using System;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Xml.Linq;
using System.Xml.Serialization;
using mivaVel.Table;

namespace mivaVel.Content
{
    /// <summary>
    /// Loads content from the app's folder under the table content directory. Each load but XML's
    /// finishes on the dispatcher of the thread that created the framework, after the Load call has
    /// returned, and raises Loaded with the content (BitmapImage, MediaElement, XDocument, string
    /// or the deserialized object) or with the error.
    /// </summary>
    internal class ContentFrameworkWPF : ContentFrameworkBase
    {
        private readonly Dispatcher m_dispatcher = Dispatcher.CurrentDispatcher;

        public override string GetContentFolderForApp()
        {
            // The app's folder is named after its Application class's namespace, as ContentConverter
            // names it; without an Application, after the program's assembly.
            string appName = Application.Current != null
                ? Application.Current.GetType().Namespace
                : Assembly.GetEntryAssembly().GetName().Name;
            return Path.Combine(TableManager.ContentDirectory, appName) + Path.DirectorySeparatorChar;
        }

        private string GetPath(string fileName)
        {
            return Path.IsPathRooted(fileName) ? fileName : Path.Combine(GetContentFolderForApp(), fileName);
        }

        /// <summary>
        /// Queues the load (XML is read at once: Loaded is raised before LoadXml returns, as
        /// Puzzle relies on); a missing name or file is reported through Loaded with its error, so
        /// Background_Loaded falls back to the default background.
        /// </summary>
        private bool Load(string fileName, Func<string, object> load, bool inline = false)
        {
            string path = string.IsNullOrEmpty(fileName) ? null : GetPath(fileName);
            bool exists = path != null && File.Exists(path);
            Action finish = () =>
            {
                object content = null;
                Exception error = null;
                try
                {
                    if (path == null || !File.Exists(path))
                    {
                        throw new FileNotFoundException("Content file not found", path);
                    }
                    long length = new FileInfo(path).Length;
                    content = load(path);
                    OnLoadingProgressChanged(new ContentProgressEventArgs(content, fileName, length, length));
                }
                catch (Exception e)
                {
                    content = null;
                    error = e;
                }
                OnLoaded(new ContentEventArgs(content, fileName, error, false));
            };
            if (inline)
                finish();
            else
                m_dispatcher.BeginInvoke(finish);
            return exists;
        }

        public override bool LoadImage(string fileName)
        {
            return Load(fileName, path =>
            {
                BitmapImage image = new BitmapImage();
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.UriSource = new Uri(path, UriKind.Absolute);
                image.EndInit();
                image.Freeze();
                return image;
            });
        }

        public override bool LoadSound(string fileName)
        {
            return Load(fileName, path => new MediaElement { Source = new Uri(path, UriKind.Absolute) });
        }

        public override bool LoadVideo(string fileName)
        {
            return Load(fileName, path => new MediaElement { Source = new Uri(path, UriKind.Absolute) });
        }

        public override bool LoadXml(string fileName)
        {
            return Load(fileName, path => XDocument.Load(path), true);
        }

        public override bool LoadText(string fileName)
        {
            return Load(fileName, path => File.ReadAllText(path));
        }

        public override void Deserialize(Type type, string fileName)
        {
            Load(fileName, path =>
            {
                using (FileStream stream = File.OpenRead(path))
                {
                    return new XmlSerializer(type).Deserialize(stream);
                }
            });
        }
    }
}
