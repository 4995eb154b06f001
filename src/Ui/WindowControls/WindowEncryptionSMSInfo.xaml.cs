/*
 * Shows a message and a password in a dialog whose UI culture comes from the add-in's language
 * setting, and lets the user reveal, hide and copy the password. The password is held in two
 * fields, a masked PasswordBox and a plain TextBox, each inside its own border. The eye icons swap
 * which border is visible and copy the value across. The copy button reads from whichever field is
 * showing. A two-second DispatcherTimer hides the copy confirmation text again.
 */
using MELNORIX.Classes;
using MELNORIX.Classes.Utils;
using MELNORIX.Properties;
using log4net;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace MELNORIX.Ui.WindowControls
{

    public partial class WindowEncryptionSMSInfo : Window
    {

        private static readonly ILog LOG = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// LoadContent creates this timer, and the constructor calls LoadContent, so it exists
        /// before the copy handler or the tick handler can use it.
        /// </summary>
        DispatcherTimer timer;

        public WindowEncryptionSMSInfo(string message, string currentUsedPassword)
        {
            InitializeComponent();
            // This is set after InitializeComponent, so it affects resource strings looked up
            // later on this thread, such as the copy feedback text.
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(Globals.ThisAddIn.GetLanguageId());

            LoadIcons();
            LoadContent(message, currentUsedPassword);
        }

        private void LoadIcons()
        {
            // All four color slots get the same dark grey, so every icon below is drawn in one
            // color.
            Dictionary<string, Color> svgColorDict = Util.GenerateSvgColorDict(
                    Config.COLOR_DARK_GREY,
                    Config.COLOR_DARK_GREY,
                    Config.COLOR_DARK_GREY,
                    Config.COLOR_DARK_GREY
                );

            Icon = ImageHandler.ConvertBitmapToBitmapImage(ImageHandler.LoadBrandingImage(ImageHandler.BrandingImageType.Squared, ImageHandler.WINDOW_ICON_SIZE, ImageHandler.WINDOW_ICON_SIZE));
            Image_PasswordBox_Password.Source = ImageHandler.GenerateColoredBitmapImageFromSvgBytes(svgColorDict, Properties.Resources.ico_hidden_password, (int)Image_PasswordBox_Password.Width);
            Image_TextBox_Password.Source = ImageHandler.GenerateColoredBitmapImageFromSvgBytes(svgColorDict, Properties.Resources.ico_visible_password, (int)Image_TextBox_Password.Width);
            Image_PasswordCopy.Source = ImageHandler.GenerateColoredBitmapImageFromSvgBytes(svgColorDict, Properties.Resources.ico_clipboard_copy, (int)Image_PasswordCopy.Width);
        }

        private void LoadContent(string message, string currentUsedPassword)
        {

            timer = new DispatcherTimer()
            {
                Interval = new TimeSpan(0, 0, 0, 2, 0)
            };
            // Each tick hides the feedback and stops the timer, so the text disappears about two
            // seconds after a copy and the timer does not keep firing.
            timer.Tick += new EventHandler(HideButtonActionTextBlockTimerEvent);

            Title = Globals.ThisAddIn.RegistrySettings.GetInstabrandSettings().ProductName.SettingValue;

            TextBlock_Description.Text = message;
            PasswordBox_Password.Password = currentUsedPassword;
        }

        private void HideButtonActionTextBlockTimerEvent(object o, EventArgs args)
        {
            TextBlock_ButtonAction_Feedback.Visibility = Visibility.Hidden;
            timer.Stop();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Activate();
        }

        private void Button_PasswordCopy_Clicked(object sender, EventArgs e)
        {
            System.Windows.Clipboard.Clear();

            // The visible field is read because the two fields are only synchronized when the user
            // toggles between them, so the hidden one may hold an older value after typing.
            if (Border_TextBoxPassword.Visibility == Visibility.Visible)
            {
                System.Windows.Clipboard.SetText(TextBox_Password.Text);
            }
            else
            {
                System.Windows.Clipboard.SetText(PasswordBox_Password.Password);
            }

            TextBlock_ButtonAction_Feedback.Text = Strings.UI_TextBlock_ButtonAction_Feedback_CopyDone;
            TextBlock_ButtonAction_Feedback.Visibility = Visibility.Visible;
            timer.Start();
        }

        private void Image_PasswordBox_Password_Clicked(object sender, EventArgs e)
        {
            Border_PasswordBoxPassword.Visibility = Visibility.Hidden;
            Border_TextBoxPassword.Visibility = Visibility.Visible;
            TextBox_Password.Text = PasswordBox_Password.Password;
            TextBox_Password.Focus();
            TextBox_Password.SelectionStart = TextBox_Password.Text.Length;
        }

        private void Image_TextBox_Password_Clicked(object sender, EventArgs e)
        {
            Border_PasswordBoxPassword.Visibility = Visibility.Visible;
            Border_TextBoxPassword.Visibility = Visibility.Hidden;
            PasswordBox_Password.Password = TextBox_Password.Text;
            PasswordBox_Password.Focus();
            // PasswordBox has no public caret position, so its non-public Select method is invoked
            // by reflection with start equal to the password length and length 0. This puts the
            // caret at the end, as the TextBox branch does with SelectionStart.
            PasswordBox_Password.GetType().GetMethod("Select", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).
                      Invoke(PasswordBox_Password, new object[] { PasswordBox_Password.Password.Length, 0 });
        }

        private void Button_OK_Clicked(object sender, EventArgs e)
        {
            try
            {
                // This throws when the window was not shown modally; the catch then closes the
                // window instead.
                this.DialogResult = true;
            }
            catch (Exception)
            {
                this.Close();
            }
        }

    }



}
