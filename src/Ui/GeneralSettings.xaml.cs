/*
 * A settings window that loads stored account details and general options into its controls when
 * it opens and writes the options back when the user saves. The constructor fills every control
 * from the settings groups, and each option's change-allowed flag decides whether its control can
 * be edited. One click handler covers every button: logout clears stored credentials and
 * selections, delete removes the encryption password, save persists the options and closes, and
 * cancel just closes. A combo box handler rebuilds a sample link text, and a check box handler
 * keeps the size box's enabled state in step.
 */
using MELNORIX.Classes;
using MELNORIX.Classes.UtilClasses;
using MELNORIX.Properties;
using SdsApi;
using SdsApi.Model.Response.Exception;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using static MELNORIX.Classes.OaiConfiguration;

namespace MELNORIX.Ui
{
    public partial class GeneralSettings : System.Windows.Window
    {
        /// <summary>
        /// InitializeComponent must run first, because SetPredefinitions reads control widths and
        /// fills controls that only exist after it.
        /// </summary>
        public GeneralSettings()
        {
            InitializeComponent();
            SetPredefinitions();
        }

        /// <summary>
        /// Each option sets both the control's checked or value state, from SettingValue, and its
        /// IsEnabled, from IsChangeAllowed. Each icon is drawn from SVG bytes at the width of its
        /// image control.
        /// </summary>
        private void SetPredefinitions()
        {
            image_account_info.Source = ImageHandler.GenerateColoredBitmapImageFromSvgBytes(Config.SVGCOLOR_BRANDING_ICON, Properties.Resources.ico_account, (int)image_account_info.Width);
            // The server name is shown only in the LoggedIn state. In any other state the
            // not-logged-in text appears, even if a server is stored.
            lbl_server_value.Content = ApiCallManager.currentConnectionStatus == ApiCallManager.ApiConnectionStatus.LoggedIn ? Globals.ThisAddIn.RegistrySettings.GetServerSettings().TargetServer.SettingValue : Strings.generalsettings_lbl_server_value_notloggedin;
            // Hidden, not Collapsed, keeps the button's layout space, so the panel does not shift
            // after logout.
            btn_logout.Visibility = ApiCallManager.currentConnectionStatus == ApiCallManager.ApiConnectionStatus.LoggedIn ? Visibility.Visible : Visibility.Hidden;

            // The user label has three cases. If a password is stored or the user is not logged
            // in, it shows the stored name when logged in and the not-logged-in text otherwise. If
            // the user is logged in without a password, it shows the OAuth text only when both
            // token values are non-empty. For example, logged in with no password and an access
            // token but an empty refresh token falls through to the not-saved text.
            if (!string.IsNullOrWhiteSpace(Globals.ThisAddIn.RegistrySettings.GetUserRegistrySettings().Password.SettingValue) || ApiCallManager.currentConnectionStatus != ApiCallManager.ApiConnectionStatus.LoggedIn)
            {
                lbl_user_value.Content = ApiCallManager.currentConnectionStatus == ApiCallManager.ApiConnectionStatus.LoggedIn ? Globals.ThisAddIn.RegistrySettings.GetUserRegistrySettings().Name.SettingValue : Strings.generalsettings_lbl_user_value_notloggedin;
            }
            else if (!string.IsNullOrEmpty(Globals.ThisAddIn.RegistrySettings.GetUserRegistrySettings().OAuthToken.SettingValue) && !string.IsNullOrEmpty(Globals.ThisAddIn.RegistrySettings.GetUserRegistrySettings().OAuthRefreshToken.SettingValue))
            {
                lbl_user_value.Content = Strings.generalsettings_lbl_user_value_oauth;
            }
            else
            {
                lbl_user_value.Content = Strings.generalsettings_lbl_user_value_notsaved;
            }

            // The private key section appears only when an encryption password is stored.
            // Collapsed removes its layout space entirely.
            grid_privatekey.Visibility = !string.IsNullOrWhiteSpace(Globals.ThisAddIn.RegistrySettings.GetUserRegistrySettings().EncryptionPassword.SettingValue) ? Visibility.Visible : Visibility.Collapsed;

            image_sharelinkconv_info.Source = ImageHandler.GenerateColoredBitmapImageFromSvgBytes(Config.SVGCOLOR_BRANDING_ICON, Properties.Resources.ico_send_automatic_properties, (int)image_sharelinkconv_info.Width);
            check_autoshare_size.IsEnabled = Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().ConvertAlwaysIfAttachmentIsHigherThanSizeEnabled.IsChangeAllowed;
            check_autoshare_size.IsChecked = Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().ConvertAlwaysIfAttachmentIsHigherThanSizeEnabled.SettingValue;
            // The stored size is divided by 1024 for display, and save multiplies by 1024 again. A
            // stored 10240 shows as 10, and saving 10 stores 10240.
            updown_shareoverthisvalue.Value = Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().ConvertAlwaysIfAttachmentIsHigherThanSize.SettingValue / 1024;
            // The size box is editable only when auto-share is ticked and the size setting itself
            // may be changed. The check box handler repeats this rule.
            updown_shareoverthisvalue.IsEnabled = (bool)check_autoshare_size.IsChecked && Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().ConvertAlwaysIfAttachmentIsHigherThanSize.IsChangeAllowed;

            image_mobile_info.Source = ImageHandler.GenerateColoredBitmapImageFromSvgBytes(Config.SVGCOLOR_BRANDING_ICON, Properties.Resources.ico_contact_mobilenumber_properties, (int)image_mobile_info.Width);
            radio_saveinoutlook.IsEnabled = Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().MobileNumberHandling.IsChangeAllowed;
            // The two radio buttons share one setting and one IsChangeAllowed flag. Each is
            // checked only when the stored value equals its own type.
            radio_saveinoutlook.IsChecked = Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().MobileNumberHandling.SettingValue == MobileNumberHandlingTypes.SaveInOutlook ? true : false;
            radio_neversave.IsEnabled = Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().MobileNumberHandling.IsChangeAllowed;
            radio_neversave.IsChecked = Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().MobileNumberHandling.SettingValue == MobileNumberHandlingTypes.NeverSave ? true : false;

            image_linkstyle_info.Source = ImageHandler.GenerateColoredBitmapImageFromSvgBytes(Config.SVGCOLOR_BRANDING_ICON, Properties.Resources.ico_linkstyle_properties, (int)image_linkstyle_info.Width);
            // Like the mobile number pair, both insert-position radios follow the single
            // InsertIntoMailPosition setting.
            radio_sharelink_insert_beginning.IsEnabled = Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().InsertIntoMailPosition.IsChangeAllowed;
            radio_sharelink_insert_beginning.IsChecked = Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().InsertIntoMailPosition.SettingValue == InsertIntoMailPositionTypes.BeginningOfMail ? true : false;
            radio_sharelink_insert_cursor.IsEnabled = Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().InsertIntoMailPosition.IsChangeAllowed;
            radio_sharelink_insert_cursor.IsChecked = Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().InsertIntoMailPosition.SettingValue == InsertIntoMailPositionTypes.AtCursor ? true : false;

            // Items are label-and-style pairs. The combo handler casts SelectedItem back to this
            // pair type, so added items must keep it.
            combo_linkstyle.Items.Add(new KeyValuePair<string, InsertLinkStyleTypes>(Strings.generalsettings_combo_linkstyle_0, InsertLinkStyleTypes.Short));
            combo_linkstyle.Items.Add(new KeyValuePair<string, InsertLinkStyleTypes>(Strings.generalsettings_combo_linkstyle_1, InsertLinkStyleTypes.Full));
            combo_linkstyle.SelectedValue = Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().InsertLinkStyle.SettingValue;

            lbl_version.Content = Utils.GetProductVersion();
        }

