/*
 * Starts FeedbackService inside the test process on a free local port, then checks that
 * ThirdPartyApiHandler sends both a feedback rating and an NPS rating to it. Each of them must
 * arrive as one JSON line in a file. A module initializer puts the service address into
 * MELNORIX_FEEDBACK_URI before any test code runs. The test then polls, first until the port
 * accepts connections and then until the file holds two lines.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Threading;
using MELNORIX.Classes.Communication;
using Newtonsoft.Json.Linq;
using Xunit;

namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// Declared here so the compiler finds
    /// System.Runtime.CompilerServices.ModuleInitializerAttribute, which it matches by full name,
    /// when the target framework does not provide it.
    /// </summary>
    internal sealed class ModuleInitializerAttribute : Attribute { }
}

namespace MELNORIX.Tests
{
    public class FeedbackTests
    {
        /// <summary>Points the add-in at a feedback service on this machine before any test reads Config.</summary>
        [ModuleInitializer]
        internal static void PointAtLocalFeedbackService()
        {
            // Port 0 lets the system pick a free port. The listener is stopped again right after
            // reading the port, so the feedback service can bind it later.
            var port = new TcpListener(IPAddress.Loopback, 0);
            port.Start();
            Environment.SetEnvironmentVariable("MELNORIX_FEEDBACK_URI", "http://127.0.0.1:" + ((IPEndPoint)port.LocalEndpoint).Port + "/");
            port.Stop();
        }

        /// <summary>
        /// Runs the handler's continuations where they are posted and drops what they throw: Mono's
        /// Dispatcher.Invoke, which hands the result to the window, is not implemented.
        /// </summary>
        private class ContinuationContext : SynchronizationContext
        {
            /// <summary>
            /// Runs each posted callback at once on the posting thread, so both sends have finished
            /// their continuations before the context is reset.
            /// </summary>
            public override void Post(SendOrPostCallback callback, object state)
            {
                try { callback(state); } catch (NotImplementedException) { }
            }
        }

        [Fact]
        public void FeedbackAndPromptRatingsReachTheFeedbackService()
        {
            TestAddIn.Get();
            string address = Environment.GetEnvironmentVariable("MELNORIX_FEEDBACK_URI");
            string file = Path.Combine(TestAddIn.ServerDir, "feedback.jsonl");
            // A background thread does not keep the test process alive after the run.
            new Thread(() => FeedbackService.Program.Main(new[] { address, file })) { IsBackground = true }.Start();
            // Polls up to 100 times, 50 ms apart, so it waits about 5 seconds at most for the
            // service to accept connections.
            for (int i = 0; i < 100 && !Listening(new Uri(address)); i++) Thread.Sleep(50);

            SynchronizationContext.SetSynchronizationContext(new ContinuationContext());
            try
            {
                // As WindowUserFeedback and WindowNPS call them after a login.
                string name = Globals.ThisAddIn.RegistrySettings.GetUserRegistrySettings().UserLoginName.SettingValue;
                // The rating is 4 and the result callback ignores what it gets. The second send
                // below uses rating 9.
                new ThirdPartyApiHandler().SendUserFeedback(4, "works well", name, result => { }, Dispatcher.CurrentDispatcher);
                new ThirdPartyApiHandler().SendNPS(9, "would recommend", name, result => { }, Dispatcher.CurrentDispatcher);
            }
            finally
            {
                // Clears the context so later tests on this thread do not run their continuations
                // through ContinuationContext.
                SynchronizationContext.SetSynchronizationContext(null);
            }
            // Waits up to about 5 seconds for both requests to be written as lines in the file.
            for (int i = 0; i < 100 && (!File.Exists(file) || File.ReadAllLines(file).Length < 2); i++) Thread.Sleep(50);

            // Sorting by rating puts 4 (feedback) before 9 (NPS), whatever order the two lines
            // arrived in.
            var kept = File.ReadAllLines(file).Select(line => JObject.Parse(line)["params"]).OrderBy(p => (int)p["rating"]).ToList();
            Assert.Equal(new[] { "melnorix-feedback", "melnorix-nps" }, kept.Select(p => (string)p["api_key"]));
            Assert.Equal(new[] { "works well", "would recommend" }, kept.Select(p => (string)p["comment"]));
        }

        private static bool Listening(Uri address)
        {
            try
            {
                // A connection that succeeds proves the port is listening, and the client is
                // closed right away.
                using (new TcpClient(address.Host, address.Port)) return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }
    }
}
