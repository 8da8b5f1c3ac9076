/*
 * Builds a general message dialog on top of DialogBase: the constructor creates a two-row Grid (a
 * wrapped, initially hidden caption over an image) and a centered strip of buttons, and adds both
 * to the inherited ContentPanel. Callers fill MessageText, MessageImage or Contents through the
 * read-only properties and add buttons with AddButton. Each button carries its callback in its
 * Tag. The shared click handler runs that callback and then, unless ButtonStripButtonsCloseDialog
 * was cleared, fades the dialog out through Dismiss.
 */
namespace ActivityCenter.DialogUI
{
    using System;
    using System.CodeDom.Compiler;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using ActivityCenter.DialogDomain;
    using CuttingEdge.Logging;
    using mivaVel.Controls;

    public class Dialog : DialogBase
    {
        #region Local Variables
        /// <summary>
        /// Default width given to the message image; the content grid's starting height uses the
        /// matching 380 constant below.
        /// </summary>
        private const int DEFAULT_CONTENT_WIDTH = 380;
        private const int DEFAULT_CONTENT_HEIGHT = 380;
        private WrapPanel m_buttonStrip;
        private Grid m_content;
        private Image m_messageImage;
        private TextBlock m_messageText;
        #endregion Local Variables

        #region Properties
        public WrapPanel ButtonStrip
        {
            get { return m_buttonStrip; }
            set { m_buttonStrip = value; }
        }

        public TextBlock MessageText
        {
            get { return m_messageText; }
        }

        public Grid Contents
        {
            get { return m_content; }
        }

        public Image MessageImage
        {
            get { return m_messageImage; }
        }

        /// <summary>
        /// Setting the width resizes the grid and the image together so the image spans the content
        /// area. The getter reports only the grid's width, which is NaN until a width is set, since
        /// CreateUI sets only the height.
        /// </summary>
        public double ContentWidth
        {
            get { return m_content.Width; }
            set
            {
                m_content.Width = value;
                m_messageImage.Width = value;
            }
        }

        public double ContentHeight
        {
            get { return m_content.Height; }
            set { m_content.Height = value; }
        }

        /// <summary>
        /// Read by the click handler after each callback; true by default, so any strip button also
        /// dismisses the dialog.
        /// </summary>
        public bool ButtonStripButtonsCloseDialog { get; set; }
        #endregion Properties

        #region Constructor
        public Dialog()
        {
            ButtonStripButtonsCloseDialog = true;
            CreateUI();
        }

        /// <summary>
        /// Runs after the base constructor has loaded the XAML that supplies ContentPanel, which
        /// both the content grid and the button strip are added to.
        /// </summary>
        private void CreateUI()
        {
            m_content = new Grid();
            // The 70-unit top margin pushes the message down from the top of the content panel.
            m_content.Margin = new System.Windows.Thickness(0, 70, 0, 0);
            m_content.Height = DEFAULT_CONTENT_HEIGHT;
            m_content.Name = "Contents";

            RowDefinition contentTextDef = new RowDefinition();
            contentTextDef.Height = GridLength.Auto;

            RowDefinition contentImageDef = new RowDefinition();
            contentImageDef.Height = GridLength.Auto;

            m_content.RowDefinitions.Add(contentTextDef);
            m_content.RowDefinitions.Add(contentImageDef);

            /* Create TextBlock */
            m_messageText = new TextBlock();
            m_messageText.Name = "MessageText";
            m_messageText.TextAlignment = TextAlignment.Center;
            m_messageText.TextWrapping = TextWrapping.Wrap;
            // Hidden rather than Collapsed, so the caption is still measured in its auto-sized row
            // before any text is shown.
            m_messageText.Visibility = Visibility.Hidden;
            m_messageText.FontSize = 36;
            m_messageText.Foreground = Brushes.White;
            Grid.SetRow(m_messageText, 0);

            /* Create Image */
            m_messageImage = new Image();
            m_messageImage.Name = "MessageImage";
            m_messageImage.Width = DEFAULT_CONTENT_WIDTH;
            Grid.SetRow(m_messageImage, 1);

            m_content.Children.Add(m_messageText);
            m_content.Children.Add(m_messageImage);

            this.ContentPanel.Children.Add(m_content);

            m_buttonStrip = new WrapPanel();
            m_buttonStrip.Name = "ButtonStrip";
            m_buttonStrip.Height = 90;
            m_buttonStrip.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            m_buttonStrip.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            this.ContentPanel.Children.Add(m_buttonStrip);
        }
        #endregion Constructor

        #region Methods

        /// <summary>
        ///  USAGE: You need to have a method to call that returns void and predeclare an anonymous delegate
        ///  to ensure that the automatically created delegate (with the correct parameters) matches:
        /// OnClick = delegate(object sender, RoutedEventArgs e) {};
        /// then pass in the method as the second param
        /// </summary>     
        /// <param name="title">The title of the button</param>
        /// <param name="methodToCall">A method (that returns void) to call when the button is clicked. USAGE: OnClick = delegate(object sender, RoutedEventArgs e) {};</param>
        public TouchButton AddButton(string title, Delegate methodToCall)
        {
            // The callback travels in the button's Tag. The one shared aDialogButton_Click handler
            // reads it back for every strip button.
            TouchButton dialogButton = new TouchButton();
            dialogButton.Tag = methodToCall;
            dialogButton.Content = title;
            dialogButton.Click += aDialogButton_Click;
            dialogButton.Height = 68;
            dialogButton.FontSize = 36;
            dialogButton.MinWidth = 220;
            dialogButton.Margin = new Thickness(10, 10, 10, 10);
            this.m_buttonStrip.Children.Add(dialogButton);
            return dialogButton;
        }

        private void aDialogButton_Click(object sender, RoutedEventArgs e)
        {
            // Invokes with (sender, e), so the stored delegate must accept an object and a
            // RoutedEventArgs. DynamicInvoke wraps an exception thrown inside the callback in
            // TargetInvocationException, which is logged here; other exceptions from the
            // invocation are not caught.
            Delegate methodToCall = (sender as Button).Tag as Delegate;
            object[] invokeParams = new object[] { sender, e };
            try
            {
                methodToCall.DynamicInvoke(invokeParams);
            }
            catch (System.Reflection.TargetInvocationException exc)
            {
                Logger.Log(LoggingEventType.Error, "Caught Exception", exc, MethodInfo.GetCurrentMethod());
            }

            // Reached even when the callback threw and the exception was logged, so a failing
            // button still closes the dialog.
            if (ButtonStripButtonsCloseDialog)
            {
                Dismiss();
            }
        }
        #endregion Methods
    }
}
