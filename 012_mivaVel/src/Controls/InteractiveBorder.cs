/*
 * Turns a single WPF Border into an InteractiveControl by making the border the control's content,
 * so the border and its child get the base class's touch and transform handling. Child,
 * CornerRadius, BorderBrush, BorderThickness and Background read and write the inner border
 * directly and keep no state of their own.
 */
namespace mivaVel.Controls
{
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Controls;

    public class InteractiveBorder : InteractiveControl
    {
        protected Border border
        {
            get { return m_border; }
        }
        /// <summary>
        /// The border is created at field initialization, so it already exists when the constructor
        /// assigns it as Content. Subclasses reach it through the border property.
        /// </summary>
        private Border m_border = new Border();

        public InteractiveBorder()
        {
            this.Content = m_border;
        }

        public UIElement Child
        {
            get
            {
                return m_border.Child;
            }
            set
            {
                m_border.Child = value;
            }
        }

        public CornerRadius CornerRadius
        {
            get
            {
                return m_border.CornerRadius;
            }
            set
            {
                m_border.CornerRadius = value;
            }
        }

        /// <summary>
        /// BorderBrush, BorderThickness and Background hide the UserControl properties of the same
        /// names. Code that sets them through a Control or UserControl reference changes the outer
        /// control's value, not the inner border's.
        /// </summary>
        public Brush BorderBrush
        {
            get
            {
                return m_border.BorderBrush;
            }
            set
            {
                m_border.BorderBrush = value;
            }
        }

        public Thickness BorderThickness
        {
            get
            {
                return m_border.BorderThickness;
            }
            set
            {
                m_border.BorderThickness = value;
            }
        }

        public Brush Background
        {
            get
            {
                return m_border.Background;
            }
            set
            {
                m_border.Background = value;
            }
        }
    }
}
