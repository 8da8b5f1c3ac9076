/*
 * Rebuilds one activity from the 1.1 layout into the 1.2 layout. The constructor supplies what
 * Deserialize does not read from the 1.1 element: name, rules, correct-required flag, question
 * anchor and optional starting answers. Deserialize reads the question, the decoys and the correct
 * answer from the 1.1 element. Serialize writes a new activity element with nested question and
 * answers children, with QuestionModel and AnswerModel doing the per-item reading and writing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Converters.Models.Version11To12
{
    /// <summary>
    /// Model for an activity.
    /// </summary>
    public class ActivityModel
    {
        #region Constants
        private const string ACTIVITY = "activity";
        private const string IMAGE = "image";
        private const string TEXT = "text";
        private const string NAME = "name";
        private const string FEEDBACK = "feedback";
        private const string RULES = "rules";
        private const string ALL_MUST_AGREE = "allmustagree";
        private const string MAJORITY_RULES = "majorityrules";
        private const string CORRECT_REQUIRED = "correctrequired";
        private const string TRUE = "true";
        private const string FALSE = "false";
        private const string ANSWERS = "answers";
        private const string ANSWER_TEXT = "answer";
        private const string ANSWER_IMAGE = "answerImage";
        private const string DECOY_GROUP = "decoygroup";
        private const string DECOY = "decoy";
        private const string DECOY_TEXT = "text";
        private const string DECOY_IMAGE = "image";
        #endregion

        #region Fields
        private string m_Name;
        private string m_Feedback;
        private Rules m_Rules;
        private bool m_CorrectRequired;
        private QuestionModel m_QuestionModel;
        /// <summary>
        /// Decoys first, then the single correct answer appended last by Deserialize.
        /// </summary>
        private List<AnswerModel> m_AnswerModels;
        #endregion

        #region Initialization
        public ActivityModel(string name, Rules rules, bool correct,
            QuestionAnswerAnchor anchor, List<AnswerModel> answers)
        {
            m_AnswerModels = new List<AnswerModel>();
            m_Name = name;
            m_Rules = rules;
            m_CorrectRequired = correct;
            // The anchor is fixed here; QuestionModel never reads it from XML.
            m_QuestionModel = new QuestionModel(anchor);
            if (answers != null)
            {
                // The supplied list is kept as is, so the caller and this model share the same
                // list instance and later changes show in both.
                m_AnswerModels = answers;
            }
        }
        #endregion

        #region API
        /// <summary>
        /// Deserialize an activity model from its XML representation.
        /// </summary>
        /// <param name="root">the XML element to deserialize from.</param>
        /// <returns>true if the XML was successful, false otherwise</returns>
        public bool Deserialize(XElement root)
        {
            XAttribute feedback = root.Attribute(FEEDBACK);
            if (feedback != null)
            {
                m_Feedback = feedback.Value;
            }

            // The question's image and text are read as attributes of the activity element itself,
            // not of a child element.
            if (!m_QuestionModel.Deserialize(root))
            {
                return false;
            }

            XElement decoyItem = root.Element(DECOY_GROUP);
            // Decoys replace any answers passed to the constructor, but only when the decoy group
            // has child elements; otherwise those answers stay and the correct answer is added
            // after them.
            if (decoyItem != null && decoyItem.HasElements)
            {
                m_AnswerModels.Clear();
                var decoys = decoyItem.Elements(DECOY);
                foreach (XElement item in decoys)
                {
                    string image = null;
                    string text = null;
                    feedback = item.Attribute(DECOY_IMAGE);
                    if (feedback != null)
                    {
                        image = feedback.Value;
                    }
                    feedback = item.Attribute(DECOY_TEXT);
                    if (feedback != null)
                    {
                        text = feedback.Value;
                    }
                    // A decoy with neither an image nor a text attribute fails the whole activity;
                    // decoys added before it remain in the list.
                    if (image == null && text == null)
                    {
                        return false;
                    }
                    m_AnswerModels.Add(new AnswerModel(image, text, false));  
                }
            }

            string answerText = null;
            feedback = root.Attribute(ANSWER_TEXT);
            if (feedback != null)
            {
                answerText = feedback.Value;
            }
            string answerImage = null;
            feedback = root.Attribute(ANSWER_IMAGE);
            if (feedback != null)
            {
                answerImage = feedback.Value;
            }
            if (answerImage == null && answerText == null)
            {
                return false;
            }
            // The correct answer goes last; for example two decoys plus the answer attribute give
            // a list of three with only the third marked correct.
            m_AnswerModels.Add(new AnswerModel(answerImage, answerText, true));

            return true;
        }

        /// <summary>
        /// Serialize an activity model to its XML representation.
        /// </summary>
        /// <param name="root">the XML element to serialize onto.</param>
        /// <returns>true if the XML was successful, false otherwise</returns>
        public bool Serialize(XElement root)
        {
            XElement activity = new XElement(ACTIVITY);
            root.Add(activity);
            if (m_Name != null)
            {
                XAttribute name = new XAttribute(NAME, m_Name);
                activity.Add(name);
            }
            if (m_Feedback != null)
            {
                XAttribute feedback = new XAttribute(FEEDBACK, m_Feedback);
                activity.Add(feedback);
            }
            // FirstWins matches neither branch, so no rules attribute is written for it.
            if (m_Rules == Rules.AllMustAgree)
            {
                XAttribute rules = new XAttribute(RULES, ALL_MUST_AGREE);
                activity.Add(rules);
            }
            else if (m_Rules == Rules.MajorityRules)
            {
                XAttribute rules = new XAttribute(RULES, MAJORITY_RULES);
                activity.Add(rules);
            }
            // correctrequired is written in both cases, as the string true or false.
            if (m_CorrectRequired)
            {
                XAttribute correct = new XAttribute(CORRECT_REQUIRED, TRUE);
                activity.Add(correct);
            }
            else
            {
                XAttribute correct = new XAttribute(CORRECT_REQUIRED, FALSE);
                activity.Add(correct);
            }
            if (!m_QuestionModel.Serialize(activity))
            {
                return false;
            }
            // The answers element is added even when the list is empty, giving an empty answers
            // element.
            XElement answers = new XElement(ANSWERS);
            activity.Add(answers);
            foreach (AnswerModel item in m_AnswerModels)
            {
                if (!item.Serialize(answers))
                {
                    return false;
                }
            }
            return true;
        }
        #endregion
    }
}
