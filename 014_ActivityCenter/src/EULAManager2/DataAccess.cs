using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlServerCe;
using System.Globalization;
using System.Threading;
using mivaVel.Table;
using mivaVel.Table.Utilities;
using ActivityCenter;

namespace ActivityCenter.EULAManager2
{
    /// <summary>
    /// Loads eulas from the database.
    /// </summary>
    public class DataAccess
    {
        #region Private Fields

        // Columns to select from the database
        const int ProductName = 0;
        /// <summary>
        /// These are column positions in the SELECT list built by GetQueryString: Name, ProductID,
        /// EulaID, then StringRTF only when the text is loaded.
        /// </summary>
        const int ProductID = 1;
        const int EulaID = 2;
        /// <summary>
        /// Column 3 exists only when loadEULAText is true, so read it only in that case.
        /// </summary>
        const int RTF = 3;

        // EulasToDisplay holds all of the eulas (stored as EulaIDs) that apply to this configuration
        private Dictionary<string, byte[]> m_EulasToDisplay;

        // The user's locale
        private string m_Locale;

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the eulas to display.
        /// </summary>
        public Dictionary<string, byte[]> EulasToDisplay
        {
            get
            {
                return m_EulasToDisplay;
            }
        }
        /// <summary>
        /// Gets the locale.
        /// </summary>
        public string Locale
        {
            get
            {
                return m_Locale;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Returns the connection string for eulas.sdf (embedded SQL database).
        /// </summary>
        public string ConnectionString()
        {
            return String.Format("DataSource=\"{0}\"", FileSystem.EulaDatabase);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DataAccess"/> class.
        /// </summary>
        /// <param name="loadEULAText">if set to <c>true</c> [load EULA text].</param>
        public DataAccess(bool loadEULAText)
        {
            // The constructor runs the query straight away, so EulasToDisplay is filled when
            // construction ends, or empty if no rows match.
            m_EulasToDisplay = new Dictionary<string, byte[]>();

            // the default value for locale will be the one from this machine, if its not right will get the en-US one
            m_Locale = TableManager.TableLocale;

            // Set the UI culture, as later we will be using WPF to display dialogs to the user.
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(m_Locale);
            // This must come after m_Locale is set, because the query binds @locale from it.
            LoadEulasToDisplay(loadEULAText);
        }

        /// <summary>
        /// This is a full query for returning the information we need.
        /// </summary>
        private string GetQueryString(bool loadEULAText)
        {
            string os = GetOSString(); // Vista, 7, etc.
            // The result is the last character of the service pack string. For example "Service
            // Pack 2" gives 2, and no service pack gives 0.
            int sp = GetSPString();    // SP3, SP2, SP1, no SP (--> 3, 2, 1 or 0)

            // LanguageID is a foreign key to the Languages table and depends on CountryCode.
            // Select the corresponding LanguageID out.
            string languageID = "(select LanguageID from Languages where Languages.CountryCode=@locale)";

            // A product could be qualified by OS (i.e., Windows 7), or it could be generic so we limit those by SP
            string productQueryString = "select ProductID, Name from Products where (Os='" + os + "' AND ServicePack='" + sp + "') OR Os=''";

            // SPs (service pack) since lower SPs get the same EULA, so we must select all lower versions
            // than the one being used on this machine. This isnt an issue for Windows 7 case since this is
            // its first version.
            if (sp > 1)
                productQueryString += "OR Os='" + os + "'";

            // Finally, select in the final version of the query, intersecting Product, Language and OS.
            string eulaProperties = "(select prodTable.Name, EulaID, EulaProperties.ProductID from EulaProperties JOIN " +
                languageID + " as langTable on EulaProperties.LanguageID=langTable.LanguageID JOIN (" + productQueryString + ") as prodTable on EulaProperties.ProductID=prodTable.ProductID)";

            // display_text vs false are used as a performance optimisation
            String display_text = (loadEULAText) ? ", Data.StringRTF" : String.Empty;

            // Select the EULA for this language/product/os from the list of EULAs we need to show (specified in the database as Not Agree).
            // Return EULA Text (.RTF format), product name (i.e., Atiwonder) and ProductID & EulaID which will be used as a key/index to the Dictionary for storage
            string query = "select eulaTable.Name, eulaTable.ProductID, Data.EulaID" + display_text + " from Data JOIN" +
                eulaProperties + " as eulaTable on Data.EulaID=eulaTable.EulaID WHERE Data.Agreed=0";

            return query;
        }



        /// <summary>
        /// Gets the OS string depending on the major and minor version
        /// </summary>
        private string GetOSString()
        {
            // Based on http://msdn.microsoft.com/en-us/library/ms724832(v=VS.85).aspx
            string os = "";
            // Only 6.0 and 6.1 are mapped to a name. Any other version returns "".
            if (Environment.OSVersion.Version.Major == 6 && Environment.OSVersion.Version.Minor == 0)
            {
                os = "Vista";      // 6.0
            }
            if (Environment.OSVersion.Version.Major == 6 && Environment.OSVersion.Version.Minor == 1)
            {
                os = "Windows 7";   // 6.1
            }

            return os;
        }

        /// <summary>
        /// Gets the int representing the Service Pack (returns an int).
        /// </summary>
        private int GetSPString()
        {
            string spString = Environment.OSVersion.ServicePack;
            // int.Parse throws if the service pack string does not end in a digit.
            if (spString.Length != 0)
            {
                string sp = Environment.OSVersion.ServicePack.Substring(Environment.OSVersion.ServicePack.Length - 1, 1);
                int spNumber = int.Parse(sp);
                return spNumber;
            }
            return 0;
        }

        /// <summary>
        /// Checks if it is the 4x3 table.  Used to solve a bug we couldn't reproduce on the 16x9 monitor.
        /// </summary>
        private bool IsStandardAspectRatio()
        {
            return Display.ScreenAspectRatio == mivaVel.Table.Utilities.Display.AspectRatio.Standard;
        }


        /// <summary>
        /// Scans the Eulas table for the appropriate ProductID, EulaID and Language and returns a hashtable.
        /// </summary>
        private void LoadEulasToDisplay(bool loadEULAText)
        {
            SqlCeConnection conn = new SqlCeConnection(ConnectionString());
            conn.Open();

            // get the query for this machine
            string queryString = GetQueryString(loadEULAText);

            // query and read into dictionary
            SqlCeCommand command = new SqlCeCommand(queryString, conn);
            command.Parameters.AddWithValue("@locale", m_Locale);
            SqlCeDataReader reader = command.ExecuteReader();
            while (reader.Read())
            {
                if (!reader.IsDBNull(0))
                {
                    byte[] rtfBytes;
                    if (loadEULAText)
                    {
                        // Calling GetBytes with a null buffer returns the field length, which is
                        // then used to size the array before the real read.
                        int length = (int)reader.GetBytes(RTF, 0, null, 0, Int32.MaxValue);
                        rtfBytes = new byte[length];
                        reader.GetBytes(RTF, 0, rtfBytes, 0, rtfBytes.Length);
                    }
                    else
                    {
                        // Without the text, each entry maps to an empty array. Callers then use
                        // only the keys.
                        rtfBytes = new byte[]{};
                    }

                    // Skip ATI and HP when the table is not 4x3
                    bool standardAspectRatio = IsStandardAspectRatio();
                    string productString = reader.GetString(ProductName);               
                    // On screens that are not 4x3, rows whose product name is exactly "ATI" or
                    // "HP" are left out.
                    bool skipAtiHP = !standardAspectRatio && ((productString == "ATI") || (productString == "HP"));
                    
                    // do work
                    if (!skipAtiHP)
                    {
                        // Key is * (position of *).  * is *dependent on how many apps are installed on the table for a given OS version*
                        // 7_36_ATI, 7_37_
                        string key = reader.GetInt32(EulaID) + "_" + reader.GetInt32(ProductID) + "_" + reader.GetString(ProductName);

                        // Converting bytes into RTF (i.e., the data the DBReader reads out of the datbase will be in byte form and 
                        // the DBreader doesnt have method for reading out RTF), so we take 2 steps, get from the DB as Bytes, then convert into RTF
                        m_EulasToDisplay.Add(key, rtfBytes);
                    }
                }
            }

            // The connection and reader are closed only on the normal path. An exception thrown
            // earlier leaves them open.
            conn.Close();
        }

        /// <summary>
        /// Accepts the EULA selected by the user, and saves their selection to the database.
        /// </summary>
        public void SetAgreed(int key, bool isAgreed=true)
        {
            // Agreed is stored as 1 for accepted and 0 for not accepted. Passing false puts a EULA
            // back on the list to display.
            int less = 1;
            if (false == isAgreed)
                less = 0;

            // open connection
            SqlCeConnection conn = new SqlCeConnection(ConnectionString());
            conn.Open();

            // update field, set agreed to 1, by selecting EulaID when EulaID is the key (ID of EULA)s
            string query = "update Data set Agreed=" + less + " where EulaID=" + key;

            SqlCeCommand command = new SqlCeCommand(query, conn);
            command.ExecuteNonQuery();
            conn.Close();
        }


        /// <summary>
        /// Resets our EULA database backup to have all set to false (not agreed).
        /// </summary>
        public void ResetEULAs()
        {
            //Open the database.
            SqlCeConnection conn = new SqlCeConnection(ConnectionString());
            conn.Open();

            // Sets all EULAs to false.
            string q = "update Data set Agreed=0" ;

            SqlCeCommand command = new SqlCeCommand(q, conn);
            command.ExecuteNonQuery();
            conn.Close();
        }

        #endregion
    }
}
