/*
 * Builds the drag visual for several items. It shows up to three thumbnails stacked diagonally,
 * with the count badge laid over their top-right corner. The badge text comes only from
 * SetItemCount, so it can say 5 while three thumbnails are shown.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ActivityCenter.LocalContent.UI
{
    /// <summary>
    /// What a drag of several clipboard items shows under the finger: the first thumbnails stacked
    /// with a small offset, and the number of items dragged.
    /// </summary>
    public class MultipleItemsDnD : UserControl
    {
        private const int MAX_SHOWN = 3;
        private const double THUMB_SIZE = 96;
        private const double OFFSET = 8;

        private Grid m_stack = new Grid();
        private TextBlock m_count = new TextBlock();

        public MultipleItemsDnD()
        {
            m_count.FontSize = 18;
            m_count.Foreground = Brushes.White;
            m_count.Background = Brushes.CornflowerBlue;
            m_count.Padding = new Thickness(6, 2, 6, 2);
            m_count.HorizontalAlignment = HorizontalAlignment.Right;
            m_count.VerticalAlignment = VerticalAlignment.Top;

            Grid root = new Grid();
            root.Children.Add(m_stack);
            // Added after the stack, so the badge is drawn over the thumbnails.
            root.Children.Add(m_count);
            Content = root;
        }

        public void AddThumbnail(ImageSource source)
        {
            int index = m_stack.Children.Count;
            // Thumbnails beyond the third are ignored without error.
            if (index >= MAX_SHOWN)
            {
                return;
            }
            Image image = new Image();
            image.Source = source;
            image.Width = THUMB_SIZE;
            image.Height = THUMB_SIZE;
            image.Stretch = Stretch.Uniform;
            image.HorizontalAlignment = HorizontalAlignment.Left;
            image.VerticalAlignment = VerticalAlignment.Top;
            // Each thumbnail is offset 8 pixels per index, down and to the right: 0, 8, then 16.
            image.Margin = new Thickness(index * OFFSET, index * OFFSET, 0, 0);
            // Inserting at the front puts each new thumbnail earlier in the child list, and the
            // grid draws earlier children first, so later ones sit behind. The first thumbnail
            // stays on top at the origin.
            m_stack.Children.Insert(0, image);
        }

        public void SetItemCount(int count)
        {
            m_count.Text = count.ToString();
        }
    }
}
