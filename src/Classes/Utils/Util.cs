/*
 * Gathers the add-in's shared helpers: hashing and random base64url tokens, color and
 * version-string conversion, share-link and mail-text assembly, and the login, decryption-password
 * and upload-target checks. The link, caption and target helpers read server, branding and target
 * values from Globals.ThisAddIn.RegistrySettings, and the API checks go through
 * Globals.ThisAddIn.Api, so they need the add-in to be loaded. Dialogs go through
 * ShowOwnerModalDialog, which attaches WPF windows to the host's active window; ShowMessageBox,
 * and AskUserForPersonalDecryptionPassword when it has no owner, run their dialog on a separate
 * STA thread and block until it ends. The password flow runs in order: the stored password is set
 * on the API, validated with IsValidKeyPairPassword, and on failure the user is prompted.
 * CheckHomeRooms finds or creates a fixed room tree under the user's home room and writes it into
 * upload-target settings that are still unset.
 */
using Dracoon.Sdk.Filter;
using Dracoon.Sdk.Model;
using MELNORIX.Classes.Communication;
using MELNORIX.Classes.OaiConfiguration;
using MELNORIX.Classes.OutlookHandling;
using MELNORIX.Classes.Exceptions;
using log4net;
using Microsoft.Web.WebView2.Core;
using MELNORIX.Ui.WindowControls;
using MELNORIX.Ui.UiModels;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using MELNORIX.Properties;
using com.google.i18n.phonenumbers;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;

namespace MELNORIX.Classes.Utils
{
    /// <summary>
    /// Static holder of plain helpers and extension methods; the members touching Globals.ThisAddIn
    /// can only run once the add-in object exists.
    /// </summary>
    internal static class Util
    {
        /// <summary>
        /// One logger named after Util, used by the login and password checks below.
        /// </summary>
        private static readonly ILog LOG = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public static string CreateSHA256(string unhashedValue)
        {
            using SHA256 encoder = SHA256.Create();
            // The UTF-8 bytes are hashed and each byte is written as two hex digits; removing
            // BitConverter's dashes and lowercasing gives a fixed 64-character lowercase string.
            return BitConverter.ToString(encoder.ComputeHash(new UTF8Encoding().GetBytes(unhashedValue))).Replace("-", "").ToLower();
        }

        public static string GetProductVersion()
        {
            // The informational version is preferred because it can carry extra text beyond four
            // numbers; without that attribute the plain assembly version is the fallback.
            if (System.Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyInformationalVersionAttribute)) is AssemblyInformationalVersionAttribute attribute)
            {
                return attribute.InformationalVersion;
            }
            else
            {
                return Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
        }

        public static bool FileIsImageType(string extensionToCheck)
        {
            // Only one leading dot is removed, so ".png" and "png" both match, while "..png"
            // becomes ".PNG" and does not.
            if (extensionToCheck.StartsWith(".")) { extensionToCheck = extensionToCheck.Remove(0, 1); }
            // Uppercasing makes the comparison case-insensitive against the uppercase list below.
            extensionToCheck = extensionToCheck.ToUpper();
            foreach (string imageExtension in new string[] { "JPG", "JPEG", "PNG", "GIF", "BMP" })
            {
                if (imageExtension.Equals(extensionToCheck))
                {
                    return true;
                }
            }
            return false;
        }

        public static Dictionary<string, Color> GenerateSvgColorDict(params Color[] colors)
        {
            Dictionary<string, Color> colorDict = new Dictionary<string, Color>();
            foreach (Color color in colors)
            {
                // Keys are numbered from the dictionary's current size, so colors map to
                // "layer_1", "layer_2", … in argument order; duplicate colors are fine because
                // keys stay unique, and no colors gives an empty dictionary.
                colorDict.Add("layer_" + (colorDict.Count + 1), color);
            }
            return colorDict;
        }

        internal static string GenerateUserAgent()
        {
            AssemblyName requestingAssembly = Assembly.GetExecutingAssembly().GetName();
            return $"OAI|{requestingAssembly.Version.Major}.{requestingAssembly.Version.Minor}.{requestingAssembly.Version.Build}|{Environment.OSVersion}|-|-";
        }

        public static string ColorToHexARGB(this Color colorToConvert)
        {
            // Extension method writing alpha first, each channel as two uppercase hex digits;
            // opaque red gives "#FFFF0000". HexARGBToColor reads this format back.
            return "#" + colorToConvert.A.ToString("X2") + colorToConvert.R.ToString("X2") + colorToConvert.G.ToString("X2") + colorToConvert.B.ToString("X2");
        }