        /// <summary>
        /// One handler serves all buttons and tells them apart by comparing sender with each button
        /// field. Any other sender does nothing.
        /// </summary>
        private void ButtonClicked(object sender, EventArgs e)
        {
            if (sender == btn_logout)
            {
                try
                {
                    // The ribbon is refreshed only when the server confirms the logout. The local
                    // credentials below are cleared either way, also when the call throws an
                    // ApiException.
                    if (ApiCallManager.PostUserLogout(new SdsApi.Model.Request.RequestPostUserLogout(Globals.ThisAddIn.RegistrySettings.GetServerSettings().TargetServer.SettingValue, false), Properties.BrandingConfig.branding_id, Assembly.GetExecutingAssembly().GetName().Version.ToString()))
                    {
                        SdsMainRibbon.RefreshRibbon(new string[0]);
                    }
                }
                catch (ApiException)
                {
                }
                // These label resets and the clearing below run whether the logout call returned
                // true, returned false or threw an ApiException.
                lbl_server_value.Content = Strings.generalsettings_lbl_server_value_notloggedin;
                lbl_user_value.Content = Strings.generalsettings_lbl_user_value_notloggedin;

                // The logout request above reads TargetServer, so it must be built before this
                // value is cleared. The upload target id is reset to -1, and SaveAll then persists
                // every settings group in one step.
                Globals.ThisAddIn.RegistrySettings.GetServerSettings().TargetServer.SettingValue = "";
                Globals.ThisAddIn.RegistrySettings.GetShareSettings().CurrentUploadTargetId.SettingValue = -1;
                Globals.ThisAddIn.RegistrySettings.GetShareSettings().CurrentUploadTargetPath.SettingValue = "";
                Globals.ThisAddIn.RegistrySettings.GetUserRegistrySettings().Name.SettingValue = "";
                Globals.ThisAddIn.RegistrySettings.GetUserRegistrySettings().Password.SettingValue = "";
                Globals.ThisAddIn.RegistrySettings.GetUserRegistrySettings().OAuthToken.SettingValue = "";
                Globals.ThisAddIn.RegistrySettings.GetUserRegistrySettings().OAuthRefreshToken.SettingValue = "";
                Globals.ThisAddIn.RegistrySettings.GetUserRegistrySettings().EncryptionPassword.SettingValue = "";
                Globals.ThisAddIn.RegistrySettings.SaveAll();

                // The encryption password is now empty, so the section is hidden to match the rule
                // used on load.
                grid_privatekey.Visibility = Visibility.Collapsed;
                btn_logout.Visibility = Visibility.Hidden;
            }
            else if (sender == btn_deleteprivatekey)
            {
                // Only the user settings group is saved here, so general options edited in the
                // window stay unsaved until the save button is used.
                Globals.ThisAddIn.RegistrySettings.GetUserRegistrySettings().EncryptionPassword.SettingValue = "";
                Globals.ThisAddIn.RegistrySettings.GetUserRegistrySettings().Save();

                grid_privatekey.Visibility = Visibility.Collapsed;
            }
            else if (sender == btn_save)
            {
                // Every option is read back from its control, including ones disabled because
                // change is not allowed, and then saved before the window closes.
                Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().ConvertAlwaysIfAttachmentIsHigherThanSizeEnabled.SettingValue = (bool)check_autoshare_size.IsChecked;
                Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().ConvertAlwaysIfAttachmentIsHigherThanSize.SettingValue = (long)updown_shareoverthisvalue.Value * 1024;
                Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().InsertIntoMailPosition.SettingValue = (bool)radio_sharelink_insert_cursor.IsChecked ? InsertIntoMailPositionTypes.AtCursor : InsertIntoMailPositionTypes.BeginningOfMail;
                Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().MobileNumberHandling.SettingValue = (bool)radio_saveinoutlook.IsChecked ? MobileNumberHandlingTypes.SaveInOutlook : MobileNumberHandlingTypes.NeverSave;
                Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().InsertLinkStyle.SettingValue = (InsertLinkStyleTypes)combo_linkstyle.SelectedValue;
                Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().Save();
                this.Close();
            }
            else if (sender == btn_cancel)
            {
                // Cancel discards edits to the general options. A logout or key deletion done
                // earlier in this window has already been saved.
                this.Close();
            }
        }

