using System.Windows;
using System.Windows.Controls;
using ActivityCenter.Controllers;
using ActivityCenter.LocalContent.UI;
using ActivityCenter.Controls;
using mivaVel.Input;
using mivaVel.Table.Utilities;

namespace ActivityCenter.LocalContent.Controllers
{
    /// <summary>
    /// Results controller for the files and folders of a USB key.  Sets the grid dimensions
    /// and builds the file and folder items.
    /// </summary>
    public class USBKeyResultsController : ResultsControllerBase
    {
        /// <summary>
        /// The wider and shorter 5 by 3 or 4 by 3 grid gives 15 or 12 items per page.
        /// </summary>
        protected override int WidescreenColumns { get { return 5; } }
        protected override int StandardColumns { get { return 4; } }
        protected override int Rows { get { return 3; } }

        /// <summary>
        /// Sets the results on the screen.
        /// </summary>
        /// <param name="base_data" cref="ResultsData"></param>
        public override void SetResults(ResultsDataBase base_data)
        {
            // Remove the old list of items and the grid.
            base.SetResults(base_data);

            // This expects a ResultsData; any other type gives null, and the next line then
            // throws.
            ResultsData results = base_data as ResultsData;

            // Go through the results, making items for them.
            this.m_resultItems = new ItemBase[results.Results.Length];

            for (int i = 0; i < results.Results.Length; i++)
            {
                ItemBase item = BuildItem(results.Results[i]);

                // Add the item to the list.
                this.m_resultItems[i] = item;
            }

            DisplayItems();
        }

        /// <summary>
        /// Creates a result item from results data.
        /// </summary>
        /// <param name="resultsItem" cref="ItemInfo"></param>
        /// <returns></returns>
        private ItemBase BuildItem(ItemInfo resultsItem)
        {
            ItemBase thumbnail = null;

            // Check if it's a folder or a file.
            if (resultsItem.ItemType == ItemBase.Type.Folder ||
                resultsItem.ItemType == ItemBase.Type.SpecialFolder)
            {
                // Both plain folders and special folders get a FolderItem; every other type
                // becomes a FileItem.
                thumbnail = new FolderItem(resultsItem.ItemType, resultsItem.fileName, resultsItem.title);
            }
            else
            {
                thumbnail = new FileItem(resultsItem.ItemType, resultsItem.fileName, resultsItem.title);
            }

            // Set up double-tap event handler.
            thumbnail.DoubleTap += OnItemDoubleTap;

            // Add open button event handler.
            thumbnail.OpenButtonClicked += OnItemOpenButtonClicked;

            // Set up touch down event handler.
            thumbnail.TouchDown += OnItemTouchDown;

            // Gray out the element?
            thumbnail.IsGrayedOut = UI.Clipboard.Instance.ContainsItem(thumbnail.FileName);

            return thumbnail;
        }

    }


}
