// Replacement for the client SDK's model types (Dracoon.Sdk.Model): the types, members and enum
// values the add-in uses, as plain data. The server's work is done in Store.cs and Client.cs.
using System;
using System.Collections.Generic;
using Dracoon.Sdk.Error;

namespace Dracoon.Sdk.Model
{
    public enum NodeType { Room, Folder, File }
    public enum Classification { PUBLIC = 1, INTERNAL = 2, CONFIDENTIAL = 3, STRICTLYCONFIDENTIAL = 4 }
    public enum UserType { NORMAL, DELETED, EXTERNAL, SYSTEM }
    public enum GroupMemberAcceptance { AUTOALLOW, USER }
    public enum ResolutionStrategy { AutoRename, Overwrite, Fail }
    public enum UserKeyPairAlgorithm { RSA2048, RSA4096 }
    public enum PasswordCharacterSetType { Lowercase, Uppercase, Numeric, Special }

    public class NodePermissions
    {
        public bool Manage { get; set; }
        public bool Read { get; set; }
        public bool Create { get; set; }
        public bool Change { get; set; }
        public bool Delete { get; set; }
        public bool ManageDownloadShare { get; set; }
        public bool ManageUploadShare { get; set; }
        public bool CanReadRecycleBin { get; set; }
        public bool CanRestoreRecycleBin { get; set; }
        public bool CanDeleteRecycleBin { get; set; }
    }

    public class UserInfo
    {
        public UserType UserType { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
    }

    public class Node
    {
        public long Id { get; set; }
        public NodeType Type { get; set; }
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
        public NodePermissions Permissions { get; set; }
        public bool? IsFavorite { get; set; }
        public bool? IsEncrypted { get; set; }
        public int? CountFiles { get; set; }
        public int? CountFolders { get; set; }
        public int? CountRooms { get; set; }
        public int? CountDeletedVersions { get; set; }
        public int? RecycleBinRetentionPeriod { get; set; }
        public int? CountDownloadShares { get; set; }
        public int? CountUploadShares { get; set; }
        public long? BranchVersion { get; set; }
    }

    public class NodeList : ItemList<Node> { }

    public class UserAccount
    {
        public long Id { get; set; }
        public long? HomeRoomId { get; set; }
        public string UserName { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Title { get; set; }
        public string Email { get; set; }
    }

    public class Attribute
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }

    public class AvatarInfo
    {
        public string AvatarUuid { get; set; }
        public bool IsCustomAvatar { get; set; }
    }

    public abstract class Share
    {
        public long ShareId { get; set; }
        public string Name { get; set; }
        public string AccessKey { get; set; }
        public string Notes { get; set; }
        public DateTime CreatedAt { get; set; }
        public DateTime? ExpireAt { get; set; }
        public bool IsProtected { get; set; }
    }

    public class DownloadShare : Share
    {
        public bool IsEncrypted { get; set; }
    }

    public class UploadShare : Share { }

    public class ItemList<T>
    {
        public List<T> Items { get; set; }
        public long Offset { get; set; }
        public long Limit { get; set; }
        public long Total { get; set; }
    }

    public class DownloadShareList : ItemList<DownloadShare> { }

    public class UploadShareList : ItemList<UploadShare> { }

    public class CreateDownloadShareRequest
    {
        public CreateDownloadShareRequest(long nodeId)
        {
            NodeId = nodeId;
        }

        public long NodeId { get; }
        public string Notes { get; set; }
        public bool NotifyCreator { get; set; }
        public DateTime? Expiration { get; set; }
        public int? MaxAllowedDownloads { get; set; }
        public string AccessPassword { get; set; }
        public string EncryptionPassword { get; set; }
        public List<string> SmsRecipients { get; set; }
    }

    public class CreateUploadShareRequest
    {
        public CreateUploadShareRequest(long targetNodeId, string name)
        {
            NodeId = targetNodeId;
            Name = name;
        }

        public long NodeId { get; }
        public string Name { get; }
        public string Notes { get; set; }
        public bool NotifyCreator { get; set; }
        public DateTime? Expiration { get; set; }
        public int? MaxAllowedUploads { get; set; }
        public bool ShowUploadedFiles { get; set; }
        public long? MaxAllowedTotalSizeOverAllUploadedFiles { get; set; }
        public string AccessPassword { get; set; }
        public List<string> SmsRecipients { get; set; }
    }

    public class CreateFolderRequest
    {
        public CreateFolderRequest(long parentId, string name, string notes = null)
        {
            ParentId = parentId;
            Name = name;
            Notes = notes;
        }

        public long ParentId { get; }
        public string Name { get; }
        public string Notes { get; }
    }

    public class CreateRoomRequest
    {
        /// <summary>
        /// Only name, parent and notes are kept; acceptance, retention period, quota, inheritance
        /// and admin ids are dropped, whereas the SDK's request carries them to the server.
        /// </summary>
        public CreateRoomRequest(string name, long? parentId = null, GroupMemberAcceptance? newGroupMemberAcceptance = null, string notes = null,
            int? recycleBinRetentionPeriod = null, long? quota = null, bool? hasInheritPermissions = null, List<long> adminUserIds = null)
        {
            Name = name;
            ParentId = parentId;
            Notes = notes;
        }

        public string Name { get; }
        public long? ParentId { get; }
        public string Notes { get; }
    }

    public class FileUploadRequest
    {
        public FileUploadRequest(long parentId, string name, Classification? classification = null, ResolutionStrategy resolutionStrategy = ResolutionStrategy.AutoRename,
            string notes = null, DateTime? expirationDate = null)
        {
            ParentId = parentId;
            Name = name;
            Classification = classification;
            ResolutionStrategy = resolutionStrategy;
            Notes = notes;
            ExpirationDate = expirationDate;
        }

        public long ParentId { get; }
        public string Name { get; }
        public Classification? Classification { get; }
        public ResolutionStrategy ResolutionStrategy { get; }
        public string Notes { get; }
        public DateTime? ExpirationDate { get; }
    }

    public interface IFileUploadCallback
    {
        void OnStarted(string actionId);
        void OnRunning(string actionId, long bytesSend, long bytesTotal);
        void OnFinished(string actionId, Node resultNode);
        void OnCanceled(string actionId);
        void OnFailed(string actionId, DracoonException exception);
    }

    public class ServerGeneralSettings
    {
        public bool SharePasswordSmsEnabled { get; set; }
        public bool CryptoEnabled { get; set; }
    }

    public class ServerDefaultSettings
    {
        public int DownloadShareDefaultExpirationPeriodInDays { get; set; }
        public int UploadShareDefaultExpirationPeriodInDays { get; set; }
        public int FileUploadDefaultExpirationPeriodInDays { get; set; }
    }

    public class ServerInfrastructureSettings { }

    public class PasswordCharacterSet
    {
        public PasswordCharacterSetType Type { get; set; }
    }

    public class CharacterPolicies
    {
        public List<PasswordCharacterSet> PredefinedCharacterSets { get; set; }
    }

    public abstract class PasswordPolicies
    {
        public int MinimumPasswordLength { get; set; }
        public CharacterPolicies CharacterPolicies { get; set; }
        public bool RejectOwnUserInfo { get; set; }
        public bool RejectKeyboardPatterns { get; set; }
    }

    public class PasswordSharePolicies : PasswordPolicies { }

    public class PasswordEncryptionPolicies : PasswordPolicies { }
}
