/*
 * Provides an abstract Grid base that turns a MathEquation and integer answers into display text.
 * Subclasses supply the AnswerUpdated event, the handling for adding and removing denominations,
 * and UpdateText. The constructor maps the activity type to a culture. Reset stores the equation,
 * fixes the size at 1024×768 and then calls UpdateText, so an override can build its text through
 * GetQuestionString and GetAnswerString. SetScaleTransform resizes the whole control through one
 * ScaleTransform that is kept as its LayoutTransform.
 */
using System;
using System.Linq;
using System.Windows.Controls;

namespace Addition
{
    public abstract class QuestionControl : Grid
    {
        #region Member Variables
        #region Private Variables
        /// <summary>
        /// Set once in the constructor. Block and Fingers make both formatters show plain numbers
        /// instead of currency.
        /// </summary>
        private ActivityType m_ActivityType;
        /// <summary>
        /// Stays null for Block, for Fingers, for any type not in the constructor switch, or when
        /// creating the culture throws. The formatters then fall back to the current thread
        /// culture.
        /// </summary>
        private System.Globalization.CultureInfo m_CultureInfo;
        private MathEquation m_MathEquation;
        private int m_CurrentAnswer;
        /// <summary>
        /// Assigned once as LayoutTransform. SetScaleTransform only changes its factors, so layout
        /// picks up the new size without the transform being replaced.
        /// </summary>
        private System.Windows.Media.ScaleTransform m_ScaleTransform;
        #endregion

        #region Public Variables
        public bool ScreenFrozen;
        #endregion
        #endregion

        #region Public Functions
        /// <summary>
        /// Update event.
        /// </summary>
        public abstract event AnswerUpdatedEvent AnswerUpdated;

        /// <summary>
        /// Event to handle adding denominations the table.
        /// </summary>
        /// <param name="control"></param>
        public abstract void AddDenomination(mivaVel.Denominations.Controls.DraggableDenomination control);

        /// <summary>
        /// Event to handle removing denominations from the table.
        /// </summary>
        /// <param name="control"></param>
        public abstract void RemoveDenomination(mivaVel.Denominations.Controls.DraggableDenomination control);

        /// <summary>
        /// Called by Reset after the new equation is stored, so an implementation sees the current
        /// question when it builds its text.
        /// </summary>
        protected abstract void UpdateText();
        #endregion

        #region Accessors
        public int CurrentAnswer
        {
            set { m_CurrentAnswer = value; }
            get { return m_CurrentAnswer; }
        }
        #endregion

        #region Public Functions
             //constructor
        public QuestionControl(ActivityType type)
        {
            m_ActivityType = type;
            m_ScaleTransform = new System.Windows.Media.ScaleTransform();
            LayoutTransform = m_ScaleTransform;
            // The CultureInfo constructor throws an ArgumentException for a culture name the
            // system doesn't know. Catching it leaves m_CultureInfo null, so formatting uses the
            // current culture instead of failing construction.
            try
            {
                switch (m_ActivityType)
                {
                    case ActivityType.MXN:
                        m_CultureInfo = new System.Globalization.CultureInfo("es-MX");
                        break;
                    case ActivityType.CNY:
                        m_CultureInfo = new System.Globalization.CultureInfo("zh-CN");
                        break;
                    case ActivityType.AUD:
                        m_CultureInfo = new System.Globalization.CultureInfo("en-AU");
                        break;
                    case ActivityType.RUB:
                        m_CultureInfo = new System.Globalization.CultureInfo("ru-RU");
                        break;
                    case ActivityType.BRL:
                        m_CultureInfo = new System.Globalization.CultureInfo("pt-BR");
                        break;
                    case ActivityType.CAD:
                        m_CultureInfo = new System.Globalization.CultureInfo("en-CA");
                        break;
                    case ActivityType.USD:
                        m_CultureInfo = new System.Globalization.CultureInfo("en-US");
                        break;
                    case ActivityType.EUR:
                        m_CultureInfo = new System.Globalization.CultureInfo("fr-FR");
                        break;
                    case ActivityType.GBP:
                        m_CultureInfo = new System.Globalization.CultureInfo("en-GB");
                        break;
                }
            }
            catch (ArgumentException)
            {
                //do nothing
            }
        }

        /// <summary>
        /// Resets the Question Control.
        /// </summary>
        /// <param name="equation"></param>
        public virtual void Reset(MathEquation equation)
        {
            // Pins the layout size to exactly 1024×768. The scale transform, not these limits,
            // decides the size on screen.
            MinWidth = 1024;
            MinHeight = 768;
            MaxWidth = 1024;
            MaxHeight = 768;
            m_MathEquation = equation;
            UpdateText();
        }

        /// <summary>
        /// Gets the string associated with the current question value.
        /// </summary>
        /// <returns></returns>
        public virtual string GetQuestionString()
        {
            // Before the first Reset there is no equation, so an empty string is returned.
            if (m_MathEquation == null)
            {
                return "";
            }

            string retString = m_MathEquation.ToString("C", false);

            // Block and Fingers use the equation's "I" format. Currency types use "C" with the
            // mapped culture when one was created, and otherwise "C" with the current culture.
            if (m_ActivityType == ActivityType.Block || m_ActivityType == ActivityType.Fingers)
            {
                retString = m_MathEquation.ToString("I", false);
            }
            else if (m_CultureInfo != null)
            {
                retString = m_MathEquation.ToString("C", m_CultureInfo, false);
            }
            else
            {
                retString = m_MathEquation.ToString("C", false);
            }

            return retString;
        }

        /// <summary>
        /// Gets the string associated with the current user answer.
        /// </summary>
        /// <param name="value">answer's value</param>
        /// <returns></returns>
        public virtual string GetAnswerString(int value)
        {
            string retString;

            // The value is taken as hundredths of the currency unit: 1234 becomes 12.34, shown as
            // "$12.34" under en-US. For Block and Fingers the raw "1234" is returned.
            retString = ((double)value / (double)100).ToString("C");

            if (m_ActivityType == ActivityType.Block || m_ActivityType == ActivityType.Fingers)
            {
                retString = value.ToString();
            }
            else if (m_CultureInfo != null)
            {
                retString = ((double)value / (double)100).ToString("C", m_CultureInfo);
            }
            else
            {
                retString = ((double)value / (double)100).ToString("C");
            }

            return retString;
        }

        /// <summary>
        /// Sets the scale of the control.
        /// </summary>
        /// <param name="scaleX">scale value for X</param>
        /// <param name="scaleY">scale value for Y</param>
        public void SetScaleTransform(double scaleX, double scaleY)
        {
            m_ScaleTransform.ScaleX = scaleX;
            m_ScaleTransform.ScaleY = scaleY;
        }
        #endregion

        public delegate void AnswerUpdatedEvent(int answer);

    }
}
