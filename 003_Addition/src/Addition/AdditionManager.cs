/*
 * Runs one addition activity on a 1024x768 table surface. Once the control loads, it runs the
 * content converters, loads config.xml and optionally a background image, then builds a question
 * control. For a Fingers activity that control stands alone; for every other type it comes with
 * draggable money or block pieces scattered around the screen edges. The manager picks a random
 * equation, resets the control to it and can read it aloud. Pieces that come to rest in the
 * central answer box add their value to the control, and pieces resting outside it are taken away.
 * When the total reported by the control equals the equation's answer, a compliment plays and the
 * next question loads.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Resources;
using System.Xml.Linq;

using mivaVel;
using mivaVel.Content;
using mivaVel.ContentConverter;
using mivaVel.Controls;
using mivaVel.Denominations.Controls;
using mivaVel.Extensions;
using mivaVel.Overlay;
using mivaVel.Preview;
using mivaVel.Table;

using JalriLia;
using System.Windows.Threading;
using Converters;


namespace Addition
{
    public class AdditionManager : TableApplicationManager, INavigable
    {
        #region Private Constants
        
        /// <summary>
        /// Z-index given to the answer text panel so it draws above the pieces; pieces dropped
        /// outside the box are pushed toward negative values instead.
        /// </summary>
        public const int MAX_Z_VALUE = 32766;

        /// <summary>
        /// The four margins cut a central answer box out of the 1024x768 surface, with x from 200
        /// to 824 and y from 180 to 588. DenominationQuestionControl uses the same values for its
        /// gray rectangle and answer panel, so a change here moves both the hit test and the
        /// visuals.
        /// </summary>
        public const double LEFT_ANSWER_MARGIN = 200;

        public const double BOTTOM_ANSWER_MARGIN = 180;

        public const double TOP_ANSWER_MARGIN = 180;

        public const double RIGHT_ANSWER_MARGIN = 200;

        public const double ACCELERATION = 0;

        public const double DECELERATION = 0;

        /// <summary>
        /// Length in milliseconds of each scatter animation in RandomizeDenominationPositions.
        /// </summary>
        public const double DURATION = 500;

        /// <summary>
        /// Milliseconds that a correct denomination total must stay in place before the question
        /// counts as solved.
        /// </summary>
        private const int ANSWER_DELAY = 3000;

        /// <summary>
        /// A Fingers question allows ten per learner but never more than this, so five learners
        /// give 50, which is capped to 40.
        /// </summary>
        private const int MAX_TOUCH_POINTS = 40;

        private const int DECREMENT_ZINDEX_AMOUNT = 1;

        private const int FINGERS_PER_LEARNER = 10;

        #endregion

        #region Private Members

        /// <summary>
        /// The piece most recently accepted into the answer box. A second rest event from that same
        /// piece inside the box clears this marker instead of adding the piece again.
        /// </summary>
        private DraggableDenomination m_AlreadyBounced;

        private ActivityType m_ActivityType;

        private bool m_ReadOutQuestion;

        private MathEquation m_MathEquation;

        private QuestionControl m_QuestionControl;

        private List<DenominationModel> m_DenominationModels;

        private List<DraggableDenomination> m_DenominationControls;

        private DispatcherTimer m_AnswerUpdatedTimer;

        /// <summary>
        /// Parsed configuration. It is set in Content_Loaded and set back to null at the end of
        /// PostBackgroundLoaded.
        /// </summary>
        private ContentLoader mLoader;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of AdditionManager class.
        /// </summary>
        public AdditionManager()
        {
            // Created here so Loaded can set its interval and Tick handler once, and every correct
            // answer only has to restart it.
            m_AnswerUpdatedTimer = new DispatcherTimer();

            m_ActivityType = ActivityType.Fingers;
            m_ReadOutQuestion = false;

            m_DenominationControls = new List<DraggableDenomination>();

            m_AlreadyBounced = null;
            Loaded += new RoutedEventHandler(AdditionManager_Loaded);
        }

        #endregion

        #region Event Handlers

        private void AdditionManager_Loaded(object sender, RoutedEventArgs e)
        {
            // If the converters report failure, config.xml is never loaded and the activity never
            // starts.
            if (!ContentConverter.Convert(ConverterFactory.CreateConverters()))
            {
                return;
            }

            ContentManager contentManager = new ContentManager();
            contentManager.Loaded += new ContentEventHandler(Content_Loaded);
            contentManager.LoadXml("config.xml");

            m_AnswerUpdatedTimer.Interval = TimeSpan.FromMilliseconds(ANSWER_DELAY);
            m_AnswerUpdatedTimer.Tick += new EventHandler(AnswerUpdatedTimer_Tick); 
        }

        private void AnswerUpdatedTimer_Tick(object sender, EventArgs e)
        {
            // The timer is stopped on its first tick, so it fires again only after a new correct
            // answer restarts it.
            m_AnswerUpdatedTimer.Stop();

            // The answer is checked again here, so a piece dragged out of the box during the delay
            // cancels completion.
            if (m_QuestionControl.CurrentAnswer == m_MathEquation.Answer)
            {
                OnComplete();
            }
        }

        private void Content_Loaded(object sender, ContentEventArgs e)
        {
            XDocument doc = e.Content as XDocument;
            if (doc == null)
            {
                return;
            }

            mLoader = new ContentLoader(doc);
            m_ActivityType = mLoader.ActivityType;
            m_ReadOutQuestion = mLoader.ReadOutQuestion;
            // This is the loader's own list, so the models stay reachable after mLoader is
            // cleared.
            m_DenominationModels = mLoader.DenominationModels;

            if (mLoader.Background != null)
            {
                ContentManager backgroundManager = new ContentManager();
                backgroundManager.Loaded += new ContentEventHandler(Background_Loaded);
                backgroundManager.LoadImage(mLoader.Background);
            }
            else
            {
                // With no background configured, the same handler is called directly with empty
                // arguments, so both paths continue through one route.
                Background_Loaded(this, new ContentEventArgs());
            }
        }

        /// <summary>
        /// Reads mLoader, so it must run after Content_Loaded has filled that field.
        /// </summary>
        protected override void PostBackgroundLoaded()
        {
            // Denomination question
            if (m_ActivityType != ActivityType.Fingers)
            {
                m_QuestionControl = new DenominationQuestionControl(m_ActivityType);
                m_QuestionControl.AnswerUpdated += new QuestionControl.AnswerUpdatedEvent(QuestionControl_AnswerUpdated);

                // The answer panel is added to this manager as a sibling of the pieces, so the
                // SetZIndex call below can place its text above them.
                EdgeDockPanel edge = (m_QuestionControl as DenominationQuestionControl).AnswerEdgeDockPanel;

                Children.Add(edge);
                Children.Add(m_QuestionControl);

                Canvas.SetZIndex(edge, MAX_Z_VALUE);

                // Any non-Fingers type that the switch does not list keeps the Canada denomination
                // set.
                DenominationType denominationType = DenominationType.Canada;
                switch (m_ActivityType)
                {
                    case ActivityType.USD:
                        denominationType = DenominationType.US;
                        break;
                    case ActivityType.EUR:
                        denominationType = DenominationType.Europe;
                        break;
                    case ActivityType.GBP:
                        denominationType = DenominationType.UK;
                        break;
                    case ActivityType.BRL:
                        denominationType = DenominationType.Brazil;
                        break;
                    case ActivityType.RUB:
                        denominationType = DenominationType.Russia;
                        break;
                    case ActivityType.AUD:
                        denominationType = DenominationType.Australia;
                        break;
                    case ActivityType.MXN:
                        denominationType = DenominationType.Mexico;
                        break;
                    case ActivityType.CNY:
                        denominationType = DenominationType.China;
                        break;
                    case ActivityType.Block:
                        denominationType = DenominationType.Block;
                        break;
                }

                foreach (DenominationModel model in mLoader.DenominationModels)
                {
                    // Builds one control per unit of Count, so a model with Count 3 yields three
                    // separate pieces of the same value.
                    for (int i = 0; i < model.Count; ++i)
                    {
                        DraggableDenomination dragDenom = new DraggableDenomination(model.Value, denominationType);

                        if (model.AudioMode != AudioMode.None)
                        {
                            dragDenom.AudioMode = model.AudioMode;
                            dragDenom.AudioContent = TTSUtility.ReplaceCurrencyValuesWithTTSFriendlyString(m_ActivityType.ToString(), model.AudioContent);
                        }

                        // The rest event drives all counting; without this subscription a dropped
                        // piece would never change the answer.
                        dragDenom.RestPositionReached += new EventHandler(DraggableDenomination_RestPositionReached);
                        dragDenom.SetScaleTransform(HorizontalRecovery, VerticalRecovery);

                        m_DenominationControls.Add(dragDenom);
                        Children.Add(dragDenom);
                    }
                }
            }

            // Denominationless question
            else
            {
                m_QuestionControl = new FingersQuestionControl();
                m_QuestionControl.AnswerUpdated += new QuestionControl.AnswerUpdatedEvent(QuestionControl_AnswerUpdated);

                Children.Add(m_QuestionControl);
            }

            EdgeDockPanel.SetScaleTransform(HorizontalRecovery, VerticalRecovery);

            // The question is generated first because LoadActivity does nothing while
            // m_MathEquation is null.
            GenerateQuestion();
            LoadActivity();

            if (mLoader.InstructionsText != null || mLoader.InstructionsAudioMode != AudioMode.None)
            {
                // The question is read out only after the instruction finishes, since
                // PlayQuestionAudio is passed in as the completion callback.
                TableManager.PlayInstruction(mLoader.InstructionsText, mLoader.InstructionsAudioMode, mLoader.InstructionsAudioContent,
                    new Action(PlayQuestionAudio));
            }
            else
            {
                PlayQuestionAudio();
            }

            mLoader = null;
        }

        #endregion

        #region Methods

        private void LoadActivity()
        {
            if (m_MathEquation == null)
            {
                return;
            }

            // Pieces are scattered first and the question control is reset to the new equation
            // afterwards.
            RandomizeDenominationPositions();
            m_QuestionControl.Reset(m_MathEquation);
        }

        private void LoadNextActivity()
        {
            GenerateQuestion();
            LoadActivity();
            PlayQuestionAudio();
        }

        private void GenerateQuestion()
        {
            switch (m_ActivityType)
            {
                case ActivityType.Fingers:
                    // Three learners give min(40, 30) = 30.
                    m_MathEquation = MathEquation.GetRandomEquation(Math.Min(MAX_TOUCH_POINTS, FINGERS_PER_LEARNER * TableManager.TotalLearners));
                    break;
                default:
                    // In denomination activities the equation is built from the configured models.
                    m_MathEquation = MathEquation.GetRandomEquation(m_DenominationModels);
                    break;
            }
        }

        private void PlayQuestionAudio()
        {
            if (m_MathEquation == null)
            {
                return;
            }

            if (m_ReadOutQuestion)
            {
                String audioText = m_QuestionControl.GetQuestionString();
                // A minus sign would not be spoken, so " - " in the question text becomes the word
                // "minus".
                audioText = audioText.Replace(" - ", " minus ");
                audioText = TTSUtility.ReplaceCurrencyValuesWithTTSFriendlyString(m_ActivityType.ToString(), audioText);
                TableManager.PlayAudio(AudioMode.Speak, audioText);
            }
        }

        private void RandomizeDenominationPositions()
        {
            double x = 0;
            double y = 0;

            double width;
            double height;

            foreach (DraggableDenomination each in m_DenominationControls)
            {
                x = 0;
                y = 0;
                width = each.GetProbableWidth();
                height = each.GetProbableHeight();

                // Each piece goes to a random one of four edge strips outside the answer box,
                // anywhere along that strip's length.
                switch ((EdgeDock)TableManager.Random.Next(4))
                {
                    case EdgeDock.LeftEdge:
                        // Example on the left strip: with width 80 and height 60, x falls in [0,
                        // 120) and y in [0, 708).
                        x = TableManager.Random.NextDouble() * (LEFT_ANSWER_MARGIN - width);
                        y = TableManager.Random.NextDouble() * (768 - height);
                        break;
                    case EdgeDock.BottomEdge:
                        x = TableManager.Random.NextDouble() * (1024 - width);
                        // The random part is shifted down by 588, so a piece 60 high gets y in
                        // [588, 708) and stays inside the bottom strip.
                        y = TableManager.Random.NextDouble() * (BOTTOM_ANSWER_MARGIN - height) + (768 - BOTTOM_ANSWER_MARGIN);
                        break;
                    case EdgeDock.RightEdge:
                        x = TableManager.Random.NextDouble() * (RIGHT_ANSWER_MARGIN - width) + (1024 - RIGHT_ANSWER_MARGIN);
                        y = TableManager.Random.NextDouble() * (768 - height);
                        break;
                    case EdgeDock.TopEdge:
                        x = TableManager.Random.NextDouble() * (1024 - width);
                        y = TableManager.Random.NextDouble() * (TOP_ANSWER_MARGIN - height);
                        break;
                }

                each.AnimateTranslate(x, y, ACCELERATION, DECELERATION, TimeSpan.FromMilliseconds(DURATION));
            }
        }

        /// <summary>
        /// Checks if a denomination is in the answer box. If so, add it to the list of denominations
        /// being counted. Otherwise push it to the back of the Z-Order.
        /// </summary>
        private void DraggableDenomination_RestPositionReached(object sender, EventArgs e)
        {
            DraggableDenomination denomination = sender as DraggableDenomination;
            if (denomination == null)
            {
                return;
            }

            // The piece's center is tested, not its corner. X 300 with width 100 gives a center of
            // 350, which lies inside because 200 ≤ 350 ≤ 824.
            double x = denomination.TranslateTransform.X + denomination.GetProbableWidth() / 2;
            double y = denomination.TranslateTransform.Y + denomination.GetProbableHeight() / 2;

            if (x >= LEFT_ANSWER_MARGIN &&
                x <= 1024 - RIGHT_ANSWER_MARGIN &&
                y >= TOP_ANSWER_MARGIN &&
                y <= 768 - BOTTOM_ANSWER_MARGIN)
            {
                // If the rest event is a repeat from the piece just added, the piece is not added
                // again; the marker is cleared.
                if (denomination != m_AlreadyBounced)
                {
                    m_QuestionControl.AddDenomination(denomination);
                    m_AlreadyBounced = denomination;
                }
                else
                {
                    m_AlreadyBounced = null;
                }
            }
            else
            {
                // Removing a piece that was never counted changes no total. The other non-counting
                // pieces then each drop one z level.
                m_QuestionControl.RemoveDenomination(denomination);
                DecrementNonDenominations(denomination);
                m_AlreadyBounced = null;
            }
        }

        private void DecrementNonDenominations(DraggableDenomination control)
        {
            foreach (DraggableDenomination each in m_DenominationControls)
            {
                if (each != control)//if you didn't just drag it
                {
                    if (!IsDenominationCounting(each))
                    {
                        DecrementZIndex(each);
                    }
                }
            }
        }

        private bool IsDenominationCounting(DraggableDenomination unmoved_denomination)
        {
            // The cast assumes a denomination control; pieces and their rest events only exist in
            // denomination activities.
            return (m_QuestionControl as DenominationQuestionControl).IsDenominationCounting(unmoved_denomination);
        }

        private void DecrementZIndex(DraggableDenomination other)
        {
            // Each drop outside the box lowers these values again, so they keep falling over a
            // session.
            Canvas.SetZIndex(other, Canvas.GetZIndex(other) - DECREMENT_ZINDEX_AMOUNT);
        }

        private void QuestionControl_AnswerUpdated(int answer)
        {

            // When read-out is on, every change to the total is spoken, not only the correct one.
            if (m_ReadOutQuestion)
            {
                String audioText = m_QuestionControl.GetAnswerString(answer);
                audioText = TTSUtility.GetTTSFriendlyString(m_ActivityType.ToString(), audioText);
                TableManager.PlayAudio(AudioMode.Speak, audioText);
            }

            if (answer == m_MathEquation.Answer)
            {
                // If the question control is the denominator type, wait 3 seconds to see if the answer stays the same
                if ((m_QuestionControl as DenominationQuestionControl) != null)
                {
                    // Stopping and then starting restarts the full 3000 ms countdown, so each
                    // matching update pushes completion back.
                    m_AnswerUpdatedTimer.Stop();
                    m_AnswerUpdatedTimer.Start();
                }
                else
                {
                    // Fingers answers complete at once, with no hold period.
                    OnComplete();
                }
            }
        }

        private void OnComplete()
        {
            // Input is frozen while the compliment plays, and LoadNextActivity runs as its
            // callback.
            m_QuestionControl.ScreenFrozen = true;
            TableManager.PlayCompliment(new Action(LoadNextActivity));
        }

        #endregion

        #region INavigable Members


        /// <summary>
        /// Question navigation is switched off: both flags return false and both methods do
        /// nothing.
        /// </summary>
        public bool IsNextQuestionSupported
        {
            get { return false; }
        }

        public bool IsPrevQuestionSupported
        {
            get { return false; }
        }

        public void NextQuestion()
        {
        }

        public void PrevQuestion()
        {
        }
        #endregion
    }
}
