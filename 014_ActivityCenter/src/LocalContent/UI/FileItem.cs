/*
 * Represents a file found on a USB source as an item tile. The constructor shows a built-in
 * application or activity-pack icon depending on the file kind. Copying to a temporary file is an
 * overwriting File.Copy, and BuildPasteItem packages the title, source path and local copy path.
 * The nested PasteItem later adds that temporary copy to the content database under a folder
 * chosen by the source directory, and can rebuild an item or compare itself with one by path.
 */
using System;
using System.Collections.Generic;
using ActivityCenter.LocalContent;
using ActivityCenter.LocalContent.Models;
using mivaVel.Controls;
using mivaVel.Input;
using mivaVel.Table.Utilities;
using System.IO;
using ActivityCenter.Controls;

namespace ActivityCenter.LocalContent.UI
{
    /// <summary>
    /// This class is the concrete implementation of item behaviours.
    /// </summary>
    public class FileItem : USBResultItem
    {
        /// <summary>
        /// Argument order differs from ItemBase's constructor, with filename before title;
        /// USBResultItem swaps them back when calling its own base.
        /// </summary>
        public FileItem( ItemBase.Type type, String filename, string title )
            : base(new ItemView(), type, filename, title )
        {

            IsDoubleTapEnabled = true;

            // No thumbnail file is read here; only an icon marker is set.
            if ( FileSystem.IsTableApplicationFile( filename ) )
            {
                ThumbnailSource = kDefaultApplicationIcon;
            }
            else
            {
                ThumbnailSource = kDefaultActivityPackIcon;
            }
        }

        // Implementing interface
        protected override bool DoCopyToTmp( String targetFilename )
        {
            // USB -> TMP
            // try to copy the file 
            try
            {
                // Overwrite is true, so an existing file at the target is replaced; any exception
                // yields false, which the background copy turns into an empty LocalCopyFilename.
                System.IO.File.Copy( FileName, targetFilename, true );
                return true;
            }
            catch ( Exception )
            {
                // no can do
                return false;
            }
        }

        /// <summary>
        /// LocalCopyFilename is read at call time, so it is null while a copy runs and empty if the
        /// copy failed.
        /// </summary>
        public override IPasteItem BuildPasteItem()
        {
            // given a copy of the file from the USB stick, we need to copy it to the local content database.
            return new PasteItem( TitleText, FileName, LocalCopyFilename );
        }

        public class PasteItem : IPasteItem
        {
            public PasteItem( String title, String path, String localCopy )
            {
                Title = title;
                Path = path;
                TemporaryLocation = localCopy;
            }

            #region IPasteItem Members

            public PasteHelper.ItemType Type
            {
                get
                {
                    return ActivityCenter.LocalContent.Models.PasteHelper.ItemType.USBFile;
                }
            }

            /// <summary>
            /// Files from USB have no database identity, so both ID and ParentID are empty GUIDs.
            /// </summary>
            public Guid ID
            {
                get { return Guid.Empty; }
            }

            public Guid ParentID
            {
                get { return Guid.Empty; }
            }

            private string TemporaryLocation { get; set; }

            /// <summary>
            /// Looks up the source file's directory in folderDictionary; on a match the file goes
            /// to that mapped folder, otherwise to targetFolderId. For example, a file from a
            /// directory already mapped to folder G lands in G. The new entry is named after the
            /// source file name without its extension, and its id is returned.
            /// </summary>
            public Guid PasteTo( Guid targetFolderId, Dictionary<string, Guid> folderDictionary )
            {
                // move file from temp location to content database
                // determine folder based on ST-Media folder hierarchy

                string folder = System.IO.Path.GetDirectoryName( Path );
                Guid baseFolderId = targetFolderId;

                if ( folderDictionary.ContainsKey( folder ) )
                {
                    baseFolderId = folderDictionary[folder];
                }

                var newConentFile = ContentDatabaseManager.GetContentDatabase().AddTableContentFile(
                    TemporaryLocation,
                    Guid.Empty, // Copies into the pasteboard have no originating database id
                    String.Empty,
                    baseFolderId,
                    System.IO.Path.GetFileNameWithoutExtension( Path ) );

                return newConentFile;
            }

            #endregion


            #region IMovableItem Members

            public string Title { get; private set; }

            public string Path { get; private set; }
            #endregion
            #region IPictureItem Members

            /// <summary>
            /// Always rebuilds as TableContent, whatever type the original item had.
            /// </summary>
            public Controls.ItemBase BuildItemBase()
            {
                return new FileItem( Controls.ItemBase.Type.TableContent, Path, Title );
            }

            /// <summary>
            /// Matches only FileItem instances whose FileName equals this path exactly.
            /// </summary>
            public bool RepresentsTheSame( Controls.ItemBase other )
            {
                FileItem otherFileItem = other as FileItem;
                if ( otherFileItem == null )
                {
                    return false;
                }
                return otherFileItem.FileName == Path;
            }

            #endregion
        }
    }
}
