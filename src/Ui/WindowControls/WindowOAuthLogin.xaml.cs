/*
 * Runs an OAuth authorization-code login inside an embedded WebView2 browser, then finishes the
 * add-in's login by copying server settings into the registry. When the window loads, the browser
 * is prepared, a random state value is generated and the authorization URL becomes the page
 * source. Each navigation start is inspected, and a navigation to the /oauth/callback path goes to
 * HandleAuthorizationUri, which checks the state, takes the code, sets up the API clients and
 * calls FinalizeLogin. Success ends the dialog with true, any failure is logged and ends it with
 * false, and Escape cancels with false.
 */
using Dracoon.Sdk.Error;
using MELNORIX.Classes;
using MELNORIX.Classes.Exceptions;
using MELNORIX.Classes.Utils;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Microsoft.Web.WebView2.Core;
using Dracoon.Sdk;

namespace MELNORIX.Ui.WindowControls
{
    /// <summary>
    /// Interaction logic für WindowOAuth.xaml
    /// </summary>
    public partial class WindowOAuthLogin : System.Windows.Window
    {
        private static readonly log4net.ILog LOG = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// This is the server the login targets. FinalizeLogin stores its scheme, host and port as
        /// the target server setting.
        /// </summary>
        private Uri currentSetDracoonServer = null;
        /// <summary>
        /// When this is null, FinalizeLogin receives the version fetched from the server after the
        /// API client is set up.
        /// </summary>
        private string presetServerVersion = null;
        /// <summary>
        /// This random state is sent with the authorization request and compared with the state in
        /// the callback. It stays null until NavigateToAuthorizationUri runs.
        /// </summary>
        private string currentAuthState = null;

        public WindowOAuthLogin(Uri currentSetSdsServer, string serverVersion = null)
        {
            this.currentSetDracoonServer = currentSetSdsServer;
            this.presetServerVersion = serverVersion;
            InitializeComponent();
            //set instabrand icon
            this.Icon = ImageHandler.ConvertBitmapToBitmapImage(ImageHandler.LoadBrandingImage(ImageHandler.BrandingImageType.Squared, ImageHandler.WINDOW_ICON_SIZE, ImageHandler.WINDOW_ICON_SIZE));
            LoadContent();
        }

        private void LoadContent()
        {
            this.Title = String.Format("{0} - {1}", Globals.ThisAddIn.RegistrySettings.GetInstabrandSettings().ProductName.SettingValue, Properties.Strings.UI_ServerInput_Title);
        }

        /// <summary>
        /// The browser is set up first, so the authorization URL is assigned to Source only after
        /// the custom environment and settings are in place.
        /// </summary>
        private async void Window_Loaded(object sender, EventArgs e)
        {
            await PrepareBrowserAsync();
            // A fresh state is created on every call, so a callback that carries an earlier value
            // fails the check.
            NavigateToAuthorizationUri();
        }

