/*
 * Provides a dialog for choosing server nodes (rooms, folders and, in one mode, files) from three
 * tabs: a lazily expanded tree of all nodes, a tree built from favorites, and a search grid. Data
 * arrives in pages of LOADING_BATCH_SIZE through asynchronous API callbacks. Each callback appends
 * items, removes the "loading" placeholder child and requests the next page while Total exceeds
 * Offset + Limit. The UsageType given to the constructor decides which node types are fetched,
 * which items can take focus and which permissions the OK button checks. Dictionaries keyed by
 * node id let a check made in one view be mirrored into the other views.
 */
using MELNORIX.Classes;
using MELNORIX.Classes.Exceptions;
using MELNORIX.Classes.Utils;
using MELNORIX.Ui.UiModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Color = System.Drawing.Color;

using Dracoon.Sdk.Filter;
using Dracoon.Sdk.Model;

using MELNORIX.Ui.UiUtils;
using log4net;

namespace MELNORIX.Ui.WindowControls
{
    /// <summary>
    /// Interaction logic for WindowNodeSelectionTree.xaml
    /// </summary>
    public partial class WindowNodeSelectionTree : Window
    {
        /// <summary>
        /// Logger named after the declaring type, which is resolved through reflection on the
        /// current method.
        /// </summary>
        private static readonly ILog LOG = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Chooses the behaviour of the dialog: the type filter for requests, which items may take
        /// focus, whether a single upload target or a checked list is collected, and the validation
        /// done on OK. None is given to the placeholder row of an empty search so that it matches
        /// no real mode.
        /// </summary>
        public enum UsageType
        {
            DLShareOnly,
            DLShareWithUpload,
            ULShare,
            ULOnly,
            MailBodyCrypto,
            None
        }

        /// <summary>
        /// Tag value that marks a "loading" placeholder child; SelectLoadingPlaceholderIndex finds
        /// placeholders by this value.
        /// </summary>
        private readonly int TREEVIEW_LOADING_CONTAINER_ID = 1;
        /// <summary>
        /// Tag value that marks the "no favorites" entry so that AddFavoritesToFavTreeView can find
        /// and remove it once favorites arrive.
        /// </summary>
        private readonly int TREEVIEW_NOFAVORITES_CONTAINER_ID = 2;
        /// <summary>
        /// Page size for every tree and search request. With Total = 120 the pages start at offsets
        /// 0, 50 and 100.
        /// </summary>
        private const int LOADING_BATCH_SIZE = 50;
        /// <summary>
        /// Distance from the end of the loaded search list at which the next page is prefetched.
        /// With 50 rows loaded, realizing row 40 triggers the request.
        /// </summary>
        private const int LOADING_AT_LISTSIZE_INDEX = 10;


        /// <summary>
        /// Folder icon shown in the list of checked entries; created in LoadIcons.
        /// </summary>
        private ImageSource imageFolder;
        /// <summary>
        /// Room icon shown in the list of checked entries; created in LoadIcons.
        /// </summary>
        private ImageSource imageRoom;
        /// <summary>
        /// Single target node. It is seeded from the constructor argument and replaced on tree or
        /// grid selection in modes other than DLShareOnly. Button_OK validates it, and null makes
        /// SetUploadTargetPath fall back to the stored target.
        /// </summary>
        internal DracoonNode selectedNode;

        /// <summary>
        /// Checked nodes keyed by id. ContainsKey keeps a node from being added twice, and it sets
        /// WasPreviouslyChecked on newly loaded items so that a check survives collapsing and
        /// reloading.
        /// </summary>
        internal Dictionary<long, ShareInfoContainer> selectedDracoonNodesForSharing = new Dictionary<long, ShareInfoContainer>();
        /// <summary>
        /// Rows of DataGrid_Entries, which is bound only in DLShareOnly. AddRemoveCheckedTreeItem
        /// changes this collection together with the dictionary above, so the two stay in step.
        /// </summary>
        internal ObservableCollection<ShareInfoContainer> dataGridObservableCollection = new ObservableCollection<ShareInfoContainer>();

        /// <summary>
        /// Tree item whose header holds the inline new-folder edit box; set together with the edit
        /// box when that box loads.
        /// </summary>
        private TreeViewItem newFolderCreationTreeItem;
        /// <summary>
        /// Non-null while an inline new-folder edit is open. Cancel, Escape and OK handle that
        /// state first.
        /// </summary>
        private TextBox newFolderCreationEditBox;

        /// <summary>
        /// Text of the last search. It is used by the typing delay, by F5 and as the query for
        /// later search pages.
        /// </summary>
        private string lastSearchedText = "";
        private bool favoriteTreeWereFirstLoaded = false;

        /// <summary>
        /// Maps a node id to the tree containers that show it in the all-nodes tree. A list is kept
        /// because the same node can have more than one container over time; detached containers
        /// are pruned in UpdateVisualContainerDict.
        /// </summary>
        private Dictionary<long, List<TreeViewItem>> visualTreeViewItemDict = new Dictionary<long, List<TreeViewItem>>();
        /// <summary>
        /// Maps a node id to its containers in the favorites tree, including child levels loaded
        /// under favorites.
        /// </summary>
        private Dictionary<long, List<TreeViewItem>> visualFavoriteTreeViewItemDict = new Dictionary<long, List<TreeViewItem>>();
        /// <summary>
        /// Maps a node id to the search grid row currently realized for it; kept by the LoadingRow
        /// and UnloadingRow handlers.
        /// </summary>
        private Dictionary<long, DataGridRow> visualSearchedItemDict = new Dictionary<long, DataGridRow>();
        /// <summary>
        /// Backing list of the search grid. A new search clears it, and each page is appended to
        /// it.
        /// </summary>
        private ObservableCollection<NodeSelectionUiContainer> searchNodeCurrentList = new ObservableCollection<NodeSelectionUiContainer>();
        /// <summary>
        /// Total reported by the last search response; paging stops when the loaded list count
        /// equals it.
        /// </summary>
        private long searchNodeCurrentListTotalCount = 0;
        internal UsageType instanceUsage;

        /// <summary>
        /// The usage is stored before InitializeComponent and LoadContents because handler
        /// registration and the first tree request both read it. The icons are built afterwards;
        /// they are first needed when a node gets checked.
        /// </summary>
        public WindowNodeSelectionTree(UsageType instanceUsage, DracoonNode preSelected = null, string descriptionMessage = null)
        {
            this.instanceUsage = instanceUsage;
            InitializeComponent();
            LoadContents(descriptionMessage, preSelected);
            LoadIcons();
        }

        private void LoadContents(string descriptionMessage, DracoonNode preSelected)
        {
            // The title combines the product name from the branding settings with the localized
            // dialog title.
            Title = string.Format("{0} - {1}", Globals.ThisAddIn.RegistrySettings.GetInstabrandSettings().ProductName.SettingValue, Properties.Strings.UI_NodeTree_Title);

            selectedNode = preSelected;
            // The description block stays hidden unless a non-blank message is given.
            if (!string.IsNullOrWhiteSpace(descriptionMessage))
            {
                TextBlock_Description.Visibility = Visibility.Visible;
                TextBlock_Description.Text = descriptionMessage;
            }

            // Bound once; later Clear and Add calls on the collection update the grid.
            DataGrid_SearchNodes.ItemsSource = searchNodeCurrentList;


            // The tree item loading is more complex than usual because of the necessity for asynchronous tree-item loading
            TreeView_AllNodes.AddHandler(TreeViewItem.ExpandedEvent, new RoutedEventHandler(TreeView_AllNodes_OnItemExpanded));
            // Expanded is a routed event raised by nested items, so one handler per tree catches
            // expansions at every depth and reads the item from OriginalSource.
            TreeView_FavoriteNodes.AddHandler(TreeViewItem.ExpandedEvent, new RoutedEventHandler(TreeView_FavoriteNodes_OnItemExpanded));
            // In DLShareOnly nodes are collected by their checkboxes, so grid selection does not
            // set a target there.
            if (instanceUsage != UsageType.DLShareOnly) DataGrid_SearchNodes.AddHandler(Selector.SelectionChangedEvent, new SelectionChangedEventHandler(DataGrid_SelectionChange));
            // Escape and F5 are handled by separate handlers attached to the same window event.
            KeyDown += new KeyEventHandler(HandleEscapeKey);
            KeyDown += new KeyEventHandler(HandleF5RefreshKey);

            // Only the all-nodes root level is requested at startup; favorites wait for their tab.
            RefreshAllTree();
        }

        private void LoadIcons()
        {
            // The same dark grey is used for all four colour slots of the SVG icons.
            Dictionary<string, Color> dictSvgColors = Util.GenerateSvgColorDict(Config.COLOR_DARK_GREY, Config.COLOR_DARK_GREY, Config.COLOR_DARK_GREY, Config.COLOR_DARK_GREY);

            this.Icon = ImageHandler.ConvertBitmapToBitmapImage(ImageHandler.LoadBrandingImage(ImageHandler.BrandingImageType.Squared, ImageHandler.WINDOW_ICON_SIZE, ImageHandler.WINDOW_ICON_SIZE));
            // 16-pixel icons for the checked-entries list.
            imageFolder = ImageHandler.GenerateColoredBitmapImageFromSvgBytes(dictSvgColors, Properties.Resources.ico_folder, 16);
            imageRoom = ImageHandler.GenerateColoredBitmapImageFromSvgBytes(dictSvgColors, Properties.Resources.ico_room, 16);

            // Toolbar and menu icons are rendered at the width of the control that shows them.
            Image_Create_Folder.Source = ImageHandler.GenerateColoredBitmapImageFromSvgBytes(dictSvgColors, Properties.Resources.ico_create_new_folder, (int)Image_Create_Folder.Width);
            Image_MenuItem_TreeView_FavoriteNodes_CreateFolder.Source = ImageHandler.GenerateColoredBitmapImageFromSvgBytes(dictSvgColors, Properties.Resources.ico_create_new_folder, (int)Image_MenuItem_TreeView_FavoriteNodes_CreateFolder.Width);
            Image_MenuItem_TreeView_AllNodes_CreateFolder.Source = ImageHandler.GenerateColoredBitmapImageFromSvgBytes(dictSvgColors, Properties.Resources.ico_create_new_folder, (int)Image_MenuItem_TreeView_AllNodes_CreateFolder.Width);

            Image_SearchNode_Search.Source = ImageHandler.GenerateColoredBitmapImageFromSvgBytes(dictSvgColors, Properties.Resources.ico_search, (int)Image_SearchNode_Search.Width);
        }

