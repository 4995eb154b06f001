/*
 * Describes one item that is to be turned into a server upload or share, in a form that Json.NET
 * can store and reload. DracoonConversionItemProperties carries the conversion type, display name,
 * identifier and optional share settings. Runtime-only data such as file size, existing shares,
 * the Outlook attachment and SMS numbers is marked JsonIgnore, so it does not survive a round
 * trip. DracoonShareSetting fills itself from the current registry groups for the type it is built
 * for. When serialized, it writes most share-only fields just for upload shares. Clone gives a
 * member-by-member copy of those settings.
 */
namespace MELNORIX.Classes.OutlookHandling
{
    using MELNORIX.Classes.OaiConfiguration;
    using MELNORIX.Classes.Utils;
    using Dracoon.Sdk.Model;
    using Microsoft.Office.Interop.Outlook;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Runtime.Serialization;

    public class DracoonConversionItemProperties
    {
        /// <summary>
        /// StringEnumConverter writes the type by name, for example "ULShare", not by number. So
        /// reordering the members does not change stored JSON, but renaming one does.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public enum ConversionType
        {
            ULOnly,
            DLShareWithUpload,
            DLShare,
            ULShare,
            MailBodyCrypto,
            ExistingShare
        }

        [JsonProperty("conversionType")]
        public ConversionType Type { get; set; }
        [JsonProperty("displayName")]
        public string DisplayName { get; set; }
        /// <summary>
        /// The property is left out when null, so items without a local file omit it.
        /// </summary>
        [JsonProperty("localFilePath", NullValueHandling = NullValueHandling.Ignore)]
        public string LocalFilePath { get; set; }
        [JsonProperty("shareSettings", NullValueHandling = NullValueHandling.Ignore)]
        public DracoonShareSetting ShareSettings { get; set;  }
        [JsonProperty("identifier")]
        public string Identifier { get; set; }
        /// <summary>
        /// The size is not serialized, so after deserialization it is 0 until set again.
        /// </summary>
        [DefaultValue(0)]
        [JsonIgnore]
        public long FileSize { get; set; }
        [JsonIgnore]
        public DownloadShare ExistingDLShare { get; set; }
        [JsonIgnore]
        public UploadShare ExistingULShare { get; set; }
        [JsonIgnore]
        public Attachment AttachmentUpload { get; set; }
        [JsonIgnore]
        public List<string> SMSNumbers { get; set; }


        /// <summary>
        /// This parameterless constructor lets Json.NET create instances when deserializing; the
        /// properties are then filled from the JSON.
        /// </summary>
        public DracoonConversionItemProperties()
        {
        }

        public DracoonConversionItemProperties(ConversionType type, string displayName, DracoonShareSetting shareSettings)
        {
            Type = type;
            DisplayName = displayName;
            ShareSettings = shareSettings;
        }

        /// <summary>
        /// Leaves ShareSettings null, as for types that carry no share data.
        /// </summary>
        public DracoonConversionItemProperties(ConversionType type, string displayName)
        {
            Type = type;
            DisplayName = displayName;
        }

        /// <summary>
        /// Json.NET calls this before writing. Clearing ShareSettings for DLShareWithUpload and
        /// ULOnly, together with NullValueHandling.Ignore, drops the shareSettings property for
        /// those types. The change is made on the live object, so the settings stay null in memory
        /// after serializing.
        /// </summary>
        [OnSerializing]
        private void OnSerializingMethod(StreamingContext context)
        {
            if(Type == ConversionType.DLShareWithUpload || Type == ConversionType.ULOnly)
            {
                ShareSettings = null;
            }
        }

    }

    /// <summary>
    /// Share options stored per item. Members with a ShouldSerialize method follow Json.NET's
    /// convention: the property is written only when that method returns true, which here means
    /// ULShare (and also DLShare for ExpirationDate). The other members are written for every type.
    /// </summary>
    [Serializable]
    public class DracoonShareSetting
    {

