/*
 * Holds the list of items for one paste operation and answers two questions about it: whether any
 * item comes from USB, and how many items count as visible steps.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.Windows;
using ActivityCenter.Controls;
using ActivityCenter.DialogDomain;
using ActivityCenter.LocalContent.Models;
using CM;
using ItemBase = ActivityCenter.Controls.ItemBase;
using System.Dynamic;


namespace ActivityCenter.LocalContent.UI
{
    internal class PasteItemsData
    {
        public PasteItemsData()
        {
            Contents = new List<IPasteItem>();
        }

        public List<IPasteItem> Contents { get; private set; }

        public bool ContainsUSBItems()
        {
            foreach (var item in Contents)
            {
                // An empty list returns false.
                if (item.Type == PasteHelper.ItemType.USBFile ||
                    item.Type == PasteHelper.ItemType.USBFolderStructure)
                {
                    return true;
                }
            }

            return false;
        }

        public int VisibleStepsCount
        {
            get
            {
                var count = 0;
                foreach (var item in Contents)
                {
                    // Folder-structure items are not counted, so a folder with three content files
                    // produces four items but three steps. An empty list gives 0.
                    if (item.Type != PasteHelper.ItemType.USBFolderStructure)
                        ++count;
                }
                return count;
            }
        }
    }
}
