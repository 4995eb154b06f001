/*
 * Fetches branding from a server through an SDK client and stores it in registry-backed settings
 * and two logo files. InitInstabrandApiClient must run first, because UpdateLocalBranding does
 * nothing while the client is null. Every SDK call goes through ExecuteCall, which looks up a
 * method by name with reflection and runs it either on the calling thread or on a worker thread
 * whose result is handed back to the caller's dispatcher. Data flows from the branding info,
 * through HandleBrandingInfo, to the full branding, and then to HandleBranding, which writes the
 * settings, saves the logos and refreshes the ribbons.
 */
using Dracoon.Instabrand;
using System;
using System.Windows.Threading;
using MELNORIX.Classes.Utils;
using System.Threading.Tasks;
using System.Reflection;
using System.Net;
using Dracoon.Instabrand.Model;
using System.IO;

namespace MELNORIX.Classes.Communication
{
    class InstabrandHandler
    {
        #region SDK INVOKING

        /// <summary>
        /// Stays null until InitInstabrandApiClient succeeds, and InvalidateInstabrandApiClient
        /// sets it back to null.
        /// </summary>
        internal InstabrandClient instabrandClient;

        /// <summary>
        /// ServicePointManager.SecurityProtocol is process-wide, so this setting reaches every
        /// ServicePointManager-based connection in the add-in, not only SDK calls.
        /// </summary>
        public InstabrandHandler()
        {
            // prepare available TLS protocols
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls |
                                                   SecurityProtocolType.Tls11 |
                                                   SecurityProtocolType.Tls12;
        }

        internal void InitInstabrandApiClient(Uri serverAddress)
        {
            // The normalized URI replaces the parameter, so the client is built from the converted
            // address.
            serverAddress = Util.CheckAndConvertUriIfNecessary(serverAddress.ToString());

            // The system proxy gets the current user's default network credentials so that proxies
            // which require authentication can pass requests through.
            var proxy = WebRequest.GetSystemWebProxy();
            proxy.Credentials = CredentialCache.DefaultNetworkCredentials;

            var config = new InstabrandHttpConfig(false, 15000, 15000, proxy, Util.GenerateUserAgent());

            try
            {
                instabrandClient = new InstabrandClient(serverAddress, new InstabrandLogger(), config);
            }
            catch (ArgumentException e)
            {
                // The exception is logged and not rethrown, and the field keeps whatever value it
                // held before.
                Config.LogException(LOG, "Error initializing instabrand sdk client.", e);
            }
        }

        internal void InvalidateInstabrandApiClient()
        {
            instabrandClient = null;
        }

        /// <summary>
        /// The caller's dispatcher is captured here so that an async callback runs back on this
        /// thread. With a callback, the method returns null at once. Without one, it blocks and
        /// returns the invoked method's result, or null when that method threw.
        /// </summary>
        public dynamic ExecuteCall(string tag, dynamic classInstance, string methodName, Action<dynamic> asyncCallback, Type[] paramTypes, params object[] args)
        {
            Dispatcher currentDispatcher = Dispatcher.CurrentDispatcher;

            if (asyncCallback != null)
            {
                ExecuteCallAsync(tag, currentDispatcher, classInstance, methodName, asyncCallback, paramTypes, args);
                return null;
            }

            return ExecuteCallSync(tag, classInstance, methodName, paramTypes, args);
        }

