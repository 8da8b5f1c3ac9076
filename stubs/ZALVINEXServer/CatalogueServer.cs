// Stand-in for the online content exchange server (ZALVINEX): an HTTP server on this machine that answers the
// routes the shell's online tab calls (listlocales, listgrades, listsubjects, search) from the catalogue file
// it holds, and serves the catalogue's packs and thumbnails from disk under files/.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;

namespace ZALVINEXServer
{
    /// <summary>catalogue.json: the locales with their grades and subjects, and the items.</summary>
    public class Catalogue
    {
        public List<CatalogueLocale> locales = new List<CatalogueLocale>();
        public List<CatalogueItem> items = new List<CatalogueItem>();
    }

    public class CatalogueLocale
    {
        public string localeName;
        public string displayName;
        public List<CatalogueEntry> grades = new List<CatalogueEntry>();
        public List<CatalogueEntry> subjects = new List<CatalogueEntry>();
    }

    public class CatalogueEntry
    {
        public string code;
        public string displayName;
    }

    public class CatalogueItem
    {
        public string uuid;
        public string title;
        public string description;
        /// <summary>Path of the pack or bundle below the catalogue folder.</summary>
        public string file;
        /// <summary>Path of the thumbnail (PNG) below the catalogue folder.</summary>
        public string thumbnail;
        public string[] mediaTypes = new string[0];
        public string[] locales = new string[0];
        public string[] subjectIds = new string[0];
        public string[] gradeIds = new string[0];
        public string[] keywords = new string[0];
    }

    public class CatalogueServer : IDisposable
    {
        private readonly string m_Folder;
        private readonly HttpListener m_Listener = new HttpListener();
        private Thread m_Thread;

        public CatalogueServer(string catalogueFolder)
        {
            m_Folder = Path.GetFullPath(catalogueFolder);
        }

        /// <summary>The address the client is pointed at (ends with '/').</summary>
        public string BaseAddress { get; private set; }

        /// <summary>The catalogue shipped beside the program.</summary>
        public static string DefaultFolder
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ZALVINEXCatalogue"); }
        }

        public void Start(int port)
        {
            BaseAddress = "http://127.0.0.1:" + port + "/";
            m_Listener.Prefixes.Add(BaseAddress);
            m_Listener.Start();
            m_Thread = new Thread(Serve) { IsBackground = true, Name = "ZALVINEXServer" };
            m_Thread.Start();
        }

        public void Dispose()
        {
            if (m_Listener.IsListening)
            {
                m_Listener.Close();
            }
        }

        private void Serve()
        {
            while (m_Listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = m_Listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            HttpListenerResponse response = context.Response;
            try
            {
                string path = context.Request.Url.AbsolutePath;
                if (path.StartsWith("/files/"))
                {
                    SendFile(response, Uri.UnescapeDataString(path.Substring(1)));
                    return;
                }

                Catalogue catalogue = JsonConvert.DeserializeObject<Catalogue>(File.ReadAllText(Path.Combine(m_Folder, "catalogue.json")));
                var query = context.Request.QueryString;
                object answer;
                switch (path)
                {
                    case "/listlocales":
                        answer = new { localeList = catalogue.locales.Select(l => new { l.localeName, l.displayName, uri = BaseAddress + "locales/" + l.localeName }) };
                        break;
                    case "/listgrades":
                        answer = new { gradeList = Entries(catalogue, query["lang"], l => l.grades, "grades") };
                        break;
                    case "/listsubjects":
                        answer = new { subjectList = Entries(catalogue, query["lang"], l => l.subjects, "subjects") };
                        break;
                    case "/search":
                        answer = Search(catalogue, query);
                        break;
                    default:
                        Fail(response, 404, "no such route: " + path);
                        return;
                }
                Send(response, "application/json;charset=UTF-8", Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(answer)));
            }
            catch (FormatException e)
            {
                Fail(response, 400, e.Message);
            }
            catch (Exception e)
            {
                Fail(response, 500, e.Message);
            }
        }

        private IEnumerable<object> Entries(Catalogue catalogue, string lang, Func<CatalogueLocale, List<CatalogueEntry>> list, string kind)
        {
            CatalogueLocale locale = catalogue.locales.FirstOrDefault(l => l.localeName == lang);
            if (locale == null)
            {
                return new object[0];
            }
            // The client takes the code from the last segment of the uri.
            return list(locale).Select(e => new { e.displayName, uri = BaseAddress + kind + "/" + lang + "/" + e.code });
        }

