/*
 * Static helpers for the Outlook add-in that cover version text, dialogs owned by Outlook's
 * window, link and size formatting, URL-safe random tokens, the OAuth callback listener, and the
 * checks run before an upload. Several helpers show their UI on a new STA thread that the caller
 * joins right away, so the caller blocks until the user closes the window, and values set inside
 * the thread's lambda are read after Join. CheckDataspaceTargetNode connects the saved share
 * settings, the node lookup through ApiCallManager and the SharingSettings dialog. The server
 * address is read from the registry settings on every call.
 */
using log4net;
using Microsoft.Office.Interop.Outlook;
using SdsApi;
using SdsApi.Model.Request;
using SdsApi.Model.Response;
using MELNORIX.Classes.Exceptions;
using MELNORIX.Classes.OaiConfiguration;
using MELNORIX.Ui;
using SecureDataSpaceApi.MsOutlook;
using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using Application = Microsoft.Office.Interop.Outlook.Application;

namespace MELNORIX.Classes.UtilClasses
{
    static class Utils
    {
        private static readonly ILog LOG = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Gets the version of the app
        /// </summary>
        /// <returns>The version of the app</returns>
        public static string GetProductVersion()
        {
            // Uses the informational version attribute when the assembly has one. Otherwise it
            // falls back to the numeric assembly version, for example 1.2.3.4. Either value is
            // inserted into the localized info_versionformat string.
            if (Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyInformationalVersionAttribute), false).FirstOrDefault() is AssemblyInformationalVersionAttribute informationalVersionAttribute)
            {
                return string.Format(Properties.Strings.info_versionformat, informationalVersionAttribute.InformationalVersion);
            }

