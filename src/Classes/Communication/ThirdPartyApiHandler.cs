using MELNORIX.Classes.Utils;
using log4net;
using log4net.Repository.Hierarchy;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using System;
using System.Drawing;
using System.Net;
using System.Net.Security;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Windows.Threading;
using File = System.IO.File;

namespace MELNORIX.Classes.Communication
{
    /// <summary>
    /// Sends rating feedback to the feedback service and reports each result back on the caller's
    /// dispatcher thread.
    /// </summary>
    class ThirdPartyApiHandler
    {
        private static readonly ILog LOG = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Setting the protocol here changes ServicePointManager for the whole process, so every
        /// later HTTP call in the add-in also uses these TLS versions.
        /// </summary>
        public ThirdPartyApiHandler()
        {
            //this needs to be set because of TLS1.0 will not work on distributors
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
        }

        /// <summary>
        /// Executes any request asyncron and hands even on success or failure just the result to the callback on the calling thread.
        /// </summary>
        /// <param name="uri">the api endpoint without any route elements</param>
        /// <param name="request">the complete rest request</param>
        /// <param name="dispatcher">the dispatcher of the calling thread to let the callback being executed on the parent thread</param>
        /// <param name="asyncCallback">the callback method that gets the response, the error or "void"</param>
        public async void ExecuteRequestAsync(String uri, IRestRequest request, Dispatcher dispatcher, Action<Object> asyncCallback)
        {
            // The blocking Execute runs on a pool thread, so the calling UI thread stays
            // responsive while the request is in flight.
            dynamic executionResult = await Task.Run<dynamic>(() =>
            {
                try
                {
                    IRestResponse result = new RestClient(uri)
                    {
                        UserAgent = Util.GenerateUserAgent(),
                        Proxy = WebRequest.GetSystemWebProxy(),
                    }.Execute(request);
                    // An unsuccessful response is turned into an exception, so the callback gets
                    // either the response or an Exception, never a failed response.
                    if (!result.IsSuccessful)
                    {
                        // ErrorException can be null for an HTTP error status; throwing null then
                        // raises a NullReferenceException, which the catch below returns instead.
                        throw result.ErrorException;
                    }
                    return result;
                }
                catch (Exception ex)
                {
                    // Errors are returned, not rethrown: an async void method has no caller that
                    // could observe a thrown exception.
                    return ex;
                }
            });
            // we do not want any further data - simply say that we are done
            if (executionResult == null)
            {
                // A null result becomes the string "void", so the callback never receives null.
                executionResult = "void";
            }
            // everything is done now return to the calling thread and execute the callback method
            dispatcher.Invoke(new ApiCallHandler.DelegateAsyncCallback(asyncCallback), executionResult);
        }

        /// <summary>
        /// Posts a rating and comment as an RPC call, using the NPS API key.
        /// </summary>
        public void SendNPS(int rating, string comment, string userName, Action<Object> asyncCallback, Dispatcher dispatcher)
        {
            // build the unique user hash
            var userHash = Util.CreateSHA256(Config.USER_ANALYTIC_SALT + Globals.ThisAddIn.Api.GetConnectedUri().Host + userName);

            // build the model
            System.Drawing.Rectangle screen = Screen.PrimaryScreen.Bounds;
            // The user is sent only as a salted SHA-256 of salt, server host and user name, so the
            // same user on another server gets a different hash.
            var model = new UsersnapModel()
            {
                Type = "rpc",
                Method = "submit_feedback",
                Params = new UsersnapParamsModel()
                {
                    ApiKey = Config.USERSNAP_APIKEY,
                    Comment = comment,
                    RatingScore = rating,
                    UserHash = userHash,
                    ClientInformation = new UsersnapParamsClientModel()
                    {
                        URL = Globals.ThisAddIn.Api.GetConnectedUri().AbsoluteUri,
                        ScreenWidth = screen.Width,
                        ScreenHeight = screen.Height
                    }
                }
            };
            // build the request
            IRestRequest req = new RestRequest(RestSharp.Method.POST);
            // The whole model goes as the raw JSON request body, not as form fields.
            req.AddParameter("application/json", JsonConvert.SerializeObject(model), ParameterType.RequestBody);
            this.ExecuteRequestAsync(Config.USERSNAP_URI, req, dispatcher, asyncCallback);
        }
        /// <summary>
        /// Same as SendNPS but uses the user feedback API key; both post to the same endpoint.
        /// </summary>
        public void SendUserFeedback(int rating, string comment, string userName, Action<Object> asyncCallback, Dispatcher dispatcher)
        {
            // build the unique user hash
            var userHash = Util.CreateSHA256(Config.USER_ANALYTIC_SALT + Globals.ThisAddIn.Api.GetConnectedUri().Host + userName);

            // build the model
            System.Drawing.Rectangle screen = Screen.PrimaryScreen.Bounds;
            var model = new UsersnapModel()
            {
                Type = "rpc",
                Method = "submit_feedback",
                Params = new UsersnapParamsModel()
                {
                    ApiKey = Config.USERFEEDBACK_APIKEY,
                    Comment = comment,
                    RatingScore = rating,
                    UserHash = userHash,
                    ClientInformation = new UsersnapParamsClientModel()
                    {
                        URL = Globals.ThisAddIn.Api.GetConnectedUri().AbsoluteUri,
                        ScreenWidth = screen.Width,
                        ScreenHeight = screen.Height
                    }
                }
            };
            // build the request
            IRestRequest req = new RestRequest(RestSharp.Method.POST);
            req.AddParameter("application/json", JsonConvert.SerializeObject(model), ParameterType.RequestBody);
            // The endpoint is the same as SendNPS; only the API key tells the two kinds of
            // feedback apart.
            this.ExecuteRequestAsync(Config.USERSNAP_URI, req, dispatcher, asyncCallback);
        }
    }
}
