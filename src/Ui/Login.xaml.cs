/*
 * Drives a two-step sign-in dialog. The user first enters a server address, which is cut down to
 * scheme, host and port and checked by asking the server for its auth resources. The user then
 * picks an auth type and enters credentials; OAuth builds open a browser-based dialog instead.
 * State lives in serverValidationSuccessful, currentSetSdsServer and a state string in btn_ok.Tag,
 * which ButtonClicked reads to decide whether a click checks the server, checks credentials or
 * closes the window. API results come back through RequestCompleted, are queued onto the UI thread
 * and are dispatched by type in DelegatedCallback; on success FinalizeLogin copies server config
 * into the registry settings, saves them and closes the window.
 */
using MELNORIX.Classes.UtilClasses;
using MELNORIX.Ui.UiUtils;
using log4net;
using Microsoft.Office.Interop.Outlook;
using Newtonsoft.Json;
using SdsApi;
using SdsApi.Model.Request;
using SdsApi.Model.Response;
using SdsApi.Model.Response.Exception;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MELNORIX.Properties;
using MELNORIX.Classes;
using System.Windows.Media.Animation;
using MELNORIX.Ui;
using log4net.Config;
using System.Globalization;
using System.Threading;
using System.Net.NetworkInformation;

namespace MELNORIX.Ui
{
    /// <summary>
    /// Interaktionslogik für Login.xaml
    /// </summary>
    public partial class Login : Window, IApiCallback
    {

        /// <summary>
        /// Logger named after the declaring type; here it only records config-settings failures in
        /// FinalizeLogin.
        /// </summary>
        private static readonly log4net.ILog LOG = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /* Have to use a delegate to avoid Exceptions when calling API callback from another thread
         * because the Login View always is created in the main thread
         */

        public delegate void DelegateAsyncCallback(Object result);

        /// <summary>
        /// Values kept in btn_ok.Tag: idle, waiting for the server check, or waiting for the
        /// credential check. ButtonClicked and DelegatedCallback compare them with Equals, so the
        /// tag must hold exactly these strings.
        /// </summary>
        private static readonly string STATE_VALIDATING_SERVER = "servervalidation";
        private static readonly string STATE_VALIDATING_CREDENTIALS = "credentialsvalidation";
        private static readonly string STATE_NONE = "none";

        public string result;
        /// <summary>
        /// Server base address (scheme, host, port) the current step works against. It starts as
        /// the saved target server and is replaced by the normalized address that ValidateServer
        /// sends.
        /// </summary>
        public string currentSetSdsServer;
        /// <summary>
        /// True once the server has answered with auth resources and the credential inputs are
        /// shown. Together with the Tag, it chooses what btn_ok does.
        /// </summary>
        private bool serverValidationSuccessful;



        public Login()
        {
            result = "";
            currentSetSdsServer = "";

            // The UI culture is set from the add-in's language id before InitializeComponent, so
            // the window's localized texts and later Strings lookups on this thread use that
            // language.
            int i = Globals.ThisAddIn.GetLanguageId();
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(i);

            InitializeComponent();

            // SetPredefinitions may start the server check at once, so it has to run after
            // InitializeComponent has created the controls.
            SetPredefinitions();
        }

