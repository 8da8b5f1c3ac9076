/*
 * Displays one search result as a card defined in XAML, and hands the layout's named elements to
 * the base view's overridable properties so shared code such as Resize and the title flow setup
 * works on them. The base constructor calls the overridden Initialize, which loads the XAML before
 * the base sets its startup flags. The element fields are therefore ready for the IsSelected
 * setter that call triggers and for this constructor's body. UpdateView fits the open button to
 * the item, and selection toggles the highlight.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using mivaVel.Resources;
using ActivityCenter.Controls;

namespace ActivityCenter.ZALVINEX.UI
{
    /// <summary>
    /// Interaction logic for ItemView.xaml
    /// </summary>
    public partial class ItemView : ItemViewBase
    {
        private bool m_selected;

        /// <summary>
        /// The layout is already loaded by the base constructor here; a zero-height type row keeps
        /// the item type line out of view until TypeRow is changed.
        /// </summary>
        public ItemView()
        {
            this.mOpenButton.Content = StringLibrary.Open;
            this.mItemTypeRow.Height = new GridLength(0);
        }

        public override void Initialize()
        {
            // Must precede base.Initialize, which would otherwise find a null title block and skip
            // its flow direction.
            this.InitializeComponent();
            base.Initialize();
        }

        public override Border MainBorder
        {
            get { return this.mBorder; }
        }

        public override System.Windows.Shapes.Rectangle ThumbnailFrame
        {
            get { return this.mThumbnailFrame; }
        }

        public override System.Windows.Shapes.Rectangle ThumbnailBackdrop
        {
            get { return this.mThumbnailBackdrop; }
        }

        public override Image ThumbnailImage
        {
            get { return this.mThumbnail; }
        }

        public override TextBlock TitleTextBlock
        {
            get { return this.mTitleTextBlock; }
        }

        public TextBlock TypeTextBlock
        {
            get { return this.mItemTypeTextBlock; }
        }

        public RowDefinition TypeRow
        {
            get { return this.mItemTypeRow; }
        }

		public override void UpdateView(ItemBase item)
        {
			// The install check uses the file name without extension, so Quiz.app is looked up as
			// Quiz; an installed app gets a disabled Installed button.
			if (item.ItemType == ItemBase.Type.TableApplication)
			{
				string appName = Path.GetFileNameWithoutExtension(item.FileName);
				bool installed = TableApplicationManager.Instance.IsInstalled(appName);
				if (installed)
				{
					this.mOpenButton.Content = StringLibrary.Installed;
					this.mOpenButton.IsEnabled = false;
				}
				else
				{
					this.mOpenButton.Content = StringLibrary.Install;
				}
			}

			this.mOpenButton.Click += item.OnItemOpenButtonClicked;
        }

        public override bool IsSelected
        {
            get
            {
                return this.m_selected;
            }
            set
            {
                this.m_selected = value;

                if (this.m_selected)
                {
                    this.mBorder.BorderBrush = System.Windows.Media.Brushes.CornflowerBlue;
                    this.mBorder.Background = (System.Windows.Media.Brush)this.mBorder.Resources["SelectedBackgroundBrush"];
                    this.mOpenButton.Visibility = Visibility.Visible;
                }
                else
                {
                    this.mBorder.BorderBrush = System.Windows.Media.Brushes.Transparent;
                    this.mBorder.Background = System.Windows.Media.Brushes.Transparent;
                    // Hidden, unlike Collapsed, keeps the button's layout space, so selecting a
                    // card doesn't shift its contents.
                    this.mOpenButton.Visibility = Visibility.Hidden;
                }
            }
        }

        public void SetButtonPanel(Panel panel)
        {
            // The replacement panel takes row 2 of the control grid, where the default panel was.
            this.mControlGrid.Children.Remove(this.mDefaultButtonPanel);
            this.mControlGrid.Children.Add(panel);
            Grid.SetRow(panel, 2);
        }
    }
}
