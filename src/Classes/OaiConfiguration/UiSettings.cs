/*
 * Holds three UI preferences: whether the conversion information popup shows, and whether advanced
 * settings start expanded for ManualDLShare and ULShare. They are read from named registry values
 * at construction and written back by Save through the RegistrySettings base.
 */
using Microsoft.Win32;
using System;

namespace MELNORIX.Classes.OaiConfiguration
{
    internal class UiSettings : RegistrySettings
    {
        internal UiSettings()
        {
            // The popup defaults to visible and both expand flags to collapsed when nothing is
            // stored.
            ConversionInformationPopupVisible = ReadRegistryValue(SettingTypes.UiSettingsConversionInformationPopupVisible.ToString(), false, true);
            ExpandAdvancedSettingsOnManualDLShare = ReadRegistryValue(SettingTypes.UiSettingsExpandAdvancedSettingsOnManualDLShare.ToString(), false, false);
            ExpandAdvancedSettingsOnULShare = ReadRegistryValue(SettingTypes.UiSettingsExpandAdvancedSettingsOnULShare.ToString(), false, false);
        }

        internal RegistrySettingsEntry<bool> ConversionInformationPopupVisible { get; set; }

        internal RegistrySettingsEntry<bool> ExpandAdvancedSettingsOnManualDLShare { get; set; }
        internal RegistrySettingsEntry<bool> ExpandAdvancedSettingsOnULShare { get; set; }
        
        internal void Save()
        {
            // All three booleans are saved with String kind under the names they were read from,
            // forwarding each entry's IsChangeAllowed.
            TrySaveRegistryValue(SettingTypes.UiSettingsConversionInformationPopupVisible.ToString(), false, ConversionInformationPopupVisible.SettingValue, ConversionInformationPopupVisible.IsChangeAllowed, RegistryValueKind.String);
            
            TrySaveRegistryValue(SettingTypes.UiSettingsExpandAdvancedSettingsOnManualDLShare.ToString(), false, ExpandAdvancedSettingsOnManualDLShare.SettingValue, ExpandAdvancedSettingsOnManualDLShare.IsChangeAllowed, RegistryValueKind.String);
            TrySaveRegistryValue(SettingTypes.UiSettingsExpandAdvancedSettingsOnULShare.ToString(), false, ExpandAdvancedSettingsOnULShare.SettingValue, ExpandAdvancedSettingsOnULShare.IsChangeAllowed, RegistryValueKind.String);
        }
    }
}
