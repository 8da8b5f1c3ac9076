/*
 * A draggable word tile whose text size, colour and opacity come from Params.sParams. It can
 * rotate but never scales, moves only when BankWordAllowTranslate is set, and does not jump to the
 * top when touched.
 */
using System.Windows.Controls;
using mivaVel.Controls;
using System.Windows.Media.Effects;
using System.Windows.Media;
using NarrowItDown.Shaders;

namespace NarrowItDown.Controls
{
    class BankWord : DraggableBorder
    {
        private TextBlock mText;

        public BankWord()
        {
            mText = new TextBlock();
            mText.FontSize = Params.sParams.BankWordSize;
            mText.Foreground = new SolidColorBrush(Params.sParams.BankWordColor);
            mText.Opacity = Params.sParams.BankWordOpacity;
            this.Content = mText;

            IsTranslateEnabled = Params.sParams.BankWordAllowTranslate;
            IsScaleEnabled = false;
            IsRotateEnabled = true;
            IsMoveToTopOnTouchEnabled = false;
        }

        /// <summary>
        /// Write-only: the text cannot be read back through this property.
        /// </summary>
        public string Text
        {
            set { mText.Text = value; }
        }
    }
}
