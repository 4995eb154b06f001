/*
 * Picks the icon for a node in the node selection tree from the node's type, its permissions, its
 * encryption and the usage the tree serves. Dark grey icons mark nodes that can be used for that
 * usage, and light grey ones mark nodes that can't. Rooms and folders go to
 * GenerateRoomFolderIcon, and files go to GenerateDynamicFileIcon. Some branches also read the
 * EnforcePassword registry option, using the same test as
 * NodeSelectionUiContainer.SharePasswordUsable. Conversion runs one way only.
 */
using MELNORIX.Classes;
using MELNORIX.Classes.OaiConfiguration;
using MELNORIX.Classes.Utils;
using MELNORIX.Ui.UiModels;
using MELNORIX.Ui.WindowControls;
using Dracoon.Sdk.Model;
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace MELNORIX.Ui.UiUtils
{
    public class UiNodeTreeValueConverter : IMultiValueConverter
    {

        /// <summary>
        /// Every icon is rendered from SVG at 20 pixels once per converter instance and reused for
        /// all rows.
        /// </summary>
        private BitmapSource iconFavoriteFiles = ImageHandler.GenerateColoredBitmapImageFromSvgBytes(Util.GenerateSvgColorDict(Config.COLOR_DARK_GREY), Properties.Resources.ico_favorite_files, 20);

        // Room
        private BitmapSource iconRoom = ImageHandler.GenerateColoredBitmapImageFromSvgBytes(Util.GenerateSvgColorDict(Config.COLOR_DARK_GREY), Properties.Resources.ico_room, 20);
        private BitmapSource iconRoomNoPermisson = ImageHandler.GenerateColoredBitmapImageFromSvgBytes(Util.GenerateSvgColorDict(Config.COLOR_LIGHT_GREY), Properties.Resources.ico_room, 20);
        private BitmapSource iconRoomLocked = ImageHandler.GenerateColoredBitmapImageFromSvgBytes(Util.GenerateSvgColorDict(Config.COLOR_DARK_GREY, Config.COLOR_DARK_GREY, Config.COLOR_DARK_GREY), Properties.Resources.ico_room_locked, 20);
        private BitmapSource iconRoomLocked_no_use = ImageHandler.GenerateColoredBitmapImageFromSvgBytes(Util.GenerateSvgColorDict(Config.COLOR_LIGHT_GREY, Config.COLOR_LIGHT_GREY, Config.COLOR_LIGHT_GREY), Properties.Resources.ico_room_locked, 20);

        // Folder
        private BitmapSource iconFolder = ImageHandler.GenerateColoredBitmapImageFromSvgBytes(Util.GenerateSvgColorDict(Config.COLOR_DARK_GREY), Properties.Resources.ico_folder, 20);
        private BitmapSource iconFolderNoPerm = ImageHandler.GenerateColoredBitmapImageFromSvgBytes(Util.GenerateSvgColorDict(Config.COLOR_LIGHT_GREY, Config.COLOR_LIGHT_GREY), Properties.Resources.ico_folder, 20);

        // File
        private BitmapSource iconFile = ImageHandler.GenerateColoredBitmapImageFromSvgBytes(Util.GenerateSvgColorDict(Config.COLOR_DARK_GREY), Properties.Resources.ico_file, 20);
        private BitmapSource iconFileNoPerm = ImageHandler.GenerateColoredBitmapImageFromSvgBytes(Util.GenerateSvgColorDict(Config.COLOR_LIGHT_GREY), Properties.Resources.ico_file, 20);

        /// <summary>
        /// Expects values[0] to be the node and values[1] to be the tree's UsageType. It returns
        /// null for any other target type, for a missing node, or for usage None, so the binding
        /// then shows no image.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (targetType == typeof(ImageSource))
            {
                if (values[0] is DracoonNode sentNode)
                {
                    if (values[1] is WindowNodeSelectionTree.UsageType sentUsage && sentUsage != WindowNodeSelectionTree.UsageType.None)
                    {
                        if (sentNode.Type == NodeType.Room || sentNode.Type == NodeType.Folder)
                            return GenerateRoomFolderIcon(sentNode, sentUsage);
                        else if (sentNode.Type == NodeType.File)
                            return GenerateDynamicFileIcon(sentNode, sentUsage);

                        // Used for nodes whose Type is neither room, folder nor file, including a
                        // null Type.
                        return iconFavoriteFiles;
                    }
                }
            }
            return null;
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Encrypted rooms get the locked room icon, but encrypted folders never get a locked icon;
        /// they show the plain folder icon or the grey one.
        /// </summary>
        private ImageSource GenerateRoomFolderIcon(DracoonNode node, WindowNodeSelectionTree.UsageType usage)
        {

            if (usage == WindowNodeSelectionTree.UsageType.None)
            {
                // Download sharing needs ManageDownloadShare; without it the node is greyed out.
                if (!node.Permissions.ManageDownloadShare)
                    return node.Type != NodeType.Room ? iconFolderNoPerm : iconRoomNoPermisson;

                // An encrypted node stays usable only while password enforcement is switched on.
                if (Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().EnforcePassword.SettingValue || !node.IsEncrypted.Value)
                    return node.Type != NodeType.Room ? iconFolder : iconRoom;

                return node.Type != NodeType.Room ? iconFolderNoPerm : iconRoomLocked_no_use;

            }
            else if (usage == WindowNodeSelectionTree.UsageType.ULShare)
            {
                // Upload shares need ManageUploadShare. Encryption only changes the room icon to
                // locked; an encrypted folder still gets the normal folder icon.
                if (!node.Permissions.ManageUploadShare)
                    return node.Type != NodeType.Room ? iconFolderNoPerm : iconRoomNoPermisson;

                return !node.IsEncrypted.Value ? node.Type != NodeType.Room ? iconFolder : iconRoom : node.Type != NodeType.Room ? iconFolder : iconRoomLocked;
            }
            else if (usage == WindowNodeSelectionTree.UsageType.ULOnly)
            {
                // Upload-only targets need just the Create permission.
                if (!node.Permissions.Create)
                    return node.Type != NodeType.Room ? iconFolderNoPerm : iconRoomNoPermisson;
                else if(node.IsEncrypted.Value)
                    return node.Type != NodeType.Room ? iconFolder : iconRoomLocked;

                return node.Type != NodeType.Room ? iconFolder : iconRoom;
            }
            else if(usage == WindowNodeSelectionTree.UsageType.MailBodyCrypto)
            {
                // Encrypted mail bodies need an encrypted target with both Create and
                // ManageDownloadShare. Every unencrypted node is greyed out.
                if(node.IsEncrypted.Value)
                {
                    if (!node.Permissions.Create || !node.Permissions.ManageDownloadShare)
                        return node.Type != NodeType.Room ? iconFolderNoPerm : iconRoomLocked_no_use;

                    return node.Type != NodeType.Room ? iconFolder : iconRoomLocked;
                }

                return node.Type != NodeType.Room ? iconFolderNoPerm : iconRoomNoPermisson;
            }
            else 
            {
                // Remaining usages need both Create and ManageDownloadShare.
                if (!node.Permissions.Create || !node.Permissions.ManageDownloadShare)
                    return node.Type != NodeType.Room ? iconFolderNoPerm : iconRoomNoPermisson;

                if (node.IsEncrypted.Value)
                {
                    RegistrySettingsEntry<bool> enforcePassword = Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().EnforcePassword;
                    // Encrypted targets are greyed out when EnforcePassword is off and can't be
                    // changed, because SharePasswordUsable is false in exactly that case.
                    if (!enforcePassword.SettingValue && !enforcePassword.IsChangeAllowed)
                        return node.Type != NodeType.Room ? iconFolderNoPerm : iconRoomLocked_no_use;
                    else
                        return node.Type != NodeType.Room ? iconFolder : iconRoomLocked;
                }

                return node.Type != NodeType.Room ? iconFolder : iconRoom;
            }
        }

        /// <summary>
        /// Usage None shows the system shell icon for the file's name. Every other usage gets the
        /// generic dark grey file icon.
        /// </summary>
        private ImageSource GenerateDynamicFileIcon(DracoonNode node, WindowNodeSelectionTree.UsageType usage)
        {
            if (usage == WindowNodeSelectionTree.UsageType.None)
            {
                if (node.Permissions.ManageDownloadShare)
                {
                    // Same password rule as for encrypted folders: an encrypted file can't be
                    // shared when EnforcePassword is off and locked.
                    if (node.IsEncrypted.Value && !Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().EnforcePassword.SettingValue
                        && !Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().EnforcePassword.IsChangeAllowed)
                        return iconFileNoPerm;

                    return ImageHandler.ConvertBitmapToBitmapImage(ImageHandler.GetIconForFile(node.Name, ImageHandler.ShellIconSize.SmallIcon));
                }

                return iconFileNoPerm;
            }
            else
                return iconFile;
        }
    }
}