            return string.Format(Properties.Strings.info_versionformat, Assembly.GetExecutingAssembly().GetName().Version.ToString());
        }

        /// <summary>
        /// Forces a modal dialog in the main window scope. Subsequent calls to ShowModal are nested in parent dialog scope.
        /// </summary>
        /// <returns>True if this dialog has been confirmed. See System.Windows.Window.ShowDialog.</returns>
        public static bool ShowOwnerModalDialog<T>(T dialog) where T : Window
        {
            // Stays zero when Outlook has no active window or the window does not expose
            // IOleWindow. In that case the dialog is shown without an owner.
            var interopHandle = new IntPtr(0); // 0 is no hwnd owner

            // get the current outlook handle (e.g. if calling from Browser or other outlook window)
            object hwnd = Globals.ThisAddIn.Application.ActiveWindow();

            if (hwnd != null)
            {
                // The active window is a COM object. Casting it to IOleWindow gives access to its
                // native window handle.
                if (hwnd is Microsoft.VisualStudio.OLE.Interop.IOleWindow window)
                {
                    window.GetWindow(out interopHandle);
                }
            }

            // The dialog is parented to Outlook only when a native handle was found. Otherwise it
            // keeps its own ShowInTaskbar setting.
            if (interopHandle != IntPtr.Zero)
            {
                WindowInteropHelper wih = new WindowInteropHelper(dialog);
                wih.Owner = interopHandle;
                dialog.ShowInTaskbar = false; // be consistent with others. Owned child windows can't be in the TaskBar
            }

            // A null dialog result counts as not confirmed.
            return dialog.ShowDialog() ?? false;
        }

        public static bool CheckUriValidity(string uri)
        {
            Uri uriResult;
            // Only absolute http or https URIs pass. Relative paths, other schemes and strings
            // that cannot be parsed all return false.
            return Uri.TryCreate(uri, UriKind.Absolute, out uriResult) 
                && (uriResult.Scheme == Uri.UriSchemeHttp || uriResult.Scheme == Uri.UriSchemeHttps);
        }

        /// <summary>
        /// Returns a formatted file size string
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string CreateFormattedByteString(long value)
        {
            // Uses binary units and integer division, so results are truncated. For example, 1536
            // gives "1 KB", 1048575 gives "1023 KB" and 5242880 gives "5 MB". Anything below 1024,
            // including zero and negative values, is returned as the raw count followed by " B".
            long megaByte = 1024 * 1024;
            long kiloByte = 1024;

            if (value >= kiloByte && value < megaByte)
            {
                return (value / kiloByte) + " KB";
            }
            else if (value >= megaByte)
            {
                return (value / megaByte) + " MB";
            }
            else
            {
                return value + " B";
            }
        }
        /// <summary>
        /// Generates a random base64 string with supplied length
        /// </summary>
        /// <param name="length"></param>
        /// <returns></returns>
        internal static string GenerateRandomBase64(int length)
        {
            // length counts random bytes, not output characters. For example, 32 bytes give 43
            // characters once the padding is removed.
            RNGCryptoServiceProvider cryptRnd = new RNGCryptoServiceProvider();
            byte[] randomBytes = new byte[length];
            cryptRnd.GetBytes(randomBytes);

            return EncodeByteArrayToUrlEncodedBase64(randomBytes);
        }

        /// <summary>
        /// Encodes a byte array into a url parameter save b64 string
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        internal static string EncodeByteArrayToUrlEncodedBase64(byte[] bytes)
        {
            // Replaces the two URL-special base64 characters, '+' with '-' and '/' with '_', and
            // drops the '=' padding. The result is base64url text that can go into a query
            // parameter unescaped.
            return Convert.ToBase64String(bytes).Replace("+", "-").Replace("/", "_").Replace("=", "");
        }

        internal static HttpListener CreateOauthCallbackListener()
        {
            //URI prefixes are required,
            //needs to match the register oauth REST Api call
            var listener = new HttpListener
            {
                Prefixes = { "http://localhost:10000/" }
            };
            // Start throws HttpListenerException if the prefix cannot be registered, for example
            // when the port is already taken. On success the caller receives a running listener
            // and is responsible for stopping it.
            listener.Start();

            return listener;
        }

        public static string GenerateLinkPreText(MailDataspaceAttachmentProperties mailProps)
        {
            // Both share types produce the same lead-in text, upload accounts get their own text,
            // and any other type gets an empty string. The trailing space separates the lead-in
            // from the hyperlink that follows.
            switch(mailProps.PropertyType)
            {
                case MailDataspaceAttachmentProperties.Type.ExistingNode:
                    return Properties.Strings.filesharing_link_text_hyperlink1 + " ";
                case MailDataspaceAttachmentProperties.Type.NewUpload:
                    return Properties.Strings.filesharing_link_text_hyperlink1 + " ";
                case MailDataspaceAttachmentProperties.Type.UploadAccount:
                    return Properties.Strings.account_link_text_hyperlink1 + " ";
                default:
                    return "";
            }
        }

        public static string GenerateHyperlinkDisplayName(MailDataspaceAttachmentProperties mailProps, string displayableElement, OaiConfiguration.InsertLinkStyleTypes styleOption)
        {
            // Short style shows the attachment's display name. Full style shows the link itself,
            // built from displayableElement as an upload link for upload accounts and as a share
            // link otherwise. Any other style returns an empty string.
            switch(styleOption)
            {
                case OaiConfiguration.InsertLinkStyleTypes.Short:
                    return mailProps.DisplayName;
                case OaiConfiguration.InsertLinkStyleTypes.Full:
                    if(mailProps.PropertyType == MailDataspaceAttachmentProperties.Type.UploadAccount)
                    {
                        return CreateUploadLink(displayableElement);
                    }
                    else
                    {
                        return CreateShareLink(displayableElement);
                    }
                default:
                    return "";
            }
        }

        public static string GenerateHyperlinkPostText(MailDataspaceAttachmentProperties mailProps)
        {
            // The expiry sentence is added only for expiring shares. The date uses the short date
            // pattern ("d") of the current thread's culture.
            if (mailProps.SharingProperties.Expires)
            {
                return " " + string.Format(Properties.Strings.link_text_hyperlink2, mailProps.SharingProperties.ExpirationDate.ToString("d", Thread.CurrentThread.CurrentCulture));
            }

            return "";
        }

        public static string CreateShareLink(string placeholder_or_realAccessKey)
        {
            // When no server is configured, a fixed fallback host is used. In both branches the
            // download API path and the key are appended to the host.
            if (string.IsNullOrWhiteSpace(Globals.ThisAddIn.RegistrySettings.GetServerSettings().TargetServer.SettingValue))
            {
                return "https://share.example" + Properties.Resources.api_share_download + placeholder_or_realAccessKey;
            }

            return Globals.ThisAddIn.RegistrySettings.GetServerSettings().TargetServer.SettingValue
                + Properties.Resources.api_share_download
                + placeholder_or_realAccessKey;
        }

        public static string CreateUploadLink(string placeholder_or_realAccessKey)
        {
            return Globals.ThisAddIn.RegistrySettings.GetServerSettings().TargetServer.SettingValue
                + Properties.Resources.api_share_upload
                + placeholder_or_realAccessKey;
        }

        /// <summary>
        /// Returns the node that the attachment will be uploaded to, or throws
        /// UploadTargetException if no node can be established. It first fills in a missing target
        /// from the saved defaults. It then fetches the node from the server and requires Create
        /// and ManageDownloadShare permissions on it. Any failure opens the SharingSettings dialog,
        /// and only if the user confirms it do the properties and node it returns replace the
        /// current ones.
        /// </summary>
        public static ResponseNodesItem CheckDataspaceTargetNode(MailDataspaceAttachmentProperties currentMailProps)
        {
            bool missingUploadTarget = false;
            ResponseNodesItem selectedTargetNodeForUpload = null;

            // Neither the attachment nor the saved settings name a target. The method only shows a
            // warning here and sets the flag that opens the dialog below.
            if (currentMailProps.SharingProperties.NodeId == -1 && Globals.ThisAddIn.RegistrySettings.GetShareSettings().CurrentUploadTargetId.SettingValue == -1)
            {
                missingUploadTarget = true;
                ShowErrorTaskDialog(string.Format(Properties.Strings.info_notuploadnodeselected, Properties.BrandingConfig.product_name), Properties.Strings.dialog_error_invaliduploadtarget_title, MessageBoxImage.Warning);
            }
            else if (currentMailProps.SharingProperties.NodeId == -1 && Globals.ThisAddIn.RegistrySettings.GetShareSettings().CurrentUploadTargetId.SettingValue != -1)
            {
                currentMailProps.SharingProperties.NodeId = Globals.ThisAddIn.RegistrySettings.GetShareSettings().CurrentUploadTargetId.SettingValue;
                currentMailProps.SharingProperties.IsEncryptedNode = Globals.ThisAddIn.RegistrySettings.GetShareSettings().CurrentUploadTargetIsEncrypted.SettingValue;
                currentMailProps.SharingProperties.ExpiresAfterDays = Globals.ThisAddIn.RegistrySettings.GetShareSettings().LastExpirationAfter.SettingValue;
                currentMailProps.SharingProperties.UseDownloadPassword = Globals.ThisAddIn.RegistrySettings.GetShareSettings().DownloadPasswordEnabled.SettingValue;
                currentMailProps.SharingProperties.EncryptedDownloadPw = OAICrypto.Encrypt(Globals.ThisAddIn.RegistrySettings.GetShareSettings().LastDownloadPassword.SettingValue);
                currentMailProps.SharingProperties.Classification = (int)Globals.ThisAddIn.RegistrySettings.GetShareSettings().LastClassification.SettingValue;
                currentMailProps.SharingProperties.Expires = Globals.ThisAddIn.RegistrySettings.GetShareSettings().ExpirationEnabled.SettingValue;
                currentMailProps.SharingProperties.DeleteAfterExpiration = Globals.ThisAddIn.RegistrySettings.GetShareSettings().FileDeletionAfterShareExpiresEnabled.SettingValue;

                currentMailProps.SharingProperties.LimitDownload = Globals.ThisAddIn.RegistrySettings.GetShareSettings().DownUploadLimitEnabled.SettingValue;
                currentMailProps.SharingProperties.LimitDownladToCount = Globals.ThisAddIn.RegistrySettings.GetShareSettings().LastDownUploadLimit.SettingValue;

                currentMailProps.SharingProperties.InformCreatorViaMail = Globals.ThisAddIn.RegistrySettings.GetShareSettings().InformCreatorViaMailEnabled.SettingValue;

                // Runs after all the copies, so whatever it derives uses the newly set values.
                currentMailProps.SharingProperties.UpdateExpirationDate();
            }

            // Runs after the fallback above, so it also handles a NodeId that was just filled in
            // from the saved default.
            if(currentMailProps.SharingProperties.NodeId != -1)
            {
                try
                {
                    // Any exception from the lookup is logged at debug level and swallowed. The
                    // node then stays null and is reported as not existing.
                    selectedTargetNodeForUpload = ApiCallManager.GetNodesNodeId(new RequestGetNodesNodeId(Globals.ThisAddIn.RegistrySettings.GetServerSettings().TargetServer.SettingValue, currentMailProps.SharingProperties.NodeId), ThisAddIn.CreateOauthRequest(), Properties.BrandingConfig.branding_id, Assembly.GetExecutingAssembly().GetName().Version.ToString());
                } 
                catch(System.Exception e)
                {
                    LOG.Debug(e.Message);
                }
                
                if (selectedTargetNodeForUpload == null) 
                {
                    missingUploadTarget = true;
                    ShowErrorTaskDialog(Properties.Strings.info_nodenotexists, Properties.Strings.dialog_error_invaliduploadtarget_title, MessageBoxImage.Error);
                }
                else if(!selectedTargetNodeForUpload.Permissions.Create || !selectedTargetNodeForUpload.Permissions.ManageDownloadShare)
                {
                    missingUploadTarget = true;
                    selectedTargetNodeForUpload = null;
                    ShowErrorTaskDialog(Properties.Strings.info_nopermissionsonnode, Properties.Strings.dialog_error_invaliduploadtarget_title, MessageBoxImage.Error);
                }
            }
            
            if (missingUploadTarget)
            {
                // The dialog runs on a new STA background thread that is joined at once, so this
                // method blocks until the user closes it. The lambda writes the captured
                // currentMailProps and selectedTargetNodeForUpload, which are read after Join.
                Thread gatherUploadTargetInfosThread = new Thread(() =>
                {
                    SharingSettings sharingSettings = new SharingSettings(SharingSettings.SharingSettingsUsage.OnlySettings, new string[] { }, currentMailProps.SharingProperties);
                    if (ShowOwnerModalDialog(sharingSettings))
                    {
                        // Only a confirmed dialog changes anything. If the user cancels, the node
                        // stays null and the exception below is thrown.
                        currentMailProps.SharingProperties = sharingSettings.initialSetShareProperties;
                        selectedTargetNodeForUpload = sharingSettings.currentSelectedSdsNode;
                        return;
                    }
                });
                gatherUploadTargetInfosThread.SetApartmentState(ApartmentState.STA);
                gatherUploadTargetInfosThread.IsBackground = true;
                gatherUploadTargetInfosThread.Start();
                gatherUploadTargetInfosThread.Join();

                if (selectedTargetNodeForUpload == null)
                {
                    throw new UploadTargetException(string.Format(Properties.Strings.oaiexception_nouploadtargetwasselected, currentMailProps.DisplayName));
                }
            }

            return selectedTargetNodeForUpload;
        }

        public static object SelectOutlookHostElement(object outlookChildElement)
        {
            // Appointment items are mapped to their Parent, mail items are returned unchanged, and
            // anything else yields null.
            if (outlookChildElement is AppointmentItem)
            {
                return (outlookChildElement as AppointmentItem).Parent;
            } 
            else if (outlookChildElement is MailItem)
            {
                return outlookChildElement as MailItem;
            }

            return null;
        }

        public static bool CheckValidLoginState()
        {
            // Returns false when the login is declined or fails, or when the API reports that an
            // update is required. The ribbon is refreshed after the login dialog whatever its
            // outcome.
            if (ApiCallManager.currentConnectionStatus == ApiCallManager.ApiConnectionStatus.NotAuthorized)
            {
                bool loginSuccessful =  new Login().ShowDialog().Value;
                
                SdsMainRibbon.RefreshRibbon();

                if (!loginSuccessful)
                {
                    ShowErrorTaskDialog(string.Format(Properties.Strings.dialog_notloggedin_error, Properties.BrandingConfig.product_name), Properties.Strings.dialog_login_error_title, MessageBoxImage.Error);
                    return false;
                }
            } 
            else
            {
                if(ApiCallManager.currentConnectionStatus == ApiCallManager.ApiConnectionStatus.UpdateRequired)
                {
                    return false;
                }
            }

            return true;
        }
        public static void ShowErrorTaskDialog(string message, string caption, MessageBoxImage icon = MessageBoxImage.Error)
        {
            // The message box runs on its own STA thread and the caller joins it, so the caller
            // blocks until OK is pressed, whatever the caller's apartment state.
            Thread errorMessageBoxThread = new Thread(() =>
            {
                MessageBox.Show(message, caption, MessageBoxButton.OK, icon);
            });
            errorMessageBoxThread.SetApartmentState(ApartmentState.STA);
            errorMessageBoxThread.Start();
            errorMessageBoxThread.Join();
        }

        public static bool ShowNotLoggedInTaskDialog(string infoText)
        {
            // Returns true only if the user acknowledges the warning and then confirms the login
            // dialog. result is set on the worker thread and read after Join.
            bool result = false;
            Thread notLoggedInThread = new Thread(() =>
            {
                if (MessageBox.Show(infoText, Properties.Strings.dialog_login_error_title, MessageBoxButton.OK, MessageBoxImage.Warning) == MessageBoxResult.OK)
                {
                    result = ShowOwnerModalDialog(new Login());
                    SdsMainRibbon.RefreshRibbon();
                }
            });
            notLoggedInThread.SetApartmentState(ApartmentState.STA);
            notLoggedInThread.Start();
            notLoggedInThread.Join();

            return result;
        }
    }
}
