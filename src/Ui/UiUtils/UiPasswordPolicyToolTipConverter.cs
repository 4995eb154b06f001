/*
 * Turns a bool that says whether a password rule is met into tooltip visuals for a WPF binding.
 * The constructor prepares two 16-pixel SVG icons, a green check and a dark grey dot, plus a green
 * brush and a black color, once per converter instance. Convert then picks between them by the
 * binding parameter.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Resources;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using MELNORIX.Classes;
using MELNORIX.Classes.Utils;

namespace MELNORIX.Ui.UiUtils
{
    public class UiPasswordPolicyToolTipConverter : IValueConverter
    {
        private readonly BitmapSource IMAGE_ISFULFILLED;
        private readonly BitmapSource IMAGE_ISNOTFULFILLED;
        private readonly SolidColorBrush COLOR_ISFULFILLED;
        private readonly System.Windows.Media.Color COLOR_ISNOTFULFILLED;

        public UiPasswordPolicyToolTipConverter()
        {
            // The icons are rendered from SVG resource bytes once here, so each Convert call only
            // returns an already built bitmap.
            IMAGE_ISFULFILLED = ImageHandler.GenerateColoredBitmapImageFromSvgBytes(Util.GenerateSvgColorDict(Config.COLOR_GREEN), Properties.Resources.ico_check_bordered, 16);
            IMAGE_ISNOTFULFILLED = ImageHandler.GenerateColoredBitmapImageFromSvgBytes(Util.GenerateSvgColorDict(Config.COLOR_DARK_GREY), Properties.Resources.ico_single_dot, 16);
            // The A, R, G and B parts of Config.COLOR_GREEN are copied one by one into a
            // System.Windows.Media color for the brush.
            COLOR_ISFULFILLED = new SolidColorBrush(System.Windows.Media.Color.FromArgb(Config.COLOR_GREEN.A, Config.COLOR_GREEN.R, Config.COLOR_GREEN.G, Config.COLOR_GREEN.B));
            COLOR_ISNOTFULFILLED = System.Windows.Media.Colors.Black;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool)
            {
                var isFulfilled = (bool)value;

                // The binding's ConverterParameter picks the output: "fulfilled" gives an icon and
                // "infoForeground" gives a color. Any other parameter, a non-string one or a
                // non-bool value falls through to null.
                switch (parameter as string)
                {
                    case "fulfilled":
                        return isFulfilled ? IMAGE_ISFULFILLED : IMAGE_ISNOTFULFILLED;
                    case "infoForeground":
                        return isFulfilled ? COLOR_ISFULFILLED : COLOR_ISNOTFULFILLED;
                }
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
