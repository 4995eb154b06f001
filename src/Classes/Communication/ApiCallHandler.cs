using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Threading;
using MELNORIX.Classes.Exceptions;
using MELNORIX.Classes.Utils;
using MELNORIX.Properties;
using MELNORIX.Ui;
using MELNORIX.Ui.Ribbon;
using MELNORIX.Ui.WindowControls;
using log4net;
using Dracoon.Sdk;
using Dracoon.Sdk.Error;
using Dracoon.Sdk.Filter;
using Attribute = Dracoon.Sdk.Model.Attribute;
using System.Net;
using Dracoon.Sdk.Model;
using Dracoon.Sdk.Sort;
using System.IO;
using System.Drawing;
using Svg;
using System.Threading.Tasks;

namespace MELNORIX.Classes.Communication
{
    internal class ApiCallHandler
    {
        private static readonly log4net.ILog LOG = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private DracoonClient dracoonClient;
        internal static ConnectionStatus connectionStatus = ConnectionStatus.NotLoggedIn;
        public enum ConnectionStatus
        {
            NotLoggedIn,
            LoggedIn,
            NetworkConnectionLost,
            LoginFailed
        }
        /// <summary>
        /// Delegate for async callbacks returning nothing.
        /// </summary>
        /// <param name="result">The result of the API call, can be errors or other API return objects.</param>
        public delegate void DelegateAsyncCallback(Object result);

        /// <summary>
        /// Delegate for async callbacks returning nothing.
        /// </summary>
        /// <param name="result">The result of the API call, can be errors or other API return objects.</param>
        /// <param name="secondParam">Further parameter to return to callback instead of returning the result of an API call.</param>
        public delegate void DelegateAsyncMultiCallback(Object result, Object secondParam);
        public ApiCallHandler()
        {
            // Set process-wide on every construction, this forces TLS 1.2 for all later HTTP
            // traffic of the add-in, not only SDK calls.
            System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
        }
        #region Basic API call wrapper methods: ExecuteCallSync(), ExecuteCallAsync()

        /// <summary>
        /// Initializes the Dracoon API client.
        /// </summary>
        /// <param name="serverAddress">The Uri of the Dracoon server.</param>
        /// <param name="dracoonAuth">If available, already existing auth to start client.</param>
        internal void InitDracoonApiClient(Uri serverAddress, DracoonAuth dracoonAuth = null)
        {
            // Uses the system proxy with the logged-on Windows user's credentials so
            // authenticating corporate proxies work without a prompt.
            IWebProxy systemProxy = WebRequest.GetSystemWebProxy();
            systemProxy.Credentials = CredentialCache.DefaultNetworkCredentials;
            // Timeouts of 15000 ms for connect and read; 2048 is passed as the SDK's further
            // config value.
            var httpConfig = new DracoonHttpConfig(false, 15000, 15000, systemProxy, Util.GenerateUserAgent(), 2048);
            try
            {
                // The SDK throws ArgumentException for an unusable server URI; it is shown to the
                // user as an invalid server address.
                dracoonClient = new DracoonClient(serverAddress, dracoonAuth, null, new ApiLogger(), httpConfig);
            }
            catch (ArgumentException e)
            {
                throw new DracoonAddInException("Error initializing dracoon sdk client.",
                    Strings.ApiError_InvalidServerAddress, e, AddInExceptionCauses.Unknown );
            }
        }
        /// <summary>
        /// (Re-)Initializes the Dracoon API client with current agent string.
        /// </summary>
        internal void ReInitDracoonApiClient(string postUserAgent = "")
        {
            IWebProxy systemProxy = WebRequest.GetSystemWebProxy();
            systemProxy.Credentials = CredentialCache.DefaultNetworkCredentials;
            var httpConfig = new DracoonHttpConfig(false, 15000, 15000, systemProxy, Util.GenerateUserAgent() + postUserAgent, 2048);
            try
            {
                // Rebuilds the client with the same server, auth and encryption password and only
                // a new user agent; this throws NullReferenceException when no client exists.
                dracoonClient = new DracoonClient(dracoonClient.ServerUri, dracoonClient.Auth, dracoonClient.EncryptionPassword, new ApiLogger(), httpConfig);
            }
            catch (ArgumentException e)
            {
                throw new DracoonAddInException("Error initializing dracoon sdk client.",
                    Strings.ApiError_InvalidServerAddress, e, AddInExceptionCauses.Unknown);
            }
        }
        /// <summary>
        /// Invalidates the API client and removes authorization data to set API not connected.
        /// </summary>
        internal void InvalidateDracoonApiClient()
        {
            // Drops the client entirely; every API method dereferences dracoonClient and fails
            // until InitDracoonApiClient runs again.
            dracoonClient = null;
            connectionStatus = ConnectionStatus.NotLoggedIn;
        }
        /// <summary>
        /// Sets user's personal decryption password to API client.
        /// Note: Password is already checked before, no need to check again here.
        /// </summary>
        /// <param name="decryptionPassword">The decryption password.</param>
        internal void SetUserPersonalDecryptionPassword(string decryptionPassword)
        {
            // Ignored when no client exists, so a password set before login is not kept.
            if (dracoonClient != null)
            {
                dracoonClient.EncryptionPassword = decryptionPassword;
            }
        }