        /// <summary>
        /// Sends a favorites search with the callback LoadFavoritesForFavTreeCallback, which resets
        /// the wait cursor. onlyRoomsFolders wins over onlyFiles, and passing neither adds no type
        /// filter. RefreshFavoritesTree and the paging in AddFavoritesToFavTreeView call it with
        /// one of the two flags set.
        /// </summary>
        private void LoadFavoritesForFavTree(bool onlyRoomsFolders, bool onlyFiles, long offset = 0, long limit = LOADING_BATCH_SIZE)
        {
            Cursor = Cursors.Wait;

            SearchNodesFilter filter = new SearchNodesFilter();
            filter.AddIsFavoriteFilter(SearchNodesFilter.IsFavorite.EqualTo(true).Build());

            if (onlyRoomsFolders)
                filter.AddNodeTypeFilter(SearchNodesFilter.Type.EqualTo(NodeType.Folder).Or().EqualTo(NodeType.Room).Build());
            else if (onlyFiles)
                filter.AddNodeTypeFilter(SearchNodesFilter.Type.EqualTo(NodeType.File).Build());

            // "*" matches any name, so the favorite filter alone chooses the results.
            Globals.ThisAddIn.Api.SearchNodes("LoadFavoritesTree", 0, offset, limit, "*", filter, callback: LoadFavoritesForFavTreeCallback);
        }

        /// <summary>
        /// Requests one page of children of parentId, where 0 stands for the root level as used by
        /// RefreshAllTree. visualParent is passed through unchanged to asyncCallback, so the page
        /// is attached under the item that asked for it.
        /// </summary>
        private void LoadTreeItems(long parentId, Action<object, object> asyncCallback, long offset = 0, object visualParent = null, long limit = LOADING_BATCH_SIZE)
        {
            Cursor = Cursors.Wait;

            // DLShareOnly also lists files, so its request has no type filter.
            if (instanceUsage == UsageType.DLShareOnly)
            {
                Globals.ThisAddIn.Api.GetNodesForTreeView("LoadTreeItemsWithFiles", parentId, asyncCallback, visualParent, offset, limit, null);
            }
            else
            {
                // The other modes only pick containers, so files are filtered out before they
                // reach the tree.
                GetNodesFilter filter = new GetNodesFilter();
                filter.AddNodeTypeFilter(GetNodesFilter.Type.EqualTo(NodeType.Folder).Or().EqualTo(NodeType.Room).Build());

                Globals.ThisAddIn.Api.GetNodesForTreeView("LoadTreeItems", parentId, asyncCallback, visualParent, offset, limit, filter);
            }
        }

        /// <summary>
        /// Appends one search page to searchNodeCurrentList, marking nodes that are already
        /// checked. A null or empty page appends a single placeholder row that has only a name and
        /// UsageType.None.
        /// </summary>
        private void AddSearchResult(NodeList receivedItemList)
        {
            if (receivedItemList != null && receivedItemList.Items.Count > 0)
            {
                foreach (Dracoon.Sdk.Model.Node item in receivedItemList.Items)
                {
                    DracoonNode dracoonNode = DracoonNodeMapper.FromDracoonSdkNode(item);
                    // WasPreviouslyChecked restores the checkbox for nodes checked earlier in any
                    // view.
                    NodeSelectionUiContainer uiContainer = new NodeSelectionUiContainer() { Node = dracoonNode, Usage = this.instanceUsage, WasPreviouslyChecked = selectedDracoonNodesForSharing.ContainsKey(dracoonNode.Id) };
                    searchNodeCurrentList.Add(uiContainer);
                }
            }
            else
            {
                NodeSelectionUiContainer uiContainer = new NodeSelectionUiContainer()
                {
                    Node = new DracoonNode()
                    {
                        Name = Properties.Strings.UI_NodeTree_SearchEmptyList
                    },
                    Usage = UsageType.None
                };
                searchNodeCurrentList.Add(uiContainer);
            }
        }

        /// <summary>
        /// // Create the nodes for the new dir level and recursively add them into the tree view
        /// </summary>
        private void AddTreeItems(NodeList receivedItemList, object visualParentDynamic)
        {
            // visualParentDynamic is the TreeViewItem that was expanded, or null for the root
            // level of TreeView_AllNodes.
            TreeViewItem visualParent = null;
            if (visualParentDynamic is TreeViewItem)
            {
                visualParent = visualParentDynamic as TreeViewItem;

                // delete loading placeholder
                int index = SelectLoadingPlaceholderIndex(visualParent.Items);
                // On a continuation page the parent already holds more than two items, so no
                // placeholder is found and the index is -1.
                if (index != -1)
                    visualParent.Items.RemoveAt(index);
            }

            if (receivedItemList != null)
            {
                foreach (Dracoon.Sdk.Model.Node item in receivedItemList.Items)
                {
                    DracoonNode dracoonNode = DracoonNodeMapper.FromDracoonSdkNode(item);
                    NodeSelectionUiContainer uiContainer = new NodeSelectionUiContainer() { Node = dracoonNode, Usage = this.instanceUsage, WasPreviouslyChecked = selectedDracoonNodesForSharing.ContainsKey(dracoonNode.Id) };

                    if (visualParent != null)
                    {
                        // Items.Add returns the new index, and ContainerFromIndex fetches its
                        // generated container. A null container makes the two following checks
                        // return at once.
                        TreeViewItem newTreeViewItem = visualParent.ItemContainerGenerator.ContainerFromIndex(visualParent.Items.Add(uiContainer)) as TreeViewItem;
                        CheckTreeEntryHasChildrens(newTreeViewItem, dracoonNode);
                        CheckIfEntryIsFocusable(newTreeViewItem, uiContainer);

                        // Registration lets UpdateTreeViewItemCheckedState and the create-folder
                        // actions find this container by node id.
                        UpdateVisualContainerDict(uiContainer.Node, newTreeViewItem, visualTreeViewItemDict);
                    }
                    else
                    {
                        TreeViewItem newTreeViewItem = TreeView_AllNodes.ItemContainerGenerator.ContainerFromIndex(TreeView_AllNodes.Items.Add(uiContainer)) as TreeViewItem;
                        CheckTreeEntryHasChildrens(newTreeViewItem, dracoonNode);
                        CheckIfEntryIsFocusable(newTreeViewItem, uiContainer);

                        UpdateVisualContainerDict(uiContainer.Node, newTreeViewItem, visualTreeViewItemDict);
                    }
                }

                // Example: Total 120, Offset 0, Limit 50 gives 120 > 50, so offset 50 is requested
                // next. Then 120 > 100 requests offset 100, and 120 > 150 stops.
                if (receivedItemList.Total > (receivedItemList.Offset + receivedItemList.Limit))
                {
                    // The parent id is taken from the first received item, so a continuation is
                    // only requested when the batch is non-empty. Root-level items carry no
                    // ParentId and continue with the root id 0.
                    if (receivedItemList.Items.Count > 0)
                    {
                        LoadTreeItems(receivedItemList.Items[0].ParentId ?? 0, LoadTreeItemsCallback, (receivedItemList.Offset + receivedItemList.Limit), visualParentDynamic, LOADING_BATCH_SIZE);
                    }
                }
            }
        }

        /// <summary>
        /// Receives two streams: favorite rooms and folders, and favorite files. The stream is told
        /// apart by the type of the first item. Files are not shown at root level but under a
        /// "favorite files" entry at index 0. That entry is created on the first file result and
        /// filled when it is expanded.
        /// </summary>
        private void AddFavoritesToFavTreeView(NodeList receivedItemList)
        {
            // An empty answer adds the "no favorites" entry only when the tree is still empty. So
            // an empty files answer after rooms have loaded adds nothing.
            if (receivedItemList == null || receivedItemList.Items.Count == 0)
            {
                if (TreeView_FavoriteNodes.Items.Count == 0)
                {
                    TreeView_FavoriteNodes.Items.Insert(0, new TreeViewItem()
                    {
                        Header = Properties.Strings.UI_NodeTree_TabItem_Favorite_NoFavorites,
                        Tag = TREEVIEW_NOFAVORITES_CONTAINER_ID
                    });
                    // The inserted object is itself a TreeViewItem, so the item is read back
                    // directly and made non-focusable.
                    var item = TreeView_FavoriteNodes.ItemContainerGenerator.Items[0] as TreeViewItem;
                    if (item != null)
                    {
                        CheckIfEntryIsFocusable(item, null);
                    }
                }
                return;
            }

            // A non-empty answer replaces the "no favorites" entry when it is the only item in the
            // tree.
            if (TreeView_FavoriteNodes.ItemContainerGenerator.Items.Count == 1)
            {
                var item = TreeView_FavoriteNodes.ItemContainerGenerator.Items[0] as TreeViewItem;
                if (item != null)
                {
                    var tag = item.Tag;
                    if (tag is int)
                    {
                        var enumVal = (int)tag;
                        if (enumVal == TREEVIEW_NOFAVORITES_CONTAINER_ID)
                        {
                            TreeView_FavoriteNodes.Items.RemoveAt(0);
                        }
                    }
                }
            }

            TreeViewItem filesContainer = null;
            // A first item of type File means this page came from the files request.
            if (receivedItemList.Items[0].Type == NodeType.File && receivedItemList.Items.Count > 0)
            {
                // A non-null return means the entry was just created. The probe page (limit 1 from
                // RefreshFavoritesTree) then only decides that the entry exists. The files are
                // loaded when the entry is expanded.
                filesContainer = CheckFavoriteFilesEntryRequired();
                if (filesContainer != null)
                {
                    return;
                }

                // delete loading placeholder
                filesContainer = TreeView_FavoriteNodes.ItemContainerGenerator.ContainerFromIndex(0) as TreeViewItem;
                int index = SelectLoadingPlaceholderIndex(filesContainer.Items);
                if (index != -1)
                    filesContainer.Items.RemoveAt(index);
            }

            foreach (Dracoon.Sdk.Model.Node item in receivedItemList.Items)
            {
                DracoonNode dracoonNode = DracoonNodeMapper.FromDracoonSdkNode(item);
                NodeSelectionUiContainer uiContainer = new NodeSelectionUiContainer() { Node = dracoonNode, Usage = this.instanceUsage, WasPreviouslyChecked = selectedDracoonNodesForSharing.ContainsKey(dracoonNode.Id) };

                if (filesContainer != null)
                {
                    // Files have no children, so no placeholder check is made for them.
                    TreeViewItem newTreeViewItem = filesContainer.ItemContainerGenerator.ContainerFromIndex(filesContainer.Items.Add(uiContainer)) as TreeViewItem;
                    CheckIfEntryIsFocusable(newTreeViewItem, uiContainer);

                    UpdateVisualContainerDict(uiContainer.Node, newTreeViewItem, visualFavoriteTreeViewItemDict);
                }
                else
                {
                    // Favorite rooms and folders sit at root level and get a placeholder when they
                    // may have children.
                    TreeViewItem newTreeViewItem = TreeView_FavoriteNodes.ItemContainerGenerator.ContainerFromIndex(TreeView_FavoriteNodes.Items.Add(uiContainer)) as TreeViewItem;
                    CheckTreeEntryHasChildrens(newTreeViewItem, dracoonNode);
                    CheckIfEntryIsFocusable(newTreeViewItem, uiContainer);

                    UpdateVisualContainerDict(uiContainer.Node, newTreeViewItem, visualFavoriteTreeViewItemDict);
                }
            }

            // Continues only when the first item carries a ParentId. It reuses the filter of the
            // current stream with offset Offset + Limit, for example 50 after a first page of 50
            // out of 80.
            if (receivedItemList.Total > (receivedItemList.Offset + receivedItemList.Limit))
            {
                if (receivedItemList.Items[0].ParentId.HasValue)
                {
                    if (filesContainer == null) LoadFavoritesForFavTree(true, false, (receivedItemList.Offset + receivedItemList.Limit), LOADING_BATCH_SIZE);
                    else LoadFavoritesForFavTree(false, true, (receivedItemList.Offset + receivedItemList.Limit), LOADING_BATCH_SIZE);
                }
            }
        }

