using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Media;
using System.Windows.Media.Animation;
using mivaVel.Extensions;
using System.Windows.Media.Effects;

namespace HotSpaces
{
    /// <summary>
    /// An abstract class for all types of regions that can be defined. This is
    /// the UI layer for the drop spot regions.
    /// </summary>
    public abstract class RegionControl : Grid
    {
        private const double OUTLINE_STROKE_DASH = 3;
        private const double OUTLINE_STROKE_THICKNESS = 5;
        private const double OUTLINE_BACKGROUND_STROKE_THICKNESS = 5;
        private const double OUTLINE_BACKGROUND_OPACITY = 0.3;
        private const double GLOW_SHAPE_BLUR_RADIUS = 50;
        private const double OUTLINE_FRAME1_VALUE = 0;
        private const double OUTLINE_FRAME1_KEY_TIME = 0;
        private const double OUTLINE_FRAME2_VALUE = 6;
        private const double OUTLINE_FRAME2_KEY_TIME = 1000;
        private const double OUTLINE_COMPLETE_SPEED_RATIO = 2.0;
        private const double OUTLINE_INCOMPLETE_SPEED_RATIO = 2.0;
        private const double GLOW_OPACITY_FROM = 0.1;
        private const double GLOW_OPACITY_TO = 0.5;
        private const double GLOW_OPACITY_DURATION = 1000;

        private IRegionModel m_Model;
        private List<LabelControl> m_LabelControls;
        private bool m_Complete;
        private bool m_ShowHints;
        protected Shape m_Outline;
        protected Shape m_OutlineBackground;
        protected Shape m_GlowShape;
        private ScaleTransform m_GlowShapeScale;
        private Storyboard m_OutlineStoryboard;
        private Storyboard m_GlowStoryboard;
        private ScaleTransform m_ScaleTransform;

        /// <summary>
        /// Tests if a labels center is within the region, whichever way
        /// it needs to determine that.
        /// </summary>
        /// <param name="label">A label</param>
        /// <returns>True if the label's center is within this region,
        /// false otherwise.</returns>
        public abstract bool PointInRegion(LabelControl label);
        public IRegionModel Model { get { return m_Model; } }
        public bool Complete { get { return m_Complete; } }
        public bool ShowHints { get { return m_ShowHints; } set { m_ShowHints = value; } }
        public ScaleTransform ScaleTransform { get { return m_ScaleTransform; } }

        public RegionControl(IRegionModel model)
        {
            m_Model = model;
            m_LabelControls = new List<LabelControl>();
            TranslateTransform transform = new TranslateTransform();
            transform.X = m_Model.Position.X;
            transform.Y = m_Model.Position.Y;
            RenderTransform = transform;

            m_GlowShapeScale = new ScaleTransform();
            m_OutlineStoryboard = new Storyboard();
            m_GlowStoryboard = new Storyboard();
            m_ScaleTransform = new ScaleTransform();
            LayoutTransform = m_ScaleTransform;
            Loaded += new RoutedEventHandler(RegionControl_Loaded);
        }

        /// <summary>
        /// Called when the control has loaded.  Initializes properties and
        /// the animations.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RegionControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Subclasses must assign all three shapes in their constructors before Loaded fires;
            // if any is null the region shows nothing and no animations are built.
            if (m_Outline == null || m_OutlineBackground == null || m_GlowShape == null)
                return;
            // Order sets the z-order: glow at the back, the translucent black background stroke
            // next, and the dashed white outline on top.
            Children.Add(m_GlowShape);
            Children.Add(m_OutlineBackground);
            Children.Add(m_Outline);
            m_Outline.Fill = new SolidColorBrush(Colors.Transparent);
            m_Outline.Stroke = new SolidColorBrush(Colors.White);
            m_Outline.StrokeDashArray = new DoubleCollection { OUTLINE_STROKE_DASH };
            m_Outline.StrokeThickness = OUTLINE_STROKE_THICKNESS;
            m_OutlineBackground.Fill = new SolidColorBrush(Colors.Transparent);
            m_OutlineBackground.Stroke = new SolidColorBrush(Colors.Black);
            m_OutlineBackground.StrokeThickness = OUTLINE_STROKE_THICKNESS;
            m_OutlineBackground.Opacity = OUTLINE_BACKGROUND_OPACITY;
            // Only the outline and glow ignore hit testing; the background stroke still receives
            // input.
            m_Outline.IsHitTestVisible = false;
            m_GlowShape.IsHitTestVisible = false;
            m_GlowShape.SizeChanged += new SizeChangedEventHandler(GlowShape_SizeChanged);

