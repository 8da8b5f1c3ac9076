/*
 * Runs the multiple-choice activity. It loads config.xml, builds the activities, and for each
 * activity puts a question control in the center with one copy of every answer per learner
 * arranged in a ring. Control moves from the Loaded event to Content_Loaded and then to the
 * background step and PostBackgroundLoaded, which loads the first activity and plays its
 * instructions or question audio. Each answer tile that comes to rest over the question is docked
 * as a new tile, and once the number of docked answers equals the learner count, CheckAnswers
 * applies the activity's rule. The result either resets the activity or advances
 * m_CurrentActivity, which is the shared index that every handler reads.
 */
using System.Windows;
using mivaVel.Content;
using mivaVel.ContentConverter;
using System;
using System.Linq;
using System.Xml.Linq;
using System.Collections.Generic;
using mivaVel.Controls;
using mivaVel.Table;
using mivaVel.Input;
using mivaVel.Preview;
using MultipleChoice.Resources;
using mivaVel.Testing;
using mivaVel.Overlay;
namespace MultipleChoice
{
    public class MultipleChoiceManager : TableApplicationManager, INavigable
    {
        #region Fields
        /// <summary>
        /// Size of the ellipse, centered on the 1024 by 768 surface, on which answer tiles rest.
        /// Each radius is half of these values.
        /// </summary>
        public const int SAFE_WIDTH = 819;
        public const int SAFE_HEIGHT = 614;

        private List<ActivityModel> m_ActivityModels;
        private QuestionControl m_QuestionControl;
        private List<AnswerControl> m_AnswerControls;
        /// <summary>
        /// Runs from 0 to m_ActivityModels.Count. A value equal to Count means every activity is
        /// done, and handlers that index the list check for that first.
        /// </summary>
        private int m_CurrentActivity;
        /// <summary>
        /// One model for each answer currently docked on the question. An entry is added on dock
        /// and removed when a docked tile is touched.
        /// </summary>
        private List<AnswerModel> m_SelectedAnswers;
        private ContentLoader m_Loader;
        #endregion
        #region Constructor
        public MultipleChoiceManager()
        {
            m_ActivityModels = new List<ActivityModel>();
            m_AnswerControls = new List<AnswerControl>();
            m_SelectedAnswers = new List<AnswerModel>();
            m_CurrentActivity = 0;
            DefaultBackground = ImageLibrary.Backgrounds.Purple;
            this.Loaded += new RoutedEventHandler(MultipleChoiceManager_Loaded);
        }
        #endregion
        #region Event Listeners
        /// <summary>
        /// Handles initial setup when window is loaded.
        /// </summary>
        private void MultipleChoiceManager_Loaded(object sender, RoutedEventArgs e)
        {
            List<IConverter> converters = Converters.ConverterFactory.CreateConverters();
            // If not all converters completed, loading stops here and config.xml is never
            // requested, so no activity appears.
            bool selectedAllConverters = ContentConverter.Convert(converters);

            //stop loading if the content conversion did not complete
            if (!selectedAllConverters)
            {
                return;
            }

            ContentManager configContent = new ContentManager();
            configContent.Loaded += new ContentEventHandler(Content_Loaded);
            configContent.LoadXml("config.xml");
        }

        /// <summary>
        /// Retreives the config file just loaded using content manager.
        /// </summary>
        private void Content_Loaded(object sender, ContentEventArgs e)
        {
            // Any content that is not an XML document ends setup silently.
            XDocument config = e.Content as XDocument;

            if (config == null)
            {
                return;
            }

            // load content
            m_Loader = new ContentLoader(config);
            // The loader is kept in m_Loader because PostBackgroundLoaded later reads its
            // instruction settings.
            m_ActivityModels = m_Loader.ActivityModels;

            if (!string.IsNullOrEmpty(m_Loader.Background))
            {
                ContentManager backgroundContent = new ContentManager();
                backgroundContent.Loaded += new ContentEventHandler(Background_Loaded);
                backgroundContent.LoadImage(m_Loader.Background);
            }
            else
            {
                // Without a configured background image, the background handler is invoked
                // directly with empty arguments, so both branches continue through the same
                // background step.
                Background_Loaded(this, new ContentEventArgs());
            }
        }

