/*
 * Shows a window that asks for share settings for a manual download share. The constructor stores
 * the two encryption flags and then builds the content. If the mail body crypto option is enabled,
 * the window hosts a mail encryption settings control; otherwise it hosts a download share
 * settings control, so only one of the two control fields is set. OK validates that control and
 * copies its settings into settedSettings, which stays null unless OK succeeds.
 */
using MELNORIX.Classes.OutlookHandling;
using MELNORIX.Classes.Utils;
using MELNORIX.Ui.UserControls;
using log4net;
using System;
using System.Windows;
using Util = MELNORIX.Classes.Utils.Util;

namespace MELNORIX.Ui.WindowControls
{
    /// <summary>
    /// Interaction logic for WindowManualDownloadShare.xaml
    /// </summary>
    public partial class WindowManualDownloadShare : Window
    {
        private static readonly ILog LOG = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        private readonly bool HasEncryptedUploads;
        private readonly bool HasEncryptedShares;
        internal UserControlDLShareWithUploadSettings dlShareSettings;
        internal UserControlMailEncryptionSettings mailBodyCryptoSettings;
        internal DracoonShareSetting settedSettings;
        public WindowManualDownloadShare(bool includeUploadSection, bool hasEncryptedUploads, bool hasEncryptedShares)
        {
            InitializeComponent();
            this.HasEncryptedUploads = hasEncryptedUploads;
            this.HasEncryptedShares = hasEncryptedShares;
            // The flags must be stored before this call, because PrepareContent passes them to the
            // share settings control.
            this.PrepareContent(includeUploadSection);
        }

        private void PrepareContent(bool includeUploadSection)
        {
            // The same registry option that picks the title at 34 also picks which control is
            // built at 43, so the title always matches the control shown.
            string title = Properties.Strings.UI_Settings_DLShare_Manual_Title;
            if (Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().MailBodyCryptoEnabled.SettingValue)
            {
                title = Properties.Strings.UI_Settings_MailBodyCrypto_Manual_Title;
            }
            this.Title = Globals.ThisAddIn.RegistrySettings.GetInstabrandSettings().ProductName.SettingValue + " - " + title;
            this.Icon = MELNORIX.Classes.Utils.ImageHandler.ConvertBitmapToBitmapImage(MELNORIX.Classes.Utils.ImageHandler.LoadBrandingImage(ImageHandler.BrandingImageType.Squared,
                ImageHandler.WINDOW_ICON_SIZE, ImageHandler.WINDOW_ICON_SIZE));
            // The control is added only while the panel is empty, so a repeated call never stacks
            // a second settings control.
            if (this.Content.Children.Count == 0)
            {
                if (Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().MailBodyCryptoEnabled.SettingValue)
                {
                    mailBodyCryptoSettings = new UserControlMailEncryptionSettings(UserControlMailEncryptionSettings.UsageCase.AlwaysAskSettings, false, true, true, true);
                    this.Content.Children.Add(mailBodyCryptoSettings);
                } else
                {
                    dlShareSettings = new UserControlDLShareWithUploadSettings(HasEncryptedUploads, HasEncryptedShares,
                        UserControlDLShareWithUploadSettings.UsageCase.AlwaysAskSettings, includeUploadSection, false, true, true, true);
                    this.Content.Children.Add(dlShareSettings);
                }
            }
        }

        private void Button_OK_Click(object sender, EventArgs e)
        {
            try
            {
                // A null dlShareSettings means the mail body crypto branch ran, so
                // mailBodyCryptoSettings is the control that was built.
                if(dlShareSettings != null)
                {
                    if (!dlShareSettings.ValidateInput())
                    {
                        // Returning here keeps the window open so the user can correct the input.
                        return;
                    }
                    settedSettings = dlShareSettings.GetSettings();
                } else
                {
                    if (!mailBodyCryptoSettings.ValidateInput())
                    {
                        return;
                    }
                    settedSettings = mailBodyCryptoSettings.GetSettings();
                }
            }
            catch (Classes.Exceptions.DracoonAddInException ex)
            {
                // A DracoonAddInException from validation or GetSettings is logged and shown, and
                // the window stays open.
                Classes.Config.LogException(LOG, ex.Message, ex);
                Util.ShowMessageBox(ex.LocalizedErrorMessage, Title, MessageBoxImage.Error);
                return;
            }
            try
            {
                // Setting DialogResult throws InvalidOperationException when the window was not
                // opened with ShowDialog, so the catch falls back to a plain Close.
                this.DialogResult = true;
            }
            catch (Exception)
            {
                this.Close();
            }
        }

        private void Button_Cancel_Click(object sender, EventArgs e)
        {
            try
            {
                // Uses the same Close fallback as OK, and settedSettings is left unset.
                this.DialogResult = false;
            }
            catch (Exception)
            {
                this.Close();
            }
        }
    }
}
