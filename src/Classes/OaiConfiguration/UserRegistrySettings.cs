/*
 * Loads the signed-in user's login, token and avatar values from the registry and writes them
 * back, all through the encrypted path of RegistrySettings. Every field is read with
 * protectAgainstRead set, so the policy key is never consulted and each entry's IsChangeAllowed is
 * true. As a result, Save writes every field. Save stores each value as a DPAPI-encrypted String,
 * turning non-string values into text first.
 */
namespace MELNORIX.Classes.OaiConfiguration {
    internal class UserRegistrySettings : RegistrySettings
    {

        // Login
        internal RegistrySettingsEntry<string> UserFullName { get; private set; }

        internal RegistrySettingsEntry<string> UserLoginName { get; private set; }
        /// <summary>
        /// If this is not -1 it has successfully logged in to DRACOON
        /// </summary>
        internal RegistrySettingsEntry<long> Id { get; private set; }
        internal RegistrySettingsEntry<string> EncryptionPassword { get; private set; }

        internal RegistrySettingsEntry<string> OAuthToken { get; private set; }

        internal RegistrySettingsEntry<string> OAuthRefreshToken { get; private set; }

        internal RegistrySettingsEntry<string> AvatarUuid { get; private set; }

        internal RegistrySettingsEntry<bool> AvatarCustom { get; private set; }

        internal UserRegistrySettings()
        {
            // Login
            this.UserFullName = ReadRegistryValue(SettingTypes.UserName.ToString(), true, "");
            this.UserLoginName = ReadRegistryValue(SettingTypes.UserLoginName.ToString(), true, "");
            // The id is read back by decrypting the stored text and converting it to long. It
            // stays -1 when nothing is stored or decryption fails.
            this.Id = ReadRegistryValue(SettingTypes.UserId.ToString(), true, -1L);
            this.EncryptionPassword = ReadRegistryValue(SettingTypes.UserEncryptionPassword.ToString(), true, "");


            this.OAuthToken = ReadRegistryValue(SettingTypes.UserOAuthToken.ToString(), true, "");
            this.OAuthRefreshToken = ReadRegistryValue(SettingTypes.UserOAuthRefreshToken.ToString(), true, "");
            this.AvatarUuid = ReadRegistryValue(SettingTypes.UserAvatarUuid.ToString(), true, "");
            this.AvatarCustom = ReadRegistryValue(SettingTypes.UserAvatarCustom.ToString(), true, false);
        }
        /// <summary>
        /// The field names here must match those used in the constructor, or a saved value will not
        /// be found on the next load.
        /// </summary>
        internal void Save()
        {
            TrySaveRegistryValue(SettingTypes.UserName.ToString(), true, this.UserFullName.SettingValue, this.UserFullName.IsChangeAllowed, Microsoft.Win32.RegistryValueKind.String);
            TrySaveRegistryValue(SettingTypes.UserLoginName.ToString(), true, this.UserLoginName.SettingValue, this.UserLoginName.IsChangeAllowed, Microsoft.Win32.RegistryValueKind.String);
            // The id is turned into text before saving; for example, 42 becomes "42", which the
            // long conversion in the constructor reads back.
            TrySaveRegistryValue(SettingTypes.UserId.ToString(), true, this.Id.SettingValue.ToString(), this.Id.IsChangeAllowed, Microsoft.Win32.RegistryValueKind.String);
            TrySaveRegistryValue(SettingTypes.UserEncryptionPassword.ToString(), true, this.EncryptionPassword.SettingValue, this.EncryptionPassword.IsChangeAllowed, Microsoft.Win32.RegistryValueKind.String);
            TrySaveRegistryValue(SettingTypes.UserOAuthToken.ToString(), true, this.OAuthToken.SettingValue, this.OAuthToken.IsChangeAllowed, Microsoft.Win32.RegistryValueKind.String);
            TrySaveRegistryValue(SettingTypes.UserOAuthRefreshToken.ToString(), true, this.OAuthRefreshToken.SettingValue, this.OAuthRefreshToken.IsChangeAllowed, Microsoft.Win32.RegistryValueKind.String);
            TrySaveRegistryValue(SettingTypes.UserAvatarUuid.ToString(), true, this.AvatarUuid.SettingValue, this.AvatarUuid.IsChangeAllowed, Microsoft.Win32.RegistryValueKind.String);
            // The bool is written as "True" or "False" text and encrypted, and Convert.ChangeType
            // parses it back to bool on read.
            TrySaveRegistryValue(SettingTypes.UserAvatarCustom.ToString(), true, this.AvatarCustom.SettingValue, this.AvatarCustom.IsChangeAllowed, Microsoft.Win32.RegistryValueKind.String);
        }

    }
}