        private void SetPredefinitions()
        {
            btn_ok.Tag = STATE_NONE;

            // set predefined values in input fields
            foreach (string previous in Globals.ThisAddIn.RegistrySettings.GetServerSettings().PreviouslyUsedTargetServers.SettingValue)
            {
                this.combo_server.Items.Add(previous);
            }
            // With no saved target server, the first previously used entry is preselected;
            // otherwise the saved address goes into the editable text.
            if (String.IsNullOrEmpty(Globals.ThisAddIn.RegistrySettings.GetServerSettings().TargetServer.SettingValue))
            {
                this.combo_server.SelectedIndex = 0;
            }
            else
            {
                this.combo_server.Text = Globals.ThisAddIn.RegistrySettings.GetServerSettings().TargetServer.SettingValue;
            }
            // Kept so that PrepareForUserInput can tell whether the validated server is the saved
            // one and prefill stored credentials.
            this.currentSetSdsServer = Globals.ThisAddIn.RegistrySettings.GetServerSettings().TargetServer.SettingValue;

            this.grid_userinput.Visibility = System.Windows.Visibility.Collapsed;
            this.grid_serverinput.Visibility = System.Windows.Visibility.Visible;
            PrepareForServerInput();

            /* 
             * automatic login, start login with predefined settings
             */
            if (!Globals.ThisAddIn.RegistrySettings.GetServerSettings().TargetServer.IsChangeAllowed)
            {
                // When the target server is locked, a Click is raised on btn_ok so that the check
                // starts with the preset address and no user action. In ButtonClicked's terms this
                // is the idle, not-validated case, which calls ValidateServer.
                this.btn_ok.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
        }

        /// <summary>
        /// Empties both credential inputs and unticks saving them; used on every auth-type change
        /// and when no stored credentials match the server.
        /// </summary>
        private void ClearUserInputFields()
        {
            this.pb_pw.Password = "";
            this.txt_user.Text = "";
            this.check_save_credentials.IsChecked = false;
        }

        /// <summary>
        /// hide=true is the OAuth layout: name, password and forgot-password parts collapse, while
        /// the save checkbox is only Hidden and keeps its space. hide=false shows the inputs with
        /// their error markers Hidden, so the markers take space but stay invisible.
        /// </summary>
        private void PrepareInputFields(bool hide)
        {
            if (hide)
            {
                this.combo_authtype_error.Visibility = System.Windows.Visibility.Collapsed;
                this.lbl_user.Visibility = System.Windows.Visibility.Collapsed;
                this.txt_user_border.Visibility = System.Windows.Visibility.Collapsed;
                this.txt_user_error.Visibility = System.Windows.Visibility.Collapsed;
                this.lbl_pw.Visibility = System.Windows.Visibility.Collapsed;
                this.pb_pw_border.Visibility = System.Windows.Visibility.Collapsed;
                this.pb_pw_error.Visibility = System.Windows.Visibility.Collapsed;
                this.tb_forgotpw.Visibility = System.Windows.Visibility.Collapsed;
                this.check_save_credentials.Visibility = System.Windows.Visibility.Hidden;
            }
            else
            {
                this.combo_authtype_error.Visibility = System.Windows.Visibility.Hidden;
                this.lbl_user.Visibility = System.Windows.Visibility.Visible;
                this.txt_user_border.Visibility = System.Windows.Visibility.Visible;
                this.txt_user_error.Visibility = System.Windows.Visibility.Hidden;
                this.lbl_pw.Visibility = System.Windows.Visibility.Visible;
                this.pb_pw_border.Visibility = System.Windows.Visibility.Visible;
                this.pb_pw_error.Visibility = System.Windows.Visibility.Hidden;
                this.tb_forgotpw.Visibility = System.Windows.Visibility.Visible;
                this.check_save_credentials.Visibility = System.Windows.Visibility.Visible;
            }
        }

        /// <summary>
        /// Runs after a successful sign-in, either from DelegatedCallback on a user-account result
        /// or after the OAuth dialog returns true. It first fetches server config directly (the
        /// callback argument is null) and copies known keys into the registry settings; an
        /// ApiException there is only logged and the login still completes.
        /// </summary>
        private void FinalizeLogin()
        {
            try
            {
                RequestLoginOAuth loginCreds = new RequestLoginOAuth(currentSetSdsServer, Properties.BrandingConfig.oauth_clientid,
                       Properties.BrandingConfig.oauth_clientsecret);
                ResponseGetConfigSettings settings = ApiCallManager.GetConfigSettings(
                        new RequestGetConfigSettings(currentSetSdsServer),
                        loginCreds, BrandingConfig.branding_id, Assembly.GetExecutingAssembly().GetName().Version.ToString(), null
                    );
                foreach (ResponseGetConfigSettingsItem item in settings.Items)
                {
                    if (Classes.Config.SERVER_CONFIG_PASSWORD_STRENGTH.Equals(item.Key))
                    {
                        bool value;
                        // A missing or unparsable value leaves TryParse's result false, so the
                        // flag is switched off.
                        bool.TryParse(item.Value, out value);
                        Globals.ThisAddIn.RegistrySettings.GetServerSettings().WeakPasswordEnabled.SettingValue = value;
                    }
                    else if (Classes.Config.SERVER_CONFIG_ALLOW_SHARE_PASSWORD_SMS.Equals(item.Key))
                    {
                        bool value;
                        bool.TryParse(item.Value, out value);
                        Globals.ThisAddIn.RegistrySettings.GetServerSettings().SmsEnabled.SettingValue = value;
                    }
                    else if (Classes.Config.SERVER_CONFIG_DOWNLOADSHARE_DEFAULT_EXPIRATION.Equals(item.Key)
                        && Globals.ThisAddIn.RegistrySettings.GetShareSettings().LastExpirationAfter.IsChangeAllowed
                        && Globals.ThisAddIn.RegistrySettings.GetShareSettings().LastExpirationAfterChangedByRemoteServer.SettingValue
                        )
                    {
                        // The default expiration is taken only when the user may change it and
                        // LastExpirationAfterChangedByRemoteServer is already true. Example: "7"
                        // stores 7 and enables expiration; "0" or an unparsable value stores 0 and
                        // disables it, provided ExpirationEnabled may be changed.
                        int value;
                        Int32.TryParse(item.Value, out value);
                        Globals.ThisAddIn.RegistrySettings.GetShareSettings().LastExpirationAfter.SettingValue = value;
                        Globals.ThisAddIn.RegistrySettings.GetShareSettings().LastExpirationAfterChangedByRemoteServer.SettingValue = true;
                        if (Globals.ThisAddIn.RegistrySettings.GetShareSettings().ExpirationEnabled.IsChangeAllowed)
                        {
                            if (value > 0)
                            {
                                Globals.ThisAddIn.RegistrySettings.GetShareSettings().ExpirationEnabled.SettingValue = true;
                            }
                            else
                            {
                                Globals.ThisAddIn.RegistrySettings.GetShareSettings().ExpirationEnabled.SettingValue = false;
                            }
                        }
                    }
                }
            }
            catch (ApiException e)
            {
                LOG.Error(e.GetLocalizedMessage());
            }

            // Non-OAuth builds wipe stored credentials first, so they survive only when the
            // checkbox is ticked. OAuth builds keep what was stored unless the checkbox overwrites
            // it.
            if (!BrandingConfig.isoauth_client.Equals("1"))
            {
                Globals.ThisAddIn.RegistrySettings.GetUserRegistrySettings().Name.SettingValue = "";
                Globals.ThisAddIn.RegistrySettings.GetUserRegistrySettings().Password.SettingValue = "";
                Globals.ThisAddIn.RegistrySettings.GetUserRegistrySettings().AuthType.SettingValue = "";
            }
            if (check_save_credentials.IsChecked == true)
            {
                Globals.ThisAddIn.RegistrySettings.GetUserRegistrySettings().Name.SettingValue = this.txt_user.Text;
                Globals.ThisAddIn.RegistrySettings.GetUserRegistrySettings().Password.SettingValue = this.pb_pw.Password;
                Globals.ThisAddIn.RegistrySettings.GetUserRegistrySettings().AuthType.SettingValue = this.combo_authtype.SelectedValue.ToString();
            }
            // The validated server becomes the saved target. The upload target is reset to -1 with
            // an empty path and the encryption password is cleared, dropping state from the
            // previous session.
            Globals.ThisAddIn.RegistrySettings.GetServerSettings().TargetServer.SettingValue = currentSetSdsServer;
            Globals.ThisAddIn.RegistrySettings.GetShareSettings().CurrentUploadTargetId.SettingValue = -1;
            Globals.ThisAddIn.RegistrySettings.GetShareSettings().CurrentUploadTargetPath.SettingValue = "";
            Globals.ThisAddIn.RegistrySettings.GetUserRegistrySettings().EncryptionPassword.SettingValue = "";

            // Every registry change above is persisted by this one SaveAll call.
            Globals.ThisAddIn.RegistrySettings.SaveAll();

            try
            {
                // Setting DialogResult throws InvalidOperationException when the window was not
                // opened with ShowDialog. The exception is swallowed so that the cursor reset and
                // Close below still run.
                DialogResult = true;
            }
            catch (System.Exception)
            {
                ;
            }
            this.Cursor = Cursors.Arrow;
            Close();
        }

        /// <summary>
        /// Returns the dialog to the first step: the server is marked as not validated, the button
        /// gets the validate text and the idle tag, and the back button and save checkbox are
        /// collapsed. Called at start, from the back button and after the OAuth dialog is
        /// cancelled.
        /// </summary>
        private void PrepareForServerInput()
        {
            this.serverValidationSuccessful = false;
            this.lbl_subheader.Content = String.Format(Properties.Strings.login_lbl_subheader_server, Properties.BrandingConfig.product_name);
            this.check_save_credentials.Visibility = System.Windows.Visibility.Collapsed;
            this.btn_back.Visibility = System.Windows.Visibility.Collapsed;
            this.btn_ok.Content = Strings.login_btn_validateserver;
            this.btn_ok.IsEnabled = true;
            this.Cursor = Cursors.Arrow;
            this.btn_ok.Tag = STATE_NONE;
        }

        /// <summary>
        /// Builds the credential step from the server's auth resources. Each auth type becomes a
        /// pair of display text and raw value; the text comes from the resource
        /// "login_combobox_auth_&lt;value&gt;" and falls back to the raw value when that resource
        /// is missing.
        /// </summary>
        private void PrepareForUserInput(ResponseGetAuthResources resources)
        {
            combo_authtype.Items.Clear();
            PrepareInputFields(false);
            foreach (AuthType type in resources.AuthTypes)
            {
                string v = Strings.ResourceManager.GetString("login_combobox_auth_" + type.Value);
                if (v == null)
                {
                    v = type.Value;
                }
                this.combo_authtype.Items.Add(new KeyValuePair<string, string>(v, type.Value));
            }
            if (combo_authtype.Items.Count > 0)
            {
                // Selecting an entry here can reach ComboBoxSelectionChanged, which clears the
                // user fields and sets combo_authtype.IsEnabled. The lock and the
                // stored-credential fill below therefore come after this line.
                combo_authtype.SelectedIndex = 0;
            }

            if (!Globals.ThisAddIn.RegistrySettings.GetUserRegistrySettings().AuthType.IsChangeAllowed)
            {
                this.combo_authtype.IsEnabled = false;
            }

            // Stored name and password are filled in only when this is the saved target server and
            // the stored password is not blank. For example, after switching to a different
            // address the fields stay empty.
            if (currentSetSdsServer.Equals(Globals.ThisAddIn.RegistrySettings.GetServerSettings().TargetServer.SettingValue)
                && !String.IsNullOrWhiteSpace(Globals.ThisAddIn.RegistrySettings.GetUserRegistrySettings().Password.SettingValue))
            {
                this.pb_pw.Password = Globals.ThisAddIn.RegistrySettings.GetUserRegistrySettings().Password.SettingValue;
                this.txt_user.Text = Globals.ThisAddIn.RegistrySettings.GetUserRegistrySettings().Name.SettingValue;
            }
            else
            {
                ClearUserInputFields();
            }

            // currentSetSdsServer never ends with '/' here because ValidateServer trims it; the
            // forgot-password path from resources is appended directly.
            this.hl_forgotpw.NavigateUri = new Uri(currentSetSdsServer + Properties.Resources.api_forgot_pw);

            // The back button becomes visible only when TargetServer.IsChangeAllowed is false.
            if (!Globals.ThisAddIn.RegistrySettings.GetServerSettings().TargetServer.IsChangeAllowed)
            {
                this.btn_back.Visibility = System.Windows.Visibility.Visible;
            }

            this.btn_ok.Content = Strings.login_btn_validatecredentials;
            this.lbl_subheader.Content = String.Format(Properties.Strings.login_lbl_subheader_credentials, currentSetSdsServer);
            // From now on, a click on btn_ok with the idle tag goes to ValidateCredentials.
            this.serverValidationSuccessful = true;
        }

        private void ValidateServer()
        {
            try
            {
                UiUtil.SetErrorInfo(this, this.combo_server, "", true);

                String sdsServer = new Uri(this.combo_server.Text).GetLeftPart(UriPartial.Authority);
                while (sdsServer.EndsWith("/"))
                {
                    sdsServer = sdsServer.Substring(0, sdsServer.Length - 1);
                }

                RequestGetAuthResources request = new RequestGetAuthResources(sdsServer);

                ApiCallManager.GetAuthResources(request, BrandingConfig.branding_id, Assembly.GetExecutingAssembly().GetName().Version.ToString(), this);

                // These are set after the request has started. Because RequestCompleted queues
                // results with BeginInvoke, DelegatedCallback runs only after this click handler
                // returns and sees the new server and tag. While the check is pending, btn_ok
                // reads as close and a click closes the window.
                this.Cursor = Cursors.Wait;
                this.currentSetSdsServer = sdsServer;
                this.btn_ok.Tag = STATE_VALIDATING_SERVER;
                this.btn_ok.Content = Strings.login_btn_close;
            }
            catch (ApiException)
            {
                // An ApiException thrown here leaves the tag idle, so the user can correct the
                // address and click again.
                UiUtil.SetErrorInfo(this, this.combo_server, Strings.apierror_novalidurl, false);
            }
            catch (UriFormatException)
            {
                UiUtil.SetErrorInfo(this, this.combo_server, Strings.apierror_novalidurl, false);
            }
        }

        /// <summary>
        /// Checks the inputs and starts the login request. Name and password must be non-empty
        /// unless the auth type is OAuth; an empty field gets an error marker and the tag stays
        /// idle, so the next click retries.
        /// </summary>
        private void ValidateCredentials()
        {
            string authmethod = this.combo_authtype.SelectedValue.ToString();
            string user = this.txt_user.Text;
            string pass = this.pb_pw.Password;

            if (user.Length == 0 && !"oauth".Equals(authmethod))
            {
                UiUtil.SetErrorInfo(this, this.txt_user, Strings.login_username_isempty, false);
                return;
            }
            if (pass.Length == 0 && !"oauth".Equals(authmethod))
            {
                UiUtil.SetErrorInfo(this, this.pb_pw, Strings.login_password_isempty, false);
                return;
            }

            /* 
            * test for user account by user credentials, not logged in yet
            */
            this.Cursor = Cursors.Wait;
            // Setting the tag before the call makes further btn_ok clicks do nothing until
            // DelegatedCallback resets it.
            btn_ok.Tag = STATE_VALIDATING_CREDENTIALS;

            try
            {
                if ("oauth".Equals(authmethod))
                {
                    // For OAuth, the button and the auth combo are disabled during the browser
                    // sign-in. The ApiException branch of DelegatedCallback enables them again.
                    btn_ok.IsEnabled = false;
                    combo_authtype.IsEnabled = false;
                    // OAuth signs in in the browser, without name and password.
                    user = null;
                    pass = null;
                }
                ApiCallManager.PostAuthLogin(
                    new RequestLoginOAuth(currentSetSdsServer, BrandingConfig.oauth_clientid,
                        BrandingConfig.oauth_clientsecret),
                    user, pass,
                    BrandingConfig.branding_id, Assembly.GetExecutingAssembly().GetName().Version.ToString(), this
                );
            }
            catch (ApiException ex)
            {
                
                this.Cursor = Cursors.Arrow;
                // Exceptions that pass this type test are marked at the auth-type combo; all
                // others open an error dialog.
                if (ex.GetType().IsAssignableFrom(typeof(ApiException_OAuth)))
                {
                    UiUtil.SetErrorInfo(this, this.combo_authtype, ex.GetLocalizedMessage(), false);
                }
                else
                {
                    Utils.ShowErrorTaskDialog(ex.GetLocalizedMessage(), this.Title, System.Windows.MessageBoxImage.Error);
                }
                
                return;
            }

        }

        /*
         * animation stuff
         */

        private void StartAnimation(bool userInputIn)
        {
            // Swaps the two input grids by animating their left margin by 575 over 100 ms. true
            // slides the credential grid in from the right while the server grid leaves to the
            // left; false reverses the movement.
            double animationTime = 100; //in mills

            if (userInputIn)
            {
                ThicknessAnimation userinput_in = new ThicknessAnimation()
                {
                    From = new Thickness(575, 0, 0, 0),
                    To = new Thickness(0, 0, 0, 0),
                    Duration = new Duration(TimeSpan.FromMilliseconds(animationTime)),
                    Name = "userinput_in"
                };
                ThicknessAnimation serverinput_out = new ThicknessAnimation()
                {
                    From = new Thickness(0, 0, 0, 0),
                    To = new Thickness(-575, 0, 0, 0),
                    Duration = new Duration(TimeSpan.FromMilliseconds(animationTime)),
                    Name = "serverinput_out"
                };
                // Each timeline's Name, not its variable name, decides in AnimationCompleted which
                // grid gets collapsed.
                serverinput_out.Completed += new EventHandler(this.AnimationCompleted);
                userinput_in.Completed += new EventHandler(this.AnimationCompleted);
                this.grid_userinput.Visibility = System.Windows.Visibility.Visible;
                grid_userinput.BeginAnimation(FrameworkElement.MarginProperty, userinput_in);
                grid_serverinput.BeginAnimation(FrameworkElement.MarginProperty, serverinput_out);
            }
            else
            {
                // In this branch the variable names do not match what they animate. userinput_out
                // brings the server grid back from the left under the name serverinput_in, and
                // serverinput_out moves the credential grid out to the right under the name
                // userinput_out.
                ThicknessAnimation userinput_out = new ThicknessAnimation()
                {
                    From = new Thickness(-575, 0, 0, 0),
                    To = new Thickness(0, 0, 0, 0),
                    Duration = new Duration(TimeSpan.FromMilliseconds(animationTime)),
                    Name = "serverinput_in"
                };
                ThicknessAnimation serverinput_out = new ThicknessAnimation()
                {
                    From = new Thickness(0, 0, 0, 0),
                    To = new Thickness(575, 0, 0, 0),
                    Duration = new Duration(TimeSpan.FromMilliseconds(animationTime)),
                    Name = "userinput_out"
                };
                serverinput_out.Completed += new EventHandler(this.AnimationCompleted);
                userinput_out.Completed += new EventHandler(this.AnimationCompleted);
                grid_userinput.BeginAnimation(FrameworkElement.MarginProperty, serverinput_out);
                // The server grid is made visible before it slides in; the credential grid stays
                // visible until its own animation completes.
                this.grid_serverinput.Visibility = System.Windows.Visibility.Visible;
                grid_serverinput.BeginAnimation(FrameworkElement.MarginProperty, userinput_out);
            }
        }


        /// <summary>
        /// Completed's sender is the timeline's clock. After a slide-out, the grid that left is
        /// collapsed, and when the server grid has left, focus moves to the user name box.
        /// Timelines named userinput_in or serverinput_in do nothing here.
        /// </summary>
        private void AnimationCompleted(Object sender, EventArgs e)
        {
            AnimationClock sClock = (AnimationClock)sender;
            if ("userinput_out".Equals(sClock.Timeline.Name))
            {
                this.grid_userinput.Visibility = System.Windows.Visibility.Collapsed;
            }
            else if ("serverinput_out".Equals(sClock.Timeline.Name))
            {
                this.grid_serverinput.Visibility = System.Windows.Visibility.Collapsed;
                this.txt_user.Focus();
            }
        }

        /*
         * Button 
         */

        private void ButtonClicked(Object sender, RoutedEventArgs e)
        {

            // Chooses the step from serverValidationSuccessful and the Tag. Idle and not validated
            // checks the server; idle and validated checks credentials; a pending server check
            // closes the window. While credentials are being checked, clicks fall through and do
            // nothing.
            if (sender == this.btn_ok)
            {

                if (!serverValidationSuccessful && STATE_NONE.Equals(btn_ok.Tag))
                {
                    ValidateServer();
                    return;
                }
                else if (serverValidationSuccessful && STATE_NONE.Equals(btn_ok.Tag))
                {
                    ValidateCredentials();
                    return;
                }
                else if (STATE_VALIDATING_SERVER.Equals(btn_ok.Tag))
                {
                    Close();
                    return;
                }
            }
            else if (sender == this.btn_back)
            {
                // Going back clears all credential error markers, resets to the server step and
                // slides the server grid in.
                UiUtil.SetErrorInfo(this, this.txt_user, "", true);
                UiUtil.SetErrorInfo(this, this.pb_pw, "", true);
                UiUtil.SetErrorInfo(this, this.combo_authtype, "", true);
                PrepareForServerInput();
                StartAnimation(false);
            }
        }

        /// <summary>
        /// Reacts to a new auth-type selection. OAuth empties and hides the credential inputs and
        /// locks the combo. Other types show and clear the inputs, hide and disable the
        /// forgot-password link for AD, and choose the labels.
        /// </summary>
        private void ComboBoxSelectionChanged(Object sender, SelectionChangedEventArgs e)
        {
            if (sender == this.combo_authtype && e.AddedItems.Count > 0)
            {
                KeyValuePair<String, String> kvp = (KeyValuePair<String, String>)e.AddedItems[0];
                if ("oauth".Equals(kvp.Value))
                {
                    ClearUserInputFields();
                    PrepareInputFields(true);
                    this.combo_authtype.IsEnabled = false;
                }
                else
                {
                    PrepareInputFields(false);
                    this.combo_authtype.IsEnabled = true;
                    this.tb_forgotpw.Visibility = (Classes.Config.SERVER_AUTHMETHOD_AD.Equals(kvp.Value)) ? System.Windows.Visibility.Hidden : Visibility.Visible;
                    this.tb_forgotpw.IsEnabled = (Classes.Config.SERVER_AUTHMETHOD_AD.Equals(kvp.Value)) ? false : true;
                    ClearUserInputFields();
                    // The label comes from the resource "login_lbl_user_<value>"; when that
                    // resource is missing, the AD user label is used.
                    String label = Strings.ResourceManager.GetString("login_lbl_user_" + kvp.Value);
                    if (label == null)
                    {
                        label = Strings.login_lbl_user_active_directory;
                    }
                    this.lbl_user.Content = label;
                    if (Classes.Config.SERVER_AUTHMETHOD_RADIUS.Equals(kvp.Value))
                    {
                        this.lbl_pw.Content = Strings.login_lbl_pw_radius;
                    }
                    else
                    {
                        this.lbl_pw.Content = Strings.login_lbl_pw;
                    }
                }
            }
        }

        /// <summary>
        /// Escape cancels with DialogResult false and closes the window.
        /// </summary>
        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                DialogResult = false;
                Close();
            }
        }