        /// <summary>
        /// Expects exactly eight hex digits in A,R,G,B order after an optional '#'; a six-digit RGB
        /// string is read with red as alpha and then throws at the last Substring.
        /// </summary>
        public static Color HexARGBToColor(string hexToConvert)
        {
            string currentHex = hexToConvert;
            if (currentHex.StartsWith("#"))
            {
                currentHex = currentHex.Substring(1);
            }
            int hexA = int.Parse(currentHex.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
            int hexR = int.Parse(currentHex.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
            int hexG = int.Parse(currentHex.Substring(4, 2), System.Globalization.NumberStyles.HexNumber);
            int hexB = int.Parse(currentHex.Substring(6, 2), System.Globalization.NumberStyles.HexNumber);
            return Color.FromArgb(hexA, hexR, hexG, hexB);
        }

        public static bool CheckApiServerVersion(string version, string minimumVersion)
        {
            // The server version is cut at the first '-' before splitting on dots, so a suffix
            // such as "-beta" never reaches the numeric comparison.
            string[] splitedServerVersion = Regex.Split(Regex.Split(version, @"\-")[0], @"\.");
            string[] splitedSetting = Regex.Split(minimumVersion, @"\.");
            for(int i=0;i< splitedServerVersion.Length; i++)
            {
                // Each part is cut at its first non-digit character, so "1rc2" becomes "1"; a part
                // that starts with a letter becomes empty and makes int.Parse throw below.
                char[] chars = splitedServerVersion[i].ToCharArray();
                for(int j = 0; j < chars.Length; j++)
                {
                    if (!char.IsNumber(chars[j]))
                    {
                        splitedServerVersion[i] = splitedServerVersion[i].Remove(j);
                        break;
                    }
                }
            }
            // Only the first three parts are compared, most significant first; both strings must
            // have at least three parts or the indexing throws. Example "4.30.1-beta" against
            // "4.28.0": 4 equals 4, then 30 > 28, so true.
            for(int i = 0; i < 3; i++)
            {
                int serverInt = int.Parse(splitedServerVersion[i]);
                int settingInt = int.Parse(splitedSetting[i]);
                if(serverInt > settingInt)
                {
                    return true;
                }
                else if (serverInt < settingInt)
                {
                    return false;
                }
            }
            // All three parts equal means the server meets the minimum exactly, which counts as
            // supported.
            return true;
        }

        /// <summary>
        /// Shows the window modally, owned either by the given WPF window or by the host's active
        /// window, and returns true only if ShowDialog returned true.
        /// </summary>
        public static bool ShowOwnerModalDialog<T>(T dialog, Window wpfOwner = null) where T : Window
        {
            if (wpfOwner == null)
            {
                IntPtr windowHandle = new IntPtr(0);
                object activeWindow = Globals.ThisAddIn.Application.ActiveWindow();
                // The host window is reached through its OLE interface to get a native handle,
                // because it is not a WPF window and cannot be set as dialog.Owner directly.
                if (activeWindow != null && activeWindow is Microsoft.VisualStudio.OLE.Interop.IOleWindow castedOLEWindow)
                {
                    castedOLEWindow.GetWindow(out windowHandle);
                }

                if (windowHandle != IntPtr.Zero)
                {
                    // Setting Owner on the interop helper attaches the native parent to the WPF
                    // window; the helper object itself is not needed afterwards.
                    WindowInteropHelper dialogWindow = new WindowInteropHelper(dialog)
                    {
                        Owner = windowHandle
                    };
                    // Taskbar hiding is applied only when an owner was found; with no handle the
                    // dialog opens unowned with its default taskbar setting.
                    dialog.ShowInTaskbar = false;
                }
            }
            else
            {
                dialog.Owner = wpfOwner;
                dialog.ShowInTaskbar = false;
            }

            bool? result = dialog.ShowDialog();
            // ShowDialog returns null when no result was set; that case, like a cancel, is
            // reported as false.
            if (result != null)
            {
                return result.Value;
            }

            return false;
        }

        /// <summary>
        /// The length is a byte count, not the output length: 32 random bytes become 44 base64
        /// characters, 43 after the '=' padding is dropped.
        /// </summary>
        internal static string GenerateRandomBase64(int length)
        {
            RNGCryptoServiceProvider rNGCryptoServiceProvider = new RNGCryptoServiceProvider();

            byte[] seed = new byte[length];
            rNGCryptoServiceProvider.GetBytes(seed);

            return EncodeByteArrayToUrlEncodedBase64(seed);
        }

        internal static string EncodeByteArrayToUrlEncodedBase64(byte[] bytes)
        {
            // Switches to the URL-safe alphabet ('+' to '-', '/' to '_') and drops padding so the
            // result can sit in a URL without escaping.
            return Convert.ToBase64String(bytes).Replace("+", "-").Replace("/", "_").Replace("=", "");
        }

        public static string GenerateLinkPreText(DracoonConversionItemProperties conversionItem)
        {
            // Returns the localized sentence fragment placed before a link, with a trailing space
            // ready for concatenation; types not listed here get an empty string.
            switch (conversionItem.Type)
            {
                case DracoonConversionItemProperties.ConversionType.DLShare:
                    return Strings.Text_MailInsertion_DlShare_Pre + " ";
                case DracoonConversionItemProperties.ConversionType.DLShareWithUpload:
                    return Strings.Text_MailInsertion_DlShare_Pre + " ";
                case DracoonConversionItemProperties.ConversionType.ULShare:
                    return Strings.Text_MailInsertion_UlShare_Pre + " ";
                case DracoonConversionItemProperties.ConversionType.ExistingShare:
                    // For an existing share the upload wording is chosen only when an upload share
                    // is attached; otherwise the download wording is used.
                    if (conversionItem.ExistingULShare != null)
                    {
                        return Strings.Text_MailInsertion_UlShare_Pre + " ";
                    }
                    else
                    {
                        // default DLShare
                        return Strings.Text_MailInsertion_DlShare_Pre + " ";
                    }
                default:
                    return "";
            }
        }

        public static string GenerateHyperlinkDisplayName(DracoonConversionItemProperties conversionItem, string displayableElement, InsertLinkStyleTypes styleOption)
        {
            // Short style shows the item's display name; Full style shows the complete URL built
            // from displayableElement, which may be a placeholder or a real access key; any other
            // style yields an empty string.
            switch(styleOption)
            {
                case InsertLinkStyleTypes.Short:
                    return conversionItem.DisplayName;
                case InsertLinkStyleTypes.Full:
                    // Only upload-share items, and existing shares that carry an upload share, get
                    // an upload URL; every other conversion type gets a download-share URL.
                    switch (conversionItem.Type)
                    {
                        case DracoonConversionItemProperties.ConversionType.ULShare:
                            return CreateUploadLink(displayableElement);
                        case DracoonConversionItemProperties.ConversionType.ExistingShare:
                            if (conversionItem.ExistingULShare != null)
                            {
                                return CreateUploadLink(displayableElement);
                            }
                            else
                            {
                                // default DLShare
                                return CreateShareLink(displayableElement);
                            }
                        default:
                            return CreateShareLink(displayableElement);
                    }
                default:
                    return "";
            }
        }

        public static Uri CheckAndConvertUriIfNecessary(string uriString)
        {
            UriBuilder tempUriBuilder = new UriBuilder(uriString);
            // Dropping the default port keeps ":80" or ":443" out of the result, while a
            // non-default port such as 8080 stays.
            if (tempUriBuilder.Uri.IsDefaultPort)
            {
                tempUriBuilder.Port = -1;//remove default port
            }

            // The scheme is forced to https when it is neither http nor https, or when the input
            // did not spell out the parsed scheme; for "server/api" this turns the assumed http
            // into https.
            if (tempUriBuilder.Scheme != Uri.UriSchemeHttps && tempUriBuilder.Scheme != Uri.UriSchemeHttp || !uriString.StartsWith(tempUriBuilder.Scheme))
            {
                //replace scheme (if there is any other than http or https or they havent been given in input)
                tempUriBuilder.Scheme = Uri.UriSchemeHttps;
            }

            return new Uri(tempUriBuilder.Uri.GetLeftPart(UriPartial.Authority));//remove everything except schema and hostname (where the API server is always located)
        }

        public static string GenerateHyperlinkPostText(DracoonConversionItemProperties mailProps)
        {
            if (mailProps.Type == DracoonConversionItemProperties.ConversionType.ExistingShare)
            {
                // For an existing share the download share's expiry wins, else the upload share's;
                // the chosen share must have ExpireAt set, or .Value throws. Dates use the thread
                // culture's short date pattern ("d").
                string expirationDate = mailProps.ExistingDLShare != null ? mailProps.ExistingDLShare.ExpireAt.Value.ToString("d", Thread.CurrentThread.CurrentCulture) : mailProps.ExistingULShare.ExpireAt.Value.ToString("d", Thread.CurrentThread.CurrentCulture);
                return " " + string.Format(Strings.Text_MailInsertion_UlDlShare_Post, expirationDate);
            }else if(mailProps.ShareSettings.Expires)
            {
                return " " + string.Format(Strings.Text_MailInsertion_UlDlShare_Post, mailProps.ShareSettings.ExpirationDate.Value.ToString("d", Thread.CurrentThread.CurrentCulture));
            }
            return "";
        }

        public static string CreateUploadLink(string placeholder_or_realAccessKey)
        {
            // Concatenates the configured target server, the upload-share path constant and the
            // key with no separator added, so the setting must already end as the path constant
            // expects.
            return Globals.ThisAddIn.RegistrySettings.GetServerSettings().TargetServer.SettingValue + Config.API_ULSHARE_PATH + placeholder_or_realAccessKey;
        }

        public static string CreateShareLink(string placeholder_or_realAccessKey)
        {
            // When the configured target server is blank or whitespace the default target server
            // is used instead; the download-share path and key are appended in the same way.
            return string.IsNullOrWhiteSpace(Globals.ThisAddIn.RegistrySettings.GetServerSettings().TargetServer.SettingValue) ? Globals.ThisAddIn.RegistrySettings.GetServerSettings().DefaultTargetServer.SettingValue + Config.API_DLSHARE_PATH + placeholder_or_realAccessKey : Globals.ThisAddIn.RegistrySettings.GetServerSettings().TargetServer.SettingValue + Config.API_DLSHARE_PATH + placeholder_or_realAccessKey;
        }

        public static MessageBoxResult ShowMessageBox(string message, string caption, MessageBoxImage icon = MessageBoxImage.Error)
        {
            // Every caption carries the branded product name: no caption gives the name alone,
            // caption "Upload" with name "P" gives "P - Upload", and a caption already starting
            // with the name is kept as is.
            string messageBoxCaption = Globals.ThisAddIn.RegistrySettings.GetInstabrandSettings().ProductName.SettingValue;
            if (!string.IsNullOrWhiteSpace(caption))
            {
                messageBoxCaption = caption.StartsWith(Globals.ThisAddIn.RegistrySettings.GetInstabrandSettings().ProductName.SettingValue) ? caption : Globals.ThisAddIn.RegistrySettings.GetInstabrandSettings().ProductName.SettingValue + " - " + caption;
            }
            MessageBoxResult messageBoxResult = MessageBoxResult.None;
            //Needed to set local thread to addins primary language, so that menu entrys or other internal used texts will use the right language
            //Because if don't set it outlook will create add-in texts in its primarylanguage so an english outlook will put english texts even if addin primary language is german
            //(!)not getting set by defaultingMultilingual addins (no resources): Only Netframework >=5 will do it by default
            Thread thread = new Thread(() => {
                // The culture is set on the new thread only, so the calling thread's culture is
                // left unchanged.
                Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(Globals.ThisAddIn.GetLanguageId());
                // Only an OK button is offered, so the result is OK or whatever the message box
                // returns when it is closed without choosing.
                messageBoxResult = MessageBox.Show(message, messageBoxCaption, MessageBoxButton.OK, icon, MessageBoxResult.None, MessageBoxOptions.None);
            });
            // A message box needs an STA thread; the caller blocks on Join until it is closed, and
            // the result is written through the captured variable.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            return messageBoxResult;
        }

        internal static string GetCheckedBrandingName()
        {
            // Each '&' is doubled ("A&B" becomes "A&&B") so a label renderer that uses '&' to mark
            // access keys shows it literally; this reads through a fresh RegistrySettingHandler
            // instead of the add-in's instance.
            return new RegistrySettingHandler().GetInstabrandSettings().ProductName.SettingValue.Replace("&", "&&");
        }

        public static bool CheckValidLoginState()
        {
            bool success = true;
            // An existing login returns true at once without any check or dialog.
            if (ApiCallHandler.connectionStatus != ApiCallHandler.ConnectionStatus.LoggedIn)
            {
                // After a lost connection only the current authentication is re-tested: success
                // restores the LoggedIn status, and any exception returns false without offering a
                // login dialog.
                if(ApiCallHandler.connectionStatus == ApiCallHandler.ConnectionStatus.NetworkConnectionLost)
                {
                    try
                    {
                        Globals.ThisAddIn.Api.CheckAuthValidity("NetworkConnectionLostAuthValidityCheck");
                        ApiCallHandler.connectionStatus = ApiCallHandler.ConnectionStatus.LoggedIn;
                        return true;
                    }
                    catch (Exception)
                    {
                        return false;
                    }
                }

                try
                {
                    // The login dialogs need the WebView2 runtime; when it is missing a warning
                    // dialog with a help link is shown and no login is attempted.
                    string version = CoreWebView2Environment.GetAvailableBrowserVersionString();
                    LOG.Debug($"Found WebView2 runtime [Version: {version}]");
                }
                catch (WebView2RuntimeNotFoundException)
                {
                    LOG.Error("No WebView2 runtime were found!");
                    ShowOwnerModalDialog(new WindowDialog(Classes.Utils.ImageHandler.ConvertBitmapToBitmapImage(SystemIcons.Warning.ToBitmap()), "", string.Format(Strings.AddInError_WebView2RuntimeMissing, Globals.ThisAddIn.RegistrySettings.GetInstabrandSettings().ProductName.SettingValue), Strings.AddInError_WebView2RuntimeMissing_hyperlink_text, "https://support.example/hc/articles/4410042421138"));
                    return false;
                }

                // If the user may change the server, the server input dialog comes first;
                // otherwise login goes straight to the configured server after normalising it to
                // scheme and host.
                if(Globals.ThisAddIn.RegistrySettings.GetServerSettings().TargetServer.IsChangeAllowed)
                {
                    success = ShowOwnerModalDialog(new WindowServerInput());
                }
                else
                {
                    success = ShowOwnerModalDialog(new WindowOAuthLogin(CheckAndConvertUriIfNecessary(Globals.ThisAddIn.RegistrySettings.GetServerSettings().TargetServer.SettingValue)));
                }
            }
            // The result is the dialog's outcome; this method does not itself set the connection
            // status after a dialog login.
            return success;
        }

        public static Classification? FromInteger(int classificationInteger)
        {
            // Maps 1 to 4 onto the four classification levels in rising order; 0, negatives and
            // anything above 4 give null.
            switch (classificationInteger)
            {
                case 1:
                    return Classification.PUBLIC;
                case 2:
                    return Classification.INTERNAL;
                case 3:
                    return Classification.CONFIDENTIAL;
                case 4:
                    return Classification.STRICTLYCONFIDENTIAL;
                default:
                    return null;
            }
        }

        internal static DracoonNode CheckSelectedUploadTargetNode(long uploadTargetNodeId, string uploadTargetNodePath, DracoonConversionItemProperties.ConversionType usageType)
        {
            // An id of -1 means no target was chosen; the thrown exception uses a different user
            // message for mail-body encryption.
            if (uploadTargetNodeId == -1)
            {
                if (usageType == DracoonConversionItemProperties.ConversionType.MailBodyCrypto)
                {
                    throw new DracoonAddInException("Error on upload target node validation [" + uploadTargetNodePath + "]. No node were submitted for usage [" + usageType.ToString() + "].", Strings.AddInError_UploadTargetUndefined_MailBodyCrypto, AddInExceptionCauses.UndefinedUploadTarget);
                }
                else
                {
                    throw new DracoonAddInException("Error on upload target node validation [" + uploadTargetNodePath + "]. No node were submitted for usage [" + usageType.ToString() + "].", Strings.AddInError_UploadTargetUndefined, AddInExceptionCauses.UndefinedUploadTarget);
                }
            }

            // The node is fetched fresh by path and id so permissions reflect the server state
            // now, not the cached setting.
            Node uploadTargetNode = Globals.ThisAddIn.Api.GetNode(uploadTargetNodePath, uploadTargetNodeId);
            DracoonNode lNode = DracoonNodeMapper.FromDracoonSdkNode(uploadTargetNode);

            // Permission checks per usage: DLShare needs download-share management, ExistingShare
            // needs create plus download-share management, ULOnly needs create, ULShare needs
            // upload-share management. Other types are returned without checks.
            switch (usageType)
            {
                case DracoonConversionItemProperties.ConversionType.DLShare:
                    if (!lNode.Permissions.ManageDownloadShare)
                    {
                        throw new DracoonAddInException("Error on upload target node validation [" + uploadTargetNodePath + "]. No manage download share permission for usage [" + usageType.ToString() + "].", string.Format(Strings.ApiError_4105, uploadTargetNodePath), AddInExceptionCauses.UploadTargetPermissionError);
                    }
                    break;
                case DracoonConversionItemProperties.ConversionType.ExistingShare:
                    if (!lNode.Permissions.Create)
                    {
                        throw new DracoonAddInException("Error on upload target node validation [" + uploadTargetNodePath + "]. No create permission for usage [" + usageType.ToString() + "].", string.Format(Strings.ApiError_4102, uploadTargetNodePath), AddInExceptionCauses.UploadTargetPermissionError);
                    }
                    if (!lNode.Permissions.ManageDownloadShare)
                    {
                        throw new DracoonAddInException("Error on upload target node validation [" + uploadTargetNodePath + "]. No manage download share permission for usage [" + usageType.ToString() + "].", string.Format(Strings.ApiError_4105, uploadTargetNodePath), AddInExceptionCauses.UploadTargetPermissionError);
                    }
                    // For existing shares an encrypted node is refused when the EnforcePassword
                    // setting is false and users may not change it.
                    if (lNode.IsEncrypted.Value && !Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().EnforcePassword.SettingValue && !Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().EnforcePassword.IsChangeAllowed)
                    {
                        throw new DracoonAddInException("Error on upload target node validation [" + uploadTargetNodePath + "]. No encrypted download share can be used due to policy 'EnforcePassword' is active.", Strings.AddInError_CantSelectEncryptedTarget, AddInExceptionCauses.EncryptedTargetNotAllowedDuePolicy);
                    }
                    break;
                case DracoonConversionItemProperties.ConversionType.ULOnly:
                    if (!lNode.Permissions.Create)
                    {
                        throw new DracoonAddInException("Error on upload target node validation [" + uploadTargetNodePath + "]. No create permission for usage [" + usageType.ToString() + "].", string.Format(Strings.ApiError_4102, uploadTargetNodePath), AddInExceptionCauses.UploadTargetPermissionError);
                    }
                    break;
                case DracoonConversionItemProperties.ConversionType.ULShare:
                    if (!lNode.Permissions.ManageUploadShare)
                    {
                        throw new DracoonAddInException("Error on upload target node validation [" + uploadTargetNodePath + "]. No manage upload share permission for usage [" + usageType.ToString() + "].", string.Format(Strings.ApiError_4106, uploadTargetNodePath), AddInExceptionCauses.UploadTargetPermissionError);
                    }
                    break;
            }
            return lNode;
        }

        public static void CheckUserPersonalDecryptionPassword(Window wpfOwnerDialog)
        {
            bool invalidRegistryEncryptionOrUserPassword = false;
            string message = "";
            // A blank stored password skips validation and goes straight to the prompt with the
            // "no password provided" message.
            if (string.IsNullOrWhiteSpace(Globals.ThisAddIn.RegistrySettings.GetUserRegistrySettings().EncryptionPassword.SettingValue))
            {
                message = Strings.AddInError_NoProvidedDecryptionPassword;
                invalidRegistryEncryptionOrUserPassword = true;
            }
            else
            {
                try
                {
                    //set & validate provided user personal password for file decryption (use the one from registry)
                    Globals.ThisAddIn.Api.SetUserPersonalDecryptionPassword(Globals.ThisAddIn.RegistrySettings.GetUserRegistrySettings().EncryptionPassword.SettingValue);
                    if (!IsValidKeyPairPassword())
                    {
                        message = Strings.AddInError_DecryptionPasswordNoLongerValid;
                        // A password that unlocks no key pair is cleared from the API so it is not
                        // used later, then the user is asked for a new one.
                        Globals.ThisAddIn.Api.SetUserPersonalDecryptionPassword(null);
                        invalidRegistryEncryptionOrUserPassword = true;
                    }
                }
                catch (DracoonAddInException xcp)
                {
                    // Add-in exceptions from setting or checking the password are logged here and
                    // rethrown to the caller.
                    Config.LogException(LOG, xcp.Message, xcp);
                    throw xcp;
                }
            }

            if (invalidRegistryEncryptionOrUserPassword)
            {
                //Case fail on registry password defined -> create popup for user interaction to ask for password to use. Also used for interactive mode.
                AskUserForPersonalDecryptionPassword(message, wpfOwnerDialog);
            }
        }

        //check if encryption password works
        public static bool IsValidKeyPairPassword()
        {
            // Tries each key-pair algorithm the user has and returns true on the first key pair
            // the current password unlocks; an empty list gives false.
            foreach(UserKeyPairAlgorithm keyPairAlgorithmEntry in Globals.ThisAddIn.Api.GetUserKeyPairAlgorithms(Globals.ThisAddIn.RegistrySettings.GetInstabrandSettings().ProductName.SettingValue))
            {
                if (Globals.ThisAddIn.Api.CheckUserKeyPair("CheckUserKeyPair", keyPairAlgorithmEntry))
                {
                    return true;
                }
            }
            return false;
        }

        public static void AskUserForPersonalDecryptionPassword(string message, Window wpfOwnerDialog)
        {
            bool dialogCanceled = false;
            // With no WPF owner the dialog runs on a new STA thread and the caller waits on Join;
            // ShowOwnerModalDialog then attaches it to the host's active window.
            if (wpfOwnerDialog == null)
            {
                //another thread to enforce single threaded appartement (STA) so the creation of a messagebox or dialog is no problem from different systems
                Thread thread = new Thread(() => {
                    if (!ShowOwnerModalDialog(new WindowPasswordInput(WindowPasswordInput.Usage.DecryptionPassword, "", message), wpfOwnerDialog))
                    {
                        dialogCanceled = true;
                    }
                });
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
                thread.Join();
            }
            else
            {
                if (!ShowOwnerModalDialog(new WindowPasswordInput(WindowPasswordInput.Usage.DecryptionPassword, "", message), wpfOwnerDialog))
                {
                    dialogCanceled = true;
                }
            }
            // A cancel, or a dialog closed without a true result, is turned into an exception so
            // callers stop their process instead of going on without a password.
            if (dialogCanceled)
            {
                throw new DracoonAddInException("User has canceled the encryption password input.", Strings.AddInError_NoProvidedDecryptionPassword, AddInExceptionCauses.UserCanceledProcess); 
            }
        }

        public static void CheckHomeRooms(UserAccount user)
        {
            Node createdOaiRootHomeRoom = null;
            Node createdDlShareHomeRoom = null;
            Node createdUlUlShareHomeRoom = null;

            GetNodesFilter filterForHomeRoom = new GetNodesFilter();
            filterForHomeRoom.AddNodeTypeFilter(NodeTypeFilterExtension.EqualTo(GetNodesFilter.Type, NodeType.Room).Build());
            // The name filter only checks "contains", so the loop below keeps the first room whose
            // name matches exactly.
            filterForHomeRoom.AddNameFilter(NodeNameFilterExtension.Contains(GetNodesFilter.Name, Config.HOMEROOM_OAI_ROOT_NAME).Build());
            foreach (Node homeRoomNode in Globals.ThisAddIn.Api.GetNodes("RequestHomeRoomNodes", (long)user.HomeRoomId, null, null, filterForHomeRoom).Items)
            {
                if (homeRoomNode.Name.Equals(Config.HOMEROOM_OAI_ROOT_NAME))
                {
                    createdOaiRootHomeRoom = homeRoomNode;
                    break;
                }
            }

            // The root room is created under the user's home room when missing; the (long) cast
            // needs the user to have a home room id.
            if (createdOaiRootHomeRoom == null)
            {
                createdOaiRootHomeRoom = Globals.ThisAddIn.Api.CreateRoom("CreateOAIRootHomeRoom", new CreateRoomRequest(Config.HOMEROOM_OAI_ROOT_NAME, (long)user.HomeRoomId, GroupMemberAcceptance.USER, null, null, null, null, new List<long>() { user.Id }));
            }
            if (createdOaiRootHomeRoom != null)
            {
                GetNodesFilter filter = new GetNodesFilter();
                filter.AddNodeTypeFilter(NodeTypeFilterExtension.EqualTo(GetNodesFilter.Type, NodeType.Room).Build());
                // Sub-rooms are matched by exact name; a room missing from the listing is created
                // below, so after this block both rooms normally exist.
                foreach (Node subRoomNode in Globals.ThisAddIn.Api.GetNodes("RequestHomeRoomSubOAIRootNodes", createdOaiRootHomeRoom.Id, null, null, filter).Items)
                {
                    if (subRoomNode.Name.Equals(Config.HOMEROOM_ULULSHARE_NAME))
                    {
                        createdUlUlShareHomeRoom = subRoomNode;
                    }
                    else if (subRoomNode.Name.Equals(Config.HOMEROOM_DLSHARE_NAME))
                    {
                        createdDlShareHomeRoom = subRoomNode;
                    }
                }
                if (createdDlShareHomeRoom == null)
                {
                    createdDlShareHomeRoom = Globals.ThisAddIn.Api.CreateRoom("CreateDlShareHomeRoom", new CreateRoomRequest(Config.HOMEROOM_DLSHARE_NAME, createdOaiRootHomeRoom.Id, GroupMemberAcceptance.USER, null, null, null, null, new List<long>() { user.Id }));
                }
                if (createdUlUlShareHomeRoom == null)
                {
                    createdUlUlShareHomeRoom = Globals.ThisAddIn.Api.CreateRoom("CreateUlUlShareHomeRoom", new CreateRoomRequest(Config.HOMEROOM_ULULSHARE_NAME, createdOaiRootHomeRoom.Id, GroupMemberAcceptance.USER, null, null, null, null, new List<long>() { user.Id }));
                }

                //finally set registry to the current user target node (if none is set upon logon)
                if (createdDlShareHomeRoom != null && Globals.ThisAddIn.RegistrySettings.GetDLShareSettings().CurrentUploadTargetId.SettingValue == -1)
                {
                    // Targets are written only while the setting is still -1 (unset), so a target
                    // the user chose earlier is never overwritten. The path is parent path plus
                    // name.
                    Globals.ThisAddIn.RegistrySettings.GetDLShareSettings().CurrentUploadTargetId.SettingValue = createdDlShareHomeRoom.Id;
                    Globals.ThisAddIn.RegistrySettings.GetDLShareSettings().CurrentUploadTargetPath.SettingValue = createdDlShareHomeRoom.ParentPath + createdDlShareHomeRoom.Name;
                    Globals.ThisAddIn.RegistrySettings.GetDLShareSettings().CurrentUploadTargetIsEncrypted.SettingValue = (bool)createdDlShareHomeRoom.IsEncrypted;
                }
                if (createdUlUlShareHomeRoom != null)
                {
                    // The same sub-room seeds both the upload-share target and the upload-only
                    // target, each only if unset.
                    if (Globals.ThisAddIn.RegistrySettings.GetULShareSettings().CurrentUploadTargetId.SettingValue == -1)
                    { 
                        Globals.ThisAddIn.RegistrySettings.GetULShareSettings().CurrentUploadTargetId.SettingValue = createdUlUlShareHomeRoom.Id;
                        Globals.ThisAddIn.RegistrySettings.GetULShareSettings().CurrentUploadTargetPath.SettingValue = createdUlUlShareHomeRoom.ParentPath + createdUlUlShareHomeRoom.Name;
                        Globals.ThisAddIn.RegistrySettings.GetULShareSettings().CurrentUploadTargetIsEncrypted.SettingValue = (bool)createdUlUlShareHomeRoom.IsEncrypted;
                    }
                    if (Globals.ThisAddIn.RegistrySettings.GetULSettings().CurrentUploadTargetId.SettingValue == -1)
                    { 
                        Globals.ThisAddIn.RegistrySettings.GetULSettings().CurrentUploadTargetId.SettingValue = createdUlUlShareHomeRoom.Id;
                        Globals.ThisAddIn.RegistrySettings.GetULSettings().CurrentUploadTargetPath.SettingValue = createdUlUlShareHomeRoom.ParentPath + createdUlUlShareHomeRoom.Name;
                        Globals.ThisAddIn.RegistrySettings.GetULSettings().CurrentUploadTargetIsEncrypted.SettingValue = (bool)createdUlUlShareHomeRoom.IsEncrypted;
                    }
                }
            }
        }

        internal static string FormatDracoonPath(string parentPath, string fileName = "")
        {
            // Empty segments from leading, trailing or doubled slashes are dropped before
            // counting.
            string[] splitedPath = parentPath.Split('/');
            splitedPath = splitedPath.Where(x => !string.IsNullOrEmpty(x)).ToArray();
            if (splitedPath.Length <= 3)
            {
                // Paths of up to three segments come back unchanged, and fileName is not appended
                // in this case.
                return parentPath;
            }
            else
            {
                // Longer paths keep the first and last two segments: "/a/b/c/d/" with "f.txt"
                // gives "/a/.../c/d/f.txt"; an empty fileName leaves a trailing slash.
                return "/" + splitedPath[0] + "/.../" + splitedPath[splitedPath.Length - 2] + "/" + splitedPath[splitedPath.Length - 1] + "/" + fileName;
            }
        }

        internal static string GenerateUserInfoDisplayName(UserInfo info)
        {
            //Needed to set local thread to addins primary language, so that menu entrys or other internal used texts will use the right language
            //Because if don't set it outlook will create add-in texts in its primarylanguage so an english outlook will put english texts even if addin primary language is german
            //(!)not getting set by defaultingMultilingual addins (no resources): Only Netframework >=5 will do it by default
            Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(Globals.ThisAddIn.GetLanguageId());
            switch (info.UserType)
            {
                case UserType.NORMAL:
                    // Normal users show first and last name; deleted, external and system users
                    // show a localized label; any other type gets fixed English text.
                    return info.FirstName + " " + info.LastName;
                case UserType.DELETED:
                    return Strings.Dracoon_User_Naming_Deleted;
                case UserType.EXTERNAL:
                    return Strings.Dracoon_User_Naming_External;
                case UserType.SYSTEM:
                    return Strings.Dracoon_User_Naming_System;
                default:
                    return "Unknown user type";
            }
        }

        internal static long GetUnixTimeStamp(int addDays = 0)
        {
            DateTime date = DateTime.UtcNow;
            date = date.AddDays(addDays);
            // Seconds since 1970-01-01 UTC after shifting by addDays, truncated toward zero;
            // addDays 1 adds 86400 seconds and negative values go back in time.
            return (long)date.Subtract(new DateTime(1970, 1, 1, 0, 0, 0)).TotalSeconds;
        }

        public static bool IsValidPhoneNumber(this string phoneNumber)
        {
            PhoneNumberUtil phoneNumberUtil = PhoneNumberUtil.getInstance();
            try
            {
                // Numbers without a country prefix are parsed as region "DE"; a number with a '+'
                // prefix keeps its own country.
                Phonenumber.PhoneNumber swissNumberProto = phoneNumberUtil.parse(phoneNumber, "DE");
                bool isValid = phoneNumberUtil.isValidNumber(swissNumberProto);
                PhoneNumberUtil.PhoneNumberType phoneType = phoneNumberUtil.getNumberType(swissNumberProto);
                if (isValid)
                {
                    // Only numbers that are valid and typed as mobile, or fixed-line-or-mobile,
                    // pass; valid landlines return false.
                    if (phoneType == PhoneNumberUtil.PhoneNumberType.MOBILE || phoneType == PhoneNumberUtil.PhoneNumberType.FIXED_LINE_OR_MOBILE)
                    {
                        return true;
                    }
                }

                return false;
            }
            catch (Exception)
            {
                // Unparsable input throws inside the library and is reported as invalid rather
                // than passed on.
                return false;
            }
        }

        public static List<string> ToMobileNumbers(this List<SmsRecipient> recipientList)
        {
            List<string> numberList = new List<string>();
            foreach (SmsRecipient smsRecipient in recipientList)
            {
                // Each recipient's COM address entry is released as its number is collected, so
                // AssociatedAddressEntry must not be used after this call; numbers keep list
                // order.
                Marshal.ReleaseComObject(smsRecipient.AssociatedAddressEntry);
                numberList.Add(smsRecipient.MobileNumber);
            }
            return numberList;
        }

        public static T CopyObject<T>(this object objSource)
        {
            // Deep-copies by serializing to memory and reading back, so every object in the graph
            // must be marked serializable, and the copy must be castable to T.
            using (MemoryStream memoryStream = new MemoryStream())
            {
                BinaryFormatter formatter = new BinaryFormatter();
                formatter.Serialize(memoryStream, objSource);
                // The stream is rewound to the start before reading, otherwise Deserialize would
                // begin at the end of the written data.
                memoryStream.Position = 0;
                return (T)formatter.Deserialize(memoryStream);
            }
        }
    }

}
