/*
 * Shows one addition question at a time as a framed, scaled background with denomination trays
 * along its edges, and keeps a running sum of the denominations dragged onto it. The constructor
 * builds fixed layers: the main canvas at the back, four frame rectangles, edge-docked question
 * and answer text, then the four trays. The first question loads only when both the control's and
 * the activity's Loaded events have fired, whichever comes second. A dropped clone is tested
 * against the canvas bounds, which updates the answer text and can trigger a spoken sum.
 * Completing a question plays a compliment whose callback loads the next question.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Xml.Linq;
using mivaVel.Controls;
using mivaVel.Denominations.Controls;
using mivaVel.Extensions;
using mivaVel.Input;
using mivaVel.Overlay;
using mivaVel.Preview;
using mivaVel.Resources;
using mivaVel.Table;
using mivaVel.Table.Utilities;
using JalriLia;

namespace AdditionPlus
{
    public class AdditionPlusControl
        : Grid, INavigable
    {
        /// <summary>
        /// Left and right margin around each cloner in a tray, so neighbouring denominations sit 26
        /// units apart.
        /// </summary>
        private const double DenominationClonerMargin = 13d;
        /// <summary>
        /// Width of the band kept free on every edge for the trays. It sets the tray height and the
        /// base frame margin, and AdjustLayout subtracts it twice from each dimension.
        /// </summary>
        private const double DenominationClonerBorderThickness = 92d;
        /// <summary>
        /// Inset of the question text from the control edge. AdjustLayout adds the background's
        /// scaling offset to it.
        /// </summary>
        private const double QuestionEdgePanelThickness = 99d;
        /// <summary>
        /// Inset of the answer text, 28 units further in than the question text so the two lines
        /// don't overlap.
        /// </summary>
        private const double AnswerEdgePanelThickness = 127d;
        private const double FrameEdgeRadius = 13d;
        private const double QuestionFontSize = 27d;
        private const double AnswerFontSize = 70d;
        /// <summary>
        /// Subtracted once from each dimension in AdjustLayout, on top of the two tray bands.
        /// </summary>
        private const double FrameBorderThickness = 10d;
        /// <summary>
        /// Mode used to speak the updated sum. The question's own audio mode only decides whether
        /// anything is spoken.
        /// </summary>
        private const AudioMode ReadSum = AudioMode.Speak;
        /// <summary>
        /// Puts the main canvas and the frame rectangles behind the text and tray panels, which
        /// keep the default ZIndex of 0.
        /// </summary>
        private const int SmallestZIndex = -1;
        private const string kAudioMode = "audioMode";
        private const string kAudioContent = "audioContent";
        private const string kNone = "none";
        private const string kSpeak = "speak";
        private const string kSpell = "spell";
        private const string kFile = "file";

        /// <summary>
        /// Current question's background. It stays null until the first question loads, and
        /// AdjustLayout does nothing while it is null.
        /// </summary>
        private BitmapImage mBackgroundImage = null;
        private Rectangle[] frameRectangles = null;

        private struct FrameRectInit
        {
            public Color mStrokeColor;
            public double mStrokeThickness;

            public FrameRectInit(Color strokeColor, double strokeThickness)
            {
                mStrokeColor = strokeColor;
                mStrokeThickness = strokeThickness;
            }
        }

        /// <summary>
        /// One frame rectangle per entry, all at the same margin. Entries added later draw over
        /// earlier ones at equal ZIndex, so the strokes step from black to white.
        /// </summary>
        private FrameRectInit[] mFrameRectangleInitData = new FrameRectInit[] {
            new FrameRectInit(  Colors.Black,       8 ),
            new FrameRectInit(  Colors.Gray,        7 ),
            new FrameRectInit(  Colors.LightGray,   5 ),
            new FrameRectInit(  Colors.White,       3  ),
        };

        private AdditionPlusActivity m_activity;
        /// <summary>
        /// Question on screen. It is null once the activity runs out of questions.
        /// </summary>
        private AdditionPlusQuestion m_question;
        /// <summary>
        /// Set by AdditionControl_Loaded. Together with m_bIsActivityLoaded it makes the first
        /// question load only after both load events have fired.
        /// </summary>
        private bool m_bIsControlLoaded;
        private bool m_bIsActivityLoaded;
        /// <summary>
        /// Holds the background canvas at index 0 plus every dropped clone. Its Children collection
        /// is what the question sums in UpdateAnswer.
        /// </summary>
        private Canvas m_mainCanvas = new Canvas();
        /// <summary>
        /// Replaced with a new canvas on every question change. AdjustLayout sizes whichever
        /// instance is current.
        /// </summary>
        private Canvas m_backgroundCanvas = new Canvas();
        private EdgeDockPanel m_questionEdgeDockPanel = new EdgeDockPanel();
        private EdgeDockPanel m_answerEdgeDockPanel = new EdgeDockPanel();
        private EdgeDockPanel m_denominationEdgeDockPanel = new EdgeDockPanel();
        private TextBlock m_topQuestionTextBlock = new TextBlock();
        private TextBlock m_bottomQuestionTextBlock = new TextBlock();
        private TextBlock m_topAnswerTextBlock = new TextBlock();
        private TextBlock m_bottomAnswerTextBlock = new TextBlock();
        private TextBlock m_leftAnswerTextBlock = new TextBlock();
        private TextBlock m_rightAnswerTextBlock = new TextBlock();
        private StackPanel m_leftDenominationPanel = new StackPanel();
        private StackPanel m_bottomDenominationPanel = new StackPanel();
        private StackPanel m_rightDenominationPanel = new StackPanel();
        private StackPanel m_topDenominationPanel = new StackPanel();
        /// <summary>
        /// A single shadow instance shared by all six text blocks.
        /// </summary>
        private System.Windows.Media.Effects.DropShadowEffect m_dropShadowEffect = new System.Windows.Media.Effects.DropShadowEffect();

        /// <summary>
        /// Width stays 0 until the first SizeChanged, which keeps AdjustLayout from scaling against
        /// an unknown size.
        /// </summary>
        private Size m_LastSize = new Size(0, 0);

        public AdditionPlusControl()
        {
            Loaded += AdditionControl_Loaded;
            SizeChanged += AdditionPlusControl_SizeChanged;

            m_topQuestionTextBlock.Foreground = new SolidColorBrush(Colors.White);
            m_topQuestionTextBlock.FontSize = QuestionFontSize;
            m_topQuestionTextBlock.Effect = m_dropShadowEffect;
            m_topQuestionTextBlock.IsHitTestVisible = false;
            // Question and answer text start collapsed. QuestionChanged makes them visible for
            // edges that have denominations.
            m_topQuestionTextBlock.Visibility = Visibility.Collapsed;
            m_bottomQuestionTextBlock.Foreground = new SolidColorBrush(Colors.White);
            m_bottomQuestionTextBlock.FontSize = QuestionFontSize;
            m_bottomQuestionTextBlock.Effect = m_dropShadowEffect;
            m_bottomQuestionTextBlock.IsHitTestVisible = false;
            m_bottomQuestionTextBlock.Visibility = Visibility.Collapsed;

            // Initial inset only; AdjustLayout overwrites this margin once the background size is
            // known.
            m_questionEdgeDockPanel.Margin = new Thickness(QuestionEdgePanelThickness);
            m_questionEdgeDockPanel.Children.Add(m_topQuestionTextBlock);
            m_questionEdgeDockPanel.Children.Add(m_bottomQuestionTextBlock);
            EdgeDockPanel.SetEdgeDock(m_topQuestionTextBlock, EdgeDock.TopEdge);
            EdgeDockPanel.SetEdgeDock(m_bottomQuestionTextBlock, EdgeDock.BottomEdge);

            m_leftAnswerTextBlock.FontSize = AnswerFontSize;
            m_leftAnswerTextBlock.Foreground = new SolidColorBrush(Colors.Orange);
            m_leftAnswerTextBlock.Effect = m_dropShadowEffect;
            // Text blocks ignore hit testing so touches and drags pass through to the canvas and
            // trays underneath.
            m_leftAnswerTextBlock.IsHitTestVisible = false;
            m_leftAnswerTextBlock.Visibility = Visibility.Collapsed;
            m_bottomAnswerTextBlock.FontSize = AnswerFontSize;
            m_bottomAnswerTextBlock.Foreground = new SolidColorBrush(Colors.Orange);
            m_bottomAnswerTextBlock.Effect = m_dropShadowEffect;
            m_bottomAnswerTextBlock.IsHitTestVisible = false;
            m_bottomAnswerTextBlock.Visibility = Visibility.Collapsed;
            m_rightAnswerTextBlock.FontSize = AnswerFontSize;
            m_rightAnswerTextBlock.Foreground = new SolidColorBrush(Colors.Orange);
            m_rightAnswerTextBlock.Effect = m_dropShadowEffect;
            m_rightAnswerTextBlock.IsHitTestVisible = false;
            m_rightAnswerTextBlock.Visibility = Visibility.Collapsed;
            m_topAnswerTextBlock.FontSize = AnswerFontSize;
            m_topAnswerTextBlock.Foreground = new SolidColorBrush(Colors.Orange);
            m_topAnswerTextBlock.Effect = m_dropShadowEffect;
            m_topAnswerTextBlock.IsHitTestVisible = false;
            m_topAnswerTextBlock.Visibility = Visibility.Collapsed;

            m_answerEdgeDockPanel.Margin = new Thickness(AnswerEdgePanelThickness);
            m_answerEdgeDockPanel.Children.Add(m_leftAnswerTextBlock);
            m_answerEdgeDockPanel.Children.Add(m_bottomAnswerTextBlock);
            m_answerEdgeDockPanel.Children.Add(m_rightAnswerTextBlock);
            m_answerEdgeDockPanel.Children.Add(m_topAnswerTextBlock);
            EdgeDockPanel.SetEdgeDock(m_leftAnswerTextBlock, EdgeDock.LeftEdge);
            EdgeDockPanel.SetEdgeDock(m_bottomAnswerTextBlock, EdgeDock.BottomEdge);
            EdgeDockPanel.SetEdgeDock(m_rightAnswerTextBlock, EdgeDock.RightEdge);
            EdgeDockPanel.SetEdgeDock(m_topAnswerTextBlock, EdgeDock.TopEdge);

            m_leftDenominationPanel.Orientation = System.Windows.Controls.Orientation.Horizontal;
            m_bottomDenominationPanel.Orientation = System.Windows.Controls.Orientation.Horizontal;
            m_rightDenominationPanel.Orientation = System.Windows.Controls.Orientation.Horizontal;
            m_topDenominationPanel.Orientation = System.Windows.Controls.Orientation.Horizontal;
            // Each tray is as tall as the border band, so the cloners fill the 92-unit strip on
            // their edge.
            m_leftDenominationPanel.Height = DenominationClonerBorderThickness;
            m_bottomDenominationPanel.Height = DenominationClonerBorderThickness;
            m_rightDenominationPanel.Height = DenominationClonerBorderThickness;
            m_topDenominationPanel.Height = DenominationClonerBorderThickness;

            // This dock panel has no margin, so the trays sit in the outermost band, outside the
            // frame.
            m_denominationEdgeDockPanel.Children.Add(m_leftDenominationPanel);
            m_denominationEdgeDockPanel.Children.Add(m_bottomDenominationPanel);
            m_denominationEdgeDockPanel.Children.Add(m_rightDenominationPanel);
            m_denominationEdgeDockPanel.Children.Add(m_topDenominationPanel);
            EdgeDockPanel.SetEdgeDock(m_leftDenominationPanel, EdgeDock.LeftEdge);
            EdgeDockPanel.SetEdgeDock(m_bottomDenominationPanel, EdgeDock.BottomEdge);
            EdgeDockPanel.SetEdgeDock(m_rightDenominationPanel, EdgeDock.RightEdge);
            EdgeDockPanel.SetEdgeDock(m_topDenominationPanel, EdgeDock.TopEdge);

            Canvas.SetZIndex(m_mainCanvas, SmallestZIndex);

            // Order of Children matters for drawing: the canvas goes first, then the frames, then
            // the text panels, and the trays go last and on top.
            Children.Add(m_mainCanvas);
            BuildFrameRectangles();
            Children.Add(m_questionEdgeDockPanel);
            Children.Add(m_answerEdgeDockPanel);
            Children.Add(m_denominationEdgeDockPanel);

            m_activity = new AdditionPlusActivity();
            // The handler is attached before LoadConfig, so a Loaded raised from inside LoadConfig
            // is still observed.
            m_activity.Loaded += AdditionPlusActivity_Loaded;
            m_activity.LoadConfig();
        }

        /// <summary>
        /// Creates one rectangle per entry in mFrameRectangleInitData and records it in
        /// frameRectangles so AdjustLayout can move it later. Hit testing is off so the frame never
        /// intercepts a drag.
        /// </summary>
        private void BuildFrameRectangles()
        {
            frameRectangles = new Rectangle[this.mFrameRectangleInitData.Length];
            for (int i = 0; i < mFrameRectangleInitData.Length; i++)
            {
                var border = new Rectangle();
                border.RadiusX = FrameEdgeRadius;
                border.RadiusY = FrameEdgeRadius;
                border.Stroke = new SolidColorBrush(mFrameRectangleInitData[i].mStrokeColor);
                border.StrokeThickness = mFrameRectangleInitData[i].mStrokeThickness;
                // Base margin equal to the tray band. AdjustLayout later adds the scaling offset
                // to it.
                border.Margin = new Thickness(DenominationClonerBorderThickness);
                border.IsHitTestVisible = false;

                Panel.SetZIndex(border, SmallestZIndex);
                Children.Add(border);
                frameRectangles[i] = border;
            }
        }

        private void AdditionPlusControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Stores the new size because AdjustLayout is also called from QuestionChanged, where
            // no size argument is available.
            m_LastSize.Width = e.NewSize.Width;
            m_LastSize.Height = e.NewSize.Height;
            AdjustLayout();
        }

        /// <summary>
        /// Fits the background into the area inside the trays and frame, then shifts the frames and
        /// text insets by the scaling offset. For example, a 1000x800 control leaves 806x606, and
        /// the canvas becomes the image's pixel size times ScalingHelper's factors. Does nothing
        /// until both a background image and a nonzero width exist.
        /// </summary>
        private void AdjustLayout()
        {
            if (mBackgroundImage != null && m_LastSize.Width > 0)
            {
                var backgroundSize = new Point(mBackgroundImage.PixelWidth, mBackgroundImage.PixelHeight);
                // Available size is the control size minus two tray bands and one frame thickness
                // per dimension.
                var controlSize = new Point(m_LastSize.Width - DenominationClonerBorderThickness * 2 - FrameBorderThickness, m_LastSize.Height - DenominationClonerBorderThickness * 2 - FrameBorderThickness);

                ScalingHelper scalingHelper = new ScalingHelper(backgroundSize, controlSize, TableManager.StretchOrScale);

                m_mainCanvas.Width = mBackgroundImage.PixelWidth * scalingHelper.Scaling.X;
                m_mainCanvas.Height = mBackgroundImage.PixelHeight * scalingHelper.Scaling.Y;
                // The background canvas takes the same scaled size, and its Fill-stretched brush
                // covers it exactly.
                m_backgroundCanvas.Width = m_mainCanvas.Width;
                m_backgroundCanvas.Height = m_mainCanvas.Height;

                Thickness panelThickness = new Thickness(DenominationClonerBorderThickness);
                // Only Left and Top get the offset, and Right and Bottom copy them so the inset
                // stays symmetric. An offset of (20, 0) gives frame margins of 112 left and right
                // and 92 top and bottom.
                panelThickness.Left += scalingHelper.Offset.X;
                panelThickness.Right = panelThickness.Left;
                panelThickness.Top += scalingHelper.Offset.Y;
                panelThickness.Bottom = panelThickness.Top;

                foreach (var frameRectangle in this.frameRectangles)
                {
                    frameRectangle.Margin = panelThickness;
                }

                // Same offset rule for the question text: with offset (20, 0) it becomes 119 left
                // and right and 99 top and bottom.
                panelThickness = new Thickness(QuestionEdgePanelThickness);
                panelThickness.Left += scalingHelper.Offset.X;
                panelThickness.Right = panelThickness.Left;
                panelThickness.Top += scalingHelper.Offset.Y;
                panelThickness.Bottom = panelThickness.Top;
                m_questionEdgeDockPanel.Margin = panelThickness;

                // And for the answer text: with offset (20, 0) it becomes 147 left and right and
                // 127 top and bottom.
                panelThickness = new Thickness(AnswerEdgePanelThickness);
                panelThickness.Left += scalingHelper.Offset.X;
                panelThickness.Right = panelThickness.Left;
                panelThickness.Top += scalingHelper.Offset.Y;
                panelThickness.Bottom = panelThickness.Top;
                m_answerEdgeDockPanel.Margin = panelThickness;
            }
        }

        /// <summary>
        /// Runs as the compliment callback and on a late control load. It advances, stops any
        /// playing audio, then plays the new question's audio unless there is no question or its
        /// mode is None.
        /// </summary>
        private void TableEffectControl_AllTableEffectsCompleted()
        {
            LoadNextQuestion();
            TableManager.StopAudio();
            if (m_activity.Question != null && m_activity.Question.AudioMode != AudioMode.None)
            {
                TableManager.PlayAudio(
                    m_activity.Question.AudioMode,
                    m_activity.Question.AudioContent
                );
            }
        }

        /// <summary>
        /// Toolbar entry for moving forward, which skips the compliment and question audio.
        /// </summary>
        public void TableToolbar_NextQuestionClick(object sender, EventArgs e)
        {
            LoadNextQuestion();
        }

        public void TableToolbar_PreviousQuestionClick(object sender, EventArgs e)
        {
            LoadPreviousQuestion();
        }

        /// <summary>
        /// Asks the activity for the previous question and redraws. Whatever the activity returns,
        /// including null, becomes the current question.
        /// </summary>
        private void LoadPreviousQuestion()
        {
            m_question = m_activity.PreviousQuestion();
            QuestionChanged();
        }

        /// <summary>
        /// Asks the activity for the next question and redraws. A null result ends the session in
        /// QuestionChanged.
        /// </summary>
        private void LoadNextQuestion()
        {
            m_question = m_activity.NextQuestion();
            QuestionChanged();
        }

        /// <summary>
        /// Tears down the previous question's clones, trays and text, then builds the new one. Rest
        /// handlers are unhooked first so clones that are being discarded stop reporting into the
        /// answer.
        /// </summary>
        private void QuestionChanged()
        {
            foreach (var child in m_mainCanvas.Children)
            {
                var dragDenom = child as DraggableDenomination;
                if (dragDenom != null)
                {
                    dragDenom.RestPositionReached -= DraggableDenomination_RestPositionReached;
                }
            }
            m_mainCanvas.Children.Clear();
            m_leftDenominationPanel.Children.Clear();
            m_rightDenominationPanel.Children.Clear();
            m_topDenominationPanel.Children.Clear();
            m_bottomDenominationPanel.Children.Clear();
            // Releases active touches so a drag in progress doesn't continue onto a cleared
            // canvas.
            TouchInputManager.ReleaseAllTouchContacts();
            m_leftAnswerTextBlock.Text = "";
            m_bottomAnswerTextBlock.Text = "";
            m_rightAnswerTextBlock.Text = "";
            m_topAnswerTextBlock.Text = "";
            m_topQuestionTextBlock.Text = "";
            m_bottomQuestionTextBlock.Text = "";
            // A null question with a nonzero question count means the activity ran past its last
            // question, so the table closes after half a second. With zero questions the screen is
            // simply left blank.
            if (m_question == null)
            {
                if (0 < m_activity.QuestionsCount)
                {
                    Thread.Sleep(500);
                    TableManager.Close();
                }
                return;
            }
            // Reset runs before the handlers are attached, so the answer starts from the
            // question's reset state.
            m_question.Reset();
            m_question.AnswerUpdated += AdditionPlusQuestion_AnswerUpdated;
            m_question.QuestionCompleted += AdditionPlusQuestion_QuestionCompleted;
            if (m_question.BackgroundImage != null)
            {
                mBackgroundImage = m_question.BackgroundImage;
            }
            else
            {
                // Default background when the question supplies none.
                mBackgroundImage = new BitmapImage(ImageLibrary.Backgrounds.Green);
            }
            var visualBrush = new ImageBrush();
            visualBrush.ImageSource = mBackgroundImage;
            visualBrush.Stretch = Stretch.Fill;
            m_backgroundCanvas = new Canvas();
            m_backgroundCanvas.Background = visualBrush;
            // White canvas background shows through wherever the image doesn't cover the canvas.
            m_mainCanvas.SetValue(Panel.BackgroundProperty, new SolidColorBrush(Colors.White));
            m_mainCanvas.Children.Add(m_backgroundCanvas);

            // Must run after mBackgroundImage and the new background canvas are set, because it
            // sizes both from the image.
            AdjustLayout();

            m_topQuestionTextBlock.Text = m_question.QuestionText;
            m_bottomQuestionTextBlock.Text = m_question.QuestionText;
            // Shows the starting answer before any denomination is dropped.
            UpdateAnswerString();
            // Each edge's text is made visible only when that edge has denominations. Left and
            // right show only the answer; top and bottom also show the question.
            if (m_question.LeftDenominationSet.Count > 0)
            {
                AddDenominationsToPanel(m_question.LeftDenominationSet, m_leftDenominationPanel);
                m_leftAnswerTextBlock.Visibility = Visibility.Visible;
            }

            if (m_question.BottomDenominationSet.Count > 0)
            {
                AddDenominationsToPanel(m_question.BottomDenominationSet, m_bottomDenominationPanel);
                m_bottomQuestionTextBlock.Visibility = Visibility.Visible;
                m_bottomAnswerTextBlock.Visibility = Visibility.Visible;
            }

            if (m_question.RightDenominationSet.Count > 0)
            {
                AddDenominationsToPanel(m_question.RightDenominationSet, m_rightDenominationPanel);
                m_rightAnswerTextBlock.Visibility = Visibility.Visible;
            }

            if (m_question.TopDenominationSet.Count > 0)
            {
                AddDenominationsToPanel(m_question.TopDenominationSet, m_topDenominationPanel);
                m_topQuestionTextBlock.Visibility = Visibility.Visible;
                m_topAnswerTextBlock.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Fills a tray with one cloner per value in denominationSet, so a repeated value gives a
        /// repeated cloner. Each cloner gets two separate DraggableDenomination instances: an
        /// Animated one passed to the constructor and a Normal one as Source. Clones are placed in
        /// m_mainCanvas.
        /// </summary>
        private void AddDenominationsToPanel(
            List<int> denominationSet,
            StackPanel panel
        )
        {
            panel.Children.Clear();
            foreach (var denominationValue in denominationSet)
            {
                AudioMode audioMode = AudioMode.None;
                string audioContent = "";
                // An index of -1 means the question has no audio entry for this value, so the
                // denomination keeps mode None and empty content.
                int pindex = m_question.GetDenominationIndex(denominationValue);
                if (-1 != pindex)
                {
                    audioMode = m_question.DenominationAudioMode[pindex];
                    audioContent = m_question.DenominationAudioContent[pindex];
                }
                var draggableDenomination = new DraggableDenomination(
                    denominationValue,
                    m_question.QuestionType,
                    DenominationStyle.Animated,
                    audioMode,
                    audioContent
                )
                {
                    IsStayInboundsEnabled = false,
                };

                var touchCloner = new TouchCloner(draggableDenomination);
                touchCloner.Source = new DraggableDenomination(
                    denominationValue,
                    m_question.QuestionType,
                    DenominationStyle.Normal,
                    audioMode,
                    audioContent
                );
                ((DraggableDenomination)touchCloner.Source).IsStayInboundsEnabled = false;
                touchCloner.CloneContainer = m_mainCanvas;
                touchCloner.Margin = new Thickness(DenominationClonerMargin, 0, DenominationClonerMargin, 0);
                // Each clone is hooked as it appears so its drop can be scored.
                touchCloner.CloneAdded += TouchCloner_CloneAdded;

                panel.Children.Add(touchCloner);
            }
        }

        /// <summary>
        /// Subscribes each new clone to RestPositionReached. QuestionChanged removes this
        /// subscription before it clears the canvas.
        /// </summary>
        private void TouchCloner_CloneAdded(object sender, TouchClonerEventArgs e)
        {
            var dragDenom = e.Clone as DraggableDenomination;
            if (dragDenom != null)
            {
                dragDenom.RestPositionReached += DraggableDenomination_RestPositionReached;
            }
        }

        /// <summary>
        /// Scores a dropped clone by where its centre lands relative to the canvas origin. A
        /// translate of (300, 200) with a probable size of 100x60 gives a centre of (350, 230),
        /// which is in bounds on an 806x606 canvas. A translate of (-80, 0) with width 100 gives
        /// centre X -30, which is out.
        /// </summary>
        private void DraggableDenomination_RestPositionReached(object sender, EventArgs e)
        {
            // Drops can still arrive after the last question has cleared m_question.
            if (m_question == null)
            {
                return;
            }
            var denomination = sender as DraggableDenomination;
            if (denomination == null)
            {
                return;
            }

            double centerX = denomination.TranslateTransform.X + denomination.GetProbableWidth() / 2;
            double centerY = denomination.TranslateTransform.Y + denomination.GetProbableHeight() / 2;

            bool bIsInBounds = true;

            if (centerX < 0)
            {
                bIsInBounds = false;
            }
            // Upper bounds come from the canvas's explicit Width and Height set in AdjustLayout.
            // Until that runs they are NaN, every comparison is false, and only the negative
            // checks can reject a drop.
            if (centerX > m_mainCanvas.Width)
            {
                bIsInBounds = false;
            }
            if (centerY < 0)
            {
                bIsInBounds = false;
            }
            if (centerY > m_mainCanvas.Height)
            {
                bIsInBounds = false;
            }

            // The answer is recomputed only when InUse changes, so nudging a clone already inside
            // the canvas doesn't re-sum or re-speak.
            if (bIsInBounds)
            {
                // Only update the result if the denomination was previously out of bounds
                if (!denomination.InUse)
                {
                    denomination.InUse = true;
                    m_question.UpdateAnswer(m_mainCanvas.Children);
                }
            }
            else
            {
                if (denomination.InUse)
                {
                    denomination.InUse = false;
                    m_question.UpdateAnswer(m_mainCanvas.Children);
                }
                // Any clone ending outside fades and is removed, whether or not it was ever
                // counted.
                AnimateDenominationFade(denomination);
            }
        }

        /// <summary>
        /// Fades a rejected clone to transparent over one second, then removes it from the canvas.
        /// Hit testing is switched off first so it can't be grabbed again mid-fade.
        /// </summary>
        private void AnimateDenominationFade(DraggableDenomination denomination)
        {
            denomination.IsHitTestVisible = false;
            var opacityAnimation = new DoubleAnimation();
            opacityAnimation.From = 1;
            opacityAnimation.To = 0;

            opacityAnimation.Duration = TimeSpan.FromMilliseconds(1000);
            Storyboard.SetTarget(opacityAnimation, denomination);
            Storyboard.SetTargetProperty(opacityAnimation, new PropertyPath(UIElement.OpacityProperty));

            var storyboard = new Storyboard();
            storyboard.Completed += (sender, e) =>
            {
                // The clone may already be gone if a question change cleared the canvas during the
                // fade.
                if (m_mainCanvas.Children.Contains(denomination))
                {
                    m_mainCanvas.Children.Remove(denomination);
                }
            };
            storyboard.Children.Add(opacityAnimation);
            storyboard.Begin();
        }

        /// <summary>
        /// Refreshes all four answer texts, then speaks the new sum when the current question has
        /// audio. The formatted currency string is rewritten into a form suited to speech before it
        /// is played with ReadSum.
        /// </summary>
        private void AdditionPlusQuestion_AnswerUpdated(object sender, EventArgs e)
        {
            UpdateAnswerString();
            if (m_activity.Question.AudioMode != AudioMode.None)
            {
                String replacedString = TTSUtility.ReplaceCurrencyValuesWithTTSFriendlyString(
                    m_question.QuestionType.ToString(),
                     GetAnswerString(m_activity.Question.Answer)
                     );
                TableManager.PlayAudio(
                    ReadSum,
                    replacedString
               );
            }
        }

        /// <summary>
        /// The compliment's completion callback advances to the next question, so completion both
        /// rewards and moves on.
        /// </summary>
        private void AdditionPlusQuestion_QuestionCompleted(object sender, EventArgs e)
        {
            TableManager.PlayCompliment(TableEffectControl_AllTableEffectsCompleted);
        }

        /// <summary>
        /// If the activity has already loaded, this is the later of the two events, so it starts
        /// the first question along with its audio.
        /// </summary>
        private void AdditionControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (m_bIsActivityLoaded)
            {
                TableEffectControl_AllTableEffectsCompleted();
            }
            m_bIsControlLoaded = true;
        }

        /// <summary>
        /// If the control has already loaded, this loads the first question directly; that path
        /// doesn't play the question's audio. The instruction plays on every activity load that has
        /// instruction text or a non-None audio mode.
        /// </summary>
        private void AdditionPlusActivity_Loaded(object sender, mivaVel.Content.ContentEventArgs e)
        {
            m_bIsActivityLoaded = true;
            if (m_bIsControlLoaded)
            {
                LoadNextQuestion();
            }
            if (!string.IsNullOrEmpty(m_activity.Instruction) || m_activity.InstructionAudioMode != AudioMode.None)
            {
                TableManager.PlayInstruction(
                    m_activity.Instruction,
                    m_activity.InstructionAudioMode,
                    m_activity.InstructionAudioContent
                );
            }
        }

        /// <summary>
        /// Writes the same formatted answer to all four edges. Collapsed blocks get the text too,
        /// so it is already current if they are shown.
        /// </summary>
        private void UpdateAnswerString()
        {
            if (m_question == null)
            {
                return;
            }
            string answerString = GetAnswerString(m_question.Answer);
            m_leftAnswerTextBlock.Text = answerString;
            m_bottomAnswerTextBlock.Text = answerString;
            m_rightAnswerTextBlock.Text = answerString;
            m_topAnswerTextBlock.Text = answerString;
        }

        /// <summary>
        /// Values arrive in the smallest unit and are divided by 100 before formatting, so 1250
        /// shows as $12.50 under en-US. Blocks skip the division and the currency symbol and show the
        /// count as is, so 1250 shows as 1250.
        /// </summary>
        private string GetAnswerString(double value)
        {
            // Starts with the current culture's currency format, which is kept if the switch
            // throws. Any exception is swallowed, including the one raised when m_question is
            // null. Europe uses fr-FR, so 1250 reads as 12,50 followed by the euro sign.
            string answerString = (value / 100.0).ToString("C");
            try
            {
                switch (m_question.QuestionType)
                {
                    case DenominationType.Mexico:
                        answerString = (value / 100.0).ToString("C", new CultureInfo("es-MX"));
                        break;
                    case DenominationType.China:
                        answerString = (value / 100.0).ToString("C", new CultureInfo("zh-CN"));
                        break;
                    case DenominationType.Australia:
                        answerString = (value / 100.0).ToString("C", new CultureInfo("en-AU"));
                        break;
                    case DenominationType.Russia:
                        answerString = (value / 100.0).ToString("C", new CultureInfo("ru-RU"));
                        break;
                    case DenominationType.Brazil:
                        answerString = (value / 100.0).ToString("C", new CultureInfo("pt-BR"));
                        break;
                    case DenominationType.Canada:
                        answerString = (value / 100.0).ToString("C", new CultureInfo("en-CA"));
                        break;
                    case DenominationType.US:
                        answerString = (value / 100.0).ToString("C", new CultureInfo("en-US"));
                        break;
                    case DenominationType.Europe:
                        answerString = (value / 100.0).ToString("C", new CultureInfo("fr-FR"));
                        break;
                    case DenominationType.UK:
                        answerString = (value / 100.0).ToString("C", new CultureInfo("en-GB"));
                        break;
                    case DenominationType.Block:
                        answerString = (value).ToString();
                        break;
                    default:
                        answerString = (value / 100.0).ToString("C");
                        break;
                }
            }
            catch { }
            return answerString;
        }

        /// <summary>
        /// Always true, so previous and next navigation are always offered.
        /// </summary>
        public bool IsNextQuestionSupported
        {
            get { return true; }
        }

        public bool IsPrevQuestionSupported
        {
            get { return true; }
        }

        /// <summary>
        /// INavigable entry point; it moves forward the same way the toolbar handler does.
        /// </summary>
        public void NextQuestion()
        {
            LoadNextQuestion();
        }

        /// <summary>
        /// INavigable entry point; it moves back the same way the toolbar handler does.
        /// </summary>
        public void PrevQuestion()
        {
            LoadPreviousQuestion();
        }
    }
}
