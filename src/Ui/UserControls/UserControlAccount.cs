/*
 * Shows the signed-in account (login name, full name, server and avatar) and lets the user log in,
 * log out or drop a saved private-key password. The constructor colors the section icon, then
 * picks the login or logout layout from the API handler's connection status. The same two layout
 * methods run again after each button action. The action button's caption, set by those layout
 * methods, is the state the click handler reads to decide between logging out and starting a
 * login. Both paths go through the registry-backed user and server settings and the ribbon
 * refreshes held on the add-in.
 */
using MELNORIX.Classes;
using MELNORIX.Classes.Communication;
using MELNORIX.Classes.Utils;
using MELNORIX.Properties;
using MELNORIX.Ui.Ribbon;
using MELNORIX.Ui.WindowControls;
using log4net;
using Microsoft.Web.WebView2.Core;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using Color = System.Drawing.Color;
namespace MELNORIX.Ui.UserControls
{
    /// <summary>
    /// Interaktionslogik für UserControlAccount.xaml
    /// </summary>
    public partial class UserControlAccount : UserControl
    {
        /// <summary>
        /// Logger for this class, keyed by the declaring type found through reflection when the
        /// type is initialized.
        /// </summary>
        private static readonly ILog LOG = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        public UserControlAccount()
        {
            InitializeComponent();
            LoadIcons();
            LoadContents();
        }
        private void LoadIcons()
        {
            // All four colors are the same dark grey, so the section icon comes out in one color,
            // rasterized at the Image element's Width as it stands when the constructor calls
            // this.
            Dictionary<string, Color> iconColors = Util.GenerateSvgColorDict(Config.COLOR_DARK_GREY, Config.COLOR_DARK_GREY, Config.COLOR_DARK_GREY, Config.COLOR_DARK_GREY);
            Image_Account_Section.Source = ImageHandler.GenerateColoredBitmapImageFromSvgBytes(iconColors, Properties.Resources.ico_section_account, (int)Image_Account_Section.Width);
        }
        private void LoadContents()
        {
            // Only the LoggedIn status shows account data; any other status gets the logout
            // layout.
            if (ApiCallHandler.connectionStatus == ApiCallHandler.ConnectionStatus.LoggedIn)
            {
                ChangeUIToLoginState();
            }
            else
            {
                ChangeUIToLogoutState();
            }

            // modify visibility of privateKeyPasswordIsSavedForDecryption Element
            if (string.IsNullOrWhiteSpace(Globals.ThisAddIn.RegistrySettings.GetUserRegistrySettings().EncryptionPassword.SettingValue))
                Grid_PrivateKeyPasswordIsSaved.Visibility = Visibility.Collapsed;
            else
                Grid_PrivateKeyPasswordIsSaved.Visibility = Visibility.Visible;
        }

        private void ChangeUIToLogoutState()
        {
            Label_UserName.Content = Strings.UI_ConnectionInfo_Label_NotConnected;
            Label_Name.Content = "";
            Label_Server.Content = "";
            // Setting the caption to the login label is what makes the next click take the login
            // branch of Button_AccountAction_Clicked.
            Button_AccountAction.Content = Strings.Dracoon_Login_Label;
            try
            {
                // Removes the cached user avatar file; any exception from the delete is swallowed,
                // so the avatar load below still runs.
                File.Delete(Path.Combine(Config.AVATAR_PATH, Config.AVATAR_USER_FILE));
            }
            catch (Exception) { }
            // The avatar is requested at 64 pixels and arrives through LoadAvatarCallback, which
            // ignores a null image.
            ImageHandler.LoadUserAvatar(64, LoadAvatarCallback);
        }

        private void ChangeUIToLoginState()
        {
            // These values come from the stored registry settings, not from a fresh API call, so
            // they show whatever was last saved.
            Label_UserName.Content = Globals.ThisAddIn.RegistrySettings.GetUserRegistrySettings().UserLoginName.SettingValue;
            Label_Name.Content = Globals.ThisAddIn.RegistrySettings.GetUserRegistrySettings().UserFullName.SettingValue;
            Label_Server.Content = Globals.ThisAddIn.RegistrySettings.GetServerSettings().TargetServer.SettingValue;
            // The logout caption makes the next click take the logout branch.
            Button_AccountAction.Content = Strings.UI_Button_Logout;
            ImageHandler.LoadUserAvatar(64, LoadAvatarCallback);
        }

