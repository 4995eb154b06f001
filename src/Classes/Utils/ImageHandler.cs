/*
 * Produces the images the add-in shows. SVG icon resources are parsed with the Svg library,
 * recoloured layer by layer and drawn at a square size; they can also be turned into frozen WPF
 * BitmapImages. Branding logos and the user's avatar are read from the folders in Config, and a
 * recoloured icon is used when there is no file, no login or no usable result. The avatar passes
 * through two nested API callbacks and is cached again when the server's avatar id changes.
 * File-type icons come from the Windows shell through P/Invoke, with the add-in's own file icon as
 * the fallback.
 */
using log4net;
using MELNORIX.Classes.OaiConfiguration;
using Svg;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Media.Imaging;

namespace MELNORIX.Classes.Utils
{
    /// <summary>
    /// Turns the add-in's SVG icons into bitmaps coloured per layer, and loads the branding logos,
    /// the user's avatar and the shell icons of files.
    /// </summary>
    internal static class ImageHandler
    {
        private static readonly ILog LOG = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        internal const int WINDOW_ICON_SIZE = 32;

        internal enum BrandingImageType
        {
            Squared,
            Ingredient
        }

        /// <summary>
        /// These values are SHGetFileInfo's bits for large and small icons; GetIconForFile ORs the
        /// size into its flags.
        /// </summary>
        internal enum ShellIconSize : uint
        {
            LargeIcon = 0x0,
            SmallIcon = 0x1
        }

        /// <summary>
        /// The SVG's groups "layer_1" to "layer_4" are filled with the colour given for their id.
        /// </summary>
        internal static Bitmap GenerateColoredBitmapFromSvgBytes(Dictionary<string, Color> layerColors, byte[] svgBytes, int size)
        {
            SvgDocument svgDocument;
            using (var svgStream = new MemoryStream(svgBytes))
            {
                svgDocument = SvgDocument.Open<SvgDocument>(svgStream);
            }
            // A key with no matching element is skipped, so one dictionary can serve icons that
            // have fewer layers.
            foreach (KeyValuePair<string, Color> layerColor in layerColors)
            {
                SvgElement layer = svgDocument.GetElementById(layerColor.Key);
                if (layer == null) continue;
                // The colour is split in two: its RGB goes into the fill with alpha forced to 255,
                // and its alpha becomes the layer's FillOpacity from 0 to 1. For example, A = 128
                // gives FillOpacity of about 0.5. Only the layer element gets an opacity; its
                // descendants get the opaque fill.
                var colourServer = new SvgColourServer(Color.FromArgb(255, layerColor.Value));
                layer.Fill = colourServer;
                layer.FillOpacity = layerColor.Value.A / 255f;
                // Descendants are overwritten as well, since a fill set on a child element would
                // otherwise be drawn instead of the layer's.
                foreach (SvgElement element in layer.Descendants())
                {
                    element.Fill = colourServer;
                }
            }
            // Rendered as a square bitmap of size by size pixels.
            return svgDocument.Draw(size, size);
        }

        internal static BitmapImage GenerateColoredBitmapImageFromSvgBytes(Dictionary<string, Color> layerColors, byte[] svgBytes, int size)
        {
            return ConvertBitmapToBitmapImage(GenerateColoredBitmapFromSvgBytes(layerColors, svgBytes, size));
        }

        /// <summary>The result is frozen, so it may be used on any thread.</summary>
        internal static BitmapImage ConvertBitmapToBitmapImage(Bitmap bitmap)
        {
            var bitmapImage = new BitmapImage();
            using (var pngStream = new MemoryStream())
            {
                // PNG keeps the alpha channel. OnLoad makes EndInit read the whole stream, so the
                // image still works after the using block disposes the stream.
                bitmap.Save(pngStream, ImageFormat.Png);
                pngStream.Position = 0;
                bitmapImage.BeginInit();
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapImage.StreamSource = pngStream;
                bitmapImage.EndInit();
            }
            bitmapImage.Freeze();
            return bitmapImage;
        }

        /// <summary>
        /// Loads a logo that the branding update saved; while there is none, the share icon in the
        /// branding colour stands in.
        /// </summary>
        internal static Bitmap LoadBrandingImage(BrandingImageType type, int width, int height)
        {
            // The type only chooses the file name; both are medium logos in the branding folder.
            string imagePath = Path.Combine(Config.INSTABRAND_PATH, type == BrandingImageType.Squared ? "SquaredLogo_Medium.png" : "IngredientLogo_Medium.png");
            if (File.Exists(imagePath))
            {
                try
                {
                    // Read through a copy, so the file stays free for the next branding update.
                    using (var imageStream = new MemoryStream(File.ReadAllBytes(imagePath)))
                    using (Image image = Image.FromStream(imageStream))
                    {
                        // The copy is scaled to width by height even when the logo's aspect ratio
                        // differs. It does not depend on the stream, so disposing the stream and
                        // the source image is fine.
                        return new Bitmap(image, width, height);
                    }
                }
                catch (Exception e)
                {
                    // After a failed read the method goes on to the fallback icon below.
                    Config.LogException(LOG, "Error loading branding image " + imagePath + ".", e);
                }
            }
            Color brandingColor = Globals.ThisAddIn.RegistrySettings.GetInstabrandSettings().MainColor.SettingValue;
            // The fallback is square, at the smaller of the two sizes: width 64 and height 32 give
            // a 32 by 32 icon, with all four layers in the branding main colour.
            return GenerateColoredBitmapFromSvgBytes(Util.GenerateSvgColorDict(brandingColor, brandingColor, brandingColor, brandingColor), Properties.Resources.ico_shares, Math.Min(width, height));
        }

