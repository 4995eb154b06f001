/*
 * Checks the add-in as TestAddIn.Get has started it, through TestAddIn.Started. It covers the
 * handlers and session set up at start, the ribbon XML and its callbacks, ribbon screen tips and
 * actions on mails and attachments, ribbon refreshes on Outlook events, and the fast-access menu
 * of recently updated files. Mails, attachments, explorers and inspectors are created in process
 * with OutlookMailItem and the Outlook objects that addIn exposes. Ribbon methods are then called
 * directly with a RibbonControl built from two id strings and the window or selection it belongs
 * to. Tests that change the static ApiCallHandler.connectionStatus restore LoggedIn afterwards.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using MELNORIX.Classes.Communication;
using MELNORIX.Ui.Ribbon;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Interop.Outlook.StandIn;
using Newtonsoft.Json;
using Xunit;

namespace MELNORIX.Tests
{
    public class StartTests
    {
        /// <summary>
        /// A field initializer runs for every new test instance, so each test gets the object that
        /// TestAddIn.Get returns.
        /// </summary>
        private readonly TestAddIn.Started addIn = TestAddIn.Get();

        [Fact]
        public void StartupCreatesHandlersAndRestoresTheStoredSession()
        {
            Assert.NotNull(Globals.ThisAddIn.Api);
            Assert.NotNull(Globals.ThisAddIn.instabrandHandler);
            // StatusAfterStart is the status recorded at start, which the static connectionStatus
            // changed by other tests cannot affect.
            Assert.Equal(ApiCallHandler.ConnectionStatus.LoggedIn, addIn.StatusAfterStart);
            Assert.Equal(new Uri(TestAddIn.Server), Globals.ThisAddIn.Api.GetConnectedUri());
            Assert.NotNull(Globals.ThisAddIn.PasswordValidator);
            // The branding of the server was loaded at start.
            Assert.Equal("Acme Share", Globals.ThisAddIn.RegistrySettings.GetInstabrandSettings().ProductName.SettingValue);
        }

        [Theory]
        [InlineData("Microsoft.Outlook.Explorer", "TabMail_Dracoon_Login")]
        [InlineData("Microsoft.Outlook.Mail.Compose", "TabNewMailMessage_Dracoon_ShareDynamicMenu")]
        [InlineData("Microsoft.Outlook.Mail.Read", "TabReadMessage_TabAttachments_Dracoon_UploadSelected")]
        [InlineData("Microsoft.Outlook.Appointment", "TabAppointment_Dracoon_AddInActive")]
        public void RibbonXmlNamesExistingCallbacksAndTheControlsTheRibbonRefreshes(string ribbonId, string controlId)
        {
            // Each ribbon id from the Theory yields its own XML, and that XML must name the
            // control given in controlId.
            XDocument ribbonXml = XDocument.Parse(addIn.Ribbon.GetCustomUI(ribbonId));
            // Attributes whose local name starts with "get" or "on" are taken as callback names,
            // and each one must be a public instance method of DracoonRibbon.
            var callbacks = ribbonXml.Descendants().Attributes().Where(a => a.Name.LocalName.StartsWith("get") || a.Name.LocalName.StartsWith("on")).Select(a => a.Value);
            foreach (string callback in callbacks)
            {
                Assert.NotNull(typeof(DracoonRibbon).GetMethod(callback, BindingFlags.Public | BindingFlags.Instance));
            }
            var ids = ribbonXml.Descendants().Attributes("id").Select(a => a.Value).ToList();
            // Control ids must be unique within one ribbon XML, so the count equals the distinct
            // count.
            Assert.Equal(ids.Count, ids.Distinct().Count());
            Assert.Contains(controlId, ids);
        }

        [Fact]
        public void UploadAllAttachmentsCountsOnlyAttachmentsThatAreNotEmbedded()
        {
            string file = Path.GetTempFileName();
            var mail = new OutlookMailItem();
            mail.AttachedFiles.Add(file);
            OutlookAttachment inlineImage = mail.AttachedFiles.Add(file);
            // The first attachment stays without properties, while this second one gets four
            // property values set.
            inlineImage.PropertyAccessor.SetProperty("http://schemas.microsoft.com/mapi/proptag/0x37050003", 1);
            inlineImage.PropertyAccessor.SetProperty("http://schemas.microsoft.com/mapi/proptag/0x37140003", 4);
            inlineImage.PropertyAccessor.SetProperty("http://schemas.microsoft.com/mapi/proptag/0x3712001E", "");
            inlineImage.PropertyAccessor.SetProperty("http://schemas.microsoft.com/mapi/proptag/0x3713001E", "");
            // An inline picture that has a content id and none of the other properties.
            string picture = Path.ChangeExtension(file, ".png");
            // The copy gets a .png extension, and then only the one string property is set on it.
            File.Copy(file, picture, true);
            mail.AttachedFiles.Add(picture).PropertyAccessor.SetProperty("http://schemas.microsoft.com/mapi/proptag/0x3712001E", "image001.png@01D0");
            // Selecting the mail in the explorer is what the ribbon reads when it builds the
            // screen tip.
            addIn.Outlook.Explorer.Select(mail);

            var control = new RibbonControl("TabMail_Dracoon_UploadAllAttachments", "Dracoon_UploadAllAttachments", addIn.Outlook.Explorer);
            // Of the three attachments, only the first one is counted, and the tip ends with the
            // product name from the stored branding.
            Assert.Equal("Upload 1 attachments to Acme Share", addIn.Ribbon.SelectControlScreenTip(control));
        }

        [Fact]
        public void ConvertFromTheAttachmentMenuKeepsAnAttachmentWhoseLinkWasNotInserted()
        {
            var mail = new OutlookMailItem();
            OutlookAttachment attachment = mail.AttachedFiles.Add(Path.GetTempFileName());
            OutlookInspector inspector = addIn.Outlook.OpenInspectors.Open(mail);

            // As DoRibbonAction calls it for the menu entry (which also names WPF windows). The
            // stand-in inspector has no Word editor, so no link can be inserted.
            addIn.Ribbon.HandleNormalAttachmentAction(new RibbonControl("ContextMenuAttachments_Dracoon_Convert", "ContextMenuAttachments_Dracoon_Convert", new OutlookAttachmentSelection(mail, attachment)), false);
            inspector.CloseWindow();

            // The attachment is still on the mail, so the count stays at 1.
            Assert.Equal(1, mail.AttachedFiles.Count);
        }

        [Fact]
        public void OutlookEventsRefreshTheRibbonUntilTheWindowCloses()
        {
            // The list is cleared before each step, so the assertion that follows sees only the
            // controls refreshed by that step.
            addIn.RibbonUI.Invalidated.Clear();
            addIn.Outlook.Explorer.Select(new OutlookMailItem());
            Assert.Contains("TabMail_Dracoon_UploadAllAttachments", addIn.RibbonUI.Invalidated);

            OutlookInspector inspector = addIn.Outlook.OpenInspectors.Open(new OutlookMailItem());
            addIn.RibbonUI.Invalidated.Clear();
            inspector.SelectAttachments();
            Assert.Contains("TabReadMessage_TabAttachments_Dracoon_UploadSelected", addIn.RibbonUI.Invalidated);

            // Once the window is closed, selecting attachments in it must refresh nothing.
            inspector.CloseWindow();
            addIn.RibbonUI.Invalidated.Clear();
            inspector.SelectAttachments();
            Assert.Empty(addIn.RibbonUI.Invalidated);
        }

        [Fact]
        public void FastAccessMenuListsTheFilesTheUserUpdatedLast()
        {
            // The expiry is given in UTC, and the tag's value is converted to UTC below before it
            // is compared.
            var expiry = new DateTime(2030, 1, 2, 0, 0, 0, DateTimeKind.Utc);
            long homeRoom = Globals.ThisAddIn.Api.GetUserAccount("test").HomeRoomId.Value;
            using (var content = new MemoryStream(Encoding.UTF8.GetBytes("menu")))
            {
                Globals.ThisAddIn.Api.UploadFile("test", new Dracoon.Sdk.Model.FileUploadRequest(homeRoom, "recent.txt", null, Dracoon.Sdk.Model.ResolutionStrategy.AutoRename, null, expiry), content, content.Length);
            }
            var control = new RibbonControl("TabNewMailMessage_Dracoon_ShareDynamicMenu", "Dracoon_ShareDynamicMenu", null);

            string menu = addIn.Ribbon.GetDynamicMenuContent(control);
            // The menu is read again up to 100 times, 50 ms apart, until the new file shows up.
            for (int i = 0; i < 100 && !menu.Contains("recent.txt"); i++)
            {
                Thread.Sleep(50);
                menu = addIn.Ribbon.GetDynamicMenuContent(control);
            }

            // The menu entry is found by its label, the file name, and First fails if no entry has
            // it.
            XElement item = XElement.Parse(menu).Elements().First(e => (string)e.Attribute("label") == "recent.txt");
            Assert.StartsWith("LU_", (string)item.Attribute("id"));
            // The tag attribute is Base64 of UTF-8 JSON for a NodeDynamicMenuTag.
            var tag = JsonConvert.DeserializeObject<NodeDynamicMenuTag>(Encoding.UTF8.GetString(Convert.FromBase64String((string)item.Attribute("tag"))));
            // ToUniversalTime makes the comparison independent of the Kind the deserialized date
            // came back with.
            Assert.Equal(expiry, tag.Expiration.Value.ToUniversalTime());
        }

        [Fact]
        public void FastAccessMenuSearchesNothingAfterAFailedLogin()
        {
            // A failed login is set on the shared static status before the menu is built.
            ApiCallHandler.connectionStatus = ApiCallHandler.ConnectionStatus.LoginFailed;
            try
            {
                string menu = addIn.Ribbon.GetDynamicMenuContent(new RibbonControl("TabNewMailMessage_Dracoon_ShareDynamicMenu", "Dracoon_ShareDynamicMenu", null));
                // Instead of search results, the menu holds the LastUpdatedListNotLoggedIn entry.
                Assert.Contains("LastUpdatedListNotLoggedIn", menu);
            }
            finally
            {
                ApiCallHandler.connectionStatus = ApiCallHandler.ConnectionStatus.LoggedIn;
            }
        }
    }
}
