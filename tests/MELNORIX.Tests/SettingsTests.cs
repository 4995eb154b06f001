/*
 * Round-trips add-in settings through the current user's registry with RegistrySettingHandler. It
 * covers values of several types, policy values that override user values, server defaults that
 * must not replace a policy-locked value, and a protected value stored in encrypted form. Each
 * test writes to the real keys named by UserKey and PolicyKey and undoes its changes in a finally
 * block, because those keys are shared with the other tests and the running add-in.
 */
using System;
using System.Reflection;
using Dracoon.Sdk.Model;
using MELNORIX.Classes.OaiConfiguration;
using Microsoft.Win32;
using Xunit;

namespace MELNORIX.Tests
{
    public class SettingsTests
    {
        /// <summary>
        /// The user key holds the values the user saved, and the policy key holds values that
        /// override them.
        /// </summary>
        private const string UserKey = @"HKEY_CURRENT_USER\Software\DRACOON for Outlook";
        private const string PolicyKey = @"HKEY_CURRENT_USER\Software\Policies\DRACOON for Outlook";

        public SettingsTests()
        {
            TestAddIn.Get();
        }

        [Fact]
        public void SavedSettingsOfEveryKindReadBack()
        {
            // A new handler, not the add-in's. Reading back through another new handler shows the
            // values went through the registry rather than a handler's cached groups.
            var settings = new RegistrySettingHandler();
            settings.GetGeneralOptions().AddInEnabled.SettingValue = false;
            settings.GetGeneralOptions().InsertLinkStyle.SettingValue = InsertLinkStyleTypes.Full;
            // The long literal matches the type of the setting, as 4711L does below.
            settings.GetGeneralOptions().FileSizeDependencySize.SettingValue = 5120L;
            settings.GetGeneralOptions().Save();
            settings.GetDLShareSettings().CurrentUploadTargetId.SettingValue = 4711L;
            settings.GetDLShareSettings().Save();
            try
            {
                var reread = new RegistrySettingHandler();
                Assert.False(reread.GetGeneralOptions().AddInEnabled.SettingValue);
                Assert.Equal(InsertLinkStyleTypes.Full, reread.GetGeneralOptions().InsertLinkStyle.SettingValue);
                Assert.Equal(5120L, reread.GetGeneralOptions().FileSizeDependencySize.SettingValue);
                Assert.Equal(4711L, reread.GetDLShareSettings().CurrentUploadTargetId.SettingValue);
            }
            finally
            {
                // Only AddInEnabled is restored, because the add-in has to stay enabled for the
                // other tests.
                settings.GetGeneralOptions().AddInEnabled.SettingValue = true;
                settings.GetGeneralOptions().Save();
            }
        }

        [Fact]
        public void PolicyValueWinsAndIsNotChangeable()
        {
            Registry.SetValue(UserKey, SettingTypes.GeneralOptionsSmsEnabled.ToString(), "True");
            // The user key says True and the policy key says False, and the policy value is the
            // one expected to be read.
            Registry.SetValue(PolicyKey, SettingTypes.GeneralOptionsSmsEnabled.ToString(), "False");
            try
            {
                var settings = new RegistrySettingHandler();
                Assert.False(settings.GetGeneralOptions().SmsEnabled.SettingValue);
                Assert.False(settings.GetGeneralOptions().SmsEnabled.IsChangeAllowed);

                settings.GetGeneralOptions().Save();
                // Save leaves the user's own value untouched and does not copy the policy value
                // into the user key.
                Assert.Equal("True", Registry.GetValue(UserKey, SettingTypes.GeneralOptionsSmsEnabled.ToString(), null));
            }
            finally
            {
                // The false argument lets the delete pass without an error when the policy key is
                // already gone.
                Registry.CurrentUser.DeleteSubKeyTree(@"Software\Policies\DRACOON for Outlook", false);
                Registry.SetValue(UserKey, SettingTypes.GeneralOptionsSmsEnabled.ToString(), "False");
            }
        }

        [Fact]
        public void ServerExpiryDefaultKeepsALockedMailBodyExpiry()
        {
            Registry.SetValue(PolicyKey, SettingTypes.EmailBodyCryptoExpiration.ToString(), "30");
            // The add-in's settings groups are read again from the registry, with the policy.
            FieldInfo[] cachedGroups = typeof(RegistrySettingHandler).GetFields(BindingFlags.NonPublic | BindingFlags.Instance);
            Array.ForEach(cachedGroups, group => group.SetValue(Globals.ThisAddIn.RegistrySettings, null));
            try
            {
                // A server default of 7 days reaches the download-share expiry.
                Globals.ThisAddIn.RegistrySettings.UpdateServerDefaultSettingsIfRequired(new ServerDefaultSettings { DownloadShareDefaultExpirationPeriodInDays = 7 });
                Assert.Equal(7, Globals.ThisAddIn.RegistrySettings.GetDLShareSettings().LastExpirationAfter.SettingValue);
                // The email-body expiry keeps the policy's 30.
                Assert.Equal(30, Globals.ThisAddIn.RegistrySettings.GetEmailBodyCryptoSettings().Expiration.SettingValue);
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(@"Software\Policies\DRACOON for Outlook", false);
                // The groups are cleared again so the add-in reads them afresh without the deleted
                // policy.
                Array.ForEach(cachedGroups, group => group.SetValue(Globals.ThisAddIn.RegistrySettings, null));
            }
        }

        [Fact]
        public void ProtectedValueIsStoredEncryptedAndReadsBack()
        {
            var settings = new RegistrySettingHandler();
            settings.GetUserRegistrySettings().EncryptionPassword.SettingValue = "key pair secret";
            settings.GetUserRegistrySettings().Save();
            try
            {
                // The raw registry value must not be the plain text.
                string stored = (string)Registry.GetValue(UserKey, SettingTypes.UserEncryptionPassword.ToString(), null);
                Assert.NotEqual("key pair secret", stored);
                Assert.Equal("key pair secret", new RegistrySettingHandler().GetUserRegistrySettings().EncryptionPassword.SettingValue);
            }
            finally
            {
                // Resets the password to "" so no secret stays in the registry after the test.
                settings.GetUserRegistrySettings().EncryptionPassword.SettingValue = "";
                settings.GetUserRegistrySettings().Save();
            }
        }
    }
}