        /// <summary>
        /// Hands the user's avatar to the callback on the calling thread: the cached file while the
        /// server's avatar id is unchanged, otherwise the avatar loaded from the server. Without a
        /// login the account icon is given.
        /// </summary>
        internal static void LoadUserAvatar(int size, Action<Image> callback)
        {
            // A local function, so each fallback path draws a new bitmap at the requested size.
            Bitmap DefaultAvatar() => GenerateColoredBitmapFromSvgBytes(Util.GenerateSvgColorDict(Config.COLOR_DARK_GREY), Properties.Resources.ico_section_account, size);
            // Without a login no API call is made.
            if (Communication.ApiCallHandler.connectionStatus != Communication.ApiCallHandler.ConnectionStatus.LoggedIn)
            {
                callback(DefaultAvatar());
                return;
            }
            string avatarFile = Path.Combine(Config.AVATAR_PATH, Config.AVATAR_USER_FILE);
            UserRegistrySettings userSettings = Globals.ThisAddIn.RegistrySettings.GetUserRegistrySettings();
            Globals.ThisAddIn.Api.GetAccountAvatarInfo("LoadUserAvatarInfo", infoResult =>
            {
                // Any result that is not an AvatarInfo, such as a failed call, gives the default
                // avatar.
                if (!(infoResult is Dracoon.Sdk.Model.AvatarInfo avatarInfo))
                {
                    callback(DefaultAvatar());
                    return;
                }
                // The cache is used only when the stored id matches and the file exists; otherwise
                // the avatar is loaded from the server.
                if (avatarInfo.AvatarUuid == userSettings.AvatarUuid.SettingValue && File.Exists(avatarFile))
                {
                    using (var imageStream = new MemoryStream(File.ReadAllBytes(avatarFile)))
                    {
                        callback(new Bitmap(Image.FromStream(imageStream), size, size));
                    }
                    return;
                }
                Globals.ThisAddIn.Api.GetAccountAvatar("LoadUserAvatar", avatarResult =>
                {
                    if (!(avatarResult is Image avatar))
                    {
                        callback(DefaultAvatar());
                        return;
                    }
                    // The settings are updated only after the file is saved. If saving throws, the
                    // stored id is left unchanged, so the next load asks the server again. Either
                    // way the downloaded avatar still reaches the callback.
                    try
                    {
                        Directory.CreateDirectory(Config.AVATAR_PATH);
                        avatar.Save(avatarFile, ImageFormat.Png);
                        userSettings.AvatarUuid.SettingValue = avatarInfo.AvatarUuid;
                        userSettings.AvatarCustom.SettingValue = avatarInfo.IsCustomAvatar;
                        userSettings.Save();
                    }
                    catch (Exception e)
                    {
                        Config.LogException(LOG, "Error caching the user avatar.", e);
                    }
                    callback(new Bitmap(avatar, size, size));
                });
            });
        }

        internal static double GenerateDeviceScalingFactor()
        {
            using (Graphics graphics = Graphics.FromHwnd(IntPtr.Zero))
            {
                // 96 dpi counts as a factor of 1; 144 dpi gives 1.5. The zero handle gives a
                // Graphics for the screen.
                return graphics.DpiX / 96.0;
            }
        }

        /// <summary>
        /// Must match the Windows SHFILEINFO layout: Unicode strings of 260 (MAX_PATH) and 80
        /// characters, for the wide-character form of SHGetFileInfo.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct SHFILEINFO
        {
            public IntPtr hIcon;
            public int iIcon;
            public uint dwAttributes;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)] public string szDisplayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)] public string szTypeName;
        }

        /// <summary>
        /// SHGFI_USEFILEATTRIBUTES makes the shell judge the name and FILE_ATTRIBUTE_NORMAL without
        /// opening the file, so the file need not exist.
        /// </summary>
        private const uint SHGFI_ICON = 0x100;
        private const uint SHGFI_USEFILEATTRIBUTES = 0x10;
        private const uint FILE_ATTRIBUTE_NORMAL = 0x80;

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbFileInfo, uint uFlags);

        [DllImport("user32.dll")]
        private static extern bool DestroyIcon(IntPtr hIcon);

        /// <summary>
        /// The shell's icon for the file name's extension; the file need not exist. Where the shell
        /// gives none, the add-in's file icon is used.
        /// </summary>
        internal static Bitmap GetIconForFile(string fileName, ShellIconSize size)
        {
            // Used only for the fallback icon; the shell's own icon keeps its size.
            int pixels = size == ShellIconSize.SmallIcon ? 16 : 32;
            try
            {
                var fileInfo = new SHFILEINFO();
                // The return value is ignored: success is judged by whether hIcon was set.
                SHGetFileInfo(fileName, FILE_ATTRIBUTE_NORMAL, ref fileInfo, (uint)Marshal.SizeOf(fileInfo), SHGFI_ICON | SHGFI_USEFILEATTRIBUTES | (uint)size);
                if (fileInfo.hIcon != IntPtr.Zero)
                {
                    using (Icon icon = Icon.FromHandle(fileInfo.hIcon))
                    {
                        // ToBitmap makes a copy. An Icon made with FromHandle does not own the
                        // handle, so the handle is released with DestroyIcon.
                        Bitmap bitmap = icon.ToBitmap();
                        DestroyIcon(fileInfo.hIcon);
                        return bitmap;
                    }
                }
            }
            catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException)
            {
                LOG.Debug("No shell icons on this system.");
            }
            return GenerateColoredBitmapFromSvgBytes(Util.GenerateSvgColorDict(Config.COLOR_DARK_GREY), Properties.Resources.ico_file, pixels);
        }
    }
}
