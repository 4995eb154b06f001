/*
 * Holds one registry-backed boolean flag, which is read with a default of true when the object is
 * constructed and written back under the same setting name by Save.
 */
using System;

namespace MELNORIX.Classes.OaiConfiguration
{
    class DEPRECATIONSettings : RegistrySettings
    {
        internal DEPRECATIONSettings()
        {
            DEPRECATIONSettingsMigrateFromConfigFile = ReadRegistryValue(
                SettingTypes.DEPRECATIONMigrateFromConfigFile.ToString(),
                false,
                true); // Per default config file exists at least after a registry reset
        }
        internal RegistrySettingsEntry<Boolean> DEPRECATIONSettingsMigrateFromConfigFile { get; set; }

        /// <summary>
        /// Passes the entry's IsChangeAllowed flag along with its value, so the write goes through
        /// the same rules as the other settings classes.
        /// </summary>
        internal void Save()
        {
            TrySaveRegistryValue(SettingTypes.DEPRECATIONMigrateFromConfigFile.ToString(),
                                 false,
                                 DEPRECATIONSettingsMigrateFromConfigFile.SettingValue,
                                 DEPRECATIONSettingsMigrateFromConfigFile.IsChangeAllowed);
        }
    }
}