        protected override void PostBackgroundLoaded()
        {
            // The activity controls are built before the instructions play, so the answers are
            // already on the table when the audio starts.
            LoadActivity();

            // play instructions if available
            if (m_Loader.InstructionsText != null || m_Loader.InstructionsAudioMode != AudioMode.None)
            {
                // PlayQuestionAudio is passed as the callback, so the question audio follows the
                // instructions instead of running at the same time.
                TableManager.PlayInstruction(
                    m_Loader.InstructionsText,
                    m_Loader.InstructionsAudioMode,
                    m_Loader.InstructionsAudioContent,
                    PlayQuestionAudio
                    );
            }
            else
            {
                PlayQuestionAudio();
            }
        }

        #endregion
        #region Methods
        /// <summary>
        /// Loads all models and controls for a new activity.
        /// </summary>
        private void LoadActivity()
        {
            // Records which activity is loading and the total count before anything changes,
            // including the final call where the index is past the end.
            Milestone loadActivity = new Milestone("Load-Activity");
            loadActivity.Attach(new MilestoneProperty("Current-Activity", m_CurrentActivity));
            loadActivity.Attach(new MilestoneProperty("Number-Activities", m_ActivityModels.Count));
            TableManager.TestManager.ProcessMilestone(loadActivity);

            m_SelectedAnswers.Clear();
            // Removes every child from the surface. The loop below then detaches the rest handler
            // from the old tiles before the list is cleared.
            Children.Clear();
            m_QuestionControl = null;
            foreach (AnswerControl control in m_AnswerControls)
            {
                control.RestPositionReached -= new EventHandler(Answer_RestPositionReached);
            }
            m_AnswerControls.Clear();

            // Past the last activity the surface stays empty. The table is closed only when
            // activities existed, so an empty config leaves the application open with nothing
            // shown.
            if (m_CurrentActivity >= m_ActivityModels.Count)
            {
                if (m_ActivityModels.Count > 0)
                {
                    TableManager.Close();
                }
                return;
            }

            // The question control centers itself through QuestionControl_SizeChanged once layout
            // gives it a size.
            m_QuestionControl = new QuestionControl(m_ActivityModels[m_CurrentActivity].QuestionModel);
            m_QuestionControl.SizeChanged += new SizeChangedEventHandler(QuestionControl_SizeChanged);
            m_QuestionControl.SetScaleTransform(HorizontalRecovery, VerticalRecovery);
            Children.Add(m_QuestionControl);

            List<AnswerModel> randomAnswerModels = new List<AnswerModel>();
            //Randomizing the answers to be displayed instead of hard coding
            List<AnswerModel> answerModelList = new List<AnswerModel>(m_ActivityModels[m_CurrentActivity].AnswerModels);
            while (answerModelList.Count > 0)
            {
                //Generate random number within limits 0 and count
                int randomNumber = TableManager.Random.Next(answerModelList.Count);
                
                //add the corresponding answer to the list
                randomAnswerModels.Add(answerModelList[randomNumber]);

                //remove the answer from the copy
                answerModelList.RemoveAt(randomNumber);
            }
            // answerCount gives every tile a distinct id across all learners. For example, with 3
            // learners and 4 answers the ids run from 0 to 11.
            int answerCount = 0;
            for (int i = 0; i < TableManager.TotalLearners; ++i)
            {
                int prevAnswerPosition = answerCount;
                foreach (AnswerModel answer in randomAnswerModels)
                {
                    // The color argument is the answer's index in the shuffled list, which is the
                    // same for every learner. The same answer therefore gets the same gumdrop and
                    // the same model instance for each learner.
                    AnswerControl control = new AnswerControl(answerCount, answer, (answerCount - prevAnswerPosition));
                    control.SizeChanged += new SizeChangedEventHandler(AnswerControl_SizeChanged);
                    control.RestPositionReached += new EventHandler(Answer_RestPositionReached);
                    control.SetScaleTransform(HorizontalRecovery, VerticalRecovery);
                    m_AnswerControls.Add(control);
                    Children.Add(control);
                    answerCount++;
                }
            }
        }

