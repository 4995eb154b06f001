/*
 * Turns share list cell values into display text or icons. The binding's ConverterParameter string
 * and the target type select the case, and the checks run in order: "create" dates, "expire"
 * dates, "protection" and "encryption" flags, then file names with their node type. Anything
 * unmatched gives null. Conversion runs one way only.
 */
using MELNORIX.Classes;
using MELNORIX.Classes.Utils;
using MELNORIX.Ui.WindowControls;
using Dracoon.Sdk.Model;
using System;
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace MELNORIX.Ui.UiUtils
{
    public class UiSharesValueConverter : IMultiValueConverter
    {
        /// <summary>
        /// Rendered once per converter instance at 16 pixels, for every row.
        /// </summary>
        private System.Windows.Media.Imaging.BitmapSource iconRoom = ImageHandler.GenerateColoredBitmapImageFromSvgBytes(Util.GenerateSvgColorDict(Config.COLOR_DARK_GREY), Properties.Resources.ico_room,16);
        private System.Windows.Media.Imaging.BitmapSource iconFolder =ImageHandler.GenerateColoredBitmapImageFromSvgBytes(Util.GenerateSvgColorDict(Config.COLOR_DARK_GREY), Properties.Resources.ico_folder,16);
        private System.Windows.Media.Imaging.BitmapSource iconIsProtected= ImageHandler.GenerateColoredBitmapImageFromSvgBytes(Util.GenerateSvgColorDict(Config.COLOR_DARK_GREY), Properties.Resources.ico_section_protection,16);
        private System.Windows.Media.Imaging.BitmapSource iconIsEncrypted = ImageHandler.GenerateColoredBitmapImageFromSvgBytes(Util.GenerateSvgColorDict(Config.COLOR_DARK_GREY), Properties.Resources.ico_encrypted_item,16);

        public object Convert(object[] value, Type targetType, object parameter, CultureInfo culture)
        {
            // Converts the date to local time and formats it with the current thread culture's
            // short date and short time patterns, joined by a space. A UTC value is shifted before
            // formatting.
            if (value[0] is DateTime date && parameter is string passedParameter && passedParameter.Equals("create"))
            {
                return $"{date.ToLocalTime().ToString(Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern)} {date.ToLocalTime().ToString(Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortTimePattern)}";
            }
            
            // Expiry shows the short date only, with no time.
            if (value[0] is DateTime expireDate && parameter is string passedExpireParameter && passedExpireParameter.Equals("expire"))
            {
                return $"{expireDate.ToLocalTime().ToString(Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern)}";
            }

            // For a true flag this returns the icon; for false it returns null, so nothing is
            // drawn.
            if (value[0] is bool sectionProtected && parameter is string passedSectionParameter && passedSectionParameter.Equals("protection") && targetType == typeof(ImageSource))
            {
                if (sectionProtected) return iconIsProtected;
                else return null;
            }

            if (value[0] is bool sectionEncrypted && parameter is string passedEncryptedParameter && passedEncryptedParameter.Equals("encryption") && targetType == typeof(ImageSource))
            {
                if (sectionEncrypted) return iconIsEncrypted;
                else return null;
            }

            if (value[0] is string filename && !string.IsNullOrWhiteSpace(filename) && targetType == typeof(ImageSource))
            {
                // In this case values[1] must be a boxed NodeType; the cast throws for anything
                // else.
                NodeType type = (NodeType)value[1];
                if (type == NodeType.Folder) return iconFolder;
                else if(type == NodeType.Room) return iconRoom;

                // For files, the shell icon is looked up by file name, so the extension decides
                // the picture.
                return ImageHandler.ConvertBitmapToBitmapImage(ImageHandler.GetIconForFile(filename, ImageHandler.ShellIconSize.SmallIcon));
            }

            return null;
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
