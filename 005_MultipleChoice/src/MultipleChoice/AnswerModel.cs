/*
 * Holds one answer of a multiple-choice question; its fields are filled only by Deserialize from
 * an XML element's attributes and then read through get-only properties.
 */
using System;
using System.Xml.Linq;
using mivaVel.Overlay;

namespace MultipleChoice
{
    /// <summary>
    /// Data model for an answer.
    /// </summary>

    public class AnswerModel
    {
        #region Constants

        private const string ANSWER = "answer";
        private const string IMAGE = "image";
        private const string TEXT = "text";
        private const string AUDIOMODE = "audioMode";
        private const string AUDIOCONTENT = "audioContent";
        private const string CORRECT = "correct";
        private const string TRUE = "true";
        private const string FALSE = "false";

        #endregion

        #region Variables

        private string m_Image;

        private string m_Text;

        /// <summary>
        /// Meaningful only when Deserialize found an audioMode attribute; audioContent is read only
        /// in that case.
        /// </summary>
        private AudioMode m_AudioMode;
        private string m_AudioContent;

        private bool m_Correct;

        #endregion

        #region Constructor

        public AnswerModel() : base()
        {

        }

        #endregion

        #region Accessors / Mutators

        public string Image { get { return m_Image; } }

        public string Text { get { return m_Text; } }

        public AudioMode AudioMode { get { return m_AudioMode; } }

        public string AudioContent { get { return m_AudioContent; } }

        public bool Correct { get { return m_Correct; } }

        #endregion

        #region Events / Delegates

        #endregion

        #region Public Methods

        /// <summary>
        /// Returns false only when neither image nor text was found, and an empty attribute still
        /// counts as present. Missing attributes leave fields as they were, so reusing an instance
        /// keeps earlier values.
        /// </summary>
        public bool Deserialize(XElement root)
        {
            XAttribute attrib;

            attrib = root.Attribute(IMAGE);
            if (attrib != null)
                m_Image = attrib.Value;

            attrib = root.Attribute(TEXT);
            if (attrib != null)
                m_Text = attrib.Value;

            attrib = root.Attribute(AUDIOMODE);
            if (attrib != null)
            {
                // Parsing ignores case, so FILE and file give the same value; a name AudioMode
                // does not define makes Enum.Parse throw instead of returning false.
                m_AudioMode = (AudioMode)Enum.Parse(typeof(AudioMode), attrib.Value, true);
                attrib = root.Attribute(AUDIOCONTENT);
                if (attrib != null)
                    m_AudioContent = attrib.Value;
            }

            attrib = root.Attribute(CORRECT);
            if (attrib != null)
            {
                // Only the exact lowercase true marks the answer correct; any other value sets it
                // false, and a missing attribute leaves the current value.
                if (attrib.Value == TRUE)
                    m_Correct = true;
                else
                    m_Correct = false;
            }

            // We must at least have an image OR text content.
            if (m_Image == null && m_Text == null)
                return false;

            return true;
        }

        #endregion

        #region Private Methods

        #endregion

    }
}
