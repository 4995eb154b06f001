 /*
  * Shows and edits the share settings used when a mail body is encrypted and uploaded, and a
  * caller can show it in several variants. The constructor flags choose which sections appear.
  * PrepareContent fills every control from Globals.ThisAddIn.RegistrySettings. A caller then runs
  * ValidateInput and either reads a one-off DracoonShareSetting through GetSettings or writes the
  * values back through StoreSettings and StoreUiSettings. The field _selectedUploadTarget is the
  * one piece of shared state: the node selection dialog or the validation fallback sets it, and
  * the path display, GetSettings and StoreSettings read it. In AlwaysAskSettings usage, validation
  * can fill the target from the stored registry values, so GetSettings only gets a NodeId after
  * ValidateInput has run when the user never picked a node.
  */
 using MELNORIX.Classes.OaiConfiguration;
using MELNORIX.Classes.OutlookHandling;
using MELNORIX.Classes.Utils;
using MELNORIX.Properties;
using MELNORIX.Ui.UiModels;
using MELNORIX.Ui.UiUtils;
using MELNORIX.Ui.WindowControls;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Xceed.Wpf.Toolkit;
using Config = MELNORIX.Classes.Config;

namespace MELNORIX.Ui.UserControls
{
    /// <summary>
    /// Interaction logic for UserControlMailEncryptionSettings.xaml
    /// </summary>
    public partial class UserControlMailEncryptionSettings : UserControl
    {
        /// <summary>
        /// The code below branches only on AlwaysAskSettings, so DefaultSettings and
        /// EnforcedDefaultSettings get the same labels, expander template and validation inside
        /// this control.
        /// </summary>
        public enum UsageCase
        {
            DefaultSettings,
            AlwaysAskSettings,
            EnforcedDefaultSettings
        }

        /// <summary>
        /// Decides the section labels, whether the advanced expander can be toggled, and whether
        /// ValidateUploadSection resolves the stored upload target when none was picked.
        /// </summary>
        private readonly UsageCase Usage;
        /// <summary>
        /// When set, the protection section is shown, its password is validated, and GetSettings
        /// always turns on a download password that it encrypts with DPAPI.
        /// </summary>
        private readonly bool IncludePasswordSection;
        /// <summary>
        /// When false, the classification combo box stays empty, so GetSettings falls back to
        /// classification 0.
        /// </summary>
        private readonly bool IncludeClassificationSection;
        /// <summary>
        /// Swaps the day-count spinner for a date picker; GetSettings then passes the picked date,
        /// while StoreSettings still reads the day count from the spinner.
        /// </summary>
        private readonly bool IncludeExpirationDate;
        /// <summary>
        /// When false, the behavior radio buttons are never loaded from the registry and keep the
        /// state they have in the markup.
        /// </summary>
        private readonly bool IncludeBehaviorSection;

        private static readonly ILog LOG = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Null until the user confirms a node in the selection dialog or ValidateUploadSection
        /// resolves the stored target; null means the stored registry target stays in effect.
        /// </summary>
        private DracoonNode _selectedUploadTarget = null;
        
        public UserControlMailEncryptionSettings(UsageCase usage = UsageCase.DefaultSettings,
                                                 bool includeBehaviorSection = true,
                                                 bool includePasswordSection = false,
                                                 bool includeClassificationSection = false,
                                                 bool includeExpirationDate = false)
        {
            // The readonly flags must be assigned before PrepareContent, which reads all of them
            // to decide what to show.
            Usage = usage;
            IncludeBehaviorSection = includeBehaviorSection;
            IncludeClassificationSection = includeClassificationSection;
            IncludePasswordSection = includePasswordSection;
            IncludeExpirationDate = includeExpirationDate;

            // InitializeComponent creates the named controls, so it has to run before
            // PrepareContent touches them.
            InitializeComponent();

            PrepareContent();
        }

        private void PrepareContent()
        {
            PrepareSettingsBehaviorSection();
            PrepareUploadSection();
            PreparePasswordSection();
            PrepareAdvancedSection();
        }