        /// <summary>
        /// The sample text is built from a made-up new upload whose expiry is now plus the stored
        /// LastExpirationAfter number of days.
        /// </summary>
        private void ComboBoxSelectedValueChanged(object sender, EventArgs e)
        {
            if (sender == combo_linkstyle)
            {
                MailDataspaceAttachmentProperties link_props = new MailDataspaceAttachmentProperties
                {
                    DisplayName = Strings.generalsettings_lbl_sharelink_example_filename,
                    PropertyType = MailDataspaceAttachmentProperties.Type.NewUpload,
                    SharingProperties = new SdsSpecificShareProperties { Expires = true, ExpirationDate = DateTime.Now.AddDays(Globals.ThisAddIn.RegistrySettings.GetShareSettings().LastExpirationAfter.SettingValue) }
                };
                // The sample is the pre-text, a space, then the example file name rendered in the
                // style chosen in the combo box.
                lbl_sharelink_example.Text = Utils.GenerateLinkPreText(link_props) + " " + Utils.GenerateHyperlinkDisplayName(link_props, link_props.DisplayName, ((KeyValuePair<string, InsertLinkStyleTypes>)combo_linkstyle.SelectedItem).Value);
            }
        }

        /// <summary>
        /// Only the auto-share check box is handled. It re-evaluates whether the size box may be
        /// edited.
        /// </summary>
        private void CheckBoxCheckedChanged(object sender, EventArgs e)
        {
            if (sender == check_autoshare_size)
            {
                // As on the first load, the box becomes editable only when the check box is ticked
                // and the limit may be changed.
                updown_shareoverthisvalue.IsEnabled = (bool)check_autoshare_size.IsChecked && Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().ConvertAlwaysIfAttachmentIsHigherThanSize.IsChangeAllowed;
            }
        }
    }
}
