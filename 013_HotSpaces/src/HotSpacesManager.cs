/*
 * Runs the hot-spaces activity sequence: on load it requests config.xml, builds the activity list
 * from it, loads the current activity's background and, in PostBackgroundLoaded, replaces all
 * children with one control per region and label. Touch handlers on each label track which regions
 * it hovers over or rests in, and each time a label comes to rest CheckAnswers looks for every
 * region reporting Complete. The first time they all do, a compliment plays and LoadNextActivity
 * is handed to it; stepping past the last activity closes the table window. m_CurrentActivity is
 * the index that navigation, loading and rebuilding all read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using mivaVel.Controls;
using System.Xml.Linq;
using mivaVel.Content;
using System.Windows;
using mivaVel.Table;
using HotSpaces.Resources;
using mivaVel.Input;
using mivaVel;
using mivaVel.Preview;
using mivaVel.Overlay;
using System.Threading;
using mivaVel.IO;

namespace HotSpaces
{
    public class HotSpacesManager : TableApplicationManager, INavigable
    {
        private List<ActivityModel> m_ActivityModels;

        /// <summary>
        /// Ranges from 0 to Count, where Count means no activity is left.
        /// </summary>
        private int m_CurrentActivity;
        private List<LabelControl> m_LabelControls;
        private List<RegionControl> m_RegionControls;

        /// <summary>
        /// Set once completion fires for the current activity so a later resting label cannot fire
        /// it again; PostBackgroundLoaded clears it for the new activity.
        /// </summary>
        private bool m_completionTriggered = false;
        private object m_completionLock = new object();

        private ContentLoader m_Loader;

        public HotSpacesManager()
        {
            m_CurrentActivity = 0;
            m_LabelControls = new List<LabelControl>();
            m_RegionControls = new List<RegionControl>();

            this.DefaultBackground = ImageLibrary.Backgrounds.Purple;

            this.Loaded += new RoutedEventHandler(HotSpacesManager_Loaded);
        }

        private void HotSpacesManager_Loaded(object sender, RoutedEventArgs e)
        {
            ContentManager loader = new ContentManager();
            loader.Loaded += new ContentEventHandler(Content_Loaded);
            loader.LoadXml("config.xml");
        }

        private void Content_Loaded(object sender, ContentEventArgs e)
        {
            XDocument doc = e.Content as XDocument;
            if (doc == null)
            {
                return;
            }

            m_Loader = new ContentLoader(doc);
            m_ActivityModels = m_Loader.ActivityModels;


            LoadActivity();


            // Either instruction text or an audio mode other than None is enough to play
            // instructions; the call comes after the first activity load has been started.
            if (m_Loader.InstructionsText != null || m_Loader.InstructionsAudioMode != AudioMode.None)
            {
                TableManager.PlayInstruction(m_Loader.InstructionsText, m_Loader.InstructionsAudioMode, m_Loader.InstructionsAudioContent);
            }
        }

        protected override void PostBackgroundLoaded()
        {
            m_completionTriggered = false;

            m_LabelControls.Clear();
            m_RegionControls.Clear();
            // All previous region and label controls are dropped so nothing from the old activity
            // stays on the surface.
            this.Children.Clear();

            // With no activity at this index only the empty background is shown.
            if (m_CurrentActivity >= m_ActivityModels.Count)
            {
                return;
            }

            // Generate regions
            foreach (IRegionModel model in m_ActivityModels[m_CurrentActivity].RegionModels)
            {
                RegionControl control = null;

                // Create appropriate shape for model
                if (model is RectangleRegionModel)
                {
                    control = new RectangleRegionControl((RectangleRegionModel)model);
                }
                else if (model is EllipseRegionModel)
                {
                    control = new EllipseRegionControl((EllipseRegionModel)model);
                }
                else if (model is PolygonRegionModel)
                {
                    control = new PolygonRegionControl((PolygonRegionModel)model);
                }

                // Add region to canvas
                if (control != null)
                {
                    // Create region from loaded model
                    control.ShowHints = m_ActivityModels[m_CurrentActivity].ShowHints;
                    control.SetScaleTransform(this.HorizontalRecovery, this.VerticalRecovery);
                    m_RegionControls.Add(control);
                    this.Children.Add(control);
                }
            }

            // Create labels
            foreach (LabelModel model in m_ActivityModels[m_CurrentActivity].LabelModels)
            {
                LabelControl control = new LabelControl(model);
                control.SetScaleTransform(this.HorizontalRecovery, this.VerticalRecovery);
                control.TouchDown += new TouchContactEventHandler(LabelControl_TouchDown);
                control.TouchMove += new TouchContactEventHandler(LabelControl_TouchMove);
                control.RestPositionReached += new EventHandler(LabelControl_RestPositionReached);
                // SizeChanged is used once per label to place it after its size is known; the
                // handler unsubscribes itself.
                control.SizeChanged += new SizeChangedEventHandler(LabelControl_SizeChanged);

                m_LabelControls.Add(control);
                this.Children.Add(control);
            }
        }

        private void LoadActivity()
        {
            // Example: with three activities, index 3 closes the window after a half-second sleep
            // that blocks the calling thread; with none, the background handler is called directly
            // with empty content.
            if (m_CurrentActivity >= m_ActivityModels.Count)
            {
                if (m_ActivityModels.Count > 0)
                {
                    // wait 1/2 second before closing the window
                    System.Threading.Thread.Sleep(500);
                    TableManager.Close();
                    return;
                }
                else
                {
                    // nothing to do!
                    Background_Loaded(this, new ContentEventArgs());
                    return;
                }
            }

            // Without a background the handler is called straight away instead of waiting for an
            // image load.
            if (m_ActivityModels[m_CurrentActivity].Background != null)
            {
                ContentManager loader = new ContentManager();
                loader.Loaded += new ContentEventHandler(Background_Loaded);
                loader.LoadImage(m_ActivityModels[m_CurrentActivity].Background);
            }
            else
            {
                Background_Loaded(this, new ContentEventArgs());
            }
        }

        public void LoadNextActivity()
        {
            m_CurrentActivity++;
            // Clamped to Count, not Count - 1, so moving past the last activity reaches the
            // closing branch of LoadActivity.
            if (m_CurrentActivity > m_ActivityModels.Count)
            {
                m_CurrentActivity = m_ActivityModels.Count;
            }

            LoadActivity();
        }

        public void LoadPreviousActivity()
        {
            m_CurrentActivity--;
            if (m_CurrentActivity < 0)
            {
                m_CurrentActivity = 0;
            }

            LoadActivity();
        }

        private void LabelControl_TouchDown(object sender, TouchContactEventArgs e)
        {
            LabelControl control = sender as LabelControl;
            if (control == null)
            {
                return;
            }

            foreach (RegionControl region in m_RegionControls)
            {
                // Picking a label up detaches it from every region and clears InRegion, which
                // restores full opacity.
                region.RemoveLabel(control);
            }

            control.InRegion = false;
            control.SetBackDropColour();
        }

        private void LabelControl_TouchMove(object sender, TouchContactEventArgs e)
        {
            LabelControl control = sender as LabelControl;
            if (control == null)
            {
                return;
            }

            foreach (RegionControl region in m_RegionControls)
            {
                // Stops at the first region containing the label's center; OverRegion ends up true
                // if any does, which turns the inner rectangle orange.
                if (IsInRegion(region, control))
                {
                    control.OverRegion = true;
                    control.SetBackDropColour();
                    return;
                }
            }
            control.OverRegion = false;
            control.SetBackDropColour();
        }


        private void LabelControl_RestPositionReached(object sender, EventArgs e)
        {
            LabelControl control = sender as LabelControl;
            if (control == null)
            {
                return;
            }

            bool isInRegion = false;
            // Every region is checked, not just the first: the label is added to each region
            // containing its center and removed from the rest, so overlapping regions can both
            // hold it.
            foreach (RegionControl region in m_RegionControls)
            {
                if (IsInRegion(region, control))
                {
                    region.AddLabel(control);
                    isInRegion = true;
                }
                else
                {
                    region.RemoveLabel(control);
                }
            }

            control.InRegion = isInRegion;
            control.OverRegion = isInRegion;

            // Image labels lose their backdrop at rest; text labels keep theirs, since
            // RemoveBackdrops acts only on image labels.
            control.RemoveBackdrops();

            CheckAnswers();
        }

        private bool IsInRegion(RegionControl region, LabelControl control)
        {
            // Dispatches on the model type and casts the control to the matching class; a model of
            // none of the three types never counts as containing a label.
            if (region.Model is EllipseRegionModel)
            {
                return (region as EllipseRegionControl).PointInRegion(control);
            }
            else if (region.Model is PolygonRegionModel)
            {
                return (region as PolygonRegionControl).PointInRegion(control);
            }
            else if (region.Model is RectangleRegionModel)
            {
                return (region as RectangleRegionControl).PointInRegion(control);
            }
            return false;
        }

        private void LabelControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            LabelControl control = sender as LabelControl;
            if (control == null)
            {
                return;
            }

            // Center depends on the actual size, so the label is placed only once that size
            // exists: it starts at (512, 384), Reset animates it to its model position, and
            // removing the handler keeps later resizes from moving it again; delegate equality
            // lets the new delegate remove the one added.
            control.Center = new Point(512, 384);
            control.Reset();
            control.SizeChanged -= new SizeChangedEventHandler(LabelControl_SizeChanged);
        }

        private void CheckAnswers()
        {
            // The flag is checked and set under the lock, so completion is triggered at most once
            // until PostBackgroundLoaded clears it. With no regions at all, the loop finds nothing
            // incomplete and completion fires on the first rest.
            lock (m_completionLock)
            {
                if (m_completionTriggered)
                {
                    return;
                }

                foreach (RegionControl region in m_RegionControls)
                {
                    if (!region.Complete)
                    {
                        return;
                    }
                }
                m_completionTriggered = true;
                OnCompletion();
            }
        }

        private void OnCompletion()
        {
            // LoadNextActivity is passed to PlayCompliment as a callback rather than called here.
            TableManager.PlayCompliment(() => LoadNextActivity());
        }

        /// <summary>
        /// Both directions are always offered; the clamps in LoadNextActivity and
        /// LoadPreviousActivity handle the ends.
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
    }
}
