/*
 * Names each stored setting in one enum of 98 members, grouped by prefix. No member has an
 * explicit value, so each takes its position counted from 0: UserName is 0 and
 * DEPRECATIONMigrateFromConfigFile is 97. If any code persists or compares these numbers,
 * inserting or reordering members renumbers all that follow, while appending at the end keeps
 * existing values.
 */
namespace MELNORIX.Classes.OaiConfiguration
{
    public enum SettingTypes
    {
        /// <summary>
        /// User group takes values 0 to 7, with GeneralOptions starting at 8.
        /// </summary>
        UserName,
        UserLoginName,
        UserId,
        UserEncryptionPassword,
        UserOAuthToken,
        UserOAuthRefreshToken,
        UserAvatarUuid,
        UserAvatarCustom,
        /// <summary>
        /// GeneralOptions group, values 8 to 17.
        /// </summary>
        GeneralOptionsFileSizeDependencyType,
        GeneralOptionsFileSizeDependencySize,
        GeneralOptionsFileTypeExclusion,
        GeneralOptionsMobileNumberHandling,
        GeneralOptionsSmsEnabled,
        GeneralOptionsLogLevel,
        GeneralOptionsInsertIntoMailPosition,
        GeneralOptionsAddInEnabled,
        GeneralOptionsInsertLinkStyle,
        GeneralOptionsEmailBodyCryptoEnabled,
        /// <summary>
        /// ServerSettings group, values 18 to 26; ServerSettingsSmsEnabled at 24 is a separate
        /// member from GeneralOptionsSmsEnabled at 12.
        /// </summary>
        ServerSettingsDefaultTargetServer,
        ServerSettingsTargetServer,
        ServerSettingsTargetServerVersion,
        ServerSettingsTargetServerBrandingId,
        ServerSettingsTargetServerBrandingName,
        ServerSettingsPreviouslyUsedServers,
        ServerSettingsSmsEnabled,
        ServerSettingsWeakPasswordEnabled,
        ServerSettingsCryptoEnabled,
        /// <summary>
        /// DL share group, values 27 to 40; DLShareEnforcePassword at 33 belongs to it by position
        /// though its prefix lacks Settings.
        /// </summary>
        DLShareSettingsSetBehavior,
        DLShareSettingsExpirationEnabled,
        DLShareSettingsLastExpirationAfter,
        DLShareSettingsLastExpirationAfterChangedByRemoteServer,
        DLShareSettingsFileDeletionAfterShareExpiresEnabled,
        DLShareSettingsUseStandardPassword,
        DLShareEnforcePassword,
        DLShareSettingsLastDownloadPassword,
        DLShareSettingsInformCreatorViaMailEnabled,
        DLShareSettingsCurrentUploadTargetId,
        DLShareSettingsCurrentUploadTargetPath,
        DLShareSettingsCurrentUploadTargetIsEncrypted,
        DLShareSettingsLastDownUploadLimit,
        DLShareSettingsDownUploadLimitEnabled,
        /// <summary>
        /// ULShareSettings group, values 41 to 54; its expiration and upload-target entries share
        /// suffixes with the DL ones but are distinct members.
        /// </summary>
        ULShareSettingsExpirationEnabled,
        ULShareSettingsLastExpirationAfter,
        ULShareSettingsLastExpirationAfterChangedByRemoteServer,
        ULShareSettingsUploadPasswordEnabled,
        ULShareSettingsLastUploadPassword,
        ULShareSettingsInformCreatorViaMailEnabled,
        ULShareSettingsShowUploadedFilesEnabled,
        ULShareSettingsLimitUploadedFilesSizeEnabled,
        ULShareSettingsLimitUploadedFilesSize,
        ULShareSettingsCurrentUploadTargetId,
        ULShareSettingsCurrentUploadTargetPath,
        ULShareSettingsCurrentUploadTargetIsEncrypted,
        ULShareSettingsLastDownUploadLimit,
        ULShareSettingsDownUploadLimitEnabled,
        /// <summary>
        /// ULSettings group, values 55 to 61, distinct from the ULShareSettings members despite
        /// shared suffixes.
        /// </summary>
        ULSettingsAskAlwaysForSettings,
        ULSettingsExpirationEnabled,
        ULSettingsLastExpirationAfter,
        ULSettingsLastExpirationAfterChangedByRemoteServer,
        ULSettingsCurrentUploadTargetId,
        ULSettingsCurrentUploadTargetPath,
        ULSettingsCurrentUploadTargetIsEncrypted,
        /// <summary>
        /// EmailBodyCrypto group, values 62 to 71.
        /// </summary>
        EmailBodyCryptoSetBehavior,
        EmailBodyCryptoExpirationEnabled,
        EmailBodyCryptoExpiration,
        EmailBodyCryptoFileDeletionAfterShareExpiresEnabled,
        EmailBodyCryptoInformCreatorEnabled,
        EmailBodyCryptoUploadTargetId,
        EmailBodyCryptoUploadTargetPath,
        EmailBodyCryptoUploadTargetIsEncrypted,
        EmailBodyCryptoDownUploadLimit,
        EmailBodyCryptoDownUploadLimitEnabled,
        /// <summary>
        /// UiSettings group, values 72 to 75.
        /// </summary>
        UiSettingsConversionInformationPopupVisible,
        UiSettingsRegistryResetVisible,
        UiSettingsExpandAdvancedSettingsOnManualDLShare,
        UiSettingsExpandAdvancedSettingsOnULShare,
        /// <summary>
        /// Branding group, values 76 to 83.
        /// </summary>
        BrandingForceUpdate,
        BrandingLastChanged,
        BrandingMainColor,
        BrandingProductName,
        BrandingSupportUrl,
        BrandingPrivacyUrl,
        BrandingImprintUrl,
        BrandingLastCheckedForUpdates,
        /// <summary>
        /// Read only by the older ShareSettings and DEPRECATIONSettings classes.
        /// </summary>
        ShareSettingsLastClassification,
        /// <summary>
        /// Continues the ShareSettings group at 85 after ShareSettingsLastClassification at 84,
        /// running to 96.
        /// </summary>
        ShareSettingsExpirationEnabled,
        ShareSettingsLastExpirationAfter,
        ShareSettingsLastExpirationAfterChangedByRemoteServer,
        ShareSettingsFileDeletionAfterShareExpiresEnabled,
        ShareSettingsDownloadPasswordEnabled,
        ShareSettingsLastDownloadPassword,
        ShareSettingsInformCreatorViaMailEnabled,
        ShareSettingsCurrentUploadTargetId,
        ShareSettingsCurrentUploadTargetPath,
        ShareSettingsCurrentUploadTargetIsEncrypted,
        ShareSettingsDownUploadLimitEnabled,
        ShareSettingsLastDownUploadLimit,
        /// <summary>
        /// Last member, value 97; members appended after it leave every earlier value unchanged.
        /// </summary>
        DEPRECATIONMigrateFromConfigFile
    }
}
