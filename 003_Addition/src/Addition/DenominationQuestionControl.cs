/*
 * Question control for money and block activities. It keeps the set of pieces currently counted in
 * the answer box and their summed value, and shows the question and running total at both the top
 * and bottom edges. AdditionManager calls AddDenomination and RemoveDenomination when pieces come
 * to rest; each change that alters the set refreshes the text and raises AnswerUpdated with the
 * new sum. It also sets z-indexes so that recently counted pieces stack higher and removed pieces
 * go to the back.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using mivaVel.Controls;
using mivaVel.Denominations.Controls;
using mivaVel.Extensions;
using mivaVel.Overlay;
using JalriLia;

namespace Addition
{
    public class DenominationQuestionControl : QuestionControl
    {
        #region Private Members

        private const double RECTANGLE_OPACITY = 0.5;

        private const double FONT_SIZE = 70;

        /// <summary>
        /// Z-index given to a piece that leaves the answer box.
        /// </summary>
        private const int SMALLEST_Z_INDEX = -1;

        private const double ACCELERATION_RATIO = 0.10;

        private const double DECELERATION_RATIO = 0.90;

        private const double BOUNDARY_OFFSET = 20;

        private const double ANIMATION_DURATION = 200;

        private EdgeDockPanel m_QuestionEdgeDockPanel;

        private EdgeDockPanel m_AnswerEdgeDockPanel;

        private TextBlock m_QuestionTopTextBlock;

        private TextBlock m_QuestionBottomTextBlock;

        private TextBlock m_AnswerTopTextBlock;

        private TextBlock m_AnswerBottomTextBlock;

        private System.Windows.Shapes.Rectangle m_Rectangle;

        private System.Collections.Generic.List<DraggableDenomination> m_DenominationControls;

        /// <summary>
        /// Running total of the values of the counted pieces; it always matches the contents of
        /// m_DenominationControls.
        /// </summary>
        private int m_DenominationSum;

        /// <summary>
        /// Rising counter used as the z-index for added pieces, so later ones draw over earlier
        /// ones; it returns to 0 when the box empties.
        /// </summary>
        private int m_NumberInDenomination;

        public override event AnswerUpdatedEvent AnswerUpdated;

        #endregion

        #region Properties

        /// <summary>
        /// Exposed so AdditionManager can add this panel next to the pieces and raise it above
        /// them.
        /// </summary>
        public EdgeDockPanel AnswerEdgeDockPanel
        {
            get { return m_AnswerEdgeDockPanel; }
        }

        #endregion

        public DenominationQuestionControl(ActivityType type)
            : base(type)
        {
            m_DenominationControls = new System.Collections.Generic.List<DraggableDenomination>();
            m_DenominationSum = 0;
            m_NumberInDenomination = 0;

            m_Rectangle = new System.Windows.Shapes.Rectangle();

            m_QuestionEdgeDockPanel = new EdgeDockPanel();
            m_AnswerEdgeDockPanel = new EdgeDockPanel();

            m_QuestionTopTextBlock = new TextBlock();
            m_QuestionBottomTextBlock = new TextBlock();
            m_AnswerTopTextBlock = new TextBlock();
            m_AnswerBottomTextBlock = new TextBlock();

            Loaded += new RoutedEventHandler(DenominationQuestionControl_Loaded);
        }

        #region Event Handlers

        private void DenominationQuestionControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Same margins as the hit test in AdditionManager, so the gray box shows exactly where
            // drops are counted.
            m_Rectangle.Margin = new Thickness(AdditionManager.LEFT_ANSWER_MARGIN, AdditionManager.TOP_ANSWER_MARGIN, AdditionManager.RIGHT_ANSWER_MARGIN, AdditionManager.BOTTOM_ANSWER_MARGIN);
            m_Rectangle.Fill = new SolidColorBrush(System.Windows.Media.Colors.Gray);
            m_Rectangle.Opacity = RECTANGLE_OPACITY;
            Children.Add(m_Rectangle);

            Children.Add(m_QuestionEdgeDockPanel);

            m_AnswerEdgeDockPanel.Margin = new Thickness(AdditionManager.LEFT_ANSWER_MARGIN, AdditionManager.TOP_ANSWER_MARGIN, AdditionManager.RIGHT_ANSWER_MARGIN, AdditionManager.BOTTOM_ANSWER_MARGIN);
            // Works out to 624 by 408, the size of the answer box.
            m_AnswerEdgeDockPanel.Width = 1024 - AdditionManager.LEFT_ANSWER_MARGIN - AdditionManager.RIGHT_ANSWER_MARGIN;
            m_AnswerEdgeDockPanel.Height = 768 - AdditionManager.BOTTOM_ANSWER_MARGIN - AdditionManager.TOP_ANSWER_MARGIN;

            m_QuestionTopTextBlock.FontSize = FONT_SIZE;
            m_QuestionTopTextBlock.Foreground = new SolidColorBrush(System.Windows.Media.Colors.White);
            m_QuestionTopTextBlock.Effect = new DropShadowEffect();
            m_QuestionEdgeDockPanel.Children.Add(m_QuestionTopTextBlock);
            EdgeDockPanel.SetEdgeDock(m_QuestionTopTextBlock, EdgeDock.TopEdge);

            m_QuestionBottomTextBlock.FontSize = FONT_SIZE;
            m_QuestionBottomTextBlock.Foreground = new SolidColorBrush(System.Windows.Media.Colors.White);
            m_QuestionBottomTextBlock.Effect = new DropShadowEffect();
            m_QuestionEdgeDockPanel.Children.Add(m_QuestionBottomTextBlock);
            EdgeDockPanel.SetEdgeDock(m_QuestionBottomTextBlock, EdgeDock.BottomEdge);

            m_AnswerTopTextBlock.FontSize = FONT_SIZE;
            m_AnswerTopTextBlock.Foreground = new SolidColorBrush(System.Windows.Media.Colors.White);
            m_AnswerTopTextBlock.Effect = new DropShadowEffect();
            m_AnswerEdgeDockPanel.Children.Add(m_AnswerTopTextBlock);
            EdgeDockPanel.SetEdgeDock(m_AnswerTopTextBlock, EdgeDock.TopEdge);

            m_AnswerBottomTextBlock.FontSize = FONT_SIZE;
            m_AnswerBottomTextBlock.Foreground = new SolidColorBrush(System.Windows.Media.Colors.White);
            m_AnswerBottomTextBlock.Effect = new DropShadowEffect();
            m_AnswerEdgeDockPanel.Children.Add(m_AnswerBottomTextBlock);
            EdgeDockPanel.SetEdgeDock(m_AnswerBottomTextBlock, EdgeDock.BottomEdge);

            // Both text panels ignore hit testing, so touches over the text reach the pieces
            // beneath.
            m_AnswerEdgeDockPanel.IsHitTestVisible = false;
            m_QuestionEdgeDockPanel.IsHitTestVisible = false;
        }

        #endregion

        #region Methods

        public override void AddDenomination(DraggableDenomination control)
        {
            // A piece already counted is not added twice, so the sum cannot grow from a repeated
            // rest event.
            if (!m_DenominationControls.Contains(control))
            {
                m_DenominationControls.Add(control);
                m_DenominationSum += control.Value;
                UpdateText();

                UpdateAnswer();
            }

            // The counter advances and the z-index is set even when the piece was already counted.
            UpdateNumberInDenomination();
            UpdateZIndex(control, m_NumberInDenomination);
        }

        public override void RemoveDenomination(DraggableDenomination control)
        {
            // Removing an uncounted piece leaves the sum and text alone, but still sends the piece
            // to SMALLEST_Z_INDEX.
            if (m_DenominationControls.Contains(control))
            {
                m_DenominationSum -= control.Value;
                m_DenominationControls.Remove(control);
                UpdateText();

                UpdateAnswer();
            }

            UpdateNumberInDenomination();
            UpdateZIndex(control, SMALLEST_Z_INDEX);
        }

        private void UpdateZIndex(DraggableDenomination control, int zIndex)
        {
            // Z-index is only applied when this control's parent is a Canvas.
            if (Parent is Canvas)
            {
                Canvas.SetZIndex(control, zIndex);
            }
        }

        private void UpdateNumberInDenomination()
        {
            // Example: adding A gives 1 and adding B gives 2; once both are removed the list is
            // empty and the counter goes back to 0.
            if (m_DenominationControls.Count == 0)
            {
                m_NumberInDenomination = 0;
            }
            else
            {
                ++m_NumberInDenomination;
            }
        }

        public bool IsDenominationCounting(DraggableDenomination control)
        {
            return m_DenominationControls.Contains(control);
        }

        /// <summary>
        /// The question and the total are each written to two blocks, one on the top edge and one
        /// on the bottom.
        /// </summary>
        protected override void UpdateText()
        {
            string question = GetQuestionString();
            m_QuestionTopTextBlock.Text = question;
            m_QuestionBottomTextBlock.Text = question;

            string answer = GetAnswerString(m_DenominationSum);
            m_AnswerTopTextBlock.Text = answer;
            m_AnswerBottomTextBlock.Text = answer;
        }

        private void UpdateAnswer()
        {
            if (AnswerUpdated != null)
            {
                // CurrentAnswer is only updated when someone listens, and AdditionManager
                // subscribes right after construction.
                CurrentAnswer = m_DenominationSum;
                AnswerUpdated(m_DenominationSum);
            }
        }

        public override void Reset(MathEquation equation)
        {
            // Local sum and counted set are cleared before the base reset runs.
            m_DenominationSum = 0;
            m_DenominationControls.Clear();
            base.Reset(equation);
        }

        #endregion
    }
}
