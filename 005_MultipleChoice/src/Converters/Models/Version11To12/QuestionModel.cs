/*
 * Carries a question's image, text and anchor between the 1.1 and 1.2 layouts. Deserialize reads
 * image and text from attributes of the element it is given, and Serialize appends a question
 * child carrying those plus the anchor chosen at construction. Deserialize must succeed first for
 * image or text to be written.
 */
using System;
using System.Linq;
using System.Xml.Linq;

namespace Converters.Models.Version11To12
{
    /// <summary>
    /// Model for a question.
    /// </summary>
    public class QuestionModel
    {
        #region Constants
        private const string QUESTION = "question";
        private const string IMAGE = "image";
        private const string TEXT = "text";
        private const string ANCHOR = "anchor";
        private const string TOP = "top";
        private const string LEFT = "left";
        private const string RIGHT = "right";
        private const string BOTTOM = "bottom";
        #endregion

        #region Fields
        private string m_Image;
        private string m_Text;
        /// <summary>
        /// Set only by the constructor; no XML attribute feeds it during Deserialize.
        /// </summary>
        private QuestionAnswerAnchor m_Anchor;
        #endregion

        #region Initialization
        public QuestionModel(QuestionAnswerAnchor anchor)
        {
            m_Anchor = anchor;
        }
        #endregion

        #region API
        /// <summary>
        /// Deserialize a question model from its XML representation.
        /// </summary>
        /// <param name="root">the XML element to deserialize from.</param>
        /// <returns>true if the XML was successful, false otherwise</returns>
        public bool Deserialize(XElement root)
        {
            XAttribute image = root.Attribute(IMAGE);
            if (image != null)
            {
                m_Image = image.Value;
            }

            XAttribute text = root.Attribute(TEXT);
            if (text != null)
            {
                m_Text = text.Value;
            }

            // At least one of image or text is required; a question with only a text attribute,
            // for example, passes.
            if (m_Image == null && m_Text == null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Serialize a question model to its XML representation.
        /// </summary>
        /// <param name="root">the XML element to serialize onto.</param>
        /// <returns>true if the XML was successful, false otherwise</returns>
        public bool Serialize(XElement root)
        {
            XElement question = new XElement(QUESTION);
            root.Add(question);
            // Image and text are each written only when set, so a text-only question gets no image
            // attribute.
            if (m_Image != null)
            {
                XAttribute image = new XAttribute(IMAGE, m_Image);
                question.Add(image);
            }
            if (m_Text != null)
            {
                XAttribute text = new XAttribute(TEXT, m_Text);
                question.Add(text);
            }
            // Each of the four anchor values maps to its lowercase name, for example Left becomes
            // anchor="left".
            if (m_Anchor == QuestionAnswerAnchor.Top)
            {
                XAttribute anchor = new XAttribute(ANCHOR, TOP);
                question.Add(anchor);
            }
            else if (m_Anchor == QuestionAnswerAnchor.Left)
            {
                XAttribute anchor = new XAttribute(ANCHOR, LEFT);
                question.Add(anchor);
            }
            else if (m_Anchor == QuestionAnswerAnchor.Right)
            {
                XAttribute anchor = new XAttribute(ANCHOR, RIGHT);
                question.Add(anchor);
            }
            else if (m_Anchor == QuestionAnswerAnchor.Bottom)
            {
                XAttribute anchor = new XAttribute(ANCHOR, BOTTOM);
                question.Add(anchor);
            }
            // ActivityModel.Serialize treats a false result here as failure of the whole activity.
            return true;
        }
        #endregion
    }
}
