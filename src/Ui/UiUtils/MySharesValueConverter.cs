/*
 * Holds two one-way WPF converters. MySharesValueConverter formats a DateTime as the current
 * culture's short date and short time. For an ImageSource target, it turns a boolean into a
 * password or lock icon when the parameter is "protection" or "encryption". It also turns a file
 * name into the icon for its extension. Any other input becomes an empty string.
 * SharingSettingsTreeValueConverter takes a cloud node and a sharing usage mode and picks a room,
 * folder or file icon. It shows dark grey when the node's permissions allow that usage and light
 * grey when they do not.
 */
using MELNORIX.Classes.UtilClasses;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Windows.Data;
using System.Windows.Media;

namespace MELNORIX.Ui.UiUtils
{
    /// <summary>
    /// Converter for extracting a bitmapsource from extension of a string path and setting datetime values for date time column of listview in favorites registry options, booleans can be converted to images
    /// </summary>
    public class MySharesValueConverter : IValueConverter
    {
        /// <summary>
        /// These are static, so both icons are rendered once and shared by every converter
        /// instance. The value 16 is the size passed to the SVG renderer.
        /// </summary>
        private static readonly System.Windows.Media.Imaging.BitmapSource IMAGE_ISPROTECTED = ImageHandler.GenerateColoredBitmapImageFromSvgBytes(Classes.Config.SVGCOLOR_BRANDING_ICON, Properties.Resources.ico_password_properties, 16);
        private static readonly System.Windows.Media.Imaging.BitmapSource IMAGE_ISENCRYPTED = ImageHandler.GenerateColoredBitmapImageFromSvgBytes(Classes.Config.SVGCOLOR_BRANDING_ICON, Properties.Resources.ico_locked, 16);

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // For any value that is not a DateTime, the cast yields null and dt becomes
            // default(DateTime), which equals DateTime.MinValue. The value-is-DateTime test below
            // keeps such input apart from real dates, and a real DateTime.MinValue is treated as
            // no date and ends as an empty string.
            DateTime dt = value as DateTime? ?? default(DateTime);

            if (value is DateTime && dt != DateTime.MinValue)
            {
                // The result is the short date pattern, a space, then the short time pattern, both
                // taken from the current thread's culture rather than from the culture argument.
                return dt.ToString(System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern) + " " + dt.ToString(System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortTimePattern);
            }
            else if (value is bool)
            {
                // The parameter is compared case-sensitively. A false value returns null, so no
                // image is shown. An unknown parameter, a missing parameter or a target type other
                // than ImageSource falls through to string.Empty.
                string p = parameter as string;
                if (p != null)
                {
                    if (p.Equals("protection") && targetType == typeof(ImageSource))
                    {
                        if ((bool)value)
                        {
                            return IMAGE_ISPROTECTED;
                        } 
                        else
                        {
                            return null;
                        }
                        
                    }
                    if (p.Equals("encryption") && targetType == typeof(ImageSource))
                    {
                        if ((bool)value)
                        {
                            return IMAGE_ISENCRYPTED;
                        }
                        else
                        {
                            return null;
                        }
                    }
                }
            }
            else if (value is string && targetType == typeof(ImageSource))
            {
                // The string is treated as a file name, and its extension picks the icon, which is
                // then converted to a bitmap image.
                return ImageHandler.ConvertBitmapToBitmapImage(ImageHandler.GetIconForExtension(value as string));
            }

            // This is the common fallback for every combination of value, target and parameter
            // that the branches above do not return for.
            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Binding back is not possible; any attempt throws.
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Converter used in the TreeView Datasource view to convert a CloudNode instance to a icon
    /// </summary>
    public class SharingSettingsTreeValueConverter : IMultiValueConverter
    {
        /// <summary>
        /// These are instance fields, so every converter instance renders its own set. Dark grey
        /// variants mark nodes that the current usage can act on, and light grey variants mark
        /// nodes it cannot.
        /// </summary>
        private System.Windows.Media.Imaging.BitmapSource iconFavoriteFiles = ImageHandler.GenerateColoredBitmapImageFromSvgBytes(Classes.Config.SVGCOLOR_ONLY_DARKGREY, Properties.Resources.ico_favorite_files, 16);

