/*
 * Loads a fixed set of general add-in options from the registry into typed entries when
 * constructed, and writes them back on request. The constructor calls the inherited
 * ReadRegistryValue once per option with a setting name and a default, and keeps each returned
 * RegistrySettingsEntry in a property. Callers then change an entry's SettingValue and call Save,
 * which hands each saved value, its IsChangeAllowed flag and a registry value kind to
 * TrySaveRegistryValue.
 */
using Microsoft.Win32;
using System;

namespace MELNORIX.Classes.OaiConfiguration
{
    /// <summary>
    /// Each option is a RegistrySettingsEntry&lt;T&gt;: SettingValue carries the value, and
    /// IsChangeAllowed travels with it into the save call.
    /// </summary>
    class GeneralOptions : RegistrySettings
    {

        internal GeneralOptions()
        {
            // Registry value names are the SettingTypes member names produced by ToString, so
            // renaming an enum member changes which registry value is read and written. The
            // matching Save call must use the same member.
            EnforcePassword = ReadRegistryValue(SettingTypes.DLShareEnforcePassword.ToString(), defaultValue: false);
            UseStandardPassword = ReadRegistryValue(SettingTypes.DLShareSettingsUseStandardPassword.ToString(), defaultValue: false);
            // Only this entry is read with protectAgainstRead set, and Save passes true as the
            // second argument for it alone, so the read flag and the save flag have to stay
            // paired.
            LastPassword = ReadRegistryValue(SettingTypes.DLShareSettingsLastDownloadPassword.ToString(), protectAgainstRead: true, defaultValue: "");
            FileSizeDependencyType = ReadRegistryValue(SettingTypes.GeneralOptionsFileSizeDependencyType.ToString(), defaultValue: FileSizeDependencyTypes.Independent);
            FileSizeDependencySize = ReadRegistryValue(SettingTypes.GeneralOptionsFileSizeDependencySize.ToString(), defaultValue: 0L);
            // The entry must be assigned before the next line rewrites its array. With the default
            // empty array, ConvertAll just returns another empty array.
            FileTypeExclusion = ReadRegistryValue(SettingTypes.GeneralOptionsFileTypeExclusion.ToString(), defaultValue: new string[] { });
            // Lowercases each exclusion with ToLower, which uses the current culture, so a stored
            // ".PDF" becomes ".pdf". Anything compared against this list sees only lowercase
            // entries.
            FileTypeExclusion.SettingValue = Array.ConvertAll(FileTypeExclusion.SettingValue, s => s.ToLower());
            MobileNumberHandling = ReadRegistryValue(SettingTypes.GeneralOptionsMobileNumberHandling.ToString(), defaultValue: MobileNumberHandlingTypes.NeverSave);
            SmsEnabled = ReadRegistryValue(SettingTypes.GeneralOptionsSmsEnabled.ToString(), defaultValue: false);
            LogLevel = ReadRegistryValue(SettingTypes.GeneralOptionsLogLevel.ToString(), defaultValue: LogLevelTypes.Info);
            InsertIntoMailPosition = ReadRegistryValue(SettingTypes.GeneralOptionsInsertIntoMailPosition.ToString(), defaultValue: InsertIntoMailPositionTypes.CurrentCursorPosition);
            AddInEnabled = ReadRegistryValue(SettingTypes.GeneralOptionsAddInEnabled.ToString(), defaultValue: true);
            InsertLinkStyle = ReadRegistryValue(SettingTypes.GeneralOptionsInsertLinkStyle.ToString(), defaultValue: InsertLinkStyleTypes.Short);
            MailBodyCryptoEnabled = ReadRegistryValue(SettingTypes.GeneralOptionsEmailBodyCryptoEnabled.ToString(), defaultValue: false);
        }