        /// <summary>
        /// Because this is async void, the caller cannot await it. The only way a result comes back
        /// is the callback, which is queued through the captured dispatcher.
        /// </summary>
        public async void ExecuteCallAsync(string tag, Dispatcher dispatcher, dynamic classInstance, string methodName, Action<dynamic> callback, Type[] paramTypes, params object[] args)
        {
            dynamic result = await Task.Run(() =>
            {
                try
                {
                    // GetMethod needs the name and the exact parameter types, so an empty Type
                    // array selects the parameterless overload.
                    var methodInfo = (classInstance.GetType()).GetMethod(methodName, paramTypes);
                    return methodInfo.Invoke(classInstance, args);
                }
                catch (TargetInvocationException e)
                {
                    string message = "NA";
                    if (e.InnerException != null)
                    {
                        message = e.InnerException.Message;
                    }
                    // Exceptions thrown inside the invoked method arrive wrapped in
                    // TargetInvocationException, so the inner exception's message is the one
                    // logged.
                    Config.LogException(LOG, message, e.InnerException);
                    return null;
                }
            });

            // returns null for void, which will stay in async background until a server timeout occurs, make sure it returns a dummy variable.
            if (result == null)
            {
                // The callbacks in this class cast with "as", so this "void" string becomes null
                // there and is ignored.
                result = "void";
            }

            // Dispatcher.Invoke is synchronous, so this method finishes only after the callback
            // has run on the dispatcher thread.
            dispatcher.Invoke(new DelegateAsyncCallback(callback), result);
        }

        /// <summary>
        /// Does the same reflection lookup and error handling as the async path, but on the calling
        /// thread.
        /// </summary>
        public dynamic ExecuteCallSync(string tag, dynamic classInstance, string methodName, Type[] paramTypes, params object[] args)
        {
            try
            {
                var methodInfo = (classInstance.GetType()).GetMethod(methodName, paramTypes);
                return methodInfo.Invoke(classInstance, args);
            }
            catch (TargetInvocationException e)
            {
                string message = "NA";
                if (e.InnerException != null)
                {
                    message = e.InnerException.Message;
                }
                Config.LogException(LOG, message, e.InnerException);
                return null;
            }
        }

        /// <summary>
        /// Wraps the Action so Dispatcher.Invoke, which takes a Delegate plus arguments, can pass
        /// the result through.
        /// </summary>
        public delegate void DelegateAsyncCallback(dynamic result);

        #endregion

        /// <summary>
        /// Returns true only on the synchronous path when the branding was saved. The async path
        /// always returns false and delivers its outcome later through the callbacks.
        /// </summary>
        internal bool UpdateLocalBranding(bool asyncMode)
        {
            LOG.Debug("Checking branding for updates.");

            bool result = false;

            if (instabrandClient != null)
            {
                if(asyncMode)
                {
                    ExecuteCall("CheckBrandingInfoAsync", instabrandClient.Public, "GetBrandingInfo", new Action<dynamic>(this.GetBrandingInfoCallback), new Type[] { }, new object[] {});
                }
                else
                {
                    // The dynamic result converts to BrandingInfo, and it is null when the call
                    // failed.
                    BrandingInfo serverBrandingInfo = ExecuteCall("CheckBrandingInfo", instabrandClient.Public, "GetBrandingInfo", null, new Type[] { }, new object[] { });
                    result = HandleBrandingInfo(serverBrandingInfo, false);
                }

                // The check time is stamped and saved whenever a client exists. This happens even
                // in async mode before the call completes, and even if the call failed.
                Globals.ThisAddIn.RegistrySettings.GetInstabrandSettings().LastCheckedForUpdates.SettingValue = DateTime.Now;
                Globals.ThisAddIn.RegistrySettings.GetInstabrandSettings().Save();
            }
            else
            {
                LOG.Debug("Branding sdk client is null and therefore the update cannot be done.");
            }

            return result;
        }

        private bool HandleBrandingInfo(BrandingInfo brandingInfo, bool asyncMode)
        {
            LOG.Debug("Checking received branding info.");

            if (brandingInfo == null)
            {
                return false;
            }

            if (asyncMode)
            {
                // The full branding is downloaded only in three cases: the stored target server
                // differs from the client's scheme, host and port; the server reports a newer
                // change time; or an update is forced.
                if (Globals.ThisAddIn.RegistrySettings.GetServerSettings().TargetServer.SettingValue != instabrandClient.ServerUri.GetLeftPart(UriPartial.Authority) ||
                    brandingInfo.ChangedAt > Globals.ThisAddIn.RegistrySettings.GetInstabrandSettings().LastChanged.SettingValue ||
                    Globals.ThisAddIn.RegistrySettings.GetInstabrandSettings().ForceBrandingUpdate.SettingValue)
                {
                    ExecuteCall("LoadBranding", instabrandClient.Public, "GetBranding", new Action<dynamic>(this.GetBrandingCallback), new Type[] { }, new object[] {});
                }
            }
            else
            {
                // The synchronous path skips that check and always downloads. LastChanged set here
                // is saved by UpdateLocalBranding even when HandleBranding then fails.
                Branding branding = ExecuteCall("LoadBranding", instabrandClient.Public, "GetBranding", null, new Type[] { }, new object[] { });
                Globals.ThisAddIn.RegistrySettings.GetInstabrandSettings().LastChanged.SettingValue = brandingInfo.ChangedAt;
                return HandleBranding(branding);
            }

            // Reached only in async mode, where any download finishes later in
            // GetBrandingCallback.
            return false;
        }

