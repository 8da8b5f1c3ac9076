/*
 * Reads a content XDocument once, in the constructor, and exposes the results through read-only
 * properties: the instruction text, how instruction audio is given and its content, and an
 * ActivityModel for each HotSpacesQuestion element. Nothing is re-read later, so new content needs
 * a new loader.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using mivaVel.Overlay;

namespace HotSpaces
{
    /// <summary>
    /// This class parses an xml to create the ActivityModels that will be used
    /// to create the UI.
    /// </summary>
    public class ContentLoader
    {
        private const string TABLE_APPLICATION = "TableApplication";
        private const string NAME = "name";
        private const string VERSION = "version";
        private const string VERSION_NUMBER = "2.5";
        private const string AUDIO = "audio";
        private const string INSTRUCTIONS = "Instructions";
        private const string AUDIOMODE = "audioMode";
        private const string AUDIOCONTENT = "audioContent";
        private const string QUESTIONS = "questions";
        private const string HOTSPACESQUESTION = "HotSpacesQuestion";
        private string m_InstructionsText;
        private AudioMode m_InstructionsAudioMode;
        private string m_InstructionsAudioContent;
        private List<ActivityModel> m_ActivityModels;
        public string InstructionsText { get { return m_InstructionsText; } }
        public AudioMode InstructionsAudioMode { get { return m_InstructionsAudioMode; } }
        public string InstructionsAudioContent { get { return m_InstructionsAudioContent; } }
        public List<ActivityModel> ActivityModels { get { return m_ActivityModels; } }

        public ContentLoader(XDocument root)
        {
            // These defaults hold when no audio is given, and the text and content stay null
            // unless set below.
            m_InstructionsAudioMode = AudioMode.None;
            m_ActivityModels = new List<ActivityModel>();

            XElement tableApp = root.Element(TABLE_APPLICATION);

            // A non-empty audio attribute on the root selects file audio. An audioMode on
            // Instructions is read after it, so it overrides the mode and, if audioContent is
            // present, the content too.
            XAttribute audio = tableApp.Attribute(AUDIO);
            if (audio != null && audio.Value.Length > 0)
            {
                m_InstructionsAudioMode = AudioMode.File;
                m_InstructionsAudioContent = audio.Value;
            }

            XElement instructions = tableApp.Element(INSTRUCTIONS);
            if (instructions != null)
            {
                // An empty Instructions element leaves the text null rather than an empty string.
                if (instructions.Value.Length > 0)
                    m_InstructionsText = instructions.Value;

                XAttribute audioMode = instructions.Attribute(AUDIOMODE);
                if (audioMode != null)
                {
                    // Parsing ignores case, so audioMode="file" matches AudioMode.File, and a name
                    // that matches no member makes Enum.Parse throw.
                    m_InstructionsAudioMode = (AudioMode)Enum.Parse(typeof(AudioMode), audioMode.Value, true);
                    XAttribute audioContent = instructions.Attribute(AUDIOCONTENT);
                    if (audioContent != null)
                        m_InstructionsAudioContent = audioContent.Value;
                }
            }

            XElement questions = tableApp.Element(QUESTIONS);
            // Without a questions element the activity list stays empty.
            if (questions == null)
                return;

            foreach (XElement hotSpacesQuestion in questions.Elements(HOTSPACESQUESTION))
            {
                ActivityModel model = new ActivityModel();
                // The first question that fails to deserialize ends loading. Models already added
                // are kept and later ones are skipped, so if the third of five fails, the list
                // holds two.
                if (!model.Deserialize(hotSpacesQuestion))
                    return;
                m_ActivityModels.Add(model);
            }
        }
    }
}
