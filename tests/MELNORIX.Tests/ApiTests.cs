/*
 * Exercises the add-in's ApiCallHandler against the server at TestAddIn.Server, with one xUnit
 * test for each server feature: sign-in and token storage, folders and uploads, download and
 * upload shares, home rooms, upload-target checks, rejected tokens and branding. All tests share
 * the add-in singleton in Globals.ThisAddIn, its registry settings and the static
 * ApiCallHandler.connectionStatus. Tests that change that status set it back to LoggedIn in a
 * finally block. Most calls pass "test" as their first argument and create their nodes in the
 * user's home room. A fresh Guid goes into folder and share names so that names stay unique on a
 * server that keeps earlier runs.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Dracoon.Sdk;
using Dracoon.Sdk.Error;
using Dracoon.Sdk.Filter;
using Dracoon.Sdk.Model;
using MELNORIX.Classes;
using MELNORIX.Classes.Communication;
using MELNORIX.Classes.Exceptions;
using MELNORIX.Classes.OutlookHandling;
using MELNORIX.Classes.Utils;
using Xunit;

namespace MELNORIX.Tests
{
    /// <summary>The server calls as the windows make them, through the add-in's ApiCallHandler.</summary>
    public class ApiTests
    {
        /// <summary>
        /// The add-in's own handler, read from Globals.ThisAddIn, so these tests use the same
        /// client and session as the add-in.
        /// </summary>
        private readonly ApiCallHandler api;
        /// <summary>
        /// The id of the signed-in user's home room, which is the parent of the uploads, folders
        /// and shares created below.
        /// </summary>
        private readonly long homeRoomId;

        /// <summary>
        /// xUnit builds a new instance for every test, so this runs before each one, and
        /// TestAddIn.Get is called before Globals.ThisAddIn is read.
        /// </summary>
        public ApiTests()
        {
            TestAddIn.Get();
            api = Globals.ThisAddIn.Api;
            // HomeRoomId is nullable, so .Value throws InvalidOperationException for an account
            // without a home room, and every test then fails while it is being constructed.
            homeRoomId = api.GetUserAccount("test").HomeRoomId.Value;
        }

        /// <summary>
        /// Uploads the UTF-8 text "content of " plus the name under parentId and returns the node
        /// that UploadFile gives back. The AutoRename strategy lets a second upload with the same
        /// name succeed under a new name.
        /// </summary>
        private Node Upload(long parentId, string name)
        {
            using (var content = new MemoryStream(Encoding.UTF8.GetBytes("content of " + name)))
            {
                // The length passed is the byte count of the stream, and the stream is disposed as
                // soon as UploadFile returns.
                return api.UploadFile("test", new FileUploadRequest(parentId, name, null, ResolutionStrategy.AutoRename, null, null), content, content.Length);
            }
        }

        [Fact]
        public void SignInWithAnAuthorizationCodeKeepsTheTokensForTheNextStart()
        {
            // The login window's browser is sent here and completes the sign-in on the callback path.
            Uri callback = OAuthHelper.CreateAuthorizationUrl(new Uri(TestAddIn.Server), Config.OAUTH_CLIENT_ID, "state-1", Environment.MachineName);
            // The authorization URL built for the server is expected to be the callback URL, with
            // its path and state query readable by OAuthHelper.
            Assert.Equal("/oauth/callback", callback.AbsolutePath);
            Assert.Equal("state-1", OAuthHelper.ExtractAuthorizationStateFromUri(callback));
            // The client is built from the client id and secret and the authorization code taken
            // from that same callback URI, which replaces the session that the add-in restored at
            // start.
            api.InitDracoonApiClient(new Uri(TestAddIn.Server), new DracoonAuth(Config.OAUTH_CLIENT_ID, Config.OAUTH_CLIENT_SECRET, OAuthHelper.ExtractAuthorizationCodeFromUri(callback)));

            UserAccount account = api.GetUserAccount("test");
            // Called after GetUserAccount has already used the new client. The assertions below
            // then read the token back from the user registry settings.
            api.TryToPersistOAuthTokens();

            Assert.Equal("demo", account.UserName);
            string storedToken = Globals.ThisAddIn.RegistrySettings.GetUserRegistrySettings().OAuthToken.SettingValue;
            Assert.False(string.IsNullOrEmpty(storedToken));
            // The stored token must differ from TestAddIn's AccessToken, so a token left over from
            // the add-in's start does not pass this check.
            Assert.NotEqual(TestAddIn.Get().AccessToken, storedToken);
            Assert.Equal(ApiCallHandler.ConnectionStatus.LoggedIn, ApiCallHandler.connectionStatus);
        }

        [Fact]
        public void FolderUploadListAndSearchWorkOnTheServer()
        {
            Node folder = api.CreateFolder("test", new CreateFolderRequest(homeRoomId, "Project " + Guid.NewGuid().ToString("N"), null));
            Upload(folder.Id, "report.pdf");
            // This second upload uses the same name in the same folder.
            Node renamed = Upload(folder.Id, "report.pdf");

            // AutoRename puts " (1)" before the extension, so "report.pdf" becomes "report
            // (1).pdf".
            Assert.Equal("report (1).pdf", renamed.Name);
            NodeList files = api.GetNodes("test", folder.Id, null, null, null);
            // The listing is expected to hold exactly these two names in this order, with the
            // renamed file first.
            Assert.Equal(new[] { "report (1).pdf", "report.pdf" }, files.Items.Select(n => n.Name));

            var filter = new SearchNodesFilter();
            // Matches nodes that are folders or rooms, so the two uploaded files cannot appear
            // among the search hits.
            filter.AddNodeTypeFilter(SearchNodesFilter.Type.EqualTo(NodeType.Folder).Or().EqualTo(NodeType.Room).Build());
            NodeList containers = api.SearchNodes("test", homeRoomId, 0, 0, folder.Name, filter);
            // The Guid makes the folder name unique, so exactly one hit is expected, and it must
            // be the folder created above.
            Assert.Equal(folder.Id, Assert.Single(containers.Items).Id);
        }

        [Fact]
        public void DownloadSharesAreCreatedListedAndDeleted()
        {
            Node file = Upload(homeRoomId, "shared.txt");
            // Setting an AccessPassword is what makes the share report IsProtected as true.
            DownloadShare share = api.CreateDownloadShare("test", new CreateDownloadShareRequest(file.Id) { AccessPassword = "secret" });
            var filter = new GetDownloadSharesFilter();
            // Restricts the listing to shares of the signed-in user, whose id comes from a fresh
            // GetUserAccount call.
            filter.AddUserIdFilter(UserIdFilterExtension.EqualTo(GetDownloadSharesFilter.UserId, api.GetUserAccount("test").Id).Build());

            Assert.True(share.IsProtected);
            Assert.False(string.IsNullOrEmpty(share.AccessKey));
            Assert.Contains(api.GetDownloadShares("test", 0, 50, filter).Items, s => s.AccessKey == share.AccessKey);

            api.DeleteDownloadShare("test", share.ShareId);
            // After deletion, the same filtered listing must no longer hold the share id.
            Assert.DoesNotContain(api.GetDownloadShares("test", 0, 50, filter).Items, s => s.ShareId == share.ShareId);
        }

        [Fact]
        public void UploadSharesAreCreatedListedAndDeleted()
        {
            // The unique name makes the Contains filter below match only this share, so
            // Assert.Single can pick it out.
            string name = "Inbox " + Guid.NewGuid().ToString("N");
            UploadShare share = api.CreateUploadShare("test", new CreateUploadShareRequest(homeRoomId, name));
            var filter = new GetUploadSharesFilter();
            filter.AddNameFilter(GetUploadSharesFilter.Name.Contains(name).Build());

            Assert.Equal(share.AccessKey, Assert.Single(api.GetUploadShares("test", null, null, filter).Items).AccessKey);
            // The link built from the access key must begin with the server plus the upload-share
            // path from Config.
            Assert.StartsWith(TestAddIn.Server + Config.API_ULSHARE_PATH, Util.CreateUploadLink(share.AccessKey));

            api.DeleteUploadShare("test", share.ShareId);
            // Once the share is deleted, the name filter must find no share at all.
            Assert.Empty(api.GetUploadShares("test", null, null, filter).Items);
        }

        [Fact]
        public void HomeRoomsAreCreatedOnceAndBecomeTheUploadTargets()
        {
            UserAccount account = api.GetUserAccount("test");
            // -1 is the value that CheckSelectedUploadTargetNode rejects as UndefinedUploadTarget
            // (see the test below). Clearing the target this way lets the test see CheckHomeRooms
            // set it.
            Globals.ThisAddIn.RegistrySettings.GetDLShareSettings().CurrentUploadTargetId.SettingValue = -1;
            Util.CheckHomeRooms(account);
            // The second call must not create anything again, because Assert.Single below fails if
            // the root node exists twice.
            Util.CheckHomeRooms(account);

            Node root = Assert.Single(api.GetNodes("test", homeRoomId, null, null, null).Items, n => n.Name == Config.HOMEROOM_OAI_ROOT_NAME);
            var rooms = api.GetNodes("test", root.Id, null, null, null).Items;
            // Under the root there must be exactly these two rooms, in this order.
            Assert.Equal(new[] { Config.HOMEROOM_ULULSHARE_NAME, Config.HOMEROOM_DLSHARE_NAME }, rooms.Select(r => r.Name));
            // The download-share room becomes the stored upload target, in place of the -1 set
            // above.
            Assert.Equal(rooms.Single(r => r.Name == Config.HOMEROOM_DLSHARE_NAME).Id, Globals.ThisAddIn.RegistrySettings.GetDLShareSettings().CurrentUploadTargetId.SettingValue);
        }

        [Fact]
        public void UploadTargetCheckReportsMissingAndUnknownTargets()
        {
            // Target -1 with an empty path is reported as UndefinedUploadTarget before any server
            // lookup.
            var undefined = Assert.Throws<DracoonAddInException>(() => Util.CheckSelectedUploadTargetNode(-1, "", DracoonConversionItemProperties.ConversionType.DLShareWithUpload));
            Assert.Equal(AddInExceptionCauses.UndefinedUploadTarget, undefined.Cause);

            // Id 999999 is taken to be absent on the test server, and its path is only "/gone".
            var missing = Assert.Throws<DracoonAddInException>(() => Util.CheckSelectedUploadTargetNode(999999, "/gone", DracoonConversionItemProperties.ConversionType.DLShare));
            Assert.Equal(AddInExceptionCauses.DracoonSDKException, missing.Cause);
            // Assert.Same compares the error code by reference with the SDK's static
            // DracoonApiCode instance.
            Assert.Same(DracoonApiCode.SERVER_NODE_NOT_FOUND, ((DracoonApiException)missing.InnerException).ErrorCode);
            // A node that is not found must leave the login status untouched.
            Assert.Equal(ApiCallHandler.ConnectionStatus.LoggedIn, ApiCallHandler.connectionStatus);
        }

        [Fact]
        public void TokensTheServerDoesNotKnowEndTheLogin()
        {
            // A separate handler whose client uses tokens the server does not know, so the
            // add-in's own client stays as it is. The static connectionStatus is still shared,
            // which is why it is restored in finally.
            var otherSession = new ApiCallHandler();
            otherSession.InitDracoonApiClient(new Uri(TestAddIn.Server), new DracoonAuth(Config.OAUTH_CLIENT_ID, Config.OAUTH_CLIENT_SECRET, "unknown-access", "unknown-refresh"));
            try
            {
                // The SDK error comes wrapped in a DracoonAddInException, with the
                // DracoonApiException as its InnerException.
                var error = Assert.Throws<DracoonAddInException>(() => otherSession.CheckAuthValidity("test"));

                Assert.True(((DracoonApiException)error.InnerException).ErrorCode.IsAuthError());
                Assert.Equal(ApiCallHandler.ConnectionStatus.LoginFailed, ApiCallHandler.connectionStatus);
                Assert.Null(otherSession.GetConnectedUri());
                // The rejected login also empties the OAuth token stored in the user registry
                // settings, which the add-in shares.
                Assert.Equal("", Globals.ThisAddIn.RegistrySettings.GetUserRegistrySettings().OAuthToken.SettingValue);
            }
            finally
            {
                // Puts the shared static status back for the tests that follow, whatever the
                // assertions did.
                ApiCallHandler.connectionStatus = ApiCallHandler.ConnectionStatus.LoggedIn;
            }
        }

        [Fact]
        public void BrandingUpdateStoresTheServersBranding()
        {
            // A server with its default branding gives links on its own host that the settings page opens.
            File.Delete(Path.Combine(TestAddIn.ServerDir, "server.test", "settings.json"));
            // File.Delete does not throw when the file is already missing, so the server is back
            // on its default branding either way. UpdateLocalBranding(false) then has to report
            // success.
            Assert.True(Globals.ThisAddIn.instabrandHandler.UpdateLocalBranding(false));
            var defaults = Globals.ThisAddIn.RegistrySettings.GetInstabrandSettings();
            // The URL is read through Uri.AbsoluteUri so that the server address and the stored
            // URL are compared in the same normalized form.
            Assert.Equal(TestAddIn.Server + "/imprint", new Uri(defaults.ImprintUrl.SettingValue).AbsoluteUri);
            Assert.Equal(TestAddIn.Server + "/privacy", new Uri(defaults.PrivacyUrl.SettingValue).AbsoluteUri);
            Assert.Equal(TestAddIn.Server + "/support", new Uri(defaults.SupportUrl.SettingValue).AbsoluteUri);

            // Branding written into the server settings: a product name, a main color given as
            // ARGB hex and a support URL on another host.
            TestAddIn.WriteServerSettings("{ \"Branding\": { \"ProductName\": \"Acme Share\", \"MainColor\": \"#FF405060\", \"SupportUrl\": \"https://help.server.test\" } }");

            Assert.True(Globals.ThisAddIn.instabrandHandler.UpdateLocalBranding(false));
            var branding = Globals.ThisAddIn.RegistrySettings.GetInstabrandSettings();
            Assert.Equal("https://help.server.test", branding.SupportUrl.SettingValue);
            // "#FF405060" is alpha 255 with red 0x40, green 0x50 and blue 0x60. ToArgb compares
            // only these values, because Color equality also compares names.
            Assert.Equal(System.Drawing.Color.FromArgb(255, 0x40, 0x50, 0x60).ToArgb(), branding.MainColor.SettingValue.ToArgb());
            // The update also stores a logo file in Config.INSTABRAND_PATH.
            Assert.True(File.Exists(Path.Combine(Config.INSTABRAND_PATH, "SquaredLogo_Medium.png")));
        }
    }
}
