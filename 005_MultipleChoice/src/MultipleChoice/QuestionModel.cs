/*
 * Holds the question shown for a multiple-choice activity, including where it is anchored. Its
 * fields are read by Deserialize from an XML element's attributes and exposed through get-only
 * properties.
 */
using System;
using System.Xml.Linq;
using mivaVel.Overlay;

namespace MultipleChoice
{
    /// <summary>
    /// Data model for a question to be asked.
    /// </summary>

    public class QuestionModel
    {
        #region Constants

        private const string QUESTION = "question";
        private const string IMAGE = "image";
        private const string TEXT = "text";
        private const string AUDIOMODE = "audioMode";
        private const string AUDIOCONTENT = "audioContent";
        private const string ANCHOR = "anchor";
        private const string TOP = "top";
        private const string LEFT = "left";
        private const string RIGHT = "right";
        private const string BOTTOM = "bottom";

        #endregion

        #region Variables

        private string m_Image;

        private string m_Text;

        private AudioMode m_AudioMode;
        private string m_AudioContent;

        /// <summary>
        /// Keeps the enum's default value unless Deserialize reads a recognised anchor.
        /// </summary>
        private QuestionAnchor m_Anchor;

        #endregion

        #region Constructor

        public QuestionModel() : base()
        {

        }

        #endregion

        #region Accessors / Mutators

        public string Image { get { return m_Image; } }

        public string Text { get { return m_Text; } }

        public AudioMode AudioMode { get { return m_AudioMode; } }

        public string AudioContent { get { return m_AudioContent; } }

        public QuestionAnchor Anchor { get { return m_Anchor; } }

        #endregion

        #region Events / Delegates

        #endregion

        #region Public Methods

        /// <summary>
        /// Returns false only when neither image nor text was found, and an empty attribute still
        /// counts as present. Missing attributes leave fields as they were, so a reused instance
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
                // Parsing ignores case; a name AudioMode does not define makes Enum.Parse throw
                // rather than making Deserialize return false.
                m_AudioMode = (AudioMode)Enum.Parse(typeof(AudioMode), attrib.Value, true);
                attrib = root.Attribute(AUDIOCONTENT);
                if (attrib != null)
                    m_AudioContent = attrib.Value;
            }

            attrib = root.Attribute(ANCHOR);
            if (attrib != null)
            {
                // Matching is exact and case-sensitive: a value outside top, left, right and
                // bottom, such as Top, leaves the anchor unchanged instead of failing.
                if (attrib.Value == TOP)
                    m_Anchor = QuestionAnchor.Top;
                else if (attrib.Value == LEFT)
                    m_Anchor = QuestionAnchor.Left;
                else if (attrib.Value == RIGHT)
                    m_Anchor = QuestionAnchor.Right;
                else if (attrib.Value == BOTTOM)
                    m_Anchor = QuestionAnchor.Bottom;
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
