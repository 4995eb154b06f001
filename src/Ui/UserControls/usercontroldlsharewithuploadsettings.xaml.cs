/*
 * Shows the download-share-with-upload settings, lets the user edit them and pick an upload
 * target, then validates the input and either writes it back to the add-in's registry settings or
 * returns it as a DracoonShareSetting. The constructor flags decide which sections are shown.
 * PrepareContent runs the section preparers in a fixed order, and each one that skips its section
 * zeroes the margin of the section below. The field _selectedUploadTarget is shared state: the
 * target button sets it, ValidateUploadSection may fill it from the stored target id, and the path
 * display, password check, StoreSettings and GetSettings read it. Calling ValidateInput before
 * GetSettings or StoreSettings therefore lets those include a target resolved from the stored
 * settings.
 */
using MELNORIX.Classes;
using MELNORIX.Classes.Exceptions;
using MELNORIX.Classes.OaiConfiguration;
using MELNORIX.Classes.OutlookHandling;
using MELNORIX.Classes.Utils;
using MELNORIX.Properties;
using MELNORIX.Ui.UiUtils;
using MELNORIX.Ui.UiModels;
using MELNORIX.Ui.WindowControls;
using log4net;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MELNORIX.Ui.UserControls
{

    /// <summary>
    /// Interaction logic for UserControlDLShareWithUploadSettings.xaml
    /// </summary>
    public partial class UserControlDLShareWithUploadSettings: UserControl
	{

        /// <summary>
        /// Logger for this class; it is used only when password validation throws.
        /// </summary>
        private static readonly ILog LOG = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Picks the screen variant. AlwaysAskSettings swaps in the specific upload and advanced
        /// headings and keeps the advanced expander collapsible with a remembered state. The other
        /// two values render the advanced section without a toggle. Any value other than
        /// DefaultSettings also turns on the stored-target fallback and the encrypted-target check
        /// in ValidateUploadSection.
        /// </summary>
        public enum UsageCase
        {
            DefaultSettings,
            AlwaysAskSettings,
            EnforcedDefaultSettings
        }

        readonly private UsageCase Usage;
        /// <summary>
        /// These section flags are fixed at construction. They decide which sections become
        /// visible, which margins collapse, and which parts ValidateInput and GetSettings take into
        /// account.
        /// </summary>
        readonly private bool IncludeUploadSection;
        readonly private bool IncludePasswordSection;
        readonly private bool IncludeClassificationSection;
        readonly private bool IncludeExpirationDate;
        readonly private bool IncludeBehaviorSection;
        /// <summary>
        /// When set and Usage is not DefaultSettings, ValidateUploadSection rejects an unencrypted
        /// upload target.
        /// </summary>
        readonly private bool EncryptedUploads;
        /// <summary>
        /// When set, ValidatePasswordSection requires the password option to be on whatever target
        /// is selected.
        /// </summary>
        readonly private bool EncryptedShares;

        /// <summary>
        /// Null until the user picks a node or ValidateUploadSection resolves the stored one. While
        /// it is null, the path display and the password check fall back to the CurrentUploadTarget
        /// registry values.
        /// </summary>
        private DracoonNode _selectedUploadTarget;

        /// <summary>
        /// The flags are stored before InitializeComponent and PrepareContent because the preparers
        /// read them. By default the behavior and upload sections are shown, while the password
        /// section, classification and date picker are not.
        /// </summary>
        public UserControlDLShareWithUploadSettings(bool encryptedUploads, bool encryptedShares, UsageCase usage = UsageCase.DefaultSettings, bool includeUploadSection = true, bool includeBehaviorSection = true, bool includePasswordSection = false, bool includeClassificationSection = false, bool includeExpirationDate = false)
        {
            Usage = usage;
            IncludeUploadSection = includeUploadSection;
            IncludeBehaviorSection = includeBehaviorSection;
            IncludeClassificationSection = includeClassificationSection;
            IncludePasswordSection = includePasswordSection;
            IncludeExpirationDate = includeExpirationDate;

            EncryptedUploads = encryptedUploads;
            EncryptedShares = encryptedShares;

            // Must run before PrepareContent, because the preparers set properties on the named
            // XAML elements it creates.
            InitializeComponent();

            PrepareContent();
        }

        /// <summary>
        /// Configs the control depending on the displayed content.
        /// </summary>
        private void PrepareContent()
        {
            // Order matters for margins. For example, with behavior and upload off but password
            // on, Section_Upload and Section_Protection get zero margins, so the password section
            // sits at the top while the advanced section keeps its gap below it.
            PrepareSettingsBehaviorSection();
            PrepareUploadSection();
            PreparePasswordSection();
            PrepareAdvancedSection();
        }

        /// <summary>
        /// Prepares the settings behavior section with all its content.
        /// </summary>
        private void PrepareSettingsBehaviorSection()
        {
            // Without the behavior section, the upload section is the first one, so its top margin
            // is removed; the behavior section is not made visible.
            if (!IncludeBehaviorSection)
            {
                Section_Upload.Margin = new Thickness(0, 0, 0, 0);
                return;
            }

            Section_SettingsBehavior.Visibility = Visibility.Visible;

            // Four identical dark grey entries build the color dictionary. It is passed with the
            // icon bytes and the Image width, cast to int, to produce the bitmap. The same pattern
            // repeats for every section icon.
            Dictionary<string, System.Drawing.Color> colorDict = Util.GenerateSvgColorDict(new System.Drawing.Color[] { Config.COLOR_DARK_GREY, Config.COLOR_DARK_GREY, Config.COLOR_DARK_GREY, Config.COLOR_DARK_GREY });
            Image_SettingsBehavior.Source = ImageHandler.GenerateColoredBitmapImageFromSvgBytes(colorDict, Properties.Resources.ico_section_settingssetbehavior, (int)Image_SettingsBehavior.Width);

            // At most one radio button ends up checked, the one matching the stored value. All
            // three share one IsChangeAllowed flag, so they are locked or unlocked together.
            RadioButton_AskAlways.IsChecked = Globals.ThisAddIn.RegistrySettings.GetDLShareSettings().SettingsSetBehavior.SettingValue == ShareSettingsSetTypes.AskAlways;
            RadioButton_OnlyPassword.IsChecked = Globals.ThisAddIn.RegistrySettings.GetDLShareSettings().SettingsSetBehavior.SettingValue == ShareSettingsSetTypes.AskOnlySharePassword;
            RadioButton_UseDefault.IsChecked = Globals.ThisAddIn.RegistrySettings.GetDLShareSettings().SettingsSetBehavior.SettingValue == ShareSettingsSetTypes.UseDefault;
            RadioButton_AskAlways.IsEnabled = Globals.ThisAddIn.RegistrySettings.GetDLShareSettings().SettingsSetBehavior.IsChangeAllowed;
            RadioButton_OnlyPassword.IsEnabled = Globals.ThisAddIn.RegistrySettings.GetDLShareSettings().SettingsSetBehavior.IsChangeAllowed;
            RadioButton_UseDefault.IsEnabled = Globals.ThisAddIn.RegistrySettings.GetDLShareSettings().SettingsSetBehavior.IsChangeAllowed;
        }

        /// <summary>
        /// Prepares the upload section with all its content.
        /// </summary>
        private void PrepareUploadSection()
        {
            // Without the upload section the password section moves up only if the behavior
            // section is also absent. Returning here also skips the classification setup, so
            // classification only appears together with the upload section.
            if (!IncludeUploadSection)
            {
                if (!IncludeBehaviorSection)
                {
                    Section_Protection.Margin = new Thickness(0, 0, 0, 0);
                }
                return;
            }

            Section_Upload.Visibility = Visibility.Visible;

            Dictionary<string, System.Drawing.Color> colorDict = Util.GenerateSvgColorDict(new System.Drawing.Color[] { Config.COLOR_DARK_GREY, Config.COLOR_DARK_GREY, Config.COLOR_DARK_GREY, Config.COLOR_DARK_GREY });
            Image_Upload.Source = ImageHandler.GenerateColoredBitmapImageFromSvgBytes(colorDict, Properties.Resources.ico_section_targetnode, (int)Image_Upload.Width);

            // Only the always-ask variant replaces the heading; the other usages keep the text
            // from XAML.
            if (Usage == UsageCase.AlwaysAskSettings)
            {
                Label_Upload.Content = Strings.UI_Settings_Label_DlSpecificUploadTarget_Section;
            }

            if (IncludeClassificationSection)
            {
                Section_Classification.Visibility = Visibility.Visible;
                // add all classification types to combobox
                int i = 0;
                // Reads consecutive resource keys Classification_0, Classification_1 and so on
                // until the first missing one, so a gap in the numbering ends the list. For
                // example, if keys 0 to 3 exist, four entries with keys 0 to 3 are added and the
                // loop stops at i = 4.
                while (Strings.ResourceManager.GetString("Classification_" + i.ToString()) != null)
                {
                    ComboBox_Classification.Items.Add(new KeyValuePair<int, string>(i, Strings.ResourceManager.GetString("Classification_" + i.ToString())));
                    ++i;
                }
                // set default classification type
                ComboBox_Classification.SelectedValue = 0;
            }
        }

        /// <summary>
        /// Prepares the password section with all its content.
        /// </summary>
        private void PreparePasswordSection()
        {
            // The advanced section loses its top margin only when the behavior, upload and
            // password sections are all absent.
            if (!IncludePasswordSection)
            {
                if (!IncludeUploadSection && !IncludeBehaviorSection)
                {
                    Section_Advanced.Margin = new Thickness(0, 0, 0, 0);
                }
                return;
            }

            Section_Protection.Visibility = Visibility.Visible;

            Dictionary<string, System.Drawing.Color> colorDict = Util.GenerateSvgColorDict(new System.Drawing.Color[] { Config.COLOR_DARK_GREY, Config.COLOR_DARK_GREY, Config.COLOR_DARK_GREY, Config.COLOR_DARK_GREY });
            Image_Protection.Source = ImageHandler.GenerateColoredBitmapImageFromSvgBytes(colorDict, Properties.Resources.ico_section_protection, (int)Image_Protection.Width);
        }

        /// <summary>
        /// Prepares the advanced section with all its content.
        /// </summary>
        private void PrepareAdvancedSection()
        {
            // Unlike the other sections, the advanced section is always prepared, so its controls
            // are always loaded from the settings.
            Dictionary<string, System.Drawing.Color> colorDict = Util.GenerateSvgColorDict(new System.Drawing.Color[] { Config.COLOR_DARK_GREY, Config.COLOR_DARK_GREY, Config.COLOR_DARK_GREY, Config.COLOR_DARK_GREY });
            Image_Advanced.Source = ImageHandler.GenerateColoredBitmapImageFromSvgBytes(colorDict, Properties.Resources.ico_section_advanced_share, (int)Image_Advanced.Width);

            // In the always-ask variant the expander's open state comes from the UI settings that
            // StoreUiSettings writes. Otherwise the expander uses the Expander_WithoutToggle
            // template from this control's resources, and the separator margin is removed.
            if (Usage == UsageCase.AlwaysAskSettings)
            {
                Label_Advanced.Content = Strings.UI_Settings_Label_AdvancedSpecific_Section;
                Expander_Advanced.IsExpanded = Globals.ThisAddIn.RegistrySettings.GetUiSettings().ExpandAdvancedSettingsOnManualDLShare.SettingValue;
            }
            else
            {
                Expander_Advanced.Template = Resources["Expander_WithoutToggle"] as ControlTemplate;
                Separator_Advanced.Margin = new Thickness(0, 0, 0, 0);
            }

            // Every option follows the same rule: its value comes from SettingValue and its
            // editability from IsChangeAllowed. An option locked by policy therefore shows the
            // stored value but cannot be changed.
            CheckBox_SendDownloadMail.IsChecked = Globals.ThisAddIn.RegistrySettings.GetDLShareSettings().InformCreatorViaMailEnabled.SettingValue;
            CheckBox_SendDownloadMail.IsEnabled = Globals.ThisAddIn.RegistrySettings.GetDLShareSettings().InformCreatorViaMailEnabled.IsChangeAllowed;

            CheckBox_Limit.IsChecked = Globals.ThisAddIn.RegistrySettings.GetDLShareSettings().DownUploadLimitEnabled.SettingValue;
            CheckBox_Limit.IsEnabled = Globals.ThisAddIn.RegistrySettings.GetDLShareSettings().DownUploadLimitEnabled.IsChangeAllowed;
            UpDown_Limit.Value = Globals.ThisAddIn.RegistrySettings.GetDLShareSettings().LastDownUploadLimit.SettingValue;
            UpDown_Limit.IsEnabled = Globals.ThisAddIn.RegistrySettings.GetDLShareSettings().LastDownUploadLimit.IsChangeAllowed;
            // Applied after both controls are loaded, so an unchecked limit box disables the count
            // field. A locked count field is not touched and stays disabled.
            SetLimitFieldsEnableState(CheckBox_Limit.IsChecked.Value);

            CheckBox_Expiration.IsChecked = Globals.ThisAddIn.RegistrySettings.GetDLShareSettings().ExpirationEnabled.SettingValue;
            CheckBox_Expiration.IsEnabled = Globals.ThisAddIn.RegistrySettings.GetDLShareSettings().ExpirationEnabled.IsChangeAllowed;

            // With a date picker instead of a day counter, the preselected date is now plus
            // LastExpirationAfter days and the earliest offered date is tomorrow. For example, a
            // stored value of 7 preselects the date one week from now.
            if (IncludeExpirationDate)
            {
                CheckBox_Expiration.Content = Strings.UI_Settings_CheckBox_UseExpirationDate;

                UpDown_Expiration.Visibility = Visibility.Hidden;
                DatePicker_Expiration.Visibility = Visibility.Visible;
                DatePicker_Expiration.SelectedDate = DateTime.Now.AddDays(Globals.ThisAddIn.RegistrySettings.GetDLShareSettings().LastExpirationAfter.SettingValue);
                DatePicker_Expiration.DisplayDateStart = DateTime.Now.AddDays(1);
                DatePicker_Expiration.IsEnabled = Globals.ThisAddIn.RegistrySettings.GetDLShareSettings().LastExpirationAfter.IsChangeAllowed;

            }
            else
            {
                UpDown_Expiration.Value = Globals.ThisAddIn.RegistrySettings.GetDLShareSettings().LastExpirationAfter.SettingValue;
                UpDown_Expiration.IsEnabled = Globals.ThisAddIn.RegistrySettings.GetDLShareSettings().LastExpirationAfter.IsChangeAllowed;
                // Sets the singular or plural unit label for the loaded day count.
                UpdateExpirationLabel(UpDown_Expiration.Value.Value);
            }

            // Deleting after expiration only applies to uploaded files, so the box is hidden
            // without the upload section, and GetSettings forces the value to false.
            if (!IncludeUploadSection)
            {
                CheckBox_DeleteAfterExpiration.Visibility = Visibility.Hidden;
            }
            else
            {
                CheckBox_DeleteAfterExpiration.IsChecked = Globals.ThisAddIn.RegistrySettings.GetDLShareSettings().FileDeletionAfterShareExpiresEnabled.SettingValue;
                CheckBox_DeleteAfterExpiration.IsEnabled = Globals.ThisAddIn.RegistrySettings.GetDLShareSettings().FileDeletionAfterShareExpiresEnabled.IsChangeAllowed;
            }
            

            // Runs last, after the checkbox and all expiration controls are loaded, so the day
            // field or date picker and the delete box follow the checkbox's initial state.
            SetExpirationFieldsEnableState(CheckBox_Expiration.IsChecked.Value);
        }

        /// <summary>
        /// Gets the selected target where the folder shall be uploaded.
        /// </summary>
        /// <returns>The selected target</returns>
        internal DracoonNode GetSelectedUploadTargetNode()
        {
            // Null when the user picked nothing and ValidateUploadSection has not resolved a
            // stored target.
            return _selectedUploadTarget;
        }

        /// <summary>
        /// Updates the displayed upload target path of the upload target control.
        /// </summary>
        private void UpdateUploadTargetPath()
        {
            // Display priority is the target picked in this session, then the stored path when the
            // stored id is not -1, and otherwise the undefined text. For example, with nothing
            // picked and stored id 42, the stored path is shown.
            if (!IncludeUploadSection)
            {
                return;
            }

            if (_selectedUploadTarget != null)
            {
                // The path is ParentPath concatenated with Name, the same form StoreSettings
                // persists and GetSettings returns.
                UiUtil.FitNodePathIntoControl(_selectedUploadTarget.ParentPath + _selectedUploadTarget.Name, TextBlock_Upload);
            }
            else if (Globals.ThisAddIn.RegistrySettings.GetDLShareSettings().CurrentUploadTargetId.SettingValue != -1)
            {
                UiUtil.FitNodePathIntoControl(Globals.ThisAddIn.RegistrySettings.GetDLShareSettings().CurrentUploadTargetPath.SettingValue, TextBlock_Upload);
            }
            else
            {
                TextBlock_Upload.Text = Strings.UI_UploadTarget_Undefined;
            }
        }

        /// <summary>
        /// Upload target button clicked, will show node selection to manually choose a specific upload target.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">EventArgs</param>
        private void Button_UploadTarget_Clicked(object sender, EventArgs e)
        {
            // The current selection is handed to the tree as its starting point. An invalid login,
            // a cancelled dialog or a null selection leaves the control unchanged.
            if (!Util.CheckValidLoginState())
            {
                return;
            }
            WindowNodeSelectionTree windowNodeSelectionTree = new WindowNodeSelectionTree(WindowNodeSelectionTree.UsageType.DLShareWithUpload, _selectedUploadTarget);

            if (!Util.ShowOwnerModalDialog(windowNodeSelectionTree) || windowNodeSelectionTree.selectedNode == null)
            {
                return;
            }

            // clear potential error message
            SetErrorMessageUploadTarget(null);
            if (IncludePasswordSection)
            {
                Control_PasswordWithOption.Control_PasswordInput.SetErrorMessage(null);
            }

            // save selected target
            _selectedUploadTarget = windowNodeSelectionTree.selectedNode;

            // display target path
            UpdateUploadTargetPath();

            // set corresponding password field for encrypted / non-encrypted target
            if (_selectedUploadTarget.IsEncrypted.Value)
            {
                // An encrypted target needs an encrypted-share password. The password field of the
                // general settings control in the same WindowSettings is switched as well, so both
                // fields follow the selected target. When this control is hosted in another
                // window, or the general settings page was not opened, only its own field is
                // changed.
                Control_PasswordWithOption.Control_PasswordInput.SetUsage(UserControlPasswordInput.Usage.EncryptedSharePassword);
                WindowSettings windowSettings = Window.GetWindow(this) as WindowSettings;
                if (windowSettings?.generalSettingsControl != null)
                {
                    windowSettings.generalSettingsControl.Control_PasswordWithOption.Control_PasswordInput.SetUsage(UserControlPasswordInput.Usage.EncryptedSharePassword);
                }
            }
            else
            {
                // An unencrypted target switches both password fields back to the ordinary share
                // password, with the same host-window rules as the encrypted branch.
                Control_PasswordWithOption.Control_PasswordInput.SetUsage(UserControlPasswordInput.Usage.SharePassword);
                WindowSettings windowSettings = Window.GetWindow(this) as WindowSettings;
                if (windowSettings?.generalSettingsControl != null)
                {
                    windowSettings.generalSettingsControl.Control_PasswordWithOption.Control_PasswordInput.SetUsage(UserControlPasswordInput.Usage.SharePassword);
                }
            }

        }

        /// <summary>
        /// User control loaded.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">EventArgs</param>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The initial target path is set here, when the control is loaded, rather than in the
            // constructor.
            UpdateUploadTargetPath();
        }

        /// <summary>
        /// Changed value of expiration field.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">EventArgs</param>
        private void UpDown_Expiration_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Casts the new value to int and refreshes the unit label on every change.
            UpdateExpirationLabel((int)e.NewValue);
        }

        /// <summary>
        /// Expiration checkbox checked changed, enables/disables related fields.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">EventArgs</param>
        private void CheckBox_Expiration_CheckedChanged(object sender, EventArgs e)
        {
            // Expects the sender to be a CheckBox and uses its check state to enable or disable
            // the expiration fields.
            SetExpirationFieldsEnableState(((CheckBox)sender).IsChecked.Value);
        }

        /// <summary>
        /// Download limit activated/deactivated.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">EventArgs</param>
        private void Limit_Changed(object sender, EventArgs e)
        {
            // Reads CheckBox_Limit directly, so the sender's type does not matter.
            SetLimitFieldsEnableState(CheckBox_Limit.IsChecked.Value);
        }

        /// <summary>
        /// Expiration activated/deactivated.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">EventArgs</param>
        private void Expiration_Changed(object sender, EventArgs e)
        {
            // Same behavior as CheckBox_Expiration_CheckedChanged; the sender must be a CheckBox.
            SetExpirationFieldsEnableState(((CheckBox)sender).IsChecked.Value);
        }

        /// <summary>
        /// Enables/disables all expiration fields.
        /// </summary>
        /// <param name="enable">If set to <c>true</c> enable.</param>
        private void SetExpirationFieldsEnableState(bool enable)
        {
            // Only fields whose setting allows change are toggled. For example, when
            // LastExpirationAfter is locked, the picker or day field stays disabled even while the
            // expiration box is checked.
            if (Globals.ThisAddIn.RegistrySettings.GetDLShareSettings().LastExpirationAfter.IsChangeAllowed)
            {
                if (IncludeExpirationDate)
                {
                    DatePicker_Expiration.IsEnabled = enable;
                }
                else
                {
                    UpDown_Expiration.IsEnabled = enable;
                }
            }
            if (Globals.ThisAddIn.RegistrySettings.GetDLShareSettings().FileDeletionAfterShareExpiresEnabled.IsChangeAllowed)
            {
                CheckBox_DeleteAfterExpiration.IsEnabled = enable;
            }
        }

        /// <summary>
        /// Enables/disables download limit field.
        /// </summary>
        /// <param name="enable">If set to <c>true</c> enable.</param>
        private void SetLimitFieldsEnableState(bool enable)
        {
            // A locked limit count keeps the disabled state set in PrepareAdvancedSection.
            if (Globals.ThisAddIn.RegistrySettings.GetDLShareSettings().LastDownUploadLimit.IsChangeAllowed)
            {
                UpDown_Limit.IsEnabled = enable;
            }
        }

        /// <summary>
        /// Updates the expiration label depending on singular or majority.
        /// </summary>
        /// <param name="newValue">New value</param>
        private void UpdateExpirationLabel(int newValue)
        {
            // Label_Expiration may still be null if this runs before that element exists, so the
            // update is skipped then.
            if (Label_Expiration != null)
            {
                // A value of 1 uses the singular text; 0, 2, 30 and every other value use the
                // plural text.
                if (newValue == 1)
                {
                    Label_Expiration.Content = Strings.UI_Label_Expiration_Singular;
                }
                else
                {
                    Label_Expiration.Content = Strings.UI_Label_Expiration_Majority;
                }
            }
        }

        /// <summary>
        /// Stores the user control settings when closing the window.
        /// </summary>
        internal void StoreSettings()
        {
            // take remote server setting into account when asking always with ask always settings window
            if (Globals.ThisAddIn.RegistrySettings.GetDLShareSettings().LastExpirationAfterChangedByRemoteServer.SettingValue)
            {
                // These checks compare the user's input with the registry values before they are
                // overwritten below, which is why they come first. Changing either the day count
                // or the expiration box clears the remote-server flag. For example, a stored 14
                // changed to 10 sets it to false, while unchanged values keep it true.
                if (UpDown_Expiration.Value.Value != Globals.ThisAddIn.RegistrySettings.GetDLShareSettings().LastExpirationAfter.SettingValue)
                {
                    Globals.ThisAddIn.RegistrySettings.GetDLShareSettings().LastExpirationAfterChangedByRemoteServer.SettingValue = false;
                }
            }
            if (Globals.ThisAddIn.RegistrySettings.GetDLShareSettings().LastExpirationAfterChangedByRemoteServer.SettingValue)
            {
                // Runs only if the flag survived the day-count check; a changed expiration box
                // alone is enough to clear it.
                if (CheckBox_Expiration.IsChecked.Value != Globals.ThisAddIn.RegistrySettings.GetDLShareSettings().ExpirationEnabled.SettingValue)
                {
                    Globals.ThisAddIn.RegistrySettings.GetDLShareSettings().LastExpirationAfterChangedByRemoteServer.SettingValue = false;
                }
            }

            // settings set behavior
            if (RadioButton_AskAlways.IsChecked.Value)
            {
                // UseDefault is written whenever neither of the first two radio buttons is
                // checked.
                Globals.ThisAddIn.RegistrySettings.GetDLShareSettings().SettingsSetBehavior.SettingValue = ShareSettingsSetTypes.AskAlways;
            }
            else if (RadioButton_OnlyPassword.IsChecked.Value)
            {
                Globals.ThisAddIn.RegistrySettings.GetDLShareSettings().SettingsSetBehavior.SettingValue = ShareSettingsSetTypes.AskOnlySharePassword;
            }
            else
            {
                Globals.ThisAddIn.RegistrySettings.GetDLShareSettings().SettingsSetBehavior.SettingValue = ShareSettingsSetTypes.UseDefault;
            }

            // upload target node settings
            if (_selectedUploadTarget != null)
            {
                // The stored target is replaced only when one was picked or resolved in this
                // session; otherwise the previous target id, path and encryption flag remain.
                Globals.ThisAddIn.RegistrySettings.GetDLShareSettings().CurrentUploadTargetId.SettingValue = _selectedUploadTarget.Id;
                Globals.ThisAddIn.RegistrySettings.GetDLShareSettings().CurrentUploadTargetPath.SettingValue = _selectedUploadTarget.ParentPath + _selectedUploadTarget.Name;
                Globals.ThisAddIn.RegistrySettings.GetDLShareSettings().CurrentUploadTargetIsEncrypted.SettingValue = _selectedUploadTarget.IsEncrypted.Value;
            }

            // The expiration values are taken from the day counter, not the date picker.
            Globals.ThisAddIn.RegistrySettings.GetDLShareSettings().ExpirationEnabled.SettingValue = CheckBox_Expiration.IsChecked.Value;
            Globals.ThisAddIn.RegistrySettings.GetDLShareSettings().LastExpirationAfter.SettingValue = UpDown_Expiration.Value.Value;

            Globals.ThisAddIn.RegistrySettings.GetDLShareSettings().FileDeletionAfterShareExpiresEnabled.SettingValue = CheckBox_DeleteAfterExpiration.IsChecked.Value;

            Globals.ThisAddIn.RegistrySettings.GetDLShareSettings().DownUploadLimitEnabled.SettingValue = CheckBox_Limit.IsChecked.Value;
            Globals.ThisAddIn.RegistrySettings.GetDLShareSettings().LastDownUploadLimit.SettingValue = UpDown_Limit.Value.Value;

            Globals.ThisAddIn.RegistrySettings.GetDLShareSettings().InformCreatorViaMailEnabled.SettingValue = CheckBox_SendDownloadMail.IsChecked.Value;

            // A single Save persists every value set above, including the remote-server flag
            // changes.
            Globals.ThisAddIn.RegistrySettings.GetDLShareSettings().Save();
        }

        /// <summary>
        /// Kept separate from StoreSettings and saved to the UI settings on its own.
        /// PrepareAdvancedSection reads the stored value back in the always-ask variant.
        /// </summary>
        internal void StoreUiSettings()
        {
            Globals.ThisAddIn.RegistrySettings.GetUiSettings().ExpandAdvancedSettingsOnManualDLShare.SettingValue = Expander_Advanced.IsExpanded;
            Globals.ThisAddIn.RegistrySettings.GetUiSettings().Save();
        }

        /// <summary>
        /// Gets the settings specified in this user control.
        /// </summary>
        /// <returns>The settings</returns>
        internal DracoonShareSetting GetSettings()
        {
            // Builds the result from the current control state without touching the registry.
            // Classification is 0 when nothing is selected. DeleteAfterExpiration is true only
            // when expiration is checked as well, so expiration unchecked with delete checked
            // yields false.
            DracoonShareSetting result = new DracoonShareSetting(DracoonConversionItemProperties.ConversionType.DLShareWithUpload)
            {
                Classification = ComboBox_Classification.SelectedValue == null ? 0 : (int)ComboBox_Classification.SelectedValue,

                InformCreatorViaMail = CheckBox_SendDownloadMail.IsChecked.Value,
                LimitDownload = CheckBox_Limit.IsChecked.Value,
                LimitDownladToCount = UpDown_Limit.Value.Value,
                Expires = CheckBox_Expiration.IsChecked.Value,
                DeleteAfterExpiration = CheckBox_Expiration.IsChecked.Value ? CheckBox_DeleteAfterExpiration.IsChecked.Value : false
            };

            if (!IncludeUploadSection)
            {
                // overwrite delete after expiration if upload section is not included
                result.DeleteAfterExpiration = false;
            }

            // Password data is included only when the section is shown. The entered password is
            // stored only after passing through DPAPIUtils.Encrypt.
            if (IncludePasswordSection)
            {
                result.UseDownloadPassword = Control_PasswordWithOption.UsePassword();
                result.EncryptedDownloadPw = DPAPIUtils.Encrypt(Control_PasswordWithOption.GetPassword());
            }

            // The picker is made visible only when IncludeExpirationDate is set; its date is
            // taken even while the advanced section is collapsed. In every other case
            // ExpirationDate stays unset.
            if (DatePicker_Expiration.Visibility == Visibility.Visible)
            {
                result.ExpirationDate = DatePicker_Expiration.SelectedDate;
            }

            // Without a target, the node fields keep the defaults of a new DracoonShareSetting.
            if (_selectedUploadTarget != null)
            {
                result.NodeId = _selectedUploadTarget.Id;
                result.NodePath = _selectedUploadTarget.ParentPath + _selectedUploadTarget.Name;
                result.NodeIsEncrypted = _selectedUploadTarget.IsEncrypted.Value;
            }
            return result;
        }

        /// <summary>
        /// Validates the input.
        /// </summary>
        /// <returns><c>true</c>, if input is valid, <c>false</c> otherwise.</returns>
        internal bool ValidateInput()
        {
            // The password is checked first, and the first failure stops validation, so an
            // upload-target error is not shown while the password is invalid. The password check
            // therefore cannot rely on the fallback target that ValidateUploadSection resolves.
            if (IncludePasswordSection && !ValidatePasswordSection()) return false;
            if (IncludeUploadSection && !ValidateUploadSection()) return false;
            return true;
        }

        /// <summary>
        /// Validates the password section.
        /// </summary>
        /// <returns>true, if validated, false otherwise.</returns>
        private bool ValidatePasswordSection()
        {
            // check if password is set for encrypted target or encrypted shares
            if ((EncryptedShares || (_selectedUploadTarget != null && _selectedUploadTarget.IsEncrypted.Value) || (_selectedUploadTarget == null && Globals.ThisAddIn.RegistrySettings.GetDLShareSettings().CurrentUploadTargetIsEncrypted.SettingValue)))
            {
                // With no target picked in this session, the stored CurrentUploadTargetIsEncrypted
                // flag decides. For example, no pick and a stored flag of true still require the
                // password option.
                if (!Control_PasswordWithOption.UsePassword())
                {
                    Control_PasswordWithOption.Control_PasswordInput.SetErrorMessage(Strings.AddInError_PasswordRequiredForEncryptedTargets);
                    return false;
                }
            }

            // The password control reports invalid input by throwing; the exception is logged and
            // validation fails.
            try
            {
                Control_PasswordWithOption.Validate();
            }
            catch (Exception e)
            {
                Config.LogException(LOG, "Error on validating password.", e);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Validates the upload section.
        /// </summary>
        /// <returns>true, if validated, false otherwise.</returns>
        private bool ValidateUploadSection()
        {
            // Every usage except DefaultSettings resolves a missing target from the stored id and
            // path. The resolved node stays in the field, so later GetSettings and StoreSettings
            // calls use it. A lookup failure shows its localized message beside the target.
            if (Usage != UsageCase.DefaultSettings && _selectedUploadTarget == null)
            {
                // with DL share bulk upload it is possible not to have a selected upload target
                // we use the currently stored setting using node selection tree
                try
                {
                    _selectedUploadTarget = Util.CheckSelectedUploadTargetNode(Globals.ThisAddIn.RegistrySettings.GetDLShareSettings().CurrentUploadTargetId.SettingValue, Globals.ThisAddIn.RegistrySettings.GetDLShareSettings().CurrentUploadTargetPath.SettingValue, DracoonConversionItemProperties.ConversionType.DLShareWithUpload);
                }
                catch (DracoonAddInException e)
                {
                    SetErrorMessageUploadTarget(e.LocalizedErrorMessage);
                    return false;
                }
            }

            // Encrypted uploads accept only encrypted targets; in DefaultSettings usage this check
            // is skipped.
            if (Usage != UsageCase.DefaultSettings && EncryptedUploads)
            {
                // encrypted upload target required
                if (!_selectedUploadTarget.IsEncrypted.Value)
                {
                    SetErrorMessageUploadTarget(Strings.AddInError_EncryptedTargetRequired);
                    return false;
                }
            }

            // In DefaultSettings usage with no target picked, this is skipped and validation
            // passes.
            if (_selectedUploadTarget != null)
            {
                // for encrypted target: personal decryption password has to be set
                if (_selectedUploadTarget.IsEncrypted.Value)
                {
                    try
                    {
                        // The host window is passed along, and a DracoonAddInException from this
                        // check becomes the target error.
                        Util.CheckUserPersonalDecryptionPassword(Window.GetWindow(this));
                    }
                    catch (DracoonAddInException e)
                    {
                        SetErrorMessageUploadTarget(e.LocalizedErrorMessage);
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Sets the error message of the upload target field.
        /// </summary>
        /// <param name="message">Error message</param>
        internal void SetErrorMessageUploadTarget(string message)
        {
            // Without the upload section there is no target field, so the call does nothing.
            if (!IncludeUploadSection)
            {
                return;
            }

            // A null or whitespace message clears the error: the border turns transparent and the
            // text is hidden, though it is not emptied. Any other message gives a red border and
            // visible text.
            if (string.IsNullOrWhiteSpace(message))
            {
                Border_UploadTarget.BorderBrush = Brushes.Transparent;
                TextBlock_Upload_Error.Visibility = Visibility.Hidden;
            }
            else
            {
                Border_UploadTarget.BorderBrush = Brushes.Red;
                TextBlock_Upload_Error.Text = message;
                TextBlock_Upload_Error.Visibility = Visibility.Visible;
            }
        }
    }
}