        private object Search(Catalogue catalogue, System.Collections.Specialized.NameValueCollection query)
        {
            int page = Number(query["pageNum"], 0, "pageNum");
            int size = Number(query["maxResults"], 1, "maxResults");
            string[] words = (query["q"] ?? string.Empty).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

            List<CatalogueItem> found = catalogue.items.Where(item =>
                words.All(w => Contains(item.title, w) || Contains(item.description, w) || item.keywords.Any(k => Contains(k, w)))
                && AnyOf(item.subjectIds, query.GetValues("subject"))
                && AnyOf(item.gradeIds, query.GetValues("grade"))
                && AnyOf(item.mediaTypes, query.GetValues("mediatype"))
                && AnyOf(item.locales, query.GetValues("locale"))).ToList();

            return new
            {
                notebookGallerySearchResults = new
                {
                    TotalResults = found.Count,
                    results = found.Skip(page * size).Take(size).Select(Result).ToArray()
                }
            };
        }

        private object Result(CatalogueItem item)
        {
            string file = Path.Combine(m_Folder, item.file);
            object[] previews = new object[0];
            if (!string.IsNullOrEmpty(item.thumbnail))
            {
                int[] size = PngSize(Path.Combine(m_Folder, item.thumbnail));
                previews = new object[] { new { width = size[0], height = size[1], downloadLocation = Address(item.thumbnail) } };
            }
            return new
            {
                fileName = Path.GetFileName(item.file),
                item.description,
                item.locales,
                downloadLocation = Address(item.file),
                item.uuid,
                item.title,
                item.keywords,
                fileSize = (int)new FileInfo(file).Length,
                item.mediaTypes,
                item.subjectIds,
                smallImagePreviews = previews,
                mediumImagePreviews = new object[0],
                largeImagePreviews = new object[0]
            };
        }

        private string Address(string relativePath)
        {
            return BaseAddress + string.Join("/", relativePath.Split('/').Select(Uri.EscapeDataString));
        }

        private static int Number(string text, int least, string name)
        {
            int value;
            if (text == null || !int.TryParse(text, out value) || value < least)
            {
                throw new FormatException(name + " must be a whole number from " + least + ": " + text);
            }
            return value;
        }

        private static bool Contains(string text, string word)
        {
            return text != null && text.IndexOf(word, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>No value asked for means no restriction; otherwise the item needs one of them.</summary>
        private static bool AnyOf(string[] itemValues, string[] asked)
        {
            return asked == null || asked.Length == 0 || itemValues.Intersect(asked).Any();
        }

        /// <summary>Width and height from the PNG header (IHDR).</summary>
        private static int[] PngSize(string path)
        {
            byte[] head = new byte[24];
            using (FileStream fs = File.OpenRead(path))
            {
                fs.Read(head, 0, head.Length);
            }
            return new[] { BigEndian(head, 16), BigEndian(head, 20) };
        }

        private static int BigEndian(byte[] b, int at)
        {
            return (b[at] << 24) | (b[at + 1] << 16) | (b[at + 2] << 8) | b[at + 3];
        }

        private void SendFile(HttpListenerResponse response, string relativePath)
        {
            string file = Path.GetFullPath(Path.Combine(m_Folder, relativePath.Replace('/', Path.DirectorySeparatorChar)));
            if (!file.StartsWith(m_Folder + Path.DirectorySeparatorChar) || !File.Exists(file))
            {
                Fail(response, 404, "no such file: " + relativePath);
                return;
            }
            Send(response, file.EndsWith(".png") ? "image/png" : "application/octet-stream", File.ReadAllBytes(file));
        }

        private static void Send(HttpListenerResponse response, string contentType, byte[] body)
        {
            try
            {
                response.ContentType = contentType;
                response.ContentLength64 = body.Length;
                response.OutputStream.Write(body, 0, body.Length);
                response.Close();
            }
            catch (Exception)
            {
                // the client went away
            }
        }

        private static void Fail(HttpListenerResponse response, int status, string message)
        {
            response.StatusCode = status;
            Send(response, "text/plain;charset=UTF-8", Encoding.UTF8.GetBytes(message));
        }
    }
}