        private void PrepareSettingsBehaviorSection()
        {
            // Without the behavior section the upload section becomes the top section, so its
            // margin is zeroed to avoid a gap above it.
            if (!IncludeBehaviorSection)
            {
                Section_Upload.Margin = new Thickness(0, 0, 0, 0);
                return;
            }

            Section_SettingsBehavior.Visibility = Visibility.Visible;

            // All four SVG color slots get the same dark grey, and the icon is rendered at the
            // image control's width; the other sections reuse this pattern.
            Dictionary<string, System.Drawing.Color> GrayColors = Util.GenerateSvgColorDict(Config.COLOR_DARK_GREY, Config.COLOR_DARK_GREY, Config.COLOR_DARK_GREY, Config.COLOR_DARK_GREY);
            Image_SettingsBehavior.Source = ImageHandler.GenerateColoredBitmapImageFromSvgBytes(GrayColors,
                                                                                                Properties.Resources.ico_section_settingssetbehavior,
                                                                                                (int)Image_SettingsBehavior.Width);

            // Each radio button matches exactly one enum value; if the stored value matches none
            // of them, all three stay unchecked and StoreSettings would later save UseDefault.
            RadioButton_AskAlways.IsChecked = Globals.ThisAddIn.RegistrySettings.GetEmailBodyCryptoSettings().SetBehavior.SettingValue == ShareSettingsSetTypes.AskAlways;
            RadioButton_OnlyPassword.IsChecked = Globals.ThisAddIn.RegistrySettings.GetEmailBodyCryptoSettings().SetBehavior.SettingValue == ShareSettingsSetTypes.AskOnlySharePassword;
            RadioButton_UseDefault.IsChecked = Globals.ThisAddIn.RegistrySettings.GetEmailBodyCryptoSettings().SetBehavior.SettingValue == ShareSettingsSetTypes.UseDefault;

            // All three buttons share the single IsChangeAllowed flag of SetBehavior, so a locked
            // setting disables the whole group.
            RadioButton_AskAlways.IsEnabled = Globals.ThisAddIn.RegistrySettings.GetEmailBodyCryptoSettings().SetBehavior.IsChangeAllowed;
            RadioButton_OnlyPassword.IsEnabled = Globals.ThisAddIn.RegistrySettings.GetEmailBodyCryptoSettings().SetBehavior.IsChangeAllowed;
            RadioButton_UseDefault.IsEnabled = Globals.ThisAddIn.RegistrySettings.GetEmailBodyCryptoSettings().SetBehavior.IsChangeAllowed;
        }

        private void PrepareUploadSection()
        {
            Dictionary<string, System.Drawing.Color> GrayColors = Util.GenerateSvgColorDict(Config.COLOR_DARK_GREY, Config.COLOR_DARK_GREY, Config.COLOR_DARK_GREY, Config.COLOR_DARK_GREY);
            Image_Upload.Source = ImageHandler.GenerateColoredBitmapImageFromSvgBytes(GrayColors,
                                                                                       Properties.Resources.ico_section_targetnode,
                                                                                                (int)Image_Upload.Width);

            // Customize control items
            if (Usage == UsageCase.AlwaysAskSettings)
            {
                // Only the heading text changes for the manual, ask-every-time case; the rest of
                // the upload section is the same for every usage.
                Label_Upload.Content = Strings.UI_Settings_MailBodyCrypto_Manual_Upload_Section_Head;
            }

            if (IncludeClassificationSection)
            {
                Section_Classification.Visibility = Visibility.Visible;

                int i = 0;
                string translation;
                // Reads resource keys Classification_0, Classification_1 and so on until a key is
                // missing; with keys 0 to 3 present, four items with keys 0 to 3 are added, and a
                // gap in the numbering ends the list early.
                while ((translation = Strings.ResourceManager.GetString(("Classification_" + i).ToString())) != null)
                {
                    ComboBox_Classification.Items.Add(new KeyValuePair<int, string>(i, translation));
                    i++;
                }

                // Preselects value 0; GetSettings casts SelectedValue to int, so the selected
                // value has to be the integer key of the pair.
                ComboBox_Classification.SelectedValue = 0;
            }
        }

