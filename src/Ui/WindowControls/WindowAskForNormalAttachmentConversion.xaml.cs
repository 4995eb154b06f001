/*
 * Asks the user whether the attachments listed in a grid should be converted, and lets them drop
 * entries first. The caller reads returnState after the dialog closes. The description text and
 * the meaning of the No button both depend on the MailBodyCryptoEnabled general option.
 */
using MELNORIX.Classes.OutlookHandling;
using MELNORIX.Classes.Utils;
using MELNORIX.Properties;
using MELNORIX.Ui.UiModels;
using MELNORIX.Ui.UserControls;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace MELNORIX.Ui.WindowControls
{
    /// <summary>
    /// Interaktionslogik für WindowAskForNormalAttachmentConversion.xaml
    /// </summary>
    public partial class WindowAskForNormalAttachmentConversion : Window
    {
        private ObservableCollection<ShareInfoContainer> attachmentInformations;

        public enum ReturnState
        {
            Convert,
            NoConvert,
            Cancel
        }
        /// <summary>
        /// Stays Cancel when the window is closed without pressing Yes or No.
        /// </summary>
        public ReturnState returnState = ReturnState.Cancel;

        public WindowAskForNormalAttachmentConversion(ObservableCollection<ShareInfoContainer> attachmentInformations)
        {
            this.attachmentInformations = attachmentInformations;

            InitializeComponent();
            this.LoadContents();
        }

        private void LoadContents()
        {
            this.Title = string.Format("{0} - {1}", Globals.ThisAddIn.RegistrySettings.GetInstabrandSettings().ProductName.SettingValue, Strings.UI_NormalAttachmentConversion_Title);
            this.Icon = ImageHandler.ConvertBitmapToBitmapImage(ImageHandler.LoadBrandingImage(ImageHandler.BrandingImageType.Squared, ImageHandler.WINDOW_ICON_SIZE, ImageHandler.WINDOW_ICON_SIZE));

            string description = string.Format(
                Strings.UI_NormalAttachmentConversion_TextBlock_Description, 
                Globals.ThisAddIn.RegistrySettings.GetInstabrandSettings().ProductName.SettingValue
                );

            // With the mail body crypto option on, the description is replaced rather than
            // extended.
            if (Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().MailBodyCryptoEnabled.SettingValue)
            {
                description = string.Format(
                    Strings.Text_MailBodyCrypto_NormalAttachmentsCantBeSent_Info,
                    Globals.ThisAddIn.RegistrySettings.GetInstabrandSettings().ProductName.SettingValue
                    );
            }

            this.TextBlock_Description.Text = description;
        }

        private void Button_RemoveEntry_Clicked(object sender, EventArgs e)
        {
            Button button = sender as Button;

            if (button != null)
            {
                ShareInfoContainer infoContainer = button.DataContext as ShareInfoContainer;

                if (infoContainer != null)
                {
                    // Removes the entry from the caller's own collection, so the caller sees the
                    // shortened list, and because the collection is observable the grid refreshes.
                    attachmentInformations.Remove(infoContainer);
                }
            }
        }
        private void Button_Yes_Clicked(object sender, EventArgs e)
        {
            try
            {
                returnState = ReturnState.Convert;
                // Setting DialogResult throws when the window was not opened with ShowDialog; the
                // catch then just closes it, and returnState is already set.
                DialogResult = true;
            }
            catch (Exception)
            {
                this.Close();
            }
        }
        private void Button_No_Clicked(object sender, EventArgs e)
        {
            try
            {
                // With mail body crypto on, No is reported the same as closing the window: Cancel
                // with a false DialogResult. Otherwise it means NoConvert with a true
                // DialogResult.
                if (Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().MailBodyCryptoEnabled.SettingValue)
                {
                    returnState = ReturnState.Cancel;
                    DialogResult = false;
                }
                else
                {
                    returnState = ReturnState.NoConvert;
                    DialogResult = true;
                }
            }
            catch (Exception)
            {
                this.Close();
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The grid is bound here, once the window has loaded, to the same collection that
            // Button_RemoveEntry_Clicked edits.
            DataGrid_Entries.ItemsSource = attachmentInformations;
        }
    }
}
