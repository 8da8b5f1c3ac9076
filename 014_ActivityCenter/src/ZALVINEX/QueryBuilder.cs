using System;
using System.Collections.Generic;
using System.Text;
using mivaVel.Table;

namespace ActivityCenter.ZALVINEX
{
    /// <summary>
    /// Builds a query string for requesting search results from the Activity Exchange Server.
    /// </summary>
    public class QueryBuilder
    {
        private static string kExchangeAddress = "http://exchange.example/table/";
        private string m_SearchTerm;
        private List<string> m_Subjects;
        private List<string> m_Grades;
        private List<string> m_Locales;
        private List<string> m_FileTypes;

        private int m_PageNo;
        private int m_PageSize;

        /// <summary>
        /// Basic constructor that assigns a default set of members based off of the current site being served.
        /// </summary>
        public QueryBuilder()
        {
            // These setters ignore invalid values, so a page number below zero or a page size
            // below one leaves the previous value in place.
            this.PageNo = 0;
            this.PageSize = 1;
            this.SearchTerm = string.Empty;

            this.Locales = new List<string>();
            // Because one locale is always present by default, Build adds the display and prefer
            // locale parameters unless a caller empties the list.
            this.Locales.Add("en_US");

            this.Subjects = new List<string>();
            this.Grades = new List<string>();
            this.FileTypes = new List<string>();
        }

        /// <summary>
        /// Sets the text to search for.
        /// </summary>
        public string SearchTerm
        {
            get
            {
                return this.m_SearchTerm;
            }
            set
            {
                this.m_SearchTerm = value;
            }
        }

        /// <summary>
        /// Sets the subjects to search for.
        /// </summary>
        public List<string> Subjects
        {
            get
            {
                return this.m_Subjects;
            }
            set
            {
                this.m_Subjects = value;
            }
        }

        /// <summary>
        /// Sets the grades to search for.
        /// </summary>
        public List<string> Grades
        {
            get
            {
                return this.m_Grades;
            }
            set
            {
                this.m_Grades = value;
            }
        }

        public List<string> FileTypes
        {
            get
            {
                return this.m_FileTypes;
            }
            set
            {
                this.m_FileTypes = value;
            }
        }

        /// <summary>
        /// Sets the languages that you would like to search for.
        /// </summary>
        public List<string> Locales
        {
            get
            {
                return this.m_Locales;
            }
            set
            {
                this.m_Locales = value;
            }
        }

        /// <summary>
        /// Sets the page number to the query string.
        /// </summary>
        public int PageNo
        {
            set
            {
                if (value >= 0)
                {
                    this.m_PageNo = value;
                }
            }
            private get
            {
                return this.m_PageNo;
            }
        }

        /// <summary>
        /// Sets the page size you would like to retrieve from the query string.
        /// </summary>
        public int PageSize
        {
            set
            {
                if (value > 0)
                {
                    this.m_PageSize = value;
                }
            }
            private get
            {
                return this.m_PageSize;
            }
        }

        /// <summary>
        /// This changes the address for every QueryBuilder instance, including ones already built.
        /// </summary>
        public static void OverwriteExchangeAddress(string address)
        {
            kExchangeAddress = address;
        }

        /// <summary>
        /// Builds the search query from the members assigned.
        /// Each member is pulled from the exchange server.
        /// </summary>
        /// <returns>The search query to execute.</returns>
        public string Build()
        {
            // setup the basic query string
            StringBuilder sb = new StringBuilder();
            // The search term is URL encoded; the other values are added as they are.
            sb.Append(kExchangeAddress).AppendFormat("search?q={0}", Uri.EscapeDataString(this.SearchTerm ?? string.Empty)).AppendFormat("&pageNum={0}", this.PageNo).AppendFormat("&maxResults={0}", this.PageSize);

            // append each subject
            if (this.Subjects.Count > 0)
            {
                foreach (string subject in this.Subjects)
                {
                    sb.AppendFormat("&subject={0}", subject);
                }
            }

            // append each grade
            if (this.Grades.Count > 0)
            {
                foreach (string grade in this.Grades)
                {
                    sb.AppendFormat("&grade={0}", grade);
                }
            }

			// With no file types chosen, both table applications and table content are requested,
			// instead of leaving the media type filter out.
			if (this.FileTypes.Count == 0)
			{
				sb.AppendFormat("&mediatype={0}", MediaType.TableApplication);
				sb.AppendFormat("&mediatype={0}", MediaType.TableContent);
			}
			else
			{
				foreach (string mediatype in this.FileTypes)
				{
					sb.AppendFormat("&mediatype={0}", mediatype);
				}
			}

            // append each locale
            foreach (string locale in this.Locales)
            {
                sb.AppendFormat("&locale={0}", locale);
            }

            // The table locale is written with underscores to match the "en_US" form of the locale
            // list. For example, "en-US" becomes "en_US".
            if (this.Locales.Count > 0)
            {
                string localeResult = TableManager.TableLocale;
                localeResult = localeResult.Replace('-', '_');
                sb.AppendFormat("&displayLocale={0}", localeResult);
                sb.AppendFormat("&preferLocale={0}", localeResult);
            }

            sb.AppendFormat("&tableModel={0}", ActivityCenterModel.Instance.TableModel.ToString());
            return sb.ToString();
        }

        public string BuildGetLocalesQuery()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append(kExchangeAddress).Append("listlocales");

            return sb.ToString();
        }

        public string BuildGetGradesQuery(string locale)
        {
            StringBuilder sb = new StringBuilder();

            sb.Append(kExchangeAddress).AppendFormat("listgrades?lang={0}", locale);

            return sb.ToString();
        }

        public string BuildGetSubjectsQuery(string locale)
        {
            StringBuilder sb = new StringBuilder();

            sb.Append(kExchangeAddress).AppendFormat("listsubjects?lang={0}", locale);

            return sb.ToString();
        }
    }
}