        private void PreparePasswordSection()
        {
            if (!IncludePasswordSection)
            {
                return;
            }

            Section_Protection.Visibility = Visibility.Visible;

            Dictionary<string, System.Drawing.Color> GrayColors = Util.GenerateSvgColorDict(Config.COLOR_DARK_GREY, Config.COLOR_DARK_GREY, Config.COLOR_DARK_GREY, Config.COLOR_DARK_GREY);
            Image_Protection.Source = ImageHandler.GenerateColoredBitmapImageFromSvgBytes(GrayColors,
                                                                                          Properties.Resources.ico_section_protection,
                                                                                                (int)Image_Protection.Width);

            Control_PasswordInput.SetEnabled(true);
            // Switches the shared password control into its encrypted-share-password mode before
            // any password is put into it.
            Control_PasswordInput.SetUsage(UserControlPasswordInput.Usage.EncryptedSharePassword);

            // With the standard-password option on, the last stored password is prefilled so the
            // user does not have to type it again.
            if (Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().UseStandardPassword.SettingValue)
            {
                Control_PasswordInput.UpdatePassword(Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().LastPassword.SettingValue);
            }
        }

        private void PrepareAdvancedSection()
        {
            Dictionary<string, System.Drawing.Color> GrayColors = Util.GenerateSvgColorDict(Config.COLOR_DARK_GREY, Config.COLOR_DARK_GREY, Config.COLOR_DARK_GREY, Config.COLOR_DARK_GREY);
            Image_Advanced.Source = ImageHandler.GenerateColoredBitmapImageFromSvgBytes(GrayColors, 
                                                                                         Properties.Resources.ico_section_advanced_share,
                                                                                                (int)Image_Advanced.Width);

            // Customize control items
            if (Usage == UsageCase.AlwaysAskSettings)
            {
                Label_Advanced.Content = Strings.UI_Settings_Label_AdvancedSpecific_Section;
                // The expanded state saved by StoreUiSettings is restored only in the manual case,
                // the one case where the expander keeps its toggle.
                Expander_Advanced.IsExpanded = Globals.ThisAddIn.RegistrySettings.GetUiSettings().ExpandAdvancedSettingsOnManualDLShare.SettingValue;
            }
            else
            {
                // In the other usages the template without a toggle is applied, so the advanced
                // settings cannot be collapsed.
                Expander_Advanced.Template = (this.Resources["Expander_WithoutToggle"] as ControlTemplate);
                Separator_Advanced.Margin = new Thickness(0, 0, 0, 0);
            }

            // General
            CheckBox_SendDownloadMail.IsChecked = Globals.ThisAddIn.RegistrySettings.GetEmailBodyCryptoSettings().InformCreatorEnabled.SettingValue;
            // Each IsEnabled mirrors that setting's IsChangeAllowed, so a setting locked by policy
            // shows its stored value but cannot be edited.
            CheckBox_SendDownloadMail.IsEnabled = Globals.ThisAddIn.RegistrySettings.GetEmailBodyCryptoSettings().InformCreatorEnabled.IsChangeAllowed;

            CheckBox_Limit.IsChecked = Globals.ThisAddIn.RegistrySettings.GetEmailBodyCryptoSettings().DownUploadLimitEnabled.SettingValue;
            CheckBox_Limit.IsEnabled = Globals.ThisAddIn.RegistrySettings.GetEmailBodyCryptoSettings().DownUploadLimitEnabled.IsChangeAllowed;

            UpDown_Limit.Value = Globals.ThisAddIn.RegistrySettings.GetEmailBodyCryptoSettings().LastDownUploadLimit.SettingValue;
            UpDown_Limit.IsEnabled = Globals.ThisAddIn.RegistrySettings.GetEmailBodyCryptoSettings().LastDownUploadLimit.IsChangeAllowed;

            // Setting IsChecked raises Checked and Unchecked only when the value changes, so an
            // initially unchecked box would never trigger Limit_Changed. This call applies the
            // state explicitly. It also overrides the IsEnabled set just above, which enabled the
            // field even while the limit box is unchecked.
            SetLimitFieldsEnableState(CheckBox_Limit.IsChecked.Value);
            
            // The expiration checkbox is loaded here, but the enable state of the fields that
            // depend on it is applied only at the end of the method, after both value fields are
            // filled.
            CheckBox_Expiration.IsChecked = Globals.ThisAddIn.RegistrySettings.GetEmailBodyCryptoSettings().ExpirationEnabled.SettingValue;
            CheckBox_Expiration.IsEnabled = Globals.ThisAddIn.RegistrySettings.GetEmailBodyCryptoSettings().ExpirationEnabled.IsChangeAllowed;

            if (IncludeExpirationDate)
            {
                CheckBox_Expiration.Content = Strings.UI_Settings_MailBodyCrypto_ExpirationDate;

                UpDown_Expiration.Visibility = Visibility.Hidden;
                DatePicker_Expiration.Visibility = Visibility.Visible;
                // The stored day count becomes a date relative to now; with a stored value of 7,
                // the picker shows the date a week from today.
                DatePicker_Expiration.SelectedDate = DateTime.Now.AddDays(Globals.ThisAddIn.RegistrySettings.GetEmailBodyCryptoSettings().Expiration.SettingValue);
                // The calendar starts at tomorrow, so the date can never be set earlier than one
                // day ahead.
                DatePicker_Expiration.DisplayDateStart = DateTime.Now.AddDays(1);
                DatePicker_Expiration.IsEnabled = Globals.ThisAddIn.RegistrySettings.GetEmailBodyCryptoSettings().Expiration.IsChangeAllowed;
            }
            else
            {
                UpDown_Expiration.Value = Globals.ThisAddIn.RegistrySettings.GetEmailBodyCryptoSettings().Expiration.SettingValue;
                UpDown_Expiration.IsEnabled = Globals.ThisAddIn.RegistrySettings.GetEmailBodyCryptoSettings().Expiration.IsChangeAllowed;
                // The singular or plural label is set directly from the loaded value rather than
                // left to the ValueChanged handler.
                UpdateExpirationLabel(UpDown_Expiration.Value.Value);
            }

            CheckBox_DeleteAfterExpiration.IsChecked = Globals.ThisAddIn.RegistrySettings.GetEmailBodyCryptoSettings().FileDeletionAfterShareExpiresEnabled.SettingValue;
            CheckBox_DeleteAfterExpiration.IsEnabled = Globals.ThisAddIn.RegistrySettings.GetEmailBodyCryptoSettings().FileDeletionAfterShareExpiresEnabled.IsChangeAllowed;

            // This applies the dependent enable state explicitly, for the same reason given for
            // the limit fields above, and it also covers the deletion checkbox.
            SetExpirationFieldsEnableState(CheckBox_Expiration.IsChecked.Value);
        }

