/*
 * Shows a thumbs-up/thumbs-down feedback window with a free-text box and sends the choice, the
 * text and the user's login name through ThirdPartyApiHandler.SendUserFeedback. Six icons are
 * rendered once from SVG resources at 24 pixels: grey outlines for the idle state, blue outlines
 * for hover and blue filled icons for the selected state. The click and hover handlers share the
 * selected rating (1 for up, -1 for down, 0 before any click) to decide which icon each image
 * shows. Sending ends in a callback that logs an error response and closes the window, as cancel
 * does.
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
using System.Drawing.Imaging;
using System.Reflection;
using System.Windows;
using System.Windows.Media.Imaging;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;

namespace MELNORIX.Ui.WindowControls
{
    /// <summary>
    /// Interaktionslogik für WindowUserFeedback.xaml
    /// </summary>
    public partial class WindowUserFeedback : Window
    {
        /// <summary>
        /// Selected rating: 0 until a thumb is clicked, then 1 or -1 from the clicked image's Tag.
        /// The hover handlers read it so they leave the selected icon alone.
        /// </summary>
        private int _currentSelectedRating;
        public BitmapImage _thumpUpOutline;
        public BitmapImage _thumpDownOutline;
        public BitmapImage _thumpUpOutlineMouseOver;
        public BitmapImage _thumpDownOutlineMouseOver;
        public BitmapImage _thumpUp;
        public BitmapImage _thumpDown;
        private static readonly ILog LOG = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public WindowUserFeedback()
        {
            InitializeComponent();
            LoadContents();
            LoadBrandableContent();
        }

        private void LoadContents()
        {
            // Grey tints the idle outlines; blue tints both the hover outlines and the filled
            // selected icons.
            var colDict = Util.GenerateSvgColorDict(new[] { Config.COLOR_DARK_GREY, Config.COLOR_DARK_GREY, Config.COLOR_DARK_GREY, Config.COLOR_DARK_GREY });
            var colDictMouseOver = Util.GenerateSvgColorDict(new[] { Config.COLOR_BLUE, Config.COLOR_BLUE, Config.COLOR_BLUE, Config.COLOR_BLUE });
            TextBlock_Description.Text = string.Format(Strings.UI_UserFeedback_Description, Globals.ThisAddIn.RegistrySettings.GetInstabrandSettings().ProductName.SettingValue);
            _thumpUpOutline = ImageHandler.GenerateColoredBitmapImageFromSvgBytes(colDict, MELNORIX.Properties.Resources.thumb_up_outline, 24);
            _thumpDownOutline = ImageHandler.GenerateColoredBitmapImageFromSvgBytes(colDict, MELNORIX.Properties.Resources.thumb_down_outline, 24);
            _thumpUp = ImageHandler.GenerateColoredBitmapImageFromSvgBytes(colDictMouseOver, MELNORIX.Properties.Resources.thumb_up, 24);
            _thumpDown = ImageHandler.GenerateColoredBitmapImageFromSvgBytes(colDictMouseOver, MELNORIX.Properties.Resources.thumb_down, 24);
            _thumpUpOutlineMouseOver = ImageHandler.GenerateColoredBitmapImageFromSvgBytes(colDictMouseOver, MELNORIX.Properties.Resources.thumb_up_outline, 24);
            _thumpDownOutlineMouseOver = ImageHandler.GenerateColoredBitmapImageFromSvgBytes(colDictMouseOver, MELNORIX.Properties.Resources.thumb_down_outline, 24);

            // Both thumbs start as grey outlines, matching the unselected rating 0.
            Image_ThumpUp.Source = _thumpUpOutline;
            Image_ThumpDown.Source = _thumpDownOutline;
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
            // This runs in a click handler, so the current dispatcher is the UI thread's; it is
            // passed along with the callback.
            new ThirdPartyApiHandler().SendUserFeedback(_currentSelectedRating, rating_text, name, SendFeedbackCallback, System.Windows.Threading.Dispatcher.CurrentDispatcher);
        }

        private void Button_Cancel_Click(object sender, EventArgs e)
        {
            CloseWindow();
        }

        private void CloseWindow()
        {
            try
            {
                // Setting DialogResult closes a modal window and throws InvalidOperationException
                // when the window was opened with Show, so Close is the fallback.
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
            if (sender is System.Windows.Controls.Image img)
            {
                Button_Send.IsEnabled = true;
                // Tag must be text that parses as an integer. It is stored before the switch, so a
                // value other than "1" or "-1" is kept as the rating but changes no text or icon.
                _currentSelectedRating = int.Parse(img.Tag.ToString());
                switch (img.Tag)
                {
                    // Choosing up fills the up icon in blue and resets down to its grey outline,
                    // so only the chosen thumb looks selected.
                    case "1":
                        SwitchRatingText(Strings.UI_UserFeedback_Satisfied_Textbox_Description);
                        Image_ThumpUp.Source = _thumpUp;
                        Image_ThumpDown.Source = _thumpDownOutline;
                        break;

                    case "-1":
                        // Only the dissatisfied hint inserts the product name.
                        var text = String.Format(Strings.UI_UserFeedback_Dissatisfied_Textbox_Description, Globals.ThisAddIn.RegistrySettings.GetInstabrandSettings().ProductName.SettingValue);
                        SwitchRatingText(text);
                        Image_ThumpUp.Source = _thumpUpOutline;
                        Image_ThumpDown.Source = _thumpDown;
                        break;
                    default:
                        return;
                }
            }
        }

        private void Image_MouseLeave_ThumpUp(object sender, EventArgs e)
        {
            // Hover styling is skipped for the selected thumb. With rating 1, entering or leaving
            // the up image keeps the filled blue icon, while the down image still toggles between
            // its grey and blue outlines.
            if (_currentSelectedRating != 1)
                Image_ThumpUp.Source = _thumpUpOutline;
        }

        private void Image_MouseEnter_ThumpUp(object sender, EventArgs e)
        {
            if (_currentSelectedRating != 1)
                Image_ThumpUp.Source = _thumpUpOutlineMouseOver;
        }

        private void Image_MouseLeave_ThumpDown(object sender, EventArgs e)
        {
            if (_currentSelectedRating != -1)
                Image_ThumpDown.Source = _thumpDownOutline;
        }

        private void Image_MouseEnter_ThumpDown(object sender, EventArgs e)
        {
            if (_currentSelectedRating != -1)
                Image_ThumpDown.Source = _thumpDownOutlineMouseOver;
        }

        private void TextBox_RatingText_GotFocus(object sender, RoutedEventArgs e)
        {
            TextBlock_RatingText.Visibility = Visibility.Hidden;
        }

        private void TextBox_RatingText_LostFocus(object sender, RoutedEventArgs e)
        {
            // The placeholder text block, hidden on focus, returns on leaving only when the box is
            // still empty.
            if (TextBox_RatingText.Text.Length == 0)
            {
                TextBlock_RatingText.Visibility = Visibility.Visible;
            }
        }

        private void SwitchRatingText(string text)
        {
            Label_RatingText.Content = text;
        }

        private void SendFeedbackCallback(object result)
        {
            // Content containing the text "error" is logged as an exception; a result that is not
            // a RestResponse is not inspected.
            if (result is RestResponse res && res.Content.Contains("error"))
                Config.LogException(LOG, res.Content, new Classes.Exceptions.DracoonAddInException(res.Content, Classes.Exceptions.AddInExceptionCauses.Unknown));

            // The window closes after every send, whether or not an error was logged.
            CloseWindow();
        }
    }
}
