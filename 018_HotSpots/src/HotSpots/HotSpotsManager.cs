/*
 * Runs the HotSpots activity, in which labels are dragged onto their anchors. On load it first
 * runs the content converters, then loads config.xml, builds the list of activity models and shows
 * the one at m_CurrentActivity. After each activity's background is handled, PostBackgroundLoaded
 * creates one LabelControl and one HotSpotControl per label model. A label that comes to rest near
 * its anchor is locked. Once every label is locked a compliment plays and the next activity loads,
 * and stepping past the last activity closes the table.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;
using mivaVel.Content;
using mivaVel.ContentConverter;
using mivaVel.Controls;
using mivaVel.Extensions;
using mivaVel.Input;
using mivaVel.Overlay;
using mivaVel.Table;
using HotSpots.Resources;
using System.Windows.Automation.Peers;
using System.Windows.Automation;
using mivaVel.Preview;
using Converters;

namespace HotSpots
{
    public class HotSpotsManager : TableApplicationManager, INavigable
    {
        public const double ANSWER_DISTANCE_THRESHOLD = 60;

        private List<ActivityModel> m_ActivityModels;
        /// <summary>
        /// Ranges from 0 to m_ActivityModels.Count, where the value Count means every activity is
        /// finished.
        /// </summary>
        private int m_CurrentActivity;
        private List<LabelControl> m_LabelControls;
        private List<HotSpotControl> m_AnchorControls;

        public HotSpotsManager()
        {
            m_ActivityModels = new List<ActivityModel>();
            m_CurrentActivity = 0;
            m_LabelControls = new List<LabelControl>();
            m_AnchorControls = new List<HotSpotControl>();

            DefaultBackground = ImageLibrary.Backgrounds.Purple;

            this.Loaded += HotSpotsManager_Loaded;
        }

        private void HotSpotsManager_Loaded(object sender, RoutedEventArgs e)
        {
            // When conversion fails, config.xml is never loaded and no activity appears.
            if (!ContentConverter.Convert(ConverterFactory.CreateConverters()))
            {
                return;
            }
            var cm = new ContentManager();
            cm.Loaded += Content_Loaded;
            cm.LoadXml("config.xml");
        }

        private void Content_Loaded(object sender, ContentEventArgs e)
        {
            var document = e.Content as XDocument;
            if (document == null)
            {
                return;
            }

            var loader = new ContentLoader(document);
            m_ActivityModels = loader.ActivityModels;
            LoadActivity();

            // Instructions play when there is either text or an audio mode, and only after the
            // first activity has been started.
            if (loader.InstructionsText != null || loader.InstructionsAudioMode != AudioMode.None)
            {
                // play instructions
                TableManager.PlayInstruction(loader.InstructionsText,
                    loader.InstructionsAudioMode, loader.InstructionsAudioContent);
            }
        }

        private void LoadActivity()
        {
            // Past the end there are two cases. With activities, for example 3 models at index 3,
            // the table closes. With no activities at all, the background is still handled so the
            // screen is not left without one.
            if (m_CurrentActivity >= m_ActivityModels.Count)
            {
                // play done
                if (m_ActivityModels.Count > 0)
                {
                    TableManager.Close();
                    return;
                }

                Background_Loaded(this, new ContentEventArgs());
                return;
            }

            // An activity with no background goes straight to Background_Loaded with empty
            // arguments instead of waiting for a content load.
            if (m_ActivityModels[m_CurrentActivity].Background != null)
            {
                var cm = new ContentManager();
                cm.Loaded += Background_Loaded;
                cm.LoadImage(m_ActivityModels[m_CurrentActivity].Background);
            }
            else
            {
                Background_Loaded(this, new ContentEventArgs());
            }
        }

        protected override void PostBackgroundLoaded()
        {
            // Clearing first removes the previous activity's controls, so the answer checks only
            // see the current activity's labels and anchors.
            Children.Clear();
            m_LabelControls.Clear();
            m_AnchorControls.Clear();

            // The index is out of range when there are no activities, and then only the background
            // remains.
            if (m_CurrentActivity >= m_ActivityModels.Count)
            {
                return;
            }

            foreach (var model in m_ActivityModels[m_CurrentActivity].LabelModels)
            {
                // Construct the label
                LabelControl label = new LabelControl(model);
                // Labels and anchors receive the same HorizontalRecovery and VerticalRecovery
                // scale factors.
                label.SetScaleTransform(HorizontalRecovery, VerticalRecovery);
                label.TouchDown += LabelControl_TouchDown;
                label.TouchMove += LabelControl_TouchMove;
                label.RestPositionReached += LabelControl_RestPositionReached;
                label.SizeChanged += LabelControl_SizeChanged;
                m_LabelControls.Add(label);
                Children.Add(label);

                // Construct the anchor
                HotSpotControl anchor = new HotSpotControl(model);
                anchor.SetScaleTransform(HorizontalRecovery, VerticalRecovery);
                m_AnchorControls.Add(anchor);
                Children.Add(anchor);
            }
        }

        public void LoadNextActivity()
        {
            ++m_CurrentActivity;
            // Clamping at Count lets LoadActivity treat the step past the last activity as
            // completion. With 2 activities, going next from index 1 gives 2, and the table
            // closes.
            if (m_CurrentActivity > m_ActivityModels.Count)
            {
                m_CurrentActivity = m_ActivityModels.Count;
            }
            LoadActivity();
        }

        public void LoadPreviousActivity()
        {
            --m_CurrentActivity;
            // Going back from the first activity reloads it instead of moving below zero.
            if (m_CurrentActivity < 0)
            {
                m_CurrentActivity = 0;
            }
            LoadActivity();
        }

        private void ResetActivity()
        {
            foreach (var label in m_LabelControls)
            {
                label.Reset();
            }
        }

        private void LabelControl_RestPositionReached(object sender, EventArgs e)
        {
            var label = sender as LabelControl;
            if (label == null)
            {
                return;
            }

            // A label counts as correct when its centre is within 60 units of its own model's End
            // point, not of whichever anchor is nearest.
            if (label.Center.Distance(label.Model.End) <= ANSWER_DISTANCE_THRESHOLD)
            {
                // Correct
                label.Lock();
                foreach (HotSpotControl control in m_AnchorControls)
                {
                    // Anchors are matched by their End coordinates, and only the first match is
                    // sent to the bottom of the z-order so the locked label draws above it.
                    if (control.Model.End == label.Model.End)
                    {
                        Panel.SetZIndex(control, short.MinValue);
                        break;
                    }
                }
                CheckAnswers();
            }
            else
            {
                // A miss hides the backdrop again, which only changes image labels.
                label.RemoveBackdrops();
            }
        }

        private void LabelControl_TouchDown(object sender, TouchContactEventArgs e)
        {
            var control = sender as LabelControl;
            if (control == null)
            {
                return;
            }

            // Shows the backdrop while the label is touched. Text-only labels keep theirs visible
            // anyway.
            control.SetBackDropColour();
        }

        private void LabelControl_TouchMove(object sender, TouchContactEventArgs e)
        {
            var control = sender as LabelControl;
            if (control == null)
            {
                return;
            }

            control.SetBackDropColour();
        }

        private void LabelControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            var control = sender as LabelControl;
            if (control == null)
            {
                return;
            }

            // Place the control at the table centre before moving it to its start position
            control.Center = new Point(512, 384);
            // Reset and Center depend on ActualWidth and ActualHeight, which only hold real values
            // once layout has sized the label, so the first size change is where the label can be
            // placed. Removing the handler stops later size changes from sending the label back to
            // its start.
            control.Reset();
            control.SizeChanged -= LabelControl_SizeChanged;
        }

        /// <summary>
        /// Returns at the first unlocked label. Only when every label is locked does it pass
        /// LoadNextActivity to PlayCompliment. It runs only after a lock, so the list is never
        /// empty here.
        /// </summary>
        private void CheckAnswers()
        {
            foreach (var control in m_LabelControls)
            {
                if (!control.Locked)
                {
                    return;
                }
            }

            // Completed
            TableManager.PlayCompliment(LoadNextActivity);
       }

        #region INavigable Members

        /// <summary>
        /// Navigation is always offered and goes through the same clamped LoadNextActivity and
        /// LoadPreviousActivity used on completion.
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