        private System.Windows.Media.Imaging.BitmapSource iconRoom = ImageHandler.GenerateColoredBitmapImageFromSvgBytes(Classes.Config.SVGCOLOR_ONLY_DARKGREY, Properties.Resources.ico_room, 16);
        private System.Windows.Media.Imaging.BitmapSource iconRoomNoPerm = ImageHandler.GenerateColoredBitmapImageFromSvgBytes(Classes.Config.SVGCOLOR_LIGHTGREY, Properties.Resources.ico_room, 16);
        private System.Windows.Media.Imaging.BitmapSource iconRoomLocked = ImageHandler.GenerateColoredBitmapImageFromSvgBytes(Classes.Config.SVGCOLOR_ONLY_DARKGREY, Properties.Resources.ico_room_locked, 16);
        private System.Windows.Media.Imaging.BitmapSource iconRoomLocked_no_use = ImageHandler.GenerateColoredBitmapImageFromSvgBytes(Classes.Config.SVGCOLOR_LIGHTGREY, Properties.Resources.ico_room_locked, 16);

        private System.Windows.Media.Imaging.BitmapSource iconFolder = ImageHandler.GenerateColoredBitmapImageFromSvgBytes(Classes.Config.SVGCOLOR_ONLY_DARKGREY, Properties.Resources.ico_folder, 16);
        private System.Windows.Media.Imaging.BitmapSource iconFolderNoPerm = ImageHandler.GenerateColoredBitmapImageFromSvgBytes(Classes.Config.SVGCOLOR_LIGHTGREY, Properties.Resources.ico_folder, 16);
        private System.Windows.Media.Imaging.BitmapSource iconFolderLocked = ImageHandler.GenerateColoredBitmapImageFromSvgBytes(Classes.Config.SVGCOLOR_ONLY_DARKGREY, Properties.Resources.ico_folder_locked, 16);
        private System.Windows.Media.Imaging.BitmapSource iconFolderLocked_no_use = ImageHandler.GenerateColoredBitmapImageFromSvgBytes(Classes.Config.SVGCOLOR_LIGHTGREY, Properties.Resources.ico_folder_locked, 16);

        private System.Windows.Media.Imaging.BitmapSource iconFile = ImageHandler.GenerateColoredBitmapImageFromSvgBytes(Classes.Config.SVGCOLOR_ONLY_DARKGREY, Properties.Resources.ico_file, 16);
        private System.Windows.Media.Imaging.BitmapSource iconFileNoPerm = ImageHandler.GenerateColoredBitmapImageFromSvgBytes(Classes.Config.SVGCOLOR_LIGHTGREY, Properties.Resources.ico_file, 16);

