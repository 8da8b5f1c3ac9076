/*
 * Shows a content-database folder as a list item that other items can be dragged onto. It
 * registers with TouchInputManager as a drop target only while AcceptDrop is wanted and the item
 * is not grayed out, and IsGrayedOut keeps that wish so it can be restored later. Each drag
 * handler turns away drags from a USBKeyContentTab and data that PasteHelper.CanDropHere refuses
 * for this folder's ID. Accepted drops are passed to PasteHelper.PasteObject. The nested PasteItem
 * records the folder's ID, parent and title so it can later move the folder or rebuild the item.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using ActivityCenter.Controls;
using ActivityCenter.LocalContent.Models;
using CM.TableData;
using mivaVel.Input;
using mivaVel.Input.DragAndDrop;
using DragEventArgs = mivaVel.Input.DragAndDrop.DragEventArgs;

namespace ActivityCenter.LocalContent.UI
{
    /// <summary>
    /// An item that represents a Folder in the CM Database
    /// </summary>
    class CMFolderItem : CMResultItem, IDropTarget
    {
        /// <summary>
        /// The wanted drop state, kept apart from the actual registration so that graying out can
        /// remove the registration without losing the wish.
        /// </summary>
        private bool m_ShouldAcceptDrop;

        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="source">The data to pull from</param>
        public CMFolderItem(Models.CMFolderItem source)
            : base(source.ID, source.ParentFolderId, Type.Folder, source.Title)
        {
            ThumbnailSource = kSpecialPathToFolderIcon;
            // The item starts unregistered and does not want drops until a caller sets AcceptDrop
            // to true.
            AcceptDrop = false;
        }

        /// <summary>
        /// Accept objects being dragged onto this item.
        /// This item will be considered a drop target if this value
        /// is true and it's not gray'd out.
        /// (i.e. it will accept a drop if IsGrayedOut is false, but
        /// shouldn't accept a drop in IsGrayedOut is true )
        /// </summary>
        public bool AcceptDrop
        {
            set
            {
                m_ShouldAcceptDrop = value;
                // Registration needs both conditions. For example, with the item grayed out,
                // setting true stores the flag but only calls RemoveDropTarget.
                if (m_ShouldAcceptDrop && !IsGrayedOut)
                {
                    TouchInputManager.AddDropTarget(this);
                }
                else
                {
                    TouchInputManager.RemoveDropTarget(this);
                }
            }
        }

        /// <summary>
        /// Gets/Sets that this is gray'd out
        /// </summary>
        public override bool IsGrayedOut
        {
            get
            {
                return base.IsGrayedOut;
            }
            set
            {
                // The base value is set first because the AcceptDrop setter reads IsGrayedOut.
                // When un-graying, AcceptDrop = true must already see false, or it would not add
                // the drop target.
                base.IsGrayedOut = value;

                // Example: AcceptDrop was true. Graying out unregisters the item but puts the flag
                // back to true. Un-graying then sees the flag and registers the item again.
                if (value)
                {
                    // Rememeber the state
                    bool acceptDrop = m_ShouldAcceptDrop;
                    // To make sure it stop accepting drops anyway
                    AcceptDrop = false;
                    // Restore the state in case we want to get back to enabled
                    m_ShouldAcceptDrop = acceptDrop;
                }
                else
                {
                    if (m_ShouldAcceptDrop)
                    {
                        AcceptDrop = true;
                    }
                }
            }
        }


        public void TouchPreviewDrag(object sender, DragEventArgs e)
        {
            // Claims every preview drag for this item, with no check on the source or data.
            e.Handled = true;
            e.Handler = this;
        }

        public void TouchDragOver(object sender, DragEventArgs e)
        {
            // The drop indicator is set only for drags this folder accepts, but the event is
            // marked handled in every case.
            if (!(e.DropSource is USBKeyContentTab)
                && PasteHelper.CanDropHere(e.Data, ID, true))
            {
                if (PasteHelper.DnDContainsUSBData(e.Data))
                {
                    e.Indicator = DragAndDropData.IndicatorMode.Plus;
                }
                else
                {
                    e.Indicator = DragAndDropData.IndicatorMode.Plus;
                }
            }
            e.Handled = true;
            e.Handler = this;
        }

        public void TouchDragEnter(object sender, DragEventArgs e)
        {
            // A refused drag returns without marking the event handled and without changing the
            // view's hover state.
            if ((e.DropSource is USBKeyContentTab)
                || !PasteHelper.CanDropHere(e.Data, ID, true))
            {
                return;
            }

            // Paired with TouchDragLeave below, which runs under the same conditions, so the view
            // gets an enter and a leave for the same drags.
            m_view.TouchDragEnter();

            e.Handled = true;
            e.Handler = this;
        }

        public void TouchDragLeave(object sender, DragEventArgs e)
        {
            if ((e.DropSource is USBKeyContentTab)
                || !PasteHelper.CanDropHere(e.Data, ID, true))
            {
                return;
            }

            m_view.TouchDragLeave();

            e.Handled = true;
            e.Handler = this;
        }

        public void TouchDrop(object sender, DragEventArgs e)
        {
            if ((e.DropSource is USBKeyContentTab)
                || !PasteHelper.CanDropHere(e.Data, ID, true))
            {
                // A refused drop is still claimed by this item but is marked not accepted.
                e.Handled = true;
                e.Handler = this;
                e.IsDropAccepted = false;
                return;
            }

            e.Handled = true;
            e.Handler = this;
            // The hover state is cleared before pasting because a drop does not fire a drag-leave
            // on this item.
            m_view.TouchDragLeave();
            // Whether the drop is accepted depends on whether PasteHelper managed to paste the
            // data into this folder's ID.
            e.IsDropAccepted = PasteHelper.PasteObject(e.Data, ID);
        }

        public override IPasteItem BuildPasteItem()
        {
            return new PasteItem(this);
        }

        public class PasteItem : IPasteItem
        {
            public PasteItem(CMFolderItem source)
            {
                // Values are copied when the paste item is built, so later changes to the source
                // item do not reach it.
                ID = source.ID;
                ParentID = source.ParentID;
                Title = source.TitleText;
            }

            public PasteHelper.ItemType Type
            {
                get { return PasteHelper.ItemType.CMFolder; }
            }

            public Guid ID
            {
                get;
                private set;
            }

            public Guid ParentID
            {
                get;
                private set;
            }

            public Guid PasteTo(Guid targetFolderId, Dictionary<string, Guid> folderDictionary)
            {
                // Moves the folder itself under the target in the content database and returns its
                // own unchanged ID. The folder dictionary is not consulted.
                ContentDatabaseManager.GetContentDatabase().MoveFolder(ID, targetFolderId);
                return ID;
            }

            public string Title
            {
                get;
                private set;
            }

            public string Path
            {
                get
                {
                    // A database folder has no file-system path here.
                    return string.Empty;
                }
            }

            public ItemBase BuildItemBase()
            {
                // Rebuilds a display item from the stored ID, parent and title through a fresh
                // FolderData and model.
                return new CMFolderItem(new ActivityCenter.LocalContent.Models.CMFolderItem(new FolderData() { ID = ID, ParentId = ParentID, Title = Title }));
            }

            public bool RepresentsTheSame(ItemBase other)
            {
                CMFolderItem otherAs = other as CMFolderItem;
                if (otherAs == null)
                {
                    return false;
                }
                // Matches by database ID alone, so an item with a new title but the same ID still
                // counts as the same.
                return otherAs.ID == ID; 
            }
        }
    }
}