            InitializeAnimations();
        }

        /// <summary>
        /// Called when the GlowShape first changes size.
        /// </summary>
        /// <remarks>
        /// Applying the BlurEffect on top of a Transparent fill results in a 
        /// square being form.  So this method uses ExtensionsWPF to render
        /// the shape to a bitmap, then prints that out on the shape instead.
        /// </remarks>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GlowShape_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            // Unhooked first so this runs only once; replacing Fill below would otherwise risk
            // re-entering on later size changes.
            m_GlowShape.SizeChanged -= GlowShape_SizeChanged;

            m_GlowShape.Fill = new SolidColorBrush(Colors.Yellow);
            BlurEffect effect = new BlurEffect();
            effect.Radius = GLOW_SHAPE_BLUR_RADIUS;
            m_GlowShape.Effect = effect;
            ImageBrush brush = new ImageBrush();
            // The bitmap is taken while the blur is applied, so the blurred look is baked into an
            // image; the effect is then removed and the image becomes the fill.
            brush.ImageSource = m_GlowShape.GetBitmap((int)m_GlowShape.ActualWidth, (int)m_GlowShape.ActualHeight);
            m_GlowShape.Effect = null;
            m_GlowShape.Fill = brush;

            // The glow stays hidden until Update finds the region complete or partially filled
            // with hints on.
            m_GlowShape.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Sets up the two animations used by this control if m_Outline and
        /// m_GlowShape are not null.
        /// </summary>
        private void InitializeAnimations()
        {
            // Dashed outline pulse animation.
            DoubleAnimationUsingKeyFrames outlineAnimation = new DoubleAnimationUsingKeyFrames();
            outlineAnimation.BeginTime = TimeSpan.Zero;
            outlineAnimation.RepeatBehavior = RepeatBehavior.Forever;

            SplineDoubleKeyFrame frame1 = new SplineDoubleKeyFrame();
            frame1.Value = OUTLINE_FRAME1_VALUE;
            frame1.KeyTime = TimeSpan.FromMilliseconds(OUTLINE_FRAME1_KEY_TIME);
            SplineDoubleKeyFrame frame2 = new SplineDoubleKeyFrame();
            // The dash offset moves from 0 to 6 over one second, twice the dash length of 3, so
            // the dash pattern appears to crawl one full period before repeating.
            frame2.Value = OUTLINE_FRAME2_VALUE;
            frame2.KeyTime = TimeSpan.FromMilliseconds(OUTLINE_FRAME2_KEY_TIME);
            outlineAnimation.KeyFrames.Add(frame1);
            outlineAnimation.KeyFrames.Add(frame2);
            Storyboard.SetTarget(outlineAnimation, m_Outline);
            Storyboard.SetTargetProperty(outlineAnimation, new PropertyPath(Shape.StrokeDashOffsetProperty));
            m_OutlineStoryboard.Children.Add(outlineAnimation);
            // Begin then Pause leaves the storyboard started but frozen, so Update can later call
            // Resume or Pause without restarting it.
            m_OutlineStoryboard.Begin();
            m_OutlineStoryboard.Pause();

            // Glow pulse animation.
            DoubleAnimation glowAnimation = new DoubleAnimation();
            glowAnimation.From = GLOW_OPACITY_FROM;
            glowAnimation.To = GLOW_OPACITY_TO;
            glowAnimation.Duration = TimeSpan.FromMilliseconds(GLOW_OPACITY_DURATION);
            // With AutoReverse the opacity rises 0.1 to 0.5 in one second and falls back, a two
            // second cycle.
            glowAnimation.AutoReverse = true;
            glowAnimation.RepeatBehavior = RepeatBehavior.Forever;
            Storyboard.SetTarget(glowAnimation, m_GlowShape);
            Storyboard.SetTargetProperty(glowAnimation, new PropertyPath(OpacityProperty));
            m_GlowStoryboard.Children.Add(glowAnimation);
        }

