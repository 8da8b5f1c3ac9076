/*
 * Supplies a fixed grid shape to the results controller base class (5 columns on widescreen, 4 on
 * standard, 3 rows) and turns local-content results into UI items. SetResults first lets the base
 * class take the data. It then builds one item per result, in the same order, wires each item's
 * double-tap, touch-down and open-button events to the controller's handlers, and displays them.
 */
using ActivityCenter.Controllers;
using ActivityCenter.Controls;
using ActivityCenter.LocalContent.Models;
using ActivityCenter.LocalContent.UI;
using mivaVel.Input;


namespace ActivityCenter.LocalContent.Controllers
{
    internal class CMResultsController : ResultsControllerBase
    {
        protected override int WidescreenColumns
        {
            get { return 5; }
        }

        protected override int StandardColumns
        {
            get { return 4; }
        }

        protected override int Rows
        {
            get { return 3; }
        }

        public override void SetResults(ResultsDataBase base_data)
        {
            base.SetResults(base_data);

            // Callers must pass a CMResultsData; any other type leaves results null here.
            CMResultsData results = base_data as CMResultsData; 
            m_resultItems = new ItemBase[results.m_Results.Length];
            for (int index = 0; index < m_resultItems.Length; index++)
            {
                CMResultItem item = BuildItem(results.m_Results[index]);

                m_resultItems[index] = item;
            }

            DisplayItems();
        }

        private CMResultItem BuildItem(CMResultsItem resultsItem)
        {
            CMResultItem item = null;
            // Folder models get a folder UI item that accepts drops; every other model is cast to
            // an activity pack and wrapped in a file item.
            if (resultsItem is Models.CMFolderItem)
            {
                item = new UI.CMFolderItem(resultsItem as Models.CMFolderItem) { AcceptDrop = true };
            }
            else
            {
                item = new CMFileItem(resultsItem as CMActivityPackItem);
            }

            item.DoubleTap += new ItemBase.ItemCommandEventHandler(OnItemDoubleTap);
            item.TouchDown += new TouchContactEventHandler(OnItemTouchDown);
            item.OpenButtonClicked += new ActivityCenter.Controls.ItemBase.ItemCommandEventHandler(OnItemOpenButtonClicked);
            // Items whose ID is already on the clipboard are shown grayed out.
            item.IsGrayedOut = UI.Clipboard.Instance.ContainsItem(resultsItem.ID);

            return item;
        }

    }
}
