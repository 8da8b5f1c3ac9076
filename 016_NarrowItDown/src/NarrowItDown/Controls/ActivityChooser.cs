/*
 * Shows one activity label at a time between two arrow buttons in a horizontal panel, and reports
 * the shown index when the middle button is pressed. SetData must run before any arrow is clicked,
 * because the arrow handlers read the label array it stores. The arrows move a shared current
 * index through the labels and swap each arrow's brush between its enabled and disabled image at
 * the ends of the list. The images passed to SetData are not used; the middle button keeps the
 * default activity image as its background.
 */
using System;
using System.Linq;
using mivaVel.Controls;
using NarrowItDown.Resources;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.Windows;
using System.Windows.Controls;
using mivaVel.Extensions;

namespace NarrowItDown.Controls
{
    public class ActivityChooser : ActivityChooserBase
    {
        private StackPanel mPanel;
        private TouchButton mLeftArrow;
        private TouchButton mRightArrow;
        private TouchButton mItem;
        private String[] m_Labels;
        /// <summary>
        /// Index into m_Labels of the label shown on the middle button; the arrow handlers keep it
        /// between 0 and Length - 1.
        /// </summary>
        private int m_currentItem;

        /// <summary>
        /// Indexes into m_ArrowBrushes; count is only the array length, not a brush.
        /// </summary>
        private enum BrushId
        {
            LeftArrow=0, LeftArrowDisabled, RightArrow, RightArrowDisabled, count
        }

        private Brush[] m_ArrowBrushes;

        public ActivityChooser()
        {
            // Defer the selection of the first button label until all labels are loaded.

            mPanel = new StackPanel();
            mPanel.Orientation = Orientation.Horizontal;

            // Create brushes from the image resources.
            BuildBrushes();

            mLeftArrow = new TouchButton();
            mLeftArrow.Background = m_ArrowBrushes[(int)BrushId.LeftArrow];
            mLeftArrow.Click += new RoutedEventHandler(mLeftArrow_Click);
            mLeftArrow.Width = Params.sParams.ActivityChooserArrowWidth;
            mLeftArrow.Height = Params.sParams.ActivityChooserArrowHeight;
            mPanel.Children.Add(mLeftArrow);
            
            mItem = new TouchButton();
            mItem.Background = ImageLibrary.DefaultActivityImage.BrushFromBitmap();
            mItem.Width = Params.sParams.ActivityChooserItemWidth;
            mItem.Height = Params.sParams.ActivityChooserArrowHeight; // same as the arrows
            mItem.FontSize = Params.sParams.ActivityChooserLabelSize;
            mItem.FontWeight = FontWeights.Bold;
            mItem.Foreground = new SolidColorBrush(Colors.White);
            mItem.Click += new RoutedEventHandler(mItem_Click);
            mPanel.Children.Add(mItem);
            
            mRightArrow = new TouchButton();
            mRightArrow.Background = m_ArrowBrushes[(int)BrushId.RightArrow];
            mRightArrow.Click += new RoutedEventHandler(mRightArrow_Click);
            mRightArrow.Width = Params.sParams.ActivityChooserArrowWidth;
            mRightArrow.Height = Params.sParams.ActivityChooserArrowHeight;
            mPanel.Children.Add(mRightArrow);

            m_currentItem = 0;
        }

        /// <summary>
        /// Raises ItemSelected with the index of the label now shown, which is 0 before any arrow
        /// has moved it.
        /// </summary>
        private void mItem_Click(object sender, RoutedEventArgs e)
        {
            OnItemSelected(m_currentItem);
        }

        private void BuildBrushes()
        {
            // Sized by count, so there are four slots, one per arrow image.
            m_ArrowBrushes = new Brush[(int)BrushId.count];
            m_ArrowBrushes[(int)BrushId.LeftArrow] = ImageLibrary.Arrow.Left.BrushFromBitmap();
            m_ArrowBrushes[(int)BrushId.LeftArrowDisabled] = ImageLibrary.Arrow.LeftDisabled.BrushFromBitmap();
            m_ArrowBrushes[(int)BrushId.RightArrow] = ImageLibrary.Arrow.Right.BrushFromBitmap();
            m_ArrowBrushes[(int)BrushId.RightArrowDisabled] = ImageLibrary.Arrow.RightDisabled.BrushFromBitmap();
        }

        private void mRightArrow_Click(object sender, RoutedEventArgs e)
        {
            // Steps right only while a later label exists. With 3 labels at index 1, this moves to
            // 2 and greys the right arrow, since 2 is the last index. Any step right re-enables
            // the left arrow.
            if (m_currentItem < (m_Labels.Length - 1))
            {
                m_currentItem++;
                mItem.Content = m_Labels[m_currentItem];
                
                mLeftArrow.Background = m_ArrowBrushes[(int)BrushId.LeftArrow];
                
                if (m_currentItem == (m_Labels.Length - 1))
                {
                    mRightArrow.Background = m_ArrowBrushes[(int)BrushId.RightArrowDisabled];
                }
            }
        }

        private void mLeftArrow_Click(object sender, RoutedEventArgs e)
        {
            // Mirror of the right arrow: stepping from 1 to 0 greys the left arrow, and any step
            // left re-enables the right one.
            if (m_currentItem > 0)
            {
                m_currentItem--;
                mItem.Content = m_Labels[m_currentItem];
                
                mRightArrow.Background = m_ArrowBrushes[(int)BrushId.RightArrow];
                
                if (m_currentItem == 0)
                {
                    mLeftArrow.Background = m_ArrowBrushes[(int)BrushId.LeftArrowDisabled];
                }
            }
        }

        /// <summary>
        /// Resets to the first label; labels needs at least one entry, because index 0 is read
        /// unconditionally. The left arrow starts disabled, and the right one is enabled only when
        /// more than one label exists.
        /// </summary>
        public override void SetData(BitmapImage[] images, string[] labels)
        {
            m_Labels = labels;
            m_currentItem = 0;

            mItem.Content = m_Labels[0];

            mLeftArrow.Background = m_ArrowBrushes[(int)BrushId.LeftArrowDisabled];
            
            if (m_Labels.Length > 1)
            {
                mRightArrow.Background = m_ArrowBrushes[(int)BrushId.RightArrow];
            }
            else
            {
                mRightArrow.Background = m_ArrowBrushes[(int)BrushId.RightArrowDisabled];
            }
        }

        public override void Hide()
        {
            mPanel.Visibility = Visibility.Collapsed;
        }

        public override void Show()
        {
            mPanel.Visibility = Visibility.Visible;
        }

        public override bool IsVisible
        {
            get
            {
                return (mPanel.Visibility == Visibility.Visible);
            }
        }

        /// <summary>
        /// ActualHeight and ActualWidth stay zero until the panel has been laid out.
        /// </summary>
        public override double Height()
        {
            return mPanel.ActualHeight;
        }

        public override double Width()
        {
            return mPanel.ActualWidth;
        }

        /// <summary>
        /// Callers place this panel in their visual tree; the chooser itself is not a UIElement.
        /// </summary>
        public override UIElement Control
        {
            get
            {
                return mPanel;
            }
        }
    }
}