        private void FinalizeLogin(String serverVersion)
        {
            // The cursor goes back to the arrow after saving, or in the catch just before a
            // DracoonAddInException is rethrown to the caller.
            this.Cursor = Cursors.Wait;
            try
            {
                //1. reset password policies
                Globals.ThisAddIn.ResetPasswordPolicies();

                //2. after all policies are set update general default settings
                Dracoon.Sdk.Model.ServerGeneralSettings serverGeneralSettings = Globals.ThisAddIn.Api.GetGeneralConfig("GetGeneralConfigOnLoginFinalize");
                Globals.ThisAddIn.RegistrySettings.UpdateGeneralDefaultSettings(serverGeneralSettings);

                //3. update server default settings configs
                Dracoon.Sdk.Model.ServerDefaultSettings serverDefaultSettings = Globals.ThisAddIn.Api.GetDefaultsConfig("GetDefaultsConfigOnLoginFinalize");
                Globals.ThisAddIn.RegistrySettings.UpdateServerDefaultSettingsIfRequired(serverDefaultSettings);

                //3.5 update tokens
                Globals.ThisAddIn.Api.TryToPersistOAuthTokens();

                //4. load user config for home dirs, if not already loaded for this server, or user changed
                Dracoon.Sdk.Model.UserAccount uA = Globals.ThisAddIn.Api.GetUserAccount("UserAccount");
                // GetLeftPart(Authority) keeps the scheme, host and port but drops the path, so
                // another path on the same host counts as the same server. The reset block runs
                // when this differs from the stored target or when the account id differs from the
                // stored one.
                if (!currentSetDracoonServer.GetLeftPart(UriPartial.Authority).Equals(Globals.ThisAddIn.RegistrySettings.GetServerSettings().TargetServer.SettingValue)
                      || uA.Id != Globals.ThisAddIn.RegistrySettings.GetUserRegistrySettings().Id.SettingValue)
                {
                    //first update settings, to save not before
                    Globals.ThisAddIn.RegistrySettings.GetServerSettings().TargetServer.SettingValue = currentSetDracoonServer.GetLeftPart(UriPartial.Authority);

                    //reset all here in one place, also for newly created users / tenants
                    Globals.ThisAddIn.RegistrySettings.GetDLShareSettings().CurrentUploadTargetId.SettingValue = -1L;
                    Globals.ThisAddIn.RegistrySettings.GetDLShareSettings().CurrentUploadTargetPath.SettingValue = "";
                    Globals.ThisAddIn.RegistrySettings.GetDLShareSettings().CurrentUploadTargetIsEncrypted.SettingValue = false;

                    Globals.ThisAddIn.RegistrySettings.GetULSettings().CurrentUploadTargetId.SettingValue = -1L;
                    Globals.ThisAddIn.RegistrySettings.GetULSettings().CurrentUploadTargetPath.SettingValue = "";
                    Globals.ThisAddIn.RegistrySettings.GetULSettings().CurrentUploadTargetIsEncrypted.SettingValue = false;

                    Globals.ThisAddIn.RegistrySettings.GetULShareSettings().CurrentUploadTargetId.SettingValue = -1L;
                    Globals.ThisAddIn.RegistrySettings.GetULShareSettings().CurrentUploadTargetPath.SettingValue = "";
                    Globals.ThisAddIn.RegistrySettings.GetULShareSettings().CurrentUploadTargetIsEncrypted.SettingValue = false;

                    if (uA.HomeRoomId != null)
                    {
                        //repair home rooms if deleted or permissions changed
                        Util.CheckHomeRooms(uA);
                    }

                    //reset mek of this user, do not reset the private key, it is just encrypted with the mek that was lost anyways.
                    Globals.ThisAddIn.RegistrySettings.GetUserRegistrySettings().EncryptionPassword.SettingValue = "";

                    //general settings for identification
                    string uTitle = (string.IsNullOrWhiteSpace(uA.Title) ? "" : uA.Title + " ");
                    // As an example, title T, first name F and last name L give "T F L". A blank
                    // or whitespace title adds nothing, giving "F L".
                    Globals.ThisAddIn.RegistrySettings.GetUserRegistrySettings().UserFullName.SettingValue = uTitle + uA.FirstName + " " + uA.LastName;
                    Globals.ThisAddIn.RegistrySettings.GetUserRegistrySettings().UserLoginName.SettingValue = uA.UserName;

                    Globals.ThisAddIn.RegistrySettings.GetUserRegistrySettings().Id.SettingValue = uA.Id;
                    //5. check for feedback dialog
                    try
                    {
                        // The result is discarded, because the call only tests whether the
                        // feedback attribute exists on the user profile.
                        Globals.ThisAddIn.Api.GetUserProfileAttribute(Config.USER_PROFILE_ATTRIBUTE_FEEDBACK, "requestFeedbackAttribute");
                    }
                    catch (DracoonAddInException dE)
                    {
                        if (dE.Cause == AddInExceptionCauses.DracoonSDKException)
                        {
                            DracoonApiException apiE = dE.InnerException as DracoonApiException;
                            // A missing attribute is the case that records a feedback timestamp.
                            // Other errors here are only logged and do not stop the login.
                            if (apiE != null && apiE.ErrorCode.Code == DracoonApiCode.SERVER_ATTRIBUTE_NOT_FOUND.Code)
                            {
                                Globals.ThisAddIn.Api.UpdateFeedbackTimestamp(true);
                            }
                            else
                            {
                                Config.LogException(LOG, "Error checking for feedback (NPS) dialog.", dE);
                            }
                        }
                        else
                        {
                            Config.LogException(LOG, "Error checking for feedback (NPS) dialog.", dE);
                        }
                    }
                    catch (Exception e)
                    {
                        Config.LogException(LOG, "Error checking for feedback (NPS) dialog.", e);
                    }
                }

                // The version is stored on every login, whether or not the server or user changed,
                // and SaveAll then persists all the changed settings together.
                Globals.ThisAddIn.RegistrySettings.GetServerSettings().TargetServerVersion.SettingValue = serverVersion;

                Globals.ThisAddIn.RegistrySettings.SaveAll();

                this.Cursor = Cursors.Arrow;

                //refresh ribbon; the server's crypto and SMS settings decide whether the encryption, add-in and SMS toggles show
                Globals.ThisAddIn.RefreshRibbons(Ribbon.DracoonRibbon.RibbonRefreshTypes.LoginRefresh);
                Globals.ThisAddIn.RefreshRibbons(Ribbon.DracoonRibbon.RibbonRefreshTypes.MailBodyCryptoRefresh);
            }
            catch (DracoonAddInException dE)
            {
                this.Cursor = Cursors.Arrow;
                // The exception is rethrown to HandleAuthorizationUri, which logs it and ends the
                // dialog with false.
                throw dE;
            }
        }

