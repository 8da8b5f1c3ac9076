using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;
using System.Linq;
using mivaVel.ContentConverter;
using mivaVel.Overlay;
using mivaVel.Table;
using mivaVel.Controls;
using System.Windows.Documents;

namespace MultipleChoice
{

    /// <summary>
    /// Lays out answer controls in two inner stacks, at most four in the first, whose arrangement
    /// follows the side of the screen the answers sit on.
    /// </summary>
    public class AnswerPanel : ContentControl
    {

        #region Constants

        /// <summary>
        /// Answers one to four go in the first inner panel and every later one in the second, so
        /// six answers split as four and two.
        /// </summary>
        private const int CONTROLS_PER_PANEL = 4;

        #endregion

        #region Variables

        // Use to swap orientation.
        private AnswerPanelOrientation m_AnswerOrientation;
        /// <summary>
        /// Starts different from the current orientation so the first Update() builds the layout.
        /// </summary>
        private AnswerPanelOrientation m_OldAnswerOrientation;

        // Can't remove the content so this panel will act as a container.
        private StackPanel m_Content;

        // Controls are added to the inner panels.
        private StackPanel m_Panel1;
        private StackPanel m_Panel2;

        // Keep a reference to all the controls in the panel.
        private List<Control> m_Controls;

        // Check if the # of children has changed.
        private int m_OldControlsCount;

        #endregion

        #region Public Properties

        /// <summary>
        /// Setting this rebuilds the layout right away whenever the value differs from the last one
        /// applied.
        /// </summary>
        public AnswerPanelOrientation AnswerOrientation
        {
            get { return m_AnswerOrientation; }
            set
            {
                m_AnswerOrientation = value;
                Update();
            }
        }

        #endregion

        #region Constructor

        public AnswerPanel()
            : base()
        {
            m_AnswerOrientation = AnswerPanelOrientation.Bottom;
            // Deliberately unequal to the Bottom default so the constructor's Update() sees an
            // orientation change and fills m_Content.
            m_OldAnswerOrientation = AnswerPanelOrientation.Top;
            m_Content = new StackPanel();
            Content = m_Content;

            m_Panel1 = new StackPanel();
            m_Panel2 = new StackPanel();
            m_Controls = new List<Control>();
            m_OldControlsCount = 0;

            Update();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Rebuilds only what changed. Order matters: the outer container is refilled before the
        /// answers are redistributed.
        /// </summary>
        private void Update()
        {
            // Check for orientation change and adjust panel accordingly.
            if (m_AnswerOrientation != m_OldAnswerOrientation)
            {
                m_Content.Children.Clear();
                switch (m_AnswerOrientation)
                {
                    case AnswerPanelOrientation.Bottom:
                        m_Content.Orientation = Orientation.Vertical;
                        m_Panel1.Orientation = Orientation.Horizontal;
                        m_Panel2.Orientation = Orientation.Horizontal;
                        m_Content.Children.Add(m_Panel1);
                        m_Content.Children.Add(m_Panel2);
                        break;
                    case AnswerPanelOrientation.Left:
                        m_Content.Orientation = Orientation.Horizontal;
                        m_Panel1.Orientation = Orientation.Vertical;
                        m_Panel2.Orientation = Orientation.Vertical;
                        // Left and Top put the second panel first, so the first four answers stay
                        // nearest the edge named by the orientation.
                        m_Content.Children.Add(m_Panel2);
                        m_Content.Children.Add(m_Panel1);
                        break;
                    case AnswerPanelOrientation.Right:
                        m_Content.Orientation = Orientation.Horizontal;
                        m_Panel1.Orientation = Orientation.Vertical;
                        m_Panel2.Orientation = Orientation.Vertical;
                        m_Content.Children.Add(m_Panel1);
                        m_Content.Children.Add(m_Panel2);
                        break;
                    case AnswerPanelOrientation.Top:
                        m_Content.Orientation = Orientation.Vertical;
                        m_Panel1.Orientation = Orientation.Horizontal;
                        m_Panel2.Orientation = Orientation.Horizontal;
                        m_Content.Children.Add(m_Panel2);
                        m_Content.Children.Add(m_Panel1);
                        break;
                }
                m_OldAnswerOrientation = m_AnswerOrientation;
            }
            // We've got to put up to 4 answers in panel1 and the rest in panel2.
            if (m_Controls.Count != m_OldControlsCount)
            {
                // Both panels are cleared and refilled from m_Controls so an answer cannot sit in
                // two panels after a removal shifts indices.
                m_Panel1.Children.Clear();
                m_Panel2.Children.Clear();
                // With three answers this loop stops at three and the second loop adds nothing,
                // leaving the second panel empty.
                for (int i = 0; i < m_Controls.Count && i < CONTROLS_PER_PANEL; i++)
                    m_Panel1.Children.Add(m_Controls[i]);
                for (int i = CONTROLS_PER_PANEL; i < m_Controls.Count; i++)
                    m_Panel2.Children.Add(m_Controls[i]);
                m_OldControlsCount = m_Controls.Count;
            }
        }

        /// <summary>
        /// Checks only AnswerControl children; other controls never match. Returns false on an
        /// empty panel.
        /// </summary>
        public bool Contains(int id)
        {
            bool found = false;
            foreach (Control c in m_Controls)
                if (c is AnswerControl)
                    found = found || (c as AnswerControl).ID == id;

            return found;
        }

        /// <summary>
        /// Adding the same instance twice is ignored, so a control appears at most once in the
        /// layout.
        /// </summary>
        public void Add(Control control)
        {
            // Can't add the control again.
            if (m_Controls.Contains(control) == true)
                return;

            // Add and Update()
            m_Controls.Add(control);
            Update();
        }

        /// <summary>
        /// Removing one answer changes the count, so Update() reflows the remaining answers across
        /// both panels.
        /// </summary>
        public void Remove(Control control)
        {
            // Can't remove a control we don't have.
            if (m_Controls.Contains(control) == false)
                return;

            // Remove and Update()
            m_Controls.Remove(control);
            Update();
        }

        /// <summary>
        /// Clearing to zero changes the count from any non-empty state, so both panels are emptied;
        /// clearing an already empty panel does nothing.
        /// </summary>
        public void Clear()
        {
            // Clear the panels, get rid of all the controls we own and Update().
            m_Controls.Clear();
            Update();
        }

        #endregion

    }


