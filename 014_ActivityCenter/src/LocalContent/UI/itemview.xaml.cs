using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using mivaVel.Controls;
using mivaVel.Input;
using mivaVel.Table.Utilities;

namespace ActivityCenter.LocalContent.UI
{
    /// <summary>
    /// The item view for local content.
    /// Inheriting ItemViewBase base class so that this control can plug into the code base that uses ItemViewBase (ContentListView).
    /// </summary>
    public partial class ItemView : ActivityCenter.Controls.ItemViewBase
    {
        /// <summary>
        /// Triggers when the subject finished changing, and the control is not in editing mode.
        /// </summary>
        public event EventHandler<DataEventArgs<string>> ItemRenamed;

        /// <summary>
        /// Shown while a drag hovers over this tile, then TouchDragLeave puts the selection look
        /// back.
        /// </summary>
        private Brush mHighlightBackground = new SolidColorBrush(Registry.Colors.DropHighlight);

        private bool m_selected = false;

        /// <summary>
        /// Default constructor.
        /// </summary>
        public ItemView()
        {
            mTitleEdit.KeyDown += new KeyEventHandler(OnTitleTextBoxKeyDown);
            // The box only shows once StartRenaming is called, and every way out of editing hides
            // it again.
            mTitleEdit.Visibility = Visibility.Hidden; // Hide it or it gets focus from keyboard and blocks other touches.
            mTitleEdit.EditFinishedHandler += new EventHandler(OnTitleEditFinished);

            //add special touch down handler to detect rename
            TouchInputManager.AddTouchContactDownHandler(TitleTextBlock, OnTitleTextTouchDown);
            // The title text always lays out left to right, whatever flow direction the parent
            // has.
            TitleTextBlock.FlowDirection = FlowDirection.LeftToRight;


            // change the style of the gradient based on current registry value
            ((System.Windows.Media.LinearGradientBrush)this.mBorder.Resources["SelectedBackgroundBrush"]).GradientStops[0].Color = Registry.Colors.SelectedItemTop;
            ((System.Windows.Media.LinearGradientBrush)this.mBorder.Resources["SelectedBackgroundBrush"]).GradientStops[1].Color = Registry.Colors.SelectedItemBottom;

        }

        /// <summary>
        /// Common initialization for all new UI elements.  Call after the constructor.
        /// </summary>
        public override void Initialize()
        {
            // Order matters here: the base set-up runs first, then InitializeComponent builds the
            // named parts, and only then can IsLocked touch LockedIndicator.
            base.Initialize();
            InitializeComponent();
            IsLocked = false;
        }


        public override bool IsLocked
        {
            get
            {
                return base.IsLocked;
            }
            set
            {
                // The lock icon is Hidden, not Collapsed, when unlocked, so it still takes up its
                // layout space in the corner.
                base.IsLocked = value;
                if (value)
                    this.LockedIndicator.Visibility = Visibility.Visible;
                else
                    this.LockedIndicator.Visibility = Visibility.Hidden;
            }
        }


        /// <summary>
        /// MUST BE OVERRIDEN
        /// </summary>
        public override Border MainBorder
        {
            get { return mBorder; }
        }

        /// <summary>
        /// MUST BE OVERRIDEN
        /// </summary>
        public override System.Windows.Shapes.Rectangle ThumbnailFrame
        {
            get { return mThumbnailFrame; }
        }

        /// <summary>
        /// MUST BE OVERRIDEN
        /// </summary>
        public override System.Windows.Shapes.Rectangle ThumbnailBackdrop
        {
            get { return mThumbnailBackdrop; }
        }

        /// <summary>
        /// MUST BE OVERRIDEN
        /// </summary>
        public override Image ThumbnailImage
        {
            get { return mThumbnail; }
        }

        /// <summary>
        /// MUST BE OVERRIDEN
        /// </summary>
        public override TextBlock TitleTextBlock
        {
            get { return mTitleTextBlock; }
        }

