using MELNORIX.Classes;
using MELNORIX.Classes.OutlookHandling;
using MELNORIX.Classes.Utils;
using MELNORIX.Ui.UiModels;
using MELNORIX.Ui.UiUtils;
using MELNORIX.Ui.WindowControls;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using static MELNORIX.Ui.WindowControls.WindowNodeSelectionTree;

namespace MELNORIX.Ui.UserControls
{
    /// <summary>
    /// Interaction logic for UserControlULSettings.xaml
    /// </summary>
    public partial class UserControlULSettings : UserControl
    {
        DracoonNode selectedUploadTarget;
        internal ObservableCollection<ShareInfoContainer> presetConversionItems;

        public UserControlULSettings(ObservableCollection<ShareInfoContainer> presetConversionItems = null)
        {
            //Initialize usercontrol
            InitializeComponent();
            //Set local members
            this.presetConversionItems = presetConversionItems;
            //Load Icons/Contents
            LoadIcons();
            LoadContents();
            //Check for policies
            CheckPolicies();
        }
        private void LoadIcons()
        {
            //Load icons
            Dictionary<string, System.Drawing.Color> colorDict = Util.GenerateSvgColorDict(Config.COLOR_DARK_GREY, Config.COLOR_DARK_GREY, Config.COLOR_DARK_GREY, Config.COLOR_DARK_GREY);
            Image_SettingsSetBehavior_Section.Source = ImageHandler.GenerateColoredBitmapImageFromSvgBytes(colorDict, Properties.Resources.ico_section_settingssetbehavior, (int)Image_SettingsSetBehavior_Section.Width);
            Image_PreselectedFiles_Section.Source = ImageHandler.GenerateColoredBitmapImageFromSvgBytes(colorDict, Properties.Resources.ico_multifile, (int)Image_PreselectedFiles_Section.Width);
            Image_UploadTarget_Section.Source = ImageHandler.GenerateColoredBitmapImageFromSvgBytes(colorDict, Properties.Resources.ico_section_targetnode, (int)Image_UploadTarget_Section.Width);
            Image_Advanced_Section.Source = ImageHandler.GenerateColoredBitmapImageFromSvgBytes(colorDict, Properties.Resources.ico_section_advanced_share, (int)Image_Advanced_Section.Width);
        }
        private void LoadContents()
        {
            //Load Contents
            if (presetConversionItems != null)
            {
                //Special handling for ms teams extension presets, from toolsribbon only standard ul settings
                StackPanel_Classification.Visibility = Visibility.Visible;
                //Fill with classification data
                for (int c_itr = 0; ; c_itr++)
                {
                    string classificationItemText = Properties.Strings.ResourceManager.GetString("Classification_" + c_itr.ToString());
                    if (classificationItemText == null) break;
                    ComboBox_Classification.Items.Add(new KeyValuePair<int, string>(c_itr, classificationItemText));
                }
                // Selects the item whose Key is 0. This only matches if the Classification_0
                // resource exists.
                ComboBox_Classification.SelectedValue = 0;
                //Hide expiration options since this settings class is not used for ms teams ul conversion
                StackPanel_UseExpiration.Visibility = Visibility.Collapsed;
                //Hide default settings section
                StackPanel_SettingsSetBehavior_Section.Visibility = Visibility.Collapsed;
                //Always show expiration date
                StackPanel_UseExpirationDate.Visibility = Visibility.Visible;
                //Show Tree
                StackPanel_PreselectedFiles_Section.Visibility = Visibility.Visible;
                //Do not expand advanced & other options expander
                Expander_Advanced.IsExpanded = false;
                //Load settings
                CheckBox_UseExpirationDate.IsChecked = Globals.ThisAddIn.RegistrySettings.GetULSettings().ExpirationEnabled.SettingValue;
                // Turns the stored day count into a date relative to now. For example, 7 days
                // opened on the 10th gives the 17th. DisplayDateStart then blocks picking today or
                // earlier.
                DatePicker_Expiration.SelectedDate = DateTime.Now.AddDays(Globals.ThisAddIn.RegistrySettings.GetULSettings().LastExpirationAfter.SettingValue);
                DatePicker_Expiration.DisplayDateStart = DateTime.Now.AddDays(1);
                Label_UploadTarget_Section.Content = MELNORIX.Properties.Strings.UI_Settings_Label_UploadTargetSpecific_Section;
                Label_Advanced_Section.Content = MELNORIX.Properties.Strings.UI_Settings_Label_AdvancedSpecific_Section;
            }
            else
            {
                //Hide toggle since this expander is always expanded on this one
                Expander_Advanced.Template = Resources["Expander_WithoutToggle"] as ControlTemplate;
                Separator_Advanced_Section.Margin = new Thickness(0, 0, 0, 0);
                //Hide teams settings classification combobox
                StackPanel_Classification.Visibility = Visibility.Collapsed;
                //Hide expiration date instead of the updown numeric
                StackPanel_UseExpirationDate.Visibility = Visibility.Collapsed;
                //Hide tree
                StackPanel_PreselectedFiles_Section.Visibility = Visibility.Collapsed;
                //Show rest
                StackPanel_UseExpiration.Visibility = Visibility.Visible;
                StackPanel_SettingsSetBehavior_Section.Visibility = Visibility.Visible;
                //Load settings
                CheckBox_UseExpiration.IsChecked = Globals.ThisAddIn.RegistrySettings.GetULSettings().ExpirationEnabled.SettingValue;
                UpDown_Expiration.Value = Globals.ThisAddIn.RegistrySettings.GetULSettings().LastExpirationAfter.SettingValue;
                RadioButton_AskAlwaysForSettings.IsChecked = Globals.ThisAddIn.RegistrySettings.GetULSettings().AskAlwaysForSettings.SettingValue;
                RadioButton_UseDefaultSettings.IsChecked = !Globals.ThisAddIn.RegistrySettings.GetULSettings().AskAlwaysForSettings.SettingValue;
            }
        }
        private void SetUploadTargetPath()
        {
            //User preselected node => fit name into textblock and return
            if (this.selectedUploadTarget != null)
            {
                // The stored path is ParentPath plus Name with no separator added, so ParentPath
                // is expected to end with one. Save and GetShareSettings build the same string.
                UiUtil.FitNodePathIntoControl(selectedUploadTarget.ParentPath + selectedUploadTarget.Name, this.TextBlock_UploadTarget);
            }
            //User did not preselect node => check if there is a default upload target defined
            else
            {
                // -1 marks "no default upload target saved".
                if (Globals.ThisAddIn.RegistrySettings.GetULSettings().CurrentUploadTargetId.SettingValue != -1L)
                {
                    UiUtil.FitNodePathIntoControl(Globals.ThisAddIn.RegistrySettings.GetULSettings().CurrentUploadTargetPath.SettingValue, this.TextBlock_UploadTarget);
                }
                //No upload target defined set default text
                else
                {
                    this.TextBlock_UploadTarget.Text = Properties.Strings.UI_UploadTarget_Undefined;
                }
            }
        }
        private void CheckPolicies()
        {
            //MS Teams Extension
            if (presetConversionItems != null)
            {
                //Check if setting value can be changed
                CheckBox_UseExpirationDate.IsEnabled = Globals.ThisAddIn.RegistrySettings.GetULSettings().ExpirationEnabled.IsChangeAllowed;
                // Returns early so the Outlook-only controls below keep their default enabled
                // state in the Teams variant.
                return;
            }
            //Outlook Extension
            //Disable non settable values
            CheckBox_UseExpiration.IsEnabled = Globals.ThisAddIn.RegistrySettings.GetULSettings().ExpirationEnabled.IsChangeAllowed;
            RadioButton_AskAlwaysForSettings.IsEnabled = Globals.ThisAddIn.RegistrySettings.GetULSettings().AskAlwaysForSettings.IsChangeAllowed;
            RadioButton_UseDefaultSettings.IsEnabled = Globals.ThisAddIn.RegistrySettings.GetULSettings().AskAlwaysForSettings.IsChangeAllowed;

        }
        /// <summary>
        /// Enables the value field only if both the checkbox is on and the policy allows changing
        /// the expiry value. Visibility of the up-down panel tells which variant is active, so this
        /// must run after the control is shown.
        /// </summary>
        private void SetExpirationFieldsEnableState(bool enable)
        {
            if (enable && Globals.ThisAddIn.RegistrySettings.GetULSettings().LastExpirationAfter.IsChangeAllowed)
            {
                //Outlook Extension
                if (StackPanel_UseExpiration.IsVisible) this.UpDown_Expiration.IsEnabled = true;
                //MS Teams Extension
                else this.DatePicker_Expiration.IsEnabled = true;
            }
            else
            {
                //Outlook Extension
                if (StackPanel_UseExpiration.IsVisible) this.UpDown_Expiration.IsEnabled = false;
                //MS Teams Extension
                else this.DatePicker_Expiration.IsEnabled = false;
            }
        }
        /// <summary>
        /// Clears the remote-server flag only when the user's value differs from the stored one, so
        /// the comparisons must run before the new values are written further down. Assigning first
        /// would make every comparison equal and the flag would never be reset.
        /// </summary>
        internal void Save()
        {            
            //Check if ExpirationAfterChangedByRemoteServer flag must be resettet
            if (presetConversionItems == null && Globals.ThisAddIn.RegistrySettings.GetULSettings().LastExpirationAfterChangedByRemoteServer.SettingValue)
            {
                // UpDown_Expiration.Value is nullable; .Value throws if the up-down is empty. The
                // XAML Minimum of 1 limits typed values but does not stop the field from being
                // cleared.
                if (this.UpDown_Expiration.Value.Value != Globals.ThisAddIn.RegistrySettings.GetULSettings().LastExpirationAfter.SettingValue)
                {
                    //User changed expiration days value, there is no need to keep flag
                    Globals.ThisAddIn.RegistrySettings.GetULSettings().LastExpirationAfterChangedByRemoteServer.SettingValue = false;
                }
            }
            //Check if ExpirationAfterChangedByRemoteServer flag must be resettet
            if (presetConversionItems == null && Globals.ThisAddIn.RegistrySettings.GetULSettings().LastExpirationAfterChangedByRemoteServer.SettingValue)
            {
                if (this.CheckBox_UseExpiration.IsChecked.Value != Globals.ThisAddIn.RegistrySettings.GetULSettings().ExpirationEnabled.SettingValue)
                {
                    //User changed expiration enabled value, there is no need to keep flag
                    Globals.ThisAddIn.RegistrySettings.GetULSettings().LastExpirationAfterChangedByRemoteServer.SettingValue = false;
                }
            }
            //Set new values only for outlook, since only standard settings stored (see "else" => presetConversionItems != null)                
            if (presetConversionItems == null)
            {
                Globals.ThisAddIn.RegistrySettings.GetULSettings().AskAlwaysForSettings.SettingValue = this.RadioButton_AskAlwaysForSettings.IsChecked.Value;
                // These writes use the Outlook controls, which only hold values loaded from the
                // registry in the Outlook variant.
                Globals.ThisAddIn.RegistrySettings.GetULSettings().ExpirationEnabled.SettingValue = this.CheckBox_UseExpiration.IsChecked.Value;
                Globals.ThisAddIn.RegistrySettings.GetULSettings().LastExpirationAfter.SettingValue = this.UpDown_Expiration.Value.Value;
            }
            // A null selection keeps the previously stored target id and path untouched instead of
            // overwriting them with nothing.
            if (selectedUploadTarget != null)
            {
                //Save only when selection was made because control requires selection of node with "download + upload" permission => to ensure
                //that every node of the selection is at least once the target of a upload we need to check if there WAS a selection
                Globals.ThisAddIn.RegistrySettings.GetULSettings().CurrentUploadTargetId.SettingValue = selectedUploadTarget.Id;
                Globals.ThisAddIn.RegistrySettings.GetULSettings().CurrentUploadTargetIsEncrypted.SettingValue = selectedUploadTarget.IsEncrypted.Value;
                Globals.ThisAddIn.RegistrySettings.GetULSettings().CurrentUploadTargetPath.SettingValue = selectedUploadTarget.ParentPath + selectedUploadTarget.Name;
            }
            // Persists all of the above in one call; setting SettingValue alone does not store
            // anything.
            Globals.ThisAddIn.RegistrySettings.GetULSettings().Save();
        }
        //MS Teams handles share settings different, therefore this method is important since it serves outlook & teams
        internal DracoonShareSetting GetShareSettings()
        {
            // Requires selectedUploadTarget to be set, either by the picker or by
            // CheckValues(true). Calling this with no target throws a null reference.
            DracoonShareSetting shareSettings = new DracoonShareSetting(DracoonConversionItemProperties.ConversionType.ULOnly)
            {
                NodeId = selectedUploadTarget.Id,
                NodePath = selectedUploadTarget.ParentPath + selectedUploadTarget.Name,
                NodeIsEncrypted = selectedUploadTarget.IsEncrypted.Value,
                //Always expire is not used for teams settings, Expires always when expirationdate 
                Expires = CheckBox_UseExpirationDate.IsChecked.Value,
                ExpirationDate = DatePicker_Expiration.SelectedDate,
                DeleteAfterExpiration = CheckBox_UseExpirationDate.IsChecked.Value,
                Classification = ComboBox_Classification.SelectedValue == null ? 0 : (int)ComboBox_Classification.SelectedValue
            };
            return shareSettings;
        }
        /// <summary>
        /// Resolves the upload target and asks for the decryption password when the target is
        /// encrypted. With inclSavedDefaultUploadTarget false and no selection, it leaves the
        /// target null.
        /// </summary>
        internal void CheckValues(bool inclSavedDefaultUploadTarget)
        {
            //Focus (lost when clicking on blank)
            this.Focus();
            //User has preselected node 
            if (selectedUploadTarget != null)
            {
                //Check if selected node is encrypted, then ask user for password
                if (selectedUploadTarget.IsEncrypted.Value)
                {
                    Util.CheckUserPersonalDecryptionPassword(Window.GetWindow(this));
                }
            }
            //User did not preselect note & should use defaults => check default values
            if (inclSavedDefaultUploadTarget && selectedUploadTarget == null)
            {
                //Get selected node for upload & check cached keypair. 
                selectedUploadTarget = Util.CheckSelectedUploadTargetNode(Globals.ThisAddIn.RegistrySettings.GetULSettings().CurrentUploadTargetId.SettingValue,
                    Globals.ThisAddIn.RegistrySettings.GetULSettings().CurrentUploadTargetPath.SettingValue, 
                    DracoonConversionItemProperties.ConversionType.ULOnly);
                //Check if selected node is encrypted, then ask user for password
                if (selectedUploadTarget.IsEncrypted.Value)
                {
                    Util.CheckUserPersonalDecryptionPassword(Window.GetWindow(this));
                }
            }
        }
        internal void SetUploadTargetErrorMessage(string message)
        {
            UiUtil.SetErrorInfo(this.TextBlock_UploadTarget_Error, Border_UploadTarget, false, message);
        }
        private void UpdateExpirationLabel(int newValue)
        {
            // This guard is needed because ValueChanged can fire while InitializeComponent is
            // still building the tree, before Label_Expiration is assigned.
            if (Label_Expiration != null)
            {
                // Only exactly 1 uses the singular label; 0 and larger values use the plural.
                if (newValue == 1)
                {
                    this.Label_Expiration.Content = MELNORIX.Properties.Strings.UI_Label_Expiration_Singular;
                }
                else
                {
                    this.Label_Expiration.Content = MELNORIX.Properties.Strings.UI_Label_Expiration_Majority;
                }
            }
        }
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs on Loaded rather than in the constructor, because IsVisible is only true once
            // the control is in the visual tree and the path fitting needs the laid-out control.
            SetUploadTargetPath();
            //MS Teams Extension
            if (presetConversionItems != null && presetConversionItems.Count > 0)
            {
                DataGrid_Entries.ItemsSource = presetConversionItems;
                SetExpirationFieldsEnableState(CheckBox_UseExpirationDate.IsChecked.Value);
            }
            //Outlook Extension
            else
            {
                // Value.Value throws if the stored day count left the up-down empty.
                UpdateExpirationLabel(UpDown_Expiration.Value.Value);
                SetExpirationFieldsEnableState(CheckBox_UseExpiration.IsChecked.Value);
            }
        }
        #region EventHandler
        private void Button_RemoveEntry_Clicked(object sender, EventArgs e)
        {
            //Remove item from selection list
            if (sender is Button button)
            {
                ShareInfoContainer item = button.DataContext as ShareInfoContainer;
                if (item != null)
                {
                    // Removes from the shared collection that the caller also holds, so the
                    // removal is visible outside this control.
                    presetConversionItems.Remove(item);
                }
            }
        }
        private void Button_UploadTarget_Clicked(object sender, EventArgs e)
        {
            // The node picker needs a valid session, so nothing opens while logged out.
            if (Util.CheckValidLoginState())
            {
                WindowNodeSelectionTree windowNodeSelectionTree = new WindowNodeSelectionTree(UsageType.ULOnly, selectedUploadTarget);
                if (Util.ShowOwnerModalDialog(windowNodeSelectionTree))
                {
                    // Clears any earlier target error before the new selection is shown.
                    UiUtil.SetErrorInfo(this.TextBlock_UploadTarget_Error, Border_UploadTarget, true, "");
                    selectedUploadTarget = windowNodeSelectionTree.selectedNode;
                    SetUploadTargetPath();
                }
            }
        }
        private void UpDown_Expiration_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (e.NewValue is int newValue) UpdateExpirationLabel(newValue);
        }
        private void CheckBox_Expiration_CheckedChanged(object sender, EventArgs e)
        {
            // Checked and Unchecked of both expiry checkboxes share this handler. IsChecked is not
            // three-state here, so .Value does not throw.
            SetExpirationFieldsEnableState(((CheckBox)sender).IsChecked.Value);
        }
        #endregion
    }
}
