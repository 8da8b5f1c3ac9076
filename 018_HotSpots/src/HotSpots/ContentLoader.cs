/*
 * Reads a version 2.5 TableApplication document into the instruction text, the audio mode and
 * content, and one ActivityModel per mapping element under questions. All parsing happens in the
 * constructor. An early return leaves any later property at its default: null text, the default
 * AudioMode, or a list holding only the models read so far. Callers therefore check for missing
 * values, because no error is reported.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using mivaVel.Overlay;

namespace HotSpots
{
    public class ContentLoader
    {
        private string m_InstructionsText;
        private AudioMode m_InstructionsAudioMode;
        private string m_InstructionsAudioContent;
        private List<ActivityModel> m_ActivityModels;

        // Constants
        private const string TABLE_APPLICATION = "TableApplication";
        private const string NAME = "name";
        private const string VERSION = "version";
        private const string VERSION_NUMBER = "2.5";
        private const string AUDIO = "audio";
        private const string INSTRUCTIONS = "Instructions";
        private const string AUDIOMODE = "audioMode";
        private const string AUDIOCONTENT = "audioContent";
        private const string QUESTIONS = "questions";
        private const string MAPPING = "mapping";

        // Properties
        public string InstructionsText { get { return this.m_InstructionsText; } }
        public AudioMode InstructionsAudioMode { get { return this.m_InstructionsAudioMode; } }
        public string InstructionsAudioContent { get { return this.m_InstructionsAudioContent; } }
        public List<ActivityModel> ActivityModels { get { return this.m_ActivityModels; } }

        public ContentLoader(XDocument root)
        {
            this.m_ActivityModels = new List<ActivityModel>();

            XElement table = root.Element(TABLE_APPLICATION);
            // Check version
            XAttribute attri_version = table.Attribute(VERSION);
            // Any version other than exactly "2.5" leaves every property unset and the model list
            // empty.
            if (attri_version == null || attri_version.Value != VERSION_NUMBER)
            {
                return;
            }

            // Instructions
            XElement element_instructions = table.Element(INSTRUCTIONS);
            if (element_instructions != null)
            {
                // Empty instruction text stays null rather than becoming an empty string.
                if (element_instructions.Value.Length > 0)
                {
                    this.m_InstructionsText = element_instructions.Value;
                }

                XAttribute attri_audioMode = element_instructions.Attribute(AUDIOMODE);
                if (attri_audioMode != null)
                {
                    // Parsed ignoring case, so the value must name an AudioMode member in any
                    // casing, such as the "file" value the 1.1 converter writes.
                    this.m_InstructionsAudioMode = (AudioMode)Enum.Parse(typeof(AudioMode), attri_audioMode.Value, true);
                    XAttribute attri_audioContent = element_instructions.Attribute(AUDIOCONTENT);
                    // audioContent is read only when audioMode is present.
                    if (attri_audioContent != null)
                    {
                        this.m_InstructionsAudioContent = attri_audioContent.Value;
                    }
                }
            }

            XElement element_questions = table.Element(QUESTIONS);
            if (element_questions == null)
            {
                return;
            }
            foreach (XElement element_mapping in element_questions.Elements(MAPPING))
            {
                ActivityModel model = new ActivityModel();
                // The first mapping that fails to parse stops loading. Models before it are kept,
                // and the failing one and everything after it are dropped.
                if (!model.Deserialize(element_mapping))
                {
                    return;
                }
                this.m_ActivityModels.Add(model);
            }
        }
    }
}
