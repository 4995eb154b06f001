/*
 * Holds three independent groups of sharing options, DLShareSettings, ULShareSettings and
 * ULSettings, and each follows the same cycle. The constructor reads every option through the
 * inherited ReadRegistryValue with a default, and the returned entries sit in typed properties.
 * Save then passes each entry's SettingValue and IsChangeAllowed flag to TrySaveRegistryValue with
 * a registry value kind. The groups share no state. Their registry names come from separate
 * SettingTypes members prefixed DLShare, ULShare or ULSettings, so the same property name in two
 * classes maps to two different registry values.
 */
using Microsoft.Win32;

namespace MELNORIX.Classes.OaiConfiguration
{
    /// <summary>
    /// The DLShare group covers SettingsSetBehavior, expiration, file deletion after expiry,
    /// creator notification, the current upload target and a limit. Every property has a setter
    /// usable within the assembly, so callers may replace whole entries before calling Save.
    /// </summary>
    class DLShareSettings : RegistrySettings
    {
        /// <summary>
        /// This constructor is public, unlike those in GeneralOptions and ServerSettings, but the
        /// class has no access modifier and so is still internal.
        /// </summary>
        public DLShareSettings()
        {
            // When nothing is stored, the defaults are UseDefault behaviour, expiration off with
            // 14 as the last expiration value, the limit off with 10 as the last limit, and a
            // target id of -1 with an empty path.
            SettingsSetBehavior = ReadRegistryValue(SettingTypes.DLShareSettingsSetBehavior.ToString(), defaultValue: ShareSettingsSetTypes.UseDefault);
            ExpirationEnabled = ReadRegistryValue(SettingTypes.DLShareSettingsExpirationEnabled.ToString(), defaultValue: false);
            LastExpirationAfter = ReadRegistryValue(SettingTypes.DLShareSettingsLastExpirationAfter.ToString(), defaultValue: 14);
            // Defaults to true, unlike every other flag in this group, which defaults to false.
            LastExpirationAfterChangedByRemoteServer = ReadRegistryValue(SettingTypes.DLShareSettingsLastExpirationAfterChangedByRemoteServer.ToString(), defaultValue: true);
            FileDeletionAfterShareExpiresEnabled = ReadRegistryValue(SettingTypes.DLShareSettingsFileDeletionAfterShareExpiresEnabled.ToString(), defaultValue: false);
            InformCreatorViaMailEnabled = ReadRegistryValue(SettingTypes.DLShareSettingsInformCreatorViaMailEnabled.ToString(), defaultValue: false);
            // The L suffix makes the default a long, matching the long-typed property. Using -1
            // keeps the default apart from any non-negative id.
            CurrentUploadTargetId = ReadRegistryValue(SettingTypes.DLShareSettingsCurrentUploadTargetId.ToString(), defaultValue: -1L);
            CurrentUploadTargetPath = ReadRegistryValue(SettingTypes.DLShareSettingsCurrentUploadTargetPath.ToString(), defaultValue: "");
            CurrentUploadTargetIsEncrypted = ReadRegistryValue(SettingTypes.DLShareSettingsCurrentUploadTargetIsEncrypted.ToString(), defaultValue: false);
            DownUploadLimitEnabled = ReadRegistryValue(SettingTypes.DLShareSettingsDownUploadLimitEnabled.ToString(), defaultValue: false);
            // The int literal 10 keeps this entry int-typed, and Save writes it as a DWord.
            LastDownUploadLimit = ReadRegistryValue(SettingTypes.DLShareSettingsLastDownUploadLimit.ToString(), defaultValue: 10);  
        }