        // either the encrypted download password or use default = true
        public bool UseDownloadPassword { get; set; }
        /// <summary>
        /// For every other type, UseDownloadPassword is left out of the JSON and comes back false
        /// after deserializing.
        /// </summary>
        public bool ShouldSerializeUseDownloadPassword()
        {
            return ConfigType == DracoonConversionItemProperties.ConversionType.ULShare;
        }
        /// <summary>
        /// Holds the last password already DPAPI-encrypted by the constructor, so the plain
        /// password is not kept in this object.
        /// </summary>
        public string EncryptedDownloadPw { get; set; }
        public bool ShouldSerializeEncryptedDownloadPw()
        {
            return ConfigType == DracoonConversionItemProperties.ConversionType.ULShare;
        }
        /// <summary>
        /// Written for every type. It is set to the public classification for DLShare,
        /// DLShareWithUpload, ULOnly and MailBodyCrypto, and left 0 otherwise.
        /// </summary>
        public int Classification { get; set;  }
        [JsonProperty("expires", NullValueHandling = NullValueHandling.Ignore)]
        public bool Expires { get; set; }
        /// <summary>
        /// Stays null when expiry is off, because the constructor sets it only when Expires is
        /// true.
        /// </summary>
        [JsonProperty("expirationDate", NullValueHandling = NullValueHandling.Ignore)]
        public DateTime? ExpirationDate { get; set; }
        /// <summary>
        /// Download shares keep their date too, or it would be rebuilt from the registry on read.
        /// </summary>
        public bool ShouldSerializeExpirationDate()
        {
            return ConfigType == DracoonConversionItemProperties.ConversionType.ULShare || ConfigType == DracoonConversionItemProperties.ConversionType.DLShare;
        }
        public bool DeleteAfterExpiration { get; set; }
        public bool ShouldSerializeDeleteAfterExpiration()
        {
            return ConfigType == DracoonConversionItemProperties.ConversionType.ULShare;
        }
        public bool LimitDownload { get; set; }
        public bool ShouldSerializeLimitDownload()
        {
            return ConfigType == DracoonConversionItemProperties.ConversionType.ULShare;
        }
        public int LimitDownladToCount { get; set; }
        public bool ShouldSerializeLimitDownladToCount()
        {
            return ConfigType == DracoonConversionItemProperties.ConversionType.ULShare;
        }
        public bool InformCreatorViaMail { get; set; }
        public bool ShouldSerializeInformCreatorViaMail()
        {
            return ConfigType == DracoonConversionItemProperties.ConversionType.ULShare;
        }
        public bool ShowUploadedFiles { get; set; }
        public bool ShouldSerializeShowUploadedFiles()
        {
            return ConfigType == DracoonConversionItemProperties.ConversionType.ULShare;
        }
        public bool LimitUploadedFilesSizeEnabled { get; set; }
        public bool ShouldSerializeLimitUploadedFilesSizeEnabled()
        {
            return ConfigType == DracoonConversionItemProperties.ConversionType.ULShare;
        }
        public long LimitUploadedFilesSize { get; set; }
        public bool ShouldSerializeLimitUploadedFilesSize()
        {
            return ConfigType == DracoonConversionItemProperties.ConversionType.ULShare;
        }
        public string ShareNotes { get; set; }
        public bool ShouldSerializeShareNotes()
        {
            return ConfigType == DracoonConversionItemProperties.ConversionType.ULShare;
        }

        [JsonProperty("nodeId", NullValueHandling = NullValueHandling.Ignore)]
        public long NodeId { get; set; }
        [JsonProperty("nodePath", NullValueHandling = NullValueHandling.Ignore)]

        public string NodePath { get; set; }
        [JsonProperty("nodeIsEncrypted", NullValueHandling = NullValueHandling.Ignore)]

        public bool NodeIsEncrypted { get; set; }
        /// <summary>
        /// Drives every ShouldSerialize method above. As a plain public property it is serialized
        /// as well, so a reloaded object keeps the same filtering.
        /// </summary>
        public DracoonConversionItemProperties.ConversionType ConfigType { get; set; }

