/*
 * Shows and edits the options for an upload share: the target node, a download limit, a mail to
 * the creator, showing uploaded files, a size cap on uploads, an expiration and a password. The
 * usage chosen at construction decides how expiration is edited: a date picker for ManualSettings,
 * a day-count spinner for DefaultSettings. The constructor fills the controls from the stored
 * ULShare settings and then locks them by IsChangeAllowed. The Loaded event fills in the target
 * path and the expiration field state. ValidateInput resolves selectedUploadTarget from the stored
 * target when none was picked, and GetShareSettings reads that node without a null check, so
 * validation has to run first. GetShareSettings calls StoreSettings to write the choices back,
 * then builds a DracoonShareSetting from the controls.
 */
using MELNORIX.Classes;
using MELNORIX.Classes.Exceptions;
using MELNORIX.Classes.OutlookHandling;
using MELNORIX.Classes.Utils;
using MELNORIX.Ui.UiModels;
using MELNORIX.Ui.UiUtils;
using MELNORIX.Ui.WindowControls;
using MELNORIX.Properties;
using log4net;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace MELNORIX.Ui.UserControls
{
    /// <summary>
    /// Interaction logic for UserControlULShareSettings.xaml
    /// </summary>
    public partial class UserControlULShareSettings : UserControl
    {
        /// <summary>
        /// Logger named after the declaring type; only ValidatePasswordSection writes to it.
        /// </summary>
        private static readonly ILog LOG = LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Null until the user picks a node in the selection dialog or ValidateUploadSection
        /// resolves the stored target. SetUploadTargetPath, StoreSettings and GetShareSettings all
        /// read it.
        /// </summary>
        internal DracoonNode selectedUploadTarget;
        /// <summary>
        /// Fixed at construction; decides which expiration controls are shown, locked, read and
        /// written back.
        /// </summary>
        private UsageForULShareSettings usage;

        /// <summary>
        /// DefaultSettings edits expiration as a day count, while ManualSettings edits it as a
        /// concrete date.
        /// </summary>
        public enum UsageForULShareSettings { DefaultSettings, ManualSettings }

        public UserControlULShareSettings(UsageForULShareSettings usage = UsageForULShareSettings.ManualSettings)
        {
            // Must be set before LoadContents and CheckPolicies, because both of them branch on
            // it.
            this.usage = usage;
            InitializeComponent();

            LoadIcons();
            LoadContents();
            // CheckPolicies runs after LoadContents, so the stored values are shown even in
            // checkboxes that policy then disables. The target path and expiration field state
            // wait for UserControl_Loaded, because SetExpirationFieldsEnableState tests IsVisible,
            // which WPF reports as false until the control is shown.
            CheckPolicies();
        }

        private void LoadIcons()
        {
            // All four colour slots get the same dark grey, so every section icon is drawn in a
            // single colour.
            Dictionary<string, System.Drawing.Color> svgColorDict =
                Util.GenerateSvgColorDict(Config.COLOR_DARK_GREY,
                                                                                    Config.COLOR_DARK_GREY,
                                                                                    Config.COLOR_DARK_GREY,
                                                                                    Config.COLOR_DARK_GREY);

            // The bitmap is rendered at the Image element's Width, so a width change in XAML also
            // changes the render size.
            Image_UploadTarget_Section.Source = ImageHandler.
                                                            GenerateColoredBitmapImageFromSvgBytes(svgColorDict,
                                                                                                    Properties.Resources.ico_section_targetnode,
                                                                                                    (int)Image_UploadTarget_Section.Width);

            Image_Protection_Section.Source = ImageHandler.
                                                            GenerateColoredBitmapImageFromSvgBytes(svgColorDict,
                                                                                                    Properties.Resources.ico_section_protection,
                                                                                                    (int)Image_Protection_Section.Width);

            Image_Advanced_Section.Source = ImageHandler.
                                                            GenerateColoredBitmapImageFromSvgBytes(svgColorDict,
                                                                                                    Properties.Resources.ico_section_advanced_share,
                                                                                                    (int)Image_Advanced_Section.Width);
        }

        private void LoadContents()
        {
            CheckBox_Limit.IsChecked = Globals.ThisAddIn.RegistrySettings.GetULShareSettings().
                                                    DownUploadLimitEnabled.SettingValue;
            UpDown_Limit.Value = Globals.ThisAddIn.RegistrySettings.GetULShareSettings().
                                                    LastDownUploadLimit.SettingValue;
            // The spinner's enabled state follows the stored checkbox value, further limited by
            // the LastDownUploadLimit policy.
            SetLimitFieldsEnableState(CheckBox_Limit.IsChecked.Value);

            CheckBox_SendUploadMail.IsChecked = Globals.ThisAddIn.RegistrySettings.GetULShareSettings().
                                                    InformCreatorViaMailEnabled.SettingValue;

            CheckBox_ShowUploadedFilesInfo.IsChecked = Globals.ThisAddIn.RegistrySettings.GetULShareSettings().
                                                    ShowUploadedFileEnabled.SettingValue;

            CheckBox_LimitUploadedFilesSize.IsChecked = Globals.ThisAddIn.RegistrySettings.GetULShareSettings().
                                                    LimitUploadedFilesSizeEnabled.SettingValue;
            // Stored in bytes but shown in megabytes. For example, 52428800 / 1024 / 1024 gives
            // 50. StoreSettings and GetShareSettings multiply back by 1024 * 1024.
            UpDown_LimitUploadedFilesSize.Value = Globals.ThisAddIn.RegistrySettings.GetULShareSettings().
                                                    LimitUploadedFilesSize.SettingValue / 1024 / 1024;
            SetLimitUploadedFilesSizeFieldsEnableState(CheckBox_LimitUploadedFilesSize.IsChecked.Value);

            // Manual use edits an absolute expiry date, while default use edits a day count.
            if (usage == UsageForULShareSettings.ManualSettings)
            {
                StackPanel_UseExpiration.Visibility = Visibility.Collapsed;
                StackPanel_UseExpirationDate.Visibility = Visibility.Visible;

                Expander_Advanced.IsExpanded = Globals.ThisAddIn.RegistrySettings.GetUiSettings().
                                                            ExpandAdvancedSettingsOnULShare.SettingValue;

                CheckBox_UseExpirationDate.IsChecked = Globals.ThisAddIn.RegistrySettings.GetULShareSettings().
                                                        ExpirationEnabled.SettingValue;
                // The picker starts at now plus the stored day count; a stored 7 shows the date a
                // week ahead. DisplayDateStart at tomorrow keeps today and earlier days out of the
                // calendar.
                DatePicker_Expiration.SelectedDate = DateTime.Now.AddDays(Globals.ThisAddIn.RegistrySettings.GetULShareSettings().
                                                        LastExpirationAfter.SettingValue);
                DatePicker_Expiration.DisplayDateStart = DateTime.Now.AddDays(1);

                // Only manual use replaces the section captions; default use keeps the captions
                // set in XAML.
                Label_UploadTarget_Section.Content = Strings.UI_Settings_Label_UploadTargetSpecific_Section;
                Label_Protection_Section.Content = Strings.UI_Settings_Label_ProtectionSpecific_Section;
                Label_Advanced_Section.Content = Strings.UI_Settings_Label_AdvancedSpecific_Section;
            }
            else
            {
                // Default use swaps in the control's Expander_WithoutToggle template. Stored
                // ExpandAdvancedSettingsOnULShare is not read here, yet StoreSettings still writes
                // the expander state.
                Expander_Advanced.Template = Resources["Expander_WithoutToggle"] as ControlTemplate;
                Separator_Advanced_Section.Margin = new Thickness(0, 0, 0, 0);

                StackPanel_UseExpirationDate.Visibility = Visibility.Collapsed;
                StackPanel_UseExpiration.Visibility = Visibility.Visible;

                // The spinner shows the stored day count directly, with no date conversion.
                CheckBox_UseExpiration.IsChecked = Globals.ThisAddIn.RegistrySettings.GetULShareSettings().
                                                        ExpirationEnabled.SettingValue;
                UpDown_Expiration.Value = Globals.ThisAddIn.RegistrySettings.GetULShareSettings().
                                                        LastExpirationAfter.SettingValue;
            }
        }

        /// <summary>
        /// Picks the shown path in order: the node picked in this session, then the stored target,
        /// then the "undefined" text. A stored id of -1 marks that no target was saved.
        /// </summary>
        private void SetUploadTargetPath()
        {
            if (selectedUploadTarget != null)  // display selected target node
            {
                // The path is ParentPath followed by Name, the same string StoreSettings saves as
                // CurrentUploadTargetPath.
                UiUtil.FitNodePathIntoControl(selectedUploadTarget.ParentPath + selectedUploadTarget.Name, 
                                                        TextBlock_UploadTarget);
            }
            // no node selected but saved uploadtarget
            else if (Globals.ThisAddIn.RegistrySettings.GetULShareSettings().CurrentUploadTargetId.SettingValue != -1)
            {
                UiUtil.FitNodePathIntoControl(Globals.ThisAddIn.RegistrySettings.GetULShareSettings().CurrentUploadTargetPath.SettingValue, 
                                                        TextBlock_UploadTarget);
            }
            else
            {
                TextBlock_UploadTarget.Text = Strings.UI_UploadTarget_Undefined;
            }
        }

        /// <summary>
        /// Only the checkboxes are gated here. The value fields next to them are gated by their own
        /// IsChangeAllowed in the Set...EnableState methods, so a checkbox can be unlocked while
        /// its field stays locked. Only the expiration checkbox of the current usage is touched.
        /// </summary>
        private void CheckPolicies()
        {
            CheckBox_Limit.IsEnabled =                          Globals.ThisAddIn.RegistrySettings.GetULShareSettings().DownUploadLimitEnabled.IsChangeAllowed;
            CheckBox_SendUploadMail.IsEnabled =                 Globals.ThisAddIn.RegistrySettings.GetULShareSettings().InformCreatorViaMailEnabled.IsChangeAllowed;
            CheckBox_ShowUploadedFilesInfo.IsEnabled =          Globals.ThisAddIn.RegistrySettings.GetULShareSettings().ShowUploadedFileEnabled.IsChangeAllowed;
            CheckBox_LimitUploadedFilesSize.IsEnabled =         Globals.ThisAddIn.RegistrySettings.GetULShareSettings().LimitUploadedFilesSizeEnabled.IsChangeAllowed;

            if (usage == UsageForULShareSettings.ManualSettings)
            {
                CheckBox_UseExpirationDate.IsEnabled =          Globals.ThisAddIn.RegistrySettings.GetULShareSettings().ExpirationEnabled.IsChangeAllowed;
            }
            else
            {
                CheckBox_UseExpiration.IsEnabled =              Globals.ThisAddIn.RegistrySettings.GetULShareSettings().ExpirationEnabled.IsChangeAllowed;
            }
        }

        /// <summary>
        /// The field is enabled only when the checkbox is on and LastExpirationAfter may be
        /// changed. Which field is set depends on whether StackPanel_UseExpiration is visible, not
        /// on usage. If this runs before the control is shown, the date picker is always the one
        /// set.
        /// </summary>
        private void SetExpirationFieldsEnableState(bool enable)
        {
            if (enable && Globals.ThisAddIn.RegistrySettings.GetULShareSettings().LastExpirationAfter.IsChangeAllowed)
            {
                if (StackPanel_UseExpiration.IsVisible)
                {
                    UpDown_Expiration.IsEnabled = true;
                }
                else 
                {
                    DatePicker_Expiration.IsEnabled = true;
                }
            }
            else
            {
                if(StackPanel_UseExpiration.IsVisible)
                {
                    UpDown_Expiration.IsEnabled = false;
                }
                else
                {
                    DatePicker_Expiration.IsEnabled = false;
                }
            }
        }

        /// <summary>
        /// Enables the count spinner only when the checkbox is on and the LastDownUploadLimit
        /// policy allows changes.
        /// </summary>
        private void SetLimitFieldsEnableState(bool enable)
        {
            if (enable && Globals.ThisAddIn.RegistrySettings.GetULShareSettings().LastDownUploadLimit.IsChangeAllowed)
            {
                UpDown_Limit.IsEnabled = true;
            }
            else
            {
                UpDown_Limit.IsEnabled = false;
            }
        }

        /// <summary>
        /// Same pattern for the size spinner, using the LimitUploadedFilesSize policy.
        /// </summary>
        private void SetLimitUploadedFilesSizeFieldsEnableState(bool enable)
        {
            if (enable && Globals.ThisAddIn.RegistrySettings.GetULShareSettings().LimitUploadedFilesSize.IsChangeAllowed)
            {
                UpDown_LimitUploadedFilesSize.IsEnabled = true;
            }
            else
            {
                UpDown_LimitUploadedFilesSize.IsEnabled = false;
            }
        }

        // user input validations
        //========================
        internal bool ValidateInput()
        {
            // Stops at the first failure, so a bad password keeps the upload target check from
            // running or showing its error.
            if (!ValidatePasswordSection()) return false;
            if (!ValidateUploadSection()) return false;

            return true;
        }

        /// <summary>
        /// Validate reports a problem by throwing. Any exception is logged and turned into false
        /// rather than passed on.
        /// </summary>
        private bool ValidatePasswordSection()
        {
            try
            {
                Control_PasswordWithOption.Validate();
            }
            catch (Exception ex)
            {
                Config.LogException(LOG, "Error on validating password.", ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Only resolves the target when none was picked in this session; a node picked in the
        /// dialog is accepted without a further check.
        /// </summary>
        private bool ValidateUploadSection()
        {
            try
            {
                if (selectedUploadTarget == null)
                {
                    // The resolved node is kept in selectedUploadTarget, so the later
                    // StoreSettings and GetShareSettings calls use it.
                    selectedUploadTarget = Util.CheckSelectedUploadTargetNode(Globals.ThisAddIn.RegistrySettings.GetULShareSettings().CurrentUploadTargetId.SettingValue, 
                                                                                Globals.ThisAddIn.RegistrySettings.GetULShareSettings().CurrentUploadTargetPath.SettingValue,
                                                                                DracoonConversionItemProperties.ConversionType.ULShare);
                }
            }
            catch (DracoonAddInException ex)
            {
                // A missing target gets its own message, and any other add-in cause shows the
                // exception's localized text. Exceptions of other types are not caught here and
                // propagate.
                if (ex.Cause == AddInExceptionCauses.UndefinedUploadTarget)
                {
                    SetUploadTargetErrorMessage(Strings.AddInError_ULAccountNoNodeSelected);
                }
                else
                {
                    SetUploadTargetErrorMessage(ex.LocalizedErrorMessage);
                }
                return false;
            }
            return true;
        }

        // user input conversions and storings
        //==========================================
        internal DracoonShareSetting GetShareSettings()
        {
            // Building the share also persists the current choices, including the target resolved
            // during validation.
            StoreSettings();

            // Multiplying after the cast to long keeps the byte count from overflowing int. For
            // example, 3000 MB gives 3145728000, which is above int.MaxValue. The password is
            // stored in EncryptedDownloadPw only after it passes through DPAPIUtils.Encrypt.
            return new DracoonShareSetting(DracoonConversionItemProperties.ConversionType.ULShare)

            {
                NodeId = selectedUploadTarget.Id,
                NodePath = selectedUploadTarget.ParentPath + selectedUploadTarget.Name,
                NodeIsEncrypted = (bool)selectedUploadTarget.IsEncrypted,

                Expires = (bool)CheckBox_UseExpirationDate.IsChecked,
                ExpirationDate = DatePicker_Expiration.SelectedDate,

                LimitDownload = (bool)CheckBox_Limit.IsChecked,
                LimitDownladToCount = (int)UpDown_Limit.Value,

                InformCreatorViaMail = (bool)CheckBox_SendUploadMail.IsChecked,

                ShowUploadedFiles = (bool)CheckBox_ShowUploadedFilesInfo.IsChecked,

                LimitUploadedFilesSizeEnabled = (bool)CheckBox_LimitUploadedFilesSize.IsChecked,
                LimitUploadedFilesSize = (long)UpDown_LimitUploadedFilesSize.Value * 1024 * 1024,

                UseDownloadPassword = Control_PasswordWithOption.UsePassword(),
                EncryptedDownloadPw = DPAPIUtils.Encrypt(
                                        Control_PasswordWithOption.GetPassword())
            };
        }

        /// <summary>
        /// Writes to two settings groups, ULShare and UI, and saves each with its own Save call.
        /// </summary>
        internal void StoreSettings()
        {
            // Manual usage takes the expiration from the date picker; DefaultSettings usage takes
            // it from the day spinner. All other visible choices are written back in both usages.
            if (usage == UsageForULShareSettings.ManualSettings)
            {
                // The day count is rounded to match how LoadContents seeds the picker. For
                // example, a picker value 5 days and 3 hours ahead gives TimeSpan.Days 5, plus 1,
                // so 6 is stored. On reload, Now plus 6 days puts the date one day later than the
                // one picked. Changing the +1 shifts every reopened expiry date. A cleared picker
                // keeps the stored day count.
                int diff = DatePicker_Expiration.SelectedDate.HasValue ? DatePicker_Expiration.SelectedDate.Value.
                                                    Subtract(DateTime.Now).Days + 1 : Globals.ThisAddIn.RegistrySettings.GetULShareSettings().LastExpirationAfter.SettingValue;

                
                // This flag is cleared only when the user moves away from the value a remote
                // server set: either the day count or the expiry checkbox differs from what is
                // stored. Both checks must run before the writes below overwrite the stored values,
                // or the comparison would always match.
                if (Globals.ThisAddIn.RegistrySettings.GetULShareSettings().LastExpirationAfterChangedByRemoteServer.SettingValue &&
                    diff != Globals.ThisAddIn.RegistrySettings.GetULShareSettings().LastExpirationAfter.SettingValue)
                {
                    Globals.ThisAddIn.RegistrySettings.GetULShareSettings().LastExpirationAfterChangedByRemoteServer.SettingValue = false;
                }
                if (Globals.ThisAddIn.RegistrySettings.GetULShareSettings().LastExpirationAfterChangedByRemoteServer.SettingValue)
                {
                    if(CheckBox_UseExpirationDate.IsChecked.Value != Globals.ThisAddIn.RegistrySettings.GetULShareSettings().ExpirationEnabled.SettingValue)
                    {
                        Globals.ThisAddIn.RegistrySettings.GetULShareSettings().LastExpirationAfterChangedByRemoteServer.SettingValue = false;
                    }
                }

                Globals.ThisAddIn.RegistrySettings.GetULShareSettings().ExpirationEnabled.SettingValue = (bool)CheckBox_UseExpirationDate.IsChecked;
                Globals.ThisAddIn.RegistrySettings.GetULShareSettings().LastExpirationAfter.SettingValue = diff;
            }
            else
            {
                // Default use stores the spinner's day count unchanged and never touches the
                // remote-server flag.
                Globals.ThisAddIn.RegistrySettings.GetULShareSettings().ExpirationEnabled.SettingValue = (bool)CheckBox_UseExpiration.IsChecked;
                Globals.ThisAddIn.RegistrySettings.GetULShareSettings().LastExpirationAfter.SettingValue = (int)UpDown_Expiration.Value;
            }

            // The limit count is stored even when the limit is switched off, so the last count
            // comes back on the next load.
            Globals.ThisAddIn.RegistrySettings.GetULShareSettings().DownUploadLimitEnabled.SettingValue = (bool)CheckBox_Limit.IsChecked;
            Globals.ThisAddIn.RegistrySettings.GetULShareSettings().LastDownUploadLimit.SettingValue = (int)UpDown_Limit.Value;

            Globals.ThisAddIn.RegistrySettings.GetULShareSettings().InformCreatorViaMailEnabled.SettingValue = (bool)CheckBox_SendUploadMail.IsChecked;

            Globals.ThisAddIn.RegistrySettings.GetULShareSettings().ShowUploadedFileEnabled.SettingValue = (bool)CheckBox_ShowUploadedFilesInfo.IsChecked;

            Globals.ThisAddIn.RegistrySettings.GetULShareSettings().LimitUploadedFilesSizeEnabled.SettingValue = (bool)CheckBox_LimitUploadedFilesSize.IsChecked;
            // The size is written only while its checkbox is on, so switching it off keeps the
            // previous size for the next load.
            if((bool)CheckBox_LimitUploadedFilesSize.IsChecked)
            {
                Globals.ThisAddIn.RegistrySettings.GetULShareSettings().LimitUploadedFilesSize.SettingValue = (long)UpDown_LimitUploadedFilesSize.Value * 1024 * 1024;
            }

            // With no target chosen or resolved, the stored target id, encryption flag and path
            // stay as they were.
            if (selectedUploadTarget != null)
            {
                Globals.ThisAddIn.RegistrySettings.GetULShareSettings().CurrentUploadTargetId.SettingValue = selectedUploadTarget.Id;
                Globals.ThisAddIn.RegistrySettings.GetULShareSettings().CurrentUploadTargetIsEncrypted.SettingValue = (bool)selectedUploadTarget.IsEncrypted;
                Globals.ThisAddIn.RegistrySettings.GetULShareSettings().CurrentUploadTargetPath.SettingValue = selectedUploadTarget.ParentPath + selectedUploadTarget.Name;
            }

            Globals.ThisAddIn.RegistrySettings.GetULShareSettings().Save();

            // The expander state is saved in both usages, although only manual use reads it back
            // in LoadContents.
            Globals.ThisAddIn.RegistrySettings.GetUiSettings().ExpandAdvancedSettingsOnULShare.SettingValue = Expander_Advanced.IsExpanded;
            Globals.ThisAddIn.RegistrySettings.GetUiSettings().Save();
        }

        // Ui error message handling
        //==========================
        internal void SetUploadTargetErrorMessage(string message)
        {
            // Button_UploadTarget_Clicked calls the same helper with true and an empty message
            // once a new node has been chosen.
            UiUtil.SetErrorInfo(TextBlock_UploadTarget_Error, Border_UploadTarget, false, message);
        }

        private void UpdateExpirationLabel(int newValue)
        {
            // Guards against calls made before Label_Expiration has been assigned.
            if (Label_Expiration != null)
            {
                // Exactly 1 takes the singular text; every other value, 0 included, takes the
                // plural one.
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
        /// Runs once the control is shown, so the IsVisible test in SetExpirationFieldsEnableState
        /// picks the field that is actually on screen.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            SetUploadTargetPath();

            if (usage == UsageForULShareSettings.DefaultSettings)
            {
                // The singular/plural label belongs to the day spinner, which only default use
                // shows.
                UpdateExpirationLabel((int)UpDown_Expiration.Value);
                SetExpirationFieldsEnableState(CheckBox_UseExpiration.IsChecked.Value);

            }
            else
            {
                SetExpirationFieldsEnableState(CheckBox_UseExpirationDate.IsChecked.Value);
            }
        }

        /// <summary>
        /// Sizes the three checkboxes that are on screen for the current usage. Both branches pass
        /// the UI_Settings_CheckBox_UseExpiration text for whichever expiration checkbox is shown.
        /// </summary>
        private void StackPanel_LimitUploadedFilesSize_Loaded(object sender, RoutedEventArgs e)
        {
            if (usage == UsageForULShareSettings.DefaultSettings)
            {
                UiUtil.CheckMinWidthOfControls(new string[]{Strings.UI_Settings_ULShare_CheckBox_LimitUploadedFilesSize,
                                                            Strings.UI_Settings_ULShare_CheckBox_UseLimit,
                                                            Strings.UI_Settings_CheckBox_UseExpiration},
                                                new Control[]{CheckBox_LimitUploadedFilesSize, 
                                                              CheckBox_Limit,
                                                              CheckBox_UseExpiration });
              
            }
            else
            {
                UiUtil.CheckMinWidthOfControls(new string[]{Strings.UI_Settings_ULShare_CheckBox_LimitUploadedFilesSize,
                                                            Strings.UI_Settings_ULShare_CheckBox_UseLimit,
                                                            Strings.UI_Settings_CheckBox_UseExpiration},
                                                new Control[]{CheckBox_LimitUploadedFilesSize,
                                                              CheckBox_Limit,
                                                              CheckBox_UseExpirationDate});
            }
        }

        /* Event handling
           ============== */

        private void Button_UploadTarget_Clicked(object sender, EventArgs e)
        {
            // With an invalid login state the click does nothing, and the dialog is not opened.
            if (Util.CheckValidLoginState())
            {
                // The current selection, which may be null, is handed to the tree window.
                WindowNodeSelectionTree windowNodeSelection = new WindowNodeSelectionTree(
                        WindowNodeSelectionTree.UsageType.ULShare, selectedUploadTarget);

                // Only a true dialog result changes anything. A cancel keeps the previous target
                // and any error shown.
                if (Util.ShowOwnerModalDialog(windowNodeSelection))
                {
                    UiUtil.SetErrorInfo(TextBlock_UploadTarget_Error, Border_UploadTarget, true, "");

                    // The new node replaces any earlier one; StoreSettings persists it as the
                    // current target on the next save.
                    selectedUploadTarget = windowNodeSelection.selectedNode;
                    SetUploadTargetPath();
                }
            }
        }

        private void UpDown_Expiration_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Keeps the label's singular/plural form in step with each spinner change.
            UpdateExpirationLabel((int)e.NewValue);
        }

        private void CheckBox_Expiration_CheckedChanged(object sender, EventArgs e)
        {
            // Shared by both expiration checkboxes, so the state is read from the sender rather
            // than from a named control.
            SetExpirationFieldsEnableState(((CheckBox)sender).IsChecked.Value);
        }

        private void CheckBox_Limit_CheckedChanged(object sender, EventArgs e)
        {
            // Re-applies both the checkbox state and the LastDownUploadLimit policy on every
            // toggle.
            SetLimitFieldsEnableState(CheckBox_Limit.IsChecked.Value);
        }

        private void CheckBox_LimitUploadedFilesSize_CheckedChanged(object sender, EventArgs e)
        {
            // Re-applies both the checkbox state and the LimitUploadedFilesSize policy on every
            // toggle.
            SetLimitUploadedFilesSizeFieldsEnableState(CheckBox_LimitUploadedFilesSize.IsChecked.Value);
        }
    }
}
