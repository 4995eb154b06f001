/*
 * Hosts the settings dialog. A menu list selects which of six content grids is visible, and each
 * grid's user control is created the first time its menu item is selected. The constructor's usage
 * type decides which item starts selected. For the download-share and mail-body-encryption cases,
 * that grid is filled with a control in enforced-default mode before the selection runs. On OK,
 * every control that has been created is validated and saved in a fixed order; the first failure
 * switches the menu to the failing page and leaves the window open.
 */
using MELNORIX.Classes;
using MELNORIX.Classes.Exceptions;
using MELNORIX.Classes.Utils;
using MELNORIX.Ui.UserControls;
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MELNORIX.Ui.WindowControls
{
    /// <summary>
    /// Logic for WindowSettings.xaml
    /// </summary>
    public partial class WindowSettings : Window
    {
        /// <summary>
        /// LoadContents reads this value to pick the starting page. DefineDLShareWithUploadSettings
        /// and DefineMailBodyCryptoSettings also build their page in enforced-default mode.
        /// DefineUploadSettings changes the argument that Button_OK_Click passes to the upload
        /// check.
        /// </summary>
        public enum WindowUsageTypes
        {
            DefineDLShareWithUploadSettings = 0,

            DefineMailBodyCryptoSettings,

            Default,

            DefineUploadSettings,

            DefaultPassword,
        }

        /// <summary>
        /// Passed unchanged to both the enforced-default download-share control and the one created
        /// when its page is first selected.
        /// </summary>
        readonly bool EncryptedUploads;
        readonly bool EncryptedShares;

        /// <summary>
        /// Each of these stays null until its page is first selected, or until LoadContents runs
        /// for the two enforced cases. Button_OK_Click uses null to skip pages the user never
        /// opened.
        /// </summary>
        internal UserControlGeneralSettings generalSettingsControl;
        internal UserControlDLShareWithUploadSettings dlShareSettings;
        internal UserControlULSettings ulSettings;
        internal UserControlMailEncryptionSettings mailBodyCryptoSettings;
        internal UserControlAccount account;
        internal UserControlAdvancedSettings advanced;

        readonly WindowUsageTypes useFor = WindowUsageTypes.Default;

        #region Events

        /// <summary>
        /// Initializes a new instance of the <see cref="WindowSettings" /> class.
        /// </summary>
        /// <param name="useFor">The usage of the window.</param>
        /// <param name="encryptedUploadsIncluded">if set to <c>true</c> [encrypted files included].</param>
        /// <param name="encryptedSharesIncluded">if set to <c>true</c> [encrypted shares included].</param>
        public WindowSettings(WindowUsageTypes useFor = WindowUsageTypes.Default, bool encryptedUploadsIncluded = false, bool encryptedSharesIncluded = false)
        {
            // The fields are assigned before InitializeComponent and LoadContents because
            // LoadContents reads them when choosing and building the starting page.
            this.useFor = useFor;
            EncryptedUploads = encryptedUploadsIncluded;
            EncryptedShares = encryptedSharesIncluded;

            InitializeComponent();
            LoadContents();
            LoadBrandableContent();
        }

        /// <summary>
        /// Loads the contents.
        /// </summary>
        void LoadContents()
        {
            // The tooltip shows the same configured address that Button_Ingredient_Logo_Click
            // opens.
            Button_Ingredient_logo.ToolTip = Config.DRACOON_HOMEPAGE;

            #region E2E disabled check

            // When the server settings report encryption as disabled, the mail body encryption
            // page is removed from the menu.
            if (!Globals.ThisAddIn.RegistrySettings.GetServerSettings().CryptoEnabled.SettingValue)
            {
                ListBoxItem_MenuEmailBodyCrypto.Visibility = Visibility.Collapsed;
            }

            #endregion

            #region By UsageCase
            if (useFor == WindowUsageTypes.DefineDLShareWithUploadSettings)
            {
                // The control is added before the menu item is selected, so the grid is no longer
                // empty when ListBox_Menu_SelectionChanged runs. That handler's creation branch,
                // which would build a DefaultSettings control, is then skipped.
                dlShareSettings = new UserControlDLShareWithUploadSettings(
                    EncryptedUploads,
                    EncryptedShares,
                    UserControlDLShareWithUploadSettings.UsageCase.EnforcedDefaultSettings,
                    true, true, false, false, false
                );
                Grid_Content_ShareDL.Children.Add(dlShareSettings);
                ListBoxItem_MenuShareDL.IsSelected = true;
            }
            else if (useFor == WindowUsageTypes.DefineMailBodyCryptoSettings)
            {
                // This follows the same order as the download-share case: the control is added
                // first, so the selection handler keeps this enforced-default control.
                mailBodyCryptoSettings = new UserControlMailEncryptionSettings(
                     UserControlMailEncryptionSettings.UsageCase.EnforcedDefaultSettings, true, false, false, false
                );
                Grid_Content_MailBodyCrypto.Children.Add(mailBodyCryptoSettings);
                ListBoxItem_MenuEmailBodyCrypto.IsSelected = true;
            }
            else if (useFor == WindowUsageTypes.DefineUploadSettings)
            {
                ListBoxItem_MenuUL.IsSelected = true;
            }
            else if (useFor == WindowUsageTypes.DefaultPassword)
            {
                // Selects General, whose control the selection handler creates; Window_Loaded then
                // moves focus to its password field.
                ListBoxItem_MenuGeneral.IsSelected = true;
            }
            else
            {
                ListBoxItem_MenuGeneral.IsSelected = true;
            }
            #endregion
        }

        /// <summary>
        /// Loads the brandable content.
        /// </summary>
        internal void LoadBrandableContent()
        {
            // The title joins the product name from the registry settings with the localized
            // settings title. The logo is rendered at the image element's layout width and height.
            Title = string.Format("{0} - {1}", Globals.ThisAddIn.RegistrySettings.GetInstabrandSettings().ProductName.SettingValue, Properties.Strings.UI_Settings_Title);

            // Logo
            Image_Ingredient_Logo.Source = ImageHandler.ConvertBitmapToBitmapImage(ImageHandler.LoadBrandingImage(ImageHandler.BrandingImageType.Ingredient, (int)Image_Ingredient_Logo.Width, (int)Image_Ingredient_Logo.Height));
            Icon = ImageHandler.ConvertBitmapToBitmapImage(ImageHandler.LoadBrandingImage(ImageHandler.BrandingImageType.Squared, ImageHandler.WINDOW_ICON_SIZE, ImageHandler.WINDOW_ICON_SIZE));
        }


        /// <summary>
        /// Collapses all six grids and then shows the requested one, so exactly one page is
        /// visible; the argument is expected to be one of these six grids.
        /// </summary>
        private void SwitchGridContent(Grid showThisGrid)
        {
            Grid_Content_General.Visibility = Visibility.Collapsed;
            Grid_Content_ShareDL.Visibility = Visibility.Collapsed;
            Grid_Content_UL.Visibility = Visibility.Collapsed;
            Grid_Content_MailBodyCrypto.Visibility = Visibility.Collapsed;
            Grid_Content_Account.Visibility = Visibility.Collapsed;
            Grid_Content_Advanced.Visibility = Visibility.Collapsed;

            showThisGrid.Visibility = Visibility.Visible;
        }

        private void ListBox_Menu_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ListBox_Menu.SelectedItem == ListBoxItem_MenuGeneral)
            {
                SwitchGridContent(Grid_Content_General);

                // An empty grid marks a page not yet built. Each control is therefore created once
                // and keeps its edited state when the user switches away and back.
                if (Grid_Content_General.Children.Count == 0)
                {
                    generalSettingsControl = new UserControlGeneralSettings(UserControlGeneralSettings.GeneralSettingsUsage.Default);
                    Grid_Content_General.Children.Add(generalSettingsControl);
                }
            }
            else if (ListBox_Menu.SelectedItem == ListBoxItem_MenuShareDL)
            {
                SwitchGridContent(Grid_Content_ShareDL);

                if (Grid_Content_ShareDL.Children.Count == 0)
                {
                    dlShareSettings = new UserControlDLShareWithUploadSettings(
                        EncryptedUploads,
                        EncryptedShares,
                        UserControlDLShareWithUploadSettings.UsageCase.DefaultSettings,
                        true, true, false, false, false
                    );
                    Grid_Content_ShareDL.Children.Add(dlShareSettings);
                }
            }
            else if (ListBox_Menu.SelectedItem == ListBoxItem_MenuUL)
            {
                SwitchGridContent(Grid_Content_UL);

                if (Grid_Content_UL.Children.Count == 0)
                {
                    ulSettings = new UserControlULSettings(null);
                    Grid_Content_UL.Children.Add(ulSettings);
                }
            }
            else if (ListBox_Menu.SelectedItem == ListBoxItem_MenuEmailBodyCrypto)
            {
                SwitchGridContent(Grid_Content_MailBodyCrypto);

                if (Grid_Content_MailBodyCrypto.Children.Count == 0)
                {
                    mailBodyCryptoSettings = new UserControlMailEncryptionSettings(
                        UserControlMailEncryptionSettings.UsageCase.DefaultSettings, true, false, false, false
                    );
                    Grid_Content_MailBodyCrypto.Children.Add(mailBodyCryptoSettings);
                }
            }
            else if (ListBox_Menu.SelectedItem == ListBoxItem_MenuAccount)
            {
                SwitchGridContent(Grid_Content_Account);

                if (Grid_Content_Account.Children.Count == 0)
                {
                    account = new UserControlAccount();
                    Grid_Content_Account.Children.Add(account);
                }
            }
            else if (ListBox_Menu.SelectedItem == ListBoxItem_MenuAdvanced)
            {
                SwitchGridContent(Grid_Content_Advanced);

                if (Grid_Content_Advanced.Children.Count == 0)
                {
                    advanced = new UserControlAdvancedSettings();
                    Grid_Content_Advanced.Children.Add(advanced);
                }
            }
        }

        /// <summary>
        /// Window the loaded.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        private void Window_Loaded(object sender, EventArgs e)
        {
            // The null check covers the case where the General page was never built, so focusing
            // only happens once its control exists.
            if (useFor == WindowUsageTypes.DefaultPassword && generalSettingsControl != null)
            {
                generalSettingsControl.Control_PasswordWithOption.Control_PasswordInput.FocusPasswordInputField();
            }
        }

        /// <summary>
        /// Button_s the ingredient_ logo_ click.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        private void Button_Ingredient_Logo_Click(object sender, EventArgs e)
        {
            // Process.Start with an address string asks the shell to open it with its default
            // handler.
            Process.Start(Config.DRACOON_HOMEPAGE);
        }

        private void Button_OK_Click(object sender, EventArgs e)
        {
            #region Save Settings

            #region General
            // Pages are processed in this order: general, advanced, download share, upload, mail
            // body encryption. Each page saves as soon as it passes its check, so when a later
            // page fails, the earlier pages have already been stored before the method returns.
            if (generalSettingsControl != null)
            {
                try
                {
                    generalSettingsControl.Control_PasswordWithOption.Validate();
                }
                catch
                {
                    // Any exception from Validate counts as invalid input: the General page is
                    // brought back into view and the window stays open.
                    ListBoxItem_MenuGeneral.IsSelected = true;
                    return;
                }

                generalSettingsControl.Save();
            }
            #endregion

            #region Advanced
            // Advanced settings have no validation step and are saved whenever that page was
            // opened.
            if (advanced != null)
            {
                advanced.Save();
            }
            #endregion

            #region DL-Share
            if (dlShareSettings != null)
            {
                if (!dlShareSettings.ValidateInput())
                {
                    ListBoxItem_MenuShareDL.IsSelected = true;
                    return;
                }

                dlShareSettings.StoreSettings();
            }
            #endregion

            #region UL
            if (ulSettings != null)
            {
                try
                {
                    // True is passed only when the window was opened with DefineUploadSettings.
                    if (useFor == WindowUsageTypes.DefineUploadSettings)
                    {
                        ulSettings.CheckValues(true);
                    }
                    else
                    {
                        ulSettings.CheckValues(false);
                    }

                    ulSettings.Save();
                }
                catch (DracoonAddInException ex)
                {
                    // Brings the upload page into view so an inline error can be shown there.
                    // Every exception of this type ends at the return below, leaving the window
                    // open and skipping the mail body encryption page.
                    ListBoxItem_MenuUL.IsSelected = true;
                    Cursor = Cursors.Arrow;

                    if (ex.Cause == AddInExceptionCauses.UndefinedUploadTarget)
                    {
                        ulSettings.SetUploadTargetErrorMessage(ex.LocalizedErrorMessage);
                    }
                    else if (ex.Cause == AddInExceptionCauses.DracoonSDKException)
                    {
                        // Only SDK errors whose codes fall in the node and user ranges are shown
                        // next to the upload target; other API errors are shown in a message box.
                        Dracoon.Sdk.Error.DracoonApiException sdkEx = ex.InnerException as Dracoon.Sdk.Error.DracoonApiException;
                        // For example, code 5102 falls in the first range and is shown at the
                        // upload target, while 4107 is outside both ranges and goes to a message
                        // box. When the inner exception is not an API exception, nothing further
                        // is displayed.
                        if (sdkEx != null)
                        {
                            if ((sdkEx.ErrorCode.Code >= 5100 && sdkEx.ErrorCode.Code <= 5103) ||   // NODE ERRORS
                                (sdkEx.ErrorCode.Code >= 4101 && sdkEx.ErrorCode.Code <= 4106))     // USER ERRORS
                            {
                                ulSettings.SetUploadTargetErrorMessage(ex.LocalizedErrorMessage);
                            }
                            else
                            {
                                Util.ShowMessageBox(ex.LocalizedErrorMessage, Title, MessageBoxImage.Error);
                            }
                        }
                    }

                    return;
                }
            }
            #endregion

            #region MailBodyCrypto
            if (mailBodyCryptoSettings != null)
            {
                if (!mailBodyCryptoSettings.ValidateInput())
                {
                    ListBoxItem_MenuEmailBodyCrypto.IsSelected = true;
                    return;
                }

                mailBodyCryptoSettings.StoreSettings();
            }
            #endregion

            #endregion


            try
            {
                // This is reached only after every created page has passed. Setting DialogResult
                // closes a modal window; if the window was not shown with ShowDialog, WPF throws
                // InvalidOperationException, so Close is used instead.
                this.DialogResult = true;
            }
            catch (Exception)
            {
                this.Close();
            }
        }

        /// <summary>
        /// Button_s the cancel_ click.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        private void Button_Cancel_Click(object sender, EventArgs e)
        {
            try
            {
                // Cancel makes none of the Save or StoreSettings calls that Button_OK_Click makes,
                // then closes with the same DialogResult fallback.
                this.DialogResult = false;
            }
            catch (Exception)
            {
                this.Close();
            }
        }

        /// <summary>
        /// Handles the KeyUp event of the Window control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="KeyEventArgs" /> instance containing the event data.</param>
        private void Window_KeyUp(object sender, KeyEventArgs e)
        {
            if (advanced != null
                && advanced.IsVisible
                && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control
                && (Keyboard.Modifiers & ModifierKeys.Alt) == ModifierKeys.Alt
                && e.Key == Key.I)
            {
                advanced.TextBlock_SystemInfo.Text = Config.ReadSystemInformations(true);
            }
        }

        #endregion
    }
}
