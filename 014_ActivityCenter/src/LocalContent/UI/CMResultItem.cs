/*
 * Base result item for content database entries. It records the entry's ID and parent, locks
 * protected IDs against editing, and writes renames made in the view back to the database. Setting
 * a non-special thumbnail loads a cached "_fast.png" copy if one exists. Otherwise it starts a
 * background job that crops, scales and writes that copy, showing the default thumbnail until the
 * job completes and swaps the copy in.
 */
using ActivityCenter.Controls;
using ActivityCenter.LocalContent.Models;
using ActivityCenter.LocalContent.UI;
using CM;
using mivaVel.Extensions;
using mivaVel.Table.Utilities;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;

namespace ActivityCenter.LocalContent.UI
{
	public abstract class CMResultItem : ItemBase
	{
		public CMResultItem(Guid guid, Guid parentId, Type type, string title) : base(new ItemView(), type, title, String.Empty)
		{
			ID = guid;
			ParentID = parentId;

			List<Guid> protectedGuids = ContentDatabaseManager.GetProtectedItems();
			// Protected entries are locked, and since IsEditable is the inverse of IsLocked, they
			// cannot be edited in the view.
			m_view.IsLocked = protectedGuids.Contains(guid);
			m_view.IsEditable = (!m_view.IsLocked);

			ItemView contentView = m_view as ItemView;
			contentView.ItemRenamed += OnContentItemRenamed;
		}

		private void OnContentItemRenamed(object sender, DataEventArgs<string> e)
		{
			ITableContent db = ContentDatabaseManager.GetContentDatabase();

			// Only folders and content packs are renamed in the database; any other item type
			// leaves the view's rename unsaved.
			switch (ItemType)
			{
				case Type.Folder:
					{
						db.RenameFolder(ID, e.Data);
					}
					break;
				case Type.TableContent:
					{
						db.RenameContentPack(ID, e.Data);
					}
					break;
			}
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

		public override bool RepresentsTheSame(ItemBase another)
		{
			CMResultItem item = another as CMResultItem;
			return item != null && item.ID == ID;
		}

		public override string ThumbnailSource
		{
			set
			{
				if (IsSpecialIcon(value))
					base.ThumbnailSource = value;
				else
				{
					m_view.ThumbnailFrame.Visibility = System.Windows.Visibility.Visible;
					m_view.ThumbnailBackdrop.Visibility = System.Windows.Visibility.Visible;
					m_thumbnailFilename = String.Empty;

					LoadFastestThumbnail(value);
				}
			}
		}

		#region FAST LOAD THUMBNAIL

		/// <summary>
		/// Performs an asynchronous operation that generates "fast" thumbnails for custom content packs.
		/// </summary>
		/// <param name="file">Thumbnail file to generate</param>
		private void LoadFastestThumbnail(string file)
		{
			string fastFileNameBase = Path.GetFileNameWithoutExtension(file);
			string containingDir = Path.GetDirectoryName(file);
			// For "C:\packs\thumb.jpg" the fast copy is "C:\packs\thumb_fast.png", kept beside the
			// original.
			string fastFilePath = Path.Combine(containingDir, fastFileNameBase + "_fast.png");

			// Any exception while checking, loading or starting generation falls back to the
			// default thumbnail.
			try
			{
				if (File.Exists(fastFilePath))
				{
					LoadThumbnail(fastFilePath, true);
				}
				else
				{
					GenerateThumbnail(file, fastFilePath);
				}
			}
			catch (Exception e)
			{
				LoadDefaultThumbnail();
			}
		}

		/// <summary>
		/// Performs an asynchronous operation to generate the thumbnail for custom content.
		/// </summary>
		/// <param name="file">The original, full-size thumbnail.</param>
		/// <param name="fastfile">The fast thumbnail to write.</param>
		private void GenerateThumbnail(string file, string fastfile)
		{
			BackgroundWorker backgroundWorker = new BackgroundWorker();
			backgroundWorker.DoWork += new DoWorkEventHandler(
			delegate(object o, DoWorkEventArgs e)
			{
				System.Action loadDefaultThumbnail = null;
				try
				{
					using (Bitmap bitmap = new Bitmap(file))
					{
						BitmapSource toolkitThumbnail = bitmap.BuildBitmapSource();
						var cropRect = Utilities.GetCropRectForIncorrectToolkitThumbnailAlpha(toolkitThumbnail);
						var croppedBitmapSource = new CroppedBitmap(toolkitThumbnail, cropRect);
						// Oversized crops are scaled to height 133 keeping the aspect ratio. For
						// example, a 266x200 crop gives a ratio of 1.33 and becomes 176x133, since
						// (int)176.89 is 176.
						if (cropRect.Width > 133 || cropRect.Height > 133)
						{
							var ratio = (double)cropRect.Width / (double)cropRect.Height;
							var height = 133;
							var width = (int)(133 * ratio);
							var resized = croppedBitmapSource.Resize(width, height);
							resized.SaveAsPNG(fastfile, new PngBitmapEncoder());
						}
						else
						{
							croppedBitmapSource.SaveAsPNG(fastfile, new PngBitmapEncoder());
						}

					}
				}
				catch (Exception fail)
				{
					// Failures are caught inside the worker, and the default thumbnail is
					// requested through Utilities.SafeInvoke rather than being set directly from
					// the background thread.
					if (loadDefaultThumbnail == null)
						loadDefaultThumbnail = () => LoadDefaultThumbnail();

					Utilities.SafeInvoke(loadDefaultThumbnail);
				}
			});
			backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(
			delegate(object s, RunWorkerCompletedEventArgs e)
			{
				// The frame, backdrop and cached filename are reset the same way the
				// ThumbnailSource setter does before the new fast copy loads.
				if (!e.Cancelled && e.Error == null)
				{
					m_view.ThumbnailFrame.Visibility = System.Windows.Visibility.Visible;
					m_view.ThumbnailBackdrop.Visibility = System.Windows.Visibility.Visible;
					m_thumbnailFilename = String.Empty;
					LoadThumbnail(fastfile, true);
				}
			});
			backgroundWorker.RunWorkerAsync();

			// This runs right after the worker starts, so the default thumbnail shows while the
			// fast copy is generated.
			LoadDefaultThumbnail();
		}
		#endregion
	}
}
