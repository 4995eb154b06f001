/*
 * Asks for a password in one of three modes: a personal decryption password, a share password for
 * an encrypted share, or an optional share password without encryption. The constructor stores the
 * mode, sets the UI culture and calls PrepareContent, which shows one of two password controls for
 * that mode. On OK a mode-specific validation runs; any exception keeps the window open, otherwise
 * DialogResult becomes true. After the dialog closes, callers read GetPassword and UsePassword,
 * which also pick the control by mode. Decryption mode also passes the password to the API, checks
 * the key pair and saves it in the user registry settings.
 */
using System;
using System.Windows;
using MELNORIX.Classes;
using MELNORIX.Classes.Exceptions;
using MELNORIX.Classes.Utils;
using MELNORIX.Properties;
using MELNORIX.Ui.UserControls;

namespace MELNORIX.Ui.WindowControls
{
    public partial class WindowPasswordInput
    {
        /// <summary>
        /// Picks which password control is shown, how it is set up and how OK validates it.
        /// </summary>
        public enum Usage
        {
            DecryptionPassword = 0,
            SharePasswordWithoutEncryption = 1,
            SharePasswordWithEncryption = 2
        }

        private readonly Usage UsageCase;
        private static readonly log4net.ILog LOG = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public WindowPasswordInput(Usage usage, String title = "", String infoMessage = "")
        {
            InitializeComponent();
            UsageCase = usage;
            // Set before PrepareContent so the Strings lookups made there and later resolve in the
            // add-in's language.
            System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(Globals.ThisAddIn.GetLanguageId());
            PrepareContent(title, infoMessage);
        }

        private void PrepareContent(String title, String message)
        {
            Icon = ImageHandler.ConvertBitmapToBitmapImage(ImageHandler.LoadBrandingImage(
                ImageHandler.BrandingImageType.Squared,
                ImageHandler.WINDOW_ICON_SIZE,
                ImageHandler.WINDOW_ICON_SIZE));
            // A blank title falls back to the default password-input title; either way the product
            // name is prefixed.
            if (String.IsNullOrWhiteSpace(title))
            {
                Title = ""+Globals.ThisAddIn.RegistrySettings.GetInstabrandSettings().ProductName.SettingValue + " - " + Strings.UI_PasswordInput_Title;
            }
            else
            {
                Title = "" + Globals.ThisAddIn.RegistrySettings.GetInstabrandSettings().ProductName.SettingValue + " - " + title;
            }
            
            // With no message, the description block is collapsed instead of left empty.
            if (String.IsNullOrWhiteSpace(message))
            {
                TextBlock_Description.Visibility = Visibility.Collapsed;
            }
            else
            {
                TextBlock_Description.Text = message;
            }

            // There is no default branch, so a value outside the enum leaves both controls as the
            // XAML defines them.
            switch (UsageCase)
            {
                case Usage.DecryptionPassword:
                    PrepareDecryptionPasswordUsage();
                    break;
                case Usage.SharePasswordWithEncryption:
                    PrepareSharePasswordWithEncryption();
                    break;
                case Usage.SharePasswordWithoutEncryption:
                    PrepareSharePasswordWithoutEncryption();
                    break;
            }
        }

        /// <summary>
        /// Decryption mode hides Cancel, so the user can only leave through a validated OK; copy
        /// and generate are hidden as well.
        /// </summary>
        private void PrepareDecryptionPasswordUsage()
        {
            TextBlock_Description.Width = 300;
            Control_PasswordWithOption.Visibility = Visibility.Collapsed;
            Control_PasswordWithoutOption.SetUsage(UserControlPasswordInput.Usage.DecryptionPassword);
            Control_PasswordWithoutOption.Visibility = Visibility.Visible;
            Control_PasswordWithoutOption.CopyVisibility = Visibility.Collapsed;
            Control_PasswordWithoutOption.GenerateVisibility = Visibility.Collapsed;
            Button_Cancel.Visibility = Visibility.Collapsed;
        }

        private void PrepareSharePasswordWithEncryption()
        {
            Control_PasswordWithOption.Visibility = Visibility.Collapsed;
            Control_PasswordWithoutOption.SetUsage(UserControlPasswordInput.Usage.EncryptedSharePassword);
            Control_PasswordWithoutOption.Visibility = Visibility.Visible;
            Button_Cancel.Visibility = Visibility.Collapsed;

            // With the standard-password option on, the field is prefilled with the last password
            // stored in the general options.
            if (Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().UseStandardPassword.SettingValue)
            {
                Control_PasswordWithoutOption.UpdatePassword(Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().LastPassword.SettingValue);
            }
        }

