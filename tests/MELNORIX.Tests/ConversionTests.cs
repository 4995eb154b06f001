/*
 * Checks helpers that turn a share into mail text and stored data. It covers the link texts from
 * Util, share links before login, the JSON round trip of DracoonConversionItemProperties, mobile
 * number validation, and whether every string and icon resource loads and SVG icons are coloured.
 * The constructor calls TestAddIn.Get before each test, because the expected links are built from
 * the server registry settings of Globals.ThisAddIn.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using MELNORIX.Classes;
using MELNORIX.Classes.OaiConfiguration;
using MELNORIX.Classes.OutlookHandling;
using MELNORIX.Classes.Utils;
using MELNORIX.Properties;
using Newtonsoft.Json;
using Xunit;
using ConversionType = MELNORIX.Classes.OutlookHandling.DracoonConversionItemProperties.ConversionType;

namespace MELNORIX.Tests
{
    public class ConversionTests
    {
        public ConversionTests()
        {
            TestAddIn.Get();
        }

        [Fact]
        public void LinkTextsFollowTheItemTypeAndTheLinkStyle()
        {
            // The download item expires on a fixed date, while the upload item never expires, so
            // the two post texts below differ.
            var download = new DracoonConversionItemProperties(ConversionType.DLShare, "report.pdf", new DracoonShareSetting(ConversionType.DLShare) { Expires = true, ExpirationDate = new DateTime(2031, 5, 6) });
            var upload = new DracoonConversionItemProperties(ConversionType.ULShare, "Inbox", new DracoonShareSetting(ConversionType.ULShare) { Expires = false });

            Assert.Equal("Download: ", Util.GenerateLinkPreText(download));
            Assert.Equal("Upload your files here: ", Util.GenerateLinkPreText(upload));
            // The Short style shows the item's name, and the Full style shows the server, the path
            // for the share type and the access key.
            Assert.Equal("report.pdf", Util.GenerateHyperlinkDisplayName(download, "KEY", InsertLinkStyleTypes.Short));
            Assert.Equal(TestAddIn.Server + Config.API_DLSHARE_PATH + "KEY", Util.GenerateHyperlinkDisplayName(download, "KEY", InsertLinkStyleTypes.Full));
            Assert.Equal(TestAddIn.Server + Config.API_ULSHARE_PATH + "KEY", Util.GenerateHyperlinkDisplayName(upload, "KEY", InsertLinkStyleTypes.Full));
            // The "d" format is the current culture's short date, so the expected text is built
            // the same way and the test passes under any culture.
            Assert.Equal(" (available until " + new DateTime(2031, 5, 6).ToString("d") + ")", Util.GenerateHyperlinkPostText(download));
            // An item that does not expire gets no post text at all, not even a space.
            Assert.Equal("", Util.GenerateHyperlinkPostText(upload));
        }

        [Fact]
        public void ShareLinkFallsBackToTheDefaultServerBeforeLogin()
        {
            var serverSettings = Globals.ThisAddIn.RegistrySettings.GetServerSettings();
            // An empty TargetServer makes CreateShareLink fall back to DefaultTargetServer.
            serverSettings.TargetServer.SettingValue = "";
            try
            {
                Assert.Equal(serverSettings.DefaultTargetServer.SettingValue + Config.API_DLSHARE_PATH + "KEY", Util.CreateShareLink("KEY"));
            }
            finally
            {
                // The value is restored to TestAddIn.Server because the other tests build their
                // expected links from it.
                serverSettings.TargetServer.SettingValue = TestAddIn.Server;
            }
        }

        [Fact]
        public void StoredDownloadShareItemKeepsItsExpiry()
        {
            var expiry = new DateTime(2031, 5, 6, 12, 0, 0);
            var item = new DracoonConversionItemProperties(ConversionType.DLShare, "report.pdf", new DracoonShareSetting(ConversionType.DLShare) { NodeId = 7, Expires = true, ExpirationDate = expiry })
            {
                Identifier = "1A2B"
            };

            // Newtonsoft round trip with default settings, the way an item could be stored and
            // read back later.
            var stored = JsonConvert.DeserializeObject<DracoonConversionItemProperties>(JsonConvert.SerializeObject(item));

            Assert.Equal("1A2B", stored.Identifier);
            Assert.Equal(7, stored.ShareSettings.NodeId);
            Assert.True(stored.ShareSettings.Expires);
            // DateTime equality compares ticks only, so the round trip may change Kind without
            // failing this assertion.
            Assert.Equal(expiry, stored.ShareSettings.ExpirationDate);
        }

        /// <summary>
        /// A mobile number is accepted with the country code or with a leading 0. A landline
        /// number, too few digits and text are all rejected.
        /// </summary>
        [Theory]
        [InlineData("+49 1512 3456789", true)]
        [InlineData("01512 3456789", true)]
        [InlineData("+49 30 12345678", false)]
        [InlineData("12", false)]
        [InlineData("not a number", false)]
        public void OnlyValidMobileNumbersCanReceiveTheSmsPassword(string number, bool valid)
        {
            Assert.Equal(valid, number.IsValidPhoneNumber());
        }

        [Fact]
        public void EveryStringAndIconResourceLoadsAndIconsAreColouredPerLayer()
        {
            // Every public static string property of Strings must load as a non-empty text, and a
            // failure message names the property.
            foreach (PropertyInfo text in typeof(Strings).GetProperties(BindingFlags.Public | BindingFlags.Static).Where(p => p.PropertyType == typeof(string)))
            {
                Assert.False(string.IsNullOrEmpty((string)text.GetValue(null)), text.Name);
            }
            // The byte-array properties of Resources are non-public static, which is why
            // BindingFlags.NonPublic is used. Each of them must hold some bytes.
            foreach (PropertyInfo icon in typeof(Resources).GetProperties(BindingFlags.NonPublic | BindingFlags.Static).Where(p => p.PropertyType == typeof(byte[])))
            {
                Assert.NotEmpty((byte[])icon.GetValue(null));
            }

            // Renders ico_file at 16 pixels with a color map made from a single color, (255, 200,
            // 10, 20).
            Bitmap bitmap = ImageHandler.GenerateColoredBitmapFromSvgBytes(Util.GenerateSvgColorDict(Color.FromArgb(255, 200, 10, 20)), Resources.ico_file, 16);

            Assert.Equal(16, bitmap.Width);
            // The center pixel (8, 8) must be exactly that color, so the icon has to be fully
            // opaque there.
            Assert.Equal(Color.FromArgb(255, 200, 10, 20).ToArgb(), bitmap.GetPixel(8, 8).ToArgb());
        }
    }
}