        private void Button_AccountAction_Clicked(object sender, EventArgs e)
        {
            // The branch is chosen by comparing the button caption with the logout string, so the
            // two layout methods must keep setting exactly these captions.
            if (Button_AccountAction.Content.Equals(Strings.UI_Button_Logout))
            {
                // The client is invalidated before the ribbon refresh, then both tokens and the
                // avatar settings are cleared and written in a single Save call.
                Globals.ThisAddIn.Api.InvalidateDracoonApiClient();
                Globals.ThisAddIn.RefreshRibbons(DracoonRibbon.RibbonRefreshTypes.LoginRefresh);
                Globals.ThisAddIn.RegistrySettings.GetUserRegistrySettings().OAuthToken.SettingValue = "";
                Globals.ThisAddIn.RegistrySettings.GetUserRegistrySettings().OAuthRefreshToken.SettingValue = "";
                Globals.ThisAddIn.RegistrySettings.GetUserRegistrySettings().AvatarUuid.SettingValue = "";
                Globals.ThisAddIn.RegistrySettings.GetUserRegistrySettings().AvatarCustom.SettingValue = false;
                Globals.ThisAddIn.RegistrySettings.GetUserRegistrySettings().Save();
                LOG.Debug("User did logout manually. [TargetServer: " + Globals.ThisAddIn.RegistrySettings.GetServerSettings().TargetServer.SettingValue + "]");
                ChangeUIToLogoutState();
            }
            else
            {
                // Check if WebView2 is installed
                try
                {
                    // This call throws WebView2RuntimeNotFoundException when no runtime is
                    // installed; it serves as a presence check before any login window opens.
                    string version = CoreWebView2Environment.GetAvailableBrowserVersionString();
                    LOG.Debug("Found WebView2 runtime [Version: " + version + "]");
                }
                catch (WebView2RuntimeNotFoundException)
                {
                    LOG.Error("No WebView2 runtime were found!");
                    // The warning text includes the product name from the branding settings, and
                    // the return skips the login entirely.
                    Util.ShowOwnerModalDialog<WindowDialog>(new WindowDialog(ImageHandler.ConvertBitmapToBitmapImage(SystemIcons.Warning.ToBitmap()), "", string.Format(Strings.AddInError_WebView2RuntimeMissing, Globals.ThisAddIn.RegistrySettings.GetInstabrandSettings().ProductName.SettingValue), Strings.AddInError_WebView2RuntimeMissing_hyperlink_text, "https://support.example/hc/articles/4410042421138"), null);
                    return;
                }

                // When the server may be changed, the server input window is shown; otherwise the
                // OAuth login window opens directly against the configured server.
                if (Globals.ThisAddIn.RegistrySettings.GetServerSettings().TargetServer.IsChangeAllowed)
                {
                    if (Util.ShowOwnerModalDialog<WindowServerInput>(new WindowServerInput(), null))
                    {
                        // Only a true dialog result refreshes both the login and SMS ribbons and
                        // switches this control to the login layout.
                        Globals.ThisAddIn.RefreshRibbons(DracoonRibbon.RibbonRefreshTypes.LoginRefresh);
                        Globals.ThisAddIn.RefreshRibbons(DracoonRibbon.RibbonRefreshTypes.SMSRefresh);
                        ChangeUIToLoginState();
                    }
                }
                else
                {
                    // The stored server string is passed through CheckAndConvertUriIfNecessary
                    // before it is used as the login target.
                    Uri backendUrl = Util.CheckAndConvertUriIfNecessary(Globals.ThisAddIn.RegistrySettings.GetServerSettings().TargetServer.SettingValue);

                    if (Util.ShowOwnerModalDialog<WindowOAuthLogin>(new WindowOAuthLogin(backendUrl, null), null))
                    {
                        Globals.ThisAddIn.RefreshRibbons(DracoonRibbon.RibbonRefreshTypes.LoginRefresh);
                        Globals.ThisAddIn.RefreshRibbons(DracoonRibbon.RibbonRefreshTypes.SMSRefresh);
                        ChangeUIToLoginState();
                    }
                }
            }
        }

        private void Button_DeletePrivateKeyPassword_Clicked(object sender, EventArgs e)
        {
            // The password is cleared and saved, then the cached decryption password is set to
            // null, so it is gone both from the registry and from the running API object.
            Globals.ThisAddIn.RegistrySettings.GetUserRegistrySettings().EncryptionPassword.SettingValue = "";
            Globals.ThisAddIn.RegistrySettings.GetUserRegistrySettings().Save();
            // remove encryption key from cache
            Globals.ThisAddIn.Api.SetUserPersonalDecryptionPassword(null);
            Grid_PrivateKeyPasswordIsSaved.Visibility = Visibility.Collapsed;

            LOG.Debug("User deleted local encryption password manually. [TargetServer: " + Globals.ThisAddIn.RegistrySettings.GetServerSettings().TargetServer.SettingValue + "]");
        }

        private void LoadAvatarCallback(System.Drawing.Image result)
        {
            if (result != null)
            {
                // A non-null image is cast to Bitmap and converted for WPF; a null result leaves
                // the current avatar unchanged.
                this.Image_Avatar.Source = ImageHandler.ConvertBitmapToBitmapImage((Bitmap)result);
            }
        }
    }
}
