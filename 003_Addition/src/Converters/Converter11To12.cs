/*
 * Upgrades an Addition content folder from config format 1.1 to 1.2. CheckVersion accepts only
 * "1.1". Deserialize reads dir + "config.xml", takes the audio, background and instructions, and
 * maps the CountType attribute to an activity type and a list of allowed denominations. It then
 * reads the root attributes holding counts, but only for names on that list. Serialize writes a
 * new config.xml with version 1.2, an ActivityType element and a Denominations element that gives
 * each positive count with its face value. All of this passes through instance fields, so
 * Deserialize has to run first on the same instance, or the defaults (Fingers, no counts) are
 * written.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using mivaVel.ContentConverter;
using Addition;

namespace Converters
{
    class Converter11To12 : IConverter
    {
        #region Constants
        /// <summary>
        /// Appended to dir without a separator, so dir must end with one: "content" + "config.xml"
        /// would give "contentconfig.xml".
        /// </summary>
        private const string CONFIG_XML = "config.xml";
        private const string TABLE_APPLICATION = "TableApplication";
        private const string APPLICATION_NAME = "Addition";
        private const string NAME = "name";
        private const string VERSION = "version";
        /// <summary>
        /// Only this exact string passes CheckVersion. Serialize always writes NEW_VERSION in its
        /// place.
        /// </summary>
        private const string OLD_VERSION = "1.1";
        private const string NEW_VERSION = "1.2";

        private const string INSTRUCTIONS = "Instructions";
        private const string AUDIO = "audio";
        private const string AUDIO_MODE = "audioMode";
        private const string AUDIO_MODE_FILE = "file";
        private const string AUDIO_CONTENT = "audioContent";
        private const string BACKGROUND = "background";

        private const string ACTIVITY_TYPE = "ActivityType";
        private const string COUNT_TYPE = "CountType";

        /// <summary>
        /// Compared with the lower-cased CountType value, so case is ignored: "Canada" and "CANADA"
        /// both select CAD.
        /// </summary>
        private const string CANADA = "canada";
        private const string USA = "us";
        private const string EUROPE = "europe";
        private const string UK = "uk";
        private const string BRAZIL = "brazil";
        private const string RUSSIA = "russia";
        private const string AUSTRALIA = "australia";
        private const string MEXICO = "mexico";
        private const string CHINA = "china";
        private const string BLOCK = "block";
        private const string FINGERS = "fingers";

        private const string DENOMINATIONS = "Denominations";
        private const string DENOMINATION = "Denomination";
        private const string COUNT = "count";

        /// <summary>
        /// These are both the names of the 1.1 count attributes on the root and the entries of the
        /// lists below. Serialize writes each one as its numeric face value, so TwentyFive becomes
        /// 25.
        /// </summary>
        private const string ONE = "One";
        private const string TWO = "Two";
        private const string FIVE = "Five";
        private const string TEN = "Ten";
        private const string TWENTY = "Twenty";
        private const string TWENTY_FIVE = "TwentyFive";
        private const string FIFTY = "Fifty";
        private const string ONE_HUNDRED = "OneHundred";
        private const string TWO_HUNDRED = "TwoHundred";
        private const string FIVE_HUNDRED = "FiveHundred";
        private const string ONE_THOUSAND = "OneThousand";
        private const string TWO_THOUSAND = "TwoThousand";
        #endregion

        #region Denomination Country Lists
        /// <summary>
        /// Each list gives the count attributes accepted for one CountType. A count whose name is
        /// not on the chosen list is ignored and stays 0: a Two attribute with CountType "us" is
        /// dropped.
        /// </summary>
        private List<string> CDN_DENOM = new List<string>
        {
            ONE, FIVE, TEN, TWENTY_FIVE, ONE_HUNDRED, TWO_HUNDRED
        };

        private List<string> USD_DENOM = new List<string>
        {
            ONE, FIVE, TEN, TWENTY_FIVE, ONE_HUNDRED
        };

        private List<string> EUR_DENOM = new List<string>
        {
            ONE, TWO, FIVE, TEN, TWENTY, FIFTY, ONE_HUNDRED, TWO_HUNDRED
        };

        private List<string> GBP_DENOM = new List<string>
        {
            ONE, TWO, FIVE, TEN, TWENTY, FIFTY, ONE_HUNDRED, TWO_HUNDRED
        };

        private List<string> BRL_DENOM = new List<string>
        {
            ONE, FIVE, TEN, TWENTY_FIVE, FIFTY, ONE_HUNDRED
        };

        private List<string> RUB_DENOM = new List<string>
        {
            ONE, TEN, ONE_HUNDRED, TWO_HUNDRED, FIVE_HUNDRED
        };

        private List<string> AUD_DENOM = new List<string>
        {
            FIVE, TEN, TWENTY, ONE_HUNDRED, TWO_HUNDRED
        };

        private List<string> MXN_DENOM = new List<string>
        {
            FIVE, TEN, TWENTY, FIFTY, ONE_HUNDRED, FIVE_HUNDRED, ONE_THOUSAND, TWO_THOUSAND
        };

        private List<string> CNY_DENOM = new List<string>
        {
            TEN, FIFTY, ONE_HUNDRED
        };

        private List<string> BLOCKS_DENOM = new List<string>
        {
            ONE, FIVE, TEN, TWENTY_FIVE, FIFTY, ONE_HUNDRED
        };

        /// <summary>
        /// Empty, so a fingers activity imports no counts and writes an empty Denominations
        /// element. Fingers is also the default.
        /// </summary>
        private List<string> FINGERS_DENOM = new List<string>();
        #endregion

        /// <summary>
        /// These three stay null until Deserialize finds a non-empty value. Serialize leaves out
        /// the matching attribute or content while a field is null.
        /// </summary>
        private string m_Instructions;
        private string m_Audio;
        private string m_Background;
        /// <summary>
        /// Points at one of the lists above and is only read with Contains, so the shared lists are
        /// never changed.
        /// </summary>
        private List<string> m_denomList;
        private ActivityType m_ActivityType;

        /// <summary>
        /// Each count stays 0 unless read. Serialize writes only counts above 0, so a zero or
        /// negative count is left out.
        /// </summary>
        private int m_One;
        private int m_Two;
        private int m_Five;
        private int m_Ten;
        private int m_Twenty;
        private int m_TwentyFive;
        private int m_Fifty;
        private int m_OneHundred;
        private int m_TwoHundred;
        private int m_FiveHundred;
        private int m_OneThousand;
        private int m_TwoThousand;

        /// <summary>
        /// These defaults match a config whose CountType is missing or not recognized: Fingers with
        /// no counts.
        /// </summary>
        internal Converter11To12()
        {
            m_ActivityType = ActivityType.Fingers;
            m_denomList = FINGERS_DENOM;
            m_One = 0;
            m_Two = 0;
            m_Five = 0;
            m_Ten = 0;
            m_Twenty = 0;
            m_TwentyFive = 0;
            m_Fifty = 0;
            m_OneHundred = 0;
            m_TwoHundred = 0;
            m_FiveHundred = 0;
            m_OneThousand = 0;
            m_TwoThousand = 0;
        }

        #region IConverter Members

        public bool CheckVersion(string dir, string ver)
        {
            // Any other value is rejected, including null, "1.10" and "2.5". The comparison is
            // ordinal and case-sensitive.
            if (ver == null || ver != OLD_VERSION)
            {
                return false;
            }
            return true;
        }

        public bool Deserialize(string dir)
        {
            XDocument doc;
            try
            {
                // A missing file or XML that can't be parsed is reported as false, not thrown.
                doc = XDocument.Load(dir + CONFIG_XML);
            }
            catch (Exception)
            {
                return false;
            }

            // The root must be TableApplication with name="Addition". Otherwise false is returned
            // before any field is set.
            XElement root = doc.Element(TABLE_APPLICATION);
            if (root == null)
            {
                return false;
            }

            XAttribute name = root.Attribute(NAME);
            if (name == null || name.Value != APPLICATION_NAME)
            {
                return false;
            }

            // An empty attribute or element value counts as absent, so the field stays null and is
            // left out when saving.
            XAttribute audio = root.Attribute(AUDIO);
            if (audio != null && audio.Value.Length > 0)
            {
                m_Audio = audio.Value;
            }

            XAttribute background = root.Attribute(BACKGROUND);
            if (background != null && background.Value.Length > 0)
            {
                m_Background = background.Value;
            }

            XElement instructions = root.Element(INSTRUCTIONS);
            if (instructions != null && instructions.Value.Length > 0)
            {
                m_Instructions = instructions.Value;
            }

            // An unrecognized value keeps the current type and list, which is Fingers on a new
            // instance. No error is raised.
            XAttribute countType = root.Attribute(COUNT_TYPE);
            if (countType != null)
            {
                string val = countType.Value.ToLower();
                if (val == CANADA)
                {
                    m_ActivityType = ActivityType.CAD;
                    m_denomList = CDN_DENOM;
                }
                else if (val == USA)
                {
                    m_ActivityType = ActivityType.USD;
                    m_denomList = USD_DENOM;
                }
                else if (val == EUROPE)
                {
                    m_ActivityType = ActivityType.EUR;
                    m_denomList = EUR_DENOM;
                }
                else if (val == UK)
                {
                    m_ActivityType = ActivityType.GBP;
                    m_denomList = GBP_DENOM;
                }
                else if (val == BRAZIL)
                {
                    m_ActivityType = ActivityType.BRL;
                    m_denomList = BRL_DENOM;
                }
                else if (val == RUSSIA)
                {
                    m_ActivityType = ActivityType.RUB;
                    m_denomList = RUB_DENOM;
                }
                else if (val == AUSTRALIA)
                {
                    m_ActivityType = ActivityType.AUD;
                    m_denomList = AUD_DENOM;
                }
                else if (val == MEXICO)
                {
                    m_ActivityType = ActivityType.MXN;
                    m_denomList = MXN_DENOM;
                }
                else if (val == CHINA)
                {
                    m_ActivityType = ActivityType.CNY;
                    m_denomList = CNY_DENOM;
                }
                else if (val == BLOCK)
                {
                    m_ActivityType = ActivityType.Block;
                    m_denomList = BLOCKS_DENOM;
                }
                else if (val == FINGERS)
                {
                    m_ActivityType = ActivityType.Fingers;
                    m_denomList = FINGERS_DENOM;
                }
            }

            // Counts are read only after the list is chosen, because every Contains check depends
            // on it. Text that int.Parse can't read ("3x", or a value beyond int range) throws an
            // exception that this method does not catch.
            XAttribute one = root.Attribute(ONE);
            if (one != null && m_denomList.Contains(ONE))
            {
                m_One = int.Parse(one.Value);
            }

            XAttribute two = root.Attribute(TWO);
            if (two != null && m_denomList.Contains(TWO))
            {
                m_Two = int.Parse(two.Value);
            }

            XAttribute five = root.Attribute(FIVE);
            if (five != null && m_denomList.Contains(FIVE))
            {
                m_Five = int.Parse(five.Value);
            }

            XAttribute ten = root.Attribute(TEN);
            if (ten != null && m_denomList.Contains(TEN))
            {
                m_Ten = int.Parse(ten.Value);
            }

            XAttribute twenty = root.Attribute(TWENTY);
            if (twenty != null && m_denomList.Contains(TWENTY))
            {
                m_Twenty = int.Parse(twenty.Value);
            }

            XAttribute twentyFive = root.Attribute(TWENTY_FIVE);
            if (twentyFive != null && m_denomList.Contains(TWENTY_FIVE))
            {
                m_TwentyFive = int.Parse(twentyFive.Value);
            }

            XAttribute fifty = root.Attribute(FIFTY);
            if (fifty != null && m_denomList.Contains(FIFTY))
            {
                m_Fifty = int.Parse(fifty.Value);
            }

            XAttribute oneHundred = root.Attribute(ONE_HUNDRED);
            if (oneHundred != null && m_denomList.Contains(ONE_HUNDRED))
            {
                m_OneHundred = int.Parse(oneHundred.Value);
            }

            XAttribute twoHundred = root.Attribute(TWO_HUNDRED);
            if (twoHundred != null && m_denomList.Contains(TWO_HUNDRED))
            {
                m_TwoHundred = int.Parse(twoHundred.Value);
            }

            XAttribute fiveHundred = root.Attribute(FIVE_HUNDRED);
            if (fiveHundred != null && m_denomList.Contains(FIVE_HUNDRED))
            {
                m_FiveHundred = int.Parse(fiveHundred.Value);
            }

            XAttribute oneThousand = root.Attribute(ONE_THOUSAND);
            if (oneThousand != null && m_denomList.Contains(ONE_THOUSAND))
            {
                m_OneThousand = int.Parse(oneThousand.Value);
            }

            XAttribute twoThousand = root.Attribute(TWO_THOUSAND);
            if (twoThousand != null && m_denomList.Contains(TWO_THOUSAND))
            {
                m_TwoThousand = int.Parse(twoThousand.Value);
            }

            return true;
        }

        public bool Serialize(string dir)
        {
            // The whole document is built in memory and written in one Save at the end.
            XDocument doc = new XDocument();

            XElement root = new XElement(TABLE_APPLICATION);
            doc.Add(root);

            XAttribute name = new XAttribute(NAME, APPLICATION_NAME);
            root.Add(name);

            XAttribute version = new XAttribute(VERSION, NEW_VERSION);
            root.Add(version);

            if (m_Background != null)
            {
                XAttribute background = new XAttribute(BACKGROUND, m_Background);
                root.Add(background);
            }

            // The Instructions element is always written, empty when none was read, because the
            // audio attributes are placed on it.
            XElement instructions;
            if (m_Instructions != null)
            {
                instructions = new XElement(INSTRUCTIONS, m_Instructions);
            }
            else
            {
                instructions = new XElement(INSTRUCTIONS);
            }
            root.Add(instructions);

            // Audio moves from a root attribute in 1.1 to audioMode="file" plus audioContent on
            // Instructions in 1.2.
            if (m_Audio != null)
            {
                XAttribute audioMode = new XAttribute(AUDIO_MODE, AUDIO_MODE_FILE);
                instructions.Add(audioMode);

                XAttribute audiocontent = new XAttribute(AUDIO_CONTENT, m_Audio);
                instructions.Add(audiocontent);
            }

            // Writes the enum name, such as CAD or Fingers.
            XElement activityType = new XElement(ACTIVITY_TYPE, m_ActivityType.ToString());
            root.Add(activityType);

            XElement denominations = new XElement(DENOMINATIONS);
            root.Add(denominations);

            // Each positive count becomes a Denomination element whose text is the face value and
            // whose count attribute is the number, written in ascending face value. For example,
            // m_TwentyFive = 3 gives count="3" with the text 25.
            if (m_One > 0)
            {
                XElement denomination = new XElement(DENOMINATION, 1);
                XAttribute count = new XAttribute(COUNT, m_One);
                denomination.Add(count);
                denominations.Add(denomination);
            }
            if (m_Two > 0)
            {
                XElement denomination = new XElement(DENOMINATION, 2);
                XAttribute count = new XAttribute(COUNT, m_Two);
                denomination.Add(count);
                denominations.Add(denomination);
            }
            if (m_Five > 0)
            {
                XElement denomination = new XElement(DENOMINATION, 5);
                XAttribute count = new XAttribute(COUNT, m_Five);
                denomination.Add(count);
                denominations.Add(denomination);
            }
            if (m_Ten > 0)
            {
                XElement denomination = new XElement(DENOMINATION, 10);
                XAttribute count = new XAttribute(COUNT, m_Ten);
                denomination.Add(count);
                denominations.Add(denomination);
            }
            if (m_Twenty > 0)
            {
                XElement denomination = new XElement(DENOMINATION, 20);
                XAttribute count = new XAttribute(COUNT, m_Twenty);
                denomination.Add(count);
                denominations.Add(denomination);
            }
            if (m_TwentyFive > 0)
            {
                XElement denomination = new XElement(DENOMINATION, 25);
                XAttribute count = new XAttribute(COUNT, m_TwentyFive);
                denomination.Add(count);
                denominations.Add(denomination);
            }
            if (m_Fifty > 0)
            {
                XElement denomination = new XElement(DENOMINATION, 50);
                XAttribute count = new XAttribute(COUNT, m_Fifty);
                denomination.Add(count);
                denominations.Add(denomination);
            }
            if (m_OneHundred > 0)
            {
                XElement denomination = new XElement(DENOMINATION, 100);
                XAttribute count = new XAttribute(COUNT, m_OneHundred);
                denomination.Add(count);
                denominations.Add(denomination);
            }
            if (m_TwoHundred > 0)
            {
                XElement denomination = new XElement(DENOMINATION, 200);
                XAttribute count = new XAttribute(COUNT, m_TwoHundred);
                denomination.Add(count);
                denominations.Add(denomination);
            }
            if (m_FiveHundred > 0)
            {
                XElement denomination = new XElement(DENOMINATION, 500);
                XAttribute count = new XAttribute(COUNT, m_FiveHundred);
                denomination.Add(count);
                denominations.Add(denomination);
            }
            if (m_OneThousand > 0)
            {
                XElement denomination = new XElement(DENOMINATION, 1000);
                XAttribute count = new XAttribute(COUNT, m_OneThousand);
                denomination.Add(count);
                denominations.Add(denomination);
            }
            if (m_TwoThousand > 0)
            {
                XElement denomination = new XElement(DENOMINATION, 2000);
                XAttribute count = new XAttribute(COUNT, m_TwoThousand);
                denomination.Add(count);
                denominations.Add(denomination);
            }

            // Writes to dir + config.xml, the same path Deserialize reads for the same dir. Any
            // save error returns false.
            try
            {
                doc.Save(dir + CONFIG_XML);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
        #endregion
    }
}
