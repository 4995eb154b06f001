/*
 * Loads branding settings (product name, support, imprint and privacy links, main color, and two
 * timestamps) from named registry values with defaults, and saves them back through Save. Reads
 * and writes go through the RegistrySettings base, which returns entries pairing SettingValue with
 * IsChangeAllowed. The imprint link, privacy link and color take their defaults from Config
 * constants, while the product name and support link defaults are literals.
 */
using MELNORIX.Classes.Utils;
using Microsoft.Win32;
using System;
using System.Drawing;

namespace MELNORIX.Classes.OaiConfiguration
{
    internal class InstabrandSettings : RegistrySettings
    {
        internal InstabrandSettings()
        {
            // Defaults to true, so without a stored value a branding update is forced.
            ForceBrandingUpdate = ReadRegistryValue(SettingTypes.BrandingForceUpdate.ToString(), false, true);
            // With no stored value, both timestamps start at DateTime.MinValue, which is earlier
            // than any real date.
            LastChanged = ReadRegistryValue(SettingTypes.BrandingLastChanged.ToString(), false, DateTime.MinValue);
            LastCheckedForUpdates = ReadRegistryValue(SettingTypes.BrandingLastCheckedForUpdates.ToString(), false, DateTime.MinValue);
            MainColor = ReadRegistryValue(SettingTypes.BrandingMainColor.ToString(), false, Config.COLOR_DARK_GREY);
            ProductName = ReadRegistryValue(SettingTypes.BrandingProductName.ToString(), false, "CloudVault");
            SupportUrl = ReadRegistryValue(SettingTypes.BrandingSupportUrl.ToString(), false, "https://support.cloudvault.example/hc/sections/360000002205");
            ImprintUrl = ReadRegistryValue(SettingTypes.BrandingImprintUrl.ToString(), false, Config.DRACOON_IMPRINT);
            PrivacyUrl = ReadRegistryValue(SettingTypes.BrandingPrivacyUrl.ToString(), false, Config.DRACOON_DATA_PROTECTION_INFORMATION);
        }

        internal RegistrySettingsEntry<bool> ForceBrandingUpdate { get; set; }

        internal RegistrySettingsEntry<string> ProductName { get; set; }
        internal RegistrySettingsEntry<string> SupportUrl { get; set; }
        internal RegistrySettingsEntry<string> ImprintUrl { get; set; }
        internal RegistrySettingsEntry<string> PrivacyUrl { get; set; }
        internal RegistrySettingsEntry<DateTime> LastChanged { get; set; }

        internal RegistrySettingsEntry<Color> MainColor { get; set; }

        internal RegistrySettingsEntry<DateTime> LastCheckedForUpdates { get; set; }

        /// <summary>
        /// Writes every entry read in the constructor, each under the same SettingTypes name it was
        /// read from.
        /// </summary>
        internal void Save()
        {
            TrySaveRegistryValue(SettingTypes.BrandingForceUpdate.ToString(), false, ForceBrandingUpdate.SettingValue, ForceBrandingUpdate.IsChangeAllowed, RegistryValueKind.String);
            // DateTime entries are passed as DateTime and saved with QWord kind, while the
            // booleans and strings use String.
            TrySaveRegistryValue(SettingTypes.BrandingLastChanged.ToString(), false, LastChanged.SettingValue, LastChanged.IsChangeAllowed, RegistryValueKind.QWord);
            TrySaveRegistryValue(SettingTypes.BrandingLastCheckedForUpdates.ToString(), false, LastCheckedForUpdates.SettingValue, LastCheckedForUpdates.IsChangeAllowed, RegistryValueKind.QWord);

            // Color is the only value converted before saving: Util.ColorToHexARGB turns it into a
            // hex ARGB string stored with String kind, while the read side gets a Color entry from
            // a Color default.
            TrySaveRegistryValue(SettingTypes.BrandingMainColor.ToString(), false, Util.ColorToHexARGB(MainColor.SettingValue), MainColor.IsChangeAllowed, RegistryValueKind.String);

            TrySaveRegistryValue(SettingTypes.BrandingProductName.ToString(), false, ProductName.SettingValue, ProductName.IsChangeAllowed, RegistryValueKind.String);
            TrySaveRegistryValue(SettingTypes.BrandingSupportUrl.ToString(), false, SupportUrl.SettingValue, SupportUrl.IsChangeAllowed, RegistryValueKind.String);
            TrySaveRegistryValue(SettingTypes.BrandingImprintUrl.ToString(), false, ImprintUrl.SettingValue, ImprintUrl.IsChangeAllowed, RegistryValueKind.String);
            TrySaveRegistryValue(SettingTypes.BrandingPrivacyUrl.ToString(), false, PrivacyUrl.SettingValue, PrivacyUrl.IsChangeAllowed, RegistryValueKind.String);
        }
    }
}
