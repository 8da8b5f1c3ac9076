/*
 * Holds one addition question whose answer is built by dragging denomination values. LoadConfig
 * reads a question XML element into the question text, audio settings, correct total, denomination
 * kind and list of values. It then deals those values out to up to four seats, based on the
 * learner count and the distribution mode, and raises Loaded either at once or after the
 * background image comes back. While the question is live, the host passes the table's UI elements
 * to UpdateAnswer, which sums the in-use denominations and raises AnswerUpdated. A matching total
 * starts a two-second timer whose tick marks the question completed and raises QuestionCompleted;
 * Reset clears that state for another attempt.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Xml.Linq;
using System.Globalization;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

using mivaVel.Content;
using mivaVel.Controls;
using mivaVel.Table;

using mivaVel.Overlay;

using mivaVel.Denominations.Controls;

namespace AdditionPlus
{
    /// <summary>
    /// Question data is set by LoadConfig. After loading, only m_iAnswer, m_bIsQuestionCompleted
    /// and the timer change, driven by UpdateAnswer, AnswerTimer_Tick and Reset.
    /// </summary>
    public class AdditionPlusQuestion
    {
        /// <summary>
        /// TimeSpan ticks are 100 nanoseconds each, so 20,000,000 ticks make the interval.
        /// </summary>
        private const int ANSWER_TIMER_INTERVAL_TICKS = 20000000; // 2 second timer between Correct Answer and Question Completed

        /// <summary>
        /// One timer per question, reused across answers: UpdateAnswer stops and restarts it, and
        /// its Tick handler is attached once in the constructor. A DispatcherTimer created this way
        /// ticks on the dispatcher of the creating thread, so the completion event is raised there.
        /// </summary>
        private DispatcherTimer m_AnswerTimer = new DispatcherTimer();

        /// <summary>
        /// Attribute names read both from the questionString element and from each Denomination
        /// element.
        /// </summary>
        private const string kAudioMode  = "audioMode";
        private const string kAudioContent = "audioContent";
        private const string kNone = "none";
        private const string kSpeak = "speak";
        private const string kSpell = "spell";
        private const string kFile = "file";

        //Variables
        private string m_sQuestionName;
        private string m_sQuestionText;
        /// <summary>
        /// Target total parsed from answerFloat and rounded to an int; UpdateAnswer compares it
        /// with m_iAnswer on every call.
        /// </summary>
        private int m_iCorrectAnswer;
        /// <summary>
        /// Running sum of in-use denominations, rebuilt from zero on each UpdateAnswer call and
        /// zeroed by Reset.
        /// </summary>
        private int m_iAnswer;
        private DenominationType m_questionType;
        /// <summary>
        /// Chooses in LoadConfig between giving every seat the whole set (All) and splitting the
        /// set across seats (Subset).
        /// </summary>
        private DenominationDistribution m_distribution;
        private BitmapImage m_backgroundImage;

        /// <summary>
        /// Distinct denomination values in document order. LoadConfig appends to the two audio
        /// lists below in step with this one, so an index from GetDenominationIndex is valid in all
        /// three.
        /// </summary>
        private List<int> m_fullDenominationSet = new List<int>();
        // Audio data per denomination
        private List<AudioMode> m_fullDenominationAudioMode = new List<AudioMode>();
        private List<string> m_fullDenominationAudioContent = new List<string>();
        /// <summary>
        /// Per-seat value lists filled by the distribution step of LoadConfig; seats beyond the
        /// current learner count keep their empty lists.
        /// </summary>
        private List<int> m_leftDenominationSet = new List<int>();
        private List<int> m_bottomDenominationSet = new List<int>();
        private List<int> m_rightDenominationSet = new List<int>();
        private List<int> m_topDenominationSet = new List<int>();

        /// <summary>
        /// Text to voice for the question; stays empty unless questionString carries an audioMode
        /// attribute.
        /// </summary>
        private string m_audioContent = "";

        /// <summary>
        /// Set only by AnswerTimer_Tick and cleared only by Reset; while true, UpdateAnswer returns
        /// without recomputing.
        /// </summary>
        private bool m_bIsQuestionCompleted = false;
        private AudioMode m_audioMode = AudioMode.None;

        /// <summary>
        /// Only configures the timer; all question data arrives later through LoadConfig.
        /// </summary>
        public AdditionPlusQuestion()
        {
            // Initialize the Answer Timer
            m_AnswerTimer.Interval = new TimeSpan(ANSWER_TIMER_INTERVAL_TICKS);

            // Reset leaves this subscription in place, so the timer keeps working across resets.
            m_AnswerTimer.Tick += this.AnswerTimer_Tick;
        }

        /// <summary>
        /// Prepares the object for another attempt by clearing completion and the running answer.
        /// It also drops every QuestionCompleted and AnswerUpdated subscriber, so callers must
        /// subscribe again afterwards. Loaded subscribers, the loaded configuration and the seat
        /// lists are kept.
        /// </summary>
        public void Reset()
        {
            m_bIsQuestionCompleted = false;

            // Setting the private delegate fields to null removes all subscribers at once, which
            // the explicit event accessors below make possible.
            _completedHandler     = null;
            _AnswerUpdatedHandler = null;

            m_iAnswer = 0;
        }

        /// <summary>
        /// Null until BackgroundImage_Loaded receives a successful result; stays null when the
        /// question has no backgroundImage element.
        /// </summary>
        public BitmapImage BackgroundImage
        {
            get { return m_backgroundImage; }
        }

        //Associated with the WordScrollBox
        public string QuestionText
        {
            get { return m_sQuestionText; }
        }

        //Associated with the DenominationSet
        public DenominationType QuestionType
        {
            get { return m_questionType; }
        }

        //Associated with the DenominationSet
        public List<int> LeftDenominationSet
        {
            // The getters hand out the live lists, so changes made by callers show up in this
            // object as well.
            get { return m_leftDenominationSet; }
        }
        public List<int> RightDenominationSet
        {
            get { return m_rightDenominationSet; }
        }
        public List<int> TopDenominationSet
        {
            get { return m_topDenominationSet; }
        }
        public List<int> BottomDenominationSet
        {
            get { return m_bottomDenominationSet; }
        }

        /// <summary>
        /// Last total computed by UpdateAnswer; it is already updated when AnswerUpdated fires, so
        /// handlers can read it there.
        /// </summary>
        public int Answer
        {
            get { return m_iAnswer; }
        }

        public string AudioContent
        {
            get { return m_audioContent; }
        }

        // Mapping of denomination index to audio mode and audio content
        public int GetDenominationIndex(int value)
        {
            // Returns -1 when the value is not in the configured set. Otherwise the result indexes
            // DenominationAudioMode and DenominationAudioContent, because all three lists grow
            // together in LoadConfig.
            return m_fullDenominationSet.IndexOf(value);
        }
        /// <summary>
        /// One entry per distinct denomination, set to None where the Denomination element lacked
        /// either audio attribute.
        /// </summary>
        public List<AudioMode> DenominationAudioMode
        {
            get { return m_fullDenominationAudioMode; }
        }
        public List<string> DenominationAudioContent
        {
            get { return m_fullDenominationAudioContent; }
        }

        /// <summary>
        /// Mode for the question's own audio; None unless questionString sets audioMode.
        /// </summary>
        public AudioMode AudioMode
        {
            get { return m_audioMode; }
        }

        /// <summary>
        /// Raised at the end of LoadConfig when there is no backgroundImage element, otherwise from
        /// BackgroundImage_Loaded. Subscribe before calling LoadConfig, since the no-image path
        /// raises it synchronously.
        /// </summary>
        private ContentEventHandler _loadedHandler;

        public event ContentEventHandler Loaded
        {
            add { _loadedHandler += value; }
            remove { _loadedHandler -= value; }
        }

        /// <summary>
        /// Raised from AnswerTimer_Tick two seconds after a correct total, never directly from
        /// UpdateAnswer.
        /// </summary>
        private EventHandler _completedHandler;
        public event EventHandler QuestionCompleted
        {
            add { _completedHandler += value; }
            remove { _completedHandler -= value; }
        }

        /// <summary>
        /// Raised on every UpdateAnswer call made before completion, whether or not the total is
        /// correct.
        /// </summary>
        private EventHandler _AnswerUpdatedHandler;
        public event EventHandler AnswerUpdated
        {
            add { _AnswerUpdatedHandler += value; }
            remove { _AnswerUpdatedHandler -= value; }
        }

        /// <summary>
        /// Fills the object from one question element. A missing child element leaves its field at
        /// the value it already had, and the denomination list is appended to rather than replaced.
        /// The seat distribution reads TableManager.TotalLearners at call time, so the learner
        /// count must be settled before this runs.
        /// </summary>
        public void LoadConfig(XElement questionElement)
        {
            //QuestionName
            XElement xQuestionName = questionElement.Element("questionName");
            if (xQuestionName != null)
            {
                m_sQuestionName = xQuestionName.Value;
            }

            // QuestionText
            XElement xQuestionText = questionElement.Element("questionString");
            // When audioMode is Speak, the question text becomes the audio content unless an
            // audioContent attribute overrides it. audioContent is ignored entirely when audioMode
            // is absent.
            if(xQuestionText != null)
            {
                m_sQuestionText = xQuestionText.Value;

                // Audio Support - Mode
                if (xQuestionText.Attribute(kAudioMode) != null)
                {
                    // The third argument makes the match case-insensitive, so speak and Speak both
                    // give AudioMode.Speak. Text that names no AudioMode member makes Enum.Parse
                    // throw an ArgumentException out of LoadConfig.
                    m_audioMode = (AudioMode)Enum.Parse(typeof(AudioMode), xQuestionText.Attribute(kAudioMode).Value, true);

                    // HACK: Audio Support - Automatic
                    if (m_audioMode == AudioMode.Speak)
                        m_audioContent = m_sQuestionText;

                    // Audio Support - Content
                    if (xQuestionText.Attribute(kAudioContent) != null)
                        m_audioContent = xQuestionText.Attribute(kAudioContent).Value;
                }
            }

            // Answer
            XElement xAnswer = questionElement.Element("answerFloat");
            if (xAnswer != null)
            {
                // If the value is not a number, Convert throws and the answer stays 0, so a
                // total of 0 would count as correct.
                m_iCorrectAnswer = 0; //Default

                // Parsing goes through double so fractional text is accepted, and Convert.ToInt32
                // then rounds to the nearest integer with ties to even. For example, "12.7" gives
                // 13 and "12.5" gives 12. Invariant culture keeps the dot as the decimal separator
                // on any machine locale.
                try { m_iCorrectAnswer = Convert.ToInt32(Convert.ToDouble(xAnswer.Value, CultureInfo.InvariantCulture)); }
                catch { }
            }

            // usesDenominations
            XElement xCountItemType = questionElement.Element("countItemType");
            if (xCountItemType != null)
            {
                // Matching is exact and case-sensitive; any other text leaves m_questionType
                // unchanged, which on a fresh object is the enum's default.
                switch (xCountItemType.Value)
                {
                    case "Mexico": m_questionType = DenominationType.Mexico; break;
                    case "China":  m_questionType = DenominationType.China; break;
                    case "Australia": m_questionType = DenominationType.Australia; break;
                    case "Russia": m_questionType = DenominationType.Russia; break;
                    case "Brazil": m_questionType = DenominationType.Brazil; break;
                    case "Canada": m_questionType = DenominationType.Canada; break;
                    case "Europe": m_questionType = DenominationType.Europe; break;
                    case "US": m_questionType = DenominationType.US; break;
                    case "UK": m_questionType = DenominationType.UK; break;
                    case "Block": m_questionType = DenominationType.Block; break;
                }
            }

            // tokenDistribution - The way in which to distribute denominations between the learners
            XElement xTokenDistribution = questionElement.Element("tokenDistribution");
            if (xTokenDistribution != null)
            {
                // Unrecognized text leaves m_distribution unchanged, which decides which branch of
                // the distribution switch below runs.
                switch (xTokenDistribution.Value)
                {
                    case "All": m_distribution = DenominationDistribution.All; break;
                    case "Subset": m_distribution = DenominationDistribution.Subset; break;
                }
            }

            // usesDenominations
            XElement xDenominations = questionElement.Element("usesDenominations");
            if (xDenominations != null)
            {
                // Descendants finds Denomination elements at any depth under usesDenominations, in
                // document order.
                List<XElement> denominationNodes = new List<XElement>(xDenominations.Descendants("Denomination"));
                foreach (XElement denominationNode in denominationNodes)
                {
                    int denomination = 0;
                    // Text that is not an integer, such as "2.5" or "abc", makes Convert throw,
                    // and the value falls back to 0, which is then added like any other
                    // denomination.
                    try { denomination = Convert.ToInt32(denominationNode.Value); }
                    catch { }

                    // Repeated values are skipped together with their audio attributes, so the
                    // first occurrence wins; for example, 5, 10, 5 yields the set [5, 10].
                    if (!m_fullDenominationSet.Contains(denomination))
                    {
                        m_fullDenominationSet.Add(denomination);
                        // Audio is taken only when both attributes are present. Otherwise a None
                        // mode and empty content are added so the audio lists stay index-aligned
                        // with m_fullDenominationSet.
                        if (denominationNode.Attribute(kAudioMode) != null && denominationNode.Attribute(kAudioContent) != null)
                        {
                            m_fullDenominationAudioMode.Add((AudioMode)Enum.Parse(typeof(AudioMode), denominationNode.Attribute(kAudioMode).Value, true));
                            m_fullDenominationAudioContent.Add(denominationNode.Attribute(kAudioContent).Value);
                        }
                        else 
                        {
                            // HACK: Audio Support - Automatic
                            m_fullDenominationAudioMode.Add(AudioMode.None);
                            m_fullDenominationAudioContent.Add("");
                        }
                    }
                }
            }

            //Code for denomination distribution pattern
            Random random = new Random();
            // Seats are filled in the order bottom, top, left, right, so fewer learners use the
            // first seats in that order.
            switch (m_distribution)
            {
                case DenominationDistribution.All:
                    // Any count other than 1, 2 or 3, including 4 or more, falls to the default
                    // branch and fills all four seats.
                    switch (TableManager.TotalLearners)
                    {
                        // Under All, every seat gets its own copy of the full set.
                        case 1: m_bottomDenominationSet = new List<int>(m_fullDenominationSet); break;
                        case 2: m_bottomDenominationSet = new List<int>(m_fullDenominationSet);
                                m_topDenominationSet    = new List<int>(m_fullDenominationSet); break;
                        case 3: m_bottomDenominationSet = new List<int>(m_fullDenominationSet);
                                m_topDenominationSet    = new List<int>(m_fullDenominationSet);
                                m_leftDenominationSet   = new List<int>(m_fullDenominationSet); break;
                        default: m_bottomDenominationSet = new List<int>(m_fullDenominationSet);
                                 m_topDenominationSet    = new List<int>(m_fullDenominationSet);
                                 m_leftDenominationSet   = new List<int>(m_fullDenominationSet);
                                 m_rightDenominationSet  = new List<int>(m_fullDenominationSet); break;
                    }
                    break;
                case DenominationDistribution.Subset:
                    // Each seat receives half the set, rounded up: 5 values give 3 each, 4 give 2,
                    // 1 gives 1, and an empty set gives 0, so the loops below do not run.
                    int denominationDividedSetSize = (int)Math.Ceiling((double)m_fullDenominationSet.Count / 2.0);

                    switch (TableManager.TotalLearners)
                    {
                        // With one learner, the bottom seat is the full-set list itself rather
                        // than a copy, so a change through BottomDenominationSet also changes the
                        // list GetDenominationIndex searches.
                        case 1: m_bottomDenominationSet = m_fullDenominationSet; break;
                        // tempSet01 is a shared pool that both seats draw from first, so their
                        // early picks never overlap. tempSet11 and copySet11 are the private
                        // fallbacks of bottom and top, holding values that seat has not yet taken.
                        // Example with [1, 5, 10, 25, 50] and 3 picks each: rounds one and two
                        // deal four distinct values, then round three gives bottom the last pool
                        // value. With the pool empty, top gets one of bottom's values from
                        // copySet11, so the seats cover every value and neither holds one twice.
                        case 2:
                            List<int> tempSet01 = new List<int>(m_fullDenominationSet);
                            List<int> tempSet11 = new List<int>(m_fullDenominationSet);
                            List<int> copySet11 = new List<int>(m_fullDenominationSet);

                            for (int index = 0; index < denominationDividedSetSize; index++)
                            {
                                //Pull a random denomination value from tempSet01... removing it from tempSet01 and tempSet11
                                int denomination01 = 0;

                                if (tempSet01.Count > 0)
                                {
                                    denomination01 = tempSet01[random.Next(tempSet01.Count)];

                                    m_bottomDenominationSet.Add(denomination01);

                                    tempSet01.Remove(denomination01);
                                    // Also removing it from tempSet11 keeps bottom's fallback from
                                    // later offering a value bottom already holds.
                                    tempSet11.Remove(denomination01);
                                }
                                else if (tempSet11.Count > 0)
                                {
                                    // Reached once the shared pool is empty. The pick comes from
                                    // values bottom has not taken yet, which may include values
                                    // already dealt to top.
                                    denomination01 = tempSet11[random.Next(tempSet11.Count)];

                                    m_bottomDenominationSet.Add(denomination01);

                                    tempSet11.Remove(denomination01);
                                }
                                else
                                {
                                    m_bottomDenominationSet.Add(m_fullDenominationSet[random.Next(m_fullDenominationSet.Count)]);
                                }

                                //Pull a random denomination value from tempSet01... removing it from tempSet01 and copySet11
                                int denomination11 = 0;

                                if (tempSet01.Count > 0)
                                {
                                    denomination11 = tempSet01[random.Next(tempSet01.Count)];

                                    m_topDenominationSet.Add(denomination11);

                                    tempSet01.Remove(denomination11);
                                    // Removing it from copySet11 keeps top's fallback free of
                                    // values top already holds.
                                    copySet11.Remove(denomination11);
                                }
                                else if (copySet11.Count > 0)
                                {
                                    denomination11 = copySet11[random.Next(copySet11.Count)];

                                    m_topDenominationSet.Add(denomination11);

                                    copySet11.Remove(denomination11);
                                }
                                else
                                {
                                    m_topDenominationSet.Add(m_fullDenominationSet[random.Next(m_fullDenominationSet.Count)]);
                                }
                            }
                            break;
                        // Same scheme with three seats: tempSet03 is the shared pool, and
                        // tempSet13, tempSet23 and copySet03 are the fallbacks of bottom, top and
                        // left. With five values and 3 picks each, round one deals three distinct
                        // values and round two gives bottom and top the last two. After that,
                        // every pick comes from a seat's own fallback, so seats overlap but none
                        // repeats its own value.
                        case 3:
                            List<int> tempSet03 = new List<int>(m_fullDenominationSet);
                            List<int> tempSet13 = new List<int>(m_fullDenominationSet);
                            List<int> tempSet23 = new List<int>(m_fullDenominationSet);
                            List<int> copySet03 = new List<int>(m_fullDenominationSet);

                            for (int index = 0; index < denominationDividedSetSize; index++)
                            {
                                //Pull a random denomination value from tempSet03... removing it from tempSet03 and tempSet13
                                int denomination03 = 0;

                                if (tempSet03.Count > 0)
                                {
                                    denomination03 = tempSet03[random.Next(tempSet03.Count)];

                                    m_bottomDenominationSet.Add(denomination03);

                                    tempSet03.Remove(denomination03);
                                    tempSet13.Remove(denomination03);
                                }
                                else if (tempSet13.Count > 0)
                                {
                                    denomination03 = tempSet13[random.Next(tempSet13.Count)];

                                    m_bottomDenominationSet.Add(denomination03);

                                    tempSet13.Remove(denomination03);
                                }
                                else
                                {
                                    m_bottomDenominationSet.Add(m_fullDenominationSet[random.Next(m_fullDenominationSet.Count)]);
                                }

                                //Pull a random denomination value from tempSet03... removing it from tempSet03 and tempSet23
                                int denomination13 = 0;

                                if (tempSet03.Count > 0)
                                {
                                    denomination13 = tempSet03[random.Next(tempSet03.Count)];

                                    m_topDenominationSet.Add(denomination13);

                                    tempSet03.Remove(denomination13);
                                    tempSet23.Remove(denomination13);
                                }
                                else if (tempSet23.Count > 0)
                                {
                                    denomination13 = tempSet23[random.Next(tempSet23.Count)];

                                    m_topDenominationSet.Add(denomination13);

                                    tempSet23.Remove(denomination13);
                                }
                                else
                                {
                                    m_topDenominationSet.Add(m_fullDenominationSet[random.Next(m_fullDenominationSet.Count)]);
                                }

                                //Pull a random denomination value from tempSet03... removing it from tempSet03 and copySet03
                                int denomination23 = 0;

                                if (tempSet03.Count > 0)
                                {
                                    denomination23 = tempSet03[random.Next(tempSet03.Count)];

                                    m_leftDenominationSet.Add(denomination23);

                                    tempSet03.Remove(denomination23);
                                    copySet03.Remove(denomination23);
                                }
                                else if (copySet03.Count > 0)
                                {
                                    denomination23 = copySet03[random.Next(copySet03.Count)];

                                    m_leftDenominationSet.Add(denomination23);

                                    copySet03.Remove(denomination23);
                                }
                                else
                                {
                                    m_leftDenominationSet.Add(m_fullDenominationSet[random.Next(m_fullDenominationSet.Count)]);
                                }
                            }
                            break;
                        // Used for four learners and for any count outside 1 to 3. tempSet04 is
                        // the shared pool, and tempSet14, tempSet24, tempSet34 and copySet04 are
                        // the fallbacks of bottom, top, left and right. Example with four values
                        // and 2 picks each: round one gives each seat one distinct value, and
                        // round two serves every seat from its own fallback.
                        default:
                            List<int> tempSet04 = new List<int>(m_fullDenominationSet);
                            List<int> tempSet14 = new List<int>(m_fullDenominationSet);
                            List<int> tempSet24 = new List<int>(m_fullDenominationSet);
                            List<int> tempSet34 = new List<int>(m_fullDenominationSet);
                            List<int> copySet04 = new List<int>(m_fullDenominationSet);

                            for (int index = 0; index < denominationDividedSetSize; index++)
                            {
                                //Pull a random denomination value from tempSet04... removing it from tempSet04 and tempSet14
                                int denomination04 = 0;

                                if (tempSet04.Count > 0)
                                {
                                    denomination04 = tempSet04[random.Next(tempSet04.Count)];

                                    m_bottomDenominationSet.Add(denomination04);

                                    tempSet04.Remove(denomination04);
                                    tempSet14.Remove(denomination04);
                                }
                                else if (tempSet14.Count > 0)
                                {
                                    denomination04 = tempSet14[random.Next(tempSet14.Count)];

                                    m_bottomDenominationSet.Add(denomination04);

                                    tempSet14.Remove(denomination04);
                                }
                                else
                                {
                                    m_bottomDenominationSet.Add(m_fullDenominationSet[random.Next(m_fullDenominationSet.Count)]);
                                }

                                //Pull a random denomination value from tempSet04... removing it from tempSet04 and tempSet24
                                int denomination14 = 0;

                                if (tempSet04.Count > 0)
                                {
                                    denomination14 = tempSet04[random.Next(tempSet04.Count)];

                                    m_topDenominationSet.Add(denomination14);

                                    tempSet04.Remove(denomination14);
                                    tempSet24.Remove(denomination14);
                                }
                                else if (tempSet24.Count > 0)
                                {
                                    denomination14 = tempSet24[random.Next(tempSet24.Count)];

                                    m_topDenominationSet.Add(denomination14);

                                    tempSet24.Remove(denomination14);
                                }
                                else
                                {
                                    m_topDenominationSet.Add(m_fullDenominationSet[random.Next(m_fullDenominationSet.Count)]);
                                }

                                //Pull a random denomination value from tempSet04... removing it from tempSet04 and tempSet34
                                int denomination24 = 0;

                                if (tempSet04.Count > 0)
                                {
                                    denomination24 = tempSet04[random.Next(tempSet04.Count)];

                                    m_leftDenominationSet.Add(denomination24);

                                    tempSet04.Remove(denomination24);
                                    tempSet34.Remove(denomination24);
                                }
                                else if (tempSet34.Count > 0)
                                {
                                    denomination24 = tempSet34[random.Next(tempSet34.Count)];

                                    m_leftDenominationSet.Add(denomination24);

                                    tempSet34.Remove(denomination24);
                                }
                                else
                                {
                                    m_leftDenominationSet.Add(m_fullDenominationSet[random.Next(m_fullDenominationSet.Count)]);
                                }

                                //Pull a random denomination value from tempSet04... removing it from tempSet04 and copySet04
                                int denomination34 = 0;

                                if (tempSet04.Count > 0)
                                {
                                    denomination34 = tempSet04[random.Next(tempSet04.Count)];

                                    m_rightDenominationSet.Add(denomination34);

                                    tempSet04.Remove(denomination34);
                                    copySet04.Remove(denomination34);
                                }
                                else if (copySet04.Count > 0)
                                {
                                    denomination34 = copySet04[random.Next(copySet04.Count)];

                                    m_rightDenominationSet.Add(denomination34);

                                    copySet04.Remove(denomination34);
                                }
                                else
                                {
                                    m_rightDenominationSet.Add(m_fullDenominationSet[random.Next(m_fullDenominationSet.Count)]);
                                }
                            }
                            break;
                    }
                    break;
            }

            // Background image
            XElement backgroundImage = questionElement.Element("backgroundImage");
            // With a background image, Loaded waits for BackgroundImage_Loaded. The handler is
            // attached before LoadImage so it is in place however soon completion is reported.
            if (backgroundImage != null)
            {
                try
                {
                    // create a ContentManager object for data-bound image content
                    ContentManager contentManager = new ContentManager();

                    // add an event handler to track when the load completes
                    contentManager.Loaded += BackgroundImage_Loaded;

                    // load the photo
                    contentManager.LoadImage(backgroundImage.Value);
                }
                catch (System.IO.FileNotFoundException)
                {
                    // Loading content files sometimes throws an error, so catch it and just move on
                }
                catch (System.IO.FileLoadException)
                {
                    // FileLoadException occurs sometimes when loading content files... catch it and move on.
                }
            }
            else if (_loadedHandler != null)
                _loadedHandler(this, new ContentEventArgs());
        }

        /// <summary>
        /// Raises Loaded whether or not the image arrived. On cancel or error, m_backgroundImage
        /// keeps its previous value and listeners are still notified, so the question can start
        /// without a background. A non-bitmap Content becomes null through the as cast.
        /// </summary>
        private void BackgroundImage_Loaded(object sender, ContentEventArgs e)
        {
            // once the load has finished, stash the bitmap in the reference object...
            if (!e.Cancelled && e.Error == null)
            {
                m_backgroundImage = e.Content as BitmapImage;
            }

            //Because we do NOT have audio so we are going to invoke the Loaded event here.
            if (_loadedHandler != null)
                _loadedHandler(this, new ContentEventArgs());
        }

        /// <summary>
        /// Recomputes the learner total from the UI elements on the table. The timer is stopped
        /// first, so a change during the two-second wait after a correct total cancels the pending
        /// completion; the timer restarts only if the new total matches again. Once completed, the
        /// call returns early and the answer stays frozen.
        /// </summary>
        public void UpdateAnswer(UIElementCollection elementCollection)
        {
            // Cancel the Answer Timer
            m_AnswerTimer.Stop();

            if (m_bIsQuestionCompleted)
            {
                return;
            }

            // the new answer to be calculated
            m_iAnswer = 0;

            // Only DraggableDenomination elements marked InUse count; other element types and idle
            // denominations are ignored. For example, in-use 10, 5 and 5 next to an idle 25 give
            // 20.
            foreach (UIElement element in elementCollection)
            {
                DraggableDenomination denomination = element as DraggableDenomination;

                if (denomination != null && denomination.InUse)
                {
                    m_iAnswer += denomination.Value;
                }
            }

            // Raised after m_iAnswer is rebuilt and before the correctness check, so handlers see
            // the new total even when it is wrong.
            if (_AnswerUpdatedHandler != null)
            {
                _AnswerUpdatedHandler(this, new EventArgs());
            }

            // Determine if we answered correctly
            if (m_iCorrectAnswer == m_iAnswer)
            {
                // Start the Answer Timer, which will raise the QuestionCompleted event when it fires off
                m_AnswerTimer.Start();
            }
        }

        /// <summary>
        /// This is called when the Answer Timer fires.  If the user got the answer right, wait 
        /// for the Answer Timer to expire before firing off the QuestionCompleted event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AnswerTimer_Tick(object sender, EventArgs e)
        {
            // Stop the timer
            m_AnswerTimer.Stop();

            // Set before raising the event, so an UpdateAnswer triggered from a handler returns
            // early instead of touching the answer or the timer.
            m_bIsQuestionCompleted = true;

            // Fire off the Question Completed event
            if (_completedHandler != null)
            {
                // Once the flag is set, UpdateAnswer no longer starts the timer, so this fires
                // once until Reset clears the flag.
                _completedHandler(this, new EventArgs());
            }
        }
    }
}
