/*
 * Loads the sharing preferences from the registry into thirteen typed RegistrySettingsEntry
 * properties when constructed, giving each a fallback default, and writes them all back in the
 * same order in Save. Utils.CheckDataspaceTargetNode copies these values into a mail attachment's
 * sharing properties when the attachment has no target node of its own. The download password is
 * the only entry that is read and saved with the second argument set to true. The enum entry and
 * the int entries are saved with an explicit DWord value kind.
 */
namespace MELNORIX.Classes.OaiConfiguration
{
    class ShareSettings : RegistrySettings
    {
        public ShareSettings()
        {
            LOG.Debug("Loading share registry settings...");

            // Defaults to RegistryClassification.Public when nothing is stored. Utils casts this
            // enum to int when it copies it into the sharing properties.
            LastClassification = ReadRegistryValue(
                SettingTypes.ShareSettingsLastClassification.ToString(),
                false,
                RegistryClassification.Public);

            ExpirationEnabled = ReadRegistryValue(
                SettingTypes.ShareSettingsExpirationEnabled.ToString(),
                false,
                false);

            // Stored as a number of days. Utils copies it into SharingProperties.ExpiresAfterDays.
            LastExpirationAfter = ReadRegistryValue(
                SettingTypes.ShareSettingsLastExpirationAfter.ToString(),
                false,
                14); // 14 days default expires in current version

            // A separate flag stored next to the expiration days, with a default of false.
            LastExpirationAfterChangedByRemoteServer = ReadRegistryValue(
                SettingTypes.ShareSettingsLastExpirationAfterChangedByRemoteServer.ToString(),
                false,
                false);

            FileDeletionAfterShareExpiresEnabled = ReadRegistryValue(
                SettingTypes.ShareSettingsFileDeletionAfterShareExpiresEnabled.ToString(),
                false,
                false);

            DownloadPasswordEnabled = ReadRegistryValue(
                SettingTypes.ShareSettingsDownloadPasswordEnabled.ToString(),
                false,
                false);

            // This is the only read that passes true as the second argument, and Save does the
            // same for this entry.
            LastDownloadPassword = ReadRegistryValue(
                SettingTypes.ShareSettingsLastDownloadPassword.ToString(),
                true,
                ""); // is already crypted

            InformCreatorViaMailEnabled = ReadRegistryValue(
                SettingTypes.ShareSettingsInformCreatorViaMailEnabled.ToString(),
                false,
                false);

            // -1 means that no upload target is stored. Utils.CheckDataspaceTargetNode checks for
            // exactly -1 to decide whether to use this saved target or to ask the user. The cast
            // makes the default a long rather than an int, which matches the
            // RegistrySettingsEntry<long> property.
            CurrentUploadTargetId = ReadRegistryValue(
                SettingTypes.ShareSettingsCurrentUploadTargetId.ToString(),
                false,
                (long)-1);

            // Empty when no target path has been stored.
            CurrentUploadTargetPath = ReadRegistryValue(
                SettingTypes.ShareSettingsCurrentUploadTargetPath.ToString(),
                false,
                "");

            CurrentUploadTargetIsEncrypted = ReadRegistryValue(
                SettingTypes.ShareSettingsCurrentUploadTargetIsEncrypted.ToString(),
                false,
                false);

            DownUploadLimitEnabled = ReadRegistryValue(
                SettingTypes.ShareSettingsDownUploadLimitEnabled.ToString(),
                false,
                false);

            // A default limit of 10. Utils copies it into LimitDownladToCount together with the
            // DownUploadLimitEnabled flag.
            LastDownUploadLimit = ReadRegistryValue(
                SettingTypes.ShareSettingsLastDownUploadLimit.ToString(),
                false,
                10);
        }

        internal RegistrySettingsEntry<RegistryClassification> LastClassification { get; set; }
        internal RegistrySettingsEntry<bool> ExpirationEnabled { get; set; }
        internal RegistrySettingsEntry<int> LastExpirationAfter { get; set; }
        internal RegistrySettingsEntry<bool> LastExpirationAfterChangedByRemoteServer { get; set; }
        internal RegistrySettingsEntry<bool> FileDeletionAfterShareExpiresEnabled { get; set; }
        internal RegistrySettingsEntry<bool> DownloadPasswordEnabled { get; set; }
        internal RegistrySettingsEntry<string> LastDownloadPassword { get; set; }
        internal RegistrySettingsEntry<bool> InformCreatorViaMailEnabled { get; set; }
        internal RegistrySettingsEntry<long> CurrentUploadTargetId { get; set; }
        internal RegistrySettingsEntry<string> CurrentUploadTargetPath { get; set; }
        internal RegistrySettingsEntry<bool> CurrentUploadTargetIsEncrypted { get; set; }
        internal RegistrySettingsEntry<bool> DownUploadLimitEnabled { get; set; }
        internal RegistrySettingsEntry<int> LastDownUploadLimit { get; set; }

