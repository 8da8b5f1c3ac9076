using System;
using System.IO;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.ComponentModel;

using mivaVel;
using mivaVel.Controls;
using CM;
using ActivityCenter.DialogUI;
using mivaVel.Resources;
using mivaVel.Table.Utilities;

namespace ActivityCenter.LocalContent.Models
{
    public class PasteHelper
    {
        public enum ItemType
        {
            USBFile = 0,
            USBFolder,
            CMFile,
            CMFolder,
            USBFolderStructure // fake folder with contents of multiple activity packs
        }

        private class PasteResults
        {
            public PasteResults(List<String> failedPacks, List<String> missingApps)
            {
                FailedPacks = failedPacks;
                MissingApps = missingApps;
            }

            public List<String> FailedPacks { get; private set; }

            public List<String> MissingApps { get; private set; }
        }

        /// <summary>
        /// Only PasteItemsData payloads are accepted; any other dragged data is rejected.
        /// </summary>
        public static bool CanDropHere(System.Windows.IDataObject obj, Guid targetFolderId, bool bDraggingFromOutside)
        {
            // valid drop target object is either multiple items, or single item
            if (obj.GetDataPresent(typeof(UI.PasteItemsData)))
            {
                return CanDropMultipleItems(obj, targetFolderId, bDraggingFromOutside);
            }
     
            // unsupported drop target object type
            return false;
        }

        /// <summary>
        /// Any one droppable item is enough to allow the drop; items that fail are handled at paste
        /// time.
        /// </summary>
        private static bool CanDropMultipleItems(System.Windows.IDataObject obj, Guid targetFolderId, bool bDraggingFromOutside)
        {
            UI.PasteItemsData multipleItems = obj.GetData(typeof(UI.PasteItemsData)) as UI.PasteItemsData;

            // Drop if at least one of the items in list can be dropped
            foreach (IPasteItem item in multipleItems.Contents)
            {
                if (CanDropSingleItem(item, targetFolderId, bDraggingFromOutside))
                {
                    return true;
                }
            }

            return false;
        }

        private static bool CanDropSingleItem(IPasteItem item, Guid targetFolderId, bool bDraggingFromOutside)
        {
            // CM items can be dropped anywhere that is not the same item and (not in the same parent if not dragging from outside)
            if (item.Type == PasteHelper.ItemType.CMFolder || item.Type == PasteHelper.ItemType.CMFile)
            {
                // A folder cannot be dropped into itself; deeper descendants are not checked here.
                if (item.Type == PasteHelper.ItemType.CMFolder && item.ID == targetFolderId)
                {
                    // trying to drop into itself
                    return false; // can't drop in this case
                }

                // Moving inside the table to the folder it already sits in does nothing, so it is
                // refused; drags from outside always get a new copy.
                if (item.ParentID == targetFolderId && !bDraggingFromOutside)
                {
                    // trying to drop into same folder 
                    return false; // can't drop in this case
                }

                return true;
            }
            else if (item.Type == PasteHelper.ItemType.USBFile)
            {
                return true;
            }
            else if (item.Type == PasteHelper.ItemType.USBFolderStructure)
            {
                // USBFolder is missing from this list, so a payload holding only USB folders
                // cannot be dropped.
                return true;
            }

            // unsupported drop target object type
            return false;
        }


        // returns true - if something has been pasted otherwise false
        public static bool PasteObject(System.Windows.IDataObject obj, Guid targetFolderId)
        {
            if (obj.GetDataPresent(typeof(UI.PasteItemsData)))
            {
                UI.PasteItemsData multipleItems = obj.GetData(typeof(UI.PasteItemsData)) as UI.PasteItemsData;

                return PasteMultipleItems(multipleItems, targetFolderId);
            }

            // unsupported paste target object type
            return false;
        }

        private static bool PasteMultipleItems(UI.PasteItemsData multipleItems, Guid targetFolderId)
        {
            // Runs in the background only when USB items carry progress steps; otherwise items
            // paste directly on the calling thread.
            if (multipleItems.ContainsUSBItems() && multipleItems.VisibleStepsCount > 0)
            {
                PasteItemsAsync(multipleItems, targetFolderId);

                return true;
            }
            else
            {   // work with items directly
                // Shared across all items so later items can map old asset IDs to new ones.
                Dictionary<string, Guid> assetIDPasteOperationMap = new Dictionary<string, Guid>();
                foreach (IPasteItem item in multipleItems.Contents)
                {
                    item.PasteTo(targetFolderId, assetIDPasteOperationMap);
                }
            }

            return true;
        }

