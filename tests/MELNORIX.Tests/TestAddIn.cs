/*
 * Starts the add-in a single time per test process and hands every test the same started state.
 * Start points the server store at a fresh temporary folder, writes branding settings there and
 * clears the add-in's registry keys. It then stores an earlier session's server, tokens and login
 * name in the registry. Next it drives the add-in through Initialize, the ribbon request,
 * RibbonLoaded and FinishInitialization in that order, and records the connection status right
 * after.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Dracoon.Sdk;
using MELNORIX.Classes;
using MELNORIX.Classes.Communication;
using MELNORIX.Classes.OaiConfiguration;
using MELNORIX.Ui.Ribbon;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook.StandIn;
using Microsoft.Office.Tools.Outlook;
using Microsoft.VisualStudio.Tools.Applications.Runtime;
using Microsoft.Win32;
using Xunit;

// The add-in, the registry and the login state are shared by the whole process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MELNORIX.Tests
{
    /// <summary>
    /// Starts the add-in once, as Outlook does, on the stand-in Outlook and against a fresh server
    /// store, with the tokens of an earlier session in the registry.
    /// </summary>
    internal static class TestAddIn
    {
        internal const string Server = "https://server.test";
        /// <summary>
        /// The random Guid gives each test run its own folder, so files from earlier runs are never
        /// seen.
        /// </summary>
        internal static readonly string ServerDir = Path.Combine(Path.GetTempPath(), "melnorix-tests-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Lazy runs Start only on the first Get, even from several threads; if Start throws, every
        /// later Get rethrows that same exception.
        /// </summary>
        private static readonly Lazy<TestAddIn.Started> started = new Lazy<Started>(Start);

        internal class Started
        {
            internal OutlookApplication Outlook;
            internal DracoonRibbon Ribbon;
            internal RecordingRibbonUI RibbonUI;
            /// <summary>
            /// Copied from the static field right after start, so later tests that change it cannot
            /// alter this value.
            /// </summary>
            internal ApiCallHandler.ConnectionStatus StatusAfterStart;
            internal string AccessToken;
        }

        internal class RecordingRibbonUI : IRibbonUI
        {
            /// <summary>
            /// Records calls in order, with "*" standing for a whole-ribbon invalidation and a
            /// control ID otherwise.
            /// </summary>
            internal readonly List<string> Invalidated = new List<string>();
            public void Invalidate() => Invalidated.Add("*");
            public void InvalidateControl(string ControlID) => Invalidated.Add(ControlID);
        }

        internal static Started Get() => started.Value;

        /// <summary>Writes the server administrator's settings of the test server.</summary>
        internal static void WriteServerSettings(string json)
        {
            // CreateDirectory does nothing when the folder exists, so tests may call this
            // repeatedly; each call overwrites the file.
            Directory.CreateDirectory(Path.Combine(ServerDir, "server.test"));
            File.WriteAllText(Path.Combine(ServerDir, "server.test", "settings.json"), json);
        }

        private static Started Start()
        {
            Environment.SetEnvironmentVariable("MELNORIX_SERVER_DIR", ServerDir);
            WriteServerSettings("{ \"Branding\": { \"ProductName\": \"Acme Share\", \"MainColor\": \"#FF102030\" } }");
            // The false argument makes a missing key, as on a first run, not an error.
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\DRACOON for Outlook", false);
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\Policies\DRACOON for Outlook", false);

            // An earlier session signed in and kept its tokens.
            var earlierSession = new DracoonClient(new Uri(Server), new DracoonAuth(Config.OAUTH_CLIENT_ID, Config.OAUTH_CLIENT_SECRET, "earlier-code"));
            earlierSession.Account.ValidateTokenValidity();
            var settings = new RegistrySettingHandler();
            settings.GetServerSettings().TargetServer.SettingValue = Server;
            settings.GetServerSettings().Save();
            settings.GetUserRegistrySettings().OAuthToken.SettingValue = earlierSession.Auth.AccessToken;
            settings.GetUserRegistrySettings().OAuthRefreshToken.SettingValue = earlierSession.Auth.RefreshToken;
            settings.GetUserRegistrySettings().UserLoginName.SettingValue = "demo";
            settings.GetUserRegistrySettings().Save();

            var result = new Started { Outlook = new OutlookApplication(), RibbonUI = new RecordingRibbonUI(), AccessToken = earlierSession.Auth.AccessToken };
            IEntryPoint addIn = new ThisAddIn(new Factory(), new HostServices(result.Outlook));
            addIn.Initialize();
            // The cast throws InvalidCastException if the returned service is not a DracoonRibbon,
            // which fails every test using Get.
            result.Ribbon = (DracoonRibbon)addIn.RequestService(typeof(IRibbonExtensibility).GUID);
            // Passing the recording ribbon lets tests check which controls the add-in invalidates.
            result.Ribbon.RibbonLoaded(result.RibbonUI);
            addIn.FinishInitialization();
            result.StatusAfterStart = ApiCallHandler.connectionStatus;
            return result;
        }

        private class HostServices : IServiceProvider
        {
            private readonly OutlookApplication outlook;

            internal HostServices(OutlookApplication outlook)
            {
                this.outlook = outlook;
            }

            /// <summary>
            /// Returns the same Outlook object whatever type is asked for.
            /// </summary>
            public object GetService(Type serviceType) => outlook;
        }
    }
}
