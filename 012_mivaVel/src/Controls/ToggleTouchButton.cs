using System;
using System.CodeDom;
using System.Windows.Controls;
using System.Windows.Media;
using mivaVel.Extensions;
using mivaVel.Input;

namespace mivaVel.Controls
{
    /// <summary>
    /// Touch Button that toggles between an on and off state, changing the appearance accordingly.
    /// </summary>
    public class ToggleTouchButton : TouchButton
    {
        bool isOn;

        string mTextOn;
        string mTextOff;

        protected Brush mBGOffBrush;
        protected Brush mBGOnBrush;

        /// <summary>
        /// Constructor for creating buttons composed of Bitmaps.
        /// <param name="bgOff">Bitmap for the non-pressed button background image</param>
        /// <param name="bgOn">Bitmap for the pressed button background image</param>
        /// </summary>
        public ToggleTouchButton(byte[] bgOff, byte[] bgOn)
            : base()
        {
            isOn = false;

            // BrushFromBitmap is an extension method on byte[], applied to each state's image.
            mBGOffBrush = bgOff.BrushFromBitmap();
            mBGOnBrush = bgOn.BrushFromBitmap();

            Background = mBGOffBrush;
        }

         /// <summary>
        /// Constructor for creating buttons composed of text for the pressed and non-pressed states.
        /// </summary>
        /// <param name="textOff">Text to display in non-pressed state</param>
        /// <param name="textOn">Text to display in pressed state</param>
        public ToggleTouchButton(string textOff, string textOn)
            : base()
        {
            isOn = false;

            mTextOff = textOff;
            mTextOn = textOn;

            Content = mTextOff;
        }

        protected override void OnClick()
        {
            // The state is flipped before the base click raises Click, so handlers see the new
            // IsOn value.
            isOn = !isOn;

            base.OnClick();

            if (isOn)
            {
                // A missing brush or empty text for a state leaves the current appearance in
                // place.
                if (mBGOnBrush != null)
                {
                    Background = mBGOnBrush;
                }
                if (!String.IsNullOrEmpty(mTextOn))
                {
                    Content = mTextOn;
                }
            }
            else
            {
                if (mBGOffBrush != null)
                {
                    Background = mBGOffBrush;
                }
                if (!String.IsNullOrEmpty(mTextOff))
                {
                    Content = mTextOff;
                }
            }
        }

        /// <summary>
        /// Returns whether the button is in the pressed state, or not
        /// </summary>
        public bool IsOn
        {
            get
            {
                return isOn;
            }
        }

        /// <summary>
        /// Reset the button to the non-pressed state.
        /// </summary>
        public void Reset()
        {
            // Reset restores the off appearance.
            isOn = false;
            if (mBGOffBrush != null)
            {
                Background = mBGOffBrush;
            }
            if (!String.IsNullOrEmpty(mTextOff))
            {
                Content = mTextOff;
            }
        }
    }
}
