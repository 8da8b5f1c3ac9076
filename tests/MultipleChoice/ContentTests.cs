/*
 * Checks the MultipleChoice content path. The game's converter chain upgrades content in a temp
 * folder, and ContentLoader turns the 2.5 XML into activities, each with a question, answers, a
 * rule and options. Question builds one entry of the oldest layout: a question, its answer and
 * optional decoys. Convert runs the chain on the test folder. The tests follow the oldest layout
 * through merging and loading, then cover a failed save, 1.2 content with its rules, an unknown
 * version, and a loader that refuses other versions and stops at the first bad activity.
 */
extern alias mc;

using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using mc::Converters;
using mc::MultipleChoice;
using mivaVel.Overlay;
using Xunit;

namespace Tests.MultipleChoice
{
    /// <summary>
    /// The content jobs of 005: its converter chain upgrades the oldest layout (config.xml plus one
    /// questions file per set) to 2.5, then ContentLoader reads the activities the game plays.
    /// The answer rules themselves are checked inside MultipleChoiceManager (a WPF canvas), so only
    /// the rule each activity carries is checked here.
    /// </summary>
    public class ContentTests : IDisposable
    {
        private readonly string m_dir;

        public ContentTests()
        {
            // The path ends with a separator so file paths can be built by concatenation.
            m_dir = Path.Combine(Path.GetTempPath(), "choice-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(m_dir);
        }

        public void Dispose()
        {
            Directory.Delete(m_dir, true);
        }

        private static XElement Question(string text, string answer, params XElement[] decoys)
        {
            // Without decoys no decoygroup is written, because XElement skips null content. The
            // converter then falls back to the set's other answers, as the first test shows.
            return new XElement("question", new XAttribute("text", text), new XAttribute("answer", answer),
                decoys.Length == 0 ? null : new XElement("decoygroup", decoys));
        }

        private bool Convert()
        {
            // The tests below expect true when the content was upgraded, and false when no
            // conversion applies or the upgraded config cannot be saved.
            return mivaVel.ContentConverter.ContentConverter.Convert(ConverterFactory.CreateConverters(), m_dir);
        }

        [Fact]
        public void OldestContentIsUpgradedTo25AndLoads()
        {
            new XDocument(new XElement("TableApplication", new XElement("Instructions", "Drag your answer"))).Save(m_dir + "config.xml");
            // The sums set sets all three options: all-must-agree, no correct answer required, and
            // the question docked at the top.
            new XDocument(new XElement("questions", new XAttribute("Rules", "allmustagree"), new XAttribute("CorrectAnswerRequired", "false"),
                new XAttribute("AnswerDock", "top"),
                Question("2+2", "4"), Question("3+3", "6"), Question("1+1", "2"))).Save(m_dir + "sums.xml");
            // The fruit set gives only a rule, so its other options take the defaults seen below:
            // correct answer required and the question at the bottom.
            new XDocument(new XElement("questions", new XAttribute("Rules", "firstwins"),
                Question("Red fruit", "apple", new XElement("decoy", new XAttribute("text", "pear")),
                    new XElement("decoy", new XAttribute("image", "plum.png"))))).Save(m_dir + "fruit.xml");
            // An empty intro.wav is enough; the test expects file audio with the content
            // intro.wav.
            File.WriteAllBytes(m_dir + "intro.wav", new byte[0]);

            Assert.True(Convert());

            // The question files are merged into config.xml and removed.
            Assert.Equal(new[] { "config.xml" }, Directory.GetFiles(m_dir, "*.xml").Select(Path.GetFileName));
            XDocument config = XDocument.Load(m_dir + "config.xml");
            Assert.Equal("2.5", config.Root.Attribute("version").Value);

            ContentLoader loader = new ContentLoader(config);
            Assert.Equal("Drag your answer", loader.InstructionsText);
            Assert.Equal(AudioMode.File, loader.InstructionsAudioMode);
            Assert.Equal("intro.wav", loader.InstructionsAudioContent);

            // Each question of a set becomes an activity named after its file.
            ActivityModel[] fruit = loader.ActivityModels.Where(a => a.Name == "fruit").ToArray();
            ActivityModel[] sums = loader.ActivityModels.Where(a => a.Name == "sums").ToArray();
            // Three sums questions plus one fruit question make four activities.
            Assert.Equal(4, loader.ActivityModels.Count);
            Assert.Equal(new[] { "2+2", "3+3", "1+1" }, sums.Select(a => a.QuestionModel.Text));

            // The answers of the set's other questions are its wrong answers; its own comes last.
            ActivityModel first = sums[0];
            Assert.Equal(ActivityRules.AllMustAgree, first.Rules);
            Assert.False(first.CorrectRequired);
            Assert.Equal(QuestionAnchor.Top, first.QuestionModel.Anchor);
            // Worked example for 2+2: the other questions' answers, 6 and 2, come first in set
            // order, then its own 4. Only that last answer is marked correct.
            Assert.Equal(new[] { "6", "2", "4" }, first.AnswerModels.Select(a => a.Text));
            Assert.Equal(new[] { false, false, true }, first.AnswerModels.Select(a => a.Correct));

            // Decoys take the place of the other answers. The 2.5 player has no first-wins rule:
            // the converter writes no rules attribute and the activity plays as all-must-agree.
            ActivityModel apple = fruit.Single();
            Assert.DoesNotContain("firstwins", config.ToString());
            Assert.Equal(ActivityRules.AllMustAgree, apple.Rules);
            Assert.True(apple.CorrectRequired);
            Assert.Equal(QuestionAnchor.Bottom, apple.QuestionModel.Anchor);
            // The text decoy and the image decoy come first, then the correct answer. The Text and
            // Image arrays line up by position, with null where an answer has the other kind.
            Assert.Equal(new[] { "pear", null, "apple" }, apple.AnswerModels.Select(a => a.Text));
            Assert.Equal(new[] { null, "plum.png", null }, apple.AnswerModels.Select(a => a.Image));
            Assert.Equal(new[] { false, false, true }, apple.AnswerModels.Select(a => a.Correct));
        }

        [Fact]
        public void QuestionFilesStayWhenTheUpgradedConfigCannotBeSaved()
        {
            new XDocument(new XElement("TableApplication", new XElement("Instructions", "Drag your answer"))).Save(m_dir + "config.xml");
            new XDocument(new XElement("questions", Question("2+2", "4"))).Save(m_dir + "sums.xml");

            // config.xml is held open for reading elsewhere, so it reads but can't be written.
            using (new FileStream(m_dir + "config.xml", FileMode.Open, FileAccess.Read, FileShare.Read))
                Assert.False(Convert());

            // The test expects sums.xml to be kept when config.xml cannot be written, so its
            // questions are not lost.
            Assert.True(File.Exists(m_dir + "sums.xml"));
        }

        [Fact]
        public void Version12ContentKeepsItsRules()
        {
            // Builds three 1.2 activities, one per rule, each with an image question and one
            // correct text answer.
            XElement activities = new XElement("activities");
            foreach (string rule in new[] { "majorityrules", "allmustagree", "firstwins" })
            {
                activities.Add(new XElement("activity", new XAttribute("rules", rule),
                    new XElement("question", new XAttribute("image", "q.png")),
                    new XElement("answers", new XElement("answer", new XAttribute("text", "yes"), new XAttribute("correct", "true")))));
            }
            // A 1.2 config that already holds its activities is upgraded straight to 2.5, with no
            // question files to merge.
            new XDocument(new XElement("TableApplication", new XAttribute("name", "MultipleChoice"), new XAttribute("version", "1.2"), activities))
                .Save(m_dir + "config.xml");

            Assert.True(Convert());

            ContentLoader loader = new ContentLoader(XDocument.Load(m_dir + "config.xml"));
            // The player knows no first-wins rule: that activity keeps the default, all-must-agree.
            Assert.Equal(new[] { ActivityRules.MajorityRules, ActivityRules.AllMustAgree, ActivityRules.AllMustAgree },
                loader.ActivityModels.Select(a => a.Rules).ToArray());
            // The correct flag survives the upgrade.
            Assert.True(loader.ActivityModels[0].AnswerModels.Single().Correct);
        }

        [Fact]
        public void UnknownVersionIsRefused()
        {
            // No converter in the chain accepts 3.0, so Convert reports false.
            new XDocument(new XElement("TableApplication", new XAttribute("version", "3.0"))).Save(m_dir + "config.xml");
            Assert.False(Convert());
        }

        [Fact]
        public void LoaderRefusesOtherVersionsAndStopsAtABadActivity()
        {
            // Builds a config of the given version whose activities element holds the given items.
            Func<string, XElement[], XDocument> doc = (version, items) =>
                new XDocument(new XElement("TableApplication", new XAttribute("version", version), new XElement("activities", items)));
            // This activity is valid with a text question and one image-only answer. So an answer
            // needs a text or an image, but no correct flag.
            XElement good = new XElement("activity", new XElement("question", new XAttribute("text", "?")),
                new XElement("answers", new XElement("answer", new XAttribute("image", "a.png"))));
            // The three bad cases: no answers element, a question with neither text nor image, and
            // an answer with only a correct flag.
            XElement noAnswers = new XElement("activity", new XElement("question", new XAttribute("text", "?")));
            XElement blankQuestion = new XElement("activity", new XElement("question"), new XElement("answers"));
            XElement blankAnswer = new XElement("activity", new XElement("question", new XAttribute("text", "?")),
                new XElement("answers", new XElement("answer", new XAttribute("correct", "true"))));

            // A valid activity in a 1.2 document is not loaded. The loader reads 2.5 only and
            // leaves upgrading to the converter chain.
            Assert.Empty(new ContentLoader(doc("1.2", new[] { good })).ActivityModels);
            foreach (XElement bad in new[] { noAnswers, blankQuestion, blankAnswer })
            {
                // Activities before the bad one are kept, none after it.
                Assert.Single(new ContentLoader(doc("2.5", new[] { good, bad, good })).ActivityModels);
            }
        }
    }
}