        /// <summary>
        /// Attaches the children of an expanded favorite. They are fetched with LoadTreeItems but
        /// registered in the favorites dictionary. A null parent returns without adding anything,
        /// because the root level of this tree comes only from the favorites search.
        /// </summary>
        private void AddNonFavoritesForFavTree(NodeList receivedItemList, object visualParentDynamic)
        {
            TreeViewItem visualParent = null;
            if (visualParentDynamic is TreeViewItem)
            {
                visualParent = visualParentDynamic as TreeViewItem;

                // delete loading placeholder
                int index = SelectLoadingPlaceholderIndex(visualParent.Items);
                if (index != -1)
                    visualParent.Items.RemoveAt(index);
            }

            if (receivedItemList == null || visualParent == null) return;


            foreach (Dracoon.Sdk.Model.Node item in receivedItemList.Items)
            {
                DracoonNode dracoonNode = DracoonNodeMapper.FromDracoonSdkNode(item);
                NodeSelectionUiContainer uiContainer = new NodeSelectionUiContainer() { Node = dracoonNode, Usage = instanceUsage, WasPreviouslyChecked = selectedDracoonNodesForSharing.ContainsKey(dracoonNode.Id) };

                TreeViewItem newTreeViewItem = visualParent.ItemContainerGenerator.ContainerFromIndex(visualParent.Items.Add(uiContainer)) as TreeViewItem;
                CheckTreeEntryHasChildrens(newTreeViewItem, dracoonNode);
                CheckIfEntryIsFocusable(newTreeViewItem, uiContainer);

                UpdateVisualContainerDict(uiContainer.Node, newTreeViewItem, visualFavoriteTreeViewItemDict);
            }

            if (receivedItemList.Total > (receivedItemList.Offset + receivedItemList.Limit))
            {
                if (receivedItemList.Items[0].ParentId.HasValue)
                {
                    // Continuation pages use the same callback, so they also land under this
                    // parent and in the favorites dictionary.
                    LoadTreeItems(receivedItemList.Items[0].ParentId.Value, LoadNonFavoritesForFavTreeCallback, (receivedItemList.Offset + receivedItemList.Limit), visualParentDynamic, LOADING_BATCH_SIZE);
                }
            }
        }

        /// <summary>
        /// Appends a container to the list for the node id, creating the list on first use. Before
        /// appending, containers whose DataContext is BindingOperations.DisconnectedSource are
        /// dropped. WPF sets that value on containers that are detached from their data item, for
        /// example after the tree is cleared.
        /// </summary>
        private void UpdateVisualContainerDict(DracoonNode newNode, TreeViewItem newVisualContainer, Dictionary<long, List<TreeViewItem>> visualDictionary)
        {
            List<TreeViewItem> visualItemContainerWithRecentData;
            if (visualDictionary.TryGetValue(newNode.Id, out visualItemContainerWithRecentData))
            {
                // remove disconnected items
                visualItemContainerWithRecentData.RemoveAll(item => item.DataContext == BindingOperations.DisconnectedSource);

                visualItemContainerWithRecentData.Add(newVisualContainer);
            }
            else
            {
                List<TreeViewItem> newVisualItemContainerList = new List<TreeViewItem>() { newVisualContainer };
                visualDictionary.Add(newNode.Id, newVisualItemContainerList);
            }
        }

        /// <summary>
        /// Adds a non-focusable "loading" placeholder when the node may have children, so that the
        /// expander appears and the real children can be fetched on expansion. Returns true when a
        /// placeholder was added. Files and null containers return false.
        /// </summary>
        private bool CheckTreeEntryHasChildrens(TreeViewItem visualParent, DracoonNode mappedNode)
        {
            if (mappedNode.Type == NodeType.File || visualParent == null) return false;

            // Rooms are counted only when their count is present.
            long denseChildrenCount = (long)mappedNode.CountFolders;
            if (mappedNode.CountRooms != null)
            {
                denseChildrenCount += (long)mappedNode.CountRooms;
            }

            if (instanceUsage == UsageType.DLShareOnly)
            {
                try
                {
                    // DLShareOnly also shows files. Example: CountFolders 0, CountRooms null and
                    // CountFiles 3 gives 0 + 3 > 0, so the node gets a placeholder. A null file
                    // count always adds one.
                    if (mappedNode.CountFiles == null || denseChildrenCount + (long)mappedNode.CountFiles > 0)
                    {
                        TreeViewItem dummyStub = new TreeViewItem()
                        {
                            Header = Properties.Strings.UI_NodeTree_LoadingItem,
                            Tag = TREEVIEW_LOADING_CONTAINER_ID
                        };
                        visualParent.Items.Add(dummyStub);
                        CheckIfEntryIsFocusable(dummyStub, null);
                        return true;
                    }
                }
                catch (DracoonAddInException)
                {

                }
            }
            else
            {
                try
                {
                    // Files are not loaded here, so the same node with 0 folders and rooms and 3
                    // files gets no expander. A null file count still adds one.
                    if (denseChildrenCount > 0 || mappedNode.CountFiles == null)
                    {
                        TreeViewItem dummyStub = new TreeViewItem()
                        {
                            Header = Properties.Strings.UI_NodeTree_LoadingItem,
                            Tag = TREEVIEW_LOADING_CONTAINER_ID

                        };
                        visualParent.Items.Add(dummyStub);
                        CheckIfEntryIsFocusable(dummyStub, null);
                        return true;
                    }
                }
                catch (DracoonAddInException)
                {

                }
            }

            return false;
        }

        /// <summary>
        /// Clears the favorites map and tree, then requests favorite rooms and folders. In
        /// DLShareOnly it also sends a files request with limit 1 whose only job is to decide
        /// whether the "favorite files" entry appears. The flag is set right away, before the
        /// callbacks return, so switching tabs does not request again.
        /// </summary>
        private void RefreshFavoritesTree()
        {
            visualFavoriteTreeViewItemDict.Clear();
            TreeView_FavoriteNodes.Items.Clear();
            LoadFavoritesForFavTree(true, false);
            if (instanceUsage == UsageType.DLShareOnly)
            {
                LoadFavoritesForFavTree(false, true, 0, 1);
            }
            favoriteTreeWereFirstLoaded = true;
        }

        /// <summary>
        /// Clears the all-nodes map and tree and requests the root level (parent 0) again.
        /// </summary>
        private void RefreshAllTree()
        {
            visualTreeViewItemDict.Clear();
            TreeView_AllNodes.Items.Clear();
            LoadTreeItems(0, LoadTreeItemsCallback);
        }