        internal RegistrySettingsEntry<ShareSettingsSetTypes> SettingsSetBehavior { get; set; }
        /// <summary>
        /// LastExpirationAfter and LastDownUploadLimit are plain ints. No code in this class checks
        /// their range before saving.
        /// </summary>
        internal RegistrySettingsEntry<bool> ExpirationEnabled { get; set; }
        internal RegistrySettingsEntry<int> LastExpirationAfter { get; set; }
        internal RegistrySettingsEntry<bool> LastExpirationAfterChangedByRemoteServer { get; set; }
        internal RegistrySettingsEntry<bool> FileDeletionAfterShareExpiresEnabled { get; set; }
        internal RegistrySettingsEntry<bool> InformCreatorViaMailEnabled { get; set; }
        internal RegistrySettingsEntry<long> CurrentUploadTargetId { get; set; }
        internal RegistrySettingsEntry<string> CurrentUploadTargetPath { get; set; }
        internal RegistrySettingsEntry<bool> CurrentUploadTargetIsEncrypted { get; set; }
        internal RegistrySettingsEntry<bool> DownUploadLimitEnabled { get; set; }
        internal RegistrySettingsEntry<int> LastDownUploadLimit { get; set; }

        /// <summary>
        /// Writes all eleven DLShare entries in constructor order. Flags, the path and
        /// CurrentUploadTargetId, a long, go out as String values, while SettingsSetBehavior and
        /// the two int entries go out as DWord.
        /// </summary>
        internal void Save()
        {
            // The second argument is false for every value in this file. The true setting used for
            // the password in GeneralOptions appears nowhere here.
            TrySaveRegistryValue(SettingTypes.DLShareSettingsSetBehavior.ToString(), false, SettingsSetBehavior.SettingValue, SettingsSetBehavior.IsChangeAllowed, RegistryValueKind.DWord);
            TrySaveRegistryValue(SettingTypes.DLShareSettingsExpirationEnabled.ToString(), false, ExpirationEnabled.SettingValue, ExpirationEnabled.IsChangeAllowed, RegistryValueKind.String);
            TrySaveRegistryValue(SettingTypes.DLShareSettingsLastExpirationAfter.ToString(), false, LastExpirationAfter.SettingValue, LastExpirationAfter.IsChangeAllowed, RegistryValueKind.DWord);
            TrySaveRegistryValue(SettingTypes.DLShareSettingsLastExpirationAfterChangedByRemoteServer.ToString(), false, LastExpirationAfterChangedByRemoteServer.SettingValue, LastExpirationAfterChangedByRemoteServer.IsChangeAllowed, RegistryValueKind.String);
            TrySaveRegistryValue(SettingTypes.DLShareSettingsFileDeletionAfterShareExpiresEnabled.ToString(), false, FileDeletionAfterShareExpiresEnabled.SettingValue, FileDeletionAfterShareExpiresEnabled.IsChangeAllowed, RegistryValueKind.String);
            TrySaveRegistryValue(SettingTypes.DLShareSettingsInformCreatorViaMailEnabled.ToString(), false, InformCreatorViaMailEnabled.SettingValue, InformCreatorViaMailEnabled.IsChangeAllowed, RegistryValueKind.String);
            TrySaveRegistryValue(SettingTypes.DLShareSettingsCurrentUploadTargetId.ToString(), false, CurrentUploadTargetId.SettingValue, CurrentUploadTargetId.IsChangeAllowed, RegistryValueKind.String);
            TrySaveRegistryValue(SettingTypes.DLShareSettingsCurrentUploadTargetPath.ToString(), false, CurrentUploadTargetPath.SettingValue, CurrentUploadTargetPath.IsChangeAllowed, RegistryValueKind.String);
            TrySaveRegistryValue(SettingTypes.DLShareSettingsCurrentUploadTargetIsEncrypted.ToString(), false, CurrentUploadTargetIsEncrypted.SettingValue, CurrentUploadTargetIsEncrypted.IsChangeAllowed, RegistryValueKind.String);
            TrySaveRegistryValue(SettingTypes.DLShareSettingsDownUploadLimitEnabled.ToString(), false, DownUploadLimitEnabled.SettingValue, DownUploadLimitEnabled.IsChangeAllowed, RegistryValueKind.String);
            TrySaveRegistryValue(SettingTypes.DLShareSettingsLastDownUploadLimit.ToString(), false, LastDownUploadLimit.SettingValue, LastDownUploadLimit.IsChangeAllowed, RegistryValueKind.DWord);
        }

    }