        private void PrepareSharePasswordWithoutEncryption()
        {
            Control_PasswordWithOption.Visibility = Visibility.Visible;
            Control_PasswordWithoutOption.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Returns an empty string for a mode outside the three cases.
        /// </summary>
        public String GetPassword()
        {
            var password = "";
            switch (UsageCase)
            {
                case Usage.DecryptionPassword:
                    password = Control_PasswordWithoutOption.GetPassword();
                    break;
                case Usage.SharePasswordWithEncryption:
                    password = Control_PasswordWithoutOption.GetPassword();
                    break;
                case Usage.SharePasswordWithoutEncryption:
                    password = Control_PasswordWithOption.GetPassword();
                    break;
            }
            return password;
        }

        /// <summary>
        /// Only the mode without encryption lets the user opt out of a password; every other mode
        /// reports true.
        /// </summary>
        public bool UsePassword()
        {
            switch (UsageCase)
            {
                default:
                    return true;
                case Usage.SharePasswordWithoutEncryption:
                    return Control_PasswordWithOption.UsePassword();
            }
        }

        /// <summary>
        /// Blank input throws at once. Otherwise the password is handed to the API before
        /// Util.IsValidKeyPairPassword runs, and is saved to the user registry only when that check
        /// passes.
        /// </summary>
        private void ValidateDecryptionPasswordUsage()
        {
            try {
                var password = Control_PasswordWithoutOption.GetPassword();
                if (string.IsNullOrWhiteSpace(password))
                {
                    throw new DracoonAddInException(Strings.UI_PasswordInput_Error_EncryptionPasswordEmpty, AddInExceptionCauses.PasswordValidation);
                }
                else
                {//Check if its the right password
                    Globals.ThisAddIn.Api.SetUserPersonalDecryptionPassword(password);

                    if (Util.IsValidKeyPairPassword())
                    {
                        //Test successful, pwd ok
                        Globals.ThisAddIn.RegistrySettings.GetUserRegistrySettings().EncryptionPassword.SettingValue = password;
                        Globals.ThisAddIn.RegistrySettings.GetUserRegistrySettings().Save();
                    }
                    else
                    {//Set it invalid and throw a new exception..
                        Globals.ThisAddIn.Api.SetUserPersonalDecryptionPassword(null);
                        throw new DracoonAddInException(Strings.CryptoError_1, AddInExceptionCauses.PasswordValidation);
                    }
                }
            }
            catch (DracoonAddInException e)
            {
                // Falls back to the exception's Message when it has no localized text, so the
                // control always shows some error.
                if (string.IsNullOrWhiteSpace(e.LocalizedErrorMessage))
                {
                    Control_PasswordWithoutOption.SetErrorMessage(e.Message);
                }
                else
                {
                    Control_PasswordWithoutOption.SetErrorMessage(e.LocalizedErrorMessage);
                }
                // Clears the API password on every failure, including a blank entry, so a rejected
                // password is not left set.
                Globals.ThisAddIn.Api.SetUserPersonalDecryptionPassword(null);
                // Rethrown so Button_OK_Clicked logs it and returns without closing the dialog.
                throw e;
            }
        }

        private void ValidateSharePasswordWithoutEncryptionUsage()
        {
            // Any exception from this or the encrypted-share validator below reaches
            // Button_OK_Clicked, which keeps the dialog open.
            Control_PasswordWithOption.Validate();
        }

        private void ValidateSharePasswordWithEncryptionUsage()
        {
            Control_PasswordWithoutOption.ValidatePassword();
        }

        /// <summary>
        /// Puts the caret in whichever password control PrepareContent made visible.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Activate();
            if (Control_PasswordWithOption.Visibility == Visibility.Visible)
            {
                Control_PasswordWithOption.Control_PasswordInput.FocusPasswordInputField();
            }
            else
            {
                Control_PasswordWithoutOption.FocusPasswordInputField();
            }
        }

        private void Button_OK_Clicked(object sender, EventArgs e)
        {
            // A failed validation is only logged here; the visible control is expected to show the
            // error itself, as the decryption path does with SetErrorMessage.
            try
            {
                switch (UsageCase)
                {
                    case Usage.DecryptionPassword:
                        ValidateDecryptionPasswordUsage();
                        break;
                    case Usage.SharePasswordWithoutEncryption:
                        ValidateSharePasswordWithoutEncryptionUsage();
                        break;
                    case Usage.SharePasswordWithEncryption:
                        ValidateSharePasswordWithEncryptionUsage();
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                Config.LogException(LOG, "Error on validating password. [Usage: " + UsageCase.ToString() + "]", ex);
                return;
            }

            try
            {
                // WPF throws if the window was not opened as a dialog; Close is the fallback then.
                DialogResult = true;
            }
            catch (Exception)
            {
                Close();
            }
        }

        private void Button_Cancel_Click(object sender, EventArgs e)
        {
            try
            {
                // Reports cancellation to a ShowDialog caller, with Close as the fallback when the
                // window is not a dialog.
                DialogResult = false;
            }
            catch(Exception)
            {
                Close();
            }
        }
    }
}