        /// <summary>
        /// Decides whether an item can be focused and therefore chosen as the single target. It
        /// only ever sets Focusable to false. A null container marks a placeholder or pseudo entry.
        /// DLShareOnly makes every node item unfocusable because selection there happens through
        /// checkboxes. UsageType.None leaves the item unchanged.
        /// </summary>
        private void CheckIfEntryIsFocusable(TreeViewItem item, NodeSelectionUiContainer container)
        {
            if (item == null) return;
            if (container == null)
            {
                item.Focusable = false;
                return;
            }

            switch (instanceUsage)
            {
                case UsageType.DLShareOnly:
                    item.Focusable = false;
                    break;
                case UsageType.DLShareWithUpload:
                    {
                        // Both download-share and create rights are required here.
                        if (!container.Node.Permissions.ManageDownloadShare || !container.Node.Permissions.Create)
                        {
                            item.Focusable = false;
                        }

                        var forceEnryption = Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().EnforcePassword;
                        // Example: an encrypted room with EnforcePassword value false and
                        // IsChangeAllowed false cannot be focused. If either setting flag is true,
                        // the room stays focusable.
                        if (container.Node.IsEncrypted.Value && !forceEnryption.SettingValue && !forceEnryption.IsChangeAllowed)
                        {
                            item.Focusable = false;
                        }
                    }
                    break;
                case UsageType.MailBodyCrypto:
                    {
                        // Both download-share and create rights are required here.
                        if (!container.Node.Permissions.ManageDownloadShare || !container.Node.Permissions.Create)
                        {
                            item.Focusable = false;
                        }

                        // Only encrypted nodes qualify as targets in this mode.
                        if (!container.Node.IsEncrypted.Value) 
                        {
                            item.Focusable = false;
                        }
                    }
                    break;
                case UsageType.ULOnly:
                    {
                        // Only nodes that allow creating content qualify as targets in this mode.
                        if (!container.Node.Permissions.Create)
                        {
                            item.Focusable = false;
                        }
                    }
                    break;
                case UsageType.ULShare:
                    {
                        // Only nodes that allow managing upload shares qualify as targets in this
                        // mode.
                        if (!container.Node.Permissions.ManageUploadShare)
                        {
                            item.Focusable = false;
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Mirrors a checked state into every known view of one node: containers in both trees, the
        /// realized search row and the search list entry. The model flag is set as well as the
        /// visual checkbox, so that containers generated later also show the state. If setting
        /// IsChecked raises the checkbox handlers again, the ContainsKey checks in those handlers
        /// and in AddRemoveCheckedTreeItem keep the node from being added twice.
        /// </summary>
        private void UpdateTreeViewItemCheckedState(long nodeItemId, bool statusChecked)
        {
            // update visual tree
            List<TreeViewItem> idItemContainerWithRecentData;
            if (visualTreeViewItemDict.TryGetValue(nodeItemId, out idItemContainerWithRecentData))
            {
                foreach (TreeViewItem item in idItemContainerWithRecentData)
                {
                    try
                    {
                        ((NodeSelectionUiContainer)item.DataContext).WasPreviouslyChecked = statusChecked;

                        CheckBox checkBox = FindVisualChild<CheckBox>(item);
                        if (checkBox != null)
                        {
                            checkBox.IsChecked = statusChecked;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            List<TreeViewItem> idFavoriteItemContainerWithRecentData;
            if (visualFavoriteTreeViewItemDict.TryGetValue(nodeItemId, out idFavoriteItemContainerWithRecentData))
            {
                foreach (TreeViewItem item in idFavoriteItemContainerWithRecentData)
                {
                    try
                    {
                        ((NodeSelectionUiContainer)item.DataContext).WasPreviouslyChecked = statusChecked;

                        CheckBox checkBox = FindVisualChild<CheckBox>(item);
                        if (checkBox != null)
                        {
                            checkBox.IsChecked = statusChecked;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            // update searched entries
            DataGridRow row;
            if (visualSearchedItemDict.TryGetValue(nodeItemId, out row))
            {
                try
                {
                    CheckBox checkBox = FindVisualChild<CheckBox>(row);
                    if (checkBox != null)
                    {
                        checkBox.IsChecked = statusChecked;
                    }
                }
                catch (Exception)
                {
                }
            }

            // Only the first search entry with this id is updated.
            foreach (NodeSelectionUiContainer item in searchNodeCurrentList)
            {
                if (item.Node.Id == nodeItemId)
                {
                    item.WasPreviouslyChecked = statusChecked;
                    break;
                }
            }
        }

        /// <summary>
        /// In DLShareOnly, when a room or folder gets checked, opens a hint tooltip on the panel
        /// that tells about share creation for that type; files get none. The hint opens only when
        /// the panel's name matches the tab that is currently selected and the panel has no tooltip
        /// yet.
        /// </summary>
        private void ShowRoomFolderShareInfoToolTipIfNecessary(StackPanel itemRootPanel)
        {
            if (itemRootPanel != null)
            {
                if ((itemRootPanel.Name == "StackPanel_TreeViewNodeContainer" && (TabItem_AllNodes.IsSelected || TabItem_FavoriteNodes.IsSelected)) || (itemRootPanel.Name == "Grid_SearchNodeContainer" && TabItem_SearchNodes.IsSelected))
                {
                    if (instanceUsage == UsageType.DLShareOnly && itemRootPanel.ToolTip == null)
                    {
                        ToolTip roomFolderShareRootRequiredInfo = null;

                        if (((NodeSelectionUiContainer)itemRootPanel.DataContext).Node.Type == NodeType.Room)
                        {
                            roomFolderShareRootRequiredInfo = new ToolTip()
                            {
                                Content = Properties.Strings.UI_NodeTree_ToolTip_CreationOfRoomDLShare
                            };
                        }
                        else if (((NodeSelectionUiContainer)itemRootPanel.DataContext).Node.Type == NodeType.Folder)
                        {
                            roomFolderShareRootRequiredInfo = new ToolTip()
                            {
                                Content = Properties.Strings.UI_NodeTree_ToolTip_CreationOfFolderDLShare
                            };
                        }

                        if (roomFolderShareRootRequiredInfo != null)
                        {
                            itemRootPanel.ToolTip = roomFolderShareRootRequiredInfo;
                            roomFolderShareRootRequiredInfo.IsOpen = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Closes the hint and clears it from the panel, so that
        /// ShowRoomFolderShareInfoToolTipIfNecessary can show it again on the next check.
        /// </summary>
        private void HideRoomFolderShareInfoToolTipIfNecessary(StackPanel itemRootPanel)
        {
            if (itemRootPanel != null)
            {
                if (instanceUsage == UsageType.DLShareOnly)
                {
                    ToolTip roomFolderShareTooltip = itemRootPanel.ToolTip as ToolTip;
                    if (roomFolderShareTooltip != null)
                    {
                        roomFolderShareTooltip.IsOpen = false;
                        itemRootPanel.ToolTip = null;
                    }
                }
            }
        }

        /// <summary>
        /// Adds a node to, or removes it from, both the checked dictionary and the entries list,
        /// then refreshes the target display. Adding an id that is already present, or removing an
        /// unknown id, changes nothing. The entry shows the file's shell icon for files, the room
        /// icon for rooms and the folder icon otherwise, with the path ParentPath + Name.
        /// </summary>
        internal void AddRemoveCheckedTreeItem(DracoonNode node, bool add)
        {
            if (add)
            {
                if (!selectedDracoonNodesForSharing.ContainsKey(node.Id))
                {
                    ImageSource icon = imageFolder;
                    if (node.Type == NodeType.File)
                    {
                        icon = ImageHandler.ConvertBitmapToBitmapImage(ImageHandler.GetIconForFile(node.Name, ImageHandler.ShellIconSize.SmallIcon));
                    }
                    else if (node.Type == NodeType.Room)
                    {
                        icon = imageRoom;
                    }
                    ShareInfoContainer share = new ShareInfoContainer(node.Name, node.ParentPath + node.Name, icon, true) { NodeInformation = node };
                    dataGridObservableCollection.Add(share);
                    selectedDracoonNodesForSharing.Add(node.Id, share);
                }
            }
            else if (selectedDracoonNodesForSharing.TryGetValue(node.Id, out ShareInfoContainer share))
            {
                dataGridObservableCollection.Remove(share);
                selectedDracoonNodesForSharing.Remove(node.Id);
            }
            // In DLShareOnly this toggles between the entries grid and the "nothing selected"
            // text.
            SetUploadTargetPath();
        }

        /// <summary>
        /// Clears IsSelected on every registered container of the node in both trees. It is called
        /// when a context menu closes in DLShareOnly and when the user switches tabs.
        /// </summary>
        private void DeselectContextMenuOpenedItem(NodeSelectionUiContainer selectedItem)
        {
            if (visualTreeViewItemDict.TryGetValue(selectedItem.Node.Id, out List<TreeViewItem> idItemContainerWithRecentData))
            {
                foreach (TreeViewItem item in idItemContainerWithRecentData)
                {
                    item.IsSelected = false;
                }
            }

            if (visualFavoriteTreeViewItemDict.TryGetValue(selectedItem.Node.Id, out List<TreeViewItem> idRootItemContainerWithRecentData))
            {
                foreach (TreeViewItem item in idRootItemContainerWithRecentData)
                {
                    item.IsSelected = false;
                }
            }
        }

        /// <summary>
        /// Focuses the tree item under a right click. Focusing a TreeViewItem selects it, so the
        /// context menu and the create-folder action act on the clicked node. The clicked element
        /// is either inside the header's ContentPresenter or templated directly by the
        /// TreeViewItem. dynamic reads TemplatedParent from whatever element was hit. Pseudo
        /// entries (Type null) and DLShareOnly are skipped, and unfocusable items do not take
        /// focus.
        /// </summary>
        private void CheckRightMouseButtonClicked(MouseButtonEventArgs e)
        {
            if (e.OriginalSource.GetType().IsSubclassOf(typeof(FrameworkElement)))
            {
                dynamic item = e.OriginalSource;
                if (item.TemplatedParent is ContentPresenter)
                {
                    if ((item.TemplatedParent as ContentPresenter).TemplatedParent is TreeViewItem)
                    {
                        TreeViewItem tvItemClicked = (item.TemplatedParent as ContentPresenter).TemplatedParent as TreeViewItem;
                        if (tvItemClicked != null)
                        {
                            NodeSelectionUiContainer container = tvItemClicked.DataContext as NodeSelectionUiContainer;
                            if (container != null && container.Node.Type.HasValue)
                            {
                                if (instanceUsage != UsageType.DLShareOnly)
                                    tvItemClicked.Focus();
                            }
                        }
                    }
                }
                else if (item.TemplatedParent is TreeViewItem)
                {
                    TreeViewItem tvItemClicked = item.TemplatedParent as TreeViewItem;
                    NodeSelectionUiContainer container = tvItemClicked.DataContext as NodeSelectionUiContainer;
                    if (container != null && container.Node.Type.HasValue)
                    {
                        if (instanceUsage != UsageType.DLShareOnly)
                            tvItemClicked.Focus();
                    }
                }
            }
        }

        /// <summary>
        /// Returns the index of the loading placeholder, or -1. Only lists of one or two items are
        /// checked, and only their last item. Examples: [placeholder] gives 0; [new-folder edit
        /// item, placeholder] gives 1; three or more items give -1.
        /// </summary>
        private int SelectLoadingPlaceholderIndex(ItemCollection parentItemList)
        {
            int parentItemsCount = parentItemList.Count;
            if (parentItemsCount == 1 || parentItemsCount == 2)
            {
                TreeViewItem item = parentItemList[parentItemsCount - 1] as TreeViewItem;
                if (item != null)
                {
                    var tag = item.Tag;
                    if (tag is int)
                    {
                        var enumVal = (int)tag;
                        if (enumVal == TREEVIEW_LOADING_CONTAINER_ID)
                        {
                            return parentItemsCount - 1;
                        }
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Ensures the "favorite files" pseudo entry is at index 0 of the favorites tree. It
        /// returns the new container when it had to create the entry and null when the entry
        /// already existed. The entry is recognised by Id -1. Its null Type makes the expand
        /// handler load favorite files and makes the right-click handler skip it. All of its
        /// permissions are false, so it cannot take a context menu or act as a target.
        /// </summary>
        private TreeViewItem CheckFavoriteFilesEntryRequired()
        {
            if (TreeView_FavoriteNodes.Items.IsEmpty || (!TreeView_FavoriteNodes.Items.IsEmpty && ((NodeSelectionUiContainer)TreeView_FavoriteNodes.Items[0]).Node.Id != -1))
            {
                DracoonNode favFilesObject = new DracoonNode()
                {
                    Id = -1,
                    IsEncrypted = false,
                    ParentPath = "/",
                    Type = null,
                    Name = Properties.Strings.UI_NodeTree_Item_FavoriteFiles,
                    Permissions = new DracoonPermissions()
                    {
                        Create = false,
                        ManageDownloadShare = false,
                        ManageUploadShare = false,
                        Read = false
                    }
                };
                NodeSelectionUiContainer uiContainer = new NodeSelectionUiContainer() { Node = favFilesObject, Usage = instanceUsage, WasPreviouslyChecked = false };
                TreeView_FavoriteNodes.Items.Insert(0, uiContainer);

                // The container is read right after the insert; the code relies on it having been
                // generated at once.
                TreeViewItem insertedItemContainer = (TreeViewItem)TreeView_FavoriteNodes.ItemContainerGenerator.ContainerFromIndex(0);

                //Add dummy item into container for loading animation
                TreeViewItem dummyStub = new TreeViewItem()
                {
                    Header = Properties.Strings.UI_NodeTree_LoadingItem,
                    Tag = TREEVIEW_LOADING_CONTAINER_ID
                };
                // The placeholder gives the entry an expander; expanding it triggers the files
                // request.
                insertedItemContainer.Items.Add(dummyStub);
                CheckIfEntryIsFocusable(insertedItemContainer, null);
                CheckIfEntryIsFocusable(dummyStub, null);

                // Registered under id -1 so that it can be deselected like any other favorites
                // item.
                UpdateVisualContainerDict(favFilesObject, insertedItemContainer, visualFavoriteTreeViewItemDict);

                return insertedItemContainer;
            }
            return null;
        }

        /// <summary>
        /// With an inline new-folder edit open, Cancel and Escape only discard that edit. LostFocus
        /// is detached first, so that removing the edit box does not create the folder. The edit
        /// item is at index 0 of its parent, where the create actions inserted it. Otherwise the
        /// dialog closes with DialogResult false.
        /// </summary>
        private void HandleCloseWindowRequest()
        {
            if (newFolderCreationEditBox != null)
            {
                newFolderCreationEditBox.LostFocus -= new RoutedEventHandler(TextBox_TreeViewNewFolderContainer_LostFocus);
                TreeViewItem parentTreeViewItem = newFolderCreationTreeItem.Parent as TreeViewItem;
                parentTreeViewItem.Items.RemoveAt(0);

                newFolderCreationEditBox = null;
                newFolderCreationTreeItem = null;
            }
            else
            {
                try
                {
                    // Setting DialogResult throws when the window was not shown as a dialog, so
                    // Close is used in that case.
                    this.DialogResult = false;
                }
                catch (Exception e)
                {
                    this.Close();
                }
            }
        }

        /// <summary>
        /// Shows the grid of checked entries when anything is checked, and otherwise a "nothing
        /// selected" text in a panel of fixed height 80.
        /// </summary>
        private void SwitchSelectionVisibility()
        {
            if (selectedDracoonNodesForSharing.Count > 0)
            {
                DataGrid_Entries.Visibility = Visibility.Visible;
                StackPanel_Selected.Visibility = Visibility.Collapsed;
            }
            else
            {
                TextBlock_Selected.Text = Properties.Strings.UI_Settings_DLShareOnly_TextBlock_NothingSelected;
                DataGrid_Entries.Visibility = Visibility.Collapsed;
                StackPanel_Selected.Visibility = Visibility.Visible;
                StackPanel_Selected.Height = 80;
            }
        }

        /// <summary>
        /// sets the upload target path into the corresponding textblock/object		
        /// </summary>
        private void SetUploadTargetPath()
        {
            // DLShareOnly shows the list of checked entries instead of a single target path.
            if (instanceUsage == UsageType.DLShareOnly)
            {
                SwitchSelectionVisibility();
                return;
            }

            // Error highlights from an earlier failed OK are cleared whenever the target changes.
            if (Border_UploadTarget != null)
                Border_UploadTarget.BorderBrush = Brushes.Transparent;
            if (TextBlock_Selected_Error != null)
            {
                TextBlock_Selected_Error.Visibility = Visibility.Hidden;
            }

            if (selectedNode != null)
            {
                // The path is fitted into the text block by UiUtil.FitNodePathIntoControl.
                UiUtil.FitNodePathIntoControl(selectedNode.ParentPath + selectedNode.Name, TextBlock_Selected);
            }
            else
            {
                // Without a chosen node, the target stored in the settings for this mode is shown.
                // A stored id of -1 falls through to the "undefined" text.
                if (instanceUsage == UsageType.DLShareWithUpload && Globals.ThisAddIn.RegistrySettings.GetDLShareSettings().CurrentUploadTargetId.SettingValue != -1)
                {
                    UiUtil.FitNodePathIntoControl(Globals.ThisAddIn.RegistrySettings.GetDLShareSettings().CurrentUploadTargetPath.SettingValue, TextBlock_Selected);
                }
                else if (instanceUsage == UsageType.ULOnly && Globals.ThisAddIn.RegistrySettings.GetULSettings().CurrentUploadTargetId.SettingValue != -1)
                {
                    UiUtil.FitNodePathIntoControl(Globals.ThisAddIn.RegistrySettings.GetULSettings().CurrentUploadTargetPath.SettingValue, TextBlock_Selected);
                }
                else if (instanceUsage == UsageType.ULShare && Globals.ThisAddIn.RegistrySettings.GetULShareSettings().CurrentUploadTargetId.SettingValue != -1)
                {
                    UiUtil.FitNodePathIntoControl(Globals.ThisAddIn.RegistrySettings.GetULShareSettings().CurrentUploadTargetPath.SettingValue, TextBlock_Selected);
                }
                else if (instanceUsage == UsageType.MailBodyCrypto && Globals.ThisAddIn.RegistrySettings.GetEmailBodyCryptoSettings().UploadTargetId.SettingValue != -1)
                {
                    UiUtil.FitNodePathIntoControl(Globals.ThisAddIn.RegistrySettings.GetEmailBodyCryptoSettings().UploadTargetPath.SettingValue, TextBlock_Selected);
                }
                else
                {
                    TextBlock_Selected.Text = Properties.Strings.UI_UploadTarget_Undefined;
                }
            }
        }

        /// <summary>
        /// Starts a new search. It switches to the search tab, clears the results and the row map,
        /// and requests the first page for the text wrapped in wildcards. Example: "report" becomes
        /// "*report*". Modes other than DLShareOnly limit the results to folders and rooms.
        /// </summary>
        private void LoadSearchNode(string searchString)
        {
            Cursor = Cursors.Wait;
            lastSearchedText = searchString;

            TabItem_SearchNodes.IsSelected = true;
            searchNodeCurrentList.Clear();
            visualSearchedItemDict.Clear();
            if (instanceUsage != UsageType.DLShareOnly)
            {
                SearchNodesFilter filter = new SearchNodesFilter();
                filter.AddNodeTypeFilter(SearchNodesFilter.Type.EqualTo(NodeType.Folder).Or().EqualTo(NodeType.Room).Build());

                Globals.ThisAddIn.Api.SearchNodes("SearchNode", 0, 0, LOADING_BATCH_SIZE, "*" + searchString + "*", filter, callback: LoadSearchNodesCallback);
            }
            else
            {
                Globals.ThisAddIn.Api.SearchNodes("SearchNode", 0, 0, LOADING_BATCH_SIZE, "*" + searchString + "*", null, callback: LoadSearchNodesCallback);
            }
        }

        //------------------------------
        // Event handler
        //------------------------------	
        #region eventHandlers

        private void Button_OK_Clicked(object sender, EventArgs e)
        {
            // Special case: Still something in edit mode
            if (newFolderCreationEditBox != null)
            {
                // Moving focus to OK takes it from the edit box, and its LostFocus handler creates
                // the folder. The dialog stays open, so a second click is needed to confirm.
                Button_OK.Focus();
            }
            else
            {
                // Validation runs only for a chosen node. With selectedNode null the dialog
                // accepts and the stored target applies. The checks run in order, and the first
                // failure shows its error and returns. Example: ULShare on a node without
                // ManageUploadShare is rejected at the second check.
                if (selectedNode != null)
                {
                    if (!selectedNode.Permissions.Create)
                    {
                        if (instanceUsage == UsageType.DLShareWithUpload || instanceUsage == UsageType.ULOnly || instanceUsage == UsageType.MailBodyCrypto)
                        {
                            UiUtil.SetErrorInfo(TextBlock_Selected_Error, Border_UploadTarget, false, Properties.Strings.ApiError_4101_short);
                            return;
                        }
                    }
                    if (!selectedNode.Permissions.ManageUploadShare && instanceUsage == UsageType.ULShare)
                    {
                        UiUtil.SetErrorInfo(TextBlock_Selected_Error, Border_UploadTarget, false, Properties.Strings.ApiError_4101_short);
                        return;
                    }
                    if (!selectedNode.Permissions.ManageDownloadShare)
                    {
                        if (instanceUsage == UsageType.DLShareOnly || instanceUsage == UsageType.DLShareWithUpload || instanceUsage == UsageType.MailBodyCrypto)
                        {
                            UiUtil.SetErrorInfo(TextBlock_Selected_Error, Border_UploadTarget, false, Properties.Strings.ApiError_4101_short);
                            return;
                        }
                    }
                    // MailBodyCrypto also needs an encrypted target.
                    if (!selectedNode.IsEncrypted.Value && instanceUsage == UsageType.MailBodyCrypto)
                    {
                        UiUtil.SetErrorInfo(TextBlock_Selected_Error, Border_UploadTarget, false, Properties.Strings.AddInError_UndefinedUploadTarget_MailBodyCrypto);
                        return;
                    }
                }

                try
                {
                    // Setting DialogResult throws when the window was not shown as a dialog, so
                    // Close is used in that case.
                    this.DialogResult = true;
                }
                catch (Exception exp)
                {
                    this.Close();
                }
            }
        }

        private void Button_Cancel_Clicked(object sender, EventArgs e)
        {
            // Cancel also first discards an open new-folder edit.
            HandleCloseWindowRequest();
        }

        /// <summary>
        /// Inserts an inline new-folder editor as the first child of the node selected in the
        /// visible tree. This happens only when the node has exactly one registered container, so
        /// it is clear which item receives it. The Tag carries the parent id for
        /// FinalizeNewFolderCreation. Expanding a collapsed parent triggers the lazy load; until
        /// that load runs, the placeholder sits at index 1, which SelectLoadingPlaceholderIndex
        /// still finds.
        /// </summary>
        private void Button_CreateFolder_Clicked(object sender, EventArgs e)
        {
            if (TabItem_AllNodes.IsSelected)
            {
                NodeSelectionUiContainer selectedItem = TreeView_AllNodes.SelectedItem as NodeSelectionUiContainer;

                if (selectedItem != null && visualTreeViewItemDict.TryGetValue(selectedItem.Node.Id, out List<TreeViewItem> itemContainer) && itemContainer.Count == 1)
                {
                    TreeViewItem newItem = new TreeViewItem
                    {
                        HeaderTemplate = this.Resources["TreeViewNewFolderContainer"] as DataTemplate,
                        Tag = selectedItem.Node.Id
                    };
                    itemContainer[0].Items.Insert(0, newItem);
                    if (!itemContainer[0].IsExpanded)
                    {
                        itemContainer[0].ExpandSubtree();
                    }
                }
            }
            else if (TabItem_FavoriteNodes.IsSelected)
            {
                NodeSelectionUiContainer selectedItem = TreeView_FavoriteNodes.SelectedItem as NodeSelectionUiContainer;

                if (selectedItem != null && visualFavoriteTreeViewItemDict.TryGetValue(selectedItem.Node.Id, out List<TreeViewItem> itemContainer) && itemContainer.Count == 1)
                {
                    TreeViewItem newItem = new TreeViewItem
                    {
                        HeaderTemplate = this.Resources["TreeViewNewFolderContainer"] as DataTemplate,
                        Tag = selectedItem.Node.Id
                    };
                    itemContainer[0].Items.Insert(0, newItem);
                    if (!itemContainer[0].IsExpanded)
                    {
                        itemContainer[0].ExpandSubtree();
                    }
                }
            }
        }

        /// <summary>
        /// Unchecks every view of the node first, then drops it from the selection and the entries
        /// list.
        /// </summary>
        private void Button_RemoveEntry_Clicked(object sender, EventArgs e)
        {
            Button button = sender as Button;
            if (button != null)
            {
                ShareInfoContainer item = button.DataContext as ShareInfoContainer;
                if (item != null)
                {
                    UpdateTreeViewItemCheckedState(item.NodeInformation.Id, false);
                    AddRemoveCheckedTreeItem(item.NodeInformation, false);
                }
            }
        }

        private void Button_SearchNode_Search_Clicked(object sender, EventArgs e)
        {
            string searchText = TextBox_SearchNode.Text;
            // Blank input does not start a search.
            if (string.IsNullOrWhiteSpace(searchText))
            {
                return;
            }
            LoadSearchNode(searchText);
        }

        /// <summary>
        /// Context-menu version of the create-folder button for the all-nodes tree, with the same
        /// single-container rule.
        /// </summary>
        private void MenuItem_TreeViewAllNodesCreateFolder_Clicked(object sender, EventArgs e)
        {
            NodeSelectionUiContainer selectedItem = TreeView_AllNodes.SelectedItem as NodeSelectionUiContainer;

            if (selectedItem != null && visualTreeViewItemDict.TryGetValue(selectedItem.Node.Id, out List<TreeViewItem> itemContainer) && itemContainer.Count == 1)
            {
                TreeViewItem newItem = new TreeViewItem
                {
                    HeaderTemplate = this.Resources["TreeViewNewFolderContainer"] as DataTemplate,
                    Tag = selectedItem.Node.Id
                };
                itemContainer[0].Items.Insert(0, newItem);
                if (!itemContainer[0].IsExpanded)
                {
                    itemContainer[0].ExpandSubtree();
                }
            }
        }

        /// <summary>
        /// Context-menu version of the create-folder button for the favorites tree, with the same
        /// single-container rule.
        /// </summary>
        private void MenuItem_TreeViewFavoriteNodesCreateFolder_Clicked(object sender, EventArgs e)
        {
            NodeSelectionUiContainer selectedItem = TreeView_FavoriteNodes.SelectedItem as NodeSelectionUiContainer;

            if (selectedItem != null && visualFavoriteTreeViewItemDict.TryGetValue(selectedItem.Node.Id, out List<TreeViewItem> itemContainer) && itemContainer.Count == 1)
            {
                TreeViewItem newItem = new TreeViewItem
                {
                    HeaderTemplate = this.Resources["TreeViewNewFolderContainer"] as DataTemplate,
                    Tag = selectedItem.Node.Id
                };
                itemContainer[0].Items.Insert(0, newItem);
                if (!itemContainer[0].IsExpanded)
                {
                    itemContainer[0].ExpandSubtree();
                }
            }
        }

        /// <summary>
        /// Suppresses the context menu (Handled = true) unless the click hit a tree item whose node
        /// grants Create, and always in DLShareOnly. The clicked item is found through the same two
        /// template shapes used by CheckRightMouseButtonClicked.
        /// </summary>
        private void TreeView_AllNodes_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {

            if (e.OriginalSource.GetType().IsSubclassOf(typeof(FrameworkElement)))
            {
                dynamic item = e.OriginalSource;
                TreeViewItem tvItemClicked = null;

                if (item.TemplatedParent is ContentPresenter)
                {
                    if ((item.TemplatedParent as ContentPresenter).TemplatedParent is TreeViewItem)
                    {
                        tvItemClicked = (item.TemplatedParent as ContentPresenter).TemplatedParent as TreeViewItem;
                    }
                }
                else if (item.TemplatedParent is TreeViewItem)
                {
                    tvItemClicked = item.TemplatedParent as TreeViewItem;
                }

                if (tvItemClicked != null)
                {
                    if (!((NodeSelectionUiContainer)tvItemClicked.DataContext).Node.Permissions.Create || instanceUsage == UsageType.DLShareOnly)
                    {
                        e.Handled = true;
                    }
                }
                else e.Handled = true;
            }
            else e.Handled = true;
        }

        /// <summary>
        /// In DLShareOnly, the node selected in this tree is deselected again when the menu closes.
        /// </summary>
        private void TreeView_AllNodes_ContextMenuClosing(object sender, ContextMenuEventArgs e)
        {
            if (instanceUsage == UsageType.DLShareOnly)
            {
                NodeSelectionUiContainer selectedItem = TreeView_AllNodes.SelectedItem as NodeSelectionUiContainer;
                if (selectedItem != null)
                {
                    DeselectContextMenuOpenedItem(selectedItem);
                }
            }
        }

        /// <summary>
        /// Same rules as the all-nodes tree: the menu opens only on an item whose node grants
        /// Create, and never in DLShareOnly.
        /// </summary>
        private void TreeView_FavoriteNodes_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            if (e.OriginalSource.GetType().IsSubclassOf(typeof(FrameworkElement)))
            {
                dynamic item = e.OriginalSource;
                TreeViewItem tvItemClicked = null;

                if (item.TemplatedParent is ContentPresenter)
                {
                    if ((item.TemplatedParent as ContentPresenter).TemplatedParent is TreeViewItem)
                    {
                        tvItemClicked = (item.TemplatedParent as ContentPresenter).TemplatedParent as TreeViewItem;
                    }
                }
                else if (item.TemplatedParent is TreeViewItem)
                {
                    tvItemClicked = item.TemplatedParent as TreeViewItem;
                }

                if (tvItemClicked != null)
                {
                    if (!((NodeSelectionUiContainer)tvItemClicked.DataContext).Node.Permissions.Create || instanceUsage == UsageType.DLShareOnly)
                    {
                        e.Handled = true;
                    }
                }
                else e.Handled = true;
            }
            else e.Handled = true;
        }

        /// <summary>
        /// In DLShareOnly, the node selected in this tree is deselected again when the menu closes.
        /// </summary>
        private void TreeView_FavoriteNodes_ContextMenuClosing(object sender, ContextMenuEventArgs e)
        {
            if (instanceUsage == UsageType.DLShareOnly)
            {
                NodeSelectionUiContainer selectedItem = TreeView_FavoriteNodes.SelectedItem as NodeSelectionUiContainer;
                if (selectedItem != null)
                {
                    DeselectContextMenuOpenedItem(selectedItem);
                }
            }
        }

        /// <summary>
        /// NewValue is the data item, so placeholders, which are TreeViewItems, give null and are
        /// ignored. The create-folder button is shown only for non-file nodes with Create. Outside
        /// DLShareOnly the selection also becomes the target.
        /// </summary>
        private void TreeView_AllNodes_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            NodeSelectionUiContainer selectedItem = e.NewValue as NodeSelectionUiContainer;
            if (selectedItem != null)
            {
                if (selectedItem.Node.Type != NodeType.File && selectedItem.Node.Permissions.Create)
                {
                    Button_Create_Folder.Visibility = Visibility.Visible;
                }
                else
                {
                    Button_Create_Folder.Visibility = Visibility.Collapsed;
                }
            }

            if (instanceUsage != UsageType.DLShareOnly)
            {
                NodeSelectionUiContainer selectedUploadingTarget = e.NewValue as NodeSelectionUiContainer;
                if (selectedUploadingTarget != null)
                {
                    selectedNode = selectedUploadingTarget.Node;
                    SetUploadTargetPath();
                }
            }
        }

        /// <summary>
        /// Same as the all-nodes handler, applied to the favorites tree.
        /// </summary>
        private void TreeView_FavoriteNodes_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            NodeSelectionUiContainer selectedItem = e.NewValue as NodeSelectionUiContainer;
            if (selectedItem != null)
            {
                if (selectedItem.Node.Type != NodeType.File && selectedItem.Node.Permissions.Create)
                {
                    Button_Create_Folder.Visibility = Visibility.Visible;
                }
                else
                {
                    Button_Create_Folder.Visibility = Visibility.Collapsed;
                }
            }

            if (instanceUsage != UsageType.DLShareOnly)
            {
                NodeSelectionUiContainer selectedUploadingTarget = e.NewValue as NodeSelectionUiContainer;
                if (selectedUploadingTarget != null)
                {
                    selectedNode = selectedUploadingTarget.Node;
                    SetUploadTargetPath();
                }
            }
        }

        private void TreeView_AllNodes_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            CheckRightMouseButtonClicked(e);
        }

        private void TreeView_FavoriteNodes_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            CheckRightMouseButtonClicked(e);
        }

        private void TreeView_AllNodes_OnItemExpanded(object sender, RoutedEventArgs e)
        {
            // Necessary because of bubbeling
            TreeViewItem item = e.OriginalSource as TreeViewItem;
            // Data-bound items have their NodeSelectionUiContainer as Header, while placeholders
            // have a string. Loading starts only when the placeholder is still present, so
            // expanding again does not request again.
            NodeSelectionUiContainer treeNode = item.Header as NodeSelectionUiContainer;

            if (treeNode != null && SelectLoadingPlaceholderIndex(item.Items) != -1)
            {
                var toggleButton = FindVisualChild<ToggleButton>(item);
                if (toggleButton != null)
                {
                    // Mouse capture on the expander toggle is released before the request starts.
                    toggleButton.ReleaseMouseCapture();
                }

                LoadTreeItems(treeNode.Node.Id, LoadTreeItemsCallback, 0, item);
            }
        }

        private void TreeView_FavoriteNodes_OnItemExpanded(object sender, RoutedEventArgs e)
        {
            // Necessary because of bubbeling
            TreeViewItem item = e.OriginalSource as TreeViewItem;
            // Data-bound items have their NodeSelectionUiContainer as Header. Loading starts only
            // when the placeholder is still present, so expanding again does not request again.
            NodeSelectionUiContainer treeItem = item.Header as NodeSelectionUiContainer;

            if (treeItem != null && SelectLoadingPlaceholderIndex(item.Items) != -1)
            {
                var toggleButton = FindVisualChild<ToggleButton>(item);
                if (toggleButton != null)
                {
                    toggleButton.ReleaseMouseCapture();
                }

                // Real nodes load their children. The pseudo entry, which has a null Type, loads
                // favorite files from offset 0 instead.
                if (treeItem.Node.Type != null)
                {
                    LoadTreeItems(treeItem.Node.Id, LoadNonFavoritesForFavTreeCallback, 0, item);
                }
                else
                {
                    LoadFavoritesForFavTree(false, true, 0);
                }
            }
        }

        /// <summary>
        /// The checkbox lives in the header template, so its TemplatedParent is the
        /// ContentPresenter whose Content is the data item. Checking an unselected node mirrors the
        /// state and adds the node. Unchecking mirrors, removes it and hides the hint. A checked
        /// node that is already selected, as happens during mirroring, only refreshes the
        /// visibility.
        /// </summary>
        private void CheckBox_TreeViewNodeContainer_CheckedChanged(object sender, RoutedEventArgs e)
        {
            CheckBox checkBox = sender as CheckBox;
            if (checkBox != null)
            {
                dynamic checkBoxParent = checkBox.TemplatedParent;
                ContentPresenter presenter = checkBoxParent as ContentPresenter;

                NodeSelectionUiContainer item = presenter.Content as NodeSelectionUiContainer;
                if (item != null)
                {
                    if ((bool)checkBox.IsChecked && !selectedDracoonNodesForSharing.ContainsKey(item.Node.Id))
                    {
                        UpdateTreeViewItemCheckedState(item.Node.Id, true);
                        AddRemoveCheckedTreeItem(item.Node, true);

                        TreeViewItem tvItem = presenter.TemplatedParent as TreeViewItem;
                        if (tvItem != null)
                        {
                            // The hint is shown when the item's Tag is "favoriteView" with the
                            // favorites tab selected, or when the Tag is null with the all-nodes
                            // tab selected.
                            if ((tvItem.Tag as string) == "favoriteView" && TabItem_FavoriteNodes.IsSelected || (tvItem.Tag == null && TabItem_AllNodes.IsSelected))
                                ShowRoomFolderShareInfoToolTipIfNecessary(FindVisualChild<StackPanel>(presenter));
                        }
                    }
                    else if (!(bool)checkBox.IsChecked)
                    {
                        UpdateTreeViewItemCheckedState(item.Node.Id, false);
                        AddRemoveCheckedTreeItem(item.Node, false);

                        HideRoomFolderShareInfoToolTipIfNecessary(FindVisualChild<StackPanel>(presenter));
                    }

                    SwitchSelectionVisibility();
                }
            }
        }

        private void StackPanel_TreeViewNodeContainer_MouseLeave(object sender, MouseEventArgs e)
        {
            StackPanel itemRootPanel = sender as StackPanel;
            if (itemRootPanel != null)
            {
                HideRoomFolderShareInfoToolTipIfNecessary(itemRootPanel);
            }
        }

        private void TextBox_TreeViewNewFolderContainer_LostFocus(object sender, RoutedEventArgs e)
        {
            // The wait cursor covers the synchronous folder creation.
            Cursor = Cursors.Wait;
            FinalizeNewFolderCreation(sender);
            Cursor = Cursors.Arrow;
        }

        private void TextBox_TreeViewNewFolderContainer_KeyUp(object sender, KeyEventArgs e)
        {
            // Enter also creates the folder. After a success the edit state is cleared, so the
            // LostFocus that follows does nothing.
            if (e.Key == Key.Return)
            {
                FinalizeNewFolderCreation(sender);
            }
        }

        /// <summary>
        /// Creates the folder on the server synchronously, using the parent id from the editor
        /// item's Tag and the typed name. The editor at index 0 is then replaced with the new node,
        /// and the node is registered. It is also inserted at index 0 under each expanded container
        /// of the same parent in the other tree, sharing the same data object. On an API error a
        /// message is shown and the edit state is kept, so the user can correct the name.
        /// </summary>
        private void FinalizeNewFolderCreation(object sender)
        {
            TextBox editBox = sender as TextBox;

            if (editBox != null)
            {
                ContentPresenter presenter = editBox.TemplatedParent as ContentPresenter;
                if (presenter != null)
                {
                    TreeViewItem addedTreeViewItem = presenter.TemplatedParent as TreeViewItem;
                    // Without an open edit state there is nothing to finalize.
                    if (addedTreeViewItem != null && newFolderCreationEditBox != null)
                    {
                        try
                        {
                            var sdkResult = Globals.ThisAddIn.Api.CreateFolder("createFolder", new CreateFolderRequest((long)addedTreeViewItem.Tag, editBox.Text, null), null);
                            DracoonNode newFolderItem = DracoonNodeMapper.FromDracoonSdkNode(sdkResult);
                            NodeSelectionUiContainer uiContainer = new NodeSelectionUiContainer() { Node = newFolderItem, Usage = instanceUsage, WasPreviouslyChecked = false };

                            TreeViewItem addedTreeViewItemParent = addedTreeViewItem.Parent as TreeViewItem;
                            // The editor was inserted at index 0, so that slot is replaced.
                            addedTreeViewItemParent.Items.RemoveAt(0);
                            addedTreeViewItemParent.Items.Insert(0, uiContainer);
                            TreeViewItem newTreeViewItem = addedTreeViewItemParent.ItemContainerGenerator.ContainerFromItem(uiContainer) as TreeViewItem;

                            if (TabItem_AllNodes.IsSelected)
                            {
                                UpdateVisualContainerDict(newFolderItem, newTreeViewItem, visualTreeViewItemDict);
                                // The all-nodes tab is active, so the favorites tree is the other
                                // tree to update.
                                if (visualFavoriteTreeViewItemDict.TryGetValue((long)newFolderItem.ParentId, out List<TreeViewItem> visualItemContainerWithRecentData1))
                                {
                                    foreach (TreeViewItem visualItem in visualItemContainerWithRecentData1)
                                    {
                                        if (visualItem.IsExpanded)
                                        {
                                            visualItem.Items.Insert(0, uiContainer);
                                            TreeViewItem newTreeViewFavoriteItem = visualItem.ItemContainerGenerator.ContainerFromIndex(0) as TreeViewItem;
                                            UpdateVisualContainerDict(newFolderItem, newTreeViewFavoriteItem, visualFavoriteTreeViewItemDict);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // The favorites tab is active, so the all-nodes tree is the other
                                // tree to update.
                                UpdateVisualContainerDict(newFolderItem, newTreeViewItem, visualFavoriteTreeViewItemDict);
                                if (visualTreeViewItemDict.TryGetValue((long)newFolderItem.ParentId, out List<TreeViewItem> visualItemContainerWithRecentData))
                                {
                                    foreach (TreeViewItem visualItem in visualItemContainerWithRecentData)
                                    {
                                        if (visualItem.IsExpanded)
                                        {
                                            visualItem.Items.Insert(0, uiContainer);
                                            TreeViewItem newTreeViewFavoriteItem = visualItem.ItemContainerGenerator.ContainerFromIndex(0) as TreeViewItem;
                                            UpdateVisualContainerDict(newFolderItem, newTreeViewFavoriteItem, visualTreeViewItemDict);
                                        }
                                    }
                                }
                            }

                            // Clearing the edit state ends the special handling in Cancel, Escape
                            // and OK.
                            newFolderCreationEditBox = null;
                            newFolderCreationTreeItem = null;
                            newTreeViewItem.Focus();
                        }
                        catch (DracoonAddInException exp)
                        {
                            Util.ShowMessageBox(exp.LocalizedErrorMessage, Properties.Strings.AddInError_Caption, MessageBoxImage.Hand);
                            // Focus and selection are queued through the dispatcher, so they apply
                            // after the message box has closed.
                            this.Dispatcher.BeginInvoke(new ThreadStart(() =>
                            {
                                editBox.Focus();
                                editBox.SelectAll();
                            }), null);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs when the inline editor appears. It focuses and selects the text and records the
        /// edit state that the other handlers check.
        /// </summary>
        private void TextBox_TreeViewNewFolderContainer_Loaded(object sender, RoutedEventArgs e)
        {
            TextBox editBox = sender as TextBox;

            if (editBox != null)
            {
                ContentPresenter presenter = editBox.TemplatedParent as ContentPresenter;
                if (presenter != null)
                {
                    TreeViewItem tvItem = presenter.TemplatedParent as TreeViewItem;
                    if (tvItem != null)
                    {
                        editBox.Focus();
                        editBox.SelectAll();

                        newFolderCreationEditBox = editBox;
                        newFolderCreationTreeItem = tvItem;
                    }
                }
            }
        }

        /// <summary>
        /// Enter searches at once. Other keys wait 2 s off the UI thread, then search only if the
        /// text has not changed meanwhile and differs from the last search. Example: typing "a" and
        /// then "ab" quickly; the "a" wait ends with the box showing "ab" and is skipped, and the
        /// "ab" wait then searches. Blank text does nothing.
        /// </summary>
        private async void TextBox_SearchNodes_KeyUp(object sender, KeyEventArgs e)
        {
            string currentSearchText = TextBox_SearchNode.Text;
            if (string.IsNullOrWhiteSpace(currentSearchText))
            {
                return;
            }
            if (e.Key == Key.Return)
            {
                LoadSearchNode(currentSearchText);
            }
            else
            {
                await Task.Run(() => Thread.Sleep(2000));
                if (lastSearchedText != currentSearchText && currentSearchText == TextBox_SearchNode.Text)
                {
                    LoadSearchNode(currentSearchText);
                }
            }
        }

        /// <summary>
        /// Same flow as the tree checkbox handler. Here the hint is always attempted, and
        /// ShowRoomFolderShareInfoToolTipIfNecessary itself checks the active tab.
        /// </summary>
        private void CheckBox_SearchNodeContainer_CheckedChanged(object sender, RoutedEventArgs e)
        {
            CheckBox checkBox = sender as CheckBox;
            if (checkBox != null)
            {
                dynamic checkBoxParent = checkBox.TemplatedParent;
                ContentPresenter presenter = checkBoxParent as ContentPresenter;

                NodeSelectionUiContainer item = presenter.Content as NodeSelectionUiContainer;
                if (item != null)
                {
                    if ((bool)checkBox.IsChecked && !selectedDracoonNodesForSharing.ContainsKey(item.Node.Id))
                    {
                        UpdateTreeViewItemCheckedState(item.Node.Id, true);
                        AddRemoveCheckedTreeItem(item.Node, true);
                        ShowRoomFolderShareInfoToolTipIfNecessary(FindVisualChild<StackPanel>(presenter));
                    }
                    else if (!(bool)checkBox.IsChecked)
                    {
                        UpdateTreeViewItemCheckedState(item.Node.Id, false);
                        AddRemoveCheckedTreeItem(item.Node, false);
                        HideRoomFolderShareInfoToolTipIfNecessary(FindVisualChild<StackPanel>(presenter));
                    }

                    SwitchSelectionVisibility();
                }
            }
        }

        /// <summary>
        /// Outside DLShareOnly, the first newly selected search row becomes the target.
        /// </summary>
        private void DataGrid_SelectionChange(object sender, SelectionChangedEventArgs e)
        {
            if (instanceUsage != UsageType.DLShareOnly)
            {
                if (e.AddedItems != null && e.AddedItems.Count > 0)
                {
                    NodeSelectionUiContainer selectedUploadingTarget = e.AddedItems[0] as NodeSelectionUiContainer;
                    if (selectedUploadingTarget != null)
                    {
                        selectedNode = selectedUploadingTarget.Node;
                        SetUploadTargetPath();
                    }
                }
            }
        }

        private void Grid_SearchNodeContainer_MouseLeave(object sender, MouseEventArgs e)
        {
            // Leaving a search row with the mouse closes its hint.
            StackPanel itemRootPanel = sender as StackPanel;
            if (itemRootPanel != null)
            {
                HideRoomFolderShareInfoToolTipIfNecessary(itemRootPanel);
            }
        }

        /// <summary>
        /// Focuses the search box and shows the target for the mode. DLShareOnly also relabels the
        /// target area and binds the grid of checked entries. UsageType.None does nothing.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            TextBox_SearchNode.Focus();
            switch (instanceUsage)
            {
                case UsageType.DLShareOnly:
                    {
                        Label_UploadTarget.Content = Properties.Strings.UI_Settings_DLShare_Label_SelectedElements;
                        TextBlock_Selected.Height = DataGrid_Entries.Height;
                        DataGrid_Entries.ItemsSource = dataGridObservableCollection;
                        SetUploadTargetPath();
                    }
                    break;
                case UsageType.DLShareWithUpload:
                    {
                        SetUploadTargetPath();
                    }
                    break;
                case UsageType.MailBodyCrypto:
                    {
                        SetUploadTargetPath();
                    }
                    break;
                case UsageType.ULOnly:
                    {
                        SetUploadTargetPath();
                    }
                    break;
                case UsageType.ULShare:
                    {
                        SetUploadTargetPath();
                    }
                    break;
            }
        }

        /// <summary>
        /// Escape goes through the same path as Cancel, so an open new-folder edit is discarded
        /// first.
        /// </summary>
        private void HandleEscapeKey(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                e.Handled = true;
                HandleCloseWindowRequest();
            }
        }


        /// <summary>
        /// F5 reloads the visible tab. For search it repeats the last search text.
        /// </summary>
        private void HandleF5RefreshKey(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F5)
            {
                e.Handled = true;
                if (TabItem_AllNodes.IsSelected)
                {
                    RefreshAllTree();
                }
                else if (TabItem_FavoriteNodes.IsSelected)
                {
                    RefreshFavoritesTree();
                }
                else if (TabItem_SearchNodes.IsSelected)
                {
                    LoadSearchNode(lastSearchedText);
                }
            }
        }

        /// <summary>
        /// Switching tabs deselects the stored selection of the tree being shown. The favorites
        /// tree is loaded on its first visit. The search tab hides the create-folder button.
        /// </summary>
        private void TabControl_NodeTrees_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (TabItem_AllNodes.IsSelected)
            {
                NodeSelectionUiContainer selectedItem = TreeView_AllNodes.SelectedItem as NodeSelectionUiContainer;
                if (selectedItem != null)
                {
                    DeselectContextMenuOpenedItem(selectedItem);
                }
            }
            else if (TabItem_FavoriteNodes.IsSelected)
            {
                NodeSelectionUiContainer selectedItem = TreeView_FavoriteNodes.SelectedItem as NodeSelectionUiContainer;
                if (selectedItem != null)
                {
                    DeselectContextMenuOpenedItem(selectedItem);
                }

                if (!favoriteTreeWereFirstLoaded)
                {
                    RefreshFavoritesTree();
                }
            }
            else if (TabItem_SearchNodes.IsSelected)
            {
                Button_Create_Folder.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Records the realized row for checkbox mirroring and prefetches the next search page. The
        /// request fires when the row at index Count - 10 loads and the list is not complete, using
        /// offset Count. Example with Total 120: row 40 requests offset 50, row 90 requests offset
        /// 100, and at 120 loaded rows paging stops.
        /// </summary>
        private void DataGrid_SearchNodes_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            DataGridRow dataGridRow = e.Row;
            NodeSelectionUiContainer uiContainer = dataGridRow.DataContext as NodeSelectionUiContainer;
            visualSearchedItemDict.Add(uiContainer.Node.Id, dataGridRow);

            if (e.Row.GetIndex() == searchNodeCurrentList.Count - LOADING_AT_LISTSIZE_INDEX && searchNodeCurrentList.Count != searchNodeCurrentListTotalCount)
            {
                if (instanceUsage != UsageType.DLShareOnly)
                {
                    SearchNodesFilter filter = new SearchNodesFilter();
                    filter.AddNodeTypeFilter(SearchNodesFilter.Type.EqualTo(NodeType.Folder).Or().EqualTo(NodeType.Room).Build());

                    Globals.ThisAddIn.Api.SearchNodes("SearchNode", 0, searchNodeCurrentList.Count, LOADING_BATCH_SIZE, "*" + lastSearchedText + "*", filter, callback: LoadSearchNodesCallback);
                }
                else
                {
                    Globals.ThisAddIn.Api.SearchNodes("SearchNode", 0, searchNodeCurrentList.Count, LOADING_BATCH_SIZE, "*" + lastSearchedText + "*", null, callback: LoadSearchNodesCallback);
                }
            }
        }

        /// <summary>
        /// Rows that leave the view are removed from the map, so mirroring only touches realized
        /// rows.
        /// </summary>
        private void DataGrid_SearchNodes_UnloadingRow(object sender, DataGridRowEventArgs e)
        {
            NodeSelectionUiContainer uiContainer = e.Row.DataContext as NodeSelectionUiContainer;
            if (visualSearchedItemDict.ContainsKey(uiContainer.Node.Id))
            {
                visualSearchedItemDict.Remove(uiContainer.Node.Id);
            }
        }

        /// <summary>
        /// Depth-first search of the visual tree. A child is tested first and then searched before
        /// its next sibling; the first match wins, and null means no match.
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
                    if (childItem != null) return childItem;
                }
            }
            return null;
        }
        #endregion

        //------------------------------
        // Asynchronous callbacks
        //------------------------------
        #region callbackHandlers

        private void LoadFavoritesForFavTreeCallback(object result)
        {
            // Anything that is not a NodeList is ignored. The wait cursor set by the request is
            // reset in either case.
            Dracoon.Sdk.Model.NodeList items = result as Dracoon.Sdk.Model.NodeList;
            if (items != null)
            {
                AddFavoritesToFavTreeView(items);
            }

            Cursor = Cursors.Arrow;
        }

        private void LoadNonFavoritesForFavTreeCallback(object result, object visualParentDynamic)
        {
            // Anything that is not a NodeList is ignored. The wait cursor set by the request is
            // reset in either case.
            Dracoon.Sdk.Model.NodeList items = result as Dracoon.Sdk.Model.NodeList;
            if (items != null)
            {
                AddNonFavoritesForFavTree(items, visualParentDynamic);
            }

            Cursor = Cursors.Arrow;
        }

        private void LoadTreeItemsCallback(object result, object visualParentDynamic)
        {
            // Anything that is not a NodeList is ignored. The wait cursor set by the request is
            // reset in either case.
            Dracoon.Sdk.Model.NodeList items = result as Dracoon.Sdk.Model.NodeList;
            if (items != null)
            {
                AddTreeItems(items, visualParentDynamic);
            }

            Cursor = Cursors.Arrow;
        }

        private void LoadSearchNodesCallback(object result)
        {
            Dracoon.Sdk.Model.NodeList items = result as Dracoon.Sdk.Model.NodeList;
            if (items != null)
            {
                // The total is stored before appending, so DataGrid_SearchNodes_LoadingRow can
                // tell when paging is complete.
                searchNodeCurrentListTotalCount = items.Total;
                AddSearchResult(items);
            }

            Cursor = Cursors.Arrow;
        }

        #endregion
    }
}
