using System;
using mivaVel.Controls;
using mivaVel.Overlay;

namespace mivaVel.Denominations.Controls
{
    /// <summary>
    /// A coin, bill or block that learners drag around the table. Value is what it adds to a
    /// total; InUse tells whether it is counted now. Clone gives a fresh piece of the same kind
    /// (TouchCloner hands clones out from a strip).
    /// </summary>
    public class DraggableDenomination : DraggableBorder, ICloneable
    {
        private int m_Value;
        private DenominationType m_Type;
        private DenominationStyle m_Style;
        private bool m_InUse;

        public DraggableDenomination(int value, DenominationType type)
            : this(value, type, DenominationStyle.Normal, AudioMode.None, null)
        {
        }

        public DraggableDenomination(int value, DenominationType type, DenominationStyle style, AudioMode audioMode, string audioContent)
        {
            m_Value = value;
            m_Type = type;
            m_Style = style;

            DenominationControl face = new DenominationControl(value, type, style);
            Child = face;
            Width = face.Width;
            Height = face.Height;

            // Only a piece with audio gets the tap-to-hear behaviour.
            if (audioMode != AudioMode.None)
            {
                AudioMode = audioMode;
                AudioContent = audioContent;
            }
        }

        public int Value
        {
            get { return m_Value; }
        }

        public bool InUse
        {
            get { return m_InUse; }
            set { m_InUse = value; }
        }

        public void SetScaleTransform(double scaleX, double scaleY)
        {
            ScaleTransform.ScaleX = scaleX;
            ScaleTransform.ScaleY = scaleY;
        }

        public object Clone()
        {
            DraggableDenomination clone = new DraggableDenomination(m_Value, m_Type, m_Style, AudioMode, AudioContent);
            clone.IsStayInboundsEnabled = IsStayInboundsEnabled;
            clone.SetScaleTransform(ScaleTransform.ScaleX, ScaleTransform.ScaleY);
            return clone;
        }
    }
}