        /// <summary>
        /// Moves to the next activity if one is valid.
        /// </summary>
        public void LoadNextActivity()
        {
            ++m_CurrentActivity;
            // The index is clamped at Count so that LoadActivity sees the finished state and
            // closes the table instead of going further past the end.
            if (m_CurrentActivity > m_ActivityModels.Count)
            {
                m_CurrentActivity = m_ActivityModels.Count;
            }
            LoadActivity();
            PlayQuestionAudio();
        }

        /// <summary>
        /// Moves to the previous activity if one is valid.
        /// </summary>
        public void LoadPreviousActivity()
        {
            // At the first activity this reloads the same activity, which rebuilds its controls.
            --m_CurrentActivity;
            if (m_CurrentActivity < 0)
            {
                m_CurrentActivity = 0;
            }
            LoadActivity();
            PlayQuestionAudio();
        }
        
        /// <summary>
        /// Resets the activity to the start by resetting all answer controls.
        /// </summary>
        private void ResetActivity()
        {
            Milestone resetActivity = new Milestone("Reset-Activity");
            resetActivity.Attach(new MilestoneProperty("Current-Activity", m_CurrentActivity));
            TableManager.TestManager.ProcessMilestone(resetActivity);

            // Clears the selections and the docked tiles before Reset makes each floating tile
            // visible again and sends it home.
            m_SelectedAnswers.Clear();
            m_QuestionControl.Clear();
            foreach (AnswerControl control in m_AnswerControls)
            {
                control.Reset();
            }
        }

        private void PlayQuestionAudio()
        {
            // Audio already playing is stopped first. The index check skips playback once every
            // activity is finished.
            TableManager.StopAudio();
            if (m_CurrentActivity >= m_ActivityModels.Count)
            {
                return;
            }

            TableManager.PlayAudio(m_ActivityModels[m_CurrentActivity].QuestionModel.AudioMode, m_ActivityModels[m_CurrentActivity].QuestionModel.AudioContent);
        }

        /// <summary>
        /// Centers the question control in the window.
        /// </summary>
        private void QuestionControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The constants are the centers of the 1024 by 768 surface, used to center the
            // question control.
            m_QuestionControl.TranslateTransform.X = (1024 - m_QuestionControl.ActualWidth) / 2;
            m_QuestionControl.TranslateTransform.Y = (768 - m_QuestionControl.ActualHeight) / 2;
        }

        /// <summary>
        /// Repositions the answer control based off its size.
        /// </summary>
        private void AnswerControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            AnswerControl control = sender as AnswerControl;
            if (control == null || control.Image == null)
            {
                return;
            }

            // Every tile gets an equal share of the circle by id. For example, with 2 learners and
            // 3 answers there are 6 slots, so id 2 lands at 120 degrees, giving an origin of about
            // (307, 650).
            int totalCirclesNeeded = TableManager.TotalLearners * m_ActivityModels[m_CurrentActivity].AnswerModels.Count;
            double degree = control.ID * 360.0 / totalCirclesNeeded;
            double originX = 512 + SAFE_WIDTH * Math.Cos(degree / 180 * Math.PI) / 2;
            double originY = 384 + SAFE_HEIGHT * Math.Sin(degree / 180 * Math.PI) / 2;
            
