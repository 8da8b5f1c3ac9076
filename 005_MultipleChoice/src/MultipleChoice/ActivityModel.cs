/*
 * Reads one activity element of the current content format into a model exposed through read-only
 * properties: name, feedback, win rules, whether a correct answer is required, a question and a
 * list of answers. Deserialize fills optional attributes over the constructor defaults. It then
 * requires question and answers child elements and hands each one to QuestionModel and AnswerModel
 * to parse.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Xml.Linq;
using mivaVel.Overlay;

namespace MultipleChoice
{
    /// <summary>
    /// Matched from the rules attribute values "allmustagree" and "majorityrules".
    /// </summary>
    public enum ActivityRules
    {
        MajorityRules,
        AllMustAgree,
    }

    public enum AnswerPanelOrientation
    {
        Bottom,
        Left,
        Right,
        Top,
    }

    public enum QuestionAnchor
    {
        Top,
        Left,
        Right,
        Bottom,
    }

    /// <summary>
    /// This class parses the XML document to extract activity information.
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
        private const string QUESTION = "question";
        private const string ANSWERS = "answers";
        private const string ANSWER = "answer";
        #endregion

        #region Fields
        private string m_Name;
        private string m_Feedback;
        private ActivityRules m_Rules;
        private bool m_CorrectRequired;
        private QuestionModel m_QuestionModel;
        private List<AnswerModel> m_AnswerModels;
        #endregion

        #region Properties
        public string Name { get { return m_Name; } }

        public string Feedback { get { return m_Feedback; } }

        public ActivityRules Rules { get { return m_Rules; } }

        public bool CorrectRequired { get { return m_CorrectRequired; } }

        public QuestionModel QuestionModel { get { return m_QuestionModel; } }

        /// <summary>
        /// Returns the live list, so callers that change it change this model.
        /// </summary>
        public List<AnswerModel> AnswerModels { get { return m_AnswerModels; } }
        #endregion

        #region Initialization
        public ActivityModel()
        {
            m_AnswerModels = new List<AnswerModel>();

            // Default the rules and correct required to avoid handling null in the code.
            m_Rules = ActivityRules.AllMustAgree;
            m_CorrectRequired = true;
        }
        #endregion

        #region API
        public bool Deserialize(XElement root)
        {
            XAttribute name = root.Attribute(NAME);
            if (name != null)
            {
                m_Name = name.Value;
            }

            XAttribute feedback = root.Attribute(FEEDBACK);
            if (feedback != null)
            {
                m_Feedback = feedback.Value;
            }

            XAttribute rule = root.Attribute(RULES);
            if (rule != null)
            {
                // The comparison is case-sensitive, and any other value, such as "firstwins" or
                // "MajorityRules", leaves the default AllMustAgree.
                if (rule.Value == ALL_MUST_AGREE)
                {
                    m_Rules = ActivityRules.AllMustAgree;
                }
                if (rule.Value == MAJORITY_RULES)
                {
                    m_Rules = ActivityRules.MajorityRules;
                }
            }

            XAttribute correct = root.Attribute(CORRECT_REQUIRED);
            if (correct != null)
            {
                // Only the exact string "true" counts; "True" or "yes" set false, while a missing
                // attribute keeps the default true.
                if (correct.Value == TRUE)
                {
                    m_CorrectRequired = true;
                }
                else
                {
                    m_CorrectRequired = false;
                }
            }

            XElement question = root.Element(QUESTION);
            if (question == null)
            {
                // Activities without a question or answers child are rejected, even when all
                // attributes parsed.
                return false;
            }
            // A new QuestionModel is made on each call, replacing any from an earlier call.
            m_QuestionModel = new QuestionModel();
            if (!m_QuestionModel.Deserialize(question))
            {
                return false;
            }

            XElement answers = root.Element(ANSWERS);
            if (answers == null)
            {
                return false;
            }
            // An answers element with no answer children is accepted and leaves the list empty.
            foreach (XElement element in answers.Elements(ANSWER))
            {
                AnswerModel answerModel = new AnswerModel();
                if (!answerModel.Deserialize(element))
                {
                    // A failing answer aborts the activity, but answers parsed before it stay in
                    // the list.
                    return false;
                }
                m_AnswerModels.Add(answerModel);
            }

            return true;
        }
        #endregion
    }
}
