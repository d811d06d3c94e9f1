/*
 * Lists the upload queue for one folder: direct subfolders that hold marked items and direct items
 * marked for upload. Refresh rebuilds Items from FileService and AerosLinkFileService, and each
 * row gets Commands bound back to the handlers here. While the page is visible, file added and
 * deleted messages either rebuild the list or refresh only the affected subfolder row. A long
 * press turns on selection mode, where taps toggle rows and UpdateTitle recounts them. Sync All
 * and the per-row sync button unmark items for upload and rebuild the list, so those rows drop out
 * of the queue.
 */
using LANLADOR.ConduitApp.Classes;
using LANLADOR.ConduitApp.Messages;
using LANLADOR.ConduitApp.Pages;
using LANLADOR.ConduitApp.Pages.FilesBranch;
using LANLADOR.ConduitApp.ViewModels.Base;
using LANLADOR.ConduitApp.ViewModels.ControlsViewModels;

using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;

using Xamarin.Essentials;
using Xamarin.Forms;

namespace LANLADOR.ConduitApp.ViewModels.PageViewModels.FilesBranch
{
    public class InQueuePageViewModel : BasePageViewModel
    {
        /// <summary>
        /// Folder whose direct contents are listed. Its RelativePath is compared with the
        /// containing folder of each file message to decide whether to rebuild, remove a row or
        /// refresh a subfolder row.
        /// </summary>
        private Folder Folder { get; }
        private bool inSelectionMode;
        /// <summary>
        /// The setter only logs and notifies. Callers clear row selections and call UpdateTitle
        /// themselves.
        /// </summary>
        public bool InSelectionMode
        {
            get => inSelectionMode;
            set
            {
                Logger.Information($"Selection mode switched to {value}");
                inSelectionMode = value;
                OnPropertyChanged();
            }
        }
        private bool noFilesOnDevice;
        /// <summary>
        /// Recomputed as Items.Count == 0 at the end of Refresh and after FileDeleted removes a
        /// row.
        /// </summary>
        public bool NoFilesOnDevice
        {
            get => noFilesOnDevice;
            set
            {
                noFilesOnDevice = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Refresh clears and refills this same collection rather than replacing it, so anything
        /// bound to it sees each change. Folder rows come first, then item rows.
        /// </summary>
        public ObservableCollection<ListViewItemViewModel> Items { get; set; }
        /// <summary>
        /// Builds the page for the folder with an empty relative path. Items exists before
        /// UpdateTitle runs, but selection mode is still false, so the title comes from the folder
        /// name.
        /// </summary>
        public InQueuePageViewModel() //root folder
        {
            Logger.PageOpened("InQueuePage opened with the root folder selected");
            AnalyticsService.InQueuePageViewed();
            Items = new ObservableCollection<ListViewItemViewModel>();
            Folder = new Folder("");
            UpdateTitle();

            HelpTapped = new Command(OnHelpTapped);
            CancelTapped = new Command(OnCancelTapped);
            SyncAllTapped = new Command(OnSyncAllTapped);
        }
        public InQueuePageViewModel(Folder folder) //n folders in
        {
            Logger.PageOpened($"InQueuePage opened with following folder seleted {folder.RelativePath}");
            Folder = folder;
            Items = new ObservableCollection<ListViewItemViewModel>();
            UpdateTitle();
            HelpTapped = new Command(OnHelpTapped);
            CancelTapped = new Command(OnCancelTapped);
            SyncAllTapped = new Command(OnSyncAllTapped);
        }

        #region BindingCalls

        public Command BackTapped { get; set; }
        public Command CancelTapped { get; set; }

        public Command HelpTapped { get; set; }


        public Command SyncAllTapped { get; set; }
        #endregion

        #region Overrides

        public override void OnAppearing()
        {
            base.OnAppearing();

            // The list is rebuilt on every appearance, so unmarking done on a subfolder page
            // pushed on top shows up when this page returns.
            Refresh();

            // Handlers are registered only after the rebuild, so messages from here on update the
            // fresh list.
            global::ConduitApp.App.Messenger.Register<FileDeletedMessage>(this, FileDeleted, false);
            global::ConduitApp.App.Messenger.Register<FileAddedMessage>(this, FileAdded, false);
        }

        public override void OnDisappearing()
        {
            base.OnDisappearing();
            // Drops both registrations at once. No file messages are handled while the page is
            // hidden, and OnAppearing catches up with a full Refresh.
            global::ConduitApp.App.Messenger.Unregister(this);
        }
        #endregion

        #region Normal Calls
        public async void OnHelpTapped(object obj)
        {
            Logger.UserInteraction("User tapped the help button");
            await NavigationService.NavigateTo(new HelpPage());
        }
        /// <summary>
        /// Example: two subfolders with NumberOfMarkedItems 3 and 0, plus four direct items of
        /// which one is marked, give two rows and NoFilesOnDevice false. The first Command given to
        /// each row does nothing.
        /// </summary>
        public void Refresh()
        {
            Logger.Information($"Refreshing the files in folder {Folder.Name}");
            Items.Clear();
            foreach (Folder subfolder in FileService.GetFolders(Folder))
            {
                //only put into the queue if the sub folder is marked.
                //marking the must have folder sets all of its items to marked.
                if (subfolder.NumberOfMarkedItems > 0)
                    Items.Add(new FolderListViewItemViewModel(subfolder,
                                                      new Command(() => { }),
                                                      new Command(ItemTapped),
                                                      new Command(SyncFileTapped),
                                                      new Command(ShareFileTapped),
                                                      new Command(LongPressed),
                                                      new Tuple<Color, Color>(Resources.ColorResources.QuintaryTextColor, Resources.ColorResources.ListViewSelectedColor),
                                                      new Tuple<Color, Color>(Resources.ColorResources.PrimaryTextColor, Resources.ColorResources.SecondaryColor),
                                                      new Tuple<Color, Color>(Resources.ColorResources.LANLADORBlueTextColor, Resources.ColorResources.LANLADORBlueColor)));
            }
            // Unlike folder rows, item rows also get OnIconTapped. Marking is checked per item
            // through AerosLinkFileService.
            foreach (Item item in FileService.GetItems(Folder))
            {
                if (AerosLinkFileService.IsItemMarkedForUpload(item))
                {
                    Items.Add(new ItemListViewItemViewModel(item,
                                                        new Command(() => { }),
                                                        new Command(ItemTapped),
                                                        new Command(SyncFileTapped),
                                                        new Command(ShareFileTapped),
                                                        new Command(OnIconTapped),
                                                        new Command(LongPressed),
                                                        new Tuple<Color, Color>(Resources.ColorResources.QuintaryTextColor, Resources.ColorResources.ListViewSelectedColor),
                                                        new Tuple<Color, Color>(Resources.ColorResources.PrimaryTextColor, Resources.ColorResources.SecondaryColor),
                                                        new Tuple<Color, Color>(Resources.ColorResources.LANLADORBlueTextColor, Resources.ColorResources.LANLADORBlueColor)));
                }
            }
            NoFilesOnDevice = Items.Count == 0;
        }
        /// <summary>
        /// In selection mode, a selected folder adds its Folder.NumberOfItems and a selected item
        /// adds one. Example: one selected folder with NumberOfItems 5 and two selected items gives
        /// a count of 7. Outside selection mode, a folder named "root" gets the uploading caption
        /// and any other folder shows its own name.
        /// </summary>
        public void UpdateTitle()
        {
            if (InSelectionMode)
            {
                int selectedCount = 0;
                foreach (ListViewItemViewModel model in Items)
                {
                    //Count folders items
                    if (model is FolderListViewItemViewModel)
                    {
                        var folder = model as FolderListViewItemViewModel;
                        if (folder.Selected)
                        {
                            selectedCount += folder.Folder.NumberOfItems;
                        }
                    }
                    //count root items
                    else if (model is ItemListViewItemViewModel)
                    {
                        var item = model as ItemListViewItemViewModel;
                        if (item.Selected)
                        {
                            selectedCount++;
                        }
                    }
                }
                Title = $"{LANLADOR.AppKit.Core.Resources.Translations.ItemsSeleted}:{selectedCount}";
            }
            else if (Folder.Name == "root")
                Title = LANLADOR.AppKit.Core.Resources.Translations.FilesUploading;
            else
                Title = Folder.Name;
        }

        #region Message Center

        private void FileAdded(FileAddedMessage args)
        {
            Logger.Information($"File added message received by the InQueue Files list page for file {args.FilePath}");
            // Paths are matched by substring, so a file counts as nested whenever this folder's
            // path appears anywhere in its containing path. A file added directly to this folder
            // rebuilds the list, which shows it if it is marked.
            if (args.ContainingFolder.RelativePath != Folder.RelativePath && args.ContainingFolder.RelativePath.Contains(Folder.RelativePath))
            {
                //give the file to the lowest relative folder
                for (int i = 0; i < Items.Count; i++)
                {
                    var tempFolder = Items[i] as FolderListViewItemViewModel;
                    // A separator is appended to both paths so that a row for "P/A/B" does not
                    // match a file in "P/A/BC". Only the first matching row is refreshed. If the
                    // subfolder has no row yet, because it had no marked items at the last
                    // Refresh, nothing changes.
                    if (tempFolder != null && (args.ContainingFolder.RelativePath + System.IO.Path.DirectorySeparatorChar).StartsWith(tempFolder.Folder.RelativePath + System.IO.Path.DirectorySeparatorChar))
                    {
                        Logger.Information($"File added to contained folder named  {tempFolder.Folder.RelativePath}");
                        tempFolder.Refresh();
                        return;
                    }
                }
            }
            else if (args.ContainingFolder.RelativePath == Folder.RelativePath)
                Refresh();
        }
        /// <summary>
        /// A file in this folder removes the first item row with the same name, and nothing happens
        /// if no row matches. A file deeper down refreshes the subfolder row whose path prefixes
        /// its folder, using the same separator-appended test as FileAdded.
        /// </summary>
        private void FileDeleted(FileDeletedMessage args)
        {
            Logger.Information($"File Deleted message received by the InQueue Files list page for file {args.FilePath}");
            //remove from this list if found in root else refresh the folder it deleted from
            if (args.ContainingFolder.RelativePath == Folder.RelativePath)
            {
                for (int i = 0; i < Items.Count; i++)
                {
                    var tempItem = Items[i] as ItemListViewItemViewModel;
                    if (tempItem != null && tempItem.Item.Name == args.ItemName)
                    {
                        Logger.Information($"File deleted message found the item in the current folder. attempting to remove it");
                        Items.RemoveAt(i);
                        NoFilesOnDevice = Items.Count == 0;
                        return;
                    }
                }
            }
            else if (args.ContainingFolder.RelativePath.Contains(Folder.RelativePath))
            {
                for (int i = 0; i < Items.Count; i++)
                {
                    var tempFolder = Items[i] as FolderListViewItemViewModel;
                    if (tempFolder != null && (args.ContainingFolder.RelativePath + System.IO.Path.DirectorySeparatorChar).StartsWith(tempFolder.Folder.RelativePath + System.IO.Path.DirectorySeparatorChar))
                    {
                        Logger.Information($"File deleted message found the item in a contained folder attempting to refresh the contained item count.");
                        tempFolder.Refresh();
                        return;
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// In selection mode, a tap toggles the row's Selected flag and recounts the title.
        /// Otherwise only folder rows react, by pushing a new InQueuePage for that subfolder, and
        /// item taps are ignored.
        /// </summary>
        private async void ItemTapped(object obj)
        {
            if (InSelectionMode)
            {
                Logger.UserInteraction("User tapped on an item while in selection mode");
                var folder = obj as FolderListViewItemViewModel;
                if (folder != null)
                {
                    folder.Selected = !folder.Selected;
                }
                var item = obj as ItemListViewItemViewModel;
                if (item != null)
                {
                    item.Selected = !item.Selected;
                }
                UpdateTitle();
            }
            else
            {
                Logger.UserInteraction("User tapped on an item while not in selection mode");
                var folder = obj as FolderListViewItemViewModel;
                if (folder != null)
                {
                    Logger.Information($"Tapped on a folder so we are navigating to the subfolder");
                    await NavigationService.NavigateTo(new InQueuePage(folder.Folder));
                }
            }
        }

        /// <summary>
        /// A long press only starts selection mode. Once it is on, further long presses do nothing,
        /// and taps toggle rows instead.
        /// </summary>
        private void LongPressed(object obj)
        {
            Logger.UserInteraction("User Long pressed an entry");
            if (!InSelectionMode)
            {
                // Selection mode is set before the row is selected so that the UpdateTitle call
                // below takes the counting branch.
                InSelectionMode = true;
                var folder = obj as FolderListViewItemViewModel;
                if (folder != null)
                {
                    folder.Selected = true;
                }
                var item = obj as ItemListViewItemViewModel;
                if (item != null)
                {
                    item.Selected = true;
                }
                UpdateTitle();
            }
        }

        /// <summary>
        /// Leaving selection mode first makes the final UpdateTitle show the folder name rather
        /// than a count.
        /// </summary>
        private void OnCancelTapped(object obj)
        {
            Logger.UserInteraction("user pressed the cancel button to get out of selection mode");
            InSelectionMode = false;

            foreach (ListViewItemViewModel item in Items)
            {
                var folder = item as FolderListViewItemViewModel;
                if (folder != null)
                    folder.Selected = false;
                var file = item as ItemListViewItemViewModel;
                if (file != null)
                    file.Selected = false;
            }
            UpdateTitle();
        }
        /// <summary>
        /// obj must be an ItemListViewItemViewModel, because .Item is read from the cast result
        /// directly. A PDF opens the first path FileService returns for it. Overlay and fiber items
        /// are shown as images, and other item types do nothing.
        /// </summary>
        private void OnIconTapped(object obj)
        {
            Logger.UserInteraction("user tapped the icon of an item");
            var tempItem = (obj as ItemListViewItemViewModel).Item;
            if (tempItem is PDFItem)
            {
                Logger.Information("user tapped the icon of a pdf, navigating there now");
                NavigationService.DisplayLocalPDF(FileService.GetFilePath((PDFItem)tempItem)[0]);
            }
            if (tempItem is Classes.Items.OverlayItem)
            {
                Logger.Information("user tapped the icon of an overlay, Popping it up in a view now");
                NavigationService.DisplayLocalImage((Classes.Items.OverlayItem)tempItem);
            }
            if (tempItem is Classes.Items.FiberItem)
            {
                Logger.Information("user tapped the icon of an inspection, popping it up in a view now");
                NavigationService.DisplayLocalImage((Classes.Items.FiberItem)tempItem);
            }
        }

        private void OnSyncAllTapped(object obj)
        {
            Logger.UserInteraction("User tapped the sync all button syncing all selected files");
            // Selection mode is turned off first so that the closing UpdateTitle shows the folder
            // name.
            InSelectionMode = false;
            // SyncFileTapped calls Refresh, which rebuilds Items with nothing selected, so the
            // entries are walked in the list as it was when the button was tapped.
            var entries = Items.ToList();
            // Each selected row runs SyncFileTapped, which ends in Refresh, so three selected rows
            // rebuild Items three times. Rows in the snapshot are deselected even after Refresh
            // has replaced them in Items.
            for (int i = 0; i < entries.Count; i++)
            {
                ListViewItemViewModel model = entries[i];
                var folder = model as FolderListViewItemViewModel;
                if (folder != null)
                {
                    if (folder.Selected)
                    {
                        SyncFileTapped(model);
                    }

                    folder.Selected = false;
                }
                var item = model as ItemListViewItemViewModel;
                if (item != null)
                {
                    if (item.Selected)
                    {
                        SyncFileTapped(model);
                    }

                    item.Selected = false;
                }
            }
            UpdateTitle();
        }

        /// <summary>
        /// Opens the share sheet for phone uploading with the file.
        /// </summary>
        /// <param name="obj">The item or the folder to try to share</param>
        private void ShareFileTapped(object obj)
        {
            // Both casts are tried, so a row of either type is shared and any other object is
            // ignored.
            var item = obj as ItemListViewItemViewModel;
            if (item != null)
            {
                Logger.UserInteraction("User tapped the share button for an item ");
                FileService.ShareItem(item.Item);
            }
            var folder = obj as FolderListViewItemViewModel;
            if (folder != null)
            {
                Logger.UserInteraction("User tapped the share button for a folder ");
                FileService.ShareFolder(folder.Folder);
            }
        }

        /// <summary>
        /// Unmarks a file for sync.
        /// </summary>
        /// <param name="obj">the item or the folder to try to remove</param>
        private void SyncFileTapped(object obj)
        {
            // For a folder row, direct items and the items GetAllItems returns for each direct
            // subfolder are unmarked. Example: two direct items and a subfolder returning three
            // items give five unmark calls. The row is refreshed, and then the whole list is
            // rebuilt.
            var folder = obj as FolderListViewItemViewModel;
            if (folder != null)
            {
                Logger.UserInteraction("User tapped the Cancel sync button on a folder");
                //get all the items inside this folder not including subfolders
                foreach (Item item in FileService.GetItems(folder.Folder))
                {
                    AerosLinkFileService.UnMarkItemForUpload(item);
                }
                //get subfolders and get all their items for unmarking too
                foreach (Folder subfolder in FileService.GetFolders(folder.Folder))
                {
                    foreach (Item item in FileService.GetAllItems(subfolder))
                    {
                        AerosLinkFileService.UnMarkItemForUpload(item);
                    }
                }
                folder.Refresh();
            }
            var fileItem = obj as ItemListViewItemViewModel;
            if (fileItem != null)
            {
                Logger.UserInteraction("User tapped the Cancel sync button on a item");
                AerosLinkFileService.UnMarkItemForUpload(fileItem.Item);
                // The item row refreshes its own marked state before Refresh below rebuilds the
                // list without it.
                fileItem.RefreshMarked();
            }
            //Refresh so that the now unmarked files disappear from the queue
            Refresh();
        }

        #endregion

    }
}
