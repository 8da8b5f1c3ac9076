/*
 * Holds one answer's optional image and text plus a correct flag, and writes it as an answer
 * element with image, text and correct attributes, omitting whichever of image or text is null.
 */
using System.Xml.Linq;

namespace Converters.Models.Version11To12
{
    /// <summary>
    /// Model for an answer.
    /// </summary>
    public class AnswerModel
    {
        #region Constants
        private const string ANSWER = "answer";
        private const string IMAGE = "image";
        private const string TEXT = "text";
        private const string CORRECT = "correct";
        private const string TRUE = "true";
        private const string FALSE = "false";
        #endregion

        #region Fields
        private string m_Image;
        private string m_Text;
        private bool m_Correct;
        #endregion

        #region Initialization
        /// <summary>
        /// Either image or text may be null; nothing here checks that at least one is set.
        /// </summary>
        public AnswerModel(string image, string text, bool correct)
        {
            m_Image = image;
            m_Text = text;
            m_Correct = correct;
        }
        /// <summary>
        /// The copy takes the image and text but is marked incorrect, so copying a correct answer
        /// yields a decoy with the same content.
        /// </summary>
        public AnswerModel(AnswerModel src)
        {
            m_Image = src.m_Image;
            m_Text = src.m_Text;
            m_Correct = false;
        }
        #endregion

        #region API
        /// <summary>
        /// Serialize an answer model to its XML representation.
        /// </summary>
        /// <param name="root">the XML element to serialize onto.</param>
        /// <returns>true if the XML was successful, false otherwise</returns>
        public bool Serialize(XElement root)
        {
            XElement answer = new XElement(ANSWER);
            root.Add(answer);
            if (m_Image != null)
            {
                XAttribute image = new XAttribute(IMAGE, m_Image);
                answer.Add(image);
            }
            if (m_Text != null)
            {
                XAttribute text = new XAttribute(TEXT, m_Text);
                answer.Add(text);
            }
            // The correct attribute is written in both cases, as true or false.
            if (m_Correct)
            {
                XAttribute correct = new XAttribute(CORRECT, TRUE);
                answer.Add(correct);
            }
            else
            {
                XAttribute correct = new XAttribute(CORRECT, FALSE);
                answer.Add(correct);
            }
            // Nothing here can fail, so the result is true whenever this line is reached.
            return true;
        }
        #endregion
    }
}
