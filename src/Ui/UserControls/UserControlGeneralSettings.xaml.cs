/*
 * Backs the general settings panel. It fills radio buttons, a size spinner and a link-style combo
 * box from the general options of the shared Globals.ThisAddIn.RegistrySettings, disables controls
 * whose setting may not be changed, and writes everything back when Save is called. The
 * constructor runs InitializeComponent, LoadIcons, LoadContents and CheckPolicies in that order,
 * because CheckPolicies reads the radio state that LoadContents sets. Event handlers keep the
 * spinner's enabled state and a sample link text in step with the user's choices.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using MELNORIX.Classes;
using OaiConfiguration = MELNORIX.Classes.OaiConfiguration;
using MELNORIX.Classes.OutlookHandling;
using MELNORIX.Classes.Utils;
using MELNORIX.Ui.UiUtils;
using MELNORIX.Properties;

namespace MELNORIX.Ui.UserControls
{
    /// <summary>
    /// Interaktionslogik für UserControlGeneralSettings.xaml
    /// </summary>
    public partial class UserControlGeneralSettings
    {
        /// <summary>
        /// Mode passed to the constructor and kept in _usage; Default applies when none is given.
        /// </summary>
        public enum GeneralSettingsUsage
        {
            Default,
            DefaultPassword
        }

        private readonly GeneralSettingsUsage _usage;

        /// <summary>
        /// initializes the used usercontrols
        /// </summary>
        public UserControlGeneralSettings(GeneralSettingsUsage usage = GeneralSettingsUsage.Default)
        {
            // Must come first because every later step sets properties on the named XAML controls.
            InitializeComponent();
            _usage = usage;
            LoadIcons();
            LoadContents();
            CheckPolicies();
        }

        /// <summary>
        /// method to load the used icons into the controls
        /// </summary>
        private void LoadIcons()
        {
            // One dark grey color fills all four slots of the SVG color dictionary, so the section
            // icons render in a single tone. Each icon is sized to its Image control's width.
            var colorDict = Util.GenerateSvgColorDict(Config.COLOR_DARK_GREY, Config.COLOR_DARK_GREY, Config.COLOR_DARK_GREY, Config.COLOR_DARK_GREY);

            Image_Protection_Section.Source = ImageHandler.GenerateColoredBitmapImageFromSvgBytes(colorDict, Properties.Resources.ico_section_protection, (int)Image_Protection_Section.Width);
            Image_StackPanel_AutoConversionSizes.Source = ImageHandler.GenerateColoredBitmapImageFromSvgBytes(colorDict, Properties.Resources.ico_section_automaticconversion, (int)Image_StackPanel_AutoConversionSizes.Width);
            Image_StackPanel_MobileNumberHandling.Source = ImageHandler.GenerateColoredBitmapImageFromSvgBytes(colorDict, Properties.Resources.ico_section_mobilenumber, (int)Image_StackPanel_MobileNumberHandling.Width);
            Image_StackPanel_ShareLinkSettings.Source = ImageHandler.GenerateColoredBitmapImageFromSvgBytes(colorDict, Properties.Resources.ico_section_sharelink, (int)Image_StackPanel_ShareLinkSettings.Width);
        }

        /// <summary>
        /// method to set the dynamic contents of the controls
        /// </summary>
        private void LoadContents()
        {
            // Each pair of radio buttons is set as complements: only Dependent checks the
            // dependent button, and any other stored value checks the independent one.
            RadioButton_FileSizeIndependent.IsChecked = !(Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().FileSizeDependencyType.SettingValue == OaiConfiguration.FileSizeDependencyTypes.Dependent);
            RadioButton_FileSizeDependent.IsChecked = Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().FileSizeDependencyType.SettingValue == OaiConfiguration.FileSizeDependencyTypes.Dependent;
            // The spinner shows the stored size divided by 1024, and Save multiplies it back. For
            // example, a stored 5120 shows as 5, and saving 5 writes 5120.
            UpDown_AutoshareAlwaysShareSize.Value = Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().FileSizeDependencySize.SettingValue / 1024;
            // Any value other than NeverSave shows as saving to Outlook.
            RadioButton_MobileSaveInOutlook.IsChecked = !(Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().MobileNumberHandling.SettingValue == OaiConfiguration.MobileNumberHandlingTypes.NeverSave);
            RadioButton_MobileNeverSave.IsChecked = Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().MobileNumberHandling.SettingValue == OaiConfiguration.MobileNumberHandlingTypes.NeverSave;
            RadioButton_ShareLinkInsertAtBegin.IsChecked = Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().InsertIntoMailPosition.SettingValue == OaiConfiguration.InsertIntoMailPositionTypes.BeginningOfMail;
            // Any value other than BeginningOfMail shows as inserting at the cursor, matching
            // Save, which writes CurrentCursorPosition when this button is checked.
            RadioButton_ShareLinkInsertAtCursor.IsChecked = !(Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().InsertIntoMailPosition.SettingValue == OaiConfiguration.InsertIntoMailPositionTypes.BeginningOfMail);
            // Each item pairs a localized label with the enum. Both the next assignment and Save
            // treat SelectedValue as the enum, so the combo box's selected value must be the
            // pair's Value part.
            ComboBox_ShareLinkStyle.Items.Add(new KeyValuePair<string, OaiConfiguration.InsertLinkStyleTypes>(Strings.UI_Settings_General_ComboBox_ShareLinkStyle_Short, OaiConfiguration.InsertLinkStyleTypes.Short));
            ComboBox_ShareLinkStyle.Items.Add(new KeyValuePair<string, OaiConfiguration.InsertLinkStyleTypes>(Strings.UI_Settings_General_ComboBox_ShareLinkStyle_Full, OaiConfiguration.InsertLinkStyleTypes.Full));
            ComboBox_ShareLinkStyle.SelectedValue = Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().InsertLinkStyle.SettingValue;
        }

        /// <summary>
        /// method to evaluate and disable controls and options if a policy has been set via GPO
        /// </summary>
        private void CheckPolicies()
        {
            RadioButton_FileSizeIndependent.IsEnabled = Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().FileSizeDependencyType.IsChangeAllowed;
            RadioButton_FileSizeDependent.IsEnabled = Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().FileSizeDependencyType.IsChangeAllowed;
            // The spinner is editable only when file-size dependency is chosen and the size policy
            // allows changes. This relies on IsChecked having been set by LoadContents.
            UpDown_AutoshareAlwaysShareSize.IsEnabled = RadioButton_FileSizeDependent.IsChecked.Value && Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().FileSizeDependencySize.IsChangeAllowed;
            RadioButton_MobileSaveInOutlook.IsEnabled = Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().MobileNumberHandling.IsChangeAllowed;
            RadioButton_MobileNeverSave.IsEnabled = Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().MobileNumberHandling.IsChangeAllowed;
            RadioButton_ShareLinkInsertAtBegin.IsEnabled = Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().InsertIntoMailPosition.IsChangeAllowed;
            RadioButton_ShareLinkInsertAtCursor.IsEnabled = Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().InsertIntoMailPosition.IsChangeAllowed;
        }

        /// <summary>
        /// method to save the changes of the controls
        /// </summary>
        internal void Save()
        {
            // Every setting is assigned first and then persisted by the single Save call at the
            // end. The password and its use flag come from Control_PasswordWithOption.
            Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().UseStandardPassword.SettingValue = Control_PasswordWithOption.UsePassword();
            Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().LastPassword.SettingValue = Control_PasswordWithOption.GetPassword();
            // Dependent only when its button is checked, otherwise Independent.
            Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().FileSizeDependencyType.SettingValue = RadioButton_FileSizeDependent.IsChecked.Value ? OaiConfiguration.FileSizeDependencyTypes.Dependent : OaiConfiguration.FileSizeDependencyTypes.Independent;
            // Reverses the division by 1024 done in LoadContents.
            Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().FileSizeDependencySize.SettingValue = UpDown_AutoshareAlwaysShareSize.Value.Value * 1024;
            Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().InsertIntoMailPosition.SettingValue = RadioButton_ShareLinkInsertAtCursor.IsChecked.Value ? OaiConfiguration.InsertIntoMailPositionTypes.CurrentCursorPosition : OaiConfiguration.InsertIntoMailPositionTypes.BeginningOfMail;
            Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().MobileNumberHandling.SettingValue = RadioButton_MobileSaveInOutlook.IsChecked.Value ? OaiConfiguration.MobileNumberHandlingTypes.SaveToOutlook : OaiConfiguration.MobileNumberHandlingTypes.NeverSave;
            Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().InsertLinkStyle.SettingValue = (OaiConfiguration.InsertLinkStyleTypes)ComboBox_ShareLinkStyle.SelectedValue;
            Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().Save();
        }

        /// <summary>
        /// method to set the displayed share link style
        /// </summary>
        private void ComboBox_ShareLinkStyle_SelectionChanged(object sender, EventArgs e)
        {
            // A preview item for a sample file, with the DLShareWithUpload type and a matching
            // share setting, gives the text helpers something to format without a real upload.
            var previewConversionProperties = new DracoonConversionItemProperties(DracoonConversionItemProperties.ConversionType.DLShareWithUpload,
                                                                                        Strings.UI_ShareLinkStyle_ExampleFile,
                                                                                        new DracoonShareSetting(DracoonConversionItemProperties.ConversionType.DLShareWithUpload));

            // The preview is the link pre-text, a space, and then the display name built from a
            // fixed literal and the style taken from the selected item's Value.
            TextBlock_ShareLinkStyle.Text = $"{Util.GenerateLinkPreText(previewConversionProperties)} {Util.GenerateHyperlinkDisplayName(previewConversionProperties, "6aDYZh2ixijCI9uyppvAwlWgRQOFTadI", ((KeyValuePair<string, OaiConfiguration.InsertLinkStyleTypes>)ComboBox_ShareLinkStyle.SelectedItem).Value)}";
        }

        /// <summary>
        /// method to open the logging file of the add-in
        /// </summary>
        private void Hyperlink_LoggingFilePath_Clicked(object sender, EventArgs e)
        {
            // The logging file path is used both as the started file name and as the argument
            // string; a null path gives an empty argument.
            Process.Start(new ProcessStartInfo { FileName = Config.GetLoggingFilePath(), Arguments = Config.GetLoggingFilePath() ?? "" });
        }

        /// <summary>
        /// Runs whenever the dependent radio button changes after load.
        /// </summary>
        private void RadioButton_FileSizeDependent_CheckedChanged(object sender, EventArgs e)
        {
            // As on load, the spinner is editable only while the size policy allows changes.
            UpDown_AutoshareAlwaysShareSize.IsEnabled = RadioButton_FileSizeDependent.IsChecked.Value && Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().FileSizeDependencySize.IsChangeAllowed;
        }
    }
}
