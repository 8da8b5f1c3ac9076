/*
 * Upgrades a MultipleChoice content directory from format 1.1 to 1.2 through the IConverter steps
 * CheckVersion, Deserialize and Serialize, which share state through the instance fields.
 * Deserialize reads dir + config.xml and keeps the app-level audio, background and instructions.
 * It also expands each question set into one ActivityModel per question, whose answers are the
 * other questions in the same set. Serialize rebuilds the TableApplication document with version
 * 1.2, moves audio onto the Instructions element, lets each ActivityModel write itself under
 * activities and then overwrites config.xml. Serialize relies on Deserialize having filled the
 * fields first; on a fresh instance it writes an empty activities element.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using mivaVel.ContentConverter;
using System.Xml.Linq;
using Converters.Models.Version11To12;

namespace Converters
{
    class Converter11To12 : IConverter
    {

        #region Constants

        private const string CONFIG_XML = "config.xml";
        private const string TABLE_APPLICATION = "TableApplication";
        private const string APPLICATION_NAME = "MultipleChoice";
        private const string NAME = "name";
        private const string VERSION = "version";
        private const string OLD_VERSION = "1.1";
        private const string NEW_VERSION = "1.2";
        private const string INSTRUCTIONS = "Instructions";
        private const string AUDIO = "audio";
        private const string AUDIO_MODE = "audioMode";
        private const string AUDIO_MODE_FILE = "file";
        private const string AUDIO_CONTENT = "audioContent";
        private const string BACKGROUND = "background";
        private const string ACTIVITIES = "activities";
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
        // Win rules.
        private const string WIN_RULES = "Rules";
        private const string MAJORITY_RULES = "majorityrules";
        private const string ALL_MUST_AGREE = "allmustagree";
        private const string FIRST_WINS = "firstwins";
        // Answer stuff.
        private const string ANSWER_TEXT = "answer";
        private const string ANSWER_IMAGE = "answerImage";

        #endregion

        #region Variables

        /// <summary>
        /// Null means the source had no value or only an empty one; Serialize uses null to skip
        /// audio and background and to write an empty Instructions element.
        /// </summary>
        private string m_Instructions;
        private string m_Audio;
        private string m_Background;
        /// <summary>
        /// One entry per question element across all question sets, in document order; filled by
        /// Deserialize and written back by Serialize.
        /// </summary>
        private List<ActivityModel> m_ActivityModels;

        #endregion

        #region Constructors

        internal Converter11To12()
            : base()
        {
            m_ActivityModels = new List<ActivityModel>();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Accepts only the exact version string 1.1 and does not inspect dir, so a null ver or any
        /// other value such as 1.2 returns false.
        /// </summary>
        public bool CheckVersion(string dir, string ver)
        {
            // Config.xml should've been generated 1.1.
            if (ver == null || ver != OLD_VERSION)
                return false;
            return true;
        }

        public bool Deserialize(string dir)
        {
            // Deserialize from config.xml
            XDocument doc = null;
            // dir is joined to the file name by plain concatenation, so it must already end with a
            // path separator; a missing or malformed file returns false instead of throwing.
            try
            { doc = XDocument.Load(dir + CONFIG_XML); }
            catch (Exception)
            { return false; }

            // Check for the application "tag".
            XElement root = doc.Element(TABLE_APPLICATION);
            if (root == null)
                return false;

            // Check for the name.
            XAttribute attrib = root.Attribute(NAME);
            // The root must carry name=MultipleChoice exactly, so content from another application
            // with the same root element is rejected.
            if (attrib == null || attrib.Value != APPLICATION_NAME)
                return false;

            // Audio.
            attrib = root.Attribute(AUDIO);
            // Empty attributes are treated like missing ones and leave the field null.
            if (attrib != null && attrib.Value.Length > 0)
                m_Audio = attrib.Value;

            // Background.
            attrib = root.Attribute(BACKGROUND);
            if (attrib != null && attrib.Value.Length > 0)
                m_Background = attrib.Value;

            // Instructions.
            XElement instructions = root.Element(INSTRUCTIONS);
            if (instructions != null && instructions.Value.Length > 0)
                m_Instructions = instructions.Value;

            // Activities.
            XElement activities = root.Element(ACTIVITIES);
            if (activities == null)
                return false;
            // At least one questions element is required; an activities element with none makes
            // the whole conversion fail.
            List<XElement> elemQuestions = new List<XElement>(activities.Elements(QUESTIONS));
            if (elemQuestions.Count() == 0)
                return false;

            // Deserialize the root <Questions>
            foreach (XElement question in elemQuestions)
            {
                // Default values for the activity.
                string name = null;
                // Defaults used when an attribute is missing; an unrecognised anchor or rule value
                // also keeps these, because the chains below have no final else branch.
                Rules winRule = Rules.MajorityRules;
                bool correctReq = true;
                QuestionAnswerAnchor qaa = QuestionAnswerAnchor.Bottom;

                // Name of activity.
                attrib = question.Attribute(NAME);
                if (attrib != null)
                    name = attrib.Value;

                // Question Answer Anchor.
                attrib = question.Attribute(QUESTION_ANSWER_ANCHOR);
                if (attrib != null)
                {
                    if (attrib.Value == BOTTOM)
                        qaa = QuestionAnswerAnchor.Bottom;
                    else if (attrib.Value == TOP)
                        qaa = QuestionAnswerAnchor.Top;
                    else if (attrib.Value == LEFT)
                        qaa = QuestionAnswerAnchor.Left;
                    else if (attrib.Value == RIGHT)
                        qaa = QuestionAnswerAnchor.Right;
                }

                // Correct answer required.
                attrib = question.Attribute(CORRECT_ANSWER_REQUIRED);
                if (attrib != null)
                {
                    // The comparison is case-sensitive: only exactly true keeps the flag set, so
                    // True or 1 turns it off, while a missing attribute keeps the default true.
                    if (attrib.Value == TRUE)
                        correctReq = true;
                    else
                        correctReq = false;
                }

                // Win Rule.
                attrib = question.Attribute(WIN_RULES);
                if (attrib == null || attrib.Value == MAJORITY_RULES)
                    winRule = Rules.MajorityRules;
                else if (attrib.Value == ALL_MUST_AGREE)
                    winRule = Rules.AllMustAgree;
                else if (attrib.Value == FIRST_WINS)
                    winRule = Rules.FirstWins;

                // Deserialize each question in this activity.
                List<XElement> elemAnswers = new List<XElement>(question.Elements(QUESTION));
                // Every question element in the set becomes its own activity. For a set with
                // questions A, B and C this yields three models: A answered by B and C, B by A and
                // C, and C by A and B. A set with a single question gives one model with no
                // answers.
                foreach (XElement answerElem in elemAnswers)
                {
                    // Answer models vary for this question.
                    List<AnswerModel> modelAnswers = new List<AnswerModel>();

                    // Deserialize each answer to this question as an answer to our question.
                    foreach (XElement inputElem in elemAnswers)
                    {
                        // Skip our question.
                        if ((object)inputElem == (object)answerElem)
                            continue;

                        // Data.
                        string imagePath = null;
                        string text = null;

                        // Answer image.
                        attrib = inputElem.Attribute(ANSWER_IMAGE);
                        if (attrib != null)
                            imagePath = attrib.Value;

                        // Answer text.
                        attrib = inputElem.Attribute(ANSWER_TEXT);
                        if (attrib != null)
                            text = attrib.Value;

                        // Create answer model.
                        modelAnswers.Add(new AnswerModel(imagePath, text, false));
                    }

                    // Create activity model.
                    ActivityModel model = new ActivityModel(name, winRule, correctReq, qaa, modelAnswers);

                    // Deserialize this question.
                    if (!model.Deserialize(answerElem))
                        return false;

                    // Add this model to the list of activities.
                    m_ActivityModels.Add(model);
                }
            }

            return true;
        }

        public bool Serialize(string dir)
        {
            // Doc.
            XDocument doc = new XDocument();

            // Table Application.
            XElement root = new XElement(TABLE_APPLICATION);
            doc.Add(root);

            // App name.
            XAttribute attrib = new XAttribute(NAME, APPLICATION_NAME);
            root.Add(attrib);

            // App Version.
            attrib = new XAttribute(VERSION, NEW_VERSION);
            root.Add(attrib);

            // Background.
            if (m_Background != null)
            {
                attrib = new XAttribute(BACKGROUND, m_Background);
                root.Add(attrib);
            }

            // Instructions.
            XElement instructions;
            // Instructions is always written, as an empty element when none was read, so the audio
            // attributes below always have a parent element.
            if (m_Instructions != null)
                instructions = new XElement(INSTRUCTIONS, m_Instructions);
            else
                instructions = new XElement(INSTRUCTIONS);
            root.Add(instructions);

            // Audio.
            if (m_Audio != null)
            {
                // Audio moves from a root attribute in 1.1 to a pair of attributes on Instructions
                // in 1.2, with the mode fixed to file.
                attrib = new XAttribute(AUDIO_MODE, AUDIO_MODE_FILE);
                instructions.Add(attrib);
                attrib = new XAttribute(AUDIO_CONTENT, m_Audio);
                instructions.Add(attrib);
            }

            // Activities.
            XElement activities = new XElement(ACTIVITIES);
            // If any model fails to serialize, the method returns false before the save, so
            // config.xml on disk stays unchanged.
            root.Add(activities);

            // Serialize Activity Models.
            foreach (ActivityModel model in m_ActivityModels)
                if (!model.Serialize(activities))
                    return false;

            // Attempt to save.
            try
            { doc.Save(dir + CONFIG_XML); }
            catch (Exception)
            { return false; }

            return true;
        }

        #endregion

    }
}
