/*
 * Three plain data holders for dialog content, each extending the previous one: a message with a
 * visibility-changed handler, then a title, then an icon, button text and a button click handler.
 * They only store what callers set; nothing here attaches or raises the stored handlers, so
 * whatever builds a dialog must read them back through the properties. The string fields start as
 * empty strings, while the icon URI and both handlers stay null until assigned.
 */
namespace ActivityCenter.DialogDomain
{
    public class InformativeDialogContentModel
    {
        /// <summary>
        /// Held as a plain delegate value rather than an event, so assigning IsVisibleChanged
        /// replaces any earlier handler instead of adding to it.
        /// </summary>
        protected System.Windows.DependencyPropertyChangedEventHandler m_visibilityChanged;
        protected string m_message = string.Empty;

        public InformativeDialogContentModel()
        {
        }

        /// <summary>
        /// A null message is stored as given; only the parameterless constructor keeps the
        /// empty-string default.
        /// </summary>
        public InformativeDialogContentModel(string message)
        {
            m_message = message;
        }

        public string Message
        {
            get
            {
                return m_message;
            }

            set
            {
                m_message = value;
            }
        }

        public System.Windows.DependencyPropertyChangedEventHandler IsVisibleChanged
        {
            get
            {
                return m_visibilityChanged;
            }

            set
            {
                m_visibilityChanged = value;
            }
        }
    }

    public class TitleDialogContentModel : InformativeDialogContentModel
    {
        protected string m_title = string.Empty;

        public TitleDialogContentModel()
        {
        }

        /// <summary>
        /// Sets the inherited field directly; the implicit base constructor runs first, so
        /// m_message holds the empty default only until this body overwrites it.
        /// </summary>
        public TitleDialogContentModel(string message)
        {
            m_message = message;
        }

        public TitleDialogContentModel(string message, string title)
        {
            m_message = message;
            m_title = title;
        }

        public string Title
        {
            get
            {
                return m_title;
            }

            set
            {
                m_title = value;
            }
        }
    }

    public class IconDialogContentModel : TitleDialogContentModel
    {
        protected System.Uri m_icon;
        /// <summary>
        /// Like the visibility handler, this is one delegate value: setting ButtonClicked replaces
        /// the previous handler rather than combining with it.
        /// </summary>
        protected System.Windows.RoutedEventHandler m_buttonHandler;
        protected string m_buttonText = string.Empty;

        public IconDialogContentModel()
            : base()
        {
        }

        public IconDialogContentModel(string message)
        {
            m_message = message;
        }

        public IconDialogContentModel(string message, string title)
        {
            m_message = message;
            m_title = title;
        }

        /// <summary>
        /// The URI is stored unchecked, so null or a relative URI is kept as given.
        /// </summary>
        public IconDialogContentModel(string message, string title, System.Uri icon)
        {
            m_message = message;
            m_title = title;
            m_icon = icon;
        }

        public System.Uri Icon
        {
            get
            {
                return m_icon;
            }

            set
            {
                m_icon = value;
            }
        }

        public string ButtonText
        {
            get
            {
                return m_buttonText;
            }

            set
            {
                m_buttonText = value;
            }
        }

        public System.Windows.RoutedEventHandler ButtonClicked
        {
            get
            {
                return m_buttonHandler;
            }

            set
            {
                m_buttonHandler = value;
            }
        }
    }
}