        /// <summary>
        /// Refreshes the login status because of a possibly occurred API error.
        /// </summary>
        /// <param name="occurredError">An occurred exception or null if no error occurred</param>
        internal void RefreshLoginStatus(Exception occurredError = null)
        {
            // With no error, the status only ever moves to LoggedIn and never downgrades; a null
            // client or missing auth leaves the current status unchanged.
            if (occurredError == null)
            {
                // Check by API client and AuthToken null state
                if (dracoonClient != null && dracoonClient.Auth != null)
                {
                    connectionStatus = ConnectionStatus.LoggedIn;
                }
            }
            else
            {
                DracoonApiException apiException = occurredError as DracoonApiException;
                // DRACOON API error occurred
                if (apiException != null)
                {
                    // Any auth error drops the client and the saved tokens, so the next start
                    // cannot retry with tokens the server already refused.
                    if (apiException.ErrorCode.IsAuthError())
                    {

                        // State is cleared before the dialog is shown, so the login window opened
                        // from the dialog starts without the old client.
                        SetLogoutUserState();
                        // Specific messages for auth errors
                        if(apiException.ErrorCode.Code == DracoonApiCode.AUTH_USER_EXPIRED.Code ||
                            apiException.ErrorCode.Code == DracoonApiCode.AUTH_USER_LOCKED.Code ||
                            apiException.ErrorCode.Code == DracoonApiCode.AUTH_USER_TEMPORARY_LOCKED.Code)
                        {
                            // Only expired, locked and temporarily locked accounts get a dialog;
                            // other auth errors change state silently.
                            ShowUserInfoDialog(true, apiException.ErrorCode.Text);
                        }
                    }
                    else if (apiException.ErrorCode.Code == DracoonApiCode.PRECONDITION_MUST_ACCEPT_EULA.Code ||
                     apiException.ErrorCode.Code == DracoonApiCode.PRECONDITION_MUST_CHANGE_PASSWORD.Code ||
                     apiException.ErrorCode.Code == DracoonApiCode.PRECONDITION_MUST_CHANGE_USER_NAME.Code)
                    {
                        SetLogoutUserState();
                        ShowUserInfoDialog(true, apiException.ErrorCode.Text);
                    }
                }
                else if (occurredError is DracoonNetIOException)
                {
                    // Other exception types leave the status unchanged; only the ribbon refresh
                    // below still runs.
                    connectionStatus = ConnectionStatus.NetworkConnectionLost;
                }
            }

            // Refresh login ribbon
            Globals.ThisAddIn.RefreshRibbons(DracoonRibbon.RibbonRefreshTypes.LoginRefresh);
        }
        /// <summary>
        /// Calls API attribute update for latest user feedback timestamp.
        /// </summary
        /// <param name="initial">If collected on initial time (set to true) or after period time (set to false).</param>
        internal void UpdateFeedbackTimestamp(bool initial = false)
        {
            // Default feedback period
            int feedbackTimeInSeconds = Config.USER_FEEDBACK_PERIOD;

            // Check if we have to set a shorter feedback period because of an initial setup
            if (initial)
            {
                // The initial setup uses a shorter delay so the first feedback prompt comes sooner
                // than the regular period.
                feedbackTimeInSeconds = Config.USER_FEEDBACK_INITIAL_DELAY;
            }
            // Goes through the add-in's shared handler instance rather than this one, so the
            // shared instance's client is the one used.
            ApiCallHandler apiCallHandler = Globals.ThisAddIn.Api;
            apiCallHandler.UpdateUserProfileAttributes(new List<Attribute>()
            {
                new Attribute
                {
                    Key = Config.USER_PROFILE_ATTRIBUTE_FEEDBACK,
                    // Overwrite existing attribute time with current time + feedback period
                    Value = Util.GetUnixTimeStamp(feedbackTimeInSeconds).ToString()
                }
            },"updateFeedbackAttribute", null);
        }
        /// <summary>
        /// Gets the URI of the connected server or null on not connected.
        /// </summary>
        /// <returns>Server URI or null on not connnected</returns>
        public Uri GetConnectedUri()
        {
            // Returns null once the client has been invalidated or dropped after an auth error.
            if (dracoonClient != null && dracoonClient.ServerUri != null)
            {
                return dracoonClient.ServerUri;
            }
            return null;
        }
        /// <summary>
        /// Sets the state of the login to not logged in.
        /// </summary>
        private void SetLogoutUserState()
        {
            // Sets LoginFailed rather than NotLoggedIn so the ribbon can show that a login was
            // rejected, unlike a plain logout.
            connectionStatus = ConnectionStatus.LoginFailed;
            dracoonClient = null;
            DeleteLocalOAuthTokens();
        }
        /// <summary>
        /// Shows a MessageBox to inform the user about a login error.
        /// </summary>
        /// <param name="redirectLogin">Redirect user to login window?</param>
        /// <param name="message">The message to show</param>
        private void ShowUserInfoDialog(bool redirectLogin, string message)
        {
            MessageBoxResult result = Util.ShowMessageBox(message, "Login error", MessageBoxImage.Warning);
            // Redirects only when the user confirms with OK; closing the box any other way keeps
            // the user logged out without a login prompt.
            if (redirectLogin && result == MessageBoxResult.OK)
            {
                try
                {
                    // The login window runs on its own STA thread, which WPF needs for windows;
                    // Join blocks the caller until the dialog closes.
                    var t = new System.Threading.Thread(() => Util.ShowOwnerModalDialog(new WindowOAuthLogin(new Uri(Globals.ThisAddIn.RegistrySettings.GetServerSettings().TargetServer.SettingValue), Globals.ThisAddIn.RegistrySettings.GetServerSettings().TargetServerVersion.SettingValue), null)
            );
                    t.SetApartmentState(System.Threading.ApartmentState.STA);
                    t.Start();
                    t.Join();
                }
                catch (Exception exc)
                {
                    Config.LogException(LOG, "Error on showing login view on account action forward.", exc);
                }
            }
        }
        /// <summary>
        /// Persists OAuth tokens (access and refresh token) to user's registry to enable a re-login with refresh token next time without full login.
        /// </summary>
        internal void TryToPersistOAuthTokens()
        {
            try
            {
                // Throws when the client or its auth is null; the empty catch then leaves the
                // stored tokens as they were.
                Globals.ThisAddIn.RegistrySettings.GetUserRegistrySettings().OAuthToken.SettingValue = dracoonClient.Auth.AccessToken;
                Globals.ThisAddIn.RegistrySettings.GetUserRegistrySettings().OAuthRefreshToken.SettingValue = dracoonClient.Auth.RefreshToken;
                Globals.ThisAddIn.RegistrySettings.GetUserRegistrySettings().Save();
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Overwrites both stored tokens with empty strings and saves, so the next start needs a
        /// full login.
        /// </summary>
        internal void DeleteLocalOAuthTokens()
        {
            Globals.ThisAddIn.RegistrySettings.GetUserRegistrySettings().OAuthToken.SettingValue = "";
            Globals.ThisAddIn.RegistrySettings.GetUserRegistrySettings().OAuthRefreshToken.SettingValue = "";
            Globals.ThisAddIn.RegistrySettings.GetUserRegistrySettings().Save();
        }

        /// <summary>
        /// Wrapper for all DracoonAPI calls to handle and refresh state and got API errors.
        /// </summary>
        /// <param name="tag">Tag of used for messages and logging</param>
        /// <param name="classInstance">DracoonAPI class instance</param>
        /// <param name="methodName">Method name to be called</param>
        ///  <param name="asyncCallback">Async callback to be called, null for synchronous call</param>
        /// <param name="paramTypes">Parameter types of used method</param>
        /// <param name="args">Call arguments used in method call</param>
        /// <returns></returns>
        public dynamic ExecuteCall(string tag, dynamic classInstance, string methodName, Action<object> asyncCallback, Type[] paramTypes, params object[] args)
        {


            // Captured here on the calling thread, before any await, so the async path can return
            // its result to the thread that started the call (normally the UI thread).
            Dispatcher callerDispatcher = Dispatcher.CurrentDispatcher;

            // A non-null callback selects the background path, which returns null at once; the
            // real result only reaches the callback.
            if (asyncCallback != null)
            {
                ExecuteCallAsync(tag, callerDispatcher, classInstance, methodName, asyncCallback, paramTypes, args);
                return null;
            }
            else
            {
                return ExecuteCallSync(tag, classInstance, methodName, paramTypes, args);
            }
        }

        /// <summary>
        /// Wrapper for all DracoonAPI calls to handle and refresh state and got API errors for asynchornous calls within dispatcher.
        /// </summary>
        /// <param name="tag">Tag of used for messages and logging</param>
        /// <param name="dispatcher">Dispatcher within async call will be processed.</param>
        /// <param name="classInstance">DracoonAPI class instance</param>
        /// <param name="methodName">Method name to be called</param>
        ///  <param name="callback">Async callback to be called</param>
        /// <param name="paramTypes">Parameter types of used method</param>
        /// <param name="args">Call arguments used in method call</param>
        public async void ExecuteCallAsync(string tag, Dispatcher dispatcher, dynamic classInstance, string methodName, Action<object> callback, Type[] paramTypes, params object[] args)
        {

            // The call runs on a pool thread; a DracoonApiException or other SDK error surfaces
            // wrapped in TargetInvocationException because of MethodInfo.Invoke, so it is mapped
            // into a DracoonAddInException and handed to the callback as the result instead of
            // being thrown. Callers must type-check the result object.
            var result = await Task.Run(() =>
            {
                try
                {
                    // The method is resolved by name and exact parameter types, so paramTypes must
                    // match the SDK signature exactly, including nullable types such as long?
                    // versus long; a mismatch gives a null MethodInfo and the Invoke call then
                    // fails outside the TargetInvocationException handler.
                    MethodInfo m = classInstance.GetType().GetMethod(methodName, paramTypes);
                    var retVal = m.Invoke(classInstance, args);
                    // Runs only after a successful call, which may flip the status to LoggedIn
                    // once the client holds an auth object.
                    RefreshLoginStatus();
                    return retVal;
                }
                catch (TargetInvocationException e)
                {
                    // Refresh state and return mapped errors
                    return ErrorMapper(tag, e);
                }
            });
            // A void SDK method yields null from Invoke; the string "void" is passed instead so
            // callbacks can tell a successful void call from a missing result.
            if(result == null)
            {
                result = "void";
            }
            // Invoke blocks this continuation until the callback has run on the dispatcher
            // captured by the caller, so UI controls can be touched inside the callback.
            dispatcher.Invoke(new DelegateAsyncCallback(callback), result);
        }

        /// <summary>
        /// Wrapper for all DracoonAPI calls to handle and refresh state and got API errors for CryptoAPI synchornous calls.
        /// </summary>
        /// <param name="tag">Tag of used for messages and logging</param>
        /// <param name="classInstance">DracoonAPI/CryptoAPI class instance</param>
        /// <param name="methodName">Method name to be called</param>
        /// <param name="paramTypes">Parameter types of used method</param>
        /// <param name="args">Call arguments used in method call</param>
        /// <returns>There returned object of the called method.</returns>
        public dynamic ExecuteCallSync(string tag, dynamic classInstance, string methodName, Type[] paramTypes, params object[] args)
        {
            try
            {
                // Same exact-signature lookup as the async path; a wrong name or type list is not
                // mapped by ErrorMapper.
                MethodInfo m = classInstance.GetType().GetMethod(methodName, paramTypes);

                var retVal = m.Invoke(classInstance, args);
                RefreshLoginStatus();
                return retVal;
            }
            catch (TargetInvocationException e)
            {
                // Only exceptions thrown inside the invoked SDK method arrive as
                // TargetInvocationException; they are rethrown as DracoonAddInException so callers
                // handle a single exception type.
                throw ErrorMapper(tag, e);
            }
        }

        /// <summary>
        /// Maps API errors to DracoonAddInException exceptions.
        /// </summary>
        /// <param name="tag">Tag/Message of error occurrence</param>
        /// <param name="invocationException">Generated invocation exception by the occurred error</param>
        /// <returns>DracoonAddInException with mapped API error.</returns>
        private DracoonAddInException ErrorMapper(string tag, TargetInvocationException invocationException)
        {
            // Current culture may not match the culture used for resource strings.
            // The ProgressStatusPanel uses new thread, this is required for that.
            System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(Globals.ThisAddIn.GetLanguageId());

            // Checked first so auth and precondition errors update the login state before a
            // message is built; the tag is passed twice because localized messages may place it at
            // either format slot.
            if (invocationException.InnerException is DracoonApiException apiException)
            {
                RefreshLoginStatus(apiException);

                // Insecure-password errors get their own cause so callers can react to password
                // validation separately from other SDK failures.
                if (apiException.ErrorCode.Code == DracoonApiCode.VALIDATION_PASSWORT_NOT_SECURE.Code)
                {
                    return new DracoonAddInException(apiException.Message, string.Format(GetLocalizedApiErrorMessage(apiException.ErrorCode), tag, tag), apiException, AddInExceptionCauses.PasswordValidation);
                }
                return new DracoonAddInException(apiException.Message, string.Format(GetLocalizedApiErrorMessage(apiException.ErrorCode), tag, tag), apiException, AddInExceptionCauses.DracoonSDKException);

            }
            if (invocationException.InnerException is DracoonCryptoException cryptoException)
            {
                Config.LogException(LOG, "API-Call DracoonCryptoException occurred for tag '" + tag + "'.", invocationException.InnerException);
                return new DracoonAddInException(cryptoException.Message, GetLocalizedCryptoErrorMessage(cryptoException.ErrorCode), cryptoException, AddInExceptionCauses.DracoonSDKException);
            }
            if (invocationException.InnerException is DracoonFileIOException fileIoException)
            {
                Config.LogException(LOG, "API-Call DracoonFileIOException occurred for tag '" + tag + "'.", invocationException.InnerException);
                return new DracoonAddInException(fileIoException.Message, Strings.FileIOError_Standard, fileIoException, AddInExceptionCauses.DracoonSDKException);
            }

            // Network errors also mark the connection as lost. Only a WebException inner cause
            // yields a specific message; any other inner cause falls through to the generic
            // unknown-error mapping below.
            if (invocationException.InnerException is DracoonNetIOException netIoException)
            {
                Config.LogException(LOG, "API-Call DracoonNetIOException occurred for tag '" + tag + "'.", invocationException.InnerException);
                RefreshLoginStatus(netIoException);


                WebException webException = netIoException.InnerException as WebException;

                if (webException != null)
                {
                    // DNS failures for the server or the proxy are reported as a wrong server
                    // address; every other web status is reported as server not reachable.
                    if (webException.Status == WebExceptionStatus.NameResolutionFailure || webException.Status == WebExceptionStatus.ProxyNameResolutionFailure)
                    {
                        return new DracoonAddInException(netIoException.Message, Strings.ApiError_InvalidServerAddress, netIoException, AddInExceptionCauses.DracoonSDKException);
                    }
                    else
                    {
                        return new DracoonAddInException(netIoException.Message, Strings.ApiError_ServerNotReachable, netIoException, AddInExceptionCauses.DracoonSDKException);
                    }

                }
            }

            Config.LogException(LOG, "API-Call error occurred for tag '" + tag + "'.", invocationException.InnerException);

            // Fallback text used when no inner exception is attached, so the formatted message
            // never holds an empty cause.
            string message = "NA";
            if (invocationException.InnerException != null)
            {
                message = invocationException.InnerException.Message;
            }
            return new DracoonAddInException(message, string.Format(Strings.AddInError_Unknown, message), invocationException.InnerException,
                AddInExceptionCauses.DracoonSDKException);
        }
        /// <summary>
        /// Gets the localized error message of any API error. 
        /// If no local message is defined it returns the original API error message.
        /// </summary>
        /// <param name="dracoonApiCode">The API error object to fetch localized error message.</param>
        /// <returns>The localized error message</returns>
        public static string GetLocalizedApiErrorMessage(DracoonApiCode dracoonApiCode)
        {
            // The generic text with the server's own error text and code is the default; a
            // resource named "ApiError_" plus the numeric code, e.g. "ApiError_-10100" for code
            // -10100, overrides it when present and not empty.
            string message = string.Format(Strings.ApiError_Unknown, dracoonApiCode.Text, dracoonApiCode.Code);
            try
            {
                // A missing resource returns null rather than throwing, so the default message
                // stays in place; the catch only guards against lookup failures.
                string localizedMessage = Strings.ResourceManager.GetString("ApiError_" + dracoonApiCode.Code);
                if (!string.IsNullOrEmpty(localizedMessage))
                {
                    message = localizedMessage;
                }
            }
            catch
            {
                // GetString does not exist.
            }

            return message;
        }
        /// <summary>
        /// Gets the localized error message of any crypto API error. 
        /// If no local message is defined it returns the original API error message.
        /// </summary>
        /// <param name="dracoonCryptoCode">The crypto API error object to fetch localized error message.</param>
        /// <returns>The localized error message</returns>
        private string GetLocalizedCryptoErrorMessage(DracoonCryptoCode dracoonCryptoCode)
        {
            // Same lookup scheme as the API errors, using the "CryptoError_" prefix plus the
            // crypto error code.
            string message = string.Format(Strings.CryptoError_Unknown, dracoonCryptoCode.Text, dracoonCryptoCode.Code);
            try
            {
                string localizedMessage = Strings.ResourceManager.GetString("CryptoError_" + dracoonCryptoCode.Code);
                if (!string.IsNullOrEmpty(localizedMessage))
                {
                    message = localizedMessage;
                }
            }
            catch
            {
                // GetString does not exist.
            }

            return message;
        }
        #endregion
        #region DracoonAPI ApiShares
        /// <summary>
        /// Gets list of all available DownloadShares.
        /// </summary>
        /// <param name="tag">Tag that will be written into log.</param>
        /// <param name="offset">Optional offset used for paging.</param>
        /// <param name="limit">Optional limit (values from 1 to 100 are allowed) that defines page size.</param>
        /// <param name="filter">Optional filter to pass method-specific filter criteria.</param>
        /// <param name="sort">Optional sort to pass method-specific sort criteria.</param>
        /// <param name="callback">Optional callback to perform asynchronous API call.</param>
        /// <returns>DownloadSharesList>Downloadshares | null</returns>
        public DownloadShareList GetDownloadShares(string tag, long? offset = null, long? limit = null, GetDownloadSharesFilter filter = null, SharesSort sort = null, Action<Object> callback = null)
        {
            // Execute API call
            return ExecuteCall(tag, dracoonClient.Shares, "GetDownloadShares", callback, new Type[4] { typeof(long?), typeof(long?), typeof(GetDownloadSharesFilter), typeof(SharesSort) }, offset, limit, filter, sort);
        }

        /// <summary>
        /// Gets list of all available UploadShares.
        /// </summary>
        /// <param name="tag">Tag that will be written into log.</param>
        /// <param name="offset">Optional offset used for paging.</param>
        /// <param name="limit">Optional limit (values from 1 to 100 are allowed) that defines page size.</param>
        /// <param name="filter">Optional filter to pass method-specific filter criteria.</param>
        /// <param name="sort">Optional sort to pass method-specific sort criteria.</param>
        /// <param name="callback">Optional callback to perform asynchronous API call.</param>
        /// <returns>UploadShareList>UploadShare | null</returns>
        public UploadShareList GetUploadShares(string tag, long? offset = null, long? limit = null, GetUploadSharesFilter filter = null, SharesSort sort = null, Action<Object> callback = null)
        {
            // Execute API call
            return ExecuteCall(tag, dracoonClient.Shares, "GetUploadShares", callback, new Type[4] { typeof(long?), typeof(long?), typeof(GetUploadSharesFilter), typeof(SharesSort) }, offset, limit, filter, sort);
        }

        /// <summary>
        /// Create download share.
        /// </summary>
        /// <param name="tag">Tag that will be written into log.</param>
        /// <param name="request">Required create share request.</param>
        /// <param name="callback">Optional callback to perform asynchronous API call.</param>
        /// <returns>DownloadShare | null</returns>
        public DownloadShare CreateDownloadShare(string tag, CreateDownloadShareRequest request, Action<Object> callback = null)
        {
            // Execute API call
            return ExecuteCall(tag, dracoonClient.Shares, "CreateDownloadShare", callback, new Type[1] { typeof(CreateDownloadShareRequest) }, request);
        }

        /// <summary>
        /// Create upload share.
        /// </summary>
        /// <param name="tag">Tag that will be written into log.</param>
        /// <param name="request">Required create upload share request.</param>
        /// <param name="callback">Optional callback to perform asynchronous API call.</param>
        /// <returns>UploadShare | null</returns>
        public UploadShare CreateUploadShare(string tag, CreateUploadShareRequest request, Action<Object> callback = null)
        {
            // Execute API call
            return ExecuteCall(tag, dracoonClient.Shares, "CreateUploadShare", callback, new Type[1] { typeof(CreateUploadShareRequest) }, request);
        }

        /// <summary>
        /// Deletes a download share.
        /// </summary>
        /// <param name="tag">Tag that will be written into log.</param>
        /// <param name="shareId">The id of the node to be deleted.</param>
        /// <param name="callback">Optional callback to perform asynchronous API call.</param>
        public void DeleteDownloadShare(string tag, long shareId, Action<Object> callback = null)
        {
            // Execute API call
            ExecuteCall(tag, dracoonClient.Shares, "DeleteDownloadShare", callback, new Type[1] { typeof(long) }, shareId);
        }

        /// <summary>
        /// Deletes a upload share.
        /// </summary>
        /// <param name="tag">Tag that will be written into log.</param>
        /// <param name="shareId">The id of the node to be deleted.</param>
        /// <param name="callback">Optional callback to perform asynchronous API call.</param>
        public void DeleteUploadShare(string tag, long shareId, Action<Object> callback = null)
        {
            // Execute API call
            ExecuteCall(tag, dracoonClient.Shares, "DeleteUploadShare", callback, new Type[1] { typeof(long) }, shareId);
        }
        #endregion

        #region DracoonAPI ApiNodes (Files/Folders/Rooms)
        /// <summary>
        /// Gets all subnodes in tree structure for a given node id.
        /// </summary>
        /// <param name="tag">Tag that will be written into log.</param>
        /// <param name="parentId">The id of the parent node.</param>
        /// <param name="offset">Optional offset used for paging.</param>
        /// <param name="limit">Optional limit (values from 0 to 100 are allowed) that defines page size.
        /// Pass 0 (zero) to get all nodes and ignore paging.</param>
        /// <param name="filter">Optional filter to pass method-specific filter criteria.</param>
        ///<param name="callback">Optional callback to perform asynchronous API call.</param>
        /// <returns>NodeList</returns>
        public NodeList GetNodes(string tag, long parentId, long? offset = null, long? limit = null, GetNodesFilter filter = null,
            Action<Object> callback = null)
        {
            // Execute API call
            return ExecuteCall(tag, dracoonClient.Nodes, "GetNodes", callback, new Type[4] { typeof(long), typeof(long?), typeof(long?), typeof(GetNodesFilter)}, parentId, offset, limit, filter);
        }

        /// <summary>
        /// Gets all sub nodes in tree structure for the given node id asynchornously for use in TreeView.
        /// </summary>
        /// <param name="tag">Tag that will be written into log.</param>
        /// <param name="parentId">The id of the parent node.</param>
        /// <param name="callback">Callback to perform asynchronous API call.</param>
        /// <param name="visualParent">TreeViewItem to add child elements to.</param>
        /// <param name="offset">Optional offset used for paging.</param>
        /// <param name="limit">Optional limit (values from 0 to 100 are allowed) that defines page size.
        /// Pass 0 (zero) to get all nodes and ignore paging.</param>
        /// <param name="filter">Optional filter to pass method-specific filter criteria.</param>
        public async void GetNodesForTreeView(string tag, long parentId, Action<Object, Object> callback,
            Object visualParent, long? offset = null, long? limit = null, GetNodesFilter filter = null)
        {
            // Captured before the await so the callback and the visual parent are handed back on
            // the calling thread.
            var callerDispatcher = Dispatcher.CurrentDispatcher;

            var resultList = await Task.Run<object>(() =>
            {
                try
                {
                    // Calls the SDK directly, not through reflection, so SDK errors arrive
                    // unwrapped and fall into the general catch; they are returned raw without
                    // mapping or a login status refresh.
                    NodeList result = dracoonClient.Nodes.GetNodes(parentId, offset, limit, filter);
                    RefreshLoginStatus();
                    return result;
                }
                catch (TargetInvocationException e)
                {
                    // Refresh state and return mapped errors
                    return ErrorMapper(tag, e);
                }
                catch (Exception generalException)
                {
                    Config.LogException(LOG, "Error on get nodes for tree view.", generalException);
                    return generalException;
                }
            });
            // Uses the same "void" marker as ExecuteCallAsync, although GetNodes is expected to
            // return a list.
            if (resultList == null)
            {
                resultList = "void";
            }
            // The visual parent is passed back unchanged so the callback knows which tree item to
            // fill.
            callerDispatcher.Invoke(new DelegateAsyncMultiCallback(callback), resultList, visualParent);
        }

        /// <summary>
        /// Gets a single node by a given node id.
        /// </summary>
        /// <param name="tag">Tag that will be written into log.</param>
        /// <param name="nodeId">The node id.</param>
        /// <param name="callback">Optional callback to perform asynchronous API call.</param>
        /// <returns>Node</returns>
        public Node GetNode(string tag, long nodeId, Action<Object> callback = null)
        {
            // Execute API call
            return ExecuteCall(tag, dracoonClient.Nodes, "GetNode", callback, new Type[1] { typeof(long)}, nodeId);
        }

        /// <summary>
        /// Upload a encrypted file. Before upload the desired file will be encrypted and uploaded.
        /// </summary>
        /// <param name="tag">Tag that will be written into log.</param>
        /// <param name="request">Required upload request that contains necessary parameters for file upload.</param>
        /// <param name="fileInput">Upload input stream.</param>
        /// <param name="fileSize">Upload file size, set to -1 to send chunked file size.</param>
        /// <param name="uploadCallback">Optional callback that will send status back of this upload.</param>
        /// <param name="callback">Optional callback to perform asynchronous API call.</param>
        /// <returns>Node | null</returns>
        public Node UploadFile(string tag, FileUploadRequest request, Stream fileInput, long fileSize = -1, IFileUploadCallback uploadCallback = null, Action<Object> callback = null)
        {
            // Execute API call
            return ExecuteCall(tag, dracoonClient.Nodes, "UploadFile", callback, new Type[5] { typeof(string), typeof(FileUploadRequest), typeof(Stream), typeof(long), typeof(IFileUploadCallback) }, tag, request, fileInput, fileSize, uploadCallback);
        }

        /// <summary>
        /// Generates the missing file keys for downloading files within the given folder node.
        /// </summary>
        /// <param name="tag">Tag of operation.</param>
        /// <param name="nodeId">Folder node id to be checked for missing file keys.</param>
        /// <param name="callback">Callback of operation, specify null to execute synchronously.</param>
        public void GenerateMissingFileKeys(string tag, long nodeId, Action<Object> callback = null)
        {
            // Execute API call
            ExecuteCall(tag, dracoonClient.Nodes, "GenerateMissingFileKeys", callback, new Type[2] { typeof(long?), typeof(int)},
                nodeId, Int32.MaxValue);
        }

        /// <summary>
        /// Search from a given node id in all subnodes by a given search criteria.
        /// </summary>
        /// <param name="limit">Optional limit (values from 0 to 100 are allowed) that defines page size. Pass 0 (zero) to get all nodes and ignore paging.</param>
        /// <param name="parentId">The id of the parent node.</param>
        /// <param name="offset">Optional offset used for paging.</param>
        /// <param name="searchString">Pattern to match with the name of a searched node.</param>
        /// <param name="filter">Optional filter to pass method-specific filter criteria.</param>
        /// <param name="sort">Optional sort to pass method-specific sort criteria.</param>
        /// <param name="callback">Optional callback to perform asynchronous API call.</param>
        /// <param name="tag">Tag that will be written into log.</param>
        /// <returns>NodeList</returns>
        public NodeList SearchNodes(string tag, long parentId = 0, long offset = 0, long limit = 500, string searchString = "*", SearchNodesFilter filter = null, SearchNodesSort sort = null, Action<Object> callback = null)
        {
            // Execute API call
            return ExecuteCall(tag, dracoonClient.Nodes, "SearchNodes", callback, new Type[6] { typeof(string), typeof(long), typeof(long), typeof(long), typeof(SearchNodesFilter), typeof(SearchNodesSort) }, searchString, parentId, offset, limit, filter, sort);

        }

        /// <summary>
        /// Create a new folder node.
        /// </summary>
        /// <param name="tag">Tag that will be written into log.</param>
        /// <param name="request">Required create folder request.</param>
        /// <param name="callback">Optional callback to perform asynchronous API call.</param>
        /// <returns>Node | null</returns>
        public Node CreateFolder(string tag, CreateFolderRequest request, Action<Object> callback = null)
        {
            // Execute API call
            return ExecuteCall(tag, dracoonClient.Nodes, "CreateFolder", callback, new Type[1] { typeof(CreateFolderRequest) }, request);
        }

        /// <summary>
        /// Create a new room node.
        /// </summary>
        /// <param name="tag">Tag that will be written into log.</param>
        /// <param name="request">Required create room request.</param>
        /// <param name="callback">Optional callback to perform asynchronous API call.</param>
        /// <returns>Node | null</returns>
        public Node CreateRoom(string tag, CreateRoomRequest request, Action<Object> callback = null)
        {
            // Execute API call
            return ExecuteCall(tag, dracoonClient.Nodes, "CreateRoom", callback, new Type[1] { typeof(CreateRoomRequest) }, request);
        }
        #endregion

        #region DracoonAPI-Account
        /// <summary>
        /// Check connection and auth token validity.
        /// </summary>
        /// <param name="tag">Tag that will be written into log.</param>
        /// <param name="callback">Optional callback to perform asynchronous API call.</param>
        public void CheckAuthValidity(string tag, Action<Object> callback = null)
        {
            // Execute API call
            ExecuteCall(tag, dracoonClient.Account, "ValidateTokenValidity", callback, new Type[0] { });
        }

        /// <summary>
        /// Gets the user account.
        /// </summary>
        /// <param name="tag">Tag that will be written into log.</param>
        /// <param name="callback">Optional callback to perform asynchronous API call.</param>
        public UserAccount GetUserAccount(string tag, Action<Object> callback = null)
        {
            // Execute API call
            return ExecuteCall(tag, dracoonClient.Account, "GetUserAccount", callback, new Type[0] { });
        }

        /// <summary>
        /// Check the current user keypair by using the decryption password.
        /// </summary>
        /// <param name="tag">Tag that will be written into log.</param>
        /// <param name="algorithm">The user ay encryption types to be checked, only algo version 5.0 is supported!.</param>
        /// <param name="callback">Optional callback to perform asynchronous API call.</param>
        public bool CheckUserKeyPair(string tag, UserKeyPairAlgorithm algorithm, Action<Object> callback = null)
        {
            // Execute API call
            return ExecuteCall(tag, dracoonClient.Account, "CheckUserKeyPairPassword", callback, new Type[1] { typeof(UserKeyPairAlgorithm) }, algorithm);
        }

        /// <summary>
        /// Gets the account avatar info.
        /// </summary>
        /// <param name="tag">Tag that will be written into log.</param>
        /// <param name="callback">Optional callback to perform asynchronous API call.</param>
        public AvatarInfo GetAccountAvatarInfo(string tag, Action<Object> callback = null)
        {
            // Execute API call
            return ExecuteCall(tag, dracoonClient.Account, "GetAvatarInfo", callback, new Type[0] { });
        }

        /// <summary>
        /// Gets the account avatar image.
        /// </summary>
        /// <param name="tag">Tag that will be written into log.</param>
        /// <param name="callback">Optional callback to perform asynchronous API call.</param>
        public System.Drawing.Image GetAccountAvatar(string tag, Action<Object> callback = null)
        {
            // Execute API call
            return ExecuteCall(tag, dracoonClient.Account, "GetAvatar", callback, new Type[0] { });
        }
        /// <summary>
        /// Gets a user profile attribute entry.
        /// /// </summary>
        /// <param name="attributeKey">The attribute key to fetch value.</param>
        /// <param name="tag">Tag that will be written into API log.</param>
        /// <param name="callback">Optional callback to perform asynchronous API call.</param>
        /// <returns>User attribute or null on error.</returns>
        public Attribute GetUserProfileAttribute(string attributeKey, string tag, Action<object> callback = null)
        {
            // The result is cast from dynamic to the declared return type; an async call returns
            // null.
            return ExecuteCall(tag, dracoonClient.Account, "GetUserProfileAttribute", callback, new Type[1] { typeof(string) }, attributeKey);
        }
        /// <summary>
        /// Update User Profile Attributes.
        /// </summary>
        /// <param name="attributes">List of new/update attributes.</param>
        /// <param name="tag">Tag that will be written into API log.</param>
        /// <param name="callback">Optional callback to perform asynchronous API call.</param>
        public void UpdateUserProfileAttributes( List<Attribute> attributes, string tag, Action<object> callback = null)
        {
            // Existing attributes with the same key are replaced by the SDK call named here.
            ExecuteCall(tag, dracoonClient.Account, "AddOrUpdateUserProfileAttributes", callback, new Type[1] { typeof(List<Attribute>) }, attributes);
        }
        /// <summary>
        /// Gets the user key pair algorithms that are supported by given API version.
        /// </summary>
        /// <param name="tag"></param>
        /// <param name="callback"></param>
        /// <returns>List of supported key algorithms.</returns>
        public List<UserKeyPairAlgorithm> GetUserKeyPairAlgorithms(string tag, Action<object> callback = null)
        {
            // Returns null when run asynchronously; the list then arrives through the callback.
            return ExecuteCall(tag, dracoonClient.Account, "GetUserKeyPairAlgorithms", callback, new Type[0] { });
        }
        #endregion

        #region DracoonAPI-Server
        /// <summary>
        /// Gets the version of the server.
        /// </summary>
        /// <param name="tag">Tag that will be written into log.</param>
        /// <param name="callback">Optional callback to perform asynchronous API call.</param>
        public string GetServerVersion(string tag, Action<Object> callback = null)
        {
            // Execute API call
            return ExecuteCall(tag, dracoonClient.Server, "GetVersion", callback, new Type[0] { });
        }

        /// <summary>
        /// Gets the server general server config.
        /// </summary>
        /// <param name="tag">Tag that will be written into log.</param>
        /// <param name="callback">Optional callback to perform asynchronous API call.</param>
        public ServerGeneralSettings GetGeneralConfig(string tag, Action<Object> callback = null)
        {
            // Execute API call
            return ExecuteCall(tag, dracoonClient.Server.ServerSettings, "GetGeneral", callback, new Type[0] { });
        }

        /// <summary>
        /// Gets the server server settings infrastructure.
        /// </summary>
        /// <param name="tag">Tag that will be written into log.</param>
        /// <param name="callback">Optional callback to perform asynchronous API call.</param>
        public ServerInfrastructureSettings GetInfrastructureConfig(string tag, Action<Object> callback = null)
        {
            // Execute API call
            return ExecuteCall(tag, dracoonClient.Server.ServerSettings, "GetInfrastructure", callback, new Type[0] { });
        }
        /// <summary>
        /// Gets the server server settings defaults.
        /// </summary>
        /// <param name="tag">Tag that will be written into log.</param>
        /// <param name="callback">Optional callback to perform asynchronous API call.</param>
        public ServerDefaultSettings GetDefaultsConfig(string tag, Action<Object> callback = null)
        {
            // Execute API call
            return ExecuteCall(tag, dracoonClient.Server.ServerSettings, "GetDefault", callback, new Type[0] { });
        }

        /// <summary>
        /// Get share password policies.
        /// </summary>
        /// <param name="tag">Tag that will be written into log.</param>
        /// <param name="callback">Optional callback to perform asynchronous API call.</param>
        public PasswordSharePolicies GetPasswordSharePolicies(string tag, Action<Object> callback = null)
        {
            // Execute API call
            return ExecuteCall(tag, dracoonClient.Server.ServerPolicies, "GetSharesPasswordPolicies", callback, new Type[0] { });
        }
        /// <summary>
        /// Get encryption password policies.
        /// </summary>
        /// <param name="tag">Tag that will be written into log.</param>
        /// <param name="callback">Optional callback to perform asynchronous API call.</param>
        public PasswordEncryptionPolicies GetPasswordEncryptionPolicies(string tag, Action<Object> callback = null)
        {
            // Execute API call
            return ExecuteCall(tag, dracoonClient.Server.ServerPolicies, "GetEncryptionPasswordPolicies", callback, new Type[0] { });
        }
        #endregion
    }
}
