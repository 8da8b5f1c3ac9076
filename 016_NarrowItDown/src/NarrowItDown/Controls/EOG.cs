/*
 * A draggable text card. A vertical stack holds an empty spacer above a square, centred, wrapping
 * label sized from the shared Params. The spacer's height follows the control's height, which
 * moves the label down in proportion. A touch contact on the card is passed to subscribers through
 * TouchDownEOG, with the card itself as sender.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

using mivaVel.Table;
using mivaVel.Input;
using mivaVel.Controls;
using mivaVel.Preview;
using mivaVel.Extensions;

using NarrowItDown.Resources;

namespace NarrowItDown.Controls
{
    internal class EOG : DraggableBorder
    {
        #region delegates

        public delegate void TouchDownHandler(object sender);

        #endregion

        #region events

        /// <summary>
        /// Raised on each touch contact down; handlers receive the EOG that was touched.
        /// </summary>
        public event TouchDownHandler TouchDownEOG;

        #endregion

        #region fields

        private StackPanel mStack;
        private UserControl mSeparator;
        private TextBlock mBlock;

        #endregion


        #region constructors
        public EOG(string label)
        {

            mStack = new StackPanel();
            mStack.Orientation = Orientation.Vertical;
            
            mSeparator = new UserControl();
            mStack.Children.Add(mSeparator);

            mBlock = new TextBlock();
            // The label box is square, using the image card size for both sides, so text cards
            // take the same footprint as image cards.
            mBlock.Width = Params.sParams.ImageCardSize;
            mBlock.Height = Params.sParams.ImageCardSize;
            mBlock.FontSize = Params.sParams.TextCardFontSize;
            mBlock.FontWeight = Params.sParams.TextCardFontWeight;
            mBlock.Text = label;
            mBlock.TextAlignment = TextAlignment.Center;
            mBlock.TextWrapping = TextWrapping.Wrap;
            mBlock.VerticalAlignment = VerticalAlignment.Center;


            mStack.Children.Add(mBlock);
            this.Child = mStack;

            TouchInputManager.AddTouchContactDownHandler(this, Contact_TouchDown);
            this.SizeChanged += new SizeChangedEventHandler(EOG_SizeChanged);
        }

        #endregion


        #region methods

        private void EOG_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Keeps the spacer a fixed fraction of the current height; for example, a card 200
            // units high with a spacer factor of 0.25 gets a 50-unit spacer.
            mSeparator.Height = e.NewSize.Height * Params.sParams.EOG_LabelSpacerSize;
        }

        #endregion


        #region event handlers

        private void Contact_TouchDown(object sender, TouchContactEventArgs e)
        {
            // raise event
            if (TouchDownEOG != null)
            {
                TouchDownEOG(this);
            }
        }

        #endregion
    }
}
