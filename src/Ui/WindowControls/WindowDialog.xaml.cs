/*
 * Modal message dialog that shows a text, an optional image and an optional hyperlink under a
 * branded title and icon. The constructor fills in the content first and then the title. The OK
 * button and the hyperlink are the only interactions, and the link is opened by the system rather
 * than inside the window.
 */
using MELNORIX.Classes;
using MELNORIX.Classes.Utils;
using log4net;
using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;

namespace MELNORIX.Ui.WindowControls
{
    /// <summary>
    /// Interaktionslogik für WindowDialog.xaml
    /// </summary>
    public partial class WindowDialog : Window
    {
        private static readonly ILog LOG = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public WindowDialog(BitmapImage image, string title, string message, string hyperlinkText, string hyperlinkURL)
        {
            InitializeComponent();
            LoadContents(image, message, hyperlinkText, hyperlinkURL);
            LoadBrandableContent(title);
        }

        
        private void LoadContents(BitmapImage image, string message, string hyperlinkText, string hyperlinkURL)
        {
            // The message is shown as given, so braces in it appear literally.
            TextBlock_Description.Text = message;

            // show image
            if(image != null)
            {
                this.Image_Description.Visibility = Visibility.Visible;
                this.Image_Description.Source = image;
            }

            // show hyperlink if hyperlink url is set
            if (!string.IsNullOrWhiteSpace(hyperlinkURL))
            {
                try
                {
                    // Parsed before anything is made visible, so a string that is not an absolute
                    // URI throws here, is logged, and leaves the link hidden.
                    Uri url = new Uri(hyperlinkURL);

                    this.TextBlock_Hyperlink_Description.Visibility = Visibility.Visible;

                    // Empty or whitespace link text falls back to showing the raw URL.
                    if (string.IsNullOrWhiteSpace(hyperlinkText))
                    {
                        this.Hyperlink_TextBlock_Wording.Text = hyperlinkURL;
                    }
                    else
                    {
                        this.Hyperlink_TextBlock_Wording.Text = hyperlinkText;
                    }

                    this.Hyperlink_Description.NavigateUri = url;
                }
                catch (Exception ex)
                {
                    Config.LogException(LOG, "", ex);
                }
            }
        }

        internal void LoadBrandableContent(string title)
        {
            // The title is appended with no separator, so product name "Tool" and title " - Info"
            // give "Tool - Info".
            this.Title = $"{Globals.ThisAddIn.RegistrySettings.GetInstabrandSettings().ProductName.SettingValue}" + title;
            this.Icon = ImageHandler.ConvertBitmapToBitmapImage(ImageHandler.LoadBrandingImage(ImageHandler.BrandingImageType.Squared, ImageHandler.WINDOW_ICON_SIZE, ImageHandler.WINDOW_ICON_SIZE));
        }

        private void CloseWindow()
        {
            try
            {
                // Throws when the window was not opened with ShowDialog; Close is the fallback.
                DialogResult = false;
            }
            catch (Exception)
            {
                this.Close();
            }
        }

        private void Button_OK_Click(object sender, EventArgs e)
        {
            CloseWindow();
        }

        private void RequestNavigate_Hyperlink(object sender, RequestNavigateEventArgs e)
        {
            // Hands the absolute URI to the operating system to open in its default handler.
            // Marking the event handled stops the Hyperlink from navigating itself.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }
    }
}