    /// <summary>
    /// The ULShare group adds ShowUploadedFileEnabled and a size limit with its own on/off flag,
    /// and has no SettingsSetBehavior or deletion-after-expiry option. All setters are private, so
    /// outside code can change values only through each entry's SettingValue.
    /// </summary>
    class ULShareSettings : RegistrySettings
    {

        public ULShareSettings()
        {
            ExpirationEnabled = ReadRegistryValue(SettingTypes.ULShareSettingsExpirationEnabled.ToString(), defaultValue: false);
            // Uses the same defaults as the DLShare group: 14 for the last expiration value and,
            // further down, 10 for the last limit.
            LastExpirationAfter = ReadRegistryValue(SettingTypes.ULShareSettingsLastExpirationAfter.ToString(), defaultValue: 14);
            LastExpirationAfterChangedByRemoteServer = ReadRegistryValue(SettingTypes.ULShareSettingsLastExpirationAfterChangedByRemoteServer.ToString(), defaultValue: true);
            InformCreatorViaMailEnabled = ReadRegistryValue(SettingTypes.ULShareSettingsInformCreatorViaMailEnabled.ToString(), defaultValue: false);
            ShowUploadedFileEnabled = ReadRegistryValue(SettingTypes.ULShareSettingsShowUploadedFilesEnabled.ToString(), defaultValue: false);
            LimitUploadedFilesSizeEnabled = ReadRegistryValue(SettingTypes.ULShareSettingsLimitUploadedFilesSizeEnabled.ToString(), defaultValue: false);
            // The size limit defaults to 1 with its flag off. Because it is a long, Save writes it
            // as QWord, whereas the long target id below is written as String.
            LimitUploadedFilesSize = ReadRegistryValue(SettingTypes.ULShareSettingsLimitUploadedFilesSize.ToString(), defaultValue: 1L);
            CurrentUploadTargetId = ReadRegistryValue(SettingTypes.ULShareSettingsCurrentUploadTargetId.ToString(), defaultValue: -1L);
            CurrentUploadTargetPath = ReadRegistryValue(SettingTypes.ULShareSettingsCurrentUploadTargetPath.ToString(), defaultValue: "");
            CurrentUploadTargetIsEncrypted = ReadRegistryValue(SettingTypes.ULShareSettingsCurrentUploadTargetIsEncrypted.ToString(), defaultValue: false);
            DownUploadLimitEnabled = ReadRegistryValue(SettingTypes.ULShareSettingsDownUploadLimitEnabled.ToString(), defaultValue: false);
            // This is the last of the twelve entries read here. Save writes the same twelve in the
            // same order.
            LastDownUploadLimit = ReadRegistryValue(SettingTypes.ULShareSettingsLastDownUploadLimit.ToString(), defaultValue: 10);        
        }


        /// <summary>
        /// With private setters, the constructor is the only place these entries are assigned, so
        /// every instance holds exactly the twelve entries read at construction.
        /// </summary>
        internal RegistrySettingsEntry<bool> ExpirationEnabled { get; private set; }
        internal RegistrySettingsEntry<int> LastExpirationAfter { get; private set; }
        internal RegistrySettingsEntry<bool> LastExpirationAfterChangedByRemoteServer { get; private set; }
        internal RegistrySettingsEntry<bool> InformCreatorViaMailEnabled { get; private set; }
        internal RegistrySettingsEntry<bool> ShowUploadedFileEnabled { get; private set; }
        internal RegistrySettingsEntry<bool> LimitUploadedFilesSizeEnabled { get; private set; }
        internal RegistrySettingsEntry<long> LimitUploadedFilesSize { get; private set; }
        internal RegistrySettingsEntry<long> CurrentUploadTargetId { get; private set; }
        internal RegistrySettingsEntry<string> CurrentUploadTargetPath { get; private set; }
        internal RegistrySettingsEntry<bool> CurrentUploadTargetIsEncrypted { get; private set; }
        internal RegistrySettingsEntry<bool> DownUploadLimitEnabled { get; private set; }
        internal RegistrySettingsEntry<int> LastDownUploadLimit { get; private set; }


