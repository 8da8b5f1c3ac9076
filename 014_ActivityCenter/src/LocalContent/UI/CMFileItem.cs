/*
 * Wraps a content pack entry as a browsable result item and supplies a paste item that moves the
 * pack into another folder. The constructor resolves where the thumbnail lives. PasteItem
 * snapshots the ID, parent, title and thumbnail so that BuildItemBase can recreate an equivalent
 * CMFileItem later.
 */
using ActivityCenter.Controls;
using ActivityCenter.LocalContent.Models;
using CM.TableData;
using mivaVel.Table.Utilities;
using System;
using System.Collections.Generic;
using System.IO;

namespace ActivityCenter.LocalContent.UI
{
	internal class CMFileItem : CMResultItem
	{
		public CMFileItem(CMActivityPackItem source) : base(source.ID, source.ParentFolderId, Type.TableContent, source.Title)
		{
			if (source.Thumbnail != String.Empty)
			{
				// A thumbnail whose second and third characters are ":\" (as in
				// "C:\pack\thumb.png") is used as an absolute path. Any other name is joined under
				// the archives directory and the pack's own folder.
				if (source.Thumbnail.Substring(1, 2) == @":\")
					ThumbnailSource = source.Thumbnail;
				else
				{
					string filename = Path.Combine(FileSystem.ArchivesDirectory, source.FileSystemFolder);
					filename = Path.Combine(filename, source.Thumbnail);
					ThumbnailSource = filename;
				}
			}
			else
				ThumbnailSource = kDefaultActivityPackIcon;
		}

		public override IPasteItem BuildPasteItem()
		{
			return new PasteItem(this);
		}

		public class PasteItem : IPasteItem
		{
			public PasteItem(CMFileItem source)
			{
				ID = source.ID;
				ParentID = source.ParentID;
				Title = source.TitleText;
				Thumbnail = source.ThumbnailSource;
			}
			#region IPasteItem Members

			public PasteHelper.ItemType Type
			{
				get { return PasteHelper.ItemType.CMFile; }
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

			/// <summary>
			/// Moving the pack in the content database is the whole paste. The folder dictionary is
			/// not consulted, and the unchanged ID is returned because the pack keeps its identity.
			/// </summary>
			public Guid PasteTo(Guid targetFolderId, Dictionary<string, Guid> folderDictionary)
			{
				ContentDatabaseManager.GetContentDatabase().MoveContentPack(ID, targetFolderId);
				return ID;
			}

			public string Title
			{
				get;
				private set;
			}

			public string Path
			{
				get { return String.Empty; }
			}

			private string Thumbnail
			{
				get;
				set;
			}

			public ItemBase BuildItemBase()
			{
				CMActivityPackItem item = new CMActivityPackItem(new ContentPackData { FolderId = ParentID, ID = ID, Title = Title, Thumbnail = Thumbnail });
				return new CMFileItem(item);
			}

			public bool RepresentsTheSame(ItemBase other)
			{
				CMFileItem otherItem = other as CMFileItem;

				if (otherItem == null)
					return false;

				return otherItem.ID == this.ID;
			}

			#endregion
		}
	}
}
