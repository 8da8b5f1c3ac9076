using ActivityCenter.Controls;
using System;
using System.Collections.Generic;
using System.Linq;

/* Classes to store serialized service data
 * Do not change names or remove fields as they are used by the results data container
 */
namespace ActivityCenter.ZALVINEX
{
    /// <summary>
    /// Data structure that contains the data returned by the Notebook Gallery Search
    /// </summary>
    public class QueryResultContainer
    {
        /// <summary>
        /// Results
        /// </summary>
        public ResultsData notebookGallerySearchResults;
    }

    /// <summary>
    /// Results data
    /// </summary>
    public class ResultsData: ResultsDataBase
    {
        /// <summary>
        /// Results attribs
        /// <see cref="ResultItem"/>
        /// </summary>
        public ResultItem[] results;

        /// <summary>
        /// Initializes a new instance of the <see cref="ResultsData"/> class.
        /// </summary>
        public ResultsData()
        {
            // Starts as an empty array, so a response with no results still gives a safe
            // zero-length array.
            results = new ResultItem[0];
        }
    }

    /// <summary>
    /// Result Item
    /// </summary>
    public class ResultItem
    {
        /// <summary>
        /// FileName attrib
        /// </summary>
        public string fileName;
        /// <summary>
        /// description attrib
        /// </summary>
        public string description;
        /// <summary>
        /// locales attrib
        /// </summary>
        public string[] locales;        
        /// <summary>
        /// Download location attribute
        /// </summary>
        public string downloadLocation;
        /// <summary>
        /// UUID of the item
        /// </summary>
        public string uuid;
        /// <summary>
        /// title attribute
        /// </summary>
        public string title;
        /// <summary>
        /// keywords attribute
        /// </summary>
        public string[] keywords;
        /// <summary>
        /// file size attribute
        /// </summary>
        public int fileSize;
        /// <summary>
        /// media types
        /// </summary>
        public string[] mediaTypes;

        /// <summary>
        /// subject ids
        /// </summary>
        public string[] subjectIds;
        /// <summary>
        /// small image files
        /// </summary>
        public PreviewInfo[] smallImagePreviews;
        /// <summary>
        /// medium image files
        /// </summary>
        public PreviewInfo[] mediumImagePreviews;
        /// <summary>
        /// large image files
        /// </summary>
        public PreviewInfo[] largeImagePreviews;

        /// <summary>
        /// ZALVINEX Guid represented by the string format
        /// </summary>
        /// <value>The zalvinex GUID.</value>
        public Guid ZalvinexGuid
        {
            // A null or malformed uuid gives Guid.Empty, and no exception is thrown.
            get
            {
                Guid id = Guid.Empty;
                try
                {
                    // if it comes in as a string, it has to be converted to Guid
                    id = new Guid(this.uuid);
                }
                catch (Exception)
                {
                }

                return id;
            }
        }
    }

    /// <summary>
    /// Preview Info file information
    /// </summary>
    public class PreviewInfo
    {
        /// <summary>
        /// The pixel height of a skin
        /// </summary>
        public int height;
        /// <summary>
        /// thpixel width of a skin
        /// </summary>
        public int width;
        /// <summary>
        /// the full path to the skin
        /// </summary>
        public string downloadLocation;
    }

    /// <summary>
    /// Represents the list of objects that result from a Locales request through ZALVINEX
    /// </summary>
    public class LocalesResultContainer
    {
        /// <summary>
        /// List of locales
        /// </summary>
        public LocaleData[] localeList;

        /// <summary>
        /// ctor
        /// </summary>
        public LocalesResultContainer()
        {            
            // The array starts empty, so consumers can iterate over it when the service returns no
            // locales.
            localeList = new LocaleData[0];
        }
    }

    /// <summary>
    /// Represents the data attributes for a single locale
    /// </summary>
    public class LocaleData
    {
        /// <summary>
        /// name of the locale
        /// </summary>
        public string localeName;

        /// <summary>
        /// name to display
        /// </summary>
        public string displayName;

        /// <summary>
        /// uri for searches
        /// </summary>
        public string uri;
    }

    /// <summary>
    /// Base for grades and subjects because grades and subjects both
    /// return this data
    /// </summary>
    public class ListItemBase
    {
        /// <summary>
        /// NAme of the list item
        /// </summary>
        public string displayName;
        /// <summary>
        /// uri for the item in the given local
        /// </summary>
        public string uri;
        /// <summary>
        /// Code of the item ( uri )
        /// </summary>
        public string Code
        {
            // A null uri throws a NullReferenceException here. Only an empty uri is handled.
            get
            {
                // don't bother doing anything if there's no path
                if(uri.Length == 0)
                    return String.Empty;

                // find the last slash
                int index = uri.LastIndexOf('/');
                // The code is the last path segment. For example, "a/b/grade5" gives "grade5", and
                // a uri ending in "/" gives an empty string.
                if(index == -1)
                    return String.Empty;

                //return what's after the slash, to the end of the string
                return uri.Substring(index + 1);
            }
        }
    }

    /// <summary>
    /// List of grade level data returned from a Grades request through ZALVINEX
    /// </summary>
    public class GradesResultContainer
    {
        /// <summary>
        /// Object that will serialize from an object of type [ { displayName = BlahBlah, uri = BlahBlah }, ... ]
        /// </summary>
        public ListItemBase[] gradeList;

        /// <summary>
        /// CTOR
        /// </summary>
        public GradesResultContainer()
        {
            // The array starts empty for the same reason as localeList.
            gradeList = new ListItemBase[0];
        }
    }

    /// <summary>
    /// List of Subject data returned from a Subjects request through ZALVINEX
    /// </summary>
    public class SubjectsResultContainer
    {
        /// <summary>
        /// Object that will serialize from an object of type [ { displayName = BlahBlah, uri = BlahBlah }, ... ]
        /// </summary>
        public ListItemBase[] subjectList;

        /// <summary>
        /// CTOR, Object()
        /// </summary>
        public SubjectsResultContainer()
        {
            subjectList = new ListItemBase[0];
        }
    }
}