        private void HandleAuthorizationUri(Uri receivedAuthUri)
        {
            try
            {
                LOG.Debug(String.Concat("Handle authorization callback. [", receivedAuthUri.GetLeftPart(UriPartial.Path), "]"));
                // The callback must carry the same state this window generated. A different state
                // throws here, and the outer catch turns that into a failed login before the code
                // is ever used.
                if (!OAuthHelper.ExtractAuthorizationStateFromUri(receivedAuthUri).Equals(currentAuthState))
                {
                    throw new DracoonAddInException("OAuth login state was not equal to the local expected one.", "OAuth login state was not equal to the local expected one.", AddInExceptionCauses.Unknown);
                }
                string authCode = OAuthHelper.ExtractAuthorizationCodeFromUri(receivedAuthUri);
                if (String.IsNullOrWhiteSpace(authCode))
                {
                    throw new DracoonAddInException("OAuth login auth code was empty or null.", "OAuth login auth code was empty or null.", AddInExceptionCauses.Unknown);
                }
                // The auth object combines the configured client id and secret with the received
                // code and is handed to the API client for this server. The branding client is
                // then set up for the same server.
                DracoonAuth auth = new DracoonAuth(Config.OAUTH_CLIENT_ID, Config.OAUTH_CLIENT_SECRET, authCode);
                Globals.ThisAddIn.Api.InitDracoonApiClient(currentSetDracoonServer, auth);
                Globals.ThisAddIn.instabrandHandler.InitInstabrandApiClient(currentSetDracoonServer);
                if (this.presetServerVersion == null)
                {
                    FinalizeLogin(Globals.ThisAddIn.Api.GetServerVersion("RequestServerVersionForPolicyServer"));
                }
                else
                {
                    FinalizeLogin(this.presetServerVersion);
                }
                try
                {
                    // Setting DialogResult throws InvalidOperationException if the window was not
                    // shown modally, so both branches fall back to Close.
                    this.DialogResult = true;
                }
                catch (Exception)
                {
                    Close();
                }
            }
            catch (Exception e)
            {
                // Any failure lands here, including those rethrown from FinalizeLogin, so the
                // caller sees only a false result or a closed window.
                Config.LogException(LOG, "OAuth login failed!", e);
                try
                {
                    this.DialogResult = false;
                }
                catch (Exception)
                {
                    Close();
                }
            }
        }

        /// <summary>
        /// The handler takes NavigationStarting arguments, so the callback URI is seen as soon as
        /// navigation begins. Only the path is logged, which keeps the query holding the code and
        /// state out of the log.
        /// </summary>
        private void Browser_Navigated(object sender, CoreWebView2NavigationStartingEventArgs e)
        {
            LOG.Debug("Browser navigation to [" + new Uri(e.Uri).GetLeftPart(UriPartial.Path) + "]");
            Uri receivedUri = new Uri(e.Uri);
            // Only the path is compared, so a callback with this path on any host is handled.
            if ("/oauth/callback".Equals(receivedUri.AbsolutePath))
            {
                HandleAuthorizationUri(receivedUri);
            }
        }

        private void NavigateToAuthorizationUri()
        {
            currentAuthState = Util.GenerateRandomBase64(32);
            Uri authUrl = OAuthHelper.CreateAuthorizationUrl(currentSetDracoonServer, Config.OAUTH_CLIENT_ID, currentAuthState, Environment.MachineName);
            webView.Source = authUrl;
        }

        /// <summary>
        /// Exceptions do not reach the caller. They are only logged, and the window stays open.
        /// </summary>
        private async Task PrepareBrowserAsync()
        {
            try
            {
                LOG.Debug("Preparing WebView2 browser.");
                // The browser's user data folder is the directory returned by
                // FileHandler.GetWebView2TempDir. The environment must exist before
                // EnsureCoreWebView2Async binds the control to it.
                var environment = await CoreWebView2Environment.CreateAsync(null, FileHandler.GetWebView2TempDir());
                await webView.EnsureCoreWebView2Async(environment);
                // Clearing cookies means no earlier session signs the user in automatically.
                // Autofill, password saving, context menus and swipe navigation are also switched
                // off for the login page.
                webView.CoreWebView2.CookieManager.DeleteAllCookies();
                webView.CoreWebView2.Settings.AreDefaultContextMenusEnabled = false;
                webView.CoreWebView2.Settings.IsGeneralAutofillEnabled = false;
                webView.CoreWebView2.Settings.IsPasswordAutosaveEnabled = false;// default false
                webView.CoreWebView2.Settings.IsSwipeNavigationEnabled = false;
                // The user agent comes from Util.GenerateUserAgent instead of the WebView2
                // default.
                webView.CoreWebView2.Settings.UserAgent = Util.GenerateUserAgent();
            }
            catch (Exception ex)
            {
                Config.LogException(LOG, "Preparing of login browser FAILED.", ex);
            }

        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            // Escape cancels the login with DialogResult false and falls back to Close, as the
            // other handlers do.
            if (e.Key == Key.Escape)
            {
                try
                {
                    this.DialogResult = false;
                }
                catch (Exception)
                {
                    Close();
                }
            }
        }
    }
}