        void OnTitleTextBoxKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                // Return commits the new title. Escape throws the typed text away and marks the
                // key handled so it goes no further.
                case Key.Return:
                    StopEditing();
                    break;
                case Key.Escape:
                    UndoTitleEdit();
                    e.Handled = true;
                    break;
            }
        }

        void OnTitleEditFinished(object sender, EventArgs e)
        {
            StopEditing();
        }

        void StopEditing()
        {
            // Any rejected title (blank, all whitespace or unchanged) goes through UndoTitleEdit,
            // so the box and the text block always come back in step.
            if (IsValidChange(mTitleEdit.Text, TitleTextBlock.Text))
            {
                TitleTextBlock.Text = mTitleEdit.Text;
                mTitleEdit.Visibility = Visibility.Hidden;
                TitleTextBlock.Visibility = Visibility.Visible;

                // Notify the subscriber if all the following conditions are satisfied:
                // 1. Subscriber exists;
                // 2. Subject was changed;
                // 3. Not cancled;
                if (ItemRenamed != null)
                    ItemRenamed(this, new DataEventArgs<string>(mTitleEdit.Text));
            }
            else
            {
                UndoTitleEdit();
            }
        }

        void UndoTitleEdit()
        {
            mTitleEdit.Text = TitleTextBlock.Text;
            mTitleEdit.Visibility = Visibility.Hidden;
            TitleTextBlock.Visibility = Visibility.Visible;
        }

        bool IsValidChange(string newTitle, string oldTitle)
        {
            // A title made only of whitespace counts as empty. For example "   " is rejected,
            // while " a " is kept as typed, untrimmed.
            if (newTitle.Trim() == string.Empty)
            {
                return false;
            }

            if (newTitle == oldTitle)
            {
                return false;
            }

            return true;
        }

        void OnTitleTextTouchDown(object sender, TouchContactEventArgs e)
        {
            // A touch on the title starts a rename only when the tile is both editable and already
            // selected, so the first touch selects and a later touch renames.
            if (IsEditable && IsSelected)
            {
                StartRenaming();
            }
        }

        /// <summary>
        /// MUST BE OVERRIDEN
        /// </summary>
        public override bool IsSelected
        {
            get
            {
                return m_selected;
            }
            set
            {
                m_selected = value;

                if (m_selected)
                {
                    // Selection sets both the border and the gradient background. Deselecting
                    // clears both back to transparent.
                    mBorder.BorderBrush = Brushes.CornflowerBlue;
                    mBorder.Background = (System.Windows.Media.Brush)this.mBorder.Resources["SelectedBackgroundBrush"];
                }
                else
                {
                    mBorder.BorderBrush = Brushes.Transparent;
                    mBorder.Background = Brushes.Transparent;
                }
            }
        }

        /// <summary>
        /// For drag and drop
        /// </summary>
        public override void TouchDragEnter()
        {
            base.TouchDragEnter();
            // This overwrites the selection background until TouchDragLeave runs.
            mBorder.Background = mHighlightBackground;
        }

        /// <summary>
        /// For drag and drop
        /// </summary>
        public override void TouchDragLeave()
        {
            base.TouchDragLeave();
            // Setting IsSelected to its own value runs the setter again, which redraws the border
            // and background for the current selection state.
            this.IsSelected = this.IsSelected;  // restore the highlight
        }

        /// <summary>
        /// Put subject into edit mode if it was editable.
        /// </summary>
        public void StartRenaming()
        {
            if (IsEditable)
            {
                // The box is seeded from the shown title, and SelectAll means the first keystroke
                // replaces the whole title.
                this.mTitleEdit.Text = this.TitleTextBlock.Text;
                TitleTextBlock.Visibility = Visibility.Hidden;
                mTitleEdit.Visibility = Visibility.Visible;
                mTitleEdit.SelectAll();
                mTitleEdit.Focus();
            }
        }
    }
}