        /// <summary>
        /// Builds settings for configType from the current registry groups. ExistingShare matches
        /// no branch, so for it only ConfigType is set. Each registry group is fetched through the
        /// handler on Globals.ThisAddIn.RegistrySettings, which creates and saves the group on
        /// first use.
        /// </summary>
        public DracoonShareSetting(DracoonConversionItemProperties.ConversionType configType = DracoonConversionItemProperties.ConversionType.DLShareWithUpload)
        {
            ConfigType = configType;
            if (configType == DracoonConversionItemProperties.ConversionType.DLShare ||
                configType == DracoonConversionItemProperties.ConversionType.DLShareWithUpload)
            {
                // Download shares, with or without upload, use the download-share group's upload
                // target.
                NodeId = Globals.ThisAddIn.RegistrySettings.GetDLShareSettings().CurrentUploadTargetId.SettingValue;
                NodePath = Globals.ThisAddIn.RegistrySettings.GetDLShareSettings().CurrentUploadTargetPath.SettingValue;
                NodeIsEncrypted = Globals.ThisAddIn.RegistrySettings.GetDLShareSettings().CurrentUploadTargetIsEncrypted.SettingValue;
                UseDownloadPassword = Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().UseStandardPassword.SettingValue;
                EncryptedDownloadPw = DPAPIUtils.Encrypt(Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().LastPassword.SettingValue);
                Expires = Globals.ThisAddIn.RegistrySettings.GetDLShareSettings().ExpirationEnabled.SettingValue;
                // Deletion after expiry is kept only when the share expires at all.
                DeleteAfterExpiration = Expires && Globals.ThisAddIn.RegistrySettings.GetDLShareSettings().FileDeletionAfterShareExpiresEnabled.SettingValue;
                if (Expires)
                {
                    // Expiry is counted from the current local time; for example, 7 days at 10:00
                    // on a Monday gives 10:00 on the following Monday.
                    ExpirationDate = DateTime.Now.AddDays(Globals.ThisAddIn.RegistrySettings.GetDLShareSettings().LastExpirationAfter.SettingValue);
                }
                LimitDownload = Globals.ThisAddIn.RegistrySettings.GetDLShareSettings().DownUploadLimitEnabled.SettingValue;
                LimitDownladToCount = Globals.ThisAddIn.RegistrySettings.GetDLShareSettings().LastDownUploadLimit.SettingValue;
                InformCreatorViaMail = Globals.ThisAddIn.RegistrySettings.GetDLShareSettings().InformCreatorViaMailEnabled.SettingValue;
                Classification = (int)RegistryClassification.Public;
            } else if (configType == DracoonConversionItemProperties.ConversionType.ULOnly)
            {
                // Upload-only items take their target and expiry from the upload group and set no
                // password or download limit.
                NodeId = Globals.ThisAddIn.RegistrySettings.GetULSettings().CurrentUploadTargetId.SettingValue;
                NodePath = Globals.ThisAddIn.RegistrySettings.GetULSettings().CurrentUploadTargetPath.SettingValue;
                NodeIsEncrypted = Globals.ThisAddIn.RegistrySettings.GetULSettings().CurrentUploadTargetIsEncrypted.SettingValue;
                Expires = Globals.ThisAddIn.RegistrySettings.GetULSettings().ExpirationEnabled.SettingValue;
                if (Expires)
                {
                    ExpirationDate = DateTime.Now.AddDays(Globals.ThisAddIn.RegistrySettings.GetULSettings().LastExpirationAfter.SettingValue);
                    // An expiring upload always deletes its files on expiry; this is not read from
                    // the registry.
                    DeleteAfterExpiration = true;
                }
                Classification = (int)RegistryClassification.Public;
            } else if (configType == DracoonConversionItemProperties.ConversionType.MailBodyCrypto)
            {
                NodeId = Globals.ThisAddIn.RegistrySettings.GetEmailBodyCryptoSettings().UploadTargetId.SettingValue;
                NodePath = Globals.ThisAddIn.RegistrySettings.GetEmailBodyCryptoSettings().UploadTargetPath.SettingValue;
                NodeIsEncrypted = Globals.ThisAddIn.RegistrySettings.GetEmailBodyCryptoSettings().UploadTargetIsEncrypted.SettingValue;
                UseDownloadPassword = Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().UseStandardPassword.SettingValue;
                EncryptedDownloadPw = DPAPIUtils.Encrypt(Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().LastPassword.SettingValue);
                Expires = Globals.ThisAddIn.RegistrySettings.GetEmailBodyCryptoSettings().ExpirationEnabled.SettingValue;
                // Unlike the download-share branch, deletion is taken from the registry whatever
                // the value of Expires.
                DeleteAfterExpiration = Globals.ThisAddIn.RegistrySettings.GetEmailBodyCryptoSettings().FileDeletionAfterShareExpiresEnabled.SettingValue;
                if (Expires)
                {
                    // Mail-body expiry uses its own group's Expiration entry, which
                    // UpdateServerDefaultSettingsIfRequired may have set from the server's
                    // download-share default.
                    ExpirationDate = DateTime.Now.AddDays(Globals.ThisAddIn.RegistrySettings.GetEmailBodyCryptoSettings().Expiration.SettingValue);
                }
                LimitDownload = Globals.ThisAddIn.RegistrySettings.GetEmailBodyCryptoSettings().DownUploadLimitEnabled.SettingValue;
                LimitDownladToCount = Globals.ThisAddIn.RegistrySettings.GetEmailBodyCryptoSettings().LastDownUploadLimit.SettingValue;
                InformCreatorViaMail = Globals.ThisAddIn.RegistrySettings.GetEmailBodyCryptoSettings().InformCreatorEnabled.SettingValue;
                Classification = (int)RegistryClassification.Public;
            } else if(configType == DracoonConversionItemProperties.ConversionType.ULShare)
            {
                // Upload shares also copy the upload-view and size-limit options, which are among
                // the fields the ShouldSerialize methods keep only for this type.
                NodeId = Globals.ThisAddIn.RegistrySettings.GetULShareSettings().CurrentUploadTargetId.SettingValue;
                NodePath = Globals.ThisAddIn.RegistrySettings.GetULShareSettings().CurrentUploadTargetPath.SettingValue;
                NodeIsEncrypted = Globals.ThisAddIn.RegistrySettings.GetULShareSettings().CurrentUploadTargetIsEncrypted.SettingValue;
                UseDownloadPassword = Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().UseStandardPassword.SettingValue;
                EncryptedDownloadPw = DPAPIUtils.Encrypt(Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().LastPassword.SettingValue);
                Expires = Globals.ThisAddIn.RegistrySettings.GetULShareSettings().ExpirationEnabled.SettingValue;
                if (Expires)
                {
                    ExpirationDate = DateTime.Now.AddDays(Globals.ThisAddIn.RegistrySettings.GetULShareSettings().LastExpirationAfter.SettingValue);
                }
                LimitDownload = Globals.ThisAddIn.RegistrySettings.GetULShareSettings().DownUploadLimitEnabled.SettingValue;
                LimitDownladToCount = Globals.ThisAddIn.RegistrySettings.GetULShareSettings().LastDownUploadLimit.SettingValue;
                InformCreatorViaMail = Globals.ThisAddIn.RegistrySettings.GetULShareSettings().InformCreatorViaMailEnabled.SettingValue;
                ShowUploadedFiles = Globals.ThisAddIn.RegistrySettings.GetULShareSettings().ShowUploadedFileEnabled.SettingValue;
                LimitUploadedFilesSizeEnabled = Globals.ThisAddIn.RegistrySettings.GetULShareSettings().LimitUploadedFilesSizeEnabled.SettingValue;
                LimitUploadedFilesSize = Globals.ThisAddIn.RegistrySettings.GetULShareSettings().LimitUploadedFilesSize.SettingValue;
            }
            
        }

        // helper for deep cloning (all members are values or immutable)
        public virtual DracoonShareSetting Clone()
        {
            // MemberwiseClone copies each field of the runtime type. Because the check uses
            // GetType(), a derived class not marked Serializable gets null instead of a copy.
            if (GetType().IsSerializable)
            {
                return (DracoonShareSetting)MemberwiseClone();
            }
            else
                return null;
        }

    }
}
