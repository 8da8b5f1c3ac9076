/*
 * A user control whose write-only Indicator property shows one drag-and-drop indicator image and
 * hides the rest. For tables with a right-to-left locale, it first swaps the MoveLeft and
 * MoveRight requests so the arrow points the right way for that reading direction. It then turns
 * the Visibility of four named elements on or off.
 */
using System.Windows.Controls;
using mivaVel.Input.DragAndDrop;

namespace ActivityCenter.LocalContent.UI
{
    public partial class SingleItemDnD : UserControl, IIndicatorSupport
    {
        public SingleItemDnD()
        {
            // Loads the XAML so that mPlusIndicator, mMoveRightIndicator, mMoveLeftIndicator and
            // mNoEntryIndicator exist before Indicator is set.
            this.InitializeComponent();
        }

        /// <summary>
        /// Has a setter but no getter, so callers can push a mode but cannot read it back.
        /// </summary>
        public DragAndDropData.IndicatorMode Indicator
        {
            set
            {
                // Mirroring happens before the switch. For example, in a right-to-left locale a
                // MoveLeft request ends up showing mMoveRightIndicator. None, NoEntry and Plus
                // pass through unchanged.
                if (ActivityCenterModel.Instance.IsTableLocaleRightToLeft)
                {
                    if (value == DragAndDropData.IndicatorMode.MoveLeft)
                    {
                        value = DragAndDropData.IndicatorMode.MoveRight;
                    }
                    else if (value == DragAndDropData.IndicatorMode.MoveRight)
                    {
                        value = DragAndDropData.IndicatorMode.MoveLeft;
                    }
                }

                // Each handled case sets all four elements, so at most one is Visible afterwards
                // whatever was shown before. A mode not listed here leaves the current visibility
                // as it was.
                switch (value)
                {
                    // None hides every indicator.
                    case DragAndDropData.IndicatorMode.None:
                        this.mPlusIndicator.Visibility = System.Windows.Visibility.Hidden;
                        this.mMoveRightIndicator.Visibility = System.Windows.Visibility.Hidden;
                        this.mMoveLeftIndicator.Visibility = System.Windows.Visibility.Hidden;
                        this.mNoEntryIndicator.Visibility = System.Windows.Visibility.Hidden;
                        break;

                    case DragAndDropData.IndicatorMode.MoveRight:
                        this.mPlusIndicator.Visibility = System.Windows.Visibility.Hidden;
                        this.mMoveRightIndicator.Visibility = System.Windows.Visibility.Visible;
                        this.mMoveLeftIndicator.Visibility = System.Windows.Visibility.Hidden;
                        this.mNoEntryIndicator.Visibility = System.Windows.Visibility.Hidden;
                        break;

                    case DragAndDropData.IndicatorMode.MoveLeft:
                        this.mPlusIndicator.Visibility = System.Windows.Visibility.Hidden;
                        this.mMoveRightIndicator.Visibility = System.Windows.Visibility.Hidden;
                        this.mMoveLeftIndicator.Visibility = System.Windows.Visibility.Visible;
                        this.mNoEntryIndicator.Visibility = System.Windows.Visibility.Hidden;
                        break;

                    case DragAndDropData.IndicatorMode.NoEntry:
                        this.mPlusIndicator.Visibility = System.Windows.Visibility.Hidden;
                        this.mMoveRightIndicator.Visibility = System.Windows.Visibility.Hidden;
                        this.mMoveLeftIndicator.Visibility = System.Windows.Visibility.Hidden;
                        this.mNoEntryIndicator.Visibility = System.Windows.Visibility.Visible;
                        break;

                    case DragAndDropData.IndicatorMode.Plus:
                        this.mPlusIndicator.Visibility = System.Windows.Visibility.Visible;
                        this.mMoveRightIndicator.Visibility = System.Windows.Visibility.Hidden;
                        this.mMoveLeftIndicator.Visibility = System.Windows.Visibility.Hidden;
                        this.mNoEntryIndicator.Visibility = System.Windows.Visibility.Hidden;
                        break;
                }
            }
        }

    }

}
