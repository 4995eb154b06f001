/*
 * Keeps one lazily created instance of each settings group and merges server-side defaults into
 * them. Each Get method builds its group on the first call and saves it straight away. Later calls
 * hand back that same instance, so every caller reads and changes one shared in-memory copy.
 * SaveAll writes the groups it names back through their own Save methods. The two Update methods
 * copy values from SDK server settings into those shared entries through the handler reached via
 * Globals.ThisAddIn.RegistrySettings. They leave writing to the registry to a later Save.
 */
namespace MELNORIX.Classes.OaiConfiguration
{
    using Microsoft.Win32;
    using MELNORIX.Classes.Utils;
    using System.Reflection;

    internal class RegistrySettingHandler
    {

        private static readonly log4net.ILog LOG = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);


        /// <summary>
        /// Cached group instances are null until the matching getter first runs and are never reset
        /// afterwards, so each group is built at most once per handler.
        /// </summary>
        private UserRegistrySettings userSettingsInstance = null;
        private GeneralOptions generalSettingsInstance = null;
        private ServerSettings serverSettingsInstance = null;
        private DLShareSettings dlShareSettingsInstance = null;
        private ULShareSettings ulShareSettingsInstance = null;
        private ULSettings ulSettingsInstance = null;
        private EmailBodyCryptoSettings emailBodyCryptoSettingsInstance = null;
        private UiSettings uiSettingsInstance = null;
        private InstabrandSettings instabrandSettings = null;
        
        /// <summary>
        /// The constructor reads every user value from the registry, so the immediate Save writes
        /// those values, or their defaults, back under the user key. Later calls skip both steps
        /// and return the cached instance.
        /// </summary>
        internal UserRegistrySettings GetUserRegistrySettings()
        {
            if(null == userSettingsInstance)
            {
                userSettingsInstance = new UserRegistrySettings();
                userSettingsInstance.Save();
            }
            return userSettingsInstance;
        }

        /// <summary>
        /// This follows the same build-then-save-once pattern as the user settings. The group's own
        /// constructor and Save decide what is read and written.
        /// </summary>
        internal GeneralOptions GetGeneralOptions()
        {
            if(null == generalSettingsInstance)
            {
                generalSettingsInstance = new GeneralOptions();
                generalSettingsInstance.Save();
            }
            return generalSettingsInstance;
        }

        internal ServerSettings GetServerSettings()
        {
            if (null == serverSettingsInstance)
            {
                serverSettingsInstance = new ServerSettings();
                serverSettingsInstance.Save();
            }
            return serverSettingsInstance;
        }

        internal DLShareSettings GetDLShareSettings()
        {
            if (null == dlShareSettingsInstance)
            {
                dlShareSettingsInstance = new DLShareSettings();
                dlShareSettingsInstance.Save();
            }
            return dlShareSettingsInstance;
        }

        internal ULShareSettings GetULShareSettings()
        {
            if (null == ulShareSettingsInstance)
            {
                ulShareSettingsInstance = new ULShareSettings();
                ulShareSettingsInstance.Save();
            }
            return ulShareSettingsInstance;
        }

        internal ULSettings GetULSettings()
        {
            if (null == ulSettingsInstance)
            {
                ulSettingsInstance = new ULSettings();
                ulSettingsInstance.Save();
            }
            return ulSettingsInstance;
        }

        /// <summary>
        /// UpdateServerDefaultSettingsIfRequired also reaches this group, so the mail-body expiry
        /// can follow the download-share default.
        /// </summary>
        internal EmailBodyCryptoSettings GetEmailBodyCryptoSettings()
        {
            if (null == emailBodyCryptoSettingsInstance)
            {
                emailBodyCryptoSettingsInstance = new EmailBodyCryptoSettings();
                emailBodyCryptoSettingsInstance.Save();
            }
            return emailBodyCryptoSettingsInstance;
        }

        internal UiSettings GetUiSettings()
        {
            if(null == uiSettingsInstance)
            {
                uiSettingsInstance = new UiSettings();
                uiSettingsInstance.Save();
            }
            return uiSettingsInstance;
        }

        internal InstabrandSettings GetInstabrandSettings()
        {
            if (null == instabrandSettings)
            {
                instabrandSettings = new InstabrandSettings();
                instabrandSettings.Save();
            }
            return instabrandSettings;
        }

        internal RegistrySettingHandler()
        {
        }

        /// <summary>
        /// Each getter call here also creates any group that was not requested before. That first
        /// creation already saves once, so such a group is written twice in this call.
        /// </summary>
        internal void SaveAll()
        {
            this.GetUserRegistrySettings().Save();
            this.GetGeneralOptions().Save();
            this.GetServerSettings().Save();
            this.GetDLShareSettings().Save();
            this.GetULShareSettings().Save();
            this.GetULSettings().Save();
            this.GetUiSettings().Save();
            this.GetInstabrandSettings().Save();
        }

        

        /// <summary>
        /// These two flags are assigned without checking IsChangeAllowed, so in memory they replace
        /// whatever was read, including policy values. TrySaveRegistryValue still refuses to write
        /// an entry whose flag is false.
        /// </summary>
        internal void UpdateGeneralDefaultSettings(Dracoon.Sdk.Model.ServerGeneralSettings generalConfig)
        {
            Globals.ThisAddIn.RegistrySettings.GetServerSettings().SmsEnabled.SettingValue = generalConfig.SharePasswordSmsEnabled;
            Globals.ThisAddIn.RegistrySettings.GetServerSettings().CryptoEnabled.SettingValue = generalConfig.CryptoEnabled;
        }

