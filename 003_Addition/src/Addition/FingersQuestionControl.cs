/*
 * Turns the number of fingers touching the screen into an answer for the current equation.
 * Touch-down and touch-up handlers on the root control keep a list of active contacts. Each change
 * refreshes the text at the top and bottom edges and restarts a 1.5-second timer. Only when the
 * count has held still that long does the timer raise AnswerUpdated with the count, so placing
 * fingers one at a time is judged on the final total. Reset clears the contacts and unfreezes the
 * screen before the base reset.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using mivaVel.Controls;
using mivaVel.Denominations.Controls;
using mivaVel.Input;
using mivaVel.Properties;
using System.Collections.Generic;
using System.Windows.Media.Effects;
using System;
using System.Windows.Threading;
using mivaVel.Overlay;

namespace Addition
{
    public class FingersQuestionControl : QuestionControl
    {
        private const double FONT_SIZE = 70.0;
        private const int LEFT_MARGIN = 0;
        /// <summary>
        /// The panel is inset 280 units from the top and bottom and not at all from the sides.
        /// </summary>
        private const int TOP_MARGIN = 280;
        private const int RIGHT_MARGIN = 0;
        private const int BOTTOM_MARGIN = 280;

        /// <summary>
        /// Milliseconds the contact count must stay unchanged before the answer is reported.
        /// </summary>
        private const int FINGERS_DELAY = 1500;

        public override event AnswerUpdatedEvent AnswerUpdated;

        private EdgeDockPanel m_EdgeDockPanel;
        private TextBlock m_TopTextBlock;
        private TextBlock m_BottomTextBlock;

        private DispatcherTimer m_AnswerUpdatedTimer;

        /// <summary>
        /// Contacts currently down; its Count is the answer.
        /// </summary>
        private List<TouchContact> m_TouchContacts;

        public FingersQuestionControl()
            : base(ActivityType.Fingers)
        {
            m_AnswerUpdatedTimer = new DispatcherTimer();

            m_TouchContacts = new List<TouchContact>();

            m_EdgeDockPanel = new EdgeDockPanel();
            m_TopTextBlock = new TextBlock();
            m_BottomTextBlock = new TextBlock();

            Loaded += new RoutedEventHandler(FingersQuestionControl_Loaded);

            // The handlers hang on the root control, so touches anywhere under it are counted, not
            // only those on this control.
            TouchInputManager.AddTouchContactDownHandler(TouchInputManager.RootControl, FingersQuestionControl_TouchContactDown);
            TouchInputManager.AddTouchContactUpHandler(TouchInputManager.RootControl, FingersQuestionControl_TouchContactUp);
        }

        
        /// <summary>
        /// Builds the visual tree and attaches the timer's Tick handler; the timer's interval and
        /// handler are set only here.
        /// </summary>
        private void FingersQuestionControl_Loaded(object sender, RoutedEventArgs e)
        {
            Background = new SolidColorBrush(Colors.Transparent);

            m_EdgeDockPanel.Margin = new Thickness(LEFT_MARGIN, TOP_MARGIN, RIGHT_MARGIN, BOTTOM_MARGIN);
            Children.Add(m_EdgeDockPanel);

            m_TopTextBlock.FontSize = FONT_SIZE;
            m_TopTextBlock.Foreground = new SolidColorBrush(Colors.White);
            m_TopTextBlock.Effect = new DropShadowEffect();
            m_EdgeDockPanel.Children.Add(m_TopTextBlock);
            EdgeDockPanel.SetEdgeDock(m_TopTextBlock, EdgeDock.TopEdge);

            m_BottomTextBlock.FontSize = FONT_SIZE;
            m_BottomTextBlock.Foreground = new SolidColorBrush(Colors.White);
            m_BottomTextBlock.Effect = new DropShadowEffect();
            m_EdgeDockPanel.Children.Add(m_BottomTextBlock);
            // Both blocks share font, colour and shadow and show the same string, one docked to
            // each edge.
            EdgeDockPanel.SetEdgeDock(m_BottomTextBlock, EdgeDock.BottomEdge);

            m_AnswerUpdatedTimer.Interval = TimeSpan.FromMilliseconds(FINGERS_DELAY);
            m_AnswerUpdatedTimer.Tick += new EventHandler(AnswerUpdatedTimer_Tick);
        }

        /// <summary>
        /// Fingers mode ignores draggable denominations, so both overrides do nothing.
        /// </summary>
        public override void AddDenomination(DraggableDenomination control) { }

        public override void RemoveDenomination(DraggableDenomination control) { }

        private void FingersQuestionControl_TouchContactDown(object sender, TouchContactEventArgs e)
        {
            // A repeated down for a contact already in the list is ignored, so one finger counts
            // once.
            if (!m_TouchContacts.Contains(e.TouchContact))
            {
                m_TouchContacts.Add(e.TouchContact);
                // The capture is released in the matching up handler.
                e.TouchContact.Capture(this);

                UpdateText();

                UpdateAnswer();
            }
        }

        private void FingersQuestionControl_TouchContactUp(object sender, TouchContactEventArgs e)
        {
            // Ups for contacts never recorded here are ignored, so the count cannot go below the
            // number of downs.
            if (m_TouchContacts.Contains(e.TouchContact))
            {
                m_TouchContacts.Remove(e.TouchContact);
                e.TouchContact.Release();

                UpdateText();

                UpdateAnswer();
            }
        }

        protected override void UpdateText()
        {
            // While frozen, contacts are still added and removed, but neither the text nor the
            // timer changes.
            if (ScreenFrozen)
            {
                return;
            }
            string question = GetQuestionString();
            string answer = GetAnswerString(m_TouchContacts.Count);
            // The line is the question, " = ", then the answer string built from the live contact
            // count.
            string full = question + " = " + answer;
            m_TopTextBlock.Text = full;
            m_BottomTextBlock.Text = full;
        }

        public override void Reset(MathEquation equation)
        {
            ScreenFrozen = false;
            // Clearing before the base reset means any text the base refresh shows starts from
            // zero contacts.
            m_TouchContacts.Clear();

            base.Reset(equation);
        }

        /// <summary>
        /// Stop then Start restarts the countdown, a debounce: downs at 0 ms and 800 ms report
        /// once, at 2300 ms, with count 2.
        /// </summary>
        private void UpdateAnswer()
        {
            if (ScreenFrozen)
            {
                return;
            }
            m_AnswerUpdatedTimer.Stop();
            m_AnswerUpdatedTimer.Start();
        }

        /// <summary>
        /// Stopping first makes each settled count report once, not every 1.5 seconds.
        /// </summary>
        private void AnswerUpdatedTimer_Tick(object sender, EventArgs e)
        {
            m_AnswerUpdatedTimer.Stop();
            if (AnswerUpdated != null)
            {
                AnswerUpdated(m_TouchContacts.Count);
            }
        }
    }
}
