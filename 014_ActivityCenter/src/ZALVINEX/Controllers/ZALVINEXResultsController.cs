/*
 * Turns a result set into touchable Item controls for display and forwards each item's sync
 * requests to listeners of SyncActivity. The thumbnail cache folder is created on construction.
 * SetResults rebuilds the item array before DisplayItems runs, and SetCurrent asks every item to
 * speed up its thumbnail download.
 */
using System;
using System.IO;
using System.Timers;

using ActivityCenter.Controls;
using ActivityCenter.Controllers;
using ActivityCenter.ZALVINEX.UI;
using mivaVel.Input;

namespace ActivityCenter.ZALVINEX.Controllers
{
    public class ZALVINEXResultsController : ResultsControllerBase
    {

        public delegate void SyncActivityEventHandler(object sender, DownloadPanel.SyncActivityEventArgs args);
      public event SyncActivityEventHandler SyncActivity;

        public ZALVINEXResultsController()
        {
                // CreateDirectory does nothing if the folder already exists, so constructing the
                // controller more than once is harmless.
                string thumbFolder = Item.ZALVINEXThumbnailCacheFolder;
                Directory.CreateDirectory(thumbFolder);
        }

        public override void SetResults(ResultsDataBase base_data)
        {
           base.SetResults(base_data);

           ResultsData results = base_data as ResultsData;
           m_resultItems = new ItemBase[results.results.Length];

            for (int i = 0; i < results.results.Length; i++)
            {
                Item item = new Item(results.results[i]);
                item.TouchDown += new TouchContactEventHandler(OnItemTouchDown);
                item.SyncActivity += OnItemSyncActivity;
                m_resultItems[i] = item;
            }

            DisplayItems();
        }

      public override void SetCurrent()
      {
         base.SetCurrent();

         // Walks the items from last to first, so the last item's boost is requested first.
         for (int i = m_resultItems.Length-1; i >=0; i--)
         {
            Item item = m_resultItems[i] as Item;
            item.BoostThumbnailDownload();
         }
      }


      private void OnItemSyncActivity(Object sender, DownloadPanel.SyncActivityEventArgs args)
      {
         // Passes the originating item as sender, not this controller.
         if(SyncActivity != null)
            SyncActivity(sender,args);
      }


        public System.Windows.Controls.Grid ContentGrid
        {
            get
            {
                return m_grid;
            }
        }
        

    }
}