        /// <summary>
        /// Applies the server's default expiry periods to the download-share, upload and
        /// upload-share groups. Each block runs only when the group's LastExpirationAfter may be
        /// changed and its LastExpirationAfterChangedByRemoteServer flag is set. A positive period
        /// is copied into LastExpirationAfter and turns ExpirationEnabled on. A period of zero or
        /// less leaves the stored days untouched and turns ExpirationEnabled off. Example: 14 sets
        /// the days to 14 and enables expiry, while 0 keeps the old days and disables it. Each
        /// ExpirationEnabled write also needs its own IsChangeAllowed.
        /// </summary>
        internal void UpdateServerDefaultSettingsIfRequired(Dracoon.Sdk.Model.ServerDefaultSettings defaultConfig)
        {
            // download share expiration enabled / set
            if (Globals.ThisAddIn.RegistrySettings.GetDLShareSettings().LastExpirationAfter.IsChangeAllowed &&
                Globals.ThisAddIn.RegistrySettings.GetDLShareSettings().LastExpirationAfterChangedByRemoteServer.SettingValue)
            {
                // This guard keeps a non-positive server period from replacing the last stored
                // number of days.
                if (defaultConfig.DownloadShareDefaultExpirationPeriodInDays > 0)
                {
                    Globals.ThisAddIn.RegistrySettings.GetDLShareSettings().LastExpirationAfter.SettingValue = defaultConfig.DownloadShareDefaultExpirationPeriodInDays;
                    // The mail-body expiry follows the download-share default where its own change
                    // rights allow it.
                    if (Globals.ThisAddIn.RegistrySettings.GetEmailBodyCryptoSettings().Expiration.IsChangeAllowed)
                    {
                        Globals.ThisAddIn.RegistrySettings.GetEmailBodyCryptoSettings().Expiration.SettingValue = defaultConfig.DownloadShareDefaultExpirationPeriodInDays;
                    }
                }
                // ExpirationEnabled is set from the sign of the period even when the days were not
                // copied. So a period of 0 disables expiry but leaves the old day count in place.
                if (Globals.ThisAddIn.RegistrySettings.GetDLShareSettings().ExpirationEnabled.IsChangeAllowed)
                {
                    if (defaultConfig.DownloadShareDefaultExpirationPeriodInDays > 0)
                    {
                        Globals.ThisAddIn.RegistrySettings.GetDLShareSettings().ExpirationEnabled.SettingValue = true;
                    }
                    else
                    {
                        Globals.ThisAddIn.RegistrySettings.GetDLShareSettings().ExpirationEnabled.SettingValue = false;
                    }
                }
                // The mail-body ExpirationEnabled flag also follows the download-share period. It
                // is gated by the download-share conditions above and by its own change right.
                if (Globals.ThisAddIn.RegistrySettings.GetEmailBodyCryptoSettings().ExpirationEnabled.IsChangeAllowed)
                {
                    if (defaultConfig.DownloadShareDefaultExpirationPeriodInDays > 0)
                    {
                        Globals.ThisAddIn.RegistrySettings.GetEmailBodyCryptoSettings().ExpirationEnabled.SettingValue = true;
                    }
                    else
                    {
                        Globals.ThisAddIn.RegistrySettings.GetEmailBodyCryptoSettings().ExpirationEnabled.SettingValue = false;
                    }
                }
            }

            // ul settings expiration enabled / set
            if (Globals.ThisAddIn.RegistrySettings.GetULSettings().LastExpirationAfter.IsChangeAllowed &&
                Globals.ThisAddIn.RegistrySettings.GetULSettings().LastExpirationAfterChangedByRemoteServer.SettingValue)
            {
                // Upload settings use the server's file-upload period under the same rule: a
                // positive period copies the days and enables expiry, otherwise expiry is only
                // disabled.
                if (defaultConfig.FileUploadDefaultExpirationPeriodInDays > 0)
                {

                    Globals.ThisAddIn.RegistrySettings.GetULSettings().LastExpirationAfter.SettingValue = defaultConfig.FileUploadDefaultExpirationPeriodInDays;
                }
                if (Globals.ThisAddIn.RegistrySettings.GetULSettings().ExpirationEnabled.IsChangeAllowed)
                {
                    if (defaultConfig.FileUploadDefaultExpirationPeriodInDays > 0)
                    {
                        Globals.ThisAddIn.RegistrySettings.GetULSettings().ExpirationEnabled.SettingValue = true;
                    }
                    else
                    {
                        Globals.ThisAddIn.RegistrySettings.GetULSettings().ExpirationEnabled.SettingValue = false;
                    }
                }
            }

            // ul share expiration enabled / set
            if (Globals.ThisAddIn.RegistrySettings.GetULShareSettings().LastExpirationAfter.IsChangeAllowed &&
                Globals.ThisAddIn.RegistrySettings.GetULShareSettings().LastExpirationAfterChangedByRemoteServer.SettingValue)
            {
                // Upload shares use the upload-share period, under the same rule.
                if (defaultConfig.UploadShareDefaultExpirationPeriodInDays > 0)
                {
                    Globals.ThisAddIn.RegistrySettings.GetULShareSettings().LastExpirationAfter.SettingValue = defaultConfig.UploadShareDefaultExpirationPeriodInDays;
                }
                if (Globals.ThisAddIn.RegistrySettings.GetULShareSettings().ExpirationEnabled.IsChangeAllowed)
                {
                    if (defaultConfig.UploadShareDefaultExpirationPeriodInDays > 0)
                    {
                        Globals.ThisAddIn.RegistrySettings.GetULShareSettings().ExpirationEnabled.SettingValue = true;
                    }
                    else
                    {
                        Globals.ThisAddIn.RegistrySettings.GetULShareSettings().ExpirationEnabled.SettingValue = false;
                    }

                }
            }

        }
    }
}
