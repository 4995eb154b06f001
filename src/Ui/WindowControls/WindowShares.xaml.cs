/*
 * Lists the signed-in user's download shares and upload shares in two tabs of a window, and lets
 * the user copy their links, delete them, or insert them into the mail item the window was opened
 * for. Download shares load when the window is built, and upload shares load the first time their
 * tab is selected. Each refresh clears the bound collection, asks the API for the first 50 entries
 * with the current sort, and hands the result to a callback that fills the collection. Later pages
 * are fetched as rows near the end come into view, using the stored total count to tell when all
 * entries are loaded. The Copy, Insert and Delete buttons are shared by both tabs and act on
 * whichever tab is selected.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Dracoon.Sdk.Filter;
using Dracoon.Sdk.Model;
using Dracoon.Sdk.Sort;
using MELNORIX.Classes;
using MELNORIX.Classes.Exceptions;
using MELNORIX.Classes.OutlookHandling;
using MELNORIX.Classes.Utils;
using log4net;
using MELNORIX.Ui.UiModels;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using MELNORIX.Properties;

namespace MELNORIX.Ui.WindowControls
{
    public partial class WindowShares : Window
    {
        private static readonly ILog LOG = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Bound to the download grid by DownloadShareListCallback; it is created here, so
        /// refreshes and callbacks can use it before any upload-side state exists.
        /// </summary>
        private ObservableCollection<DownloadShare> dlShareList = new ObservableCollection<DownloadShare>();
        /// <summary>
        /// Server-side sort sent with every download request; it starts as newest first and is
        /// replaced only by DataGrid_DLShares_Sorting.
        /// </summary>
        private SharesSort currentDLShareSorting = SharesSort.CreatedAt.Descending();
        /// <summary>
        /// Grid-side sort re-applied to the view whenever a first page arrives, so the local order
        /// matches the order the server used.
        /// </summary>
        private SortDescription currentDLShareDataGridSorting = new SortDescription("CreatedAt", ListSortDirection.Descending);
        /// <summary>
        /// Total reported by the last download response; paging stops once the collection holds
        /// this many entries.
        /// </summary>
        private long dlShareListTotalCount;

        /// <summary>
        /// Stays null until the upload tab is first selected, which is how
        /// TabControl_ShareTabs_SelectionChanged knows the first upload load has not yet happened.
        /// </summary>
        private ObservableCollection<UploadShare> ulShareList;
        private SharesSort currentULShareSorting = SharesSort.CreatedAt.Descending();
        private SortDescription currentULShareDataGridSorting = new SortDescription("CreatedAt", ListSortDirection.Descending);
        private long ulShareListTotalCount;

        /// <summary>
        /// Mail item the window was opened for, or null; when it is set and not read-only, the
        /// window offers Insert instead of Copy.
        /// </summary>
        private OutlookItemContainer callerContextContainer;

        /// <summary>
        /// Passing no container opens the window in copy mode, because SetPredefinitions enables
        /// the insert controls only for a non-null container.
        /// </summary>
        public WindowShares(OutlookItemContainer container = null)
        {
            // Must run before SetPredefinitions, which reads the named controls built here.
            InitializeComponent();
            callerContextContainer = container;
            SetPredefinitions();
        }

        /// <summary>
        /// Sets title, icons, keyboard handling and the copy or insert mode, then starts the first
        /// download-share load.
        /// </summary>
        private void SetPredefinitions()
        {
            // The same dark grey is passed for each of the four color slots, so every icon
            // generated below is drawn in one color.
            var colorDict = Util.GenerateSvgColorDict(Config.COLOR_DARK_GREY, Config.COLOR_DARK_GREY, Config.COLOR_DARK_GREY, Config.COLOR_DARK_GREY);

            Title = $"{Globals.ThisAddIn.RegistrySettings.GetInstabrandSettings().ProductName.SettingValue} - {Strings.UI_Shares_Title}";
            Icon = ImageHandler.ConvertBitmapToBitmapImage(ImageHandler.LoadBrandingImage(ImageHandler.BrandingImageType.Squared, (int)ImageHandler.WINDOW_ICON_SIZE, (int)ImageHandler.WINDOW_ICON_SIZE));

            // Each icon is generated once at the size of the download-side image and shared with
            // the matching upload-side menu item.
            BitmapImage copyImg = ImageHandler.GenerateColoredBitmapImageFromSvgBytes(colorDict, MELNORIX.Properties.Resources.ico_clipboard_copy, (int)Image_DLShareContext_Copy.Width);
            Image_DLShareContext_Copy.Source = copyImg;
            Image_ULShareContext_Copy.Source = copyImg;

            BitmapImage deleteImg = ImageHandler.GenerateColoredBitmapImageFromSvgBytes(colorDict, MELNORIX.Properties.Resources.ico_delete, (int)Image_DLShareContext_Delete.Width);
            Image_DLShareContext_Delete.Source = deleteImg;
            Image_ULShareContext_Delete.Source = deleteImg;

            BitmapImage shareImg = ImageHandler.GenerateColoredBitmapImageFromSvgBytes(colorDict, MELNORIX.Properties.Resources.ico_shares, (int)Image_DLShareContext_Insert.Width);
            Image_DLShareContext_Insert.Source = shareImg;
            Image_ULShareContext_Insert.Source = shareImg;

            KeyDown += HandleF5RefreshKey;

            // A container that exists but is only read offers nothing to insert into, so the
            // window keeps its copy mode in that case as well.
            if(callerContextContainer != null && !callerContextContainer.IsOnlyReadMode())
            {
                Button_Copy.Visibility = Visibility.Collapsed;
                Button_Insert.Visibility = Visibility.Visible;
                MenuItem_DLShareContext_Copy.Visibility = Visibility.Collapsed;
                MenuItem_ULSharesContext_Copy.Visibility = Visibility.Collapsed;

                MenuItem_DLShareContext_Insert.Visibility = Visibility.Visible;
                MenuItem_ULSharesContext_Insert.Visibility = Visibility.Visible;
            }

            // Marks the second column of each grid as sorted descending, so the header agrees with
            // the initial newest-first sort held in the sort fields.
            DataGrid_DLShares.Columns[1].SortDirection = ListSortDirection.Descending;
            DataGrid_ULShares.Columns[1].SortDirection = ListSortDirection.Descending;

            RefreshDLShares();
        }

        /// <summary>
        /// Walks the visual tree depth first and returns the first descendant of type T. A child is
        /// tested before its own children are searched, so the nearest match along the first branch
        /// wins. Returns null when depObj is null or no match exists.
        /// </summary>
        private T FindVisualChild<T>(DependencyObject depObj) where T : DependencyObject
        {
            if(depObj != null)
            {
                for(int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    var child = VisualTreeHelper.GetChild(depObj, i);
                    if (child != null && child is T)
                    {
                        return (T)child;
                    }

                    T childItem = FindVisualChild<T>(child);
                    if (childItem != null) return childItem;
                }
            }

            return null;
        }

        /// <summary>
        /// Reloads download shares from the first entry. The wait cursor set here is reset by
        /// DownloadShareListCallback.
        /// </summary>
        private void RefreshDLShares()
        {
            Cursor = Cursors.Wait;

            // Emptying the collection makes the callback take its first-page path, which rebinds
            // the grid and re-applies the sort instead of appending to the old entries.
            if (dlShareList != null)
            {
                dlShareList.Clear();
            }

            // Limits the request to shares owned by the user whose id is stored in the registry
            // settings.
            GetDownloadSharesFilter filter = new GetDownloadSharesFilter();
            filter.AddUserIdFilter(
                UserIdFilterExtension.EqualTo(GetDownloadSharesFilter.UserId,
                Globals.ThisAddIn.RegistrySettings.GetUserRegistrySettings().Id.SettingValue
                ).Build());

            Action<object> downloadShareListTask = (result) => DownloadShareListCallback(result);

            // Asks for entries 0 to 49 in the current server sort; the result or an exception
            // object is passed to DownloadShareListCallback.
            Globals.ThisAddIn.Api.GetDownloadShares("RequestDownloadShares", 0, 50, filter, currentDLShareSorting, downloadShareListTask);

            DataGrid_DLShares.SelectedItems.Clear();
        }

        /// <summary>
        /// Upload-side twin of RefreshDLShares: clears the upload collection, requests the first 50
        /// of the user's upload shares in the current upload sort, and leaves the wait cursor for
        /// UploadShareListCallback to reset.
        /// </summary>
        private void RefreshULShares()
        {
            Cursor = Cursors.Wait;

            if (ulShareList != null)
            {
                ulShareList.Clear();
            }

            GetUploadSharesFilter filter = new GetUploadSharesFilter();
            filter.AddUserIdFilter(
                UserIdFilterExtension.EqualTo(GetUploadSharesFilter.UserId,
                Globals.ThisAddIn.RegistrySettings.GetUserRegistrySettings().Id.SettingValue
                ).Build());

            Action<object> downloadShareListTask = (result) => UploadShareListCallback(result);

            Globals.ThisAddIn.Api.GetUploadShares("RequestUploadShares", 0, 50, filter, currentULShareSorting, downloadShareListTask);

            DataGrid_ULShares.SelectedItems.Clear();
        }

        /// <summary>
        /// Deletes the selected shares of the visible tab after the user confirms. Nothing happens
        /// when the visible tab has no selection, or when the dialog returns false or null.
        /// </summary>
        private void DeleteSelectedItems()
        {
            if (TabItem_DLShares.IsSelected && DataGrid_DLShares.SelectedItems.Count > 0)
            {
                // Each selected share becomes a name-and-icon entry for the confirmation dialog to
                // list.
                var deleteItemList = new List<ShareInfoMessageContainer>();
                foreach (DownloadShare shareItem in DataGrid_DLShares.SelectedItems)
                {
                    ShareInfoMessageContainer iContainer = new ShareInfoMessageContainer()
                    {
                        FileName = shareItem.Name,
                        MessageIcon = Image_DLShareContext_Delete.Source
                    };
                    deleteItemList.Add(iContainer);
                }

                bool? success = Util.ShowOwnerModalDialog<WindowDeleteShareConfirm>(new WindowDeleteShareConfirm(deleteItemList), this);
                // A closed or cancelled dialog gives null or false, and GetValueOrDefault(false)
                // treats both as a refusal.
                if (!success.GetValueOrDefault(false))
                {
                    return;
                }

                Cursor = Cursors.Wait;

                // Each share is deleted on the server one at a time. A share whose delete throws
                // DracoonAddInException is not added to this list, so it stays in the grid.
                List<DownloadShare> successfulDeleteList = new List<DownloadShare>();
                foreach (DownloadShare shareItem in DataGrid_DLShares.SelectedItems)
                {
                    try
                    {
                        Globals.ThisAddIn.Api.DeleteDownloadShare(shareItem.Name, shareItem.ShareId);
                        successfulDeleteList.Add(shareItem);
                    }
                    catch (DracoonAddInException e)
                    {
                    }
                }

                // Removal waits until the loop over SelectedItems is done, because taking an item
                // out of the bound collection also changes the selection being enumerated.
                foreach (DownloadShare deletedShare in successfulDeleteList)
                {
                    dlShareList.Remove(deletedShare);
                }

                Cursor = Cursors.Arrow;
            }
            else if (TabItem_ULShares.IsSelected && DataGrid_ULShares.SelectedItems.Count > 0)
            {
                // Same flow for upload shares; the dialog uses the shared delete icon and the
                // removal again waits until the selection has been walked.
                var deleteItemList = new List<ShareInfoMessageContainer>();
                foreach (UploadShare shareItem in DataGrid_ULShares.SelectedItems)
                {
                    ShareInfoMessageContainer iContainer = new ShareInfoMessageContainer()
                    {
                        FileName = shareItem.Name,
                        MessageIcon = Image_DLShareContext_Delete.Source
                    };
                    deleteItemList.Add(iContainer);
                }

                bool? success = Util.ShowOwnerModalDialog<WindowDeleteShareConfirm>(new WindowDeleteShareConfirm(deleteItemList), this);
                if (!success.GetValueOrDefault(false))
                {
                    return;
                }

                Cursor = Cursors.Wait;

                List<UploadShare> successfulDeleteList = new List<UploadShare>();
                foreach (UploadShare shareItem in DataGrid_ULShares.SelectedItems)
                {
                    try
                    {
                        Globals.ThisAddIn.Api.DeleteUploadShare(shareItem.Name, shareItem.ShareId);
                        successfulDeleteList.Add(shareItem);
                    }
                    catch (DracoonAddInException e)
                    {
                    }
                }

                foreach (UploadShare deletedShare in successfulDeleteList)
                {
                    ulShareList.Remove(deletedShare);
                }

                Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Builds one download link per selected share from its access key, each ending with a
        /// newline, and puts the text on the clipboard. With two shares selected the text is link
        /// one, newline, link two, newline.
        /// </summary>
        private void AddDLShareLinksToClipboard()
        {
            var copyString = "";
            foreach (DownloadShare shareItem in DataGrid_DLShares.SelectedItems)
            {
                copyString += Util.CreateShareLink(shareItem.AccessKey) + "\n";
            }

            System.Windows.Clipboard.SetText(copyString);
        }

        /// <summary>
        /// Same as AddDLShareLinksToClipboard but uses the upload-link form of each access key.
        /// </summary>
        private void AddULShareLinksToClipboard()
        {
            var copyString = "";
            foreach (UploadShare shareItem in DataGrid_ULShares.SelectedItems)
            {
                copyString += Util.CreateUploadLink(shareItem.AccessKey) + "\n";
            }

            System.Windows.Clipboard.SetText(copyString);
        }

        /// <summary>
        /// Window-level F5 reloads only the visible tab. It is marked handled so the key does not
        /// reach other controls.
        /// </summary>
        private void HandleF5RefreshKey(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F5)
            {
                e.Handled = true;
                if (TabItem_DLShares.IsSelected)
                {
                    RefreshDLShares();
                }
                else
                {
                    RefreshULShares();
                }
            }
        }

        private void MenuItem_DLShareContext_Copy_Clicked(object sender, EventArgs e)
        {
            AddDLShareLinksToClipboard();
        }

        /// <summary>
        /// Inserts each selected download share into the caller's mail item as an existing share,
        /// one call per share.
        /// </summary>
        private void MenuItem_DLShareContext_Insert_Clicked(object sender, EventArgs e)
        {
            foreach (DownloadShare shareItem in DataGrid_DLShares.SelectedItems)
            {
                DracoonConversionItemProperties properties = new DracoonConversionItemProperties()
                {
                    DisplayName = shareItem.Name,
                    ExistingDLShare = shareItem,
                    Type = DracoonConversionItemProperties.ConversionType.ExistingShare
                };

                callerContextContainer.AddDataspaceAttachmentShareToOutlookItemText(properties);
            }
        }

        private void MenuItem_DLShareContext_Delete_Clicked(object sender, EventArgs e)
        {
            DeleteSelectedItems();
        }

        private void MenuItem_ULShareContext_Copy_Clicked(object sender, EventArgs e)
        {
            AddULShareLinksToClipboard();
        }

        /// <summary>
        /// Upload-side twin of MenuItem_DLShareContext_Insert_Clicked, passing the share as
        /// ExistingULShare.
        /// </summary>
        private void MenuItem_ULShareContext_Insert_Clicked(object sender, EventArgs e)
        {
            foreach (UploadShare shareItem in DataGrid_ULShares.SelectedItems)
            {
                DracoonConversionItemProperties properties = new DracoonConversionItemProperties()
                {
                    DisplayName = shareItem.Name,
                    ExistingULShare = shareItem,
                    Type = DracoonConversionItemProperties.ConversionType.ExistingShare
                };

                callerContextContainer.AddDataspaceAttachmentShareToOutlookItemText(properties);
            }
        }

        private void MenuItem_ULShareContext_Delete_Clicked(object sender, EventArgs e)
        {
            DeleteSelectedItems();
        }

        private void Button_Copy_Clicked(object sender, EventArgs e)
        {
            if (TabItem_DLShares.IsSelected)
            {
                AddDLShareLinksToClipboard();
            }
            else if (TabItem_ULShares.IsSelected)
            {
                AddULShareLinksToClipboard();
            }
        }

        /// <summary>
        /// Inserts the visible tab's selected shares into the mail item, then shows the password
        /// hint once if any inserted share needs it.
        /// </summary>
        private void Button_Insert_Clicked(object sender, EventArgs e)
        {
            var showPswHint = false;
            if (TabItem_DLShares.IsSelected)
            {
                foreach (DownloadShare shareItem in DataGrid_DLShares.SelectedItems)
                {
                    DracoonConversionItemProperties properties = new DracoonConversionItemProperties()
                    {
                        DisplayName = shareItem.Name,
                        ExistingDLShare = shareItem,
                        Type = DracoonConversionItemProperties.ConversionType.ExistingShare
                    };

                    callerContextContainer.AddDataspaceAttachmentShareToOutlookItemText(properties);

                    // A download share needs the hint when it is protected or encrypted; the
                    // nullable flags must be exactly true, so null counts as no.
                    if(shareItem.IsProtected == true || shareItem.IsEncrypted== true)
                    {
                        showPswHint = true;
                    }
                }
            }
            else if(TabItem_ULShares.IsSelected)
            {
                foreach (UploadShare shareItem in DataGrid_ULShares.SelectedItems)
                {
                    DracoonConversionItemProperties properties = new DracoonConversionItemProperties()
                    {
                        DisplayName = shareItem.Name,
                        ExistingULShare = shareItem,
                        Type = DracoonConversionItemProperties.ConversionType.ExistingShare
                    };

                    callerContextContainer.AddDataspaceAttachmentShareToOutlookItemText(properties);

                    // Upload shares are checked only for protection.
                    if (shareItem.IsProtected == true )
                    {
                        showPswHint = true;
                    }
                }
            }

            if (showPswHint)
            {
                Util.ShowMessageBox(Strings.UI_Shares_Dialog_PasswortProtectionHint_Text, Strings.UI_Shares_Dialog_PasswortProtectionHint_Title, System.Windows.MessageBoxImage.Asterisk);
            }
        }

        private void Button_Delete_Clicked(object sender, EventArgs e)
        {
            DeleteSelectedItems();
        }

        /// <summary>
        /// Ctrl+C copies download links even if other modifiers are held, since only the Control
        /// bit is tested. Delete acts only with no modifier at all.
        /// </summary>
        private void DataGrid_DLShares_KeyDown(object sender, KeyEventArgs e)
        {
            if (((e.KeyboardDevice.Modifiers & ModifierKeys.Control) == ModifierKeys.Control) && e.Key == Key.C)
            {
                AddDLShareLinksToClipboard();
                e.Handled = true;
                return;
            }

            if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
            {
                if (Key.Delete == e.Key)
                {
                    DeleteSelectedItems();
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Same key handling as the download grid, copying upload links instead.
        /// </summary>
        private void DataGrid_ULShares_KeyDown(object sender, KeyEventArgs e)
        {
            if (((e.KeyboardDevice.Modifiers & ModifierKeys.Control) == ModifierKeys.Control) && e.Key == Key.C)
            {
                AddULShareLinksToClipboard();
                e.Handled = true;
                return;
            }

            if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
            {
                if (Key.Delete == e.Key)
                {
                    DeleteSelectedItems();
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Keeps the shared buttons and this grid's context menu in step with the download
        /// selection: singular labels for one row, plural for more, and all three buttons disabled
        /// when nothing is selected.
        /// </summary>
        private void DataGrid_DLShares_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (DataGrid_DLShares.SelectedItems.Count > 0)
            {
                if (DataGrid_DLShares.SelectedItems.Count == 1)
                {
                    Button_Copy.Content = Strings.UI_Button_CopyShares_Singular;
                    Button_Delete.Content = Strings.UI_Button_DeleteShares_Singular;
                    MenuItem_DLShareContext_Copy.Header = Strings.UI_Button_CopyShares_Singular;
                    MenuItem_DLShareContext_Delete.Header = Strings.UI_Button_DeleteShares_Singular;
                }
                else
                {
                    Button_Copy.Content = Strings.UI_Button_CopyShares_Majority;
                    Button_Delete.Content = Strings.UI_Button_DeleteShares_Majority;
                    MenuItem_DLShareContext_Copy.Header = Strings.UI_Button_CopyShares_Majority;
                    MenuItem_DLShareContext_Delete.Header = Strings.UI_Button_DeleteShares_Majority;
                }

                Button_Copy.IsEnabled = true;
                Button_Insert.IsEnabled = true;
                Button_Delete.IsEnabled = true;
            }
            else
            {
                Button_Copy.IsEnabled = false;
                Button_Insert.IsEnabled = false;
                Button_Delete.IsEnabled = false;
            }
        }

        /// <summary>
        /// Same labeling and enabling for the upload grid and its context menu; the shared buttons
        /// follow whichever grid's selection changed last.
        /// </summary>
        private void DataGrid_ULShares_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (DataGrid_ULShares.SelectedItems.Count > 0)
            {
                if (DataGrid_ULShares.SelectedItems.Count == 1)
                {
                    Button_Copy.Content = Strings.UI_Button_CopyShares_Singular;
                    Button_Delete.Content = Strings.UI_Button_DeleteShares_Singular;
                    MenuItem_ULSharesContext_Copy.Header = Strings.UI_Button_CopyShares_Singular;
                    MenuItem_ULSharesContext_Delete.Header = Strings.UI_Button_DeleteShares_Singular;
                }
                else
                {
                    Button_Copy.Content = Strings.UI_Button_CopyShares_Majority;
                    Button_Delete.Content = Strings.UI_Button_DeleteShares_Majority;
                    MenuItem_ULSharesContext_Copy.Header = Strings.UI_Button_CopyShares_Majority;
                    MenuItem_ULSharesContext_Delete.Header = Strings.UI_Button_DeleteShares_Majority;
                }

                Button_Copy.IsEnabled = true;
                Button_Insert.IsEnabled = true;
                Button_Delete.IsEnabled = true;
            }
            else
            {
                Button_Copy.IsEnabled = false;
                Button_Insert.IsEnabled = false;
                Button_Delete.IsEnabled = false;
            }
        }

        /// <summary>
        /// Clears the hidden grid's selection so the shared buttons never act on rows the user
        /// cannot see.
        /// </summary>
        private void TabControl_ShareTabs_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (TabItem_DLShares.IsSelected)
            {
                DataGrid_ULShares.SelectedItems.Clear();
            }
            else if (TabItem_ULShares.IsSelected)
            {
                // The first visit to the upload tab creates the collection and starts its load;
                // later visits keep what is already loaded, and F5 or sorting reloads it.
                if (ulShareList == null)
                {
                    ulShareList = new ObservableCollection<UploadShare>();
                    RefreshULShares();
                }

                DataGrid_DLShares.SelectedItems.Clear();
            }
        }

        /// <summary>
        /// Climbs from the expander through its visual parents to the first DataGridRow and flips
        /// that row's details between visible and collapsed.
        /// </summary>
        private void Expander_Expanded(object sender, RoutedEventArgs e)
        {
            Visual visual = sender as Visual;
            while (visual != null)
            {
                if (visual is DataGridRow)
                {
                    DataGridRow dgr = (DataGridRow)visual;
                    dgr.DetailsVisibility = dgr.DetailsVisibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
                    break;
                }
                visual = VisualTreeHelper.GetParent(visual) as Visual;
            }
        }

        /// <summary>
        /// Flips the row's details the same way Expander_Expanded does, by walking up to the
        /// containing DataGridRow.
        /// </summary>
        private void Expander_Collapsed(object sender, RoutedEventArgs e)
        {
            Visual visual = sender as Visual;
            while (visual != null)
            {
                if (visual is DataGridRow)
                {
                    DataGridRow dgr = (DataGridRow)visual;
                    dgr.DetailsVisibility = dgr.DetailsVisibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
                    break;
                }
                visual = VisualTreeHelper.GetParent(visual) as Visual;
            }
        }

        /// <summary>
        /// Sets the row's first expander to expanded when the details are collapsed and to
        /// collapsed when they are shown. The resulting Expanded or Collapsed event then flips the
        /// details.
        /// </summary>
        private void DLShares_Row_DoubleClicked(object sender, RoutedEventArgs e)
        {
            var row = (DataGridRow)sender;
            var expander = FindVisualChild<Expander>(row);
            expander.IsExpanded = row.DetailsVisibility == Visibility.Collapsed;
        }

        private void ULShares_Row_DoubleClicked(object sender, RoutedEventArgs e)
        {
            var row = (DataGridRow)sender;
            var expander = FindVisualChild<Expander>(row);
            expander.IsExpanded = row.DetailsVisibility == Visibility.Collapsed;
        }

        /// <summary>
        /// Starts loading the next download page when the row ten places before the end of the
        /// loaded entries is created and the server reports more. For example, with 50 loaded and a
        /// total of 120, creating row 40 requests entries from offset 50. With fewer than ten
        /// entries, or all entries loaded, no row matches and nothing is fetched.
        /// </summary>
        private void DataGrid_DLShares_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            if (e.Row.GetIndex() == dlShareList.Count - 10 && dlShareList.Count != dlShareListTotalCount)
            {
                GetDownloadSharesFilter filter = new GetDownloadSharesFilter();
                filter.AddUserIdFilter(UserIdFilterExtension.EqualTo(GetDownloadSharesFilter.UserId,
                    Globals.ThisAddIn.RegistrySettings.GetUserRegistrySettings().Id.SettingValue
                    ).Build());

                Action<object> downloadShareListTask = (result) => DownloadShareListCallback(result);

                // The offset is the grid's current item count. The callback's append path adds the
                // new page after the loaded entries.
                Globals.ThisAddIn.Api.GetDownloadShares("RequestDownloadShares", DataGrid_DLShares.Items.Count, filter: filter, sort: currentDLShareSorting, callback: downloadShareListTask);
            }
        }

        /// <summary>
        /// Turns a header click into a new server sort and reloads from the first page, because
        /// sorting only the loaded entries would misorder a list that is still paged.
        /// </summary>
        private void DataGrid_DLShares_Sorting(object sender, DataGridSortingEventArgs e)
        {
            
            ListSortDirection direction = ListSortDirection.Ascending;
            
            // The new direction is the opposite of the column's current one, and ascending when
            // the column has none. For example, the date column starts descending, so the first
            // click on it asks for oldest first.
            if (e.Column.SortDirection.HasValue)
            {
                direction = e.Column.SortDirection.GetValueOrDefault() == ListSortDirection.Descending ? ListSortDirection.Ascending : ListSortDirection.Descending;
            }

            SharesSort sortOrder;

            // Only these three columns map to a server sort. Any other column leaves both sort
            // fields unchanged, so the reload below uses the previous order.
            switch (e.Column.SortMemberPath)
            {
                case "Name":

                    sortOrder = (direction == ListSortDirection.Ascending) ? SharesSort.Name.Ascending() : SharesSort.Name.Descending();
                    currentDLShareSorting = sortOrder;
                    // Stored so the first-page callback applies the same order to the grid view.
                    currentDLShareDataGridSorting = new SortDescription(e.Column.SortMemberPath, direction);
                    break;

                case "CreatedAt":

                    sortOrder = (direction == ListSortDirection.Ascending) ? SharesSort.CreatedAt.Ascending() : SharesSort.CreatedAt.Descending();
                    currentDLShareSorting = sortOrder;
                    currentDLShareDataGridSorting = new SortDescription(e.Column.SortMemberPath, direction);
                    break;

                case "ExpireAt":

                    sortOrder = (direction == ListSortDirection.Ascending) ? SharesSort.ExpireAt.Ascending() : SharesSort.ExpireAt.Descending();
                    currentDLShareSorting = sortOrder;
                    currentDLShareDataGridSorting = new SortDescription(e.Column.SortMemberPath, direction);
                    break;
            }

            RefreshDLShares();
        }

        /// <summary>
        /// Upload-side twin of DataGrid_DLShares_LoadingRow: at ten rows before the end of the
        /// loaded entries, and while the loaded count differs from the reported total, it requests
        /// the next upload page from the grid's item count.
        /// </summary>
        private void DataGrid_ULShares_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            if (e.Row.GetIndex() == ulShareList.Count - 10 && ulShareList.Count != ulShareListTotalCount)
            {
                GetUploadSharesFilter filter = new GetUploadSharesFilter();
                filter.AddUserIdFilter(UserIdFilterExtension.EqualTo(GetUploadSharesFilter.UserId,
                    Globals.ThisAddIn.RegistrySettings.GetUserRegistrySettings().Id.SettingValue
                    ).Build());

                Action<object> downloadShareListTask = (result) => UploadShareListCallback(result);

                Globals.ThisAddIn.Api.GetUploadShares("RequestUploadShares", DataGrid_ULShares.Items.Count, filter: filter, sort: currentULShareSorting, callback: downloadShareListTask);
            }
        }

        /// <summary>
        /// Upload-side twin of DataGrid_DLShares_Sorting: it flips or starts the direction, maps
        /// Name, CreatedAt or ExpireAt to the server sort and the grid sort, and reloads the upload
        /// list.
        /// </summary>
        private void DataGrid_ULShares_Sorting(object sender, DataGridSortingEventArgs e)
        {
            ListSortDirection direction = ListSortDirection.Ascending;
            
            if (e.Column.SortDirection.HasValue)
            {
                direction = e.Column.SortDirection.GetValueOrDefault() == ListSortDirection.Descending ? ListSortDirection.Ascending : ListSortDirection.Descending;
            }

            SharesSort sortOrder;

            switch (e.Column.SortMemberPath)
            {
                case "Name":

                    sortOrder = (direction == ListSortDirection.Ascending) ? SharesSort.Name.Ascending() : SharesSort.Name.Descending();
                    currentULShareSorting = sortOrder;
                    currentULShareDataGridSorting = new SortDescription(e.Column.SortMemberPath, direction);
                    break;

                case "CreatedAt":

                    sortOrder = (direction == ListSortDirection.Ascending) ? SharesSort.CreatedAt.Ascending() : SharesSort.CreatedAt.Descending();
                    currentULShareSorting = sortOrder;
                    currentULShareDataGridSorting = new SortDescription(e.Column.SortMemberPath, direction);
                    break;

                case "ExpireAt":

                    sortOrder = (direction == ListSortDirection.Ascending) ? SharesSort.ExpireAt.Ascending() : SharesSort.ExpireAt.Descending();
                    currentULShareSorting = sortOrder;
                    currentULShareDataGridSorting = new SortDescription(e.Column.SortMemberPath, direction);
                    break;
            }

            RefreshULShares();
        }

        /// <summary>
        /// Handles a download-list response: a share list is added to the collection and an add-in
        /// exception is shown as an error message. The wait cursor is reset in both cases.
        /// </summary>
        private void DownloadShareListCallback(object result)
        {
            if (result is DownloadShareList shareList)
            {
                // The total is refreshed on every page, so the paging check in
                // DataGrid_DLShares_LoadingRow uses the newest count.
                dlShareListTotalCount = shareList.Total;
                // An empty collection means this is a first page after RefreshDLShares. The grid
                // is rebound and the stored sort is re-applied. Otherwise the page is appended
                // after the loaded entries.
                if (dlShareList.Count == 0)
                {
                    foreach (DownloadShare shareItem in shareList.Items)
                    {
                        dlShareList.Add(shareItem);
                    }

                    DataGrid_DLShares.ItemsSource = dlShareList;
                    DataGrid_DLShares.Items.SortDescriptions.Clear();
                    DataGrid_DLShares.Items.SortDescriptions.Add(currentDLShareDataGridSorting);
                    DataGrid_DLShares.Items.Refresh();
                }
                else
                {
                    foreach (DownloadShare shareItem in shareList.Items)
                    {
                        dlShareList.Add(shareItem);
                    }

                    DataGrid_DLShares.Items.Refresh();
                }
                Cursor = Cursors.Arrow;
            }
            else if(result is DracoonAddInException ex)
            {
                Cursor = Cursors.Arrow;
                Util.ShowMessageBox(ex.LocalizedErrorMessage, Title, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Handles an upload-list response the same way: it stores the total, binds and sorts on a
        /// first page, appends on later pages, and shows an add-in exception as an error message.
        /// </summary>
        private void UploadShareListCallback(object result)
        {
            if (result is UploadShareList shareList)
            {
                ulShareListTotalCount = shareList.Total;
                if (ulShareList.Count == 0)
                {
                    foreach (UploadShare shareItem in shareList.Items)
                    {
                        ulShareList.Add(shareItem);
                    }

                    DataGrid_ULShares.ItemsSource = ulShareList;
                    DataGrid_ULShares.Items.SortDescriptions.Clear();
                    DataGrid_ULShares.Items.SortDescriptions.Add(currentULShareDataGridSorting);
                    DataGrid_ULShares.Items.Refresh();
                }
                else
                {
                    foreach (UploadShare shareItem in shareList.Items)
                    {
                        ulShareList.Add(shareItem);
                    }

                    DataGrid_ULShares.Items.Refresh();
                }
                Cursor = Cursors.Arrow;
            }
            else if (result is DracoonAddInException ex)
            {
                Cursor = Cursors.Arrow;
                Util.ShowMessageBox(ex.LocalizedErrorMessage, Title, MessageBoxImage.Error);
            }
        }
    }
}