        /// <summary>
        /// Writes each of the twelve entries once. Flags, the target path and the target id go out
        /// as String values, the two int entries as DWord, and the size limit as QWord.
        /// </summary>
        internal void Save()
        {
            TrySaveRegistryValue(SettingTypes.ULShareSettingsExpirationEnabled.ToString(), false, ExpirationEnabled.SettingValue, ExpirationEnabled.IsChangeAllowed, RegistryValueKind.String);
            TrySaveRegistryValue(SettingTypes.ULShareSettingsLastExpirationAfter.ToString(), false, LastExpirationAfter.SettingValue, LastExpirationAfter.IsChangeAllowed, RegistryValueKind.DWord);
            TrySaveRegistryValue(SettingTypes.ULShareSettingsLastExpirationAfterChangedByRemoteServer.ToString(), false, LastExpirationAfterChangedByRemoteServer.SettingValue, LastExpirationAfterChangedByRemoteServer.IsChangeAllowed, RegistryValueKind.String);
            TrySaveRegistryValue(SettingTypes.ULShareSettingsInformCreatorViaMailEnabled.ToString(), false, InformCreatorViaMailEnabled.SettingValue, InformCreatorViaMailEnabled.IsChangeAllowed, RegistryValueKind.String);
            TrySaveRegistryValue(SettingTypes.ULShareSettingsShowUploadedFilesEnabled.ToString(), false, ShowUploadedFileEnabled.SettingValue, ShowUploadedFileEnabled.IsChangeAllowed, RegistryValueKind.String);
            TrySaveRegistryValue(SettingTypes.ULShareSettingsLimitUploadedFilesSizeEnabled.ToString(), false, LimitUploadedFilesSizeEnabled.SettingValue, LimitUploadedFilesSizeEnabled.IsChangeAllowed, RegistryValueKind.String);
            TrySaveRegistryValue(SettingTypes.ULShareSettingsLimitUploadedFilesSize.ToString(), false, LimitUploadedFilesSize.SettingValue, LimitUploadedFilesSize.IsChangeAllowed, RegistryValueKind.QWord);
            TrySaveRegistryValue(SettingTypes.ULShareSettingsCurrentUploadTargetId.ToString(), false, CurrentUploadTargetId.SettingValue, CurrentUploadTargetId.IsChangeAllowed, RegistryValueKind.String);
            TrySaveRegistryValue(SettingTypes.ULShareSettingsCurrentUploadTargetPath.ToString(), false, CurrentUploadTargetPath.SettingValue, CurrentUploadTargetPath.IsChangeAllowed, RegistryValueKind.String);
            TrySaveRegistryValue(SettingTypes.ULShareSettingsCurrentUploadTargetIsEncrypted.ToString(), false, CurrentUploadTargetIsEncrypted.SettingValue, CurrentUploadTargetIsEncrypted.IsChangeAllowed, RegistryValueKind.String);
            TrySaveRegistryValue(SettingTypes.ULShareSettingsDownUploadLimitEnabled.ToString(), false, DownUploadLimitEnabled.SettingValue, DownUploadLimitEnabled.IsChangeAllowed, RegistryValueKind.String);
            TrySaveRegistryValue(SettingTypes.ULShareSettingsLastDownUploadLimit.ToString(), false, LastDownUploadLimit.SettingValue, LastDownUploadLimit.IsChangeAllowed, RegistryValueKind.DWord);
        }

    }


    /// <summary>
    /// The ULSettings group is the smallest, with AskAlwaysForSettings, expiration and the current
    /// upload target, and no limit or notification options. Its setters are public, as in the
    /// DLShare group.
    /// </summary>
    class ULSettings : RegistrySettings
    {