        private bool HandleBranding(Branding branding)
        {
            if (branding == null)
            {
                return false;
            }

            try
            {
                // These assignments change the settings only in memory. If an image download
                // throws, the Save below is skipped.
                Globals.ThisAddIn.RegistrySettings.GetInstabrandSettings().ForceBrandingUpdate.SettingValue = false;
                Globals.ThisAddIn.RegistrySettings.GetInstabrandSettings().MainColor.SettingValue = branding.Colors.GetColorByType(BrandingColor.BrandingColorType.MAIN, BrandingColor.BrandingColorDetailType.COLOR);
                Globals.ThisAddIn.RegistrySettings.GetInstabrandSettings().ProductName.SettingValue = branding.ProductName;
                Globals.ThisAddIn.RegistrySettings.GetInstabrandSettings().SupportUrl.SettingValue = branding.SupportUrl;
                Globals.ThisAddIn.RegistrySettings.GetInstabrandSettings().ImprintUrl.SettingValue = branding.ImprintUrl;
                Globals.ThisAddIn.RegistrySettings.GetInstabrandSettings().PrivacyUrl.SettingValue = branding.PrivacyUrl;
                Globals.ThisAddIn.RegistrySettings.GetInstabrandSettings().LastChanged.SettingValue = branding.ChangedAt;

                if(!Directory.Exists(Config.INSTABRAND_PATH))
                {
                    Directory.CreateDirectory(Config.INSTABRAND_PATH);
                }

                // Both logos go to fixed file names, so each successful update overwrites the
                // previous files.
                branding.Images.DownloadImageByType(BrandingImage.BrandingImageType.INGREDIENT_LOGO, BrandingImage.BrandingImageSize.MEDIUM).Image.Save(Path.Combine(Config.INSTABRAND_PATH, "IngredientLogo_Medium.png"));
                branding.Images.DownloadImageByType(BrandingImage.BrandingImageType.SQUARED_LOGO, BrandingImage.BrandingImageSize.MEDIUM).Image.Save(Path.Combine(Config.INSTABRAND_PATH, "SquaredLogo_Medium.png"));

                Globals.ThisAddIn.RegistrySettings.GetInstabrandSettings().Save();

                // A full refresh lets the ribbons pick up the new color, name and logos.
                Globals.ThisAddIn.RefreshRibbons(MELNORIX.Ui.Ribbon.DracoonRibbon.RibbonRefreshTypes.FULL);

                return true;
            }
            catch(Exception e)
            {
                // Any failure, including a download or file write, is logged and reported as
                // false.
                Config.LogException(LOG, "Error on saving branding values", e);
                return false;
            }
        }

        private void GetBrandingInfoCallback(dynamic result)
        {
            // The cast filters out both the "void" placeholder and failed calls.
            var brandingInfo = result as BrandingInfo;

            if (brandingInfo != null)
            {
                HandleBrandingInfo(brandingInfo, true);
            }
        }

        private void GetBrandingCallback(dynamic result)
        {
            // HandleBranding's boolean result is dropped here, because failures are already logged
            // inside it.
            var branding = result as Branding;

            if (branding != null)
            {
                HandleBranding(branding);
            }
        }

        #region logging

        /// <summary>
        /// The logger is named after this class.
        /// </summary>
        private static readonly log4net.ILog LOG = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        #endregion
    }
}
