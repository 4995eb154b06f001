/*
 * A WPF dialog that collects share options: password, classification, expiration, a download or
 * upload limit, and a mail to the creator. Depending on the mode passed to the constructor, it
 * also picks one cloud target folder, marks several existing cloud nodes for sharing, or only
 * stores the values as defaults. The constructor records the mode and builds the controls.
 * SetPredefinitions then loads the stored defaults, adapts the layout to the mode and sends the
 * first asynchronous tree request. Tree and favorite data arrive through RequestCompleted, which
 * hands them to DelegatedCallback on the UI thread, where the Fill methods create TreeViewItems
 * with a loading placeholder child that is replaced when the item is expanded; dictionaries keyed
 * by node id track every TreeViewItem so each copy of a node can be checked or removed. The OK
 * click validates the password and the node, then writes share entries into a mail item container
 * or into the stored settings and closes the window.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace MELNORIX.Ui
{
    /// <summary>
    /// SharingSettings provides a form for share options such as password protection and download limited.
    /// </summary>
    public partial class SharingSettings : System.Windows.Window, SdsApi.IApiCallback
    {
        /// <summary>
        /// Mode of the dialog. It decides which controls the SetPredefinitionsFor_ methods show,
        /// which request StartTreeDownload sends, which tree items CheckIfEntryIsSelectableOrNot
        /// leaves focusable and which OK handler runs. In ShareFromCloud nodes are picked with
        /// check boxes; in the other modes a single target is picked by selecting a tree item.
        /// </summary>
        public enum SharingSettingsUsage
        {
            OnlySettings = 0,
            ShareFromCloud = 1,
            ManualUploadShare = 2,
            CreateUploadAccount = 3
        }

        /// <summary>
        /// Static, so it holds the mode of the window constructed most recently. Every tree
        /// container copies it into its UseFor property when created.
        /// </summary>
        public static SharingSettingsUsage UsedFor { get; private set; }

        /// <summary>
        /// Single target node for the non-share modes. It is set by TreeViewSelectedItemChanged or
        /// by the asynchronous lookup of the stored upload target in DelegatedCallback, then
        /// validated by CheckSelectedNode and written by SaveSettings. It stays null until one of
        /// those paths runs.
        /// </summary>
        public SdsApi.Model.Response.ResponseNodesItem currentSelectedSdsNode;
        /// <summary>
        /// Non-null while a new-folder name box is being edited. The OK click and the LostFocus
        /// handler test it to see whether a folder creation is still pending.
        /// </summary>
        private TextBox editingTextBox;
        /// <summary>
        /// Local paths handed to the constructor. Only HandleOkButtonForManualUploadShare reads
        /// them, and it skips any path that no longer exists when OK is clicked.
        /// </summary>
        private String[] initialPreSelectedFilePaths = new String[0];
        /// <summary>
        /// Properties object owned by the caller. The OnlySettings branch of the OK click
        /// overwrites it in place, so the caller sees the new values through its own reference.
        /// </summary>
        public Classes.SdsSpecificShareProperties initialSetShareProperties;

        // all view tree nodes
        private Dictionary<long, System.Windows.Controls.TreeViewItem> treeNodesTreeAllNodes = new Dictionary<long, System.Windows.Controls.TreeViewItem>();

        // favs tree nodes
        private Dictionary<long, System.Windows.Controls.TreeViewItem> treeViewFavorite_nonFavoriteItems = new Dictionary<long, System.Windows.Controls.TreeViewItem>();
        /// <summary>
        /// Favorites tab: TreeViewItems of favorite rooms and folders, plus the children that
        /// FillFavoriteTreeNonFavoriteNodes loads directly below them. Keyed by node id and emptied
        /// only by FreshReloadTheFavoritesTree.
        /// </summary>
        private Dictionary<long, System.Windows.Controls.TreeViewItem> treeViewFavorite_FavoriteItems = new Dictionary<long, System.Windows.Controls.TreeViewItem>();
        /// <summary>
        /// TreeViewItems of favorite files, which are shown under the synthetic favorite-files
        /// group at index 0 of the favorites tree.
        /// </summary>
        private Dictionary<long, System.Windows.Controls.TreeViewItem> treeViewFavorite_FavoriteFilesOnly = new Dictionary<long, System.Windows.Controls.TreeViewItem>();

        // selected cloud nodes
        private Dictionary<long, SdsApi.Model.Response.ResponseNodesItem> selectedCloudNodesForSharing = new Dictionary<long, SdsApi.Model.Response.ResponseNodesItem>();

        /// <summary>
        /// The order of steps matters. UsedFor and the initial values must be set before
        /// SetPredefinitions, which reads them, and SetPredefinitions must follow
        /// InitializeComponent because it writes to the named controls.
        /// </summary>
        public SharingSettings(SharingSettingsUsage useFor, String[] preSelectedFilePaths, Classes.SdsSpecificShareProperties selectedShareProperties)
        {
            int curLang = Globals.ThisAddIn.GetLanguageId();
            // Set before InitializeComponent so that every resource lookup from control creation
            // onward uses the add-in's language instead of the system language.
            System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(curLang);
            // Assigned first because SetPredefinitions, StartTreeDownload and the tree containers
            // all branch on it.
            UsedFor = useFor;

            // Pointing DataContext at the window lets XAML bindings reach the window's own
            // members.
            this.DataContext = this;
            this.initialPreSelectedFilePaths = preSelectedFilePaths;
            this.initialSetShareProperties = selectedShareProperties;
            InitializeComponent();

            SetPredefinitions();
        }

        /// <summary>
        /// Prepares backend variables for this form before and after design initializing.
        /// 
        /// Call this function after InitializeComponent();
        /// </summary>
        private void SetPredefinitions()
        {
            // Requests the root level (parent id 0) asynchronously; FillAllViewNodesTree later
            // adds the answer directly to treeview_allview.
            StartTreeDownload(0);

            // TreeViewItem.Expanded bubbles, so one handler per tree sees the expansion of items
            // at any depth and can load their children only when needed.
            treeview_allview.AddHandler(TreeViewItem.ExpandedEvent, new RoutedEventHandler(OnTreeItemExpanded));
            treeview_favorites.AddHandler(TreeViewItem.ExpandedEvent, new RoutedEventHandler(OnTreeItemExpanded));

            // Each icon is rendered from an SVG resource in the branding color, at the width its
            // Image control already has.
            image_check_usepw_info.Source = Classes.UtilClasses.ImageHandler.GenerateColoredBitmapImageFromSvgBytes(Classes.Config.SVGCOLOR_BRANDING_ICON, Properties.Resources.ico_help, (int)image_check_usepw_info.Width);
            image_check_usepw_info.ToolTip = Properties.Strings.sharingsettings_tooltip_check_usepw_info;

            image_treeviewhead_info.Source = Classes.UtilClasses.ImageHandler.GenerateColoredBitmapImageFromSvgBytes(Classes.Config.SVGCOLOR_BRANDING_ICON, Properties.Resources.ico_help, (int)image_treeviewhead_info.Width);

            image_btn_favorites_refresh.Source = Classes.UtilClasses.ImageHandler.GenerateColoredBitmapImageFromSvgBytes(Classes.Config.SVGCOLOR_BRANDING_ICON, Properties.Resources.ico_refresh, (int)image_btn_favorites_refresh.Width);
            image_btn_addremove_favorite.Source = Classes.UtilClasses.ImageHandler.GenerateColoredBitmapImageFromSvgBytes(Classes.Config.SVGCOLOR_BRANDING_ICON, Properties.Resources.ico_unmarkasfavorite, (int)image_btn_addremove_favorite.Width);
            image_btn_create_folder.Source = Classes.UtilClasses.ImageHandler.GenerateColoredBitmapImageFromSvgBytes(Classes.Config.SVGCOLOR_BRANDING_ICON, Properties.Resources.ico_create_new_folder, (int)image_btn_create_folder.Width);
            itemmenu_createfolder_icon.Source = Classes.UtilClasses.ImageHandler.GenerateColoredBitmapImageFromSvgBytes(Classes.Config.SVGCOLOR_BRANDING_ICON, Properties.Resources.ico_create_new_folder, (int)itemmenu_createfolder_icon.Width);
            itemmenu_setasfavorite_icon.Source = Classes.UtilClasses.ImageHandler.GenerateColoredBitmapImageFromSvgBytes(Classes.Config.SVGCOLOR_BRANDING_ICON, Properties.Resources.ico_markasfavorite, (int)itemmenu_createfolder_icon.Width);
            itemmenu_setnotfavorite_icon.Source = Classes.UtilClasses.ImageHandler.GenerateColoredBitmapImageFromSvgBytes(Classes.Config.SVGCOLOR_BRANDING_ICON, Properties.Resources.ico_unmarkasfavorite, (int)itemmenu_createfolder_icon.Width);

            image_nodes.Source = Classes.UtilClasses.ImageHandler.GenerateColoredBitmapImageFromSvgBytes(Classes.Config.SVGCOLOR_BRANDING_ICON, Properties.Resources.ico_download_properties, (int)image_nodes.Width);
            image_fileprops.Source = Classes.UtilClasses.ImageHandler.GenerateColoredBitmapImageFromSvgBytes(Classes.Config.SVGCOLOR_BRANDING_ICON, Properties.Resources.ico_share_properties, (int)image_fileprops.Width);
            image_password.Source = Classes.UtilClasses.ImageHandler.GenerateColoredBitmapImageFromSvgBytes(Classes.Config.SVGCOLOR_BRANDING_ICON, Properties.Resources.ico_password_properties, (int)image_password.Width);
            
            image_btn_copypw.Source = Classes.UtilClasses.ImageHandler.GenerateColoredBitmapImageFromSvgBytes(Classes.Config.SVGCOLOR_BRANDING_ICON, Properties.Resources.ico_clipboard_copy, (int)image_btn_copypw.Width);
            image_btn_generaterandompw.Source = Classes.UtilClasses.ImageHandler.GenerateColoredBitmapImageFromSvgBytes(Classes.Config.SVGCOLOR_BRANDING_ICON, Properties.Resources.ico_random_password, (int)image_btn_generaterandompw.Width);

            // Both tree buttons stay disabled until TreeViewSelectedItemChanged sees a selected
            // node.
            btn_addremove_favorite.IsEnabled = false;
            btn_create_folder.IsEnabled = false;

            // The password and its check box come from the stored share settings, and
            // IsChangeAllowed decides whether the user may toggle password use at all. The
            // password controls then follow the check box state.
            pb_pw.Password = Globals.ThisAddIn.RegistrySettings.GetShareSettings().LastDownloadPassword.SettingValue;
            check_usepw.IsEnabled = Globals.ThisAddIn.RegistrySettings.GetShareSettings().DownloadPasswordEnabled.IsChangeAllowed;
            check_usepw.IsChecked = Globals.ThisAddIn.RegistrySettings.GetShareSettings().DownloadPasswordEnabled.SettingValue;
            ActivateDeactivatePasswordFields(check_usepw.IsChecked.Value);

            // classification
            int id = 1;
            // Reads the labels file_classification_1, file_classification_2 and so on until the
            // first missing resource. The ids are therefore consecutive from 1, and the combo box
            // holds id and label pairs.
            while (true)
            {
                string s = Properties.Strings.ResourceManager.GetString("file_classification_" + id);
                if (s == null)
                {
                    break;
                }

                combo_classification.Items.Add(new KeyValuePair<int, string>(id, s));
                id++;
            }
            // The stored classification is used only if it lies within 1 to the item count;
            // otherwise 1 is used. For example, with four labels a stored 7 or 0 selects 1, and a
            // stored 3 selects 3.
            int configClassification = (int)Globals.ThisAddIn.RegistrySettings.GetShareSettings().LastClassification.SettingValue;
            combo_classification.SelectedValue = (configClassification > 0 && configClassification <= combo_classification.Items.Count) ? configClassification : 1;
            combo_classification.IsEnabled = Globals.ThisAddIn.RegistrySettings.GetShareSettings().LastClassification.IsChangeAllowed;

            // Each option group follows the same pattern: the checked state and the value come
            // from the last stored setting, enablement comes from IsChangeAllowed, and the
            // ActivateDeactivate helper then enables the dependent number picker only when both
            // allow it.
            check_expireafter.IsChecked = Globals.ThisAddIn.RegistrySettings.GetShareSettings().ExpirationEnabled.SettingValue;
            check_expireafter.IsEnabled = Globals.ThisAddIn.RegistrySettings.GetShareSettings().ExpirationEnabled.IsChangeAllowed;
            updown_expireafter.Value = Globals.ThisAddIn.RegistrySettings.GetShareSettings().LastExpirationAfter.SettingValue;
            check_deleteafterexpiration.IsChecked = Globals.ThisAddIn.RegistrySettings.GetShareSettings().FileDeletionAfterShareExpiresEnabled.SettingValue;
            ActivateDeactivateExpirationFields(check_expireafter.IsChecked.Value);

            check_limit.IsChecked = Globals.ThisAddIn.RegistrySettings.GetShareSettings().DownUploadLimitEnabled.SettingValue;
            check_limit.IsEnabled = Globals.ThisAddIn.RegistrySettings.GetShareSettings().DownUploadLimitEnabled.IsChangeAllowed;
            updown_limit.Value = Globals.ThisAddIn.RegistrySettings.GetShareSettings().LastDownUploadLimit.SettingValue;
            ActivateDeactivateLimitFields(check_limit.IsChecked.Value);

            check_infomail.IsChecked = Globals.ThisAddIn.RegistrySettings.GetShareSettings().InformCreatorViaMailEnabled.SettingValue;
            check_infomail.IsEnabled = Globals.ThisAddIn.RegistrySettings.GetShareSettings().InformCreatorViaMailEnabled.IsChangeAllowed;

            // Mode-specific adjustments run after the common defaults so they can relabel, hide or
            // resize controls those defaults have just set.
            if (UsedFor == SharingSettingsUsage.CreateUploadAccount)
            {
                SetPredefinitionsFor_CreateUploadAccount();
            }
            else if (UsedFor == SharingSettingsUsage.ManualUploadShare)
            {
                SetPredefinitionsFor_ManualUploadShare();
            }
            else if (UsedFor == SharingSettingsUsage.ShareFromCloud)
            {
                SetPredefinitionsFor_ShareFromCloud();
            }
            else
            {
                SetPredefinitionsFor_OnlySettings();
            }

            // expander
            if (Globals.ThisAddIn.RegistrySettings.GetUiSettings().ShareSettingsProtectionSectionVisible.SettingValue)
            {
                expander_section_pw.IsExpanded = true;
            }
            else
            {
                expander_section_pw.IsExpanded = false;
            }

            if (Globals.ThisAddIn.RegistrySettings.GetUiSettings().ShareSettingsAdvancedSectionVisible.SettingValue)
            {
                expander_section_fileprops.IsExpanded = true;
            }
            else
            {
                expander_section_fileprops.IsExpanded = false;
            }
        }

        /// <summary>
        /// Upload-account mode shows the alias box and relabels the password, limit and mail
        /// options for uploads. It collapses classification and delete-after-expiration. The
        /// save-as-default box is hidden but keeps its space in the layout.
        /// </summary>
        private void SetPredefinitionsFor_CreateUploadAccount()
        {
            this.Title = Properties.BrandingConfig.product_name + " - " + Properties.Strings.sharingsettings_title_uploadaccount;
            image_treeviewhead_info.ToolTip = Properties.Strings.sharingsettings_tooltip_treeviewhead_uploadaccount;

            image_nodes.Source = Classes.UtilClasses.ImageHandler.GenerateColoredBitmapImageFromSvgBytes(Classes.Config.SVGCOLOR_BRANDING_ICON, Properties.Resources.ico_upload_properties, (int)image_nodes.Width);
            lbl_nodeproperties.Content = Properties.Strings.sharingsettings_lbl_accounttargetsection;
            grid_uploadacc.Visibility = Visibility.Visible;

            // Changing labels
            check_usepw.Content = Properties.Strings.sharingsettings_check_usepw_uploadaccount;
            check_limit.Content = Properties.Strings.sharingsettings_check_limit_upload;
            check_infomail.Content = Properties.Strings.sharingsettings_check_infomail_uploads;

            // Invisible elements
            grid_classification.Visibility = Visibility.Collapsed;
            check_deleteafterexpiration.Visibility = Visibility.Collapsed;

            // Hidden elements
            check_saveasdefault.Visibility = Visibility.Hidden;

            // Changing UI elements
            btn_ok.Width = 120;
        }

        /// <summary>
        /// Manual-upload mode shows the stored upload target path in the header. If a target id is
        /// stored, it fetches that node so currentSelectedSdsNode is set even when the user never
        /// touches the tree.
        /// </summary>
        private void SetPredefinitionsFor_ManualUploadShare()
        {
            // Set current selected dataspace target item as sdsnode_item for later checks
            if (Globals.ThisAddIn.RegistrySettings.GetShareSettings().CurrentUploadTargetId.SettingValue != -1)
            {
                // Use defined last upload target as current selection
                SdsApi.ApiCallManager.GetNodesNodeId(
                    new SdsApi.Model.Request.RequestGetNodesNodeId(
                                Globals.ThisAddIn.RegistrySettings.GetServerSettings().TargetServer.SettingValue,
                                Globals.ThisAddIn.RegistrySettings.GetShareSettings().CurrentUploadTargetId.SettingValue),
                    ThisAddIn.CreateOauthRequest(),
                    Properties.BrandingConfig.branding_id,
                    System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString(),
                    this);
            }

            this.Title = Properties.BrandingConfig.product_name + " - " + Properties.Strings.sharingsettings_title_manualuploadandsharing;

            // Changing content
            tb_treeviewhead.Text = Globals.ThisAddIn.RegistrySettings.GetShareSettings().CurrentUploadTargetPath.SettingValue;

            // Visible elements
            check_saveasdefault.Visibility = Visibility.Visible;

            // Change tooltips
            image_treeviewhead_info.ToolTip = Properties.Strings.sharingsettings_tooltip_treeviewhead_uploadtarget;

            // Changing UI elements
            btn_ok.Width = 120;
        }

        /// <summary>
        /// Share mode picks nodes with check boxes, so folder creation and favorite toggling are
        /// collapsed and the header shows the number of checked nodes, starting at 0.
        /// Classification and delete-after-expiration do not apply here.
        /// </summary>
        private void SetPredefinitionsFor_ShareFromCloud()
        {
            btn_addremove_favorite.Visibility = Visibility.Collapsed;
            btn_create_folder.Visibility = Visibility.Collapsed;

            this.Title = Properties.BrandingConfig.product_name + " - " + Properties.Strings.sharingsettings_title_shareexistingnode;

            // Changing labels
            lbl_nodeproperties.Content = Properties.Strings.sharingsettings_lbl_sharefilessection;
            lbl_treeviewhead.Content = Properties.Strings.sharingsettings_lbl_treeviewhead_countselected_before;
            tb_treeviewhead.Text = String.Format(Properties.Strings.sharingsettings_lbl_treeviewhead_countselected_multi, "0");

            // Invisible elements
            check_deleteafterexpiration.Visibility = Visibility.Collapsed;
            grid_classification.Visibility = Visibility.Collapsed;

            // Hidden elements
            check_saveasdefault.Visibility = Visibility.Hidden;

            // Change tooltips
            image_treeviewhead_info.ToolTip = Properties.Strings.sharingsettings_tooltip_treeviewhead_sharefrom;

            // Changing UI elements
            btn_ok.Width = 120;
        }

        /// <summary>
        /// Settings-only mode uses the same stored-target lookup as manual upload. It renames OK to
        /// save and hides the save-as-default box, because saving is the only thing this mode does.
        /// </summary>
        private void SetPredefinitionsFor_OnlySettings()
        {
            // Set current selected dataspace target item as sdsnode_item for later checks
            if (Globals.ThisAddIn.RegistrySettings.GetShareSettings().CurrentUploadTargetId.SettingValue != -1)
            {
                // Use defined last upload target as current selection
                SdsApi.ApiCallManager.GetNodesNodeId(
                    new SdsApi.Model.Request.RequestGetNodesNodeId(
                                Globals.ThisAddIn.RegistrySettings.GetServerSettings().TargetServer.SettingValue,
                                Globals.ThisAddIn.RegistrySettings.GetShareSettings().CurrentUploadTargetId.SettingValue),
                    ThisAddIn.CreateOauthRequest(),
                    Properties.BrandingConfig.branding_id,
                    System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString(),
                    this);
            }

            this.Title = Properties.BrandingConfig.product_name + " - " + Properties.Strings.sharingsettings_title_onlysettings;
            image_treeviewhead_info.ToolTip = Properties.Strings.sharingsettings_tooltip_treeviewhead_uploadtarget;
            btn_ok.Content = Properties.Strings.sharingsettings_btn_save;

            // Hidden elements
            check_saveasdefault.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Sends a wildcard search below parentId with the given filters and paging values. The
        /// ResponseGetNodesSearch answer reaches FillFavoriteTreeFavoriteNodes through
        /// RequestCompleted, where the wait cursor set here is restored.
        /// </summary>
        private void StartFavoritesDownload(bool onlyRoomsFolders, bool onlyFiles, long parentId, int offset, int limit)
        {
            this.Cursor = System.Windows.Input.Cursors.Wait;
            SdsApi.ApiCallManager.GetNodesSearch(
                new SdsApi.Model.Request.RequestGetNodesSearch(
                            Globals.ThisAddIn.RegistrySettings.GetServerSettings().TargetServer.SettingValue,
                            "*",
                            parentId,
                            -1,
                            onlyRoomsFolders,
                            onlyFiles,
                            true,
                            offset,
                            limit),
                ThisAddIn.CreateOauthRequest(),
                Properties.BrandingConfig.branding_id,
                System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString(),
                this);
        }

        /// <summary>
        /// Requests the children of parentId, which is 0 for the root. Share mode sends different
        /// trailing request arguments from the target modes. The answer fills whichever tab is
        /// selected when it arrives.
        /// </summary>
        private void StartTreeDownload(long parentId)
        {
            this.Cursor = System.Windows.Input.Cursors.Wait;

            if (UsedFor == SharingSettingsUsage.ShareFromCloud)
            {
                SdsApi.ApiCallManager.GetNodes(
                    new SdsApi.Model.Request.RequestGetNodes(
                                Globals.ThisAddIn.RegistrySettings.GetServerSettings().TargetServer.SettingValue,
                                parentId,
                                0,
                                0,
                                false),
                    ThisAddIn.CreateOauthRequest(),
                    Properties.BrandingConfig.branding_id,
                    System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString(),
                    this);
            }
            else
            {
                SdsApi.ApiCallManager.GetNodes(
                    new SdsApi.Model.Request.RequestGetNodes(
                                Globals.ThisAddIn.RegistrySettings.GetServerSettings().TargetServer.SettingValue,
                                parentId,
                                1,
                                0,
                                true),
                    ThisAddIn.CreateOauthRequest(),
                    Properties.BrandingConfig.branding_id,
                    System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString(),
                    this);
            }
        }

        /// <summary>
        /// Enables or disables both password boxes, the copy button and the error marker together.
        /// Unlike the other option groups, no IsChangeAllowed setting is consulted here.
        /// </summary>
        private void ActivateDeactivatePasswordFields(bool activate)
        {
            pb_pw_border.IsEnabled = activate;
            pb_pw_visible_border.IsEnabled = activate;
            btn_copypw.IsEnabled = activate;
            pb_pw_error.IsEnabled = activate;
        }

        /// <summary>
        /// The number picker and the delete-after-expiration box are enabled only while expiration
        /// is checked and their own setting may be changed. The delete box keeps its checked state
        /// either way.
        /// </summary>
        private void ActivateDeactivateExpirationFields(bool activate)
        {
            if (activate && Globals.ThisAddIn.RegistrySettings.GetShareSettings().LastExpirationAfter.IsChangeAllowed)
            {
                updown_expireafter.IsEnabled = true;
            }
            else
            {
                updown_expireafter.IsEnabled = false;
            }

            if (activate && Globals.ThisAddIn.RegistrySettings.GetShareSettings().FileDeletionAfterShareExpiresEnabled.IsChangeAllowed)
            {
                check_deleteafterexpiration.IsEnabled = true;
            }
            else
            {
                check_deleteafterexpiration.IsEnabled = false;
            }
        }

        /// <summary>
        /// The limit picker follows the same rule: it is enabled only while limiting is checked and
        /// the stored limit may be changed.
        /// </summary>
        private void ActivateDeactivateLimitFields(bool activate)
        {
            if (activate && Globals.ThisAddIn.RegistrySettings.GetShareSettings().LastDownUploadLimit.IsChangeAllowed)
            {
                updown_limit.IsEnabled = true;
            }
            else {
                updown_limit.IsEnabled = false;
            }
        }

        /// <summary>
        /// Switches between the masked PasswordBox and the plain TextBox, copying the text across
        /// so both hold the same value. It then focuses the visible box with the caret at the end.
        /// Other methods tell which box is current by checking whether pb_pw_border is hidden.
        /// </summary>
        private void ShowOrMaskPasswordField(bool show)
        {
            if (show)
            {
                pb_pw_border.Visibility = Visibility.Hidden;
                pb_pw_visible_border.Visibility = Visibility.Visible;
                pb_pw_visible.Text = pb_pw.Password;
                pb_pw_visible.Focus();
                pb_pw_visible.SelectionStart = pb_pw_visible.Text.Length;

            }
            else
            {
                pb_pw_border.Visibility = Visibility.Visible;
                pb_pw_visible_border.Visibility = Visibility.Hidden;
                pb_pw.Password = pb_pw_visible.Text;
                pb_pw.Focus();

                // must select manually because of no built in feature
                pb_pw.GetType().GetMethod("Select", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(pb_pw, new object[] { pb_pw.Password.Length, 0 });
            }
        }

        /// <summary>
        /// Shortens a slash-separated path from the left until its width, measured with the
        /// header's font settings, fits the header's ActualWidth. Each pass drops one more leading
        /// segment behind a ../ prefix. For example, /Room/Sub/File becomes ../Sub/File and then
        /// ../File. When nothing is left to strip, the result equals the input and the loop stops,
        /// so a single overlong segment is kept as it is.
        /// </summary>
        private void FitPathIntoTreeViewHeadSize(String s)
        {
            String str = s;
            // An empty path shows the localized undefined-target text instead.
            if (s.Length == 0)
            {
                str = Properties.Strings.sharingsettings_lbl_target_undefined;
            }
            var formattedText = new System.Windows.Media.FormattedText(str, System.Threading.Thread.CurrentThread.CurrentCulture, System.Windows.FlowDirection.LeftToRight, new System.Windows.Media.Typeface(tb_treeviewhead.FontFamily.ToString()), tb_treeviewhead.FontSize, tb_treeviewhead.Foreground);
            formattedText.SetFontStyle(tb_treeviewhead.FontStyle);
            formattedText.SetFontWeight(tb_treeviewhead.FontWeight);

            // ActualWidth is known only after layout, which is why callers run this from Loaded or
            // from a selection change and not from the constructor.
            while (formattedText.Width > tb_treeviewhead.ActualWidth)
            {
                // Trace for str = ../File: IndexOf gives 2, so oneMoreEtc is File. The next
                // IndexOf gives -1, so Substring(0) keeps File, and shortened is ../File again,
                // which ends the loop.
                String oneMoreEtc = str.Substring(str.IndexOf("/") + 1);
                String shortened = "../" + oneMoreEtc.Substring(oneMoreEtc.IndexOf("/") + 1);
                if (shortened.Equals(str))
                {
                    break;
                }
                str = shortened;
                formattedText = new System.Windows.Media.FormattedText(str, System.Threading.Thread.CurrentThread.CurrentCulture, System.Windows.FlowDirection.LeftToRight, new System.Windows.Media.Typeface(tb_treeviewhead.FontFamily.ToString()), tb_treeviewhead.FontSize, tb_treeviewhead.Foreground);
                formattedText.SetFontStyle(tb_treeviewhead.FontStyle);
                formattedText.SetFontWeight(tb_treeviewhead.FontWeight);
            }

            tb_treeviewhead.Text = str;
        }

        /// <summary>
        /// Returns at once when password use is off. Otherwise it throws PasswordException when the
        /// visible password is empty or its strength rating is below what the server setting
        /// allows.
        /// </summary>
        private void CheckPassword()
        {
            if (!check_usepw.IsChecked.Value)
            {
                // no password given, no check required
                return;
            }
            // The text comes from the plain TextBox while the masked box's border is hidden, that
            // is while the password is shown, and from the PasswordBox otherwise. The same rule
            // recurs wherever the password is read.
            String pwdToCheck = pb_pw_border.Visibility == Visibility.Hidden ? pb_pw_visible.Text : pb_pw.Password;
            Classes.OAICrypto.PasswordWeaknessStatus weakOrStrong = Classes.OAICrypto.CheckPasswordWeakness(pwdToCheck);

            // An empty password is reported before the strength rules, whatever rating it
            // received.
            if (String.IsNullOrEmpty(pwdToCheck))
            {
                throw new Classes.Exceptions.PasswordException(Properties.Strings.info_password_required);
            }
            else
            {
                // When weak passwords are allowed, only an UNKNOWN rating is rejected. When they
                // are not, both UNKNOWN and WEAK are rejected. Every other rating passes in both
                // cases.
                if (Globals.ThisAddIn.RegistrySettings.GetServerSettings().WeakPasswordEnabled.SettingValue && weakOrStrong == Classes.OAICrypto.PasswordWeaknessStatus.UNKNOWN)
                {
                    throw new Classes.Exceptions.PasswordException(Properties.Strings.info_password_requirement_needweak);
                }
                else
                {
                    if (!Globals.ThisAddIn.RegistrySettings.GetServerSettings().WeakPasswordEnabled.SettingValue)
                    {
                        if (weakOrStrong == Classes.OAICrypto.PasswordWeaknessStatus.UNKNOWN || weakOrStrong == Classes.OAICrypto.PasswordWeaknessStatus.WEAK)
                        {
                            throw new Classes.Exceptions.PasswordException(Properties.Strings.info_password_requirement_needstrong);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds the share properties for one node from the current form values. Classification is
        /// -1 when the combo box has no selection. Delete-after-expiration is true only while
        /// expiration is on. The password is encrypted and stored even when password use is off.
        /// </summary>
        private Classes.SdsSpecificShareProperties GenerateSpecificShareSetting(SdsApi.Model.Response.ResponseNodesItem cloudNode)
        {
            String pwdToCheck = pb_pw_border.Visibility == Visibility.Hidden ? pb_pw_visible.Text : pb_pw.Password;

            Classes.SdsSpecificShareProperties rObj = new Classes.SdsSpecificShareProperties(cloudNode.Id, (int)updown_expireafter.Value, cloudNode.IsEncrypted);

            rObj.UseDownloadPassword = check_usepw.IsChecked.Value;
            rObj.EncryptedDownloadPw = Classes.OAICrypto.Encrypt(pwdToCheck);
            rObj.Classification = combo_classification.SelectedValue == null ?
                            -1 :
                            (int)combo_classification.SelectedValue;
            rObj.Expires = check_expireafter.IsChecked.Value;
            rObj.DeleteAfterExpiration = check_expireafter.IsChecked.Value ? check_deleteafterexpiration.IsChecked.Value : false;
            rObj.LimitDownload = check_limit.IsChecked.Value;
            rObj.LimitDownladToCount = (int)updown_limit.Value;
            rObj.InformCreatorViaMail = check_infomail.IsChecked.Value;

            return rObj;
        }

        /// <summary>
        /// Writes the form values back as new defaults. The target id, path and encryption flag are
        /// stored only if a node is known, and the stored path is ParentPath followed by Name.
        /// </summary>
        private void SaveSettings()
        {
            if (currentSelectedSdsNode != null)
            {
                Globals.ThisAddIn.RegistrySettings.GetShareSettings().CurrentUploadTargetId.SettingValue = currentSelectedSdsNode.Id;
                Globals.ThisAddIn.RegistrySettings.GetShareSettings().CurrentUploadTargetPath.SettingValue = currentSelectedSdsNode.ParentPath + currentSelectedSdsNode.Name;
                Globals.ThisAddIn.RegistrySettings.GetShareSettings().CurrentUploadTargetIsEncrypted.SettingValue = currentSelectedSdsNode.IsEncrypted;
            }
            Globals.ThisAddIn.RegistrySettings.GetShareSettings().DownloadPasswordEnabled.SettingValue = check_usepw.IsChecked.Value;
            String pwdToStore = pb_pw_border.Visibility == Visibility.Hidden ? pb_pw_visible.Text : pb_pw.Password;
            Globals.ThisAddIn.RegistrySettings.GetShareSettings().LastDownloadPassword.SettingValue = pwdToStore;
            Globals.ThisAddIn.RegistrySettings.GetShareSettings().ExpirationEnabled.SettingValue = check_expireafter.IsChecked.Value;
            Globals.ThisAddIn.RegistrySettings.GetShareSettings().LastExpirationAfter.SettingValue = (int)updown_expireafter.Value;
            // The value the user just entered now takes the place of any expiration set by the
            // server, so this flag is cleared.
            Globals.ThisAddIn.RegistrySettings.GetShareSettings().LastExpirationAfterChangedByRemoteServer.SettingValue = false;
            Globals.ThisAddIn.RegistrySettings.GetShareSettings().FileDeletionAfterShareExpiresEnabled.SettingValue = check_deleteafterexpiration.IsChecked.Value;
            Globals.ThisAddIn.RegistrySettings.GetShareSettings().DownUploadLimitEnabled.SettingValue = check_limit.IsChecked.Value;
            Globals.ThisAddIn.RegistrySettings.GetShareSettings().LastDownUploadLimit.SettingValue = (int)updown_limit.Value;
            Globals.ThisAddIn.RegistrySettings.GetShareSettings().InformCreatorViaMailEnabled.SettingValue = (bool)check_infomail.IsChecked;
            // A missing classification is stored as 1.
            int classificationToStore = combo_classification.SelectedValue == null ? 1 : (int)combo_classification.SelectedValue;
            Globals.ThisAddIn.RegistrySettings.GetShareSettings().LastClassification.SettingValue = (Classes.OaiConfiguration.RegistryClassification)classificationToStore;
            Globals.ThisAddIn.RegistrySettings.GetShareSettings().Save();

            // After saving, RefreshRibbon is called with three ribbon control ids.
            SdsMainRibbon.RefreshRibbon(new String[] { "TabNewMailMessage_Dracoon_SendSms", "TabAppointment_Dracoon_SendSms", "TabMessage_Dracoon_SendSms" });
        }

        /// <summary>
        /// Validates a node for the current mode and throws at the first rule that fails. Upload
        /// accounts need a node with ManageUploadShare. The other modes need ManageDownloadShare,
        /// and all of them except share mode also need a non-null node with Create permission. An
        /// encrypted node further needs password use checked and a non-empty password.
        /// </summary>
        private void CheckSelectedNode(SdsApi.Model.Response.ResponseNodesItem node)
        {
            if (UsedFor == SharingSettingsUsage.CreateUploadAccount)
            {
                if (node == null)
                {
                    throw new Classes.Exceptions.UploadTargetException(Properties.Strings.oaiexception_uploadaccount_nonodeselected);
                }
                else
                {
                    if (!node.Permissions.ManageUploadShare)
                    {
                        throw new Classes.Exceptions.UploadTargetException(String.Format(Properties.Strings.oaiexception_uploadaccount_noperm, node.Name));
                    }
                }
            }
            else
            {
                if (UsedFor != SharingSettingsUsage.ShareFromCloud && node == null)
                {
                    throw new Classes.Exceptions.UploadTargetException(Properties.Strings.oaiexception_uploadinto_isnotselected);
                }
                if (UsedFor != SharingSettingsUsage.ShareFromCloud && !node.Permissions.Create)
                {
                    throw new Classes.Exceptions.UploadTargetException(String.Format(Properties.Strings.info_nopermissionsonnode, node.Name));
                }
                if (!node.Permissions.ManageDownloadShare)
                {
                    throw new Classes.Exceptions.UploadTargetException(String.Format(Properties.Strings.info_nopermissionsonnode, node.Name));
                }
                // file specific node checks: password
                String pwdToCheck = pb_pw_border.Visibility == Visibility.Hidden ? pb_pw_visible.Text : pb_pw.Password;
                if (node.IsEncrypted)
                {
                    if (!check_usepw.IsChecked.Value || String.IsNullOrEmpty(pwdToCheck))
                    {
                        throw new Classes.Exceptions.PasswordException(Properties.Strings.sharingsettings_error_cryptopwrequired);
                    }
                } // no else needed, since CheckPassword() is called before
            }
        }

        /// <summary>
        /// Validates every checked node before writing any share entry, so one failing node leaves
        /// the mail text unchanged. It then adds one existing-node share for each checked node.
        /// With nothing checked it adds nothing, and the OK click still closes the window.
        /// </summary>
        private void HandleOkButtonForShareFromCloud()
        {
            if (selectedCloudNodesForSharing.Count > 0)
            {
                // check values
                foreach (SdsApi.Model.Response.ResponseNodesItem item in selectedCloudNodesForSharing.Values)
                {
                    CheckSelectedNode(item);
                }

                Classes.UtilClasses.OutlookItemContainer oContainer = new Classes.UtilClasses.OutlookItemContainer();
                foreach (SdsApi.Model.Response.ResponseNodesItem item in selectedCloudNodesForSharing.Values)
                {
                    oContainer.AddDataspaceAttachmentShareToOutlookItemText(
                        new Classes.MailDataspaceAttachmentProperties()
                        {
                            DisplayName = item.Name,
                            PropertyType = Classes.MailDataspaceAttachmentProperties.Type.ExistingNode,
                            SharingProperties = GenerateSpecificShareSetting(item)
                        });
                }
            }
        }

        /// <summary>
        /// Validates the target, then adds one new-upload entry for each pre-selected file.
        /// Defaults are saved only if the save-as-default box is checked.
        /// </summary>
        private void HandleOkButtonForManualUploadShare()
        {
            // do checks
            CheckSelectedNode(currentSelectedSdsNode);

            Classes.UtilClasses.OutlookItemContainer oContainer = new Classes.UtilClasses.OutlookItemContainer();
            // Files missing at OK time are skipped without a message. A file whose copy raises
            // IOException shows an error and is skipped, while the remaining files continue.
            foreach (String item in initialPreSelectedFilePaths)
            {
                if (System.IO.File.Exists(item))
                {
                    try
                    {
                        oContainer.AddDataspaceAttachmentShareToOutlookItemText(
                            new Classes.MailDataspaceAttachmentProperties()
                            {
                                DisplayName = System.IO.Path.GetFileName(item),
                                FilePath = Classes.UtilClasses.FileHandler.CopyFileToTemporaryFile(item),
                                PropertyType = Classes.MailDataspaceAttachmentProperties.Type.NewUpload,
                                SharingProperties = GenerateSpecificShareSetting(currentSelectedSdsNode)
                            });
                    }
                    catch (IOException eio)
                    {
                        Classes.UtilClasses.Utils.ShowErrorTaskDialog(eio.Message, Title, MessageBoxImage.Error);
                    }
                }
            }

            // Changing default values for download password?
            if ((bool)check_saveasdefault.IsChecked)
            {
                SaveSettings();
            }
        }

        /// <summary>
        /// Validates the target and the alias, then adds a single upload-account entry named after
        /// the alias.
        /// </summary>
        private void HandleOkButtonForCreateUploadAccount()
        {
            // do checks
            CheckSelectedNode(currentSelectedSdsNode);

            // alias name
            if (String.IsNullOrEmpty(tb_uploadacc.Text))
            {
                throw new Classes.Exceptions.UploadAccountException(Properties.Strings.info_accountname_empty);
            }
            else
            {
                this.Cursor = System.Windows.Input.Cursors.Wait;
                // This call gets no callback, and its return value is used directly, unlike the
                // tree requests, which answer through RequestCompleted.
                SdsApi.Model.Response.ResponseGetSharesUploads currentShares = SdsApi.ApiCallManager.GetSharesUploads(
                    new SdsApi.Model.Request.RequestGetSharesUploads(
                                Globals.ThisAddIn.RegistrySettings.GetServerSettings().TargetServer.SettingValue,
                                tb_uploadacc.Text,
                                SdsApi.ApiCallManager.currentUserInfo.Id),
                    ThisAddIn.CreateOauthRequest(),
                    Properties.BrandingConfig.branding_id,
                    System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString(),
                    null);
                
                foreach (SdsApi.Model.Response.ResponseSharesUploadsItem share in currentShares.UploadAccounts)
                {
                    // Comparing lower-cased forms makes MyDrop and mydrop the same alias, so an
                    // existing account with either spelling is rejected.
                    if (share.AliasName.ToLower().Equals(tb_uploadacc.Text.ToLower()))
                    {
                        throw new Classes.Exceptions.UploadAccountException(String.Format(Properties.Strings.oaiexception_accountaliasexists, tb_uploadacc.Text));
                    }
                }
            }

            // file specific settings
            Classes.UtilClasses.OutlookItemContainer oContainer = new Classes.UtilClasses.OutlookItemContainer();
            oContainer.AddDataspaceAttachmentShareToOutlookItemText(
                new Classes.MailDataspaceAttachmentProperties()
                {
                    DisplayName = tb_uploadacc.Text,
                    PropertyType = Classes.MailDataspaceAttachmentProperties.Type.UploadAccount,
                    SharingProperties = GenerateSpecificShareSetting(currentSelectedSdsNode)
                });
        }

        /// <summary>
        /// A node can appear in up to four places: the all-view tree, among favorite items, among
        /// their loaded children, and under favorite files. For each copy found, this sets the
        /// cached WasPreviouslyChecked flag and the template CheckBox, and checking may open the
        /// room or folder tooltip. Each copy has its own try, so a copy without a generated
        /// CheckBox, for which FindVisualChild returns null, does not stop the others.
        /// </summary>
        private void SetTreeViewItemsAsChecked(long cloudItemId, bool check)
        {
            if (treeViewFavorite_FavoriteItems.TryGetValue(cloudItemId, out System.Windows.Controls.TreeViewItem tItem))
            {
                try
                {
                    ((Ui.UiModels.TreeViewDataContainer)tItem.DataContext).WasPreviouslyChecked = check;
                    FindVisualChild<CheckBox>(tItem).IsChecked = check;
                    if (check) { ShowRoomFolderShareInfoToolTipIfNecessary(tItem); }
                }
                catch (Exception) { }
            }
            if (treeViewFavorite_nonFavoriteItems.TryGetValue(cloudItemId, out tItem))
            {
                try
                {
                    ((Ui.UiModels.TreeViewDataContainer)tItem.DataContext).WasPreviouslyChecked = check;
                    FindVisualChild<CheckBox>(tItem).IsChecked = check;
                    if (check) { ShowRoomFolderShareInfoToolTipIfNecessary(tItem); }
                }
                catch (Exception) { }
            }
            if (treeViewFavorite_FavoriteFilesOnly.TryGetValue(cloudItemId, out tItem))
            {
                try
                {
                    ((Ui.UiModels.TreeViewDataContainer)tItem.DataContext).WasPreviouslyChecked = check;
                    FindVisualChild<CheckBox>(tItem).IsChecked = check;
                    if (check) { ShowRoomFolderShareInfoToolTipIfNecessary(tItem); }
                }
                catch (Exception) { }
            }
            if (treeNodesTreeAllNodes.TryGetValue(cloudItemId, out tItem))
            {
                try
                {
                    ((Ui.UiModels.TreeViewDataContainer)tItem.DataContext).WasPreviouslyChecked = check;
                    FindVisualChild<CheckBox>(tItem).IsChecked = check;
                    if (check) { ShowRoomFolderShareInfoToolTipIfNecessary(tItem); }
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Acts only in share mode, and only if the first StackPanel in the item is the template's
        /// rootPanel. It opens a tooltip at once for a room or a folder; files get none.
        /// RootPanel_MouseLeave closes it and removes it later.
        /// </summary>
        private void ShowRoomFolderShareInfoToolTipIfNecessary(System.Windows.Controls.TreeViewItem item)
        {
            StackPanel sp = FindVisualChild<StackPanel>(item);
            if (sp.Name == "rootPanel" && UsedFor == SharingSettingsUsage.ShareFromCloud)
            {
                ToolTip toolTip = null;
                if (((Ui.UiModels.TreeViewDataContainer)item.DataContext).CloudItem.Type == "room")
                {
                    toolTip = new System.Windows.Controls.ToolTip() { Content = Properties.Strings.sharingsettings_tooltip_shareroom };
                }
                else if (((Ui.UiModels.TreeViewDataContainer)item.DataContext).CloudItem.Type == "folder")
                {
                    toolTip = new System.Windows.Controls.ToolTip() { Content = Properties.Strings.sharingsettings_tooltip_sharefolder };
                }
                if (toolTip != null)
                {
                    sp.ToolTip = toolTip;
                    toolTip.IsOpen = true;
                }
            }
        }

        /// <summary>
        /// Keeps selectedCloudNodesForSharing in step with the check boxes. A second add of the
        /// same id is ignored. This matters because setting IsChecked on other copies can re-enter
        /// ItemTemplateCheckedChanged for the same node. Removing an id that is absent does
        /// nothing.
        /// </summary>
        private void AddRemoveCheckedTreeItem(SdsApi.Model.Response.ResponseNodesItem cloudItem, bool add)
        {
            if (add && !selectedCloudNodesForSharing.ContainsKey(cloudItem.Id))
            {
                selectedCloudNodesForSharing.Add(cloudItem.Id, cloudItem);
            }
            else if (!add)
            {
                selectedCloudNodesForSharing.Remove(cloudItem.Id);
            }
        }

        /// <summary>
        /// Searches the visual tree depth-first. Each child is tested, then its own subtree is
        /// searched before the next sibling, and the first match in that order is returned. Returns
        /// null for a null start or when nothing matches.
        /// </summary>
        private T FindVisualChild<T>(DependencyObject depObj) where T : DependencyObject
        {
            if (depObj != null)
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
                    if (child != null && child is T)
                    {
                        return (T)child;
                    }

                    T childItem = FindVisualChild<T>(child);
                    if (childItem != null)
                    {
                        return childItem;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Empties the three favorite dictionaries and the favorites tree, then searches for
        /// favorite rooms and folders. Share mode also runs a files-only search with limit 1: one
        /// result is enough for FillFavoriteTreeFavoriteNodes to create the favorite-files group,
        /// whose contents load when it is expanded.
        /// </summary>
        private void FreshReloadTheFavoritesTree()
        {
            treeViewFavorite_FavoriteFilesOnly.Clear();
            treeViewFavorite_FavoriteItems.Clear();
            treeViewFavorite_nonFavoriteItems.Clear();
            treeview_favorites.Items.Clear();

            StartFavoritesDownload(true, false, 0, 0, 0);

            if (UsedFor == SharingSettingsUsage.ShareFromCloud)
            {
                StartFavoritesDownload(false, true, 0, 0, 1);
            }
        }

        // Functions used during runtime

        // EVENT - eventual
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs on Loaded because FitPathIntoTreeViewHeadSize needs the header's ActualWidth,
            // which is still zero before layout.
            if (UsedFor == SharingSettingsUsage.ManualUploadShare)
            {
                FitPathIntoTreeViewHeadSize(Globals.ThisAddIn.RegistrySettings.GetShareSettings().CurrentUploadTargetPath.SettingValue);
            }
            else if (UsedFor == SharingSettingsUsage.OnlySettings)
            {
                FitPathIntoTreeViewHeadSize(Globals.ThisAddIn.RegistrySettings.GetShareSettings().CurrentUploadTargetPath.SettingValue);
            }
        }

        // EVENT
        private void ButtonClicked(object sender, EventArgs e)
        {
            // The copy takes its text from whichever password box is visible.
            if (sender == btn_copypw)
            {
                Clipboard.Clear();
                if (pb_pw_visible_border.Visibility == Visibility.Visible)
                {
                    Clipboard.SetText(pb_pw_visible.Text);
                }
                else
                {
                    Clipboard.SetText(pb_pw.Password);
                }
            }
            else if (sender == btn_generaterandompw)
            {
                if (pb_pw_visible_border.Visibility == Visibility.Visible)
                {
                    // Next(10, 12) excludes its upper bound, so the generated password has 10 or
                    // 11 characters. Password use is switched on afterwards so the new password is
                    // applied.
                    pb_pw_visible.Text = Classes.OAICrypto.GenerateRandomPassword(new Random().Next(10, 12));
                }
                else
                {
                    pb_pw.Password = Classes.OAICrypto.GenerateRandomPassword(new Random().Next(10, 12));
                }

                check_usepw.IsChecked = true;
            }
            else if (sender == btn_cancel)
            {
                this.Close();
            }
            else if (sender == btn_ok)
            {
                // Expander states are stored before validation, so they are kept even when the OK
                // click fails.
                Globals.ThisAddIn.RegistrySettings.GetUiSettings().ShareSettingsProtectionSectionVisible.SettingValue = expander_section_pw.IsExpanded;
                Globals.ThisAddIn.RegistrySettings.GetUiSettings().ShareSettingsAdvancedSectionVisible.SettingValue = expander_section_fileprops.IsExpanded;
                Globals.ThisAddIn.RegistrySettings.GetUiSettings().Save();

                // While a new folder name is being edited, OK only makes that box non-focusable
                // and returns. The window stays open and no validation runs.
                if (editingTextBox != null) // if textbox related to editing tree entries is activ
                {
                    editingTextBox.Focusable = false;
                    return;
                }

                // CheckPassword runs before the mode handlers, so CheckSelectedNode only adds the
                // rule for encrypted nodes. Any exception raised in this try skips the closing
                // code below.
                try
                {
                    //------------------- first error checks : password
                    CheckPassword();

                    //------------------- second error checks
                    if (UsedFor == SharingSettingsUsage.ShareFromCloud)
                    {
                        HandleOkButtonForShareFromCloud();
                    }
                    else if (UsedFor == SharingSettingsUsage.ManualUploadShare)
                    {
                        HandleOkButtonForManualUploadShare();
                    }
                    else if (UsedFor == SharingSettingsUsage.CreateUploadAccount)
                    {
                        HandleOkButtonForCreateUploadAccount();
                    }
                    else if (UsedFor == SharingSettingsUsage.OnlySettings)
                    {
                        // do checks
                        CheckSelectedNode(currentSelectedSdsNode);

                        // Settings-only mode updates the caller's properties object, if one was
                        // given, from the form and lets it recompute its expiration date. Here a
                        // missing classification becomes 1, whereas GenerateSpecificShareSetting
                        // uses -1.
                        if (initialSetShareProperties != null)
                        {
                            String pwdToCheck = pb_pw_border.Visibility == Visibility.Hidden ? pb_pw_visible.Text : pb_pw.Password;

                            initialSetShareProperties.NodeId = currentSelectedSdsNode.Id;
                            initialSetShareProperties.IsEncryptedNode = currentSelectedSdsNode.IsEncrypted;
                            initialSetShareProperties.ExpiresAfterDays = (int)updown_expireafter.Value;
                            initialSetShareProperties.UseDownloadPassword = check_usepw.IsChecked.Value;
                            initialSetShareProperties.EncryptedDownloadPw = Classes.OAICrypto.Encrypt(pwdToCheck);
                            initialSetShareProperties.Classification = combo_classification.SelectedValue == null ? 1 : (int)combo_classification.SelectedValue;
                            initialSetShareProperties.Expires = check_expireafter.IsChecked.Value;
                            initialSetShareProperties.DeleteAfterExpiration = check_expireafter.IsChecked.Value ? check_deleteafterexpiration.IsChecked.Value : false;
                            initialSetShareProperties.LimitDownload = check_limit.IsChecked.Value;
                            initialSetShareProperties.LimitDownladToCount = (int)updown_limit.Value;
                            initialSetShareProperties.InformCreatorViaMail = check_infomail.IsChecked.Value;
                            initialSetShareProperties.UpdateExpirationDate();
                        }

                        // In this mode defaults are always saved, whether or not a properties
                        // object was given.
                        SaveSettings();
                    }

                    // close window
                    try
                    {
                        // Setting DialogResult throws InvalidOperationException when the window
                        // was not opened with ShowDialog. That case is ignored, and the window is
                        // closed anyway.
                        DialogResult = true;
                    }
                    catch (Exception) { }

                    this.Close();
                }
                catch (Classes.Exceptions.OaiException ex)
                {
                    this.Cursor = System.Windows.Input.Cursors.Arrow;

                    // The exact exception type picks the feedback. Password errors expand the
                    // protection section and mark the visible password box. Target errors open a
                    // dialog. Alias errors mark the alias box. Any other OaiException subtype only
                    // restores the cursor.
                    if (ex.GetType() == typeof(Classes.Exceptions.PasswordException))
                    {
                        expander_section_pw.IsExpanded = true;
                        Control control = pb_pw_border.Visibility == Visibility.Hidden ? (Control)pb_pw_visible : pb_pw;
                        Ui.UiUtils.UiUtil.SetErrorInfo(this, control, ex.displayableErrorMessage);
                    }
                    else if (ex.GetType() == typeof(Classes.Exceptions.UploadTargetException))
                    {
                        Classes.UtilClasses.Utils.ShowErrorTaskDialog(ex.displayableErrorMessage, Properties.Strings.dialog_error_invaliduploadtarget_title, MessageBoxImage.Error);
                    }
                    else if (ex.GetType() == typeof(Classes.Exceptions.UploadAccountException))
                    {
                        Ui.UiUtils.UiUtil.SetErrorInfo(this, tb_uploadacc, ex.displayableErrorMessage);
                    }
                }
                catch (SdsApi.Model.Response.Exception.ApiException ex)
                {
                    // Server errors are shown with their localized message, and the window stays
                    // open so the user can try again.
                    this.Cursor = System.Windows.Input.Cursors.Arrow;
                    Classes.UtilClasses.Utils.ShowErrorTaskDialog(ex.GetLocalizedMessage(), this.Title, MessageBoxImage.Error);
                }
            }
            else if (sender == itemmenu_createfolder || sender == btn_create_folder)
            {
                // Create folder acts on the selection in the all-view tree only, and file nodes
                // are ignored.
                Ui.UiModels.TreeViewDataContainer container = (this.treeview_allview.SelectedItem as Ui.UiModels.TreeViewDataContainer);
                if (container != null)
                {
                    if (container.CloudItem.Type != Classes.Config.DATASPACE_FILE_DEFINITION)
                    {
                        System.Windows.Controls.TreeViewItem treeItem = this.treeview_allview.ItemContainerGenerator.ContainerFromItem(container) as System.Windows.Controls.TreeViewItem;
                        // ContainerFromItem on the tree finds only top-level items. A nested item
                        // is found through its parent's TreeViewItem, which is registered by id in
                        // treeNodesTreeAllNodes.
                        if (treeItem == null)
                        {
                            treeItem = (this.treeNodesTreeAllNodes[container.CloudItem.ParentId].ItemContainerGenerator.ContainerFromItem(container) as System.Windows.Controls.TreeViewItem);
                        }
                        if (treeItem != null)
                        {
                            // A temporary edit row built from the new-folder template is inserted
                            // as the parent's first child, with the parent id kept in Tag for the
                            // create request. If the parent still had its loading placeholder, the
                            // placeholder now sits at index 1, which is the two-item case handled
                            // in OnTreeItemExpanded and FillAllViewNodesTree.
                            System.Windows.Controls.TreeViewItem treeItemChild = new System.Windows.Controls.TreeViewItem()
                            {
                                HeaderTemplate = this.Resources["treeview_allview_normal_newfolder"] as DataTemplate,
                                Tag = container.CloudItem.Id
                            };
                            treeItem.Items.Insert(0, treeItemChild);
                            if (!treeItem.IsExpanded)
                            {
                                treeItem.ExpandSubtree();
                            }
                        }
                    }
                }
            }
            else if (sender == btn_favorites_refresh)
            {
                FreshReloadTheFavoritesTree();
            }

            //### ADD / REMOVE
            if (sender == itemmenu_setasfavorite || sender == btn_addremove_favorite)
            {
                this.Cursor = System.Windows.Input.Cursors.Wait;
                Ui.UiModels.TreeViewDataContainer container = (this.treeview_allview.SelectedItem as Ui.UiModels.TreeViewDataContainer);
                if (container != null)
                {
                    if (!container.CloudItem.IsFavorite)
                    {
                        // The request gets no callback; the local IsFavorite flag is set right
                        // after it.
                        SdsApi.ApiCallManager.PostNodesNodeIdFavorite(
                            new SdsApi.Model.Request.RequestPostNodesNodeIdFavorite(
                                        Globals.ThisAddIn.RegistrySettings.GetServerSettings().TargetServer.SettingValue,
                                        container.CloudItem.Id.ToString()),
                            ThisAddIn.CreateOauthRequest(),
                            Properties.BrandingConfig.branding_id,
                            System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString(),
                            null);
                        if (sender == btn_addremove_favorite)
                        {
                            image_btn_addremove_favorite.Source = Classes.UtilClasses.ImageHandler.GenerateColoredBitmapImageFromSvgBytes(Classes.Config.SVGCOLOR_BRANDING_ICON, Properties.Resources.ico_unmarkasfavorite, (int)image_btn_addremove_favorite.Width);
                            btn_addremove_favorite.ToolTip = Properties.Strings.sharingsettings_tooltip_btn_addremove_favorite_remove;
                        }

                        container.CloudItem.IsFavorite = true;
                        // If the favorites tab has already been filled, it is rebuilt; otherwise
                        // it loads when first shown.
                        if (this.treeview_favorites.Items.Count > 0)
                        {
                            // as simple as possible -> reload
                            FreshReloadTheFavoritesTree();
                        }

                        this.Cursor = System.Windows.Input.Cursors.Arrow;
                        return;
                    }
                }
                this.Cursor = System.Windows.Input.Cursors.Arrow;
            }

            //### REMOVE
            if (sender == itemmenu_setnotfavorite || sender == btn_addremove_favorite)
            {
                this.Cursor = System.Windows.Input.Cursors.Wait;
                Ui.UiModels.TreeViewDataContainer container = (this.treeview_allview.SelectedItem as Ui.UiModels.TreeViewDataContainer);
                if (container != null)
                {
                    if (container.CloudItem.IsFavorite)
                    {
                        SdsApi.ApiCallManager.DeleteNodesNodeIdFavorite(
                            new SdsApi.Model.Request.RequestDeleteNodesNodeIdFavorite(
                                        Globals.ThisAddIn.RegistrySettings.GetServerSettings().TargetServer.SettingValue,
                                        container.CloudItem.Id.ToString()),
                            ThisAddIn.CreateOauthRequest(),
                            Properties.BrandingConfig.branding_id,
                            System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString(),
                            null);
                        if (sender == btn_addremove_favorite)
                        {
                            image_btn_addremove_favorite.Source = Classes.UtilClasses.ImageHandler.GenerateColoredBitmapImageFromSvgBytes(Classes.Config.SVGCOLOR_BRANDING_ICON, Properties.Resources.ico_markasfavorite, (int)image_btn_addremove_favorite.Width);
                            btn_addremove_favorite.ToolTip = Properties.Strings.sharingsettings_tooltip_btn_addremove_favorite_add;
                        }

                        container.CloudItem.IsFavorite = false;

                        // remove the favorite items if possible
                        try
                        {
                            // Favorite files sit under the favorite-files group at index 0 of the
                            // favorites tree, other favorites at its top level. Each loop breaks
                            // right after Remove because changing a collection ends its
                            // enumeration. Any failure, such as a favorites tree that was never
                            // built, is ignored.
                            if (Classes.Config.DATASPACE_FILE_DEFINITION.Equals(container.CloudItem.Type))
                            {
                                foreach (Ui.UiModels.TreeViewDataContainer favItems in ((System.Windows.Controls.TreeViewItem)this.treeview_favorites.ItemContainerGenerator.ContainerFromIndex(0)).Items)
                                {
                                    if (favItems.CloudItem.Id == container.CloudItem.Id)
                                    {
                                        ((System.Windows.Controls.TreeViewItem)this.treeview_favorites.ItemContainerGenerator.ContainerFromIndex(0)).Items.Remove(favItems);
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                foreach (Ui.UiModels.TreeViewDataContainer favItems in this.treeview_favorites.Items)
                                {
                                    if (favItems.CloudItem.Id == container.CloudItem.Id)
                                    {
                                        this.treeview_favorites.Items.Remove(favItems);
                                        break;
                                    }
                                }
                            }
                        }
                        catch (Exception) { }
                    }
                }
                this.Cursor = System.Windows.Input.Cursors.Arrow;
            }
        }
        // EVENT
        private void NumberPickerValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // The null check covers the event arriving before the label exists. A value of 1
            // selects the singular label; any other value, including 0, selects the plural one.
            if (sender == updown_expireafter && lbl_expireafter != null)
            {
                if ((int)e.NewValue == 1)
                {
                    lbl_expireafter.Content = Properties.Strings.sharingsettings_lbl_expirationafter_singular;
                }
                else
                {
                    lbl_expireafter.Content = Properties.Strings.sharingsettings_lbl_expirationafter_majority;
                }
            }
        }
        // EVENT
        private void CheckBoxCheckedChanged(object sender, EventArgs e)
        {
            // Toggling password use also clears error markers that a failed OK left on either
            // password box.
            if (sender == check_usepw)
            {
                ActivateDeactivatePasswordFields(check_usepw.IsChecked.Value);
                Ui.UiUtils.UiUtil.SetErrorInfo(this, pb_pw, "", true);
                Ui.UiUtils.UiUtil.SetErrorInfo(this, pb_pw_visible, "", true);
            }
            else if (sender == check_expireafter)
            {
                ActivateDeactivateExpirationFields(check_expireafter.IsChecked.Value);
            }
            else if (sender == check_limit)
            {
                ActivateDeactivateLimitFields(check_limit.IsChecked.Value);
            }
            else if (sender == check_show_pw)
            {
                ShowOrMaskPasswordField(check_show_pw.IsChecked.Value);
            }
        }
        // EVENT
        private void ItemTemplateCheckedChanged(object sender, RoutedEventArgs e)
        {
            // Raised by the check box in a tree item template; the content of its templated parent
            // is the item's data container. Checking a node not yet selected, or unchecking any
            // node, is copied to every other appearance of that node and to the selection
            // dictionary. Checking an already selected node does nothing more, which ends the
            // chain of events raised by those copies.
            if (sender is System.Windows.Controls.CheckBox)
            {
                System.Windows.Controls.CheckBox cb = (System.Windows.Controls.CheckBox)sender;
                if (((System.Windows.Controls.ContentPresenter)cb.TemplatedParent).Content is Ui.UiModels.TreeViewDataContainer)
                {
                    Ui.UiModels.TreeViewDataContainer container = (Ui.UiModels.TreeViewDataContainer)((System.Windows.Controls.ContentPresenter)cb.TemplatedParent).Content;
                    if ((bool)cb.IsChecked && !this.selectedCloudNodesForSharing.Keys.Contains(container.CloudItem.Id))
                    {
                        SetTreeViewItemsAsChecked(container.CloudItem.Id, true);
                        AddRemoveCheckedTreeItem(container.CloudItem, true);
                    }
                    else if (!(bool)cb.IsChecked)
                    {
                        SetTreeViewItemsAsChecked(container.CloudItem.Id, false);
                        AddRemoveCheckedTreeItem(container.CloudItem, false);
                    }
                    // The header shows the count: the singular format for exactly 1, the plural
                    // format for 0 and for 2 or more.
                    if (selectedCloudNodesForSharing.Count == 1)
                    {
                        this.tb_treeviewhead.Text = String.Format(Properties.Strings.sharingsettings_lbl_treeviewhead_countselected_single, selectedCloudNodesForSharing.Count.ToString());
                    }
                    else
                    {
                        this.tb_treeviewhead.Text = String.Format(Properties.Strings.sharingsettings_lbl_treeviewhead_countselected_multi, selectedCloudNodesForSharing.Count.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Focusing a field clears any error marker placed on it by a failed OK.
        /// </summary>
        private void ControlGotFocus(object sender, RoutedEventArgs e)
        {
            if (sender == pb_pw)
            {
                Ui.UiUtils.UiUtil.SetErrorInfo(this, pb_pw, "", true);
            }
            else if (sender == pb_pw_visible)
            {
                Ui.UiUtils.UiUtil.SetErrorInfo(this, pb_pw_visible, "", true);
            }
            else if (sender == tb_uploadacc)
            {
                Ui.UiUtils.UiUtil.SetErrorInfo(this, tb_uploadacc, "", true);
            }
        }

        private void TabControlSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (sender == this.tabs)
            {
                // The favorites tree loads the first time its tab is shown while it is still
                // empty. The folder and favorite buttons belong only to the all-view tab.
                if (this.tab_favorites.IsSelected)
                {
                    btn_favorites_refresh.Visibility = Visibility.Visible;
                    btn_create_folder.Visibility = Visibility.Collapsed;
                    btn_addremove_favorite.Visibility = Visibility.Collapsed;

                    if (treeview_favorites.Items.Count == 0)
                    {
                        FreshReloadTheFavoritesTree();
                    }
                }
                else if (this.tab_allview.IsSelected)
                {
                    btn_favorites_refresh.Visibility = Visibility.Collapsed;
                    btn_create_folder.Visibility = Visibility.Visible;
                    btn_addremove_favorite.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Focusing a TreeViewItem selects it, so context menu commands, which read the tree's
        /// SelectedItem, act on the row that was right-clicked.
        /// </summary>
        private void TreeViewPreviewMouseRightButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // right mouseclick: always select tree item
            if (e.OriginalSource.GetType().IsSubclassOf(typeof(FrameworkElement)))
            {
                dynamic predTest__ = e.OriginalSource;
                // The clicked element's templated parent is either the item's ContentPresenter,
                // whose own templated parent is the TreeViewItem, or the TreeViewItem itself.
                // dynamic reads TemplatedParent from any FrameworkElement.
                if (predTest__.TemplatedParent is System.Windows.Controls.ContentPresenter)
                {
                    System.Windows.Controls.TreeViewItem predTest___ = (predTest__.TemplatedParent as System.Windows.Controls.ContentPresenter).TemplatedParent as System.Windows.Controls.TreeViewItem;
                    if (predTest___ != null)
                    {
                        predTest___.Focus();
                    }
                }
                else if (predTest__.TemplatedParent is System.Windows.Controls.TreeViewItem)
                {
                    (predTest__.TemplatedParent as System.Windows.Controls.TreeViewItem).Focus();
                }
            }
        }

        /// <summary>
        /// Runs when the new-folder edit box appears. It focuses the box, selects its text so
        /// typing replaces it, and marks the edit as pending in editingTextBox.
        /// </summary>
        private void TreeViewAllViewNormalNewFolderLoaded(object sender, RoutedEventArgs e)
        {
            if (sender is TextBox)
            {
                TextBox tb = (TextBox)sender;
                tb.Focus();
                tb.SelectAll();
                this.editingTextBox = tb;
            }
        }

        /// <summary>
        /// Leaving the name box creates the folder under the parent id kept in the edit row's Tag.
        /// It then replaces the edit row at index 0 with a real container and focuses that
        /// container. The editingTextBox check prevents a second create when focus is lost again
        /// after the edit has ended.
        /// </summary>
        private void TreeViewAllViewNormalNewFolderLostFocus(object sender, RoutedEventArgs e)
        {
            this.Cursor = System.Windows.Input.Cursors.Wait;
            if (sender is TextBox)
            {
                TextBox tb = (TextBox)sender;
                dynamic predTest_ = tb.TemplatedParent;
                if (predTest_ is System.Windows.Controls.ContentPresenter)
                {
                    dynamic predTest__ = ((System.Windows.Controls.ContentPresenter)predTest_).TemplatedParent;
                    if (predTest__ is System.Windows.Controls.TreeViewItem && this.editingTextBox != null)
                    {
                        try
                        {
                            // try to create folder
                            SdsApi.Model.Response.ResponseNodesItem newFolderNode = SdsApi.ApiCallManager.PostNodesFolders(
                                new SdsApi.Model.Request.RequestPostNodesFolders(
                                                Globals.ThisAddIn.RegistrySettings.GetServerSettings().TargetServer.SettingValue,
                                                (long)((System.Windows.Controls.TreeViewItem)predTest__).Tag,
                                                tb.Text),
                                ThisAddIn.CreateOauthRequest(),
                                Properties.BrandingConfig.branding_id,
                                System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString(),
                                null);

                            Ui.UiModels.TreeViewDataContainer treeItemContainerNew = new Ui.UiModels.TreeViewDataContainer()
                            {
                                CloudItem = newFolderNode,
                                UseFor = UsedFor,
                                WasPreviouslyChecked = false
                            };
                            // The edit row's Parent is the TreeViewItem it was inserted into at
                            // index 0.
                            TreeViewItem treeItem = (TreeViewItem)((System.Windows.Controls.TreeViewItem)predTest__).Parent;
                            treeItem.Items.RemoveAt(0);
                            treeItem.Items.Insert(0, treeItemContainerNew);
                            TreeViewItem treeItemNew = (treeItem.ItemContainerGenerator.ContainerFromItem(treeItemContainerNew) as System.Windows.Controls.TreeViewItem);
                            treeItemNew.Focus();

                            this.editingTextBox = null;
                        }
                        catch (SdsApi.Model.Response.Exception.ApiException ex)
                        {
                            //API ERROR
                            if (ex.GetLocalizedMessage().Contains("409"))
                            {
                                Classes.UtilClasses.Utils.ShowErrorTaskDialog(Properties.Strings.info_error_duplicate_folder_name, Properties.Strings.info_error_invalid_folder_caption, MessageBoxImage.Error);
                            }
                            else
                            {
                                Classes.UtilClasses.Utils.ShowErrorTaskDialog(Properties.Strings.info_error_invalid_folder_name, Properties.Strings.info_error_invalid_folder_caption, MessageBoxImage.Error);
                            }

                            this.editingTextBox = null;

                            // remove the edit item
                            TreeViewItem treeItem = (TreeViewItem)((System.Windows.Controls.TreeViewItem)predTest__).Parent;
                            treeItem.Items.RemoveAt(0);
                        }
                    }
                }
            }
            this.Cursor = System.Windows.Input.Cursors.Arrow;
        }

        /// <summary>
        /// Generates (and adds) new folder / file entries to the tree (expanded item)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnTreeItemExpanded(object sender, RoutedEventArgs e)
        {
            // Children are requested only while the loading placeholder is still present, either
            // as the only item or at index 1 behind a new-folder edit row, so expanding a loaded
            // node again sends no request. The synthetic favorite-files group instead reruns the
            // files-only favorite search on every expansion.
            TreeViewItem treeItem = e.OriginalSource as TreeViewItem;
            Ui.UiModels.TreeViewDataContainer container = treeItem.Header as Ui.UiModels.TreeViewDataContainer;
            if (container != null)
            {
                if ("favoritefiles".Equals(container.CloudItem.Type))
                {
                    this.StartFavoritesDownload(false, true, 0, 0, 0);
                }
                else
                {
                    if (treeItem.Items.Count == 1)
                    {
                        if (treeItem.Items[0] is System.Windows.Controls.TreeViewItem && Properties.Strings.sharingsettings_tree_loading.Equals(((System.Windows.Controls.TreeViewItem)treeItem.Items[0]).Header))
                        {
                            StartTreeDownload(container.CloudItem.Id);
                        }
                    }
                    // fakechild needs to be removed, so there is now an empty folder
                    else if (treeItem.Items.Count == 2)
                    {
                        if (treeItem.Items[1] is System.Windows.Controls.TreeViewItem && Properties.Strings.sharingsettings_tree_loading.Equals(((System.Windows.Controls.TreeViewItem)treeItem.Items[1]).Header))
                        {
                            StartTreeDownload(container.CloudItem.Id);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Decides whether the tree context menu opens and which entries it shows. The menu is
        /// suppressed for clicks outside a tree item and for nodes with neither Read nor Create
        /// permission. Create folder appears only with Create permission outside share mode, and
        /// exactly one of the two favorite entries is shown, matching the node's IsFavorite flag.
        /// </summary>
        private void TreeViewContextMenuOpening(object sender, System.Windows.Controls.ContextMenuEventArgs e)
        {
            if (e.OriginalSource.GetType().IsSubclassOf(typeof(FrameworkElement)))
            {
                dynamic predTest__ = e.OriginalSource;
                System.Windows.Controls.TreeViewItem treeItem = null;
                if (predTest__.TemplatedParent is System.Windows.Controls.ContentPresenter)
                {
                    if (((System.Windows.Controls.ContentPresenter)predTest__.TemplatedParent).TemplatedParent is System.Windows.Controls.TreeViewItem)
                    {
                        treeItem = ((System.Windows.Controls.ContentPresenter)predTest__.TemplatedParent).TemplatedParent as System.Windows.Controls.TreeViewItem;
                    }
                }
                else if (predTest__.TemplatedParent is System.Windows.Controls.TreeViewItem)
                {
                    treeItem = predTest__.TemplatedParent as System.Windows.Controls.TreeViewItem;
                }
                if (treeItem != null)
                {
                    Ui.UiModels.TreeViewDataContainer containerObj = (Ui.UiModels.TreeViewDataContainer)treeItem.DataContext;
                    if (!containerObj.CloudItem.Permissions.Read && !containerObj.CloudItem.Permissions.Create)
                    {
                        e.Handled = true;
                        return;
                    }
                    else
                    {
                        if (!containerObj.CloudItem.Permissions.Create || UsedFor == SharingSettingsUsage.ShareFromCloud)
                        {
                            itemmenu_createfolder.Visibility = Visibility.Collapsed;
                        }
                        else
                        {
                            itemmenu_createfolder.Visibility = Visibility.Visible;
                        }
                        if (containerObj.CloudItem.IsFavorite)
                        {
                            itemmenu_setasfavorite.Visibility = Visibility.Collapsed;
                            itemmenu_setnotfavorite.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            itemmenu_setnotfavorite.Visibility = Visibility.Collapsed;
                            itemmenu_setasfavorite.Visibility = Visibility.Visible;
                        }
                    }
                    return;
                }
            }
            e.Handled = true;
        }

        // EVENT
        private void TreeViewSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // In every mode the toolbar follows the selection. Create folder is enabled for
            // anything but files, and the favorite button shows add or remove depending on
            // IsFavorite.
            Ui.UiModels.TreeViewDataContainer favContainerObj = e.NewValue as Ui.UiModels.TreeViewDataContainer;
            if (favContainerObj != null)
            {
                if (!"file".Equals(favContainerObj.CloudItem.Type))
                {
                    btn_create_folder.IsEnabled = true;
                }
                else
                {
                    btn_create_folder.IsEnabled = false;
                }

                if (favContainerObj.CloudItem.IsFavorite)
                {
                    btn_addremove_favorite.IsEnabled = true;
                    image_btn_addremove_favorite.Source = Classes.UtilClasses.ImageHandler.GenerateColoredBitmapImageFromSvgBytes(Classes.Config.SVGCOLOR_BRANDING_ICON, Properties.Resources.ico_unmarkasfavorite, (int)image_btn_addremove_favorite.Width);
                    btn_addremove_favorite.ToolTip = Properties.Strings.sharingsettings_tooltip_btn_addremove_favorite_remove;
                }
                else
                {
                    btn_addremove_favorite.IsEnabled = true;
                    image_btn_addremove_favorite.Source = Classes.UtilClasses.ImageHandler.GenerateColoredBitmapImageFromSvgBytes(Classes.Config.SVGCOLOR_BRANDING_ICON, Properties.Resources.ico_markasfavorite, (int)image_btn_addremove_favorite.Width);
                    btn_addremove_favorite.ToolTip = Properties.Strings.sharingsettings_tooltip_btn_addremove_favorite_add;
                }
            }
            // Outside share mode the selected node becomes the single target, and its full path is
            // fitted into the header.
            if (UsedFor != SharingSettingsUsage.ShareFromCloud)
            {
                Ui.UiModels.TreeViewDataContainer treeContainerObj = e.NewValue as Ui.UiModels.TreeViewDataContainer;
                if (treeContainerObj != null)
                {
                    currentSelectedSdsNode = treeContainerObj.CloudItem;
                    FitPathIntoTreeViewHeadSize(treeContainerObj.CloudItem.ParentPath + treeContainerObj.CloudItem.Name);
                }
            }
        }
        // EVENT
        private void TreeViewPreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // neccessary clicks
            if (e.OriginalSource.GetType().IsSubclassOf(typeof(FrameworkElement)))
            {
                // These clicks happen when a tree node is expanded (the checkbox mousedown is needed)
                // or the checkmark is edited
                Type type = e.OriginalSource.GetType();

                // Clicks on the expander glyph (a Border holding a Path, or a Path inside a
                // Border), on parts of a check box, or on any Grid are left to those controls. Any
                // other click on a row toggles the node's check state through
                // SetTreeViewItemsAsChecked. The CheckBox events this raises then update the
                // selection dictionary in ItemTemplateCheckedChanged.
                if (type == typeof(Border))
                {
                    Border b = e.OriginalSource as Border;
                    if (b.Child.GetType() == typeof(System.Windows.Shapes.Path))
                    {
                        return;
                    }
                    else if (b.TemplatedParent != null && b.TemplatedParent.GetType() == typeof(CheckBox))
                    {
                        return;
                    }
                }
                else if (type == typeof(System.Windows.Shapes.Path))
                {
                    System.Windows.Shapes.Path p = e.OriginalSource as System.Windows.Shapes.Path;
                    if (p.Parent.GetType() == typeof(Border))
                    {
                        return;
                    }
                    else if (p.TemplatedParent != null && p.TemplatedParent.GetType() == typeof(CheckBox))
                    {
                        return;
                    }
                }
                else if (type == typeof(System.Windows.Shapes.Rectangle))
                {
                    System.Windows.Shapes.Rectangle r = e.OriginalSource as System.Windows.Shapes.Rectangle;
                    if (r.TemplatedParent.GetType() == typeof(CheckBox))
                    {
                        return;
                    }
                }
                else if (type == typeof(Grid))
                {
                    return;
                }

                dynamic predTest_ = e.OriginalSource;
                if (predTest_.DataContext is Ui.UiModels.TreeViewDataContainer)
                {
                    Ui.UiModels.TreeViewDataContainer container = (Ui.UiModels.TreeViewDataContainer)predTest_.DataContext;
                    // The cached flag tells whether the clicked copy is checked. An unchecked,
                    // unselected node becomes checked everywhere, and a checked node becomes
                    // unchecked everywhere.
                    bool cachedItemValue = container.WasPreviouslyChecked;
                    if (!cachedItemValue && !this.selectedCloudNodesForSharing.Keys.Contains(container.CloudItem.Id))
                    {
                        SetTreeViewItemsAsChecked(container.CloudItem.Id, true);
                    }
                    else if (cachedItemValue)
                    {
                        SetTreeViewItemsAsChecked(container.CloudItem.Id, false);
                    }
                }
            }
        }

        /// <summary>
        /// Closes and detaches the tooltip that ShowRoomFolderShareInfoToolTipIfNecessary opened in
        /// code, so it neither stays on screen nor reappears on the next hover.
        /// </summary>
        private void RootPanel_MouseLeave(object sender, MouseEventArgs e)
        {
            if (sender is StackPanel)
            {
                StackPanel panel = (StackPanel)sender;
                CheckBox cb = (CheckBox)panel.FindName("treeViewDataContainer_checkbox");
                if (cb != null)
                {
                    if (cb.IsVisible && panel.ToolTip is ToolTip) { // there is rarely a problem with closing tooltip: if user click very fast on checkbox, the ToolTip is not closed 
                        ToolTip tt = (ToolTip)panel.ToolTip;
                        if (tt != null)
                        {
                            tt.IsOpen = false;
                            panel.ToolTip = null;
                        }
                    }
                }
            }
        }

        // ---------------------------------------------------------------- callback methods

        /// <summary>
        /// Important callback function for asynchron processing in OnStateChange.
        /// 
        /// This function is always called AFTER a RequestAsync().
        /// </summary>
        /// <param name="result">The processed result received</param>
        public void RequestCompleted(Object result)
        {
            // Request callbacks may arrive off the UI thread. BeginInvoke queues DelegatedCallback
            // on the window's dispatcher, so controls are only touched from their own thread.
            this.Dispatcher.BeginInvoke(new DelegateAsyncCallback(DelegatedCallback), result);
        }

        public delegate void DelegateAsyncCallback(Object result);
        /// <summary>
        /// Dispatches on the result type. A child list fills the tree of the selected tab, a single
        /// node becomes the current target, search results fill the favorites, and an ApiException
        /// opens an error dialog. Each recognized case restores the arrow cursor set by the method
        /// that sent the request.
        /// </summary>
        public void DelegatedCallback(Object result)
        {
            // Callback for tree children download
            SdsApi.Model.Response.ResponseGetNodes ngn = result as SdsApi.Model.Response.ResponseGetNodes;
            if (ngn != null)
            {
                // The tab is read when the answer arrives, so a child list is applied to the tree
                // of whichever tab is selected at that moment.
                if (tab_allview.IsSelected)
                {
                    FillAllViewNodesTree(ngn.Items);
                }
                else if (tab_favorites.IsSelected)
                {
                    FillFavoriteTreeNonFavoriteNodes(ngn.Items);
                }

                this.Cursor = System.Windows.Input.Cursors.Arrow;
                return;
            }
            // Callback for parent node download
            SdsApi.Model.Response.ResponseNodesItem nn = result as SdsApi.Model.Response.ResponseNodesItem;
            // This is the answer to the stored-target lookup sent by the manual-upload and
            // settings modes.
            if (nn != null)
            {
                currentSelectedSdsNode = nn;

                this.Cursor = System.Windows.Input.Cursors.Arrow;
                return;
            }
            // Callback for favorites
            SdsApi.Model.Response.ResponseGetNodesSearch ns = result as SdsApi.Model.Response.ResponseGetNodesSearch;
            if (ns != null)
            {
                FillFavoriteTreeFavoriteNodes(ns.Items);

                this.Cursor = System.Windows.Input.Cursors.Arrow;
                return;
            }
            // Callback for apimessages
            SdsApi.Model.Response.Exception.ApiException apiException = result as SdsApi.Model.Response.Exception.ApiException;
            if (apiException != null)
            {
                this.Cursor = System.Windows.Input.Cursors.Arrow;
                Classes.UtilClasses.Utils.ShowErrorTaskDialog(apiException.GetLocalizedMessage(), this.Title, MessageBoxImage.Error);
                return;
            }
        }

        /// <summary>
        /// Adds received nodes under their parent in the all-view tree. Each node gets a container
        /// whose check state reflects the current selection, and nodes with children get a fresh
        /// loading placeholder.
        /// </summary>
        private void FillAllViewNodesTree(SdsApi.Model.Response.ResponseNodesItem[] receivedNodeList)
        {
            if (receivedNodeList == null || receivedNodeList.Length == 0)
            {
                return;
            }

            System.Windows.Controls.ItemCollection initializeNodes = null;
            System.Windows.Controls.ItemContainerGenerator containerGenerator = null;
            // The first node's ParentId stands for the whole list, since each request asks for the
            // children of one parent. ParentId 0 means the tree's root; any other id must already
            // be registered, and an unknown parent drops the list.
            if (receivedNodeList[0].ParentId != 0)
            {
                try
                {
                    initializeNodes = treeNodesTreeAllNodes[receivedNodeList[0].ParentId].Items;
                    containerGenerator = treeNodesTreeAllNodes[receivedNodeList[0].ParentId].ItemContainerGenerator;
                }
                catch (Exception) { }
            }
            else
            {
                initializeNodes = treeview_allview.Items;
                containerGenerator = treeview_allview.ItemContainerGenerator;
            }

            if (initializeNodes == null)
            {
                return;
            }

            // remove fakechilds (loading entries)
            if (initializeNodes.Count == 1 && Properties.Strings.sharingsettings_tree_loading.Equals(((System.Windows.Controls.TreeViewItem)initializeNodes[0]).Header))
            {
                initializeNodes.RemoveAt(0);
            }
            // fakechild needs to be removed, so there is now an empty folder
            else if (initializeNodes.Count == 2 && Properties.Strings.sharingsettings_tree_loading.Equals(((System.Windows.Controls.TreeViewItem)initializeNodes[1]).Header))
            {
                initializeNodes.RemoveAt(1);
            }

            foreach (SdsApi.Model.Response.ResponseNodesItem node in receivedNodeList)
            {
                Ui.UiModels.TreeViewDataContainer treeItemContainer = new Ui.UiModels.TreeViewDataContainer()
                {
                    CloudItem = node,
                    UseFor = UsedFor,
                    WasPreviouslyChecked = this.selectedCloudNodesForSharing.ContainsKey(node.Id)
                };

                int generatedIndex = initializeNodes.Add(treeItemContainer);
                System.Windows.Controls.TreeViewItem treeItem = (System.Windows.Controls.TreeViewItem)containerGenerator.ContainerFromIndex(generatedIndex);

                // A placeholder child makes the expander appear. It is added when the node already
                // lists children, or in share mode when its child count is positive.
                if (node.Children != null && node.Children.Length > 0 || // normal case: fakechild
                    (UsedFor == SharingSettingsUsage.ShareFromCloud && node.CntChildren > 0)) // case: lazy loading
                {
                    System.Windows.Controls.TreeViewItem childObj = new System.Windows.Controls.TreeViewItem()
                    {
                        Header = Properties.Strings.sharingsettings_tree_loading
                    };
                    treeItem.Items.Add(childObj);
                    CheckIfEntryIsSelectableOrNot(childObj, null);
                }

                // When a parent is reloaded, the entry for a known id is replaced, so later
                // lookups reach the current TreeViewItem.
                if (treeNodesTreeAllNodes.ContainsKey(node.Id))
                {
                    treeNodesTreeAllNodes[node.Id] = treeItem;
                }
                else
                {
                    treeNodesTreeAllNodes.Add(node.Id, treeItem);
                }

                CheckIfEntryIsSelectableOrNot(treeItem, treeItemContainer);
            }
        }

        /// <summary>
        /// Fills the children of a node expanded in the favorites tab. The parent may be registered
        /// as a favorite item, as a loaded child, or both. Each matching parent has its items
        /// cleared and rebuilt, so repeated expansions leave no duplicates.
        /// </summary>
        private void FillFavoriteTreeNonFavoriteNodes(SdsApi.Model.Response.ResponseNodesItem[] receivedNodeList)
        {
            if (receivedNodeList == null || receivedNodeList.Length == 0)
            {
                return;
            }

            System.Windows.Controls.ItemCollection initializeNodes_FavoriteItems = null;
            System.Windows.Controls.ItemContainerGenerator containerGenerator_FavoriteItems = null;
            System.Windows.Controls.ItemCollection initializeNodes_NonFavoriteItems = null;
            System.Windows.Controls.ItemContainerGenerator containerGenerator_NonFavoriteItems = null;
            if (treeViewFavorite_FavoriteItems.TryGetValue(receivedNodeList[0].ParentId, out System.Windows.Controls.TreeViewItem favTreeObj) && favTreeObj != null)
            {
                initializeNodes_FavoriteItems = favTreeObj.Items;
                containerGenerator_FavoriteItems = favTreeObj.ItemContainerGenerator;
                initializeNodes_FavoriteItems.Clear(); // the ?client-side favorite page indexes? should be cleared, to be sure there are no multiple entries for one node and no incorrect order
            }
            if (treeViewFavorite_nonFavoriteItems.TryGetValue(receivedNodeList[0].ParentId, out System.Windows.Controls.TreeViewItem nonFavTreeObj) && nonFavTreeObj != null)
            {
                initializeNodes_NonFavoriteItems = nonFavTreeObj.Items;
                containerGenerator_NonFavoriteItems = nonFavTreeObj.ItemContainerGenerator;
                initializeNodes_NonFavoriteItems.Clear(); // the ?client-side favorite page indexes? should be cleared, to be sure there are no multiple entries for one node and no incorrect order
            }
            if (initializeNodes_NonFavoriteItems == null && initializeNodes_FavoriteItems == null)
            {
                return;
            }

            foreach (SdsApi.Model.Response.ResponseNodesItem node in receivedNodeList)
            {
                Ui.UiModels.TreeViewDataContainer treeItemContainer = new Ui.UiModels.TreeViewDataContainer()
                {
                    CloudItem = node,
                    UseFor = UsedFor,
                    WasPreviouslyChecked = this.selectedCloudNodesForSharing.ContainsKey(node.Id)
                };

                // check children
                bool hasChildren = false;
                // Decides whether a node gets an expander: it does when children are known, or in
                // share mode when the child count is positive. Otherwise, for a non-file node, a
                // child request with a one-item limit is sent and its returned items are checked.
                // That request is waited for once per such node while this callback runs on the UI
                // thread.
                if ((node.Children != null && node.Children.Length > 0) ||  // normal case: fakechild
                    (UsedFor == SharingSettingsUsage.ShareFromCloud && node.CntChildren > 0)) // case: lazy loading
                {
                    hasChildren = true;
                }
                else if (!node.Type.Equals(Classes.Config.DATASPACE_FILE_DEFINITION))
                {
                    // check, if folder has children to show "+" to history page
                    if (SdsApi.ApiCallManager.GetNodes(
                                new SdsApi.Model.Request.RequestGetNodes(
                                            Globals.ThisAddIn.RegistrySettings.GetServerSettings().TargetServer.SettingValue,
                                            node.Id,
                                            0,
                                            1,
                                            true),
                                ThisAddIn.CreateOauthRequest(),
                                Properties.BrandingConfig.branding_id,
                                System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString(),
                                null).Items.Length > 0)
                    {
                        hasChildren = true;
                    }
                }

                if (initializeNodes_FavoriteItems != null)
                {
                    int generatedIndex = initializeNodes_FavoriteItems.Add(treeItemContainer);
                    System.Windows.Controls.TreeViewItem treeItem = (System.Windows.Controls.TreeViewItem)containerGenerator_FavoriteItems.ContainerFromIndex(generatedIndex);
                    CheckIfEntryIsSelectableOrNot(treeItem, treeItemContainer);
                    if (treeItem != null)
                    {
                        if (hasChildren)
                        {
                            System.Windows.Controls.TreeViewItem childObjFav = new System.Windows.Controls.TreeViewItem()
                            {
                                Header = Properties.Strings.sharingsettings_tree_loading
                            };
                            treeItem.Items.Add(childObjFav);
                            CheckIfEntryIsSelectableOrNot(childObjFav, null);
                        }
                        // The id is usually new. When it is already present, the earlier
                        // TreeViewItem moves to the non-favorite dictionary and the new one takes
                        // its place; any failure during the move is ignored.
                        if (!treeViewFavorite_FavoriteItems.ContainsKey(node.Id))
                        {
                            treeViewFavorite_FavoriteItems.Add(node.Id, treeItem);
                        }
                        else
                        {
                            // can be happen, if user swap between shared entries on the same parent
                            try
                            {
                                if (!treeViewFavorite_nonFavoriteItems.ContainsKey(node.Id))
                                {
                                    treeViewFavorite_nonFavoriteItems.Add(node.Id, (System.Windows.Controls.TreeViewItem)treeViewFavorite_FavoriteItems[node.Id]);
                                }
                                else
                                {
                                    treeViewFavorite_nonFavoriteItems[node.Id] = (System.Windows.Controls.TreeViewItem)treeViewFavorite_FavoriteItems[node.Id];
                                }
                            }
                            catch (Exception) { }

                            treeViewFavorite_FavoriteItems[node.Id] = treeItem;
                        }
                    }
                }
                // The same steps apply to a parent found among the non-favorite entries, and its
                // children are registered in treeViewFavorite_nonFavoriteItems.
                if (initializeNodes_NonFavoriteItems != null)
                {
                    int generatedIndex = initializeNodes_NonFavoriteItems.Add(treeItemContainer);
                    System.Windows.Controls.TreeViewItem treeItem = (System.Windows.Controls.TreeViewItem)containerGenerator_NonFavoriteItems.ContainerFromIndex(generatedIndex);
                    CheckIfEntryIsSelectableOrNot(treeItem, treeItemContainer);
                    if (treeItem != null)
                    {
                        if (hasChildren)
                        {
                            System.Windows.Controls.TreeViewItem childObj = new System.Windows.Controls.TreeViewItem()
                            {
                                Header = Properties.Strings.sharingsettings_tree_loading
                            };
                            treeItem.Items.Add(childObj);
                        }
                        if (!treeViewFavorite_nonFavoriteItems.ContainsKey(node.Id))
                        {
                            treeViewFavorite_nonFavoriteItems.Add(node.Id, treeItem);
                        }
                        else
                        {
                            // can be happen, if user swap between shared entries on the same parent
                            try
                            {
                                if (!treeViewFavorite_FavoriteItems.ContainsKey(node.Id))
                                {
                                    treeViewFavorite_FavoriteItems.Add(node.Id, (System.Windows.Controls.TreeViewItem)treeViewFavorite_FavoriteItems[node.Id]);
                                }
                                else
                                {
                                    treeViewFavorite_FavoriteItems[node.Id] = (System.Windows.Controls.TreeViewItem)treeViewFavorite_FavoriteItems[node.Id];
                                }
                            }
                            catch (Exception) { }

                            treeViewFavorite_nonFavoriteItems[node.Id] = treeItem;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handles favorite search results. A list that starts with a file belongs to the favorite
        /// files. If the favorite-files group is not yet at index 0, a group with id -1 and no
        /// permissions is created, made non-focusable and given a placeholder child, and the method
        /// returns without adding the files. If the group exists, its children are cleared and
        /// refilled. Lists of rooms and folders go to the top level.
        /// </summary>
        private void FillFavoriteTreeFavoriteNodes(SdsApi.Model.Response.ResponseNodesItem[] receivedNodeList)
        {
            if (receivedNodeList == null || receivedNodeList.Length == 0)
            {
                return;
            }

            // file node handling
            System.Windows.Controls.ItemCollection initializeNodes = null;
            System.Windows.Controls.ItemContainerGenerator containerGenerator = null;
            if (Classes.Config.DATASPACE_FILE_DEFINITION.Equals(receivedNodeList[0].Type))
            {
                // The group counts as present only if index 0 exists and holds the favoritefiles
                // type.
                if (treeview_favorites.Items.Count == 0 || (treeview_favorites.Items.Count > 0 && !((Ui.UiModels.TreeViewDataContainer)treeview_favorites.Items[0]).CloudItem.Type.Equals("favoritefiles")))
                {
                    SdsApi.Model.Response.ResponseNodesItem fileContainerObj = new SdsApi.Model.Response.ResponseNodesItem()
                    {
                        Id = -1,
                        IsEncrypted = false,
                        ParentPath = "/",
                        Type = "favoritefiles",
                        Name = Properties.Strings.sharingsettings_datagrid_favoritefiles_name,
                        Permissions = new SdsApi.Model.Response.ResponseNodesPermission()
                        {
                            Create = false,
                            ManageDownloadShare = false,
                            ManageUploadShare = false,
                            Read = false
                        }
                    };
                    Ui.UiModels.TreeViewDataContainer favContainer = new Ui.UiModels.TreeViewDataContainer()
                    {
                        CloudItem = fileContainerObj,
                        UseFor = UsedFor,
                        WasPreviouslyChecked = false
                    };
                    // Inserting at 0 keeps the group above the favorite rooms and folders,
                    // whichever answer arrives first.
                    treeview_favorites.Items.Insert(0, favContainer);
                    ((System.Windows.Controls.TreeViewItem)treeview_favorites.ItemContainerGenerator.ContainerFromIndex(0)).Focusable = false;

                    System.Windows.Controls.TreeViewItem childObj = new System.Windows.Controls.TreeViewItem()
                    {
                        Header = Properties.Strings.sharingsettings_tree_loading
                    };
                    ((System.Windows.Controls.TreeViewItem)treeview_favorites.ItemContainerGenerator.ContainerFromIndex(0)).Items.Add(childObj);
                    CheckIfEntryIsSelectableOrNot(childObj, favContainer);
                    return;
                }
                else
                {
                    // The group already exists, so its children are replaced with the new file
                    // list.
                    initializeNodes = ((System.Windows.Controls.TreeViewItem)treeview_favorites.ItemContainerGenerator.ContainerFromIndex(0)).Items;
                    containerGenerator = ((System.Windows.Controls.TreeViewItem)treeview_favorites.ItemContainerGenerator.ContainerFromIndex(0)).ItemContainerGenerator;
                    initializeNodes.Clear(); // the ?client-side favorite page indexes? should be cleared, to be sure there are no multiple entries for one node and no incorrect order
                }
            }
            else
            {
                initializeNodes = treeview_favorites.Items;
                containerGenerator = treeview_favorites.ItemContainerGenerator;
            }

            foreach (SdsApi.Model.Response.ResponseNodesItem node in receivedNodeList)
            {
                // Rooms and folders already shown are skipped, so a repeated search does not
                // duplicate them. Files are always added, since their group was just cleared.
                if (!treeViewFavorite_FavoriteItems.ContainsKey(node.Id) || Classes.Config.DATASPACE_FILE_DEFINITION.Equals(node.Type))
                {
                    Ui.UiModels.TreeViewDataContainer treeItemContainer = new Ui.UiModels.TreeViewDataContainer()
                    {
                        CloudItem = node,
                        UseFor = UsedFor,
                        WasPreviouslyChecked = this.selectedCloudNodesForSharing.ContainsKey(node.Id)
                    };
                    initializeNodes.Add(treeItemContainer);
                    System.Windows.Controls.TreeViewItem treeItem = (System.Windows.Controls.TreeViewItem)containerGenerator.ContainerFromItem(treeItemContainer);

                    CheckIfEntryIsSelectableOrNot(treeItem, treeItemContainer);
                    if ((node.Children != null && node.Children.Length > 0)||  // normal case: fakechild
                        (UsedFor == SharingSettingsUsage.ShareFromCloud && node.CntChildren > 0)) // case: lazy loading
                    {
                        System.Windows.Controls.TreeViewItem childObj = new System.Windows.Controls.TreeViewItem()
                        {
                            Header = Properties.Strings.sharingsettings_tree_loading
                        };
                        treeItem.Items.Add(childObj);
                    }
                    else if (!node.Type.Equals(Classes.Config.DATASPACE_FILE_DEFINITION))
                    {
                        // check, if folder has children to show "+" to history page
                        if (SdsApi.ApiCallManager.GetNodes(
                            new SdsApi.Model.Request.RequestGetNodes(
                                        Globals.ThisAddIn.RegistrySettings.GetServerSettings().TargetServer.SettingValue,
                                        node.Id,
                                        0,
                                        1,
                                        true),
                            ThisAddIn.CreateOauthRequest(),
                            Properties.BrandingConfig.branding_id,
                            System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString(),
                            null).Items.Length > 0)
                        {
                            System.Windows.Controls.TreeViewItem childObj = new System.Windows.Controls.TreeViewItem()
                            {
                                Header = Properties.Strings.sharingsettings_tree_loading
                            };
                            treeItem.Items.Add(childObj);
                        }
                    }

                    // Non-file favorites are registered with Add, which the skip above keeps free
                    // of duplicate ids. Files replace any existing entry.
                    if (!Classes.Config.DATASPACE_FILE_DEFINITION.Equals(node.Type))
                    {
                        treeViewFavorite_FavoriteItems.Add(node.Id, treeItem);
                    }
                    else
                    {
                        if (!treeViewFavorite_FavoriteFilesOnly.ContainsKey(node.Id))
                        {
                            treeViewFavorite_FavoriteFilesOnly.Add(node.Id, treeItem);
                        }
                        else
                        {
                            treeViewFavorite_FavoriteFilesOnly[node.Id] = treeItem;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Makes items non-focusable, which keeps a click from selecting them as the target. In
        /// share mode every item is affected, because check boxes select there. In upload-account
        /// mode items lacking ManageUploadShare are affected, and in the manual-upload and settings
        /// modes items lacking Create or ManageDownloadShare. Any item without data, such as a
        /// loading placeholder, is affected too. CheckSelectedNode still validates the final choice
        /// on OK.
        /// </summary>
        private void CheckIfEntryIsSelectableOrNot(System.Windows.Controls.TreeViewItem item, Ui.UiModels.TreeViewDataContainer data)
        {
            //### special cases

            // SHARE
            if (item != null && UsedFor == SharingSettingsUsage.ShareFromCloud)
            {
                item.Focusable = false;
            }

            // TARGET
            if (item != null && UsedFor == SharingSettingsUsage.CreateUploadAccount && data != null && !data.CloudItem.Permissions.ManageUploadShare)
            {
                item.Focusable = false;
            }

            // UPLOAD
            if (item != null && (UsedFor == SharingSettingsUsage.ManualUploadShare || UsedFor == SharingSettingsUsage.OnlySettings) && data != null)
            {
                if (!data.CloudItem.Permissions.Create || !data.CloudItem.Permissions.ManageDownloadShare)
                {
                    item.Focusable = false;
                }
            }

            //### general

            if (item != null && data == null) // root for tree
            {
                item.Focusable = false;
            }
        }
    }
}