        /// <summary>
        /// Adds a label to the list of labels that belong in the region.  If
        /// the label is already in the list, nothing happens.
        /// </summary>
        /// <param name="label">The label control to add to the list.</param>
        public void AddLabel(LabelControl label)
        {
            // Duplicates are ignored so the count compared against the expected labels stays one
            // per label.
            if (!m_LabelControls.Contains(label))
            {
                m_LabelControls.Add(label);
                Update();
            }
        }

        /// <summary>
        /// Removes a label from the list of labels that belong in the region.
        /// </summary>
        /// <param name="label">The label control to be removed from the list.</param>
        public void RemoveLabel(LabelControl label)
        {
            if (m_LabelControls.Contains(label))
            {
                m_LabelControls.Remove(label);
                Update();
            }
        }

        /// <summary>
        /// Performs the comparison with the expected number of labels and the 
        /// list to see if the complete flag needs to be raised.  Sets up the
        /// animations to reflect this update.
        /// </summary>
        private void Update()
        {
            // add stays true only while every label present is one the model expects; one wrong
            // label rules out both completion and hints.
            bool add = true;
            foreach (LabelControl labelControl in m_LabelControls)
            {
                if (!m_Model.LabelModels.Contains(labelControl.Model))
                {
                    add = false;
                    break;
                }
            }
            // Complete requires all present labels to be expected and the counts to match; with no
            // expected labels and none present, the region counts as complete.
            if (add && m_Model.LabelModels.Count == m_LabelControls.Count)
                m_Complete = true;
            else
                m_Complete = false;

            if (m_Complete)
            {
                m_GlowShape.Visibility = System.Windows.Visibility.Visible;
                // Begin restarts the glow pulse each update rather than resuming it.
                m_GlowStoryboard.Begin();
                m_Outline.Stroke = new SolidColorBrush(Colors.Magenta);
                m_OutlineStoryboard.SpeedRatio = OUTLINE_COMPLETE_SPEED_RATIO;
                m_OutlineStoryboard.Resume();
            }
            else
            {
                if (m_LabelControls.Count > 0 && add && m_ShowHints)
                {
                    double ratio = 0;
                    if (m_Model.LabelModels.Count > 0)
                        ratio = (double)m_LabelControls.Count / (double)m_Model.LabelModels.Count;

                    m_GlowShape.Visibility = System.Windows.Visibility.Visible;
                    m_GlowStoryboard.Begin();
                    m_Outline.Stroke = new SolidColorBrush(Colors.White);
                    m_OutlineStoryboard.SpeedRatio = OUTLINE_INCOMPLETE_SPEED_RATIO + ratio;
                    m_OutlineStoryboard.Resume();
                }
                else
                {
                    // Wrong labels, no labels, or hints off all fall through here and hide the
                    // glow.
                    m_GlowShape.Visibility = System.Windows.Visibility.Collapsed;
                    m_GlowStoryboard.Stop();
                    m_Outline.Stroke = new SolidColorBrush(Colors.White);
                    m_OutlineStoryboard.Pause();
                }
            }
        }

        public void SetScaleTransform(double scaleX, double scaleY)
        {
            m_ScaleTransform.ScaleX = scaleX;
            m_ScaleTransform.ScaleY = scaleY;
        }
    }
}
