/*
 * Sets the UI culture from the add-in's language id, then loads two illustration images and scales
 * them to fit their Image elements. For language id 1031 the images without a suffix are loaded;
 * for any other id the "_en" versions are loaded. Each bitmap is scaled so that its pixel width
 * equals the element's width times the device scaling factor.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using MELNORIX.Classes.Utils;
using MELNORIX.Properties;
using MELNORIX.Ui.WindowControls;

namespace MELNORIX.Ui.UserControls
{
    public partial class UserControlSettingsReset
    {
        public UserControlSettingsReset()
        {
            InitializeComponent();
            // Set after InitializeComponent, so it only affects culture-dependent lookups made
            // later on this thread.
            System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(Globals.ThisAddIn.GetLanguageId());
            LoadImage1();
            LoadImage2();
        }

        private void LoadImage1()
        {
            BitmapImage image = new BitmapImage();
            image.BeginInit();
            if (Globals.ThisAddIn.GetLanguageId() == 1031)
            {
                image.UriSource = new Uri("pack://application:,,,/MELNORIX;component/Resources/welcome_feature1.PNG", UriKind.Absolute);
            }
            else
            {
                image.UriSource = new Uri("pack://application:,,,/MELNORIX;component/Resources/welcome_feature1_en.PNG", UriKind.Absolute);

            }
            // EndInit has to finish before PixelWidth is read for the scale factor.
            image.EndInit();
            // Example: element width 400, scaling factor 1.5 and a 1200-pixel-wide image give 400
            // × 1.5 / 1200 = 0.5, so the result is 600 pixels wide; the same factor on both axes
            // keeps the aspect ratio.
            var scaleFactor = ((Image_Description.Width) * ImageHandler.GenerateDeviceScalingFactor()) / image.PixelWidth;

            var resizedImage = new TransformedBitmap();
            resizedImage.BeginInit();
            resizedImage.Source = image;
            resizedImage.Transform = new ScaleTransform(scaleFactor, scaleFactor);
            resizedImage.EndInit();
            
            Image_Description.Source = resizedImage;
        }

        private void LoadImage2()
        {
            BitmapImage image = new BitmapImage();
            image.BeginInit();
            if (Globals.ThisAddIn.GetLanguageId() == 1031)
            {
                image.UriSource = new Uri("pack://application:,,,/MELNORIX;component/Resources/welcome_feature2.PNG", UriKind.Absolute);
            }
            else
            {
                image.UriSource = new Uri("pack://application:,,,/MELNORIX;component/Resources/welcome_feature2_en.PNG", UriKind.Absolute);
            }

            image.EndInit();
            // Uses the same width-based scaling as LoadImage1, here sized to the second image
            // element.
            var scaleFactor = ((Image_Description2.Width) * ImageHandler.GenerateDeviceScalingFactor()) / image.PixelWidth;

            var resizedImage = new TransformedBitmap();
            resizedImage.BeginInit();
            resizedImage.Source = image;
            resizedImage.Transform = new ScaleTransform(scaleFactor, scaleFactor);
            resizedImage.EndInit();

            Image_Description2.Source = resizedImage;
        }
    }
}
