/*
 * Supplies Outlook's ribbon customization and answers the callbacks that Office makes for every
 * custom control. Office first asks GetCustomUI for the ribbon XML of each window type, then hands
 * over the ribbon object through RibbonLoaded. After that it asks for each control's label, image,
 * tips, visibility and enabled state, and the answer is chosen from the control's tag. Button
 * actions open dialogs, flip saved option flags, or fill an OutlookItemContainer with conversion
 * properties and then start share creation. The ribbon object, a cached dynamic-menu XML string
 * rebuilt on a background thread, and a retry counter are shared across the callbacks;
 * RefreshRibbons invalidates groups of control IDs so Office asks again.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using MELNORIX.Classes;
using MELNORIX.Classes.Communication;
using MELNORIX.Classes.OaiConfiguration;
using MELNORIX.Classes.OutlookHandling;
using MELNORIX.Classes.Utils;
using MELNORIX.Properties;
using MELNORIX.Ui.WindowControls;
using Microsoft.Web.WebView2.Core;
using Office = Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using Newtonsoft.Json;
using Exception = System.Exception;

namespace MELNORIX.Ui.Ribbon
{

    /// <summary>
    /// Marked COM-visible because Office reaches this object and its public callback methods
    /// through COM. The callback names used as attribute values in the generated XML
    /// (DoRibbonAction, DoFastAccessItemAction, SelectImage) must stay public and keep their
    /// signatures.
    /// </summary>
    [ComVisible(true)]
    public class DracoonRibbon : Office.IRibbonExtensibility
    {
        //Fields
        private static readonly log4net.ILog LOG = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Stays null until Office calls RibbonLoaded. RefreshRibbons returns early while it is
        /// null, so invalidation requests made before that are dropped.
        /// </summary>
        private Office.IRibbonUI ribbonUI;
        /// <summary>
        /// Holds the complete dynamic menu XML that GetDynamicMenuContent returns. The constructor
        /// seeds it with loading placeholders, and StartLoadingDynamicMenuItems replaces it from a
        /// thread-pool thread. Each write swaps in a whole new string, so a reader gets either the
        /// old menu or the new one.
        /// </summary>
        private string currentDynamicMenuXML = "";
        /// <summary>
        /// Caps how often CheckEnableStateForSaveAttachment schedules a delayed re-check when the
        /// explorer attachment selection reports zero. Within this class it is only ever
        /// incremented, so at most ten such refreshes are scheduled.
        /// </summary>
        internal int loopDetectionForExplorerAttachmentSelection = 0;

        public DracoonRibbon()
        {
            // The tag 'DynamicMenuLoading' is matched in SelectImage, which returns the loading
            // icon for these disabled placeholder buttons.
            string loadingItem_LU = "<button id='LastUpdatedListLoading' tag='DynamicMenuLoading' enabled='false' label='Laden...' getImage='SelectImage'/>";
            string loadingItem_FC = "<button id='FavoritesListLoading' tag='DynamicMenuLoading' enabled='false' label='Laden...' getImage='SelectImage'/>";
            // The parent menu contains the placeholders {0} for the last-updated list and {1} for
            // the favorites list. Here both lists get a single "loading" button until the first
            // background load replaces the cached XML.
            currentDynamicMenuXML = String.Format(GenerateDynamicMenuParentMenu(), loadingItem_LU, loadingItem_FC);
        }

        //Events
        public delegate void DelegateAsyncCallback(Object result);

        //Check, MenüItems, actions
        private bool CheckEnableStateForSaveAttachment(Object context, string ribbonTag)
        {
            // Returns true only when the matching attachment selection has at least one item. Any
            // other combination of context and tag leaves the result false.
            bool controlEnabledState = false;
            Microsoft.Office.Interop.Outlook.AttachmentSelection attachmentSelection = null;
            bool isExplorerAttachmentsControl = false;

            // The explorer selection is used only for the explorer tag, and the inspector
            // selection only for the inspector tag. A tag paired with the wrong window type leaves
            // attachmentSelection null.
            Explorer explorer = context as Explorer;
            if (explorer != null && ribbonTag == "Dracoon_UploadSelected")
            {
                attachmentSelection = explorer.AttachmentSelection;
                isExplorerAttachmentsControl = true;
            }
            else
            {
                Inspector inspector = context as Inspector;
                if (inspector != null && ribbonTag == "Dracoon_UploadSelected_Inspector")
                {
                    attachmentSelection = inspector.AttachmentSelection;
                }
            }

            // isExplorerAttachmentsControl restricts the delayed retry to the explorer case. An
            // empty inspector selection simply yields false.
            if (attachmentSelection != null)
            {
                if (attachmentSelection.Count > 0)
                {
                    controlEnabledState = true;
                }
                else if(isExplorerAttachmentsControl && loopDetectionForExplorerAttachmentSelection < 10) //Workaround for AttachmentSelection.Count always returns 0 if a item inspector was open at first...
                {
                    // The retry waits about 100 ms on a background task, then the continuation
                    // raises the counter and invalidates the attachment-tab controls. Office then
                    // calls IsControlEnabled again and this method reads the count anew. With the
                    // counter starting at 0, the checks made while it is 0 through 9 each schedule
                    // one refresh, and once it reaches 10 no more are scheduled.
                    Task.Factory.StartNew(() => {
                        Thread.Sleep(100);
                        return true;
                    }).ContinueWith((Task<bool> tsk) => {
                        LOG.Debug("IsControlEnabled attachment selection count was 0... Refresh started.");
                        loopDetectionForExplorerAttachmentSelection++;
                        RefreshRibbons(RibbonRefreshTypes.TabSetAttachmentsRefresh);
                    });
                }
                // Releases the runtime-callable wrapper after Count has been read, whether or not
                // a retry was scheduled. The continuation never touches this object; it only
                // triggers a fresh callback that fetches a new selection.
                Marshal.ReleaseComObject(attachmentSelection);
            }
            return controlEnabledState;
        }

        /// <summary>
        /// Returns false while mail body encryption is switched on, which disables both the
        /// add-in-active toggle and the SMS toggle. With encryption off they are enabled;
        /// IsControlEnabled bypasses this for appointment tabs.
        /// </summary>
        private bool CheckEnableStateForAddInActiveOrSMSFunction()
        {
            if (Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().MailBodyCryptoEnabled.SettingValue)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Each value picks a fixed set of control IDs in RefreshRibbons. FULL invalidates the
        /// whole ribbon, and LoginRefresh and TabReadMessageRefresh fall through to the login
        /// control IDs.
        /// </summary>
        internal enum RibbonRefreshTypes
        {
            LoginRefresh,
            SMSRefresh,
            AddInEnabledRefresh,
            MailBodyCryptoRefresh,
            UploadAllAttachmentsRefresh,
            TabSetAttachmentsRefresh,
            TabReadMessageRefresh,
            FULL
        }

        /// <summary>
        /// These IDs must match the control ids in the embedded ribbon XML files. The prefix names
        /// the tab the control sits on, so one logical button appears once per tab.
        /// </summary>
        internal static string[] CreateLoginRefreshControlIds()
        {
            return new string[] { "TabMail_Dracoon_Login", "TabMessage_Dracoon_Login", "TabNewMailMessage_Dracoon_Login", "TabAppointment_Dracoon_Login" };
        }

        internal static string[] CreateSMSRefreshControlIds()
        {
            return new string[] { "TabMessage_Dracoon_SendSms", "TabNewMailMessage_Dracoon_SendSms", "TabAppointment_Dracoon_SendSms", "TabMail_Dracoon_SendSms" };
        }

        internal static string[] CreateAddInEnabledRefreshControlIds()
        {
            return new string[] { "TabMail_Dracoon_AddInActive", "TabMessage_Dracoon_AddInActive", "TabNewMailMessage_Dracoon_AddInActive", "TabAppointment_Dracoon_AddInActive" };
        }

        /// <summary>
        /// Only the mail explorer tab carries the upload-all-attachments button, so a single ID is
        /// invalidated.
        /// </summary>
        internal static string[] CreateUploadAllAttachmentsControlIds()
        {
            return new string[] { "TabMail_Dracoon_UploadAllAttachments" };
        }

        /// <summary>
        /// Invalidated by the delayed retry in CheckEnableStateForSaveAttachment so that both
        /// upload-selected buttons ask for their enabled state again.
        /// </summary>
        internal static string[] CreateTabSetAttachmentsControlIds()
        {
            return new string[] { "TabAttachments_Dracoon_UploadSelected", "TabReadMessage_TabAttachments_Dracoon_UploadSelected" };
        }

        internal static string[] CreateMailBodyCryptoRefreshControlIds()
        {
            // Besides the encryption toggles, this list also holds every AddInActive and SendSms
            // control, because their image and enabled state depend on MailBodyCryptoEnabled (see
            // SelectImage and CheckEnableStateForAddInActiveOrSMSFunction).
            return new string[] { "TabMail_Dracoon_EnableMailCrypto", "TabMessage_Dracoon_EnableMailCrypto", "TabNewMailMessage_Dracoon_EnableMailCrypto", "TabMail_Dracoon_AddInActive", "TabMail_Dracoon_SendSms", "TabMessage_Dracoon_AddInActive", "TabMessage_Dracoon_SendSms", "TabNewMailMessage_Dracoon_AddInActive", "TabNewMailMessage_Dracoon_SendSms", "TabAppointment_Dracoon_EnableMailCrypto", "TabAppointment_Dracoon_AddInActive", "TabAppointment_Dracoon_SendSms" };
        }

        /// <summary>
        /// Asks Office to re-query callbacks for a group of controls. Invalidate makes Office ask
        /// again for every control; InvalidateControl does it for one ID.
        /// </summary>
        internal void RefreshRibbons(RibbonRefreshTypes refreshType)
        {
            if(ribbonUI == null)
            {
                return;
            }
            // A full refresh invalidates everything at once and returns; a failure there is only
            // logged.
            if(refreshType == RibbonRefreshTypes.FULL)
            {
                try
                {
                    ribbonUI.Invalidate();
                }
                catch (Exception ex)
                {
                    Classes.Config.LogException(LOG, "Error on full refreshing ribbon.", ex);
                }
                return;
            }

            // Login IDs are the default, so LoginRefresh, TabReadMessageRefresh and any value
            // without its own branch refresh the login buttons.
            string[] refreshControlIds = CreateLoginRefreshControlIds();

            if (refreshType == RibbonRefreshTypes.AddInEnabledRefresh)
            {
                refreshControlIds = CreateAddInEnabledRefreshControlIds();
            }
            else if (refreshType == RibbonRefreshTypes.SMSRefresh)
            {
                refreshControlIds = CreateSMSRefreshControlIds();
            }
            else if(refreshType == RibbonRefreshTypes.UploadAllAttachmentsRefresh)
            {
                refreshControlIds = CreateUploadAllAttachmentsControlIds();
            }
            else if(refreshType == RibbonRefreshTypes.TabSetAttachmentsRefresh)
            {
                refreshControlIds = CreateTabSetAttachmentsControlIds();
            }
            else if(refreshType == RibbonRefreshTypes.MailBodyCryptoRefresh)
            {
                refreshControlIds = CreateMailBodyCryptoRefreshControlIds();
            }

            if (ribbonUI != null)
            {
                foreach (string elementId in refreshControlIds)
                {
                    try
                    {
                        // Each ID is invalidated in its own try block, so an ID that fails is
                        // logged and the remaining IDs are still processed.
                        ribbonUI.InvalidateControl(elementId);
                    }
                    catch (Exception exc)
                    {
                        Config.LogException(LOG, "Error on refreshing ribbon control [ID: " + elementId + "].", exc);
                    }
                }
            }
        }

        /// <summary>
        /// Counts the current item's attachments that are not embedded; for example, three
        /// attachments of which one is embedded give 2. Any exception is logged and the method
        /// returns whatever was counted before it, which is 0 if the failure came before the loop.
        /// The group visibility, the upload-all enabled state and its screentip all depend on this
        /// number.
        /// </summary>
        private int CheckUploadAllAttachmentsRequired(Office.IRibbonControl ribbonControl)
        {
            int attachmentsToUploadCounter = 0;
            try
            {
                // The container is built from the ribbon control, so it works on the item of the
                // window the control belongs to.
                OutlookItemContainer oic = new OutlookItemContainer(ribbonControl);

                Attachments attachments = oic.SelectAllItemAttachments();
                if (attachments != null && attachments.Count > 0)
                {
                    foreach (Attachment att in attachments)
                    {
                        if (!OutlookItemContainer.AttachmentIsEmbedded(att))
                        {
                            attachmentsToUploadCounter++;
                        }
                    }
                }
                if(attachments != null)
                {
                    // Released only when non-null; the count has already been taken, so the
                    // collection is not used after this.
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(attachments);
                }
            }
            catch(Exception ex)
            {
                Config.LogException(LOG, "Error checking if " + ribbonControl.Tag + " control is enabled.", ex);
            }
            return attachmentsToUploadCounter;
        }

        /// <summary>
        /// Builds the full dynamic menu with the composite-format placeholders {0} (last-updated
        /// items) and {1} (favorite items) left in place. Callers fill them with String.Format, so
        /// the two lists always sit between their separators and above the three fixed footer
        /// buttons.
        /// </summary>
        private string GenerateDynamicMenuParentMenu()
        {
            string menuXml = "";

            menuXml += "<menu xmlns='http://schemas.microsoft.com/office/2006/01/customui'>";

            //Last updated Liste
            menuXml += "<menuSeparator id='LastUpdatedListSeparator' title='" + SecurityElement.Escape(MELNORIX.Properties.Strings.Dracoon_LastUpdatedListSeparator_Label) + "'/>";
            // Replaced by the last-updated item XML through String.Format.
            menuXml += "{0}"; //Last Updated Items

            //Favoriten Liste
            menuXml += "<menuSeparator id='FavoritesListSeparator' title='" + SecurityElement.Escape(MELNORIX.Properties.Strings.Dracoon_FavoritesListSeparator_Label) + "'/>";
            // Replaced by the favorite item XML through String.Format.
            menuXml += "{1}"; //Favorite Items

            //FooterList
            menuXml += "<menuSeparator id='ActionFooterSeparator' title='" + SecurityElement.Escape(MELNORIX.Properties.Strings.Dracoon_ActionFooterSeparator_Label) + "'/>";

            //FooterItems
            menuXml += "<button id='SelectFromRemoteFileSystem' tag='Dracoon_ShareFromCloud' label='" + SecurityElement.Escape(String.Format(MELNORIX.Properties.Strings.Dracoon_ShareFromCloud_Label, new RegistrySettingHandler().GetInstabrandSettings().ProductName.SettingValue.Replace("&", "&&"))) + "' getImage='SelectImage' onAction='DoRibbonAction'/>";
            // The buttons in this footer route their clicks through DoRibbonAction by tag, and the
            // same tags choose their icons in SelectImage.
            menuXml += "<button id='SelectFromLocalFileSystem' tag='Dracoon_ManualLocalFileSelection' label='" + SecurityElement.Escape(MELNORIX.Properties.Strings.Dracoon_ManualUploadShare_Label) + "' getImage='SelectImage' onAction='DoRibbonAction'/>";
            menuXml += "<button id='CreateNewUploadShare' tag='Dracoon_CreateUploadAccount' label='" + SecurityElement.Escape(MELNORIX.Properties.Strings.Dracoon_CreateUploadAccount_Label) + "' getImage='SelectImage' onAction='DoRibbonAction'/>";

            menuXml += "</menu>";

            return menuXml;
        }

        /// <summary>
        /// Renders the last-updated list. A null list, which the loader passes after a failed
        /// request, yields one disabled error entry; an empty list yields one disabled "empty"
        /// entry; otherwise there is one button per node with id 'LU_' plus the node id.
        /// </summary>
        private string GenerateLastUpdatedItems(Dracoon.Sdk.Model.NodeList nodes)
        {
            string lastUpdatedMenuXml = "";
            if(nodes == null)
            {
                lastUpdatedMenuXml += "<button id='LastUpdatedListLoadingError' tag='DynamicMenuLoadingError' enabled='false' label='" + SecurityElement.Escape(MELNORIX.Properties.Strings.Dracoon_DynamicMenuLoadingError_LastUpdated_Label) + "'/>";
                return lastUpdatedMenuXml;
            }
            if(nodes.Items.Count == 0)
            {
                lastUpdatedMenuXml += "<button id='LastUpdatedListEmpty' tag='DynamicMenuEmptyList' enabled='false' label='" + SecurityElement.Escape(MELNORIX.Properties.Strings.Dracoon_DynamicMenuEmptyList_LastUpdated_Label) + "'/>";
                return lastUpdatedMenuXml;
            }

            foreach (Dracoon.Sdk.Model.Node searchItem in nodes.Items)
            {
                // The raw path is XML-escaped first and then formatted. The ellipsis is inserted
                // afterwards as a character reference so that its '&' is not escaped a second
                // time.
                string parentPath = Util.FormatDracoonPath(SecurityElement.Escape(searchItem.ParentPath));
                parentPath = parentPath.Replace("...", "&#x2026;");

                // This data travels inside the button tag so that DoFastAccessItemAction and
                // SelectImage can rebuild the node details without a new request. The ParentPath
                // stored here is the escaped, formatted display path.
                NodeDynamicMenuTag dynamicMenuTag = new NodeDynamicMenuTag
                {
                    NodeId = searchItem.Id,
                    NodeName = searchItem.Name,
                    NodeIsEncrypted = searchItem.IsEncrypted.Value,
                    ParentPath = parentPath,
                    Expiration = searchItem.ExpireAt
                };

                // JSON is Base64-encoded because Base64 output contains only letters, digits, '+',
                // '/' and '=', none of which need escaping in an XML attribute. For the same
                // reason SelectImage's default branch can decode any tag it does not recognise.
                string encodedTagInformation = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(dynamicMenuTag)));

                // An encrypted node is shown but disabled when the password option is off and the
                // user may not change it. The screentip then gives the policy reason and no
                // onAction is attached.
                if (!Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().EnforcePassword.SettingValue && !Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().EnforcePassword.IsChangeAllowed && searchItem.IsEncrypted.Value)
                {
                    // A single "&" in an Office label marks an accelerator key, so it is doubled
                    // first and escaped afterwards. For example, "A&B" becomes "A&&B", then
                    // "A&amp;&amp;B" in the XML, and displays as "A&B".
                    lastUpdatedMenuXml += "<button id='LU_" + searchItem.Id + "' tag='" + encodedTagInformation + "' enabled='false' label='" + SecurityElement.Escape(searchItem.Name.Replace("&", "&&")) + "' getImage='SelectImage' screentip='" + SecurityElement.Escape(MELNORIX.Properties.Strings.UI_NodeTree_ToolTip_NoEncryptedElementsBecauseBlockedByPolicy) + "'/>";
                } else
                {
                    // Line breaks in the supertip are written as `&#13;` because XML attribute
                    // normalization turns literal newlines into spaces. The date is shown in local
                    // time using the current culture's default format.
                    lastUpdatedMenuXml += "<button id='LU_" + searchItem.Id + "' tag='" + encodedTagInformation + "' label='" + SecurityElement.Escape(searchItem.Name.Replace("&", "&&")) + "' getImage='SelectImage' onAction='DoFastAccessItemAction' supertip='" + SecurityElement.Escape(MELNORIX.Properties.Strings.Dracoon_DynamicMenuItem_ChangeDate) + "&#13;" + searchItem.UpdatedAt.Value.ToLocalTime().ToString() + "&#13;&#13;" + SecurityElement.Escape(MELNORIX.Properties.Strings.Dracoon_DynamicMenuItem_ChangedBy) + "&#13;" + SecurityElement.Escape(Util.GenerateUserInfoDisplayName(searchItem.UpdatedBy)) + "' screentip='" + SecurityElement.Escape(MELNORIX.Properties.Strings.Dracoon_DynamicMenuItem_SaveLocation) + " " + parentPath + "'/>";
                }               
            }

            return lastUpdatedMenuXml;
        }

        /// <summary>
        /// Same rendering as the last-updated list with 'FAV_' ids. No policy check is made here,
        /// so encrypted favorites are always enabled.
        /// </summary>
        private string GenerateFavoriteItems(Dracoon.Sdk.Model.NodeList nodes)
        {
            string favoritesMenuXml = "";
            if (nodes == null)
            {
                favoritesMenuXml += "<button id='FavoritesListLoadingError' tag='DynamicMenuLoadingError' enabled='false' label='" + SecurityElement.Escape(MELNORIX.Properties.Strings.Dracoon_DynamicMenuLoadingError_Favorites_Label) + "'/>";
                return favoritesMenuXml;
            }
            if(nodes.Items.Count == 0)
            {
                favoritesMenuXml += "<button id='FavoritesListEmpty' tag='DynamicMenuEmptyList' enabled='false' label='" + SecurityElement.Escape(MELNORIX.Properties.Strings.Dracoon_DynamicMenuEmptyList_Favorites_Label) + "'/>";
                return favoritesMenuXml;
            }

            foreach (Dracoon.Sdk.Model.Node searchItem in nodes.Items)
            {
                string parentPath = Util.FormatDracoonPath(SecurityElement.Escape(searchItem.ParentPath));
                parentPath = parentPath.Replace("...", "&#x2026;");

                NodeDynamicMenuTag dynamicMenuTag = new NodeDynamicMenuTag
                {
                    NodeId = searchItem.Id,
                    NodeName = searchItem.Name,
                    NodeIsEncrypted = searchItem.IsEncrypted.Value,
                    ParentPath = parentPath,
                    Expiration = searchItem.ExpireAt
                };

                string encodedTagInformation = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(dynamicMenuTag)));

                // Each favorite button carries the encoded tag and fires DoFastAccessItemAction.
                // Its supertip holds the change date and editor, and its screentip the save
                // location.
                favoritesMenuXml += "<button id='FAV_" + searchItem.Id + "' tag='" + encodedTagInformation + "' label='" + SecurityElement.Escape(searchItem.Name.Replace("&", "&&")) + "' getImage='SelectImage' onAction='DoFastAccessItemAction' supertip='" + SecurityElement.Escape(MELNORIX.Properties.Strings.Dracoon_DynamicMenuItem_ChangeDate) + "&#13;" + searchItem.UpdatedAt.Value.ToLocalTime().ToString() + "&#13;&#13;" + SecurityElement.Escape(MELNORIX.Properties.Strings.Dracoon_DynamicMenuItem_ChangedBy) + "&#13;" + SecurityElement.Escape(Util.GenerateUserInfoDisplayName(searchItem.UpdatedBy)) + "' screentip='" + SecurityElement.Escape(MELNORIX.Properties.Strings.Dracoon_DynamicMenuItem_SaveLocation) + " " + parentPath + "'/>";
            }

            return favoritesMenuXml;
        }

        /// <summary>
        /// Fire-and-forget loader: the awaited work runs on a thread-pool thread and ends by
        /// replacing currentDynamicMenuXML. Nothing invalidates the ribbon afterwards, so the new
        /// lists appear the next time Office asks for the menu content.
        /// </summary>
        private async void StartLoadingDynamicMenuItems()
        {
            await System.Threading.Tasks.Task.Run(() =>
            {
                try
                {
                    // Resource strings are looked up through the current UI culture, so the pool
                    // thread is set to the add-in's language before any labels are generated.
                    System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(Globals.ThisAddIn.GetLanguageId());

                    var searchLastUpdatedFilter = new Dracoon.Sdk.Filter.SearchNodesFilter();
                    // Limits the search to file nodes; without it folders and rooms could appear
                    // in the list.
                    searchLastUpdatedFilter.AddNodeTypeFilter(Dracoon.Sdk.Filter.NodeTypeFilterExtension.EqualTo(Dracoon.Sdk.Filter.SearchNodesFilter.Type, Dracoon.Sdk.Model.NodeType.File).Build());
                    searchLastUpdatedFilter.AddUpdatedByFilter(Dracoon.Sdk.Filter.UpdatedByFilterExtension.EqualTo(Dracoon.Sdk.Filter.SearchNodesFilter.UpdatedBy, Globals.ThisAddIn.RegistrySettings.GetUserRegistrySettings().UserLoginName.SettingValue).Build());
                    // Requests up to 8 files last updated by the logged-in user's login name,
                    // newest first, starting at offset 0 and searching with the '*' pattern.
                    Dracoon.Sdk.Model.NodeList lastUpdatedNodeList = Globals.ThisAddIn.Api.SearchNodes("SearchLastUpdatedFileNodes", (long)0, (long)0, (long)8, "*", filter: searchLastUpdatedFilter, sort: Dracoon.Sdk.Sort.SearchNodesSort.UpdatedAt.Descending());

                    var searchFavoritesFilter = new Dracoon.Sdk.Filter.SearchNodesFilter();
                    searchFavoritesFilter.AddNodeTypeFilter(Dracoon.Sdk.Filter.NodeTypeFilterExtension.EqualTo(Dracoon.Sdk.Filter.SearchNodesFilter.Type, Dracoon.Sdk.Model.NodeType.File).Build());
                    searchFavoritesFilter.AddIsFavoriteFilter(Dracoon.Sdk.Filter.NodeIsFavoriteFilterExtension.EqualTo(Dracoon.Sdk.Filter.SearchNodesFilter.IsFavorite, true).Build());
                    // Same file filter, restricted to favorites, also capped at 8 and with no sort
                    // order.
                    Dracoon.Sdk.Model.NodeList favoritesNodeList = Globals.ThisAddIn.Api.SearchNodes("SearchFavoriteFiles", (long)0, (long)0, (long)8, "*", filter: searchFavoritesFilter, sort: null);

                    // Formatting happens on the pool thread, so the cached string is replaced in a
                    // single assignment once both lists are ready.
                    currentDynamicMenuXML = String.Format(GenerateDynamicMenuParentMenu(), GenerateLastUpdatedItems(lastUpdatedNodeList), GenerateFavoriteItems(favoritesNodeList));
                }
                catch (Classes.Exceptions.DracoonAddInException)
                {
                    //Login when not at the moment at LoginCheck when the API / Login is not available...
                    currentDynamicMenuXML = String.Format(GenerateDynamicMenuParentMenu(), GenerateLastUpdatedItems(null), GenerateFavoriteItems(null));
                }
            });
        }

        /// <summary>
        /// Office calls this each time the dynamic menu opens. It immediately returns the XML from
        /// the previous load (the "Laden..." placeholder the very first time) and starts a new load
        /// in the background, but only while the user is logged in.
        /// </summary>
        public String GetDynamicMenuContent(Office.IRibbonControl callerControl)
        {
            try
            {
                // Only a logged-in session reloads; otherwise the menu is built fresh with
                // disabled "not connected" entries and the cache is not touched.
                if(ApiCallHandler.connectionStatus == ApiCallHandler.ConnectionStatus.LoggedIn)
                {
                    StartLoadingDynamicMenuItems();
                    return currentDynamicMenuXML;
                } else
                {
                    // Unlike the other generated items these labels are inserted without
                    // SecurityElement.Escape.
                    string loginNecessaryItem_LU = "<button id='LastUpdatedListNotLoggedIn' label='" + Properties.Strings.UI_ConnectionInfo_Label_NotConnected + "' enabled='false'/>";
                    string loginNecessaryItem_FC = "<button id='FavoritesListNotLoggedIn' label='" + Properties.Strings.UI_ConnectionInfo_Label_NotConnected + "' enabled='false'/>";
                    return String.Format(GenerateDynamicMenuParentMenu(), loginNecessaryItem_LU, loginNecessaryItem_FC);
                }
            }
            catch(Exception ex)
            {
                Config.LogException(LOG, "Error on generating dynamic menu.", ex);
            }

            // Reached only after an exception, and shows both lists in their error state below the
            // usual footer.
            return String.Format(GenerateDynamicMenuParentMenu(), GenerateLastUpdatedItems(null), GenerateFavoriteItems(null));
        }

        /// <summary>
        /// Runs when a last-updated or favorite item is clicked. It decodes the Base64 JSON tag
        /// written by the list generators and inserts a download-share entry for that node into the
        /// current item's text.
        /// </summary>
        public void DoFastAccessItemAction(Microsoft.Office.Core.IRibbonControl ribbonControl)
        {
            try
            {
                OutlookItemContainer outlookItemContainer = new OutlookItemContainer(ribbonControl);
                byte[] tagDataAsBytes = Convert.FromBase64String(ribbonControl.Tag);
                NodeDynamicMenuTag fastAccessMenuInformation = Newtonsoft.Json.JsonConvert.DeserializeObject<NodeDynamicMenuTag>(System.Text.Encoding.UTF8.GetString(tagDataAsBytes));

                // The node path is the stored parent path joined directly to the node name, so it
                // relies on the parent path ending in a separator.
                DracoonShareSetting dataSpaceShareSetting = new DracoonShareSetting(DracoonConversionItemProperties.ConversionType.DLShare)
                {
                    NodeId = fastAccessMenuInformation.NodeId,
                    NodeIsEncrypted = fastAccessMenuInformation.NodeIsEncrypted,
                    NodePath = fastAccessMenuInformation.ParentPath + fastAccessMenuInformation.NodeName
                };

                // A node expiration carries over to the share; without one the share setting is
                // left without an expiry.
                if (fastAccessMenuInformation.Expiration != null)
                {
                    dataSpaceShareSetting.Expires = true;
                    dataSpaceShareSetting.ExpirationDate = fastAccessMenuInformation.Expiration;
                }

                DracoonConversionItemProperties fastItemAccessConversionProps = new DracoonConversionItemProperties(DracoonConversionItemProperties.ConversionType.DLShare, fastAccessMenuInformation.NodeName, dataSpaceShareSetting);
                
                outlookItemContainer.AddDataspaceAttachmentShareToOutlookItemText(fastItemAccessConversionProps);

                // Share creation starts at once only when the container reports that instant
                // conversion is required; otherwise the inserted entry waits.
                if (outlookItemContainer.IsInstantDataspaceConversionRequired())
                {
                    outlookItemContainer.StartDracoonShareCreation(false);
                }
            }
            catch (Exception ex)
            {
                Config.LogException(LOG, "Error on do action for fast access item.", ex);
            }
        }

        /// <summary>
        /// Builds screentips. The three attachment tags get counts filled into localized format
        /// strings; any other tag, or any exception, falls back to the resource named tag +
        /// "_ScreenTip", for example "Dracoon_Shares_ScreenTip".
        /// </summary>
        public string SelectControlScreenTip(Office.IRibbonControl ribbonControl)
        {
            try
            {
                if (ribbonControl.Tag == "Dracoon_UploadAllAttachments")
                {
                    // The same count of non-embedded attachments that enables the button decides
                    // which of the two screentips is shown.
                    int attachmentsToUploadCount = CheckUploadAllAttachmentsRequired(ribbonControl);
                    if (attachmentsToUploadCount > 0)
                    {
                        return string.Format(Strings.Dracoon_UploadAllAttachments_ScreenTip_YesAttachments, Globals.ThisAddIn.RegistrySettings.GetInstabrandSettings().ProductName.SettingValue, attachmentsToUploadCount);
                    }
                    return Strings.Dracoon_UploadAllAttachments_ScreenTip_NoAttachments;
                }
                else if (ribbonControl.Tag == "Dracoon_UploadSelected")
                {
                    // The direct cast means a non-explorer context throws here; the exception is
                    // logged and the resource fallback is returned.
                    Microsoft.Office.Interop.Outlook.AttachmentSelection attachments = ((Microsoft.Office.Interop.Outlook.Explorer)ribbonControl.Context).AttachmentSelection;
                    return string.Format(Strings.Dracoon_UploadSelectedAttachments_ScreenTip, Globals.ThisAddIn.RegistrySettings.GetInstabrandSettings().ProductName.SettingValue, attachments.Count);
                }
                else if (ribbonControl.Tag == "Dracoon_UploadSelected_Inspector")
                {
                    Microsoft.Office.Interop.Outlook.AttachmentSelection attachments = ((Microsoft.Office.Interop.Outlook.Inspector)ribbonControl.Context).AttachmentSelection;
                    return string.Format(Strings.Dracoon_UploadSelectedAttachments_ScreenTip, Globals.ThisAddIn.RegistrySettings.GetInstabrandSettings().ProductName.SettingValue, attachments.Count);
                }
            }
            catch (Exception ex)
            {
                Config.LogException(LOG, "Error on getting screentip for " + ribbonControl.Tag + ".", ex);
            }
            return MELNORIX.Properties.Strings.ResourceManager.GetString(ribbonControl.Tag + "_ScreenTip");
        }

        /// <summary>
        /// SMS and add-in-active tips depend on the saved options; every other tag uses the
        /// resource named tag + "_SuperTip".
        /// </summary>
        public string SelectControlSuperTip(Office.IRibbonControl ribbonControl)
        {
            if(ribbonControl.Tag == "Dracoon_SendSms")
            {
                // "Not allowed" wins whenever the server has SMS off or the user may not change
                // the option, no matter what the user's own setting is.
                if(!Globals.ThisAddIn.RegistrySettings.GetServerSettings().SmsEnabled.SettingValue || !Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().SmsEnabled.IsChangeAllowed)
                {
                    return Strings.Dracoon_SendSms_SuperTip_NotAllowed;
                } else if(Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().SmsEnabled.SettingValue)
                {
                    return Strings.Dracoon_SendSms_SuperTip_Enabled;
                } else
                {
                    return Strings.Dracoon_SendSms_SuperTip_Disabled;
                }
            } else if (ribbonControl.Tag == "Dracoon_AddInActive")
            {
                if (Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().AddInEnabled.SettingValue)
                {
                    return string.Format(Strings.Dracoon_AddInActive_SuperTip_Enabled, Globals.ThisAddIn.RegistrySettings.GetInstabrandSettings().ProductName.SettingValue);
                } else
                {
                    return string.Format(Strings.Dracoon_AddInActive_SuperTip_Disabled, Globals.ThisAddIn.RegistrySettings.GetInstabrandSettings().ProductName.SettingValue);
                }
            }
            return Strings.ResourceManager.GetString(ribbonControl.Tag + "_SuperTip");
        }
        
        /// <summary>
        /// Controls are visible unless a branch below returns false, and an exception also falls
        /// through to visible.
        /// </summary>
        public bool IsControlVisible(Office.IRibbonControl ribbonControl)
        {
            try
            {
                if(ribbonControl.Tag == "Dracoon_Login")
                {
                    // The login button stays hidden while the network is lost, since the session
                    // counts as logged in and only the connection is down.
                    if(ApiCallHandler.connectionStatus == ApiCallHandler.ConnectionStatus.LoggedIn || ApiCallHandler.connectionStatus == ApiCallHandler.ConnectionStatus.NetworkConnectionLost)
                    {
                        return false;
                    }
                }
                else if (ribbonControl.Tag == "ContextMenuAttachments_Dracoon_Convert")
                {
                    // The context is an attachment selection only when Office asks from the
                    // attachment context menu. The convert entry is hidden when the owning item is
                    // read-only.
                    Microsoft.Office.Interop.Outlook.AttachmentSelection attachmentSelectionContext = ribbonControl.Context as Microsoft.Office.Interop.Outlook.AttachmentSelection; //If a context menu...
                    if (attachmentSelectionContext != null)
                    {
                        if(new OutlookItemContainer(attachmentSelectionContext.Parent).IsOnlyReadMode())
                        {
                            return false;
                        }
                    }
                }
                else if (ribbonControl.Tag == "Dracoon_Group")
                {
                    // The whole group is shown only when the item has at least one non-embedded
                    // attachment.
                    return CheckUploadAllAttachmentsRequired(ribbonControl) > 0;
                }
                else if (ribbonControl.Tag == "Dracoon_SendSms" && !Globals.ThisAddIn.RegistrySettings.GetServerSettings().SmsEnabled.SettingValue)
                {
                    return false;
                }
                else if (ribbonControl.Tag == "Dracoon_MailBodyCrypto")
                {
                    // The mail body encryption control is shown only when the server settings
                    // enable crypto.
                    if (!Globals.ThisAddIn.RegistrySettings.GetServerSettings().CryptoEnabled.SettingValue)
                    {
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                Config.LogException(LOG, "Error on checking control visibility for " + ribbonControl.Tag + ".", ex);
            }
            return true;
        }

        /// <summary>
        /// Controls default to disabled: any tag not handled below, and any exception, returns
        /// false.
        /// </summary>
        public bool IsControlEnabled(Office.IRibbonControl ribbonControl)
        {
            bool controlEnabledState = false;

            try
            {
                Object context = ribbonControl.Context;
                string ribbonTag = ribbonControl.Tag;

                if (ribbonControl.Tag == "Dracoon_UploadAllAttachments")
                {
                    controlEnabledState = CheckUploadAllAttachmentsRequired(ribbonControl) > 0;
                }
                else if (ribbonTag == "Dracoon_UploadSelected" || ribbonTag == "Dracoon_UploadSelected_Inspector")
                {
                    controlEnabledState = CheckEnableStateForSaveAttachment(context, ribbonTag);
                }
                else if (ribbonTag == "Dracoon_AddInActive" || ribbonTag == "Dracoon_SendSms")
                {
                    // Appointment tabs keep both toggles enabled regardless of the mail body
                    // encryption option.
                    if (ribbonControl.Id.StartsWith("TabAppointment")) //Default behavior
                    {
                        return true;
                    }

                    controlEnabledState = CheckEnableStateForAddInActiveOrSMSFunction();
                }

                // Releases the context wrapper once every check has read from it; the early return
                // for appointments skips this release.
                Marshal.ReleaseComObject(context);

            }
            catch (Exception ex)
            {
                Config.LogException(LOG, "Error checking if " + ribbonControl.Tag + " control is enabled.", ex);
            }

            return controlEnabledState;
        }

        /// <summary>
        /// The group and context-menu labels embed the branding name through format strings; other
        /// tags use the resource named tag + "_Label".
        /// </summary>
        public string SelectControlLabel(Office.IRibbonControl ribbonControl)
        {
            if(ribbonControl.Tag == "Dracoon_Group" || ribbonControl.Tag == "Dracoon_Group_TextContext")
            {
                return Util.GetCheckedBrandingName();
            }
            else if(ribbonControl.Tag == "ContextMenuAttachments_Dracoon_Upload")
            {
                return String.Format(Properties.Strings.UI_OutlookContextMenuAttachments_Label_Upload, Util.GetCheckedBrandingName());
            }
            else if(ribbonControl.Tag == "ContextMenuAttachments_Dracoon_Convert")
            {
                return String.Format(Properties.Strings.UI_OutlookContextMenuAttachments_Label_Convert, Util.GetCheckedBrandingName());
            }
            else if(ribbonControl.Tag == "Dracoon_UploadSelected" || ribbonControl.Tag == "Dracoon_UploadSelected_Inspector")
            {
                return Strings.Dracoon_UploadSelectedAttachments_Label;
            }
            else if (ribbonControl.Tag == "Dracoon_ShareFromCloud")
            {
                return String.Format(Properties.Strings.Dracoon_ShareFromCloud_Label, Util.GetCheckedBrandingName());
            }
            else if (ribbonControl.Tag == "Dracoon_ManualLocalFileSelection")
            {
                return Strings.Dracoon_ManualUploadShare_Label;
            }
            return Strings.ResourceManager.GetString(ribbonControl.Tag + "_Label");
        }

        public System.Drawing.Image SelectImage(Office.IRibbonControl ribbonControl)
        {
            // All four colour slots get the same dark grey, so every SVG icon is drawn in a single
            // colour.
            var ribbonSvgColorDict = Util.GenerateSvgColorDict(Config.COLOR_DARK_GREY, Config.COLOR_DARK_GREY, Config.COLOR_DARK_GREY, Config.COLOR_DARK_GREY);

            try
            {
                switch (ribbonControl.Tag)
                {
                    case "Dracoon_Group":
                        return ImageHandler.LoadBrandingImage(ImageHandler.BrandingImageType.Squared, 32, 32);
                    case "Dracoon_Group_TextContext":
                        return ImageHandler.LoadBrandingImage(ImageHandler.BrandingImageType.Squared, 16, 16);
                    case "Dracoon_Menu":
                        return ImageHandler.LoadBrandingImage(ImageHandler.BrandingImageType.Squared, 32, 32);
                    case "Dracoon_UploadSelected":
                        return ImageHandler.GenerateColoredBitmapFromSvgBytes(ribbonSvgColorDict, MELNORIX.Properties.Resources.ico_ribbon_saveupload, 32);
                    case "Dracoon_UploadSelected_Inspector":
                        return ImageHandler.GenerateColoredBitmapFromSvgBytes(ribbonSvgColorDict, MELNORIX.Properties.Resources.ico_ribbon_saveupload, 32);
                    case "Dracoon_UploadAllAttachments":
                        return ImageHandler.GenerateColoredBitmapFromSvgBytes(ribbonSvgColorDict, MELNORIX.Properties.Resources.ico_ribbon_saveupload, 32);
                    case "Dracoon_Login":
                        return ImageHandler.GenerateColoredBitmapFromSvgBytes(ribbonSvgColorDict, MELNORIX.Properties.Resources.ico_login, 16);
                    case "Dracoon_Shares":
                        return ImageHandler.GenerateColoredBitmapFromSvgBytes(ribbonSvgColorDict, MELNORIX.Properties.Resources.ico_manage_shares, 16);
                    case "Dracoon_Settings":
                        return ImageHandler.GenerateColoredBitmapFromSvgBytes(ribbonSvgColorDict, MELNORIX.Properties.Resources.ico_settings, 16);
                    case "Dracoon_Feedback":
                        return ImageHandler.GenerateColoredBitmapFromSvgBytes(ribbonSvgColorDict, MELNORIX.Properties.Resources.emoticon_outline, 16);
                    case "Dracoon_Help":
                        return ImageHandler.GenerateColoredBitmapFromSvgBytes(ribbonSvgColorDict, MELNORIX.Properties.Resources.ico_help, 16);
                    case "Dracoon_AddInActive":
                        // While mail body encryption is on, mail tabs show no image for this
                        // toggle; appointment tabs still show the active icon when the add-in is
                        // enabled.
                        if(Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().MailBodyCryptoEnabled.SettingValue && !ribbonControl.Id.StartsWith("TabAppointment")) //Hide in mail context if mail encryption is active
                        {
                            return null;
                        } else
                        {
                            if (Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().AddInEnabled.SettingValue)
                            {
                                return ImageHandler.GenerateColoredBitmapFromSvgBytes(ribbonSvgColorDict, MELNORIX.Properties.Resources.ico_active, 16);
                            }
                        }
                        return null;
                    case "Dracoon_SendSms":
                        // Same rule as the add-in toggle, keyed on the saved SMS option.
                        if (Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().MailBodyCryptoEnabled.SettingValue && !ribbonControl.Id.StartsWith("TabAppointment")) //Hide in mail context if mail encryption is active
                        {
                            return null;
                        } else
                        {
                            if (Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().SmsEnabled.SettingValue)
                            {
                                return ImageHandler.GenerateColoredBitmapFromSvgBytes(ribbonSvgColorDict, MELNORIX.Properties.Resources.ico_active, 16);
                            }
                        }
                        return null;
                    case "Dracoon_MailBodyCrypto":
                        // An image appears only while the option is on, so the icon acts as the
                        // toggle's on/off indicator.
                        if (Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().MailBodyCryptoEnabled.SettingValue)
                        {
                            return ImageHandler.GenerateColoredBitmapFromSvgBytes(ribbonSvgColorDict, MELNORIX.Properties.Resources.ico_active, 16);
                        }
                        return null;
                    case "Dracoon_ShareFromCloud":
                        return ImageHandler.GenerateColoredBitmapFromSvgBytes(ribbonSvgColorDict, MELNORIX.Properties.Resources.ico_shares, 16);
                    case "Dracoon_ManualLocalFileSelection":
                        return ImageHandler.GenerateColoredBitmapFromSvgBytes(ribbonSvgColorDict, MELNORIX.Properties.Resources.ico_manual_file_selection, 16);
                    case "Dracoon_CreateUploadAccount":
                        return ImageHandler.GenerateColoredBitmapFromSvgBytes(ribbonSvgColorDict, MELNORIX.Properties.Resources.ico_create_upload_account, 16);
                    case "ContextMenuAttachments_Dracoon_Upload":
                        return ImageHandler.LoadBrandingImage(ImageHandler.BrandingImageType.Squared, 16, 16);
                    case "ContextMenuAttachments_Dracoon_Convert":
                        return ImageHandler.LoadBrandingImage(ImageHandler.BrandingImageType.Squared, 16, 16);
                    // Office asks for this image when it draws the menu button, so the cached menu
                    // content is also refreshed in the background at that point while logged in.
                    case "Dracoon_ShareDynamicMenu":
                        if (ApiCallHandler.connectionStatus == ApiCallHandler.ConnectionStatus.LoggedIn)
                        {
                            StartLoadingDynamicMenuItems();
                        }
                        return ImageHandler.GenerateColoredBitmapFromSvgBytes(ribbonSvgColorDict, MELNORIX.Properties.Resources.ico_shares, 32);
                    case "DynamicMenuLoading":
                        return ImageHandler.GenerateColoredBitmapFromSvgBytes(ribbonSvgColorDict, MELNORIX.Properties.Resources.ico_loading, 16);
                    // Any unknown tag is treated as an encoded dynamic-menu item. A tag that is
                    // not valid Base64 or JSON throws, is logged by the catch and yields no image.
                    default: 
                        //Dynamic Menu
                        byte[] tagDataAsBytes = Convert.FromBase64String(ribbonControl.Tag);
                        NodeDynamicMenuTag dynamicDataspaceItem = Newtonsoft.Json.JsonConvert.DeserializeObject<NodeDynamicMenuTag>(System.Text.Encoding.UTF8.GetString(tagDataAsBytes));
                        // The icon comes from the shell association for the node name's extension,
                        // at small icon size.
                        return ImageHandler.GetIconForFile(dynamicDataspaceItem.NodeName, ImageHandler.ShellIconSize.SmallIcon);
                }
            }
            catch (Exception ex)
            {
                Config.LogException(LOG, "Error on select ribbon image.", ex);
            }
            return null;
        }

        /// <summary>
        /// Routes every button click by tag. Exceptions from any branch are logged and the click is
        /// dropped, and unknown tags do nothing.
        /// </summary>
        public void DoRibbonAction(Office.IRibbonControl ribbonControl)
        {
            try
            {
                switch (ribbonControl.Tag)
                {
                    case "Dracoon_Login":
                        try
                        {
                            // Login goes ahead only if a WebView2 runtime can be found; otherwise
                            // a warning dialog is shown and the action ends.
                            string webView2RuntimeVersion = CoreWebView2Environment.GetAvailableBrowserVersionString();
                            LOG.Debug("Found WebView2 runtime [Version: " + webView2RuntimeVersion + "]");
                        } catch(WebView2RuntimeNotFoundException)
                        {
                            LOG.Error("No WebView2 runtime were found!");
                            Util.ShowOwnerModalDialog(new WindowDialog(ImageHandler.ConvertBitmapToBitmapImage(SystemIcons.Warning.ToBitmap()), "", string.Format(Strings.AddInError_WebView2RuntimeMissing, Globals.ThisAddIn.RegistrySettings.GetInstabrandSettings().ProductName.SettingValue), Strings.AddInError_WebView2RuntimeMissing_hyperlink_text, "https://support.example/hc/articles/4410042421138"), null);
                            return;
                        }

                        // If the user may change the server, the server input dialog is shown;
                        // otherwise the OAuth login window opens directly against the configured
                        // server.
                        if (Globals.ThisAddIn.RegistrySettings.GetServerSettings().TargetServer.IsChangeAllowed)
                        {
                            if(Util.ShowOwnerModalDialog(new WindowServerInput(),null))
                            {
                                // A confirmed dialog refreshes only the SMS controls through this
                                // refresh type.
                                RefreshRibbons(RibbonRefreshTypes.SMSRefresh);
                            }
                        } else
                        {
                            if(Util.ShowOwnerModalDialog(new WindowOAuthLogin(Util.CheckAndConvertUriIfNecessary(Globals.ThisAddIn.RegistrySettings.GetServerSettings().TargetServer.SettingValue)), null))
                            {
                                RefreshRibbons(RibbonRefreshTypes.SMSRefresh);
                            }
                        }
                        break;
                    case "Dracoon_Shares":
                        if (!Util.CheckValidLoginState())
                        {
                            return;
                        }
                        OutlookItemContainer sharesOutlookItemContainer = null;
                        try
                        {
                            // A failure to read the current item is logged but does not stop the
                            // shares window, which then receives a null container.
                            sharesOutlookItemContainer = new OutlookItemContainer(ribbonControl);
                        }
                        catch(Exception e)
                        {
                            Config.LogException(LOG, "Error on loading outlook item container at Dracoon_Shares action.", e);
                        }
                        
                        Util.ShowOwnerModalDialog(new WindowShares(sharesOutlookItemContainer), null);
                        break;
                    case "Dracoon_Settings":
                        Util.ShowOwnerModalDialog(new WindowSettings(WindowSettings.WindowUsageTypes.Default, false, false), null);
                        break;
                    case "Dracoon_Feedback":
                        if (!Util.CheckValidLoginState())
                        {
                            return;
                        }
                        Util.ShowOwnerModalDialog(new WindowUserFeedback(), null);
                        break;
                    case "Dracoon_Help":
                        // Opens the configured support URL with the system's default handler.
                        System.Diagnostics.Process.Start(Globals.ThisAddIn.RegistrySettings.GetInstabrandSettings().SupportUrl.SettingValue);
                        break;
                    case "Dracoon_ShareFromCloud":
                        if (!Util.CheckValidLoginState())
                        {
                            return;
                        }
                        var selectNodesForCloudShareWindow = new WindowNodeSelectionTree(WindowNodeSelectionTree.UsageType.DLShareOnly);
                        if (Util.ShowOwnerModalDialog(selectNodesForCloudShareWindow, null))
                        {
                            // Nothing is inserted unless the dialog was confirmed and at least one
                            // node was picked. Every pick is added to the same container before
                            // share creation is started once.
                            if (selectNodesForCloudShareWindow.selectedDracoonNodesForSharing.Count > 0)
                            {
                                OutlookItemContainer outlookItemContainer = new OutlookItemContainer(ribbonControl);
                                foreach (Ui.UiModels.ShareInfoContainer selectedItem in selectNodesForCloudShareWindow.selectedDracoonNodesForSharing.Values)
                                {
                                    DracoonShareSetting dataSpaceShareSetting = new DracoonShareSetting(DracoonConversionItemProperties.ConversionType.DLShare)
                                    {
                                        NodeId = selectedItem.NodeInformation.Id,
                                        NodeIsEncrypted = selectedItem.NodeInformation.IsEncrypted.Value,
                                        NodePath = selectedItem.NodeInformation.ParentPath + selectedItem.NodeInformation.Name
                                    };

                                    if (selectedItem.NodeInformation.ExpireAt != null)
                                    {
                                        dataSpaceShareSetting.Expires = true;
                                        dataSpaceShareSetting.ExpirationDate = selectedItem.NodeInformation.ExpireAt;
                                    }
                                    DracoonConversionItemProperties cloudItemConversionProps = new DracoonConversionItemProperties(DracoonConversionItemProperties.ConversionType.DLShare, selectedItem.NodeInformation.Name, dataSpaceShareSetting);
                                    outlookItemContainer.AddDataspaceAttachmentShareToOutlookItemText(cloudItemConversionProps);
                                }

                                if (outlookItemContainer.IsInstantDataspaceConversionRequired())
                                {
                                    outlookItemContainer.StartDracoonShareCreation(false);
                                }
                            }
                        }
                        break;
                    case "Dracoon_ManualLocalFileSelection":
                        // Multi-select dialog; each chosen path is checked again before it is
                        // used.
                        OpenFileDialog fileDialog = new OpenFileDialog
                        {
                            Title = Strings.Dracoon_ManualUploadShare_Label,
                            RestoreDirectory = false,
                            Filter = "All files (*.*)|*.*|All files (*.*)|*.*",
                            Multiselect = true
                        };

                        if (fileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK && fileDialog.FileNames.Length > 0)
                        {
                            OutlookItemContainer outlookItemContainer = new OutlookItemContainer(ribbonControl);
                            string[] foundAttachments = fileDialog.FileNames;
                            for (int i = 0; i < foundAttachments.Length; i++)
                            {
                                string foundAttachment = foundAttachments[i];
                                // Paths that no longer exist are skipped quietly. IO errors while
                                // copying are logged per file and the loop carries on with the
                                // next file.
                                if (File.Exists(foundAttachment))
                                {
                                    try
                                    {
                                        string fileName = Path.GetFileName(foundAttachment);
                                        // The share uses a temporary copy of the chosen file, so
                                        // LocalFilePath points to that copy and not to the user's
                                        // original path.
                                        DracoonConversionItemProperties cloudItemConversionProps = new DracoonConversionItemProperties(DracoonConversionItemProperties.ConversionType.DLShareWithUpload, fileName)
                                        {
                                            LocalFilePath = FileHandler.CopyFileToTemporaryFile(foundAttachment)
                                        };
                                        outlookItemContainer.AddDataspaceAttachmentShareToOutlookItemText(cloudItemConversionProps);
                                    }
                                    catch (IOException fnfe)
                                    {
                                        Config.LogException(LOG,"Error adding local file [path: " + foundAttachment + "].", fnfe);
                                    }
                                }
                            }

                            if (outlookItemContainer.IsInstantDataspaceConversionRequired())
                            {
                                outlookItemContainer.StartDracoonShareCreation(false);
                            }
                        }
                        break;
                    case "Dracoon_CreateUploadAccount":
                        if (!Util.CheckValidLoginState())
                        {
                            return;
                        }
                        OutlookItemContainer uploadOutlookItemContainer = new OutlookItemContainer(ribbonControl);
                        Util.ShowOwnerModalDialog(new WindowCreateUploadShare(uploadOutlookItemContainer), null);

                        if (uploadOutlookItemContainer.IsInstantDataspaceConversionRequired())
                        {
                            uploadOutlookItemContainer.StartDracoonShareCreation(false);
                        }
                        break;
                    case "Dracoon_AddInActive": //Status toggle
                        // Ignored in mail windows while mail body encryption is on, which matches
                        // the hidden image and disabled state for the same case.
                        if(Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().MailBodyCryptoEnabled.SettingValue && !ribbonControl.Id.StartsWith("TabAppointment"))
                        {
                            return;
                        }
                        // The flag is inverted and saved only when change is allowed. The refresh
                        // still runs either way, so the ribbon shows the stored state.
                        if (Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().AddInEnabled.IsChangeAllowed)
                        {
                            Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().AddInEnabled.SettingValue = !Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().AddInEnabled.SettingValue;
                            Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().Save();
                        }
                        RefreshRibbons(RibbonRefreshTypes.AddInEnabledRefresh);
                        break;
                    case "Dracoon_SendSms": //Status toggle
                        if (Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().MailBodyCryptoEnabled.SettingValue && !ribbonControl.Id.StartsWith("TabAppointment"))
                        {
                            return;
                        }
                        // SMS can be toggled only when the server enables it and the user may
                        // change it.
                        if (Globals.ThisAddIn.RegistrySettings.GetServerSettings().SmsEnabled.SettingValue && Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().SmsEnabled.IsChangeAllowed)
                        {
                            Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().SmsEnabled.SettingValue = !Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().SmsEnabled.SettingValue;
                            Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().Save();
                        }
                        RefreshRibbons(RibbonRefreshTypes.SMSRefresh);
                        break;
                    case "Dracoon_MailBodyCrypto": //Status toggle
                        if (Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().MailBodyCryptoEnabled.IsChangeAllowed)
                        {
                            Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().MailBodyCryptoEnabled.SettingValue = !Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().MailBodyCryptoEnabled.SettingValue;
                            Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().Save();
                        }
                        // This refresh also covers the add-in and SMS toggles, since their state
                        // depends on encryption.
                        RefreshRibbons(RibbonRefreshTypes.MailBodyCryptoRefresh);
                        break;
                    case "Dracoon_UploadAllAttachments":
                        if (!Util.CheckValidLoginState())
                        {
                            return;
                        }
                        HandleNormalAttachmentAction(ribbonControl, true);
                        break;
                    case "ContextMenuAttachments_Dracoon_Upload":
                        if (!Util.CheckValidLoginState())
                        {
                            return;
                        }
                        HandleNormalAttachmentAction(ribbonControl, true);
                        break;
                    case "ContextMenuAttachments_Dracoon_Convert":
                        // Convert skips the login check that the upload actions make, and passes
                        // uploadOnly as false.
                        HandleNormalAttachmentAction(ribbonControl, false);
                        break;
                    case "Dracoon_UploadSelected":
                        if (!Util.CheckValidLoginState())
                        {
                            return;
                        }
                        HandleNormalAttachmentAction(ribbonControl, true);
                        break;
                    case "Dracoon_UploadSelected_Inspector":
                        if(!Util.CheckValidLoginState())
                        {
                            return;
                        }
                        HandleNormalAttachmentAction(ribbonControl, true);
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                Config.LogException(LOG, "Error on doing action for " + ribbonControl.Tag + ".", ex);
            }
        }

        /// <summary>
        /// With uploadOnly set, each chosen attachment is queued as a conversion item and share
        /// creation starts. Otherwise each one is saved to a temporary file, a share link is
        /// inserted into the item text at the configured position, and the attachments whose link
        /// was inserted are then removed.
        /// </summary>
        public void HandleNormalAttachmentAction(Microsoft.Office.Core.IRibbonControl callerControl, bool uploadOnly)
        {
            OutlookItemContainer outlookItemContainer = null;
            // Declared dynamic because it may hold either an Attachments collection or an
            // AttachmentSelection. Both are read here only through Count and the 1-based indexer.
            dynamic context = null;

            List<Attachment> foundEmbeddedAttachmentsToRemove = new List<Attachment>();

            try
            {
                // Ribbon buttons arrive with an explorer or inspector context, and the tag decides
                // whether all attachments or the current selection are used.
                if (callerControl.Context is Microsoft.Office.Interop.Outlook.Explorer || callerControl.Context is Microsoft.Office.Interop.Outlook.Inspector) //Outlook Ribbon without context or Outlook Ribbon with context - will be both called by TabSet - Inspector, Explorer
                {
                    outlookItemContainer = new OutlookItemContainer(callerControl);
                    
                    if(callerControl.Tag == "Dracoon_UploadAllAttachments")
                    {
                        context = outlookItemContainer.SelectAllItemAttachments();
                    }
                    else if (callerControl.Tag == "Dracoon_UploadSelected")
                    {
                        context = ((Microsoft.Office.Interop.Outlook.Explorer)callerControl.Context).AttachmentSelection;
                    }
                    else if (callerControl.Tag == "Dracoon_UploadSelected_Inspector")
                    {
                        context = ((Microsoft.Office.Interop.Outlook.Inspector)callerControl.Context).AttachmentSelection;
                    }

                }
                else //Outlook Context Menu for attachment operation -> Only if explorer or inspector wasn't the caller before
                {
                    if(callerControl.Context is Microsoft.Office.Interop.Outlook.AttachmentSelection)
                    {
                        context = callerControl.Context as Microsoft.Office.Interop.Outlook.AttachmentSelection; //If a context menu...
                        // For a context-menu call the item is reached through the selection's
                        // parent.
                        outlookItemContainer = new OutlookItemContainer(((Microsoft.Office.Interop.Outlook.AttachmentSelection)context).Parent);
                    } else
                    {
                        // Any other context type is ignored without starting share creation.
                        return;
                    }
                    
                }

                if (context != null && context.Count > 0)
                {
                    for (int i = 1; i <= context.Count; i++)
                    {
                        // For the upload-all tag embedded attachments are skipped. For every other
                        // tag each selected attachment is processed, since the condition is then
                        // true.
                        bool isUpload = callerControl.Tag == "Dracoon_UploadAllAttachments" ? true : false;

                        if ((isUpload && !OutlookItemContainer.AttachmentIsEmbedded(context[i])) || callerControl.Tag != "Dracoon_UploadAllAttachments")
                        {
                            if (uploadOnly)
                            {
                                // Conversion type is left at the enum default and the Attachment
                                // object itself is handed over, so the upload reads from the
                                // attachment rather than from a temporary file.
                                outlookItemContainer.AddConversionItem(
                                    new DracoonConversionItemProperties(default(DracoonConversionItemProperties.ConversionType), ((Microsoft.Office.Interop.Outlook.Attachment)context[i]).FileName)
                                    {
                                        AttachmentUpload = (Microsoft.Office.Interop.Outlook.Attachment)context[i]
                                    }
                                );
                            }
                            else
                            {
                                string localattachmentPath = FileHandler.SaveAttachmentToTemporaryFile((Microsoft.Office.Interop.Outlook.Attachment)context[i]);
                                // Only an attachment whose link was inserted is removed.
                                if (outlookItemContainer.AddDataspaceAttachmentShareToOutlookItemText(new DracoonConversionItemProperties(DracoonConversionItemProperties.ConversionType.DLShareWithUpload, ((Microsoft.Office.Interop.Outlook.Attachment)context[i]).FileName)
                                {
                                    LocalFilePath = localattachmentPath
                                }, Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().InsertIntoMailPosition.SettingValue))
                                {
                                    foundEmbeddedAttachmentsToRemove.Add((Attachment)context[i]);
                                }
                            }
                        }
                    }

                    // Attachments are removed only after the loop ends. Removing them inside the
                    // loop would shift the 1-based indices of the selection while `context[i]` is
                    // still being read. They go one per call and the last first, as each removal
                    // renumbers the ones after it.
                    foreach (Attachment attachment in foundEmbeddedAttachmentsToRemove.OrderByDescending(a => a.Index))
                    {
                        outlookItemContainer.RemoveAttachmentsFromOutlookItem(attachment);
                    }
                }

                // Upload-only runs always start share creation. Convert runs start it only when
                // the container reports that instant conversion is required.
                if (uploadOnly || outlookItemContainer.IsInstantDataspaceConversionRequired())
                {
                    outlookItemContainer.StartDracoonShareCreation(false);
                }

            }
            catch (Exception ex)
            {
                Config.LogException(LOG, "HandleNormalAttachmentAction exception catched.", ex);
                return;
            }
        }

        /// <summary>
        /// Finds an embedded resource by a case-insensitive name match and returns its full text,
        /// or null when no resource name matches.
        /// </summary>
        public string GetResourceText(string resourceName)
        {
            Assembly asm = Assembly.GetExecutingAssembly();
            string[] resourceNames = asm.GetManifestResourceNames();
            for (int i = 0; i < resourceNames.Length; ++i)
            {
                if (string.Compare(resourceName, resourceNames[i], StringComparison.OrdinalIgnoreCase) == 0)
                {
                    using (StreamReader resourceReader = new StreamReader(asm.GetManifestResourceStream(resourceNames[i])))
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

        #region Ribbon Callbacks
        //Create callback methods here. For more information about adding callback methods, select the Ribbon XML item in Solution Explorer and then press F1

        public void RibbonLoaded(Office.IRibbonUI ribbonUI)
        {
            // Kept so that RefreshRibbons can invalidate controls later.
            this.ribbonUI = ribbonUI;
        }

        /// <summary>
        /// Maps each Outlook ribbon ID to its embedded XML. Meeting-request reads and all other
        /// ribbons get an empty string, so no custom controls are added to them.
        /// </summary>
        public string GetCustomUI(string ribbonID)
        {
            switch (ribbonID)
            {
                case ("Microsoft.Outlook.Mail.Read"):
                    return GetResourceText("MELNORIX.Ui.Ribbon.DracoonRibbonTabReadMessage.xml");
                case ("Microsoft.Outlook.Mail.Compose"):
                    return GetResourceText("MELNORIX.Ui.Ribbon.DracoonRibbonTabNewMailMessage.xml");
                case ("Microsoft.Outlook.Explorer"):
                    return GetResourceText("MELNORIX.Ui.Ribbon.DracoonRibbonTabMail.xml");
                case ("Microsoft.Outlook.Appointment"):
                    return GetResourceText("MELNORIX.Ui.Ribbon.DracoonRibbonTabAppointment.xml");
                case ("Microsoft.Outlook.MeetingRequest.Read"):
                    return "";
                default:
                    return "";
            }
        }

        #endregion
    }
}
