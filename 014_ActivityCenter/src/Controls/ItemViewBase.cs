using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;

namespace ActivityCenter.Controls
{
    /// <summary>
    /// Generic view object that represents the UI/UX code associated with an ItemBase object.
    /// </summary>
    public class ItemViewBase : Grid
    {
        public virtual Border MainBorder { get; private set; }
        public virtual Image ThumbnailImage { get; private set; }
        public virtual Rectangle ThumbnailFrame { get; private set; }
        public virtual Rectangle ThumbnailBackdrop { get; private set; }
        public virtual TextBlock TitleTextBlock { get; private set; }
        public virtual void UpdateView(ItemBase item) { }
        public virtual bool IsEditable { get; set; }
        public virtual bool IsSelected { get; set; }
        public virtual bool IsLocked { get; set; }

        /// <summary>
        /// Basic constructor that simply sets the startup flags.
        /// </summary>
        public ItemViewBase()
        {
            // Initialize is virtual and runs before the flags below. Subclasses load their visual
            // tree there, so the IsSelected override can already reach its controls.
            this.Initialize();
            IsSelected = false;
            IsEditable = false;
            IsLocked = false;
        }

        /// <summary>
        /// Initializes the view; forces left-to-right flow on the title text.
        /// </summary>
        public virtual void Initialize()
        {
            // In the base class TitleTextBlock is never assigned, so it is null unless a subclass
            // overrides it.
            if (TitleTextBlock != null)
            {
                TitleTextBlock.FlowDirection = System.Windows.FlowDirection.LeftToRight;
            }
        }

        /// <summary>
        /// Resizes/resample the IVB to the given size.
        /// </summary>
        /// <param name="size">Size to resample to.</param>
        public virtual void Resize(Size size)
        {
            // The margins are kept out of the requested size. Example: a 100x80 size with a margin
            // of 4 on every side gives a 92x72 border.
            double horizontalMargin = MainBorder.Margin.Left + MainBorder.Margin.Right;
            double verticalMargin = MainBorder.Margin.Top + MainBorder.Margin.Bottom;
            this.Width = size.Width;
            this.Height = size.Height;

            MainBorder.Width = this.Width - horizontalMargin;
            MainBorder.Height = this.Height - verticalMargin;
        }

        public virtual void TouchDragOver()
        {
        }

        public virtual void TouchDragEnter()
        {
        }

        public virtual void TouchDragLeave()
        {
        }
    }
}