        internal DracoonNode GetSelectedUploadTargetNode()
        {
            // Returns null when no node was picked and none was resolved during validation.
            return _selectedUploadTarget;
        }

        private void SetLimitFieldsEnableState(bool enable)
        {
            // A setting that policy forbids changing is left disabled, whatever the checkbox state
            // is.
            if (Globals.ThisAddIn.RegistrySettings.GetEmailBodyCryptoSettings().LastDownUploadLimit.IsChangeAllowed)
            {
                UpDown_Limit.IsEnabled = enable;
            }
        }

        /// <summary>
        /// Enables or disables the day or date field and the delete-after-expiration checkbox to
        /// follow the expiration checkbox, each only when its own setting may be changed.
        /// </summary>
        private void SetExpirationFieldsEnableState(bool enable)
        {
            if (Globals.ThisAddIn.RegistrySettings.GetEmailBodyCryptoSettings().Expiration.IsChangeAllowed)
            {
                // Only one expiration field is visible, chosen by IncludeExpirationDate, so only
                // that field's enable state is switched.
                if (IncludeExpirationDate)
                {
                    DatePicker_Expiration.IsEnabled = enable;
                }
                else
                {
                    UpDown_Expiration.IsEnabled = enable;
                }
            }
            if (Globals.ThisAddIn.RegistrySettings.GetEmailBodyCryptoSettings().FileDeletionAfterShareExpiresEnabled.IsChangeAllowed)
            {
                CheckBox_DeleteAfterExpiration.IsEnabled = enable;
            }
        }

