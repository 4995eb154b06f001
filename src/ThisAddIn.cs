/*
 * Wires the add-in into Outlook. The runtime asks for the ribbon object, then Startup sets up
 * logging, the API and branding clients, tries to restore the last session, and hooks the send,
 * new-window and explorer selection events. Open mail and appointment windows are tracked as
 * wrappers keyed by their id, and each removes itself when it closes. Sending an item can be
 * cancelled when creating the shares for its links fails. Shutdown unhooks the events, closes the
 * remaining wrappers and saves the registry settings.
 */
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;
using log4net.Repository.Hierarchy;
using MELNORIX.Classes;
using MELNORIX.Classes.Communication;
using MELNORIX.Classes.OaiConfiguration;
using MELNORIX.Classes.OutlookHandling;
using MELNORIX.Classes.Utils;
using MELNORIX.Ui.Ribbon;
using MELNORIX.Ui.UserControls;
using MELNORIX.Ui.WindowControls;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Windows.Threading;
using Office = Microsoft.Office.Core;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace MELNORIX
{
    public partial class ThisAddIn
    {
        private static readonly ILog LOG = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Read once at start: callers on worker threads must not reach into the host.
        /// </summary>
        private readonly int languageId = CultureInfo.CurrentUICulture.LCID;
        /// <summary>
        /// Set when the runtime asks for the ribbon, which is before Startup. Users of it check for
        /// null.
        /// </summary>
        private DracoonRibbon ribbon;
        // The sources of hooked events are kept, or they are collected and their events stop.
        private Outlook.Inspectors inspectors;
        private Outlook.Explorer explorer;
        /// <summary>
        /// Filled by Inspectors_NewInspector; each wrapper's closed handler removes its own entry.
        /// </summary>
        private readonly Dictionary<Guid, InspectorWrapper> inspectorWrappers = new Dictionary<Guid, InspectorWrapper>();

        /// <summary>
        /// Created with the add-in, because the ribbon reads settings before Startup.
        /// </summary>
        internal RegistrySettingHandler RegistrySettings { get; } = new RegistrySettingHandler();
        /// <summary>
        /// Null until Startup creates it.
        /// </summary>
        internal ApiCallHandler Api { get; private set; }
        internal InstabrandHandler instabrandHandler;
        /// <summary>
        /// Null until the policies of the signed-in user are loaded.
        /// </summary>
        internal PasswordValidator PasswordValidator { get; private set; }

        private void InternalStartup()
        {
            Startup += ThisAddIn_Startup;
            Shutdown += ThisAddIn_Shutdown;
        }

        protected override Office.IRibbonExtensibility CreateRibbonExtensibilityObject()
        {
            ribbon = new DracoonRibbon();
            return ribbon;
        }

        private void ThisAddIn_Startup(object sender, EventArgs e)
        {
            // Logging comes first so that errors later in start-up are written to the log. It can
            // read the log level already, because RegistrySettings exists from construction.
            SetUpLogging();
            Api = new ApiCallHandler();
            instabrandHandler = new InstabrandHandler();

            string targetServer = RegistrySettings.GetServerSettings().TargetServer.SettingValue;
            // With no saved server there is nothing to restore. Any error in restoring is logged,
            // and start-up still goes on to hook the events.
            if (!string.IsNullOrWhiteSpace(targetServer))
            {
                try
                {
                    Uri serverUri = Util.CheckAndConvertUriIfNecessary(targetServer);
                    instabrandHandler.InitInstabrandApiClient(serverUri);
                    instabrandHandler.UpdateLocalBranding(false);
                    RestoreSession(serverUri);
                }
                catch (Exception ex)
                {
                    Config.LogException(LOG, "Error restoring the last session.", ex);
                }
            }

            Application.ItemSend += Application_ItemSend;
            inspectors = Application.Inspectors;
            inspectors.NewInspector += Inspectors_NewInspector;
            // NewInspector fires only for windows opened later, so windows already open get their
            // wrappers here.
            foreach (Outlook.Inspector openInspector in inspectors)
            {
                Inspectors_NewInspector(openInspector);
            }
            // ActiveExplorer can be null when Outlook runs without a main window; then the
            // selection events are not hooked.
            explorer = Application.ActiveExplorer();
            if (explorer != null)
            {
                explorer.SelectionChange += Explorer_SelectionChange;
                explorer.AttachmentSelectionChange += Explorer_AttachmentSelectionChange;
            }
        }

        private void ThisAddIn_Shutdown(object sender, EventArgs e)
        {
            Application.ItemSend -= Application_ItemSend;
            inspectors.NewInspector -= Inspectors_NewInspector;
            if (explorer != null)
            {
                explorer.SelectionChange -= Explorer_SelectionChange;
                explorer.AttachmentSelectionChange -= Explorer_AttachmentSelectionChange;
            }
            // Iterates over a copy, since closing a wrapper can remove it from the dictionary
            // through its closed handler.
            foreach (InspectorWrapper wrapper in new List<InspectorWrapper>(inspectorWrappers.Values))
            {
                wrapper.Inspector_Close();
            }
            RegistrySettings.SaveAll();
        }

        private void SetUpLogging()
        {
            var layout = new PatternLayout("%date [%thread] %-5level %logger - %message%newline");
            var appender = new RollingFileByMaxAgeAppender
            {
                File = Config.GetLoggingFilePath(),
                AppendToFile = true,
                RollingStyle = RollingFileAppender.RollingMode.Date,
                Layout = layout
            };
            appender.ActivateOptions();
            // The add-in assembly's log4net repository is configured first, then its root level is
            // set to Debug or Info from the options.
            BasicConfigurator.Configure(LogManager.GetRepository(Assembly.GetExecutingAssembly()), appender);
            ((Hierarchy)LogManager.GetRepository(Assembly.GetExecutingAssembly())).Root.Level = Config.GetLoggingLevel();
        }

        /// <summary>
        /// Signs in again with the tokens kept from the last session (ApiCallHandler.TryToPersistOAuthTokens);
        /// tokens the server refuses are dropped by the API's error handling.
        /// </summary>
        private void RestoreSession(Uri serverUri)
        {
            UserRegistrySettings userSettings = RegistrySettings.GetUserRegistrySettings();
            // Without a saved token no API client is created, and the user stays signed out.
            if (string.IsNullOrWhiteSpace(userSettings.OAuthToken.SettingValue))
            {
                return;
            }
            Api.InitDracoonApiClient(serverUri, new Dracoon.Sdk.DracoonAuth(Config.OAUTH_CLIENT_ID, Config.OAUTH_CLIENT_SECRET, userSettings.OAuthToken.SettingValue, userSettings.OAuthRefreshToken.SettingValue));
            // The session's validity is checked before the password policies are loaded from the
            // server; the tokens are then stored again.
            Api.CheckAuthValidity("RestoreSession");
            ResetPasswordPolicies();
            Api.TryToPersistOAuthTokens();
            // Shown once Outlook's window runs, not while it starts.
            Dispatcher.CurrentDispatcher.BeginInvoke(new Action(ShowFeedbackPromptIfDue));
        }

        /// <summary>
        /// The user profile keeps the time from which feedback is asked for again.
        /// </summary>
        private void ShowFeedbackPromptIfDue()
        {
            try
            {
                Dracoon.Sdk.Model.Attribute feedbackAttribute = Api.GetUserProfileAttribute(Config.USER_PROFILE_ATTRIBUTE_FEEDBACK, "requestFeedbackAttribute");
                // The attribute holds a Unix time stamp as text. A value that does not parse shows
                // no prompt. With a due time of 1000 and a current stamp of 2000, the time stamp
                // is updated first and the dialog is then shown.
                if (long.TryParse(feedbackAttribute.Value, out long feedbackDue) && feedbackDue <= Util.GetUnixTimeStamp())
                {
                    Api.UpdateFeedbackTimestamp();
                    Util.ShowOwnerModalDialog(new WindowNPS());
                }
            }
            catch (Exception ex)
            {
                Config.LogException(LOG, "Error checking for feedback (NPS) dialog.", ex);
            }
        }

        internal void ResetPasswordPolicies()
        {
            // Replaced as a whole from three API calls: the share policies, the encryption
            // policies and the user account.
            PasswordValidator = new PasswordValidator(Api.GetPasswordSharePolicies("GetPasswordSharePolicies"), Api.GetPasswordEncryptionPolicies("GetPasswordEncryptionPolicies"), Api.GetUserAccount("GetUserAccountForPasswordPolicies"));
        }

        internal void RefreshRibbons(DracoonRibbon.RibbonRefreshTypes refreshType)
        {
            ribbon?.RefreshRibbons(refreshType);
        }

        internal int GetLanguageId()
        {
            return languageId;
        }

        /// <summary>
        /// In Exchange cached mode Outlook saves the item itself.
        /// </summary>
        internal bool HasExchangeCacheEnabled()
        {
            // Only the five cached modes count; every other mode returns false.
            switch (Application.Session.ExchangeConnectionMode)
            {
                case Outlook.OlExchangeConnectionMode.olCachedOffline:
                case Outlook.OlExchangeConnectionMode.olCachedDisconnected:
                case Outlook.OlExchangeConnectionMode.olCachedConnectedHeaders:
                case Outlook.OlExchangeConnectionMode.olCachedConnectedDrizzle:
                case Outlook.OlExchangeConnectionMode.olCachedConnectedFull:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Turns the attachments into links if the user wants, then creates the shares of all links
        /// in the item; the mail stays unsent when that fails or the user cancels.
        /// </summary>
        private void Application_ItemSend(object Item, ref bool Cancel)
        {
            try
            {
                OutlookItemContainer outlookItemContainer = new OutlookItemContainer(Item);
                // With the mail body encrypted, normal attachments must be converted or the send stopped.
                if ((RegistrySettings.GetGeneralOptions().AddInEnabled.SettingValue || RegistrySettings.GetGeneralOptions().MailBodyCryptoEnabled.SettingValue)
                    && outlookItemContainer.CheckOutlookItemHasStillNormalAttachments()
                    && RegistrySettings.GetUiSettings().ConversionInformationPopupVisible.SettingValue)
                {
                    Util.ShowOwnerModalDialog(new WindowHowTo(new UserControlHowToDisableAddIn()));
                }
                // Nothing of the add-in's to convert: the item goes out as Outlook sends it.
                if (!RegistrySettings.GetGeneralOptions().MailBodyCryptoEnabled.SettingValue && outlookItemContainer.GetItemPropertyIds().Count == 0)
                {
                    return;
                }
                // SMS is used only when both the user's option and the server allow it; the send
                // is cancelled when share creation reports failure.
                Cancel = !outlookItemContainer.StartDracoonShareCreation(RegistrySettings.GetGeneralOptions().SmsEnabled.SettingValue && RegistrySettings.GetServerSettings().SmsEnabled.SettingValue);
            }
            catch (Exception ex)
            {
                Config.LogException(LOG, "Error creating the shares on sending.", ex);
                // Any exception keeps the mail unsent.
                Cancel = true;
            }
        }

        private void Inspectors_NewInspector(Outlook.Inspector inspector)
        {
            object item = inspector.CurrentItem;
            // Only mail and appointment items get a wrapper; other windows are not tracked.
            InspectorWrapper wrapper = item is Outlook.MailItem ? new MailItemWrapper(inspector)
                : item is Outlook.AppointmentItem ? new AppointmentItemWrapper(inspector) : (InspectorWrapper)null;
            if (wrapper != null)
            {
                wrapper.ClosedEventHandler += id => inspectorWrappers.Remove(id);
                // Dictionary.Add throws if the id is already present.
                inspectorWrappers.Add(wrapper.Id, wrapper);
            }
        }

        private void Explorer_SelectionChange()
        {
            // A new selection starts the ribbon's retries for the attachment selection afresh.
            if (ribbon != null)
            {
                ribbon.loopDetectionForExplorerAttachmentSelection = 0;
            }
            RefreshRibbons(DracoonRibbon.RibbonRefreshTypes.UploadAllAttachmentsRefresh);
        }

        private void Explorer_AttachmentSelectionChange()
        {
            // Asks the ribbon to refresh the controls for the selected attachments.
            RefreshRibbons(DracoonRibbon.RibbonRefreshTypes.TabSetAttachmentsRefresh);
        }
    }
}
