/*
 * Holds the server connection settings read from the registry and persists them, keeping a
 * most-recent-first history of server addresses. The constructor reads each entry with a default.
 * Save writes the scalar entries first, then decides whether the history list is written and
 * whether the current target server is prepended to it beforehand.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;

namespace MELNORIX.Classes.OaiConfiguration
{
    class ServerSettings : RegistrySettings
    {

        internal ServerSettings()
        {
            DefaultTargetServer = ReadRegistryValue(SettingTypes.ServerSettingsDefaultTargetServer.ToString(), defaultValue: "https://sharing.example");
            TargetServer = ReadRegistryValue(SettingTypes.ServerSettingsTargetServer.ToString(), defaultValue: "");
            TargetServerVersion = ReadRegistryValue(SettingTypes.ServerSettingsTargetServerVersion.ToString(), defaultValue: "NA");
            // DefaultTargetServer has to be read first because this default is a one-element list
            // holding its value. With no stored list, the history starts as just the default
            // server.
            PreviouslyUsedTargetServers = ReadRegistryValue(SettingTypes.ServerSettingsPreviouslyUsedServers.ToString(), defaultValue: new string[] { DefaultTargetServer.SettingValue });
            SmsEnabled = ReadRegistryValue(SettingTypes.ServerSettingsSmsEnabled.ToString(), defaultValue: false);
            CryptoEnabled = ReadRegistryValue(SettingTypes.ServerSettingsCryptoEnabled.ToString(), defaultValue: true);
        }

        internal RegistrySettingsEntry<string> DefaultTargetServer { get; set; }
        internal RegistrySettingsEntry<string> TargetServer { get; set; }
        internal RegistrySettingsEntry<string> TargetServerVersion { get; set; }
        internal RegistrySettingsEntry<string[]> PreviouslyUsedTargetServers { get; set; }
        internal RegistrySettingsEntry<bool> SmsEnabled { get; set; }
        internal RegistrySettingsEntry<bool> CryptoEnabled { get; set; }

        internal void Save()
        {
            TrySaveRegistryValue(SettingTypes.ServerSettingsDefaultTargetServer.ToString(), false, DefaultTargetServer.SettingValue, DefaultTargetServer.IsChangeAllowed, RegistryValueKind.String);
            TrySaveRegistryValue(SettingTypes.ServerSettingsTargetServer.ToString(), false, TargetServer.SettingValue, TargetServer.IsChangeAllowed, RegistryValueKind.String);
            TrySaveRegistryValue(SettingTypes.ServerSettingsTargetServerVersion.ToString(), false, TargetServerVersion.SettingValue, TargetServerVersion.IsChangeAllowed, RegistryValueKind.String);
            TrySaveRegistryValue(SettingTypes.ServerSettingsSmsEnabled.ToString(), false, SmsEnabled.SettingValue, SmsEnabled.IsChangeAllowed, RegistryValueKind.String);
            TrySaveRegistryValue(SettingTypes.ServerSettingsCryptoEnabled.ToString(), false, CryptoEnabled.SettingValue, CryptoEnabled.IsChangeAllowed, RegistryValueKind.String);

            // A blank or whitespace-only target server is never added to the history. In that case
            // the list is written unchanged and Save ends.
            if (string.IsNullOrWhiteSpace(TargetServer.SettingValue))
            {
                TrySaveRegistryValue(SettingTypes.ServerSettingsPreviouslyUsedServers.ToString(), false, PreviouslyUsedTargetServers.SettingValue, PreviouslyUsedTargetServers.IsChangeAllowed, RegistryValueKind.MultiString);
                return;
            }

            // String.Equals here is ordinal and case-sensitive, so a server that differs only in
            // letter case counts as new. On a match, Save returns without writing the list.
            foreach (string tS in PreviouslyUsedTargetServers.SettingValue)
            {
                if (tS.Equals(TargetServer.SettingValue))
                {
                    return;
                }
            }

            // Builds an array one longer, with the current server at index 0 and the old entries
            // shifted up by one. For example, [D] with target T becomes [T, D]; it is then stored
            // in the entry and saved as a MultiString.
            string[] tSs = new string[PreviouslyUsedTargetServers.SettingValue.Length + 1];
            tSs[0] = TargetServer.SettingValue;
            PreviouslyUsedTargetServers.SettingValue.CopyTo(tSs, 1);
            PreviouslyUsedTargetServers.SettingValue = tSs;
            TrySaveRegistryValue(SettingTypes.ServerSettingsPreviouslyUsedServers.ToString(), false, PreviouslyUsedTargetServers.SettingValue, PreviouslyUsedTargetServers.IsChangeAllowed, RegistryValueKind.MultiString);
        }

    }

}
