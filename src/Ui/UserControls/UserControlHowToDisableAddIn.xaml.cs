using MELNORIX.Ui.UiUtils;
using System.Windows.Controls;

namespace MELNORIX.Ui.UserControls
{
    /// <summary>
    /// Interaktionslogik für UserControlHowToDisableAddIn.xaml
    /// </summary>
    public partial class UserControlHowToDisableAddIn : UserControl
    {
        /// <summary>
        /// initializes the used controls
        /// </summary>
        public UserControlHowToDisableAddIn()
        {
            InitializeComponent();
            // The description text embeds the product name from the branding registry settings, so
            // it is formatted at construction rather than fixed in the XAML.
            LoadContents();
        }

        /// <summary>
        /// method to set the dynamic contents of the controls
        /// </summary>
        private void LoadContents()
        {
            UiUtil.SetFormattedUiText(TextBlock_Description, string.Format(Properties.Strings.UI_HowTo_DisableAddIn_TextBlock_Description, Globals.ThisAddIn.RegistrySettings.GetInstabrandSettings().ProductName.SettingValue));
        }
    }
}