        /// <summary>
        /// Callers may replace entries with a public setter wholesale. Entries with a private
        /// setter are assigned only in the constructor, though their SettingValue can still be
        /// changed through the entry, as the constructor does for FileTypeExclusion.
        /// </summary>
        internal RegistrySettingsEntry<bool> UseStandardPassword { get; set; }
        internal RegistrySettingsEntry<bool> EnforcePassword { get; set; }
        internal RegistrySettingsEntry<string> LastPassword { get; set; }
        internal RegistrySettingsEntry<FileSizeDependencyTypes> FileSizeDependencyType { get; private set; }
        internal RegistrySettingsEntry<long> FileSizeDependencySize { get; private set; }
        internal RegistrySettingsEntry<string[]> FileTypeExclusion { get; set; }
        internal RegistrySettingsEntry<MobileNumberHandlingTypes> MobileNumberHandling { get; private set; }
        internal RegistrySettingsEntry<bool> SmsEnabled { get; private set; }
        internal RegistrySettingsEntry<LogLevelTypes> LogLevel { get; private set; }
        internal RegistrySettingsEntry<InsertIntoMailPositionTypes> InsertIntoMailPosition { get; private set; }
        internal RegistrySettingsEntry<bool> AddInEnabled { get; private set; }
        internal RegistrySettingsEntry<InsertLinkStyleTypes> InsertLinkStyle { get; private set; }
        internal RegistrySettingsEntry<bool> MailBodyCryptoEnabled { get; set; }

        /// <summary>
        /// Booleans and the password are written as RegistryValueKind.String and enum options as
        /// DWord. The long file size is written as QWord, which holds the full 64-bit range.
        /// </summary>
        internal void Save()
        {
            TrySaveRegistryValue(SettingTypes.DLShareSettingsUseStandardPassword.ToString(), false, UseStandardPassword.SettingValue, UseStandardPassword.IsChangeAllowed, RegistryValueKind.String);
            TrySaveRegistryValue(SettingTypes.DLShareEnforcePassword.ToString(), false, EnforcePassword.SettingValue, EnforcePassword.IsChangeAllowed, RegistryValueKind.String);
            TrySaveRegistryValue(SettingTypes.DLShareSettingsLastDownloadPassword.ToString(), true, LastPassword.SettingValue, LastPassword.IsChangeAllowed, RegistryValueKind.String);
            TrySaveRegistryValue(SettingTypes.GeneralOptionsFileSizeDependencyType.ToString(), false, FileSizeDependencyType.SettingValue, FileSizeDependencyType.IsChangeAllowed, RegistryValueKind.DWord);
            TrySaveRegistryValue(SettingTypes.GeneralOptionsFileSizeDependencySize.ToString(), false, FileSizeDependencySize.SettingValue, FileSizeDependencySize.IsChangeAllowed, RegistryValueKind.QWord);
            TrySaveRegistryValue(SettingTypes.GeneralOptionsMobileNumberHandling.ToString(), false, MobileNumberHandling.SettingValue, MobileNumberHandling.IsChangeAllowed, RegistryValueKind.DWord);
            TrySaveRegistryValue(SettingTypes.GeneralOptionsSmsEnabled.ToString(), false, SmsEnabled.SettingValue, SmsEnabled.IsChangeAllowed, RegistryValueKind.String);
            TrySaveRegistryValue(SettingTypes.GeneralOptionsLogLevel.ToString(), false, LogLevel.SettingValue, LogLevel.IsChangeAllowed, RegistryValueKind.DWord);
            TrySaveRegistryValue(SettingTypes.GeneralOptionsInsertIntoMailPosition.ToString(), false, InsertIntoMailPosition.SettingValue, InsertIntoMailPosition.IsChangeAllowed, RegistryValueKind.DWord);
            TrySaveRegistryValue(SettingTypes.GeneralOptionsAddInEnabled.ToString(), false, AddInEnabled.SettingValue, AddInEnabled.IsChangeAllowed, RegistryValueKind.String);
            TrySaveRegistryValue(SettingTypes.GeneralOptionsInsertLinkStyle.ToString(), false, InsertLinkStyle.SettingValue, InsertLinkStyle.IsChangeAllowed, RegistryValueKind.DWord);
            TrySaveRegistryValue(SettingTypes.GeneralOptionsEmailBodyCryptoEnabled.ToString(), false, MailBodyCryptoEnabled.SettingValue, MailBodyCryptoEnabled.IsChangeAllowed, RegistryValueKind.String);
        }


    }

}
