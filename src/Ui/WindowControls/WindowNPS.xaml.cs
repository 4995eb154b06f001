/*
 * Shows a 0-to-10 recommendation survey window and sends the chosen score, the typed text and the
 * user's login name through ThirdPartyApiHandler.SendNPS along with a callback. Clicking a rating
 * button stores the score, enables sending and swaps a hint label depending on the score. The
 * callback logs a response whose content contains "error" and then closes the window, as cancel
 * does. Closing works whether the window was shown modal or not.
 */
using MELNORIX.Classes;
using MELNORIX.Classes.Communication;
using MELNORIX.Classes.Utils;
using MELNORIX.Properties;
using log4net;
using Newtonsoft.Json;
using RestSharp;
using Svg;
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace MELNORIX.Ui.WindowControls
{
    /// <summary>
    /// Interaktionslogik für WindowNPS.xaml
    /// </summary>
    public partial class WindowNPS : Window
    {
        /// <summary>
        /// Score of the last clicked rating button; stays -1 until a button is clicked.
        /// </summary>
        private int currentSelectedRating = -1;
        private static readonly ILog LOG = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public WindowNPS()
        {
            InitializeComponent();
            LoadContents();
            LoadBrandableContent();
        }

        private void LoadContents()
        {
            TextBlock_Description.Text = string.Format(Strings.UI_Nps_Description, Globals.ThisAddIn.RegistrySettings.GetInstabrandSettings().ProductName.SettingValue);
        }

        internal void LoadBrandableContent()
        {
            Title = $"{Globals.ThisAddIn.RegistrySettings.GetInstabrandSettings().ProductName.SettingValue}";
            Icon = ImageHandler.ConvertBitmapToBitmapImage(ImageHandler.LoadBrandingImage(
                    ImageHandler.BrandingImageType.Squared,
                    ImageHandler.WINDOW_ICON_SIZE,
                    ImageHandler.WINDOW_ICON_SIZE));
        }

        private void Button_Send_Click(object sender, EventArgs e)
        {
            var rating_text = TextBox_RatingText.Text;
            var name = Globals.ThisAddIn.RegistrySettings.GetUserRegistrySettings().UserLoginName.SettingValue;
            // This runs in a click handler, so the current dispatcher is the UI thread's, and it
            // is handed over together with the callback.
            new ThirdPartyApiHandler().SendNPS(currentSelectedRating, rating_text, name, SendNPSCallback, System.Windows.Threading.Dispatcher.CurrentDispatcher);
        }

        private void Button_Cancel_Click(object sender, EventArgs e)
        {
            CloseWindow();
        }

        private void CloseWindow()
        {
            try
            {
                // Setting DialogResult closes a window opened with ShowDialog; for a window opened
                // with Show, WPF throws InvalidOperationException, and the catch falls back to
                // Close.
                DialogResult = false;
            }
            catch (Exception)
            {
               //Dialog has not been shown modal
                Close();
            }
        }

        private void Rating_Change_Click(object sender, EventArgs e)
        {
            if (sender is RadioButton radioButton)
            {
                Button_Send.IsEnabled = true;
                // Tag holds the score as text and is parsed before the switch, so a tag outside
                // the listed cases is still stored as the score and only the hint stays unchanged.
                currentSelectedRating = int.Parse(radioButton.Tag.ToString());  
                // The cases are string literals, so Tag must be a string. For example, a tag of
                // "7" shows the unlikely hint with the product name filled in, while "9" or "10"
                // shows the likely hint.
                switch (radioButton.Tag)
                {
                    case "0":
                    case "1":
                    case "2":
                    case "3":
                    case "4":
                    case "5":
                    case "6":
                    case "7":
                    case "8":
                        SwitchRatingText(string.Format(Strings.UI_Nps_Unlikely_Hint, Globals.ThisAddIn.RegistrySettings.GetInstabrandSettings().ProductName.SettingValue));
                        break;

                    case "9":
                    case "10":
                        SwitchRatingText(Strings.UI_Nps_Likely_Hint);
                        break;
                    default:
                        return;
                }
            }
        } 

        private void TextBox_RatingText_GotFocus(object sender, RoutedEventArgs e)
        {
            TextBlock_RatingText.Visibility = Visibility.Hidden;
        }

        private void TextBox_RatingText_LostFocus(object sender, RoutedEventArgs e)
        {
            // The placeholder text block is hidden while the box has focus and comes back on
            // leaving only if nothing was typed.
            if (TextBox_RatingText.Text.Length == 0)
            {
                TextBlock_RatingText.Visibility = Visibility.Visible;
            }
        }

        private void SwitchRatingText(string text)
        {
            Label_RatingText.Content = text;
        }

        private void SendNPSCallback(object result)
        {
            // Only a RestResponse whose content contains the text "error" is logged; any other
            // result goes straight to closing.
            if (result is RestResponse res && res.Content.Contains("error"))
                Config.LogException(LOG, res.Content, new Classes.Exceptions.DracoonAddInException(res.Content, Classes.Exceptions.AddInExceptionCauses.Unknown));

            // The window closes after every send, whether or not an error was logged.
            CloseWindow();
        }
    }
}
