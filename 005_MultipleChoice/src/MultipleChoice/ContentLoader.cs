/*
 * Builds the in-memory content for a multiple-choice table application from an already loaded XML
 * document. The constructor does all the work: it checks that the TableApplication root is at
 * version 2.5, then reads the Instructions text and audio settings, the background attribute and
 * each activity element, which ActivityModel parses. The results are exposed through read-only
 * properties, and any early exit leaves the fields not yet reached at their defaults.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Xml.Linq;
using mivaVel.Overlay;

namespace MultipleChoice
{
    /// <summary>
    /// This class parses the XML document to extract activity information.
    /// </summary>
    public class ContentLoader
    {
        #region Constants
        private const string TABLE_APPLICATION = "TableApplication";
        private const string NAME = "name";
        private const string VERSION = "version";
        private const string VERSION_NUMBER = "2.5";
        private const string INSTRUCTIONS = "Instructions";
        private const string AUDIOMODE = "audioMode";
        private const string AUDIOCONTENT = "audioContent";
        private const string BACKGROUND = "background";
        private const string ACTIVITIES = "activities";
        private const string ACTIVITY = "activity";
        private const string QUESTIONS = "questions";
        private const string QUESTION = "question";
        private const string QUESTION_ANSWER_ANCHOR = "AnswerDock";
        private const string BOTTOM = "bottom";
        private const string TOP = "top";
        private const string LEFT = "left";
        private const string RIGHT = "right";
        private const string CORRECT_ANSWER_REQUIRED = "CorrectAnswerRequired";
        private const string TRUE = "true";
        private const string FALSE = "false";
        private const string WIN_RULES = "Rules";
        private const string MAJORITY_RULES = "majorityrules";
        private const string ALL_MUST_AGREE = "allmustagree";
        private const string FIRST_WINS = "firstwins";
        private const string ANSWER_TEXT = "answer";
        private const string ANSWER_IMAGE = "answerImage";
        #endregion

        #region Fields
        private string m_InstructionsText;
        private AudioMode m_InstructionsAudioMode;
        private string m_InstructionsAudioContent;
        private string m_Background;
        /// <summary>
        /// Created before any check, so ActivityModels is not null even when loading stops early.
        /// </summary>
        private List<ActivityModel> m_ActivityModels;
        #endregion

        #region Properties
        public string InstructionsText { get { return m_InstructionsText; } }

        public AudioMode InstructionsAudioMode { get { return m_InstructionsAudioMode; } }

        public string InstructionsAudioContent { get { return m_InstructionsAudioContent; } }

        public string Background { get { return m_Background; } }

        public List<ActivityModel> ActivityModels { get { return m_ActivityModels; } }
        #endregion

        #region Initialization
        public ContentLoader(XDocument root)
        {
            m_ActivityModels = new List<ActivityModel>();
            XElement tableApp = root.Element(TABLE_APPLICATION);

            // Make sure the version is supported
            XAttribute xmlVersion = tableApp.Attribute(VERSION);
            // Only the exact string "2.5" is supported; a missing attribute or any other value,
            // such as "1.2", leaves every property at its default and the activity list empty.
            if ((xmlVersion == null) || (xmlVersion.Value != VERSION_NUMBER))
            {
                return;
            }

            // Get instructions information.
            XElement instructions = tableApp.Element(INSTRUCTIONS);
            if (instructions != null)
            {
                // Empty instructions text leaves InstructionsText null rather than an empty
                // string.
                if (instructions.Value.Length > 0)
                {
                    m_InstructionsText = instructions.Value;
                }
                XAttribute audioMode = instructions.Attribute(AUDIOMODE);
                if (audioMode != null)
                {
                    // Parsing ignores case; a value that names no AudioMode member makes
                    // Enum.Parse throw, and the exception leaves the constructor.
                    m_InstructionsAudioMode = (AudioMode)Enum.Parse(typeof(AudioMode), audioMode.Value, true);
                    // The audio content attribute is read only when an audio mode is given.
                    XAttribute audioContent = instructions.Attribute(AUDIOCONTENT);
                    if (audioContent != null)
                    {
                        m_InstructionsAudioContent = audioContent.Value;
                    }
                }
            }

            // Get background information.
            XAttribute background = tableApp.Attribute(BACKGROUND);
            if (background != null)
            {
                m_Background = background.Value;
            }

            // Get activities information.
            XElement activities = tableApp.Element(ACTIVITIES);
            if (activities == null)
            {
                // A document with no activities element still keeps the instructions and
                // background read above.
                return;
            }

            // Parse every activity element.
            foreach (XElement activity in activities.Elements(ACTIVITY))
            {
                ActivityModel ActivityModel = new ActivityModel();
                if (!ActivityModel.Deserialize(activity))
                {
                    // Loading stops at the first activity that fails; for example if the third of
                    // four activities fails, only the first two are kept and the fourth is never
                    // read.
                    return;
                }
                m_ActivityModels.Add(ActivityModel);
            }
        }
        #endregion
    }
}
