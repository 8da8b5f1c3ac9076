/*
 * Declares the operations on the content library. Folders and content packs are addressed by Guid,
 * and lookups return the FolderData and ContentPackData objects of CM.TableData. CreateFolder and
 * both Add methods return a Guid.
 */
using System;
using System.Collections.Generic;
using CM.TableData;

namespace CM
{
    /// <summary>
    /// The content library: a folder tree under RootFolderId holding content packs.
    /// TableContent keeps it in its database; the shell reaches it through this interface.
    /// </summary>
    public interface ITableContent
    {
        Guid RootFolderId { get; }

        Guid CreateFolder(Guid parentId, string name);
        FolderData GetFolderData(Guid folderId);
        FolderData[] GetSubFolders(Guid folderId);
        void MoveFolder(Guid folderId, Guid targetFolderId);
        void RemoveFolder(Guid folderId);
        void RenameFolder(Guid folderId, string name);

        Guid AddExistingContentPack(string sourcePath, Guid ZalvinexGuid, string thumbnail, Guid targetFolderId);
        Guid AddTableContentFile(string sourcePath, Guid ZalvinexGuid, string thumbnail, Guid targetFolderId, string targetFolderName);
        ContentPackData[] GetContentPacks(Guid folderId);
        ContentPackData GetContentPackByZalvinexGuid(Guid zalvinexGuid);
        ContentPackData GetContentPackData(Guid contentPackId);
        void MoveContentPack(Guid contentPackId, Guid targetFolderId);
        void RemoveContentPack(Guid contentPackId, bool bDeleteFiles);
        void RenameContentPack(Guid contentPackId, string name);
        IEnumerable<ContentPackData> SearchForContentPack(Guid folderId, string name, bool bRecursive);
        string GetThumbnailPath(Guid contentPackId);
        bool RetrieveContentPack(Guid contentPackId, string targetPath);

        bool IsProtected(Guid itemId);
    }
}
