/*
 * Defines what a chooser control must do for the engine: take thumbnails and labels, expose its
 * visual element, show, hide and scale itself, and report a picked item by its index through
 * ItemSelected.
 */
using System;
using System.Windows;
using System.Windows.Media.Imaging;

namespace Notebook.Controls
{
	public abstract class ActivityChooserBase
	{
        public delegate void ItemSelectedHandler(object sender, int id);
        private ItemSelectedHandler ItemSelectedEventHandlerList;

        /// <summary>
        /// The explicit accessors keep all handlers in one combined delegate field, which
        /// OnItemSelected invokes.
        /// </summary>
        public event ItemSelectedHandler ItemSelected
        {
            add { ItemSelectedEventHandlerList = (ItemSelectedHandler)Delegate.Combine(ItemSelectedEventHandlerList, value); }
            remove { ItemSelectedEventHandlerList = (ItemSelectedHandler)Delegate.Remove(ItemSelectedEventHandlerList, value); }
        }

        /// <summary>
        /// Subclasses call this with the zero-based index of the chosen item; with no subscribers
        /// it does nothing.
        /// </summary>
        protected void OnItemSelected(int id)
        {
            if (ItemSelectedEventHandlerList != null)
                ItemSelectedEventHandlerList(this, id);
        }

		public abstract void SetData(BitmapImage[] images, string[] labels);
		public abstract void Hide();
		public abstract void Show();
		public abstract FrameworkElement Control { get; }
		public abstract void SetRecovery(Point point);
        public abstract void AdjustSize(Point backgroundSize);
	}
}