        public ULSettings()
        {
            // AskAlwaysForSettings defaults to false. The remaining defaults match the other
            // groups: expiration off with 14, the remote-change flag true, target id -1, an empty
            // path and not encrypted.
            AskAlwaysForSettings = ReadRegistryValue(SettingTypes.ULSettingsAskAlwaysForSettings.ToString(), defaultValue: false);
            ExpirationEnabled = ReadRegistryValue(SettingTypes.ULSettingsExpirationEnabled.ToString(), defaultValue: false);
            LastExpirationAfter = ReadRegistryValue(SettingTypes.ULSettingsLastExpirationAfter.ToString(), defaultValue: 14);
            LastExpirationAfterChangedByRemoteServer = ReadRegistryValue(SettingTypes.ULSettingsLastExpirationAfterChangedByRemoteServer.ToString(), defaultValue: true);
            CurrentUploadTargetId = ReadRegistryValue(SettingTypes.ULSettingsCurrentUploadTargetId.ToString(), defaultValue: -1L);
            CurrentUploadTargetPath = ReadRegistryValue(SettingTypes.ULSettingsCurrentUploadTargetPath.ToString(), defaultValue: "");
            CurrentUploadTargetIsEncrypted = ReadRegistryValue(SettingTypes.ULSettingsCurrentUploadTargetIsEncrypted.ToString(), defaultValue: false);
        }


        /// <summary>
        /// Public setters let callers swap in a new entry. Save then writes whichever entry the
        /// property holds at that moment.
        /// </summary>
        internal RegistrySettingsEntry<bool> AskAlwaysForSettings { get; set; }
        internal RegistrySettingsEntry<bool> ExpirationEnabled { get; set; }
        internal RegistrySettingsEntry<int> LastExpirationAfter { get; set; }
        internal RegistrySettingsEntry<bool> LastExpirationAfterChangedByRemoteServer { get; set; }
        internal RegistrySettingsEntry<long> CurrentUploadTargetId { get; set; }
        internal RegistrySettingsEntry<string> CurrentUploadTargetPath { get; set; }
        internal RegistrySettingsEntry<bool> CurrentUploadTargetIsEncrypted { get; set; }


        /// <summary>
        /// Writes all seven entries. Only LastExpirationAfter is a DWord; every other value,
        /// including the long target id, is written as String.
        /// </summary>
        internal void Save()
        {
            TrySaveRegistryValue(SettingTypes.ULSettingsAskAlwaysForSettings.ToString(), false, AskAlwaysForSettings.SettingValue, AskAlwaysForSettings.IsChangeAllowed, RegistryValueKind.String);
            TrySaveRegistryValue(SettingTypes.ULSettingsExpirationEnabled.ToString(), false, ExpirationEnabled.SettingValue, ExpirationEnabled.IsChangeAllowed, RegistryValueKind.String);
            TrySaveRegistryValue(SettingTypes.ULSettingsLastExpirationAfter.ToString(), false, LastExpirationAfter.SettingValue, LastExpirationAfter.IsChangeAllowed, RegistryValueKind.DWord);
            TrySaveRegistryValue(SettingTypes.ULSettingsLastExpirationAfterChangedByRemoteServer.ToString(), false, LastExpirationAfterChangedByRemoteServer.SettingValue, LastExpirationAfterChangedByRemoteServer.IsChangeAllowed, RegistryValueKind.String);
            TrySaveRegistryValue(SettingTypes.ULSettingsCurrentUploadTargetId.ToString(), false, CurrentUploadTargetId.SettingValue, CurrentUploadTargetId.IsChangeAllowed, RegistryValueKind.String);
            TrySaveRegistryValue(SettingTypes.ULSettingsCurrentUploadTargetPath.ToString(), false, CurrentUploadTargetPath.SettingValue, CurrentUploadTargetPath.IsChangeAllowed, RegistryValueKind.String);
            TrySaveRegistryValue(SettingTypes.ULSettingsCurrentUploadTargetIsEncrypted.ToString(), false, CurrentUploadTargetIsEncrypted.SettingValue, CurrentUploadTargetIsEncrypted.IsChangeAllowed, RegistryValueKind.String);
        }

    }

}