        /// <summary>
        /// Writes every entry back in the order the constructor read them, passing each entry's
        /// IsChangeAllowed flag along with its value.
        /// </summary>
        internal void Save()
        {
            LOG.Debug("Saving share registry settings...");

            // RegistryValueKind.DWord makes the enum get written as a 32-bit number.
            // LastExpirationAfter and LastDownUploadLimit below are saved the same way.
            TrySaveRegistryValue(
                SettingTypes.ShareSettingsLastClassification.ToString(),
                false,
                LastClassification.SettingValue,
                LastClassification.IsChangeAllowed,
                Microsoft.Win32.RegistryValueKind.DWord);

            TrySaveRegistryValue(
                SettingTypes.ShareSettingsExpirationEnabled.ToString(),
                false,
                ExpirationEnabled.SettingValue,
                ExpirationEnabled.IsChangeAllowed);

            TrySaveRegistryValue(
                SettingTypes.ShareSettingsLastExpirationAfter.ToString(),
                false,
                LastExpirationAfter.SettingValue,
                LastExpirationAfter.IsChangeAllowed,
                Microsoft.Win32.RegistryValueKind.DWord);

            TrySaveRegistryValue(
                SettingTypes.ShareSettingsLastExpirationAfterChangedByRemoteServer.ToString(),
                false,
                LastExpirationAfterChangedByRemoteServer.SettingValue,
                LastExpirationAfterChangedByRemoteServer.IsChangeAllowed);

            TrySaveRegistryValue(
                SettingTypes.ShareSettingsFileDeletionAfterShareExpiresEnabled.ToString(),
                false,
                FileDeletionAfterShareExpiresEnabled.SettingValue,
                FileDeletionAfterShareExpiresEnabled.IsChangeAllowed);

            TrySaveRegistryValue(
                SettingTypes.ShareSettingsDownloadPasswordEnabled.ToString(),
                false,
                DownloadPasswordEnabled.SettingValue,
                DownloadPasswordEnabled.IsChangeAllowed);

            // Passes true as the second argument, matching the way the constructor read this
            // value. Every other entry uses false.
            TrySaveRegistryValue(
                SettingTypes.ShareSettingsLastDownloadPassword.ToString(),
                true,
                LastDownloadPassword.SettingValue,
                LastDownloadPassword.IsChangeAllowed);

            TrySaveRegistryValue(
                SettingTypes.ShareSettingsInformCreatorViaMailEnabled.ToString(),
                false,
                InformCreatorViaMailEnabled.SettingValue,
                InformCreatorViaMailEnabled.IsChangeAllowed);

            // The long id is saved without an explicit value kind, unlike the enum and int
            // entries.
            TrySaveRegistryValue(
                SettingTypes.ShareSettingsCurrentUploadTargetId.ToString(),
                false,
                CurrentUploadTargetId.SettingValue,
                CurrentUploadTargetId.IsChangeAllowed);

            TrySaveRegistryValue(
                SettingTypes.ShareSettingsCurrentUploadTargetPath.ToString(),
                false,
                CurrentUploadTargetPath.SettingValue,
                CurrentUploadTargetPath.IsChangeAllowed);

            TrySaveRegistryValue(
                SettingTypes.ShareSettingsCurrentUploadTargetIsEncrypted.ToString(),
                false,
                CurrentUploadTargetIsEncrypted.SettingValue,
                CurrentUploadTargetIsEncrypted.IsChangeAllowed);

            TrySaveRegistryValue(
                SettingTypes.ShareSettingsDownUploadLimitEnabled.ToString(),
                false,
                DownUploadLimitEnabled.SettingValue,
                DownUploadLimitEnabled.IsChangeAllowed);

            TrySaveRegistryValue(
                SettingTypes.ShareSettingsLastDownUploadLimit.ToString(),
                false,
                LastDownUploadLimit.SettingValue,
                LastDownUploadLimit.IsChangeAllowed,
                Microsoft.Win32.RegistryValueKind.DWord);
        }
    }
}