        private static void PasteItemsAsync(UI.PasteItemsData multipleItems, Guid targetFolderId)
        {
            TableDialogBase dialog = new TableDialogBase();
            //Install and Open progress 
            InstallingAndOpeningProgress dialogContent = new InstallingAndOpeningProgress(multipleItems.VisibleStepsCount);
            // Closing is disabled so the user can stop only through the progress dialog's Cancel.
            dialog.IsCloseEnabled = false;
            dialog.SetContent(dialogContent);
            dialog.Show();

            // create paste (and cancel) task
            BackgroundWorker pasteJob = new BackgroundWorker();
            pasteJob.WorkerSupportsCancellation = true;

            // progressive paste
            pasteJob.DoWork += (o, e) =>
            {
                // Counts only progress steps, matching VisibleStepsCount passed to the progress
                // dialog.
                int itemNum = 0;
                
                // will contain list of packs that could not be pasted
                List<String> failedPacks = new List<string>();

                // will contain list of required but not installed activities
                List<string> missingApps = new List<string>();
                
                // will be used for mapping old asset ID's to new ones
                Dictionary<string, Guid> assetIDPasteOperationMap = new Dictionary<string, Guid>();

                foreach (IPasteItem item in multipleItems.Contents)
                {
                    // Cancellation is checked between items only, so the current item always
                    // finishes.
                    if (pasteJob.CancellationPending)
                    {  // abort paste process
                        break;
                    }

                    if (item.Type == PasteHelper.ItemType.USBFolder)
                    {   
                        Guid id = item.PasteTo(targetFolderId, assetIDPasteOperationMap);
                        // The folder's USB path maps to its new ID so the items inside it can find
                        // their parent. A repeated path would make Add throw and end the worker.
                        assetIDPasteOperationMap.Add(item.Path, id);
                    }
                    else
                    {
                        // Don't increment the progress bar for structure folders even if it's an 
                        // activity pack because they have already been included
                        if(item.Type != ItemType.USBFolderStructure)
                        {
                            ++itemNum;
                            // update dialog progress indicator
                            Utilities.SafeInvoke(() => { dialogContent.SetProgress(item.Title, itemNum); });
                        }

                        // Check if we're copying an activity pack
                        if (item.Type == ItemType.USBFile)
                        {
                            List<string> missingactivities;
                            bool canLoadContent = USBSyncModel.Instance.CheckForMissingApps(item.Path, out missingactivities);

                            // Pasted only when no required activities are missing; otherwise the
                            // pack is reported and skipped.
                            if (canLoadContent)
                            {
                                // there are no missing active tools so working the same way as earlier
                                item.PasteTo(targetFolderId, assetIDPasteOperationMap);  // paste pack normally
                            }
                            else
                            {   // pack has not been copied, notify user about reason (missing app)
                                failedPacks.Add(item.Title);
                            }

                            // collect all missing activities for report
                            foreach(string missingActivity in missingactivities)
                            {
                                if(!missingApps.Contains(missingActivity))
                                {
                                    missingApps.Add(missingActivity);
                                }
                            }
                        }
                        else
                        {
                            // something has been problematic during import -> add to report
                            if (item.PasteTo(targetFolderId, assetIDPasteOperationMap) == Guid.Empty)
                            {
                                failedPacks.Add(item.Title);
                            }
                        }
                    }
                }

                // Skipped if an item throws; the completed handler then sees the error and shows
                // no report.
                e.Result = new PasteResults(failedPacks, missingApps);
            };

            pasteJob.RunWorkerCompleted += (o, e) =>
            {
                dialog.Dismiss();
                pasteJob.Dispose();

                if (e.Error != null)
                {
                    return;
                }

                PasteResults results = e.Result as PasteResults;

                // Missing apps are shown first; that dialog then shows the failed packs when
                // closed, so the two reports appear one after the other.
                if (results.MissingApps.Count > 0)
                {
                    ShowMissingApps(results);
                    return;
                }

                // something failed
                if (results.FailedPacks.Count > 0)
                {
                    ShowFailedPacks(results.FailedPacks);
                }
            };

            // what to do if user closes the dialog with import cancel button
            dialog.DialogClosed += (o, e) =>
            {
                // Both closing the dialog and pressing Cancel only request a stop; the completed
                // handler still runs and reports.
                if (pasteJob.IsBusy)
                {
                    pasteJob.CancelAsync();
                }
            };

            dialogContent.Cancelled += (o, e) =>
            {
                if (pasteJob.IsBusy)
                {
                    pasteJob.CancelAsync();
                }
            };

            // start worker thread
            pasteJob.RunWorkerAsync();
        }

        private static void ShowMissingApps(PasteResults results)
        {
            // something failed
            TableDialogBase dialog = new TableDialogBase();
            InfoDlg content = new InfoDlg();
            content.Message.Text = ContentSyncModel.GetMissingApplicationsMessage(results.MissingApps);
            content.ClosePressed += (o, e) =>
            {
                dialog.Dismiss();

                // There were a couple of packs that were not copied over
                if (results.FailedPacks.Count > 0)
                {
                    ShowFailedPacks(results.FailedPacks);
                }
            };

            dialog.SetContent(content);
            dialog.Show();
        }

        private static void ShowFailedPacks(List<string> failedPacks)
        {
            // something failed
            TableDialogBase dialog = new TableDialogBase();
            InstallErrorsDlg content = new InstallErrorsDlg();
            content.FailedPacks = failedPacks;
            content.ClosePressed += (o, e) =>
            {
                dialog.Dismiss();
            };

            dialog.SetContent(content);
            dialog.Show();
        }

        // this is used to see if the table needs to check and see if there are any missing activities in the activity pack 
        // being copied from the USB to cm. If there are missing activities the activity pack will not be copied over and
        // the user will be notified. 
        public static bool DnDContainsUSBData(System.Windows.IDataObject obj)
        {
            // A null payload or a different data type returns false instead of throwing.
            UI.PasteItemsData multipleItems = obj.GetData(typeof(UI.PasteItemsData)) as UI.PasteItemsData;

            if (multipleItems == null)
            {
                return false;
            }

            return multipleItems.ContainsUSBItems();
        }
    }
}