            // The tile is first placed at the screen center, and Reset then animates it out to its
            // ring position. The handler is detached afterward, so this placement happens only on
            // the first size change after the image has arrived.
            control.Center = new Point(512, 384);
            control.Origin = new Point(originX, originY);
            control.Reset();

            control.SizeChanged -= new SizeChangedEventHandler(AnswerControl_SizeChanged);
        }

        private void Answer_RestPositionReached(object sender, EventArgs e)
        {
            AnswerControl control = sender as AnswerControl;
            if (control == null)
            {
                return;
            }

            //don't let the child drop another answer until all learners have
            //an answer on the question
            if (m_SelectedAnswers.Count >= TableManager.TotalLearners)
            {
                // Once every learner has docked an answer, further drops do nothing until a docked
                // answer is removed or the activity is reset.
                return;
            }

            // The tile's center is converted into the question control's coordinates, so the
            // bounds test is against the question's own width and height. A tile whose id is
            // already docked is rejected.
            Point center = TranslatePoint(control.Center, m_QuestionControl);
            bool isInside = (center.X >= 0 && center.X <= m_QuestionControl.ActualWidth
                && center.Y >= 0 && center.Y <= m_QuestionControl.ActualHeight
                && !m_QuestionControl.Contains(control.ID));

            if (isInside)
            {
                DockedAnswerControl docked = new DockedAnswerControl(control.ID, control.Model, control.Color);
                docked.TouchDown += new TouchContactEventHandler(Placeholder_TouchDown);
                // The floating tile is hidden rather than removed, so removing the docked copy can
                // show it again at the touch point.
                control.Visibility = Visibility.Hidden;

                m_QuestionControl.Add(docked);
                m_SelectedAnswers.Add(docked.Model);
                CheckAnswers();
            }
        }

        /// <summary>
        /// Notified when the user tries to remove an answer from the question.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Placeholder_TouchDown(object sender, TouchContactEventArgs e)
        {
            //checks to see if sender is an answer control
            AnswerControl control = sender as AnswerControl;
            // Only senders that are AnswerControls are handled. The match on id finds the hidden
            // floating tile behind the docked copy.
            if (control == null)
            {
                return;
            }

            //if underlying answercontrol is found bring it back
            foreach (AnswerControl answer in m_AnswerControls)
            {
                if (answer.ID == control.ID)
                {
                    //remove from the question and bring it to the surface
                    m_SelectedAnswers.Remove(control.Model);
                    control.TouchDown -= new TouchContactEventHandler(Placeholder_TouchDown);
                    m_QuestionControl.Remove(control);
                    answer.Visibility = Visibility.Visible;
                    // The touch position is translated from the table root into this surface's
                    // coordinates to set the restored tile's center under the finger.
                    answer.Center = TableManager.RootControl.TranslatePoint(e.TouchContact.Position, this);

                    //capture the touchContact to the newly added DraggableBorder
                    e.TouchContact.Release();
                    // The contact moves from the docked copy to the restored tile, so the same
                    // touch keeps dragging it.
                    e.TouchContact.Capture(answer);
                    CheckAnswers();
                    break;
                }
            }
        }

        /// <summary>
        /// Checks the user's answers to see if they are correct to determine if the activity was passed.
        /// </summary>
        private void CheckAnswers()
        {
            // wait until every learner has placed an answer
            if (m_SelectedAnswers.Count == 0 || m_SelectedAnswers.Count != TableManager.TotalLearners)
            {
                // Nothing is evaluated until exactly one answer per learner is docked. The Count
                // of 0 check also covers a learner count of zero.
                return;
            }

            Milestone checkAnswers = new Milestone("Check-Answers");
            // This milestone is processed only at the end of the method, after OnCompletion has
            // run, and the early reset paths return without processing it.
            checkAnswers.Attach(new MilestoneProperty("Activity-Rules", m_ActivityModels[m_CurrentActivity].Rules));
            checkAnswers.Attach(new MilestoneProperty("Selected-Answers", m_SelectedAnswers.Count));
            
            //check all agree first
            if (m_ActivityModels[m_CurrentActivity].Rules == ActivityRules.AllMustAgree)
            {
                // Agreement means every selection is the same model instance. This holds when
                // learners pick the same answer, because their tiles share the model from the
                // shuffled list.
                AnswerModel match = m_SelectedAnswers.First();
                foreach (AnswerModel answer in m_SelectedAnswers)
                {
                    if (!Object.ReferenceEquals(match, answer))
                    {
                        ResetActivity();
                        return;
                    }
                }
                checkAnswers.Attach(new MilestoneProperty("Answers-AllCorrect", match.Correct));

                // The shared answer's Correct flag decides the outcome, so agreeing on a wrong
                // answer still ends in OnCompletion with false.
                OnCompletion(match.Correct);
            }
            //if majority agree then check that way
            else if (m_ActivityModels[m_CurrentActivity].Rules == ActivityRules.MajorityRules)
            {
                // Counts the votes for each selected model.
                Dictionary<AnswerModel, int> counts = new Dictionary<AnswerModel, int>();
                foreach (AnswerModel answer in m_SelectedAnswers)
                {
                    //track votes
                    if (!counts.ContainsKey(answer))
                    {
                        counts.Add(answer, 1);
                    }
                    else
                    {
                        ++counts[answer];
                    }
                }

                AnswerModel winner = null;
                foreach (KeyValuePair<AnswerModel, int> pair in counts)
                {
                    // A winner needs strictly more than half of the learners, using integer
                    // division. With 3 learners an answer needs 2 votes, and with 4 learners it
                    // needs 3.
                    if (pair.Value > TableManager.TotalLearners / 2)
                    {
                        winner = pair.Key;
                        break;
                    }
                }

                // no answer wins
                if (winner == null)
                {
                    // With no strict majority the activity resets so the learners can try again.
                    checkAnswers.Attach(new MilestoneProperty("Answers-MajorityCorrect", false));
                    ResetActivity();
                    return;
                }
                checkAnswers.Attach(new MilestoneProperty("Answers-MajorityCorrect", true));

                OnCompletion(winner.Correct);
            }

            TableManager.TestManager.ProcessMilestone(checkAnswers);
        }

        /// <summary>
        /// Completion path for correct answers.
        /// Goes to the next activity or repeats activity.
        /// </summary>
        private void OnCompletion(bool won)
        {
            Milestone onCompletion = new Milestone("On-Completion");
            // Logs whether a correct answer is required and whether this attempt won, before any
            // navigation happens.
            onCompletion.Attach(new MilestoneProperty("Activity-CorrectRequired", m_ActivityModels[m_CurrentActivity].CorrectRequired));
            onCompletion.Attach(new MilestoneProperty("Activity-won", won));
            TableManager.TestManager.ProcessMilestone(onCompletion);

            if (won)
            {
                // A win plays the compliment first and only advances when it finishes, because
                // LoadNextActivity is passed as the callback.
                TableManager.PlayCompliment(LoadNextActivity);
            }
            else
            {
                // A wrong answer repeats the activity only when a correct answer is required.
                // Otherwise play moves on as if it were right.
                if (m_ActivityModels[m_CurrentActivity].CorrectRequired)
                {
                    ResetActivity();
                }
                else
                {
                    LoadNextActivity();
                }
            }
        }
        #endregion

        #region INavigable Members

        /// <summary>
        /// Both navigation directions are always reported as supported. The load methods clamp the
        /// index at each end.
        /// </summary>
        public bool IsNextQuestionSupported
        {
            get { return true; }
        }

        public bool IsPrevQuestionSupported
        {
            get { return true; }
        }

        public void NextQuestion()
        {
            LoadNextActivity();
        }

        public void PrevQuestion()
        {
            LoadPreviousActivity();
        }

        #endregion
    }
}
