/*
 * Reads an Addition configuration document into defaults that the callers can rely on. If the root
 * element is missing, the name is wrong or the version differs, the constructor returns early and
 * the defaults stay: Fingers, no read-out, no instructions and an empty denomination list. Values
 * that do load are exposed through read-only properties.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Xml.Linq;

using mivaVel.Overlay;

namespace Addition
{
    public class ContentLoader
    {
        private const string TABLE_APPLICATION = "TableApplication";
        private const string NAME = "name";
        private const string ADDITION = "Addition";
        private const string VERSION = "version";
        /// <summary>
        /// Only configurations marked with exactly this version are read; older files must be
        /// converted first.
        /// </summary>
        private const string VERSION_NUMBER = "2.5";

        private const string INSTRUCTIONS = "Instructions";
        private const string AUDIO_MODE = "audioMode";
        private const string AUDIO_CONTENT = "audioContent";
        private const string AUDIO = "audio";
        private const string BACKGROUND = "background";

        private const string ACTIVITY_TYPE = "ActivityType";
        private const string READ_OUT_QUESTION = "readOutQuestion";

        private const string DENOMINATIONS = "Denominations";
        private const string DENOMINATION = "Denomination";

        private string m_InstructionsText;
        private AudioMode m_InstructionsAudioMode;
        private string m_InstructionsAudioContent;

        private string m_Background;

        private ActivityType m_ActivityType;
        private bool m_ReadOutQuestion;

        private List<DenominationModel> m_DenominationModels;

        public ContentLoader(XDocument root)
        {
            // Defaults are set before any validation, so every early return still leaves a usable
            // object.
            m_InstructionsAudioMode = AudioMode.None;

            m_ActivityType = Addition.ActivityType.Fingers;
            m_DenominationModels = new List<DenominationModel>();
            m_ReadOutQuestion = false;

            XElement tableApplication = root.Element(TABLE_APPLICATION);
            if (tableApplication == null)
            {
                return;
            }

            XAttribute name = tableApplication.Attribute(NAME);
            // A missing name attribute is accepted; only a name present with a different value
            // rejects the file.
            if (name != null && name.Value != ADDITION)
            {
                return;
            }

            XAttribute version = tableApplication.Attribute(VERSION);
            if (version == null || version.Value != VERSION_NUMBER)
            {
                return;
            }


            XAttribute background = tableApplication.Attribute(BACKGROUND);
            if (background != null)
            {
                m_Background = background.Value;
            }

            XElement instructions = tableApplication.Element(INSTRUCTIONS);
            if (instructions != null)
            {
                // An empty Instructions element leaves the text null, which AdditionManager treats
                // as no instruction text.
                if (instructions.Value.Length > 0)
                {
                    m_InstructionsText = instructions.Value;
                }

                XAttribute instructionsAudioMode = instructions.Attribute(AUDIO_MODE);
                if (instructionsAudioMode != null)
                {
                    // The parse ignores case, but an unknown value makes Enum.Parse throw, and
                    // that exception propagates out of the constructor.
                    m_InstructionsAudioMode = (AudioMode)Enum.Parse(typeof(AudioMode), instructionsAudioMode.Value, true);

                    // Audio content is read only when an audio mode is given.
                    XAttribute instructionsAudioContent = instructions.Attribute(AUDIO_CONTENT);
                    if (instructionsAudioContent != null)
                    {
                        m_InstructionsAudioContent = instructionsAudioContent.Value;
                    }
                }
            }

            XElement activityType = tableApplication.Element(ACTIVITY_TYPE);
            if (activityType != null)
            {
                m_ActivityType = (ActivityType)Enum.Parse(typeof(ActivityType), activityType.Value, true);

                XAttribute readOutQuestion = activityType.Attribute(READ_OUT_QUESTION);
                if (readOutQuestion != null)
                {
                    // bool.Parse accepts only "true" or "false" in any case and throws on anything
                    // else.
                    m_ReadOutQuestion = bool.Parse(readOutQuestion.Value);
                }
            }

            XElement denominations = tableApplication.Element(DENOMINATIONS);
            if (denominations != null)
            {
                foreach (XElement denominationElement in denominations.Elements(DENOMINATION))
                {
                    DenominationModel denominationModel = new DenominationModel();
                    if (!denominationModel.Deserialize(denominationElement))
                    {
                        // The first model that fails to deserialize ends parsing; models added
                        // before it are kept and later ones are skipped.
                        return;
                    }

                    m_DenominationModels.Add(denominationModel);
                }
            }
        }

        public String InstructionsText
        {
            get
            {
                // Null when the element was absent or empty.
                return m_InstructionsText;
            }
        }

        public AudioMode InstructionsAudioMode
        {
            get
            {
                return m_InstructionsAudioMode;
            }
        }

        public String InstructionsAudioContent
        {
            get
            {
                return m_InstructionsAudioContent;
            }
        }

        public String Background
        {
            get
            {
                return m_Background;
            }
        }

        public ActivityType ActivityType
        {
            get
            {
                return m_ActivityType;
            }
        }

        public bool ReadOutQuestion
        {
            get
            {
                return m_ReadOutQuestion;
            }
        }

        public List<DenominationModel> DenominationModels
        {
            get
            {
                return m_DenominationModels;
            }
        }
    }
}
