/*
 * Copies a Dracoon SDK Node, with its permission set, into the UI-side DracoonNode and
 * DracoonPermissions classes, so that views and value converters work with plain settable
 * properties. FromDracoonSdkNode copies the listed fields one to one and calls
 * FromDracoonSdkPermissions for the nested permissions. It then replaces missing file, folder and
 * room counts with zero. Both mappers read members of their argument directly, so a null node or a
 * node with null Permissions raises a NullReferenceException.
 */
using Dracoon.Sdk.Model;
using System;

namespace MELNORIX.Ui.UiModels
{
    public class DracoonNodeMapper
    {

        /// <summary>
        /// Returns a new DracoonNode and leaves the SDK node as it was.
        /// </summary>
        public static DracoonNode FromDracoonSdkNode(Node sdkNode)
        {
            DracoonNode mappedNode = new DracoonNode
            {
                Id = sdkNode.Id,
                Type = sdkNode.Type,
                ParentId = sdkNode.ParentId,
                ParentPath = sdkNode.ParentPath,
                Name = sdkNode.Name,
                Extension = sdkNode.Extension,
                MediaType = sdkNode.MediaType,
                Size = sdkNode.Size,
                Quota = sdkNode.Quota,
                Classification = sdkNode.Classification,
                Notes = sdkNode.Notes,
                Hash = sdkNode.Hash,
                ExpireAt = sdkNode.ExpireAt,
                CreatedAt = sdkNode.CreatedAt,
                CreatedBy = sdkNode.CreatedBy,
                UpdatedAt = sdkNode.UpdatedAt,
                UpdatedBy = sdkNode.UpdatedBy,
                HasInheritPermissions = sdkNode.HasInheritPermissions,
                Permissions = FromDracoonSdkPermissions(sdkNode.Permissions),
                IsFavorite = sdkNode.IsFavorite,
                IsEncrypted = sdkNode.IsEncrypted,
                CountFiles = sdkNode.CountFiles,
                CountFolders = sdkNode.CountFolders,
                CountRooms = sdkNode.CountRooms,
                CountDeletedVersions = sdkNode.CountDeletedVersions,
                RecycleBinRetentionPeriod = sdkNode.RecycleBinRetentionPeriod,
                CountDownloadShares = sdkNode.CountDownloadShares,
                CountUploadShares = sdkNode.CountUploadShares,
                BranchVersion = sdkNode.BranchVersion
            };

            // Counts the SDK leaves unset become 0 instead of null. For example, a room with no
            // CountFiles value shows 0. Other nullable counts, such as CountDeletedVersions and
            // CountDownloadShares, keep null.
            if (sdkNode.CountFiles.HasValue)
                mappedNode.CountFiles = sdkNode.CountFiles.Value;
            else
                mappedNode.CountFiles = 0;

            if (sdkNode.CountFolders.HasValue)
                mappedNode.CountFolders = sdkNode.CountFolders.Value;
            else
                mappedNode.CountFolders = 0;

            if (sdkNode.CountRooms.HasValue)
                mappedNode.CountRooms = sdkNode.CountRooms.Value;
            else
                mappedNode.CountRooms = 0;

            return mappedNode;
        }

        /// <summary>
        /// Seven flags keep their names. The SDK's CanReadRecycleBin, CanRestoreRecycleBin and
        /// CanDeleteRecycleBin become ReadRecycleBin, RestoreRecycleBin and DeleteRecycleBin.
        /// </summary>
        public static DracoonPermissions FromDracoonSdkPermissions(NodePermissions sdkPermissions)
        {
            DracoonPermissions mappedPermissions = new DracoonPermissions
            {
                Manage = sdkPermissions.Manage,
                Read = sdkPermissions.Read,
                Create = sdkPermissions.Create,
                Change = sdkPermissions.Change,
                Delete = sdkPermissions.Delete,
                ManageDownloadShare = sdkPermissions.ManageDownloadShare,
                ManageUploadShare = sdkPermissions.ManageUploadShare,
                ReadRecycleBin = sdkPermissions.CanReadRecycleBin,
                RestoreRecycleBin = sdkPermissions.CanRestoreRecycleBin,
                DeleteRecycleBin = sdkPermissions.CanDeleteRecycleBin
            };

            return mappedPermissions;
        }
    }

    /// <summary>
    /// Mutable UI copy of a node. Most fields are nullable so that a value the server did not send
    /// stays distinct from false or zero.
    /// </summary>
    public class DracoonNode
    {
        public long Id { get; set; }
        public NodeType? Type { get; set; }
        public long? ParentId { get; set; }
        public string ParentPath { get; set; }
        public string Name { get; set; }
        public string Extension { get; set; }
        public string MediaType { get; set; }
        public long? Size { get; set; }
        public long? Quota { get; set; }
        public Classification? Classification { get; set; }
        public string Notes { get; set; }
        public string Hash { get; set; }
        public DateTime? ExpireAt { get; set; }
        public DateTime? CreatedAt { get; set; }
        public UserInfo CreatedBy { get; set; }
        public DateTime? UpdatedAt { get; set; }
        public UserInfo UpdatedBy { get; set; }
        public bool? HasInheritPermissions { get; set; }
        /// <summary>
        /// The node tree converter reads these flags directly, so nodes shown in the tree need a
        /// non-null permission set.
        /// </summary>
        public DracoonPermissions Permissions { get; set; }
        public bool? IsFavorite { get; set; }
        /// <summary>
        /// The node tree converter reads IsEncrypted.Value, which throws if no value is set.
        /// </summary>
        public bool? IsEncrypted { get; set; }
        public int? CountFiles { get; set; }
        public int? CountFolders { get; set; }
        public int? CountRooms { get; set; }
        public int? CountDeletedVersions { get; set; }
        public bool? HasRecycleBin { get; set; }
        public int? RecycleBinRetentionPeriod { get; set; }
        public int? CountDownloadShares { get; set; }
        public int? CountUploadShares { get; set; }
        public long? BranchVersion { get; set; }
    }
}
