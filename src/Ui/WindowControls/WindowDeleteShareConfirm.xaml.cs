/*
 * Shows a confirmation dialog that lists the given shares under the branded product name. It
 * reports the user's choice through DialogResult: true for confirm, false for cancel.
 */
using MELNORIX.Classes.Utils;
using MELNORIX.Ui.UiModels;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace MELNORIX.Ui.WindowControls
{
    /// <summary>
    /// Interaction logic for WindowDeleteShareConfirm.xaml
    /// </summary>
    public partial class WindowDeleteShareConfirm : Window
    {
        public WindowDeleteShareConfirm(List<ShareInfoMessageContainer> messages)
        {
            InitializeComponent();
            LoadContents(messages);
        }


        private void LoadContents(List<ShareInfoMessageContainer> messages)
        {
            Title = $"{Globals.ThisAddIn.RegistrySettings.GetInstabrandSettings().ProductName.SettingValue} - {Properties.Strings.UI_Confirm_DeleteShare_Title}";
            Icon = ImageHandler.ConvertBitmapToBitmapImage(ImageHandler.LoadBrandingImage(ImageHandler.BrandingImageType.Squared, ImageHandler.WINDOW_ICON_SIZE, ImageHandler.WINDOW_ICON_SIZE));

            // The grid binds directly to the caller's list, so each item in that list becomes one
            // row.
            DataGrid_Entries.ItemsSource = messages;
        }

        private void Button_Confirm_Clicked(object sender, System.EventArgs e)
        {
            try
            {
                // DialogResult can only be set when the window was opened with ShowDialog;
                // otherwise WPF throws InvalidOperationException, and the catch falls back to a
                // plain Close so the button still dismisses the window.
                this.DialogResult = true;
            }
            catch (System.Exception)
            {
                this.Close();
            }
        }

        private void Button_Cancel_Clicked(object sender, System.EventArgs e)
        {
            try
            {
                this.DialogResult = false;
            }
            catch (System.Exception)
            {
                this.Close();
            }
        }
    }
}