    /// <summary>
    /// The "main" of the MultipleChoice application.
    /// </summary>
    public partial class Main : Window
    {

        #region Variables

        private MultipleChoiceManager m_MultipleChoiceManager;
        private CornerCloseButton m_Button;

        #endregion
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="Main"/> class.
        /// </summary>
        public Main()
        {
            InitializeComponent();

            // Combatibility with IR table,  multi screens, etc.
            TableManager.Initialize(this, LayoutRoot);

            // MultipleChoice Manager.
            m_MultipleChoiceManager = new MultipleChoiceManager();
            m_MultipleChoiceManager.HorizontalAlignment = HorizontalAlignment.Center;
            m_MultipleChoiceManager.VerticalAlignment = VerticalAlignment.Center;
            LayoutRoot.Children.Add(m_MultipleChoiceManager);

            // A place for the hands to go.
            TouchEffectCanvas effectCanvas = new TouchEffectCanvas();
            LayoutRoot.Children.Add(effectCanvas);

            // Close button.
            CornerDockPanel buttonPanel = new CornerDockPanel();
            m_Button = new CornerCloseButton();
            buttonPanel.Children.Add(m_Button);
            LayoutRoot.Children.Add(buttonPanel);

            // Set fullscreen.
            TableManager.SetFullScreen();
            TableManager.IsFullScreen = true;

            // Hook onto sizechanged.
            SizeChanged += new SizeChangedEventHandler(Main_SizeChanged);
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Scales the close button against a 1024 by 768 design size, using the smaller ratio so it
        /// keeps its shape; at 2048 by 1152 the factor is 1.5, not 2.
        /// </summary>
        private void Main_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Update close button scaling.
            double scaleX = LayoutRoot.ActualWidth / 1024;
            double scaleY = LayoutRoot.ActualHeight / 768;

            double scale = Math.Min(scaleX, scaleY);

            m_Button.SetScaleTransform(scale, scale);
        }

        #endregion
    }

}