        /// <summary>
        /// Expects values[0] to be the node and values[1] to be the usage, in that order. When
        /// values[0] is a node, the array must hold at least two entries. If either value has the
        /// wrong type, the method falls through to the branding icon.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values[0] is SdsApi.Model.Response.ResponseNodesItem)
            {
                SdsApi.Model.Response.ResponseNodesItem cloudNode = (SdsApi.Model.Response.ResponseNodesItem)values[0];
                if(values[1] is SharingSettings.SharingSettingsUsage)
                {
                    SharingSettings.SharingSettingsUsage usage = (SharingSettings.SharingSettingsUsage)values[1];
                    
                    // The type constant is the object Equals is called on, so a null node Type
                    // does not throw; it matches nothing and ends at the favorites icon. The
                    // comparison is case-sensitive.
                    if (Classes.Config.DATASPACE_ROOM_DEFINITION.Equals(cloudNode.Type))
                    {
                        // ShareFromCloud needs ManageDownloadShare, and an encrypted room gets the
                        // light grey locked icon. For example, a room with ManageDownloadShare and
                        // IsEncrypted both true returns iconRoomLocked_no_use.
                        if(usage == SharingSettings.SharingSettingsUsage.ShareFromCloud)
                        {
                            if (cloudNode.Permissions.ManageDownloadShare)
                            {
                                if (cloudNode.IsEncrypted)
                                {
                                    return this.iconRoomLocked_no_use;
                                }
                                else
                                {
                                    return this.iconRoom;
                                }
                            }
                            else
                            {
                                return this.iconRoomNoPerm;
                            }
                        }
                        else if(usage == SharingSettings.SharingSettingsUsage.CreateUploadAccount)
                        {
                            if (cloudNode.Permissions.ManageUploadShare)
                            {
                                if (cloudNode.IsEncrypted)
                                {
                                    return this.iconRoomLocked;
                                }
                                else
                                {
                                    return this.iconRoom;
                                }
                            }
                            else
                            {
                                return this.iconRoomNoPerm;
                            }
                        }
                        else
                        {
                            
                            // Any other usage needs both Create and ManageDownloadShare. If either
                            // is missing, the plain light grey room icon is used, whether or not
                            // the room is encrypted.
                            if(cloudNode.Permissions.Create && cloudNode.Permissions.ManageDownloadShare)
                            {
                                if (cloudNode.IsEncrypted)
                                {
                                    return this.iconRoomLocked;
                                }
                                else
                                {
                                    return this.iconRoom;
                                }
                            }
                            else
                            {
                                return this.iconRoomNoPerm;
                            }
                            
                        }
                    }
                    else if (Classes.Config.DATASPACE_FOLDER_DEFINITION.Equals(cloudNode.Type))
                    {
                        // Folders follow exactly the same permission and encryption rules as
                        // rooms, with folder icons in place of room icons.
                        if (usage == SharingSettings.SharingSettingsUsage.ShareFromCloud)
                        {
                            if (cloudNode.Permissions.ManageDownloadShare)
                            {
                                if (cloudNode.IsEncrypted)
                                {
                                    return this.iconFolderLocked_no_use;
                                }
                                else
                                {
                                    return this.iconFolder;
                                }
                            }
                            else
                            {
                                return this.iconFolderNoPerm;
                            }
                        }
                        else if (usage == SharingSettings.SharingSettingsUsage.CreateUploadAccount)
                        {
                            if (cloudNode.Permissions.ManageUploadShare)
                            {
                                if (cloudNode.IsEncrypted)
                                {
                                    return this.iconFolderLocked;
                                }
                                else
                                {
                                    return this.iconFolder;
                                }
                            }
                            else
                            {
                                return this.iconFolderNoPerm;
                            }
                        }
                        else
                        {
                            if (cloudNode.Permissions.Create && cloudNode.Permissions.ManageDownloadShare)
                            {
                                if (cloudNode.IsEncrypted)
                                {
                                    return this.iconFolderLocked;
                                }
                                else
                                {
                                    return this.iconFolder;
                                }
                            }
                            else
                            {
                                return this.iconFolderNoPerm;
                            }
                        }
                    }
                    else if (Classes.Config.DATASPACE_FILE_DEFINITION.Equals(cloudNode.Type))
                    {
                        // A file gets a real extension-based icon only in ShareFromCloud with
                        // ManageDownloadShare. Every other usage, or a missing permission, gets
                        // the light grey file icon.
                        if (usage == SharingSettings.SharingSettingsUsage.ShareFromCloud && cloudNode.Permissions.ManageDownloadShare)
                        {
                            return ImageHandler.ConvertBitmapToBitmapImage(ImageHandler.GetIconForExtension(cloudNode.Name));
                        } 
                        return iconFileNoPerm;
                    }
                    else
                    {
                        // Reached for a node whose Type is none of room, folder or file.
                        return this.iconFavoriteFiles;
                    }
                }
                
            }
            // Used when values[0] is not a cloud node or values[1] is not a sharing usage.
            return ImageHandler.GenerateBrandingIcon(false);
        }

        /// <summary>
        /// The tree icons are display-only; any attempt to bind back throws.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
