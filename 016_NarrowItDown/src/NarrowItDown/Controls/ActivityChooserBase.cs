/*
 * Abstract contract for an activity chooser: subclasses supply the visual Control, data loading
 * and visibility, and call OnItemSelected to raise ItemSelected with the chosen index.
 */
using System.Windows.Media.Imaging;
using System.Windows;

namespace NarrowItDown.Controls
{
    public abstract class ActivityChooserBase {

        public delegate void ItemSelectedHandler(object sender, int id); 
        public event ItemSelectedHandler ItemSelected;

        public abstract void SetData(BitmapImage[] images, string[] labels);
        public abstract void Hide();
        public abstract void Show();
        public abstract double Width();
        public abstract double Height();

        public abstract bool IsVisible{ get; }

        public abstract UIElement Control { get;}

        /// <summary>
        /// Does nothing when no handler is attached.
        /// </summary>
        protected void OnItemSelected(int id)
        {
            if (ItemSelected != null)
                ItemSelected(this, id);
        }
    }
}