        private void UpdateExpirationLabel(int newValue)
        {
            // Checks if UI object already exists and can be used
            if (Label_Expiration != null)
            {
                // Toggle label text to singular or plural depending on new expiration value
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
        /// Uses a fixed order: first the node picked in this session, then the stored target
        /// whenever its id is not -1, and otherwise the undefined-target text.
        /// </summary>
        private void UpdateUploadTargetPath()
        {
            if (_selectedUploadTarget != null)
            {
                // The full path is built as ParentPath followed directly by Name, the same form
                // that GetSettings and StoreSettings use.
                UiUtil.FitNodePathIntoControl(_selectedUploadTarget.ParentPath + _selectedUploadTarget.Name, TextBlock_Upload);
            }
            else if (Globals.ThisAddIn.RegistrySettings.GetEmailBodyCryptoSettings().UploadTargetId.SettingValue != -1)
            {
                UiUtil.FitNodePathIntoControl(Globals.ThisAddIn.RegistrySettings.GetEmailBodyCryptoSettings().UploadTargetPath.SettingValue, TextBlock_Upload);
            }
            else
            {
                TextBlock_Upload.Text = Strings.UI_UploadTarget_Undefined;
            }
        }

        /// <summary>
        /// Builds a share setting for one conversion from the current control state, without
        /// writing anything to the registry.
        /// </summary>
        internal DracoonShareSetting GetSettings()
        {
            DracoonShareSetting settings = new DracoonShareSetting(DracoonConversionItemProperties.ConversionType.MailBodyCrypto)
            {
                // General
                Classification = ComboBox_Classification.SelectedValue == null ? 0 : (int)ComboBox_Classification.SelectedValue,
                InformCreatorViaMail = CheckBox_SendDownloadMail.IsChecked.Value,

                // Limit
                LimitDownload = CheckBox_Limit.IsChecked.Value,
                LimitDownladToCount = UpDown_Limit.Value.Value,

                // Expiration
                Expires = CheckBox_Expiration.IsChecked.Value,
                DeleteAfterExpiration = (CheckBox_Expiration.IsChecked.Value && CheckBox_DeleteAfterExpiration.IsChecked.Value) ? true : false
            };

            // Protection
            if (IncludePasswordSection)
            {
                // With the password section shown, a download password is always required, and it
                // is handed over in DPAPI-encrypted form.
                settings.UseDownloadPassword = true;
                settings.EncryptedDownloadPw = DPAPIUtils.Encrypt(Control_PasswordInput.GetPassword());
            }


            // Expiration (Add value from DatePicker instead of calculating new date out of expiration period. Date Object is more exact this way)
            if (DatePicker_Expiration.Visibility == Visibility.Visible)
            {
                // The picker is visible only when IncludeExpirationDate is set; otherwise
                // ExpirationDate is left unset and only the Expires flag is passed on.
                settings.ExpirationDate = DatePicker_Expiration.SelectedDate;
            }

            // Upload target
            if (_selectedUploadTarget != null)
            {
                // Without a picked or resolved node, the node fields keep their defaults, and the
                // stored target is expected to apply.
                settings.NodeId = _selectedUploadTarget.Id;
                settings.NodePath = _selectedUploadTarget.ParentPath + _selectedUploadTarget.Name;
                // IsEncrypted is nullable, and .Value requires that it was set, either by the
                // selection dialog or by ValidateUploadSection.
                settings.NodeIsEncrypted = _selectedUploadTarget.IsEncrypted.Value;
            }

            return settings;
        }

        internal void StoreUiSettings()
        {
            // Saves the expander state that PrepareAdvancedSection restores in the manual case.
            Globals.ThisAddIn.RegistrySettings.GetUiSettings().ExpandAdvancedSettingsOnManualDLShare.SettingValue = Expander_Advanced.IsExpanded;
            Globals.ThisAddIn.RegistrySettings.GetUiSettings().Save();
        }

        internal void StoreSettings()
        {
            // Check if last expiration changed is defined (server was using deprecated `expiration_period_enabled` property)
            if (Globals.ThisAddIn.RegistrySettings.GetDLShareSettings().LastExpirationAfterChangedByRemoteServer.SettingValue)
            {
                // Check if general expiration value has changed, if so reset flag
                if (UpDown_Expiration.Value.Value != Globals.ThisAddIn.RegistrySettings.GetEmailBodyCryptoSettings().Expiration.SettingValue)
                {
                    Globals.ThisAddIn.RegistrySettings.GetDLShareSettings().LastExpirationAfterChangedByRemoteServer.SettingValue = false;
                }
            }
            // Check if the flag is still set
            if (Globals.ThisAddIn.RegistrySettings.GetDLShareSettings().LastExpirationAfterChangedByRemoteServer.SettingValue)
            {
                // Check if general expiration enabled has changed, if so reset flag
                if (CheckBox_Expiration.IsChecked.Value != Globals.ThisAddIn.RegistrySettings.GetEmailBodyCryptoSettings().ExpirationEnabled.SettingValue)
                {
                    Globals.ThisAddIn.RegistrySettings.GetDLShareSettings().LastExpirationAfterChangedByRemoteServer.SettingValue = false;
                }
            }

            // The download share settings are saved every time, whether or not the flag changed.
            Globals.ThisAddIn.RegistrySettings.GetDLShareSettings().Save();
            
            // Behavior set type
            if (RadioButton_AskAlways.IsChecked.Value)
            {
                Globals.ThisAddIn.RegistrySettings.GetEmailBodyCryptoSettings().SetBehavior.SettingValue = ShareSettingsSetTypes.AskAlways;
            }
            else if (RadioButton_OnlyPassword.IsChecked.Value)
            {
                Globals.ThisAddIn.RegistrySettings.GetEmailBodyCryptoSettings().SetBehavior.SettingValue = ShareSettingsSetTypes.AskOnlySharePassword;
            }
            else
            {
                Globals.ThisAddIn.RegistrySettings.GetEmailBodyCryptoSettings().SetBehavior.SettingValue = ShareSettingsSetTypes.UseDefault;
            }


            // With no new selection, the stored upload target stays as it is.
            if (_selectedUploadTarget != null)
            {
                Globals.ThisAddIn.RegistrySettings.GetEmailBodyCryptoSettings().UploadTargetId.SettingValue = _selectedUploadTarget.Id;
                Globals.ThisAddIn.RegistrySettings.GetEmailBodyCryptoSettings().UploadTargetPath.SettingValue = _selectedUploadTarget.ParentPath + _selectedUploadTarget.Name;
                Globals.ThisAddIn.RegistrySettings.GetEmailBodyCryptoSettings().UploadTargetIsEncrypted.SettingValue = _selectedUploadTarget.IsEncrypted.Value;
            }

            Globals.ThisAddIn.RegistrySettings.GetEmailBodyCryptoSettings().ExpirationEnabled.SettingValue = CheckBox_Expiration.IsChecked.Value;
            // The day count always comes from the spinner, even when the date picker is the
            // visible expiration field.
            Globals.ThisAddIn.RegistrySettings.GetEmailBodyCryptoSettings().Expiration.SettingValue = UpDown_Expiration.Value.Value;
            Globals.ThisAddIn.RegistrySettings.GetEmailBodyCryptoSettings().FileDeletionAfterShareExpiresEnabled.SettingValue = CheckBox_DeleteAfterExpiration.IsChecked.Value;

            Globals.ThisAddIn.RegistrySettings.GetEmailBodyCryptoSettings().DownUploadLimitEnabled.SettingValue = CheckBox_Limit.IsChecked.Value;
            Globals.ThisAddIn.RegistrySettings.GetEmailBodyCryptoSettings().LastDownUploadLimit.SettingValue = UpDown_Limit.Value.Value;

            Globals.ThisAddIn.RegistrySettings.GetEmailBodyCryptoSettings().InformCreatorEnabled.SettingValue = CheckBox_SendDownloadMail.IsChecked.Value;


            // Only this Save writes the mail body crypto values above; the properties set before
            // it take effect when it runs.
            Globals.ThisAddIn.RegistrySettings.GetEmailBodyCryptoSettings().Save();
        }

        internal void SetErrorMessageUploadTarget(string message)
        {
            // A null, empty or whitespace message clears the red border and hides the error text;
            // any other message shows both.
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

        /// <summary>
        /// The password is checked first and stops validation on failure, so upload target errors
        /// appear only once the password is accepted.
        /// </summary>
        internal bool ValidateInput()
        {
            // Check password
            if (IncludePasswordSection)
            {
                if (!ValidatePasswordSection())
                {
                    return false;
                }
            }

            // Check upload target
            if (!ValidateUploadSection())
            {
                return false;
            }

            return true;
        }

        private bool ValidateUploadSection()
        {
            // Check if if upload target has been modified, if not do it manually
            if (Usage == UsageCase.AlwaysAskSettings && _selectedUploadTarget == null)
            {
                try
                {
                    _selectedUploadTarget = Util.CheckSelectedUploadTargetNode(Globals.ThisAddIn.RegistrySettings.GetEmailBodyCryptoSettings().UploadTargetId.SettingValue,
                                                                               Globals.ThisAddIn.RegistrySettings.GetEmailBodyCryptoSettings().UploadTargetPath.SettingValue,
                                                                               DracoonConversionItemProperties.ConversionType.MailBodyCrypto);
                    // The encryption flag is taken from the stored registry value, not from the
                    // node that the lookup returned.
                    _selectedUploadTarget.IsEncrypted = Globals.ThisAddIn.RegistrySettings.GetEmailBodyCryptoSettings().UploadTargetIsEncrypted.SettingValue;
                }
                catch (Classes.Exceptions.DracoonAddInException ex)
                {
                    // A failed lookup shows its localized message at the upload target and leaves
                    // _selectedUploadTarget null.
                    SetErrorMessageUploadTarget(ex.LocalizedErrorMessage);
                    return false;
                }
            }

            // If not null, the user changed the target
            if (_selectedUploadTarget != null)
            {
                // Only encrypted targets are allowed
                if (!_selectedUploadTarget.IsEncrypted.Value)
                {
                    SetErrorMessageUploadTarget(Strings.AddInError_EncryptedTargetRequired);
                    return false;
                }
            }

            // If a target is set, check the user's personal decryption password
            if (_selectedUploadTarget != null)
            {
                try
                {
                    // The window holding this control is passed as the owner of any dialog the
                    // check opens; a failure is shown as an upload target error.
                    Util.CheckUserPersonalDecryptionPassword(Window.GetWindow(this));
                }
                catch (Classes.Exceptions.DracoonAddInException ex)
                {
                    SetErrorMessageUploadTarget(ex.LocalizedErrorMessage);
                    return false;
                }
            }

            // In non-manual usage with no picked node, no target checks run and validation passes.
            return true;
        }

        private bool ValidatePasswordSection()
        {
            try
            {
                // Any exception from the password control counts as invalid input; it is logged,
                // and the method returns false.
                Control_PasswordInput.ValidatePassword();
            }
            catch (Exception ex)
            {
                Config.LogException(LOG, "Error on validating password.", ex);
                return false;
            }

            return true;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The path is shown once the control has loaded, not in the constructor, so the text
            // block is already part of the displayed tree when the path is fitted into it.
            UpdateUploadTargetPath();
        }

        private void Button_UploadTarget_Clicked(object sender, EventArgs e)
        {
            // No dialog opens without a valid login.
            if (!Util.CheckValidLoginState())
            {
                return;
            }

            // The current selection is passed in, so the tree can start from the node picked
            // earlier.
            WindowNodeSelectionTree window = new WindowNodeSelectionTree(WindowNodeSelectionTree.UsageType.MailBodyCrypto,
                                                                         _selectedUploadTarget,
                                                                         Strings.UI_NodeTreeSelection_MailBodyCrypto_Description);

            if (Util.ShowOwnerModalDialog(window))
            {
                // Only a confirmed dialog with a chosen node replaces the target, clears a
                // previous error and refreshes the displayed path.
                if (window.selectedNode != null)
                {
                    SetErrorMessageUploadTarget(null);
                    _selectedUploadTarget = window.selectedNode;
                    UpdateUploadTargetPath();
                }
            }
        }

        private void UpDown_Expiration_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // The spinner reports its new value as an object, which is cast to int for the label
            // choice.
            UpdateExpirationLabel((int)e.NewValue);
        }

        private void Expiration_Changed(object sender, EventArgs e)
        {
            // Reads the state from the sender, so this handler works for any checkbox it is
            // attached to.
            SetExpirationFieldsEnableState(((CheckBox)sender).IsChecked.Value);
        }

        private void Limit_Changed(object sender, EventArgs e)
        {
            // Reads CheckBox_Limit directly rather than the sender, so it only fits the limit
            // checkbox.
            SetLimitFieldsEnableState(CheckBox_Limit.IsChecked.Value);
        }
    }
}
