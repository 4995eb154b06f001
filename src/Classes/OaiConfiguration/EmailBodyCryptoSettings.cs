/*
 * Loads the settings for email body encryption shares into typed entries when constructed and
 * writes them back through Save. Each entry is read from a named value, with a default used when
 * nothing is stored. Both directions go through the RegistrySettings base: ReadRegistryValue
 * yields an entry holding SettingValue and IsChangeAllowed, and TrySaveRegistryValue receives both
 * plus a registry value kind. Callers change entry values between construction and Save, and
 * setting names come from SettingTypes enum member names.
 */
using Microsoft.Win32;

namespace MELNORIX.Classes.OaiConfiguration
{
    internal class EmailBodyCryptoSettings : RegistrySettings
    {
        public EmailBodyCryptoSettings()
        {
            // The type of the default picks the entry's type parameter, here ShareSettingsSetTypes
            // with UseDefault when unset; the same false argument is passed to every read and save
            // in this class.
            SetBehavior = ReadRegistryValue(SettingTypes.EmailBodyCryptoSetBehavior.ToString(), false, ShareSettingsSetTypes.UseDefault);

            ExpirationEnabled = ReadRegistryValue(SettingTypes.EmailBodyCryptoExpirationEnabled.ToString(), false, false);
            Expiration = ReadRegistryValue(SettingTypes.EmailBodyCryptoExpiration.ToString(), false, 14);
            LastExpirationAfterChangedByRemoteServer = ReadRegistryValue(SettingTypes.DLShareSettingsLastExpirationAfterChangedByRemoteServer.ToString(), false, true);

            FileDeletionAfterShareExpiresEnabled = ReadRegistryValue(SettingTypes.EmailBodyCryptoFileDeletionAfterShareExpiresEnabled.ToString(), false, false);
            InformCreatorEnabled = ReadRegistryValue(SettingTypes.EmailBodyCryptoInformCreatorEnabled.ToString(), false, false);

            // The L suffix makes the default a long, so the result is RegistrySettingsEntry<long>;
            // a plain -1 would infer int and not match the property type.
            UploadTargetId = ReadRegistryValue(SettingTypes.EmailBodyCryptoUploadTargetId.ToString(), false, -1L);
            UploadTargetPath = ReadRegistryValue(SettingTypes.EmailBodyCryptoUploadTargetPath.ToString(), false, "");
            UploadTargetIsEncrypted = ReadRegistryValue(SettingTypes.EmailBodyCryptoUploadTargetIsEncrypted.ToString(), false, false);

            DownUploadLimitEnabled = ReadRegistryValue(SettingTypes.EmailBodyCryptoDownUploadLimitEnabled.ToString(), false, false);
            LastDownUploadLimit = ReadRegistryValue(SettingTypes.EmailBodyCryptoDownUploadLimit.ToString(), false, 10);
        }

        /// <summary>
        /// Each property holds the entry returned by the constructor's read; replacing an entry
        /// also replaces its IsChangeAllowed flag, which Save forwards unchanged.
        /// </summary>
        internal RegistrySettingsEntry<ShareSettingsSetTypes> SetBehavior { get; set; }

        internal RegistrySettingsEntry<bool> ExpirationEnabled { get; set; }
        internal RegistrySettingsEntry<int> Expiration { get; set; }
        internal RegistrySettingsEntry<bool> LastExpirationAfterChangedByRemoteServer { get; set; }

        internal RegistrySettingsEntry<bool> FileDeletionAfterShareExpiresEnabled { get; set; }
        internal RegistrySettingsEntry<bool> InformCreatorEnabled { get; set; }

        internal RegistrySettingsEntry<long> UploadTargetId { get; set; }
        internal RegistrySettingsEntry<string> UploadTargetPath { get; set; }
        internal RegistrySettingsEntry<bool> UploadTargetIsEncrypted { get; set; }

        internal RegistrySettingsEntry<bool> DownUploadLimitEnabled { get; set; }
        internal RegistrySettingsEntry<int> LastDownUploadLimit { get; set; }

        internal void Save()
        {
            // The enum value is saved with DWord kind, the same kind used for the int settings
            // below.
            TrySaveRegistryValue(SettingTypes.EmailBodyCryptoSetBehavior.ToString(), false, SetBehavior.SettingValue, SetBehavior.IsChangeAllowed, RegistryValueKind.DWord);

            // Booleans are saved with String kind rather than DWord.
            TrySaveRegistryValue(SettingTypes.EmailBodyCryptoExpirationEnabled.ToString(), false, ExpirationEnabled.SettingValue, ExpirationEnabled.IsChangeAllowed, RegistryValueKind.String);
            TrySaveRegistryValue(SettingTypes.EmailBodyCryptoExpiration.ToString(), false, Expiration.SettingValue, Expiration.IsChangeAllowed, RegistryValueKind.DWord);
            
            TrySaveRegistryValue(SettingTypes.EmailBodyCryptoFileDeletionAfterShareExpiresEnabled.ToString(), false, FileDeletionAfterShareExpiresEnabled.SettingValue, FileDeletionAfterShareExpiresEnabled.IsChangeAllowed, RegistryValueKind.String);
            TrySaveRegistryValue(SettingTypes.EmailBodyCryptoInformCreatorEnabled.ToString(), false, InformCreatorEnabled.SettingValue, InformCreatorEnabled.IsChangeAllowed, RegistryValueKind.String);

            // UploadTargetId is a long but is saved with String kind rather than QWord.
            TrySaveRegistryValue(SettingTypes.EmailBodyCryptoUploadTargetId.ToString(), false, UploadTargetId.SettingValue, UploadTargetId.IsChangeAllowed, RegistryValueKind.String);
            TrySaveRegistryValue(SettingTypes.EmailBodyCryptoUploadTargetPath.ToString(), false, UploadTargetPath.SettingValue, UploadTargetPath.IsChangeAllowed, RegistryValueKind.String);
            TrySaveRegistryValue(SettingTypes.EmailBodyCryptoUploadTargetIsEncrypted.ToString(), false, UploadTargetIsEncrypted.SettingValue, UploadTargetIsEncrypted.IsChangeAllowed, RegistryValueKind.String);

            TrySaveRegistryValue(SettingTypes.EmailBodyCryptoDownUploadLimitEnabled.ToString(), false, DownUploadLimitEnabled.SettingValue, DownUploadLimitEnabled.IsChangeAllowed, RegistryValueKind.String);
            // The limit entry is named LastDownUploadLimit but is saved under the
            // EmailBodyCryptoDownUploadLimit name it was read from, with 10 as the default when
            // absent.
            TrySaveRegistryValue(SettingTypes.EmailBodyCryptoDownUploadLimit.ToString(), false, LastDownUploadLimit.SettingValue, LastDownUploadLimit.IsChangeAllowed, RegistryValueKind.DWord);
        }
    }
}
