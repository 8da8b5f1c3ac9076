/*
 * Sends HTTP GET requests to the one URL given at construction and turns the JSON reply into
 * arrays of results, locales, grades or subjects. Each Get method opens its own request through
 * GetResponse, so every call costs one round trip. It then deserializes the whole body with
 * Json.NET into a container type and returns one member of it. The NoThrow variants catch any
 * exception and return that member from a newly constructed container instead.
 */
using System;
using System.Net;
using System.IO;
using System.Text;

using Newtonsoft.Json;
using static mivaVel.Table.Utilities.Registry;

namespace ActivityCenter.ZALVINEX
{
    public class Query
    {
        /// <summary>
        /// In seconds; used for every request unless ResponseTimeout is changed before a Get call.
        /// </summary>
        private const double kDefaultResponseTimeout = 5.0;

        private string m_Query;

        public double ResponseTimeout
        {
            get;
            set;
        }

        public Query(string query)
        {
            m_Query = query;
            ResponseTimeout = kDefaultResponseTimeout;
        }

        private void SimulateFailure()
        {
            // A value of 1 throws to mimic a failed request; 0 and any other value return
            // normally.
            switch (Download.SimulateZALVINEXFailure)
            {
                case 0:
                    break;
                case 1:
                    throw new Exception("Something went wrong");
            }
        }

        private WebResponse GetResponse()
        {
            HttpWebRequest requestObject = (HttpWebRequest)WebRequest.Create(m_Query);
            requestObject.Accept = "application/json;charset=UTF-8";
            requestObject.Method = "GET";
            // HttpWebRequest takes whole milliseconds as an int, so the default 5.0 seconds
            // becomes 5000 and any fractional millisecond is truncated.
            requestObject.Timeout = (int)TimeSpan.FromSeconds(ResponseTimeout).TotalMilliseconds;
            // Throws a WebException on a timeout or an error status, and the plain Get methods
            // pass it on to their callers.
            return requestObject.GetResponse();
        }

        public ResultsData GetResults()
        {
            using (WebResponse response = GetResponse())
            {
                // The reader always decodes UTF-8, matching the charset requested in Accept. Both
                // usings dispose the response, which releases its connection.
                using (StreamReader sr = new StreamReader(response.GetResponseStream(), Encoding.GetEncoding("UTF-8")))
                {
                    JsonSerializer serializer = new JsonSerializer();
                    QueryResultContainer container = (QueryResultContainer)serializer.Deserialize(sr, typeof(QueryResultContainer));

                    // Only this member is kept; the rest of the deserialized container is
                    // discarded.
                    return container.notebookGallerySearchResults;
                }
            }
        }

        public LocaleData[] GetLocales()
        {
            using (WebResponse response = GetResponse())
            {
                using(StreamReader sr = new StreamReader(response.GetResponseStream(), Encoding.GetEncoding("UTF-8")))
                {
                    JsonSerializer serializer = new JsonSerializer();
                    LocalesResultContainer container = (LocalesResultContainer)serializer.Deserialize(sr, typeof(LocalesResultContainer));

                    return container.localeList;
                }
            }
        }

        public LocaleData[] GetLocalesNoThrow()
        {
            try
            {
                return GetLocales();
            }
            catch (Exception)
            {
                // The returned value comes from the container's own field initializer, not from
                // the server.
                return new LocalesResultContainer().localeList;
            }
        }

        public ListItemBase[] GetGrades()
        {
            using (WebResponse response = GetResponse())
            {
                using (StreamReader sr = new StreamReader(response.GetResponseStream(), Encoding.GetEncoding("UTF-8")))
                {
                    JsonSerializer serializer = new JsonSerializer();
                    GradesResultContainer container = (GradesResultContainer)serializer.Deserialize(sr, typeof(GradesResultContainer));

                    return container.gradeList;
                }
            }
        }

        public ListItemBase[] GetGradesNoThrow()
        {
            try
            {
                return GetGrades();
            }
            catch (Exception)
            {
                return new GradesResultContainer().gradeList;
            }
        }

        public ListItemBase[] GetSubjects()
        {
            using (WebResponse response = GetResponse())
            {
                using(StreamReader sr = new StreamReader(response.GetResponseStream(), Encoding.GetEncoding("UTF-8")))
                {
                    JsonSerializer serializer = new JsonSerializer();
                    SubjectsResultContainer container = (SubjectsResultContainer)serializer.Deserialize(sr, typeof(SubjectsResultContainer));

                    return container.subjectList;
                }
            }
        }

        public ListItemBase[] GetSubjectsNoThrow()
        {
            try
            {
                return GetSubjects();
            }
            catch(Exception)
            {
                return new SubjectsResultContainer().subjectList;
            }
        }
    }
}
