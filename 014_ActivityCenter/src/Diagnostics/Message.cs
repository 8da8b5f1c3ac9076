using System;
using System.Xml.Serialization;



namespace ActivityCenter.Diagnostics
{
    /// <summary>
    /// Log file message block
    /// </summary>
    public class Message
    {
        #region Static Constants

        /// <summary>
        /// Round-trip format with a numeric UTC offset. For example, 14:05:09 on 3 March of year
        /// 2024 at UTC+1 becomes "2024-03-03T14:05:09+01:00".
        /// </summary>
        private const string DATE_TIME_FORMAT = "yyyy-MM-ddTHH:mm:sszzz";        

        #endregion

        /// <summary>
        /// The code
        /// </summary>
        private int m_code;

        /// <summary>
        /// The timestamp
        /// </summary>
        private DateTime m_timestamp;

        /// <summary>
        /// The state
        /// </summary>
        private ActivityCenterViewType m_state;

        /// <summary>
        /// The severity
        /// </summary>
        private Severity m_severity = Severity.NonCriticalWarning;
              

        /// <summary>
        /// Initializes a new instance of the <see cref="Message"/> class.
        /// </summary>
        public Message()
        {
            // The parameterless constructor exists for XmlSerializer. Code -1 marks a message not
            // built from a code, and the timestamp stays at DateTime.MinValue until CreationTime
            // is deserialized.
            m_code = -1;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Message"/> class.
        /// </summary>
        /// <param name="code">The content.</param>
        public Message(int code)
        {
            m_code = code;
            m_timestamp = DateTime.Now;
            // Severity always comes from the factory's content for this code, so it overrides the
            // NonCriticalWarning default.
            m_severity = Factory.GetErrorContent(code).Severity;
        }

        /// <summary>
        /// Gets or sets the code.
        /// </summary>
        /// <value>The code.</value>
        [XmlElement("Code",Order=1)]
        public int Code
        {
            get
            {
                return m_code;
            }
            set
            {
                m_code = value;
            }
        }

        /// <summary>
        /// Gets or sets the error content.
        /// </summary>
        /// <value>The error.</value>
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, 
            ElementName = "Error", Order=0)]
        public Codes Error
        {
            get
            {
                // Derived from m_code on every read. The setter ignores its value so that
                // deserializing "Error" cannot disagree with "Code".
                return (Codes)m_code;
            }
            set
            { }
        }
        /// <summary>
        /// Gets or sets the state.
        /// </summary>
        /// <value>The state.</value>
        [XmlElement("State", Order = 2)]
        public ActivityCenterViewType ViewState
        {
            get
            {
                return this.m_state;
            }
            set
            {
                this.m_state = value;
            }
        }
        /// <summary>
        /// Gets the timestamp.
        /// </summary>
        /// <value>The timestamp.</value>
        [XmlIgnore]
        public DateTime Timestamp
        {
            get
            {
                return m_timestamp;
            }
        }
        /// <summary>
        /// Gets or sets the creation time.
        /// </summary>
        /// <value>The creation time.</value>
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, 
            ElementName = "Timestamp", Order=4)]
        public string CreationTime
        {
            set
            {
                // DateTime.Parse throws on a malformed timestamp, which fails the whole
                // deserialization. The offset in the text is converted to local time.
                m_timestamp = DateTime.Parse(value);
            }
            get
            {
                // Order numbers 0, 1, 2, 4 and 5 leave a gap at 3, and XmlSerializer accepts that
                // gap.
                return m_timestamp.ToString(DATE_TIME_FORMAT);
            }
        }

        /// <summary>
        /// Gets or sets the severity.
        /// </summary>
        /// <value>The severity.</value>
        [XmlElement("Severity", Order=5)]
        public Severity Severity
        {
            get
            {
                return m_severity;
            }
            set
            {
                m_severity = value;
            }
        }

        /// <summary>
        /// Resets the timestamp.
        /// </summary>
        public void ResetTimestamp()
        {
            m_timestamp = DateTime.Now;
        }
    }
}
