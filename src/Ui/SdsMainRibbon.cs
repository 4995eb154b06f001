/*
 * Connects the Outlook add-in to the Office Fluent ribbon. Office loads the ribbon XML through
 * GetCustomUI, passes the ribbon object to Ribbon_Load, and then calls the public callbacks for
 * each control's label, tips, image and visibility, choosing the answer by the control's Tag.
 * Button presses go through OnButtonPressed, which first asks the server for its configuration
 * when a target server is set, then opens a dialog, toggles a saved option or processes selected
 * attachments. Office only re-reads callback values after an invalidation, so the static
 * RefreshRibbon is called whenever the connection status in ApiCallManager or the registry-backed
 * settings change.
 */
using MELNORIX.Classes;
using MELNORIX.Classes.UtilClasses;
using MELNORIX.Properties;
using log4net;
using log4net.Repository;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using SdsApi;
using SdsApi.Api;
using SdsApi.Model;
using SdsApi.Model.EventArgs;
using SdsApi.Model.Request;
using SdsApi.Model.Response;
using SdsApi.Model.Response.Exception;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace MELNORIX.Ui
{
    /// <summary>
    /// Office calls the ribbon callbacks through COM by the names written in the ribbon XML, so the
    /// class must be COM-visible and the callback methods must stay public with these signatures.
    /// </summary>
    [ComVisible(true)]
    public class SdsMainRibbon : Microsoft.Office.Core.IRibbonExtensibility
    {
        /// <summary>
        /// Logger named after the declaring type. The nested OAuth callback class also uses it.
        /// </summary>
        private static readonly log4net.ILog LOG = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Holds the ribbon object Office passes to Ribbon_Load. It is static so the static
        /// RefreshRibbon and the nested callback class can reach it. It stays null until the ribbon
        /// has loaded, and refreshes do nothing until then.
        /// </summary>
        private static IRibbonUI dracoonMainRibbon;

        public SdsMainRibbon()
        {
        }

        #region Local Ui Helper functions

        /// <summary>
        /// Returns the branding product name with every ampersand doubled, so "A&amp;B" becomes
        /// "A&amp;&amp;B". Only the label callbacks use this form. The tip callbacks format the raw
        /// name.
        /// </summary>
        private String GetCheckedBrandingName()
        {
            return Properties.BrandingConfig.product_name.Replace("&", "&&");
        }

        #endregion

        #region IRibbonExtensibility method

        // Include ribbon in outlook gui
        public string GetCustomUI(string ribbonID)
        {
            // The ribbonID argument is ignored, so every ribbon type Office asks about gets the
            // same embedded XML. The name is matched case-insensitively by GetResourceText, and
            // the result is null if no resource has this name.
            return GetResourceText("MELNORIX.UI.SdsMainRibbon.xml");
        }

        #endregion

        #region Ribbon Callbacks

        /// <summary>
        /// Callback for Ribbon controls to set Labels
        /// </summary>
        public string GetLocalizedLabel(IRibbonControl callerControl)
        {
            // Controls are matched by Tag, not by id. One case therefore serves every control that
            // carries the same tag.
            if (callerControl.Tag == "Dracoon_Group")
            {
                return GetCheckedBrandingName();
            }
            else if (callerControl.Tag == "ContextMenuAttachments_Dracoon_Upload")
            {
                // These three labels are format strings that receive the escaped product name as
                // their first argument.
                return String.Format(Properties.Strings.ContextMenuAttachments_Dracoon_Upload_Label, GetCheckedBrandingName());
            }
            else if (callerControl.Tag == "ContextMenuAttachments_Dracoon_Convert")
            {
                return String.Format(Properties.Strings.ContextMenuAttachments_Dracoon_Convert_Label, GetCheckedBrandingName());
            }
            else if (callerControl.Tag == "Dracoon_ShareFromCloud")
            {
                return String.Format(Properties.Strings.Dracoon_ShareFromCloud_Label, GetCheckedBrandingName());
            }
            else
            {
                // Any other tag falls back to the resource key built from the tag, e.g. tag "X"
                // reads resource "X_Label". ResourceManager returns null when no such key exists.
                return Properties.Strings.ResourceManager.GetString(callerControl.Tag + "_Label");
            }
        }

        /// <summary>
        /// Callback for Ribbon controls to check visible state
        /// </summary>
        public bool CheckVisibility(IRibbonControl callerControl)
        {
            // The login entry is hidden while logged in. Office only calls this again after the
            // ribbon is invalidated, which is why a successful login triggers RefreshRibbon.
            if (callerControl.Tag == "Dracoon_Login" && ApiCallManager.currentConnectionStatus == ApiCallManager.ApiConnectionStatus.LoggedIn)
            {
                return false;
            }
            else if (callerControl.Tag == "ContextMenuAttachments_Dracoon_Convert" && new OutlookItemContainer().IsOnlyReadMode())
            {
                return false;
            }
            // Every other control is visible.
            return true;
        }

        /// <summary>
        /// Callback for Ribbon controls to set ScreenTips
        /// </summary>
        public string GetLocalizedScreenTip(IRibbonControl callerControl)
        {
            if (callerControl.Tag == "Dracoon_Menu")
            {
                // The main menu's screen tip depends on the current connection status. Other tips
                // come from the resources by tag.
                return GenerateLoginStateDependingScreenTip();
            }
            else
            {
                // Falls back to the resource key tag + "_ScreenTip", which yields null when the
                // key is missing.
                return Properties.Strings.ResourceManager.GetString(callerControl.Tag + "_ScreenTip");
            }
        }

        /// <summary>
        /// Callback for Ribbon controls to set SuperTips
        /// </summary>
        public string GetLocalizedSuperTip(IRibbonControl callerControl)
        {
            if (callerControl.Tag == "Dracoon_SendSms")
            {
                // The SMS tip has three states. It shows "not allowed" only when the server has
                // SMS off and the user option is locked. Otherwise it shows "enabled" or
                // "disabled" from the user option alone.
                if (!Globals.ThisAddIn.RegistrySettings.GetServerSettings().SmsEnabled.SettingValue && !Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().SmsEnabled.IsChangeAllowed)
                {
                    return Properties.Strings.Dracoon_SendSms_SuperTip_NotAllowed;
                }
                else if (Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().SmsEnabled.SettingValue)
                {
                    return Properties.Strings.Dracoon_SendSms_SuperTip_Enabled;
                }
                else
                {
                    return Properties.Strings.Dracoon_SendSms_SuperTip_Disabled;
                }
            }
            else if (callerControl.Tag == "Dracoon_AddInActive")
            {
                // Reflects the add-in's on/off option, which the add-in toggle button flips. After
                // a toggle the tip is refreshed explicitly for that control on each tab.
                if (Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().AddInEnabled.SettingValue)
                {
                    return String.Format(Properties.Strings.Dracoon_AddInActive_SuperTip_Enabled, BrandingConfig.product_name);
                }
                else
                {
                    return String.Format(Properties.Strings.Dracoon_AddInActive_SuperTip_Disabled, BrandingConfig.product_name);
                }
            }
            else if (callerControl.Tag == "Dracoon_ManualUploadShare")
            {
                // These tips format the raw product name, without the ampersand escaping used for
                // labels.
                return String.Format(Strings.Dracoon_ManualUploadShare_SuperTip, BrandingConfig.product_name);
            }
            else if (callerControl.Tag == "Dracoon_ShareFromCloud")
            {
                return String.Format(Strings.Dracoon_ShareFromCloud_SuperTip, BrandingConfig.product_name);
            }
            else if (callerControl.Tag == "Dracoon_CreateUploadAccount")
            {
                return String.Format(Strings.Dracoon_CreateUploadAccount_SuperTip, BrandingConfig.product_name);
            }
            else if (callerControl.Tag == "Dracoon_MyShares")
            {
                return String.Format(Strings.Dracoon_MyShares_SuperTip, BrandingConfig.product_name);
            }
            else
            {
                // Falls back to the resource key tag + "_SuperTip".
                return Properties.Strings.ResourceManager.GetString(callerControl.Tag + "_SuperTip");
            }
        }

        /// <summary>
        /// Callback for Ribbon menu controls to set Icons
        /// </summary>
        public Image GetImage(IRibbonControl callerControl)
        {
            // Most icons are SVG resources recolored with the branding color. The main menu and
            // the attachment context entries use the generated branding icon instead.
            switch (callerControl.Tag)
            {
                case "Dracoon_Menu":
                    return ImageHandler.GenerateBrandingIcon(true);
                case "Dracoon_Login":
                    return ImageHandler.GenerateColoredBitmapFromSvgBytes(Classes.Config.SVGCOLOR_BRANDING_ICON, Properties.Resources.ico_login, 16);
                case "Dracoon_MyShares":
                    return ImageHandler.GenerateColoredBitmapFromSvgBytes(Classes.Config.SVGCOLOR_BRANDING_ICON, Properties.Resources.ico_manage_shares, 16);
                case "Dracoon_GeneralSettings":
                    return ImageHandler.GenerateColoredBitmapFromSvgBytes(Classes.Config.SVGCOLOR_BRANDING_ICON, Properties.Resources.ico_settings, 16);
                case "Dracoon_Help":
                    return ImageHandler.GenerateColoredBitmapFromSvgBytes(Classes.Config.SVGCOLOR_BRANDING_ICON, Properties.Resources.ico_help, 16);
                case "Dracoon_AddInActive":
                    // Green when the add-in is enabled and red when it is disabled. The icon
                    // changes whenever the toggle button refreshes the control.
                    if (Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().AddInEnabled.SettingValue)
                    {
                        return ImageHandler.GenerateColoredBitmapFromSvgBytes(Classes.Config.SVGCOLOR_ONLY_GREEN, Properties.Resources.ico_activated_sds, 16);
                    }
                    else
                    {
                        return ImageHandler.GenerateColoredBitmapFromSvgBytes(Classes.Config.SVGCOLOR_ONLY_RED, Properties.Resources.ico_deactivated_sds, 16);
                    }
                case "Dracoon_SendSms":
                    // The SMS icon is grey whenever the server disables SMS, even if the user
                    // option is on. It is green only when both the server and the user option
                    // allow SMS.
                    if (!Globals.ThisAddIn.RegistrySettings.GetServerSettings().SmsEnabled.SettingValue)
                    {
                        return ImageHandler.GenerateColoredBitmapFromSvgBytes(Classes.Config.SVGCOLOR_LIGHTGREY, Properties.Resources.ico_deactivated_sms, 16);
                    }
                    else if (Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().SmsEnabled.SettingValue)
                    {
                        return ImageHandler.GenerateColoredBitmapFromSvgBytes(Classes.Config.SVGCOLOR_ONLY_GREEN, Properties.Resources.ico_activated_sms, 16);
                    }
                    else
                    {
                        return ImageHandler.GenerateColoredBitmapFromSvgBytes(Classes.Config.SVGCOLOR_LIGHTGREY, Properties.Resources.ico_deactivated_sms, 16);
                    }
                case "Dracoon_ShareSettings":
                    return ImageHandler.GenerateColoredBitmapFromSvgBytes(Classes.Config.SVGCOLOR_BRANDING_ICON, Properties.Resources.ico_sharesetting, 16);
                case "Dracoon_ManualUploadShare":
                    return ImageHandler.GenerateColoredBitmapFromSvgBytes(Classes.Config.SVGCOLOR_BRANDING_ICON, Properties.Resources.ico_upload_share, 16);
                case "Dracoon_ShareFromCloud":
                    return ImageHandler.GenerateColoredBitmapFromSvgBytes(Classes.Config.SVGCOLOR_BRANDING_ICON, Properties.Resources.ico_share_node, 16);
                case "Dracoon_CreateUploadAccount":
                    return ImageHandler.GenerateColoredBitmapFromSvgBytes(Classes.Config.SVGCOLOR_BRANDING_ICON, Properties.Resources.ico_create_upload_account, 16);
                case "ContextMenuAttachments_Dracoon_Upload":
                    return ImageHandler.GenerateBrandingIcon(false);
                case "ContextMenuAttachments_Dracoon_Convert":
                    return ImageHandler.GenerateBrandingIcon(false);
                // Tags without a case get no image.
                default: return null;
            }
        }

        /// <summary>
        /// Builds the main menu's screen tip from the connection status: logged in, failed,
        /// password reset needed, or anything else, which is shown as waiting for login.
        /// </summary>
        private string GenerateLoginStateDependingScreenTip()
        {
            if (ApiCallManager.currentConnectionStatus == ApiCallManager.ApiConnectionStatus.LoggedIn)
            {
                var server = Globals.ThisAddIn.RegistrySettings.GetServerSettings().TargetServer.SettingValue;
                return String.Format(Properties.Strings.Dracoon_Menu_ScreenTip_Success, server.Substring(server.IndexOf("//") + 2));
            }
            else if (ApiCallManager.currentConnectionStatus == ApiCallManager.ApiConnectionStatus.Failed)
            {
                return Properties.Strings.Dracoon_Menu_ScreenTip_Failed;
            }
            else if (ApiCallManager.currentConnectionStatus == ApiCallManager.ApiConnectionStatus.PasswordResetNeeded)
            {
                return Properties.Strings.Dracoon_Menu_ScreenTip_UserLocked;
            }
            else
            {
                // The waiting text uses the escaped product name, like the labels do.
                return String.Format(Properties.Strings.Dracoon_Menu_ScreenTip_WaitForLogin, GetCheckedBrandingName());
            }
        }

        #endregion

        #region ShareFromDataSpace and FileSelection Helpers

        /// <summary>
        /// Lets the user pick one or more files, starting in the user profile folder. On OK, all
        /// chosen paths go to the sharing dialog in manual upload-and-share mode. On cancel nothing
        /// happens.
        /// </summary>
        private void StartSelectFileDialog()
        {
            //Create a new OpenFileDialog to show
            OpenFileDialog fileDialog = new OpenFileDialog()
            {
                Title = Properties.Strings.dialog_fileselection_title,
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile),
                Filter = "All files (*.*)|*.*|All files (*.*)|*.*",
                Multiselect = true
            };

            //Open the OpenFileDialog
            if (fileDialog.ShowDialog() == DialogResult.OK)
            {
                //User selected files to upload
                Utils.ShowOwnerModalDialog<SharingSettings>(new SharingSettings(SharingSettings.SharingSettingsUsage.ManualUploadShare, fileDialog.FileNames, null));
            }
        }

        #endregion

        /// <summary>
        /// Callback for Ribbon controls to handle button actions
        /// </summary>
        public void OnButtonPressed(IRibbonControl callerControl)
        {
            /** Checking if we need to get server config settings to show completely available functions...
             */
            try
            {
                // Before any button action, the server configuration is requested, but only when a
                // target server is configured. It is sent with an OAuth request, the branding id
                // and the add-in's assembly version, and no callback is passed.
                if (!String.IsNullOrEmpty(Globals.ThisAddIn.RegistrySettings.GetServerSettings().TargetServer.SettingValue))
                {
                    RequestGetConfigSettings getRequest = new RequestGetConfigSettings(Globals.ThisAddIn.RegistrySettings.GetServerSettings().TargetServer.SettingValue);
                    ApiCallManager.GetConfigSettings(getRequest, ThisAddIn.CreateOauthRequest(), Properties.BrandingConfig.branding_id, Assembly.GetExecutingAssembly().GetName().Version.ToString(), null);
                }
            }
            catch (ApiException)
            {
                // If that request throws an ApiException, the whole ribbon is invalidated, and the
                // button action below still runs.
                RefreshRibbon();
            }

            switch (callerControl.Tag)
            {
                case "Dracoon_Login":
                    // Only a dialog result of true counts as a login. Cancel or null leaves the
                    // ribbon unchanged.
                    bool? isLoggedIn = Utils.ShowOwnerModalDialog<Login>(new Login());
                    if (isLoggedIn == true)
                    {
                        RefreshRibbon();
                    }
                    break;
                case "Dracoon_MyShares":
                    // The logged-in gate used by several actions: the action proceeds when already
                    // logged in, or when the not-logged-in task dialog returns true.
                    if (ApiCallManager.currentConnectionStatus == ApiCallManager.ApiConnectionStatus.LoggedIn || Utils.ShowNotLoggedInTaskDialog(Strings.dialog_login_required_text_myshares))
                    {
                        Utils.ShowOwnerModalDialog<MyShares>(new MyShares());
                    }
                    break;
                case "Dracoon_GeneralSettings":
                    Utils.ShowOwnerModalDialog<GeneralSettings>(new GeneralSettings());
                    break;
                case "Dracoon_Help":
                    // Hands the help URL to the shell, which opens it with the default handler.
                    Process.Start(BrandingConfig.help_url);
                    break;
                case "Dracoon_ManualUploadShare":
                    if (ApiCallManager.currentConnectionStatus == ApiCallManager.ApiConnectionStatus.LoggedIn || Utils.ShowNotLoggedInTaskDialog(Properties.Strings.dialog_login_required_text_uploadandshare))
                    {
                        StartSelectFileDialog();
                    }
                    break;
                case "Dracoon_ShareFromCloud":
                    if (ApiCallManager.currentConnectionStatus == ApiCallManager.ApiConnectionStatus.LoggedIn || Utils.ShowNotLoggedInTaskDialog(Properties.Strings.dialog_login_required_text_sharefromserver))
                    {
                        // Sharing from the cloud starts with an empty file list, since the files
                        // are chosen inside the dialog.
                        Utils.ShowOwnerModalDialog<SharingSettings>(new SharingSettings(SharingSettings.SharingSettingsUsage.ShareFromCloud, new string[0], null));
                    }
                    break;
                case "Dracoon_CreateUploadAccount":
                    if (ApiCallManager.currentConnectionStatus == ApiCallManager.ApiConnectionStatus.LoggedIn || Utils.ShowNotLoggedInTaskDialog(Properties.Strings.dialog_login_required_text_createuploadaccount))
                    {
                        Utils.ShowOwnerModalDialog<SharingSettings>(new SharingSettings(SharingSettings.SharingSettingsUsage.CreateUploadAccount, new string[0], null));
                    }
                    break;
                case "Dracoon_AddInActive":
                    // The add-in flag is flipped and saved only when the setting may be changed.
                    // The three per-tab controls are refreshed either way, so their icon and tip
                    // match the stored value.
                    if (Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().AddInEnabled.IsChangeAllowed)
                    {
                        Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().AddInEnabled.SettingValue = !Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().AddInEnabled.SettingValue;
                        Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().Save();
                    }
                    RefreshRibbon("TabNewMailMessage_Dracoon_AddInActive", "TabAppointment_Dracoon_AddInActive", "TabMessage_Dracoon_AddInActive");
                    break;
                case "Dracoon_SendSms":
                    // SMS can be toggled only when the server enables SMS and the user option is
                    // changeable. This mirrors the conditions used for the SMS tip and icon.
                    if (Globals.ThisAddIn.RegistrySettings.GetServerSettings().SmsEnabled.SettingValue && Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().SmsEnabled.IsChangeAllowed)
                    {
                        Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().SmsEnabled.SettingValue = !Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().SmsEnabled.SettingValue;
                        Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().Save();
                    }
                    RefreshRibbon("TabNewMailMessage_Dracoon_SendSms", "TabAppointment_Dracoon_SendSms", "TabMessage_Dracoon_SendSms");
                    break;
                case "Dracoon_ShareSettings":
                    if (ApiCallManager.currentConnectionStatus == ApiCallManager.ApiConnectionStatus.LoggedIn || Utils.ShowNotLoggedInTaskDialog(Strings.dialog_login_required_text_sharesettings))
                    {
                        // Opens the sharing dialog only to edit settings, with no files.
                        Utils.ShowOwnerModalDialog<SharingSettings>(new SharingSettings(SharingSettings.SharingSettingsUsage.OnlySettings, new string[0], null));
                    }
                    break;
                case "ContextMenuAttachments_Dracoon_Upload":
                    // The attachment context menu has two entries. Upload (true) only uploads the
                    // selected attachments. Convert (false) replaces them with share text in the
                    // item.
                    HandleAttachmentAction(callerControl, true);
                    break;
                case "ContextMenuAttachments_Dracoon_Convert":
                    HandleAttachmentAction(callerControl, false);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Does nothing unless Office passed a context and Utils.CheckValidLoginState succeeds.
        /// Only an attachment selection is handled, and its parent item is wrapped in an
        /// OutlookItemContainer.
        /// </summary>
        private static void HandleAttachmentAction(IRibbonControl callerControl, bool onlyUpload)
        {
            if (callerControl.Context != null && Utils.CheckValidLoginState())
            {
                OutlookItemContainer dataspaceOutlookItem = null;
                if (callerControl.Context is AttachmentSelection)
                {
                    AttachmentSelection selectedAttachments = callerControl.Context as AttachmentSelection;
                    dataspaceOutlookItem = new OutlookItemContainer(selectedAttachments.Parent);
                    // Attachments are only collected here and removed after the loop. In upload
                    // mode this list stays empty, so nothing is removed.
                    List<Attachment> attachmentsToRemove = new List<Attachment>();
                    foreach (Attachment attachment in selectedAttachments)
                    {
                        try
                        {
                            // Each attachment uses the currently saved upload target, expiration
                            // and encryption flag from the share settings.
                            SdsSpecificShareProperties sharingProperties = new SdsSpecificShareProperties(
                                    Globals.ThisAddIn.RegistrySettings.GetShareSettings().CurrentUploadTargetId.SettingValue,
                                    Globals.ThisAddIn.RegistrySettings.GetShareSettings().LastExpirationAfter.SettingValue,
                                    Globals.ThisAddIn.RegistrySettings.GetShareSettings().CurrentUploadTargetIsEncrypted.SettingValue);
                            MailDataspaceAttachmentProperties attachmentProperties = new MailDataspaceAttachmentProperties()
                            {
                                DisplayName = attachment.FileName,
                                FilePath = FileHandler.SaveAttachmentToTemporaryFile(attachment),
                                FileSize = attachment.Size,
                                PropertyType = MailDataspaceAttachmentProperties.Type.NewUpload,
                                SharingProperties = sharingProperties
                            };
                            // In convert mode the attachment is only queued for removal once
                            // its link text has been added; it is removed after the loop.
                            if (!onlyUpload)
                            {
                                if (dataspaceOutlookItem.AddDataspaceAttachmentShareToOutlookItemText(attachmentProperties))
                                {
                                    attachmentsToRemove.Add(attachment);
                                }
                            }
                            else
                            {
                                dataspaceOutlookItem.ValidDataspaceAttachments.Add(attachmentProperties);
                            }                            
                        }
                        catch (System.Exception)
                        {
                        }
                    }
                    // After the loop: in upload mode conversion starts once with all selected attachments.
                    if (onlyUpload)
                    {
                        dataspaceOutlookItem.isOnlyForUpload = true;
                        // Upload-only mode sets the flag on the item and passes the full collected
                        // list in a single call.
                        dataspaceOutlookItem.StartDataspaceConversionForThisItem(false, dataspaceOutlookItem.ValidDataspaceAttachments);
                    }
                    dataspaceOutlookItem.RemoveAttachments(attachmentsToRemove);
                }

            }
        }
        #region Ribbon Registration Callbacks

        /// <summary>
        /// Callback to get a reference to the ribbon as soon as it gets loaded.
        /// </summary>
        public void Ribbon_Load(IRibbonUI ribbonUI)
        {
            try
            {
                // Logs the managed thread id that loads the ribbon.
                LOG.Info("Ribbon startup" + System.Threading.Thread.CurrentThread.ManagedThreadId);
                // Enables Windows Forms visual styles once, at ribbon load, before any of the
                // add-in's dialogs are shown.
                System.Windows.Forms.Application.EnableVisualStyles();
                System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);
                // Storing the ribbon here is what makes RefreshRibbon work. Before this, refresh
                // calls return without effect.
                dracoonMainRibbon = ribbonUI;
            }
            catch (System.Exception ex)
            {
                LOG.Info("Error on startup..." + ex.Message);
            }
        }

        /// <summary>
        /// Function to update the state and visibility of the ribbon:
        /// ribbon.Invalidate() to update the whole ribbon state,
        /// ribbon.InvalidateControl() to update the given controls
        /// </summary>
        public static void RefreshRibbon(params string[] controlTags)
        {
            // Does nothing before Ribbon_Load has stored the ribbon.
            if (dracoonMainRibbon == null)
            {
                return;
            }
            // With no arguments (or null), every control is invalidated and Office re-queries all
            // callbacks. With arguments, only the named controls are re-queried, e.g. the three
            // per-tab toggle buttons.
            if (controlTags == null || (controlTags.Length == 0 && dracoonMainRibbon != null))
            {
                dracoonMainRibbon.Invalidate();
            }
            else
            {
                foreach (var controlTag in controlTags)
                {
                    // Each argument is passed to InvalidateControl as a control id. Callers pass
                    // ids such as per-tab control names, not tags.
                    dracoonMainRibbon.InvalidateControl(controlTag);
                }
            }
        }

        /// <summary>
        /// Load the text of the embedded resource with given resource name
        /// </summary>
        private static string GetResourceText(string resourceName)
        {
            var assembly = Assembly.GetExecutingAssembly();
            var resourceNames = assembly.GetManifestResourceNames();
            // Scans the manifest resource names and reads the first one that matches, ignoring
            // case. It returns null if none matches.
            for (var i = 0; i < resourceNames.Length; ++i)
            {
                if (string.Compare(resourceName, resourceNames[i], StringComparison.OrdinalIgnoreCase) == 0)
                {
                    using (var resourceReader = new StreamReader(assembly.GetManifestResourceStream(resourceNames[i])))
                    {
                        if (resourceReader != null)
                        {
                            return resourceReader.ReadToEnd();
                        }
                    }
                }
            }
            return null;
        }

        #endregion

        /// <summary>
        /// Receives results of asynchronous OAuth-related API calls. Any result ends with a full
        /// ribbon refresh, so menus and tips follow the new login state.
        /// </summary>
        public class OAuthApiCallback : IApiCallback
        {
            public void RequestCompleted(object result)
            {
                // A token response stores both the access and the refresh token in the user
                // registry settings and saves them right away.
                if (result is ResponsePostOAuthToken tokenResponse)
                {
                    LOG.Info("ResponsePostOAuthToken responded!");
                    Globals.ThisAddIn.RegistrySettings.GetUserRegistrySettings().OAuthToken.SettingValue = tokenResponse.AccessToken;
                    Globals.ThisAddIn.RegistrySettings.GetUserRegistrySettings().OAuthRefreshToken.SettingValue = tokenResponse.RefreshToken;
                    Globals.ThisAddIn.RegistrySettings.GetUserRegistrySettings().Save();
                }
                else if (result is ResponseGetUserAccount)
                {
                    LOG.Info("OAuth ResponseGetUserAccount responded!");
                }
                else if (result is ApiException ae)
                {
                    // An ApiException arrives as the result object rather than being thrown. It is
                    // only logged here.
                    LOG.Info("OAuth error on async api response! " + ae.Message);
                }
                // Runs for every result type, including ones not matched above.
                RefreshRibbon();
            }
        }
    }
}