        /// <summary>
        /// Focusing a control clears its error marker. Name and password also clear each other's
        /// marker, since a 401 marks both.
        /// </summary>
        private void ControlGotFocus(object sender, RoutedEventArgs e)
        {
            if (sender == this.combo_server)
            {
                UiUtil.SetErrorInfo(this, this.combo_server, "", true);
            }
            else if (sender == this.combo_authtype)
            {
                UiUtil.SetErrorInfo(this, this.combo_authtype, "", true);
            }
            else if (sender == this.txt_user)
            {
                UiUtil.SetErrorInfo(this, this.txt_user, "", true);
                UiUtil.SetErrorInfo(this, this.pb_pw, "", true);
            }
            else if (sender == this.pb_pw)
            {
                UiUtil.SetErrorInfo(this, this.pb_pw, "", true);
                UiUtil.SetErrorInfo(this, this.txt_user, "", true);
            }
        }

        private void RequestNavigate_Hyperlink(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            // Hands the link's absolute URI to Process.Start; setting Handled keeps the hyperlink
            // from navigating within the window.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }

        /* 
         * 
         * IApiCallback Section - Rest-API Callbacks
         * 
         */
        public void RequestCompleted(Object result)
        {
            // API results can arrive on another thread. BeginInvoke queues DelegatedCallback on
            // this window's dispatcher so that UI elements are touched only on the UI thread.
            Dispatcher.BeginInvoke(new DelegateAsyncCallback(this.DelegatedCallback), new Object[] { result });
        }

        /// <summary>
        /// Runs on the UI thread and dispatches on the result type. Auth resources finish the
        /// server step, through the OAuth dialog in OAuth builds or by showing the credential grid;
        /// a user account after a validated server completes the login; an ApiException is shown
        /// next to the input it concerns or in a dialog.
        /// </summary>
        public void DelegatedCallback(Object result)
        {
            /* 
             * if window was closed while API call was executing;
             * Do not do anything because multiple thread might access UI Elements
             * Currently only possible in case of closing the window with X while validating server
             */
            if (!IsLoaded)
            {
                // IsLoaded is false once the window has closed, so late results are dropped.
                return;
            }

            Cursor = Cursors.Arrow;

            if (result is ResponseGetAuthResources)
            {
                if (BrandingConfig.isoauth_client.Equals("1"))
                {
                    OAuthLogin oauthWindow = new OAuthLogin(currentSetSdsServer);
                    // The OAuth dialog is modal, and true means the user is signed in. On cancel,
                    // a locked server closes this window; the server step is then reset.
                    if (oauthWindow.ShowDialog() == true)
                    {
                        FinalizeLogin();
                    }
                    else
                    {
                        if (!Globals.ThisAddIn.RegistrySettings.GetServerSettings().TargetServer.IsChangeAllowed)
                        {
                            Close();
                        }
                        PrepareForServerInput();
                    }
                }
                else
                {
                    PrepareForUserInput((ResponseGetAuthResources)result);
                    StartAnimation(true);
                }
            }
            else if (result is ResponseGetUserAccount && serverValidationSuccessful)
            {
                FinalizeLogin();
            }
            else if (result is ApiException)
            {
                ApiException e = (ApiException)result;

                /* 
                 * enable and select contorls because generating oauth token (inc. logging in in a Webbrowser-Control) 
                 * may take some time and is executed as a blocking request
                 */
                btn_ok.IsEnabled = true;
                combo_authtype.IsEnabled = true;  

                // A 401 from the login request marks both name and password with the same message.
                if (e is ApiException_PostAuthLogin && ((ApiException_PostAuthLogin)e).StatusCode == 401)
                {
                    UiUtil.SetErrorInfo(this, this.txt_user, e.GetLocalizedMessage(), false);
                    UiUtil.SetErrorInfo(this, this.pb_pw, e.GetLocalizedMessage(), false);
                }
                else if (!serverValidationSuccessful && STATE_VALIDATING_SERVER.Equals(btn_ok.Tag))
                {
                    // A failure while the server check is pending changes the button text from
                    // close back to validate and marks the address as invalid.
                    btn_ok.Content = Strings.login_btn_validateserver;
                    UiUtil.SetErrorInfo(this, this.combo_server, Strings.apierror_novalidurl, false);
                }
                else
                {
                    // Any other error appears in a dialog with an empty title.
                    Utils.ShowErrorTaskDialog(e.GetLocalizedMessage(), "", System.Windows.MessageBoxImage.Error);
                }

            }
            // Every result that gets past the IsLoaded check ends here with the tag back at idle,
            // so the next click is decided by serverValidationSuccessful alone.
            btn_ok.Tag = STATE_NONE;

        }
    }

}
