/*
 * Shows a dialog that hosts one content control passed in by the caller and adapts its title, icon
 * and buttons to the control's type. The constructor loads the XAML, stores the control and then
 * calls LoadContents, which places the control in Grid_Content. On closing, the checkbox state is
 * written to the UI settings only for the disable-add-in guide, but the UI settings are saved in
 * every case.
 */
using MELNORIX.Classes;
using MELNORIX.Classes.Utils;
using MELNORIX.Ui.UserControls;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace MELNORIX.Ui.WindowControls
{
    public partial class WindowHowTo : System.Windows.Window
    {
        private UIElement contentUserControl;
        public WindowHowTo(UIElement contentUserControl)
        {
            InitializeComponent();
            this.contentUserControl = contentUserControl;
            LoadContents();
        }

        private void LoadContents()
        {
            // For the disable-add-in control the title is the product name, a dash and the how-to
            // title. For the settings-reset control it is the product name alone. Any other
            // control keeps the title set in XAML.
            if(contentUserControl is UserControlHowToDisableAddIn)
            {
                this.Title = String.Format("{0} - {1}", Globals.ThisAddIn.RegistrySettings.GetInstabrandSettings().ProductName.SettingValue, Properties.Strings.UI_HowTo_Title);
            }
            if (contentUserControl is UserControlSettingsReset)
            {
                this.Title = String.Format("{0}", Globals.ThisAddIn.RegistrySettings.GetInstabrandSettings().ProductName.SettingValue);
            }
            //set instabrand icon
            this.Icon = ImageHandler.ConvertBitmapToBitmapImage(ImageHandler.LoadBrandingImage(ImageHandler.BrandingImageType.Squared, ImageHandler.WINDOW_ICON_SIZE, ImageHandler.WINDOW_ICON_SIZE));

            // The control is added only when the grid is empty, so it is never attached twice.
            if (Grid_Content.Children.Count == 0)
            {
                Grid_Content.Children.Add(contentUserControl);
            }
            if (contentUserControl is UserControlSettingsReset)
            {
                Button_OK.Content = Properties.Strings.UI_SettingsReset_NoThanks;
                Button_SpecialAction.Content = Properties.Strings.UI_SettingsReset_YesToSettings;
                Button_SpecialAction.Visibility = Visibility.Visible;
                CheckBox_ShowNotAgain.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Setting DialogResult throws InvalidOperationException when the window was not opened
        /// with ShowDialog, and the catch then closes it plainly.
        /// </summary>
        internal void Button_OK_Click(object sender, EventArgs e)
        {
            try
            {
                this.DialogResult = true;
            }
            catch (Exception)
            {
                Close();
            }
        }

        internal void Button_SpecialAction_Click(object sender, EventArgs e)
        {
            // Raising Click on Button_OK runs the OK handling first, which ends this dialog before
            // the settings window opens.
            Button_OK.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            Util.ShowOwnerModalDialog(new WindowSettings(WindowSettings.WindowUsageTypes.Default, false, false));
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (contentUserControl is UserControlHowToDisableAddIn)
            {
                // The checkbox is inverted: checked means the popup should no longer show.
                Globals.ThisAddIn.RegistrySettings.GetUiSettings().ConversionInformationPopupVisible.SettingValue = !CheckBox_ShowNotAgain.IsChecked.Value;
            }
            Globals.ThisAddIn.RegistrySettings.GetUiSettings().Save();
        }
    }
}
