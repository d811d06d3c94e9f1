/*
 * Backs a page that lists the folders and files stored on the device under one Folder, with a
 * selection mode for sharing and syncing in bulk. Refresh rebuilds Items with non-empty folder
 * rows first and file rows after them, and each row carries commands that call back into this view
 * model. While the page is visible it listens for file-added and file-deleted messages and patches
 * the list, refreshing a single folder row or rebuilding the whole list as needed. A long press
 * enters selection mode. After that, taps toggle rows and UpdateTitle shows the selected count,
 * while cancel, share all and sync all leave the mode and clear every selection.
 */
using LANLADOR.AppKit.Core.Resources;
using LANLADOR.ConduitApp.Classes;
using LANLADOR.ConduitApp.Classes.Items;
using LANLADOR.ConduitApp.Messages;
using LANLADOR.ConduitApp.Pages;
using LANLADOR.ConduitApp.Pages.FilesBranch;
using LANLADOR.ConduitApp.Pages.ProjectsBranch;
using LANLADOR.ConduitApp.Resources;
using LANLADOR.ConduitApp.ViewModels.Base;
using LANLADOR.ConduitApp.ViewModels.ControlsViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using Xamarin.Forms;

namespace LANLADOR.ConduitApp.ViewModels.PageViewModels.ProjectsBranch
{
    public class LocalFilesListPageViewModel : BasePageViewModel
    {
        bool inSelectionMode;
        bool noFilesOnDevice;
        /// <summary>
        /// The folder whose contents this page shows. It is set once by a constructor and read by
        /// every refresh, the title and both message handlers.
        /// </summary>
        private readonly Folder Folder;

        /// <summary>
        /// Holds rows of two kinds, FolderListViewItemViewModel and ItemListViewItemViewModel, and
        /// the handlers tell them apart with type checks.
        /// </summary>
        public ObservableCollection<ListViewItemViewModel> Items { get; set; } = new ObservableCollection<ListViewItemViewModel>();

        public Command BackTapped { get; set; }

        public Command CancelTapped { get; set; }

        public Command HelpTapped { get; set; }

        public Command ShareAllTapped { get; set; }

        public Command SyncAllTapped { get; set; }

        public bool InSelectionMode
        {
            get => inSelectionMode;
            set
            {
                Logger.Information("Selection mode switched to " + value.ToString(), null, nameof(InSelectionMode));
                inSelectionMode = value;
                OnPropertyChanged(nameof(InSelectionMode));
                // TitleColumnSpan is derived from this flag, so its change is raised here as well.
                OnPropertyChanged(nameof(TitleColumnSpan));
            }
        }

        public int TitleColumnSpan
        {
            get
            {
                // The title spans 1 column in selection mode and 3 otherwise.
                if (InSelectionMode)
                    return 1;
                else
                    return 3;
            }
        }

        public bool NoFilesOnDevice
        {
            get => noFilesOnDevice;
            set
            {
                noFilesOnDevice = value;
                OnPropertyChanged(nameof(NoFilesOnDevice));
            }
        }

        public LocalFilesListPageViewModel()
        {
            Logger.PageOpened("Local Files page opened with the root folder selected");
            // This constructor opens the page at a folder built from an empty path. It also
            // reports the view to analytics, which the folder constructor does not do.
            Folder = new Folder("");
            // Items is still empty and selection mode is off at this point, so the title comes
            // from the folder name.
            UpdateTitle();
            HelpTapped = new Command(OnHelpTapped);
            CancelTapped = new Command(OnCancelTapped);
            SyncAllTapped = new Command(OnSyncAllTapped);
            ShareAllTapped = new Command(OnShareAllTapped);
            AnalyticsService.LocalFilesViewed();
        }

        public LocalFilesListPageViewModel(Folder folder)
        {
            Logger.PageOpened("Local Files page opened with following folder selected " + folder.RelativePath);
            Folder = folder;
            UpdateTitle();
            HelpTapped = new Command(OnHelpTapped);
            CancelTapped = new Command(OnCancelTapped);
            SyncAllTapped = new Command(OnSyncAllTapped);
            ShareAllTapped = new Command(OnShareAllTapped);
        }

        public override void OnAppearing()
        {
            base.OnAppearing();
            // The list is rebuilt on every appearance before the message handlers are registered.
            // OnDisappearing removes the handlers, so a hidden page stops reacting to file
            // changes.
            Refresh();
            global::ConduitApp.App.Messenger.Register<FileDeletedMessage>(this, FileDeleted);
            global::ConduitApp.App.Messenger.Register<FileAddedMessage>(this, FileAdded);
        }

        public override void OnDisappearing()
        {
            base.OnDisappearing();
            global::ConduitApp.App.Messenger.Unregister(this);
        }

        public async void OnHelpTapped(object obj)
        {
            Logger.UserInteraction("User tapped the help button");
            await NavigationService.NavigateTo(new HelpPage(), true);
        }

        public void Refresh()
        {
            Logger.Information("Refreshing the files in folder " + Folder.Name, null, nameof(Refresh));
            // Clearing first means every call rebuilds the list from FileService, which drops any
            // selection state on the old rows.
            Items.Clear();
            var folders = FileService.GetFolders(Folder);
            //we need to do the folders first
            foreach (var folder in folders)
            {
                // Folders with no items get no row, so an empty subfolder stays hidden until
                // something is added to it.
                if (folder.NumberOfItems > 0)
                {
                    // Each row gets its own Command objects that wrap this page's handlers; those
                    // handlers expect the row itself as their argument, which is why they test its
                    // type.
                    Items.Add(new FolderListViewItemViewModel(folder, new Command(DeleteFileTapped), new Command(ItemTapped), new Command(SyncFileTapped), new Command(ShareFileTapped),
                                                            new Command(LongPressed),
                                                            new Tuple<Color, Color>(ColorResources.QuintaryTextColor, ColorResources.ListViewSelectedColor),
                                                            new Tuple<Color, Color>(ColorResources.PrimaryTextColor, ColorResources.SecondaryColor),
                                                            new Tuple<Color, Color>(ColorResources.LANLADORBlueTextColor, ColorResources.LANLADORBlueColor), false));
                }
            }
            var items = FileService.GetItems(Folder);
            foreach (var item in items)
            {
                Items.Add(new ItemListViewItemViewModel(item, new Command(DeleteFileTapped), new Command(ItemTapped), new Command(SyncFileTapped), new Command(ShareFileTapped), new Command(OnIconTapped),
                                                        new Command(LongPressed),
                                                        new Tuple<Color, Color>(ColorResources.QuintaryTextColor, ColorResources.ListViewSelectedColor),
                                                        new Tuple<Color, Color>(ColorResources.PrimaryTextColor, ColorResources.SecondaryColor),
                                                        new Tuple<Color, Color>(ColorResources.LANLADORBlueTextColor, ColorResources.LANLADORBlueColor), false));
            }
            // Drives the empty-state display and is true only when no folder or file row was
            // added.
            NoFilesOnDevice = Items.Count == 0;
        }

        public void UpdateTitle()
        {
            if (InSelectionMode)
            {
                // In selection mode the title counts items, not rows: a selected folder adds its
                // NumberOfItems and a selected file adds one. For example, one selected folder
                // holding 4 items plus 2 selected files gives 6.
                int itemCounter = 0;
                foreach (var item in Items)
                {
                    FolderListViewItemViewModel folderItem = item as FolderListViewItemViewModel;
                    if (folderItem != null)
                    {
                        if (folderItem.Selected)
                            itemCounter += folderItem.Folder.NumberOfItems;
                    }
                    else
                    {
                        ItemListViewItemViewModel fileItem = item as ItemListViewItemViewModel;
                        if (fileItem != null && fileItem.Selected)
                            itemCounter += 1;
                    }
                }
                Title = InAppTranslations.ItemsSelected + ": " + itemCounter.ToString();
            }
            else
            {
                // Outside selection mode, a folder named root shows the localized Local Files
                // title and any other folder shows its own name.
                if (Folder.Name == "root")
                    Title = Translations.LocalFiles;
                else
                    Title = Folder.Name;
            }
        }

        private void DeleteFileTapped(object obj)
        {
            Logger.UserInteraction("User tapped Delete in the local file browser");
            // This method only asks FileService to delete and leaves Items untouched.
            if (obj is FolderListViewItemViewModel folderItem)
            {
                Logger.Information("Delete Folder initiated for " + folderItem.Folder.RelativePath, null, nameof(DeleteFileTapped));
                FileService.Delete(folderItem.Folder);
            }
            if (obj is ItemListViewItemViewModel fileItem)
            {
                Logger.Information("Delete File initiated for " + Path.Combine(Folder.RelativePath, fileItem.Item.Name), null, nameof(DeleteFileTapped));
                FileService.Delete(fileItem.Item);
            }
        }

        private void FileAdded(FileAddedMessage args)
        {
            Logger.Information("File added message received by the Local Files list page for file " + args.FilePath, null, nameof(FileAdded));
            //if we're above the current folder or next to it, we don't need to do anything
            //if it's contained with one of the folders, refresh that folders count.
            //if it's not in the current list, we refresh teh entire list
            if (args.ContainingFolder.RelativePath != this.Folder.RelativePath)
            {
                // Contains is only a substring test on the paths; the row match below does the
                // precise prefix check.
                if (args.ContainingFolder.RelativePath.Contains(this.Folder.RelativePath))
                {
                    //if it's in any of the folders on the page, we have to refresh that folder count
                    bool foundFolder = false;
                    // A miss happens when the event's subfolder has no row, for instance one that
                    // Refresh hid because it was empty, so a full rebuild is needed to show it.
                    for (int i = 0; i < this.Items.Count; i++)
                    {
                        // Appending the separator to both paths makes the prefix test match whole
                        // path segments. With separator /, event folder A/B/C becomes A/B/C/,
                        // which starts with row A/B/ but not with row A/Bx/.
                        FolderListViewItemViewModel folderItem = this.Items[i] as FolderListViewItemViewModel;
                        // The folder that is the event's folder or holds it is refreshed, and the
                        // loop stops there.
                        if (folderItem != null && (args.ContainingFolder.RelativePath + Path.DirectorySeparatorChar).StartsWith(folderItem.Folder.RelativePath + Path.DirectorySeparatorChar))
                        {
                            foundFolder = true;
                            Logger.Information("File added to contained folder named  " + folderItem.Folder.RelativePath, null, nameof(FileAdded));
                            folderItem.Refresh();
                            break;
                        }
                    }
                    //if we didn't find the folder in the list we have to refresh everything, probably a new folder was created or something rare like that
                    if (!foundFolder)
                        this.Refresh();
                }
            }
            else
                this.Refresh();
        }

        private void FileDeleted(FileDeletedMessage args)
        {
            Logger.Information("File Deleted message received by the Local Files list page for file " + args.FilePath, null, nameof(FileDeleted));
            //we need to find where in our list the deleteditem is.
            //if it's in the current folder, remove it, if it's in a contained folder, noty it to refresh itself.
            if (args.ContainingFolder.RelativePath == this.Folder.RelativePath)
            {
                // A file row matches when its name equals the deleted name, or equals that name
                // without its extension, so a deleted scan.pdf removes a row named scan. Only the
                // first matching row is removed.
                for (int i = 0; i < this.Items.Count; i++)
                {
                    ItemListViewItemViewModel fileItem = this.Items[i] as ItemListViewItemViewModel;
                    if (fileItem != null)
                    {
                        if (fileItem.Item.Name == args.ItemName || fileItem.Item.Name == Path.GetFileNameWithoutExtension(args.ItemName))
                        {
                            try
                            {
                                Logger.Information("File deleted message found the item in the current folder. attempting to remove it", null, nameof(FileDeleted));
                                this.Items.Remove(this.Items[i]);
                            }
                            catch (Exception ex)
                            {
                                // If the removal throws, the error is logged and the search
                                // continues with the next row.
                                Logger.Exception($"Exception deleting file {this.Items[i]}", ex);
                                continue;
                            }
                            break;
                        }
                    }
                }
            }
            else
            {
                // A deletion below the shown folder updates the folder row that holds it, using
                // the same whole-segment prefix match as FileAdded.
                if (args.ContainingFolder.RelativePath.Contains(this.Folder.RelativePath))
                {
                    for (int i = 0; i < this.Items.Count; i++)
                    {
                        FolderListViewItemViewModel folderItem = this.Items[i] as FolderListViewItemViewModel;
                        if (folderItem != null && (args.ContainingFolder.RelativePath + Path.DirectorySeparatorChar).StartsWith(folderItem.Folder.RelativePath + Path.DirectorySeparatorChar))
                        {
                            Logger.Information("File deleted message found the item in a contained folder attempting to refresh the contained item count.", null, nameof(FileDeleted));
                            try
                            {
                                folderItem.Refresh();
                                // A folder left empty is removed, in line with Refresh, which
                                // never shows empty folders. If the refresh itself throws, the row
                                // is removed as well.
                                if (folderItem.Folder.NumberOfItems == 0)
                                    this.Items.Remove(folderItem);
                            }
                            catch (Exception)
                            {
                                if (this.Items.Contains(folderItem))
                                    this.Items.Remove(folderItem);
                            }
                            break;
                        }
                    }
                }
            }
            // Recomputed after either branch, so the empty-state display follows any removals.
            NoFilesOnDevice = this.Items.Count == 0;
        }

        private async void ItemTapped(object obj)
        {
            // In selection mode a tap toggles the row and recounts the title; outside it, the tap
            // opens the row.
            if (InSelectionMode)
            {
                Logger.UserInteraction("User tapped on an item while in selection mode");
                if (obj is FolderListViewItemViewModel folderItem)
                {
                    folderItem.Selected = !folderItem.Selected;
                }
                if (obj is ItemListViewItemViewModel fileItem)
                {
                    fileItem.Selected = !fileItem.Selected;
                }
                UpdateTitle();
            }
            else
            {
                Logger.UserInteraction("User tapped on an item while not in selection mode");
                if (obj is FolderListViewItemViewModel folderItem)
                {
                    Logger.Information("Tapped on a folder so we are navigating to the subfolder", null, nameof(ItemTapped));
                    // Opening a folder pushes a new local files page for it rather than changing
                    // this page's Folder, which is readonly.
                    await NavigationService.NavigateTo(new LocalFilesListPage(folderItem.Folder), true);
                }
                else if (obj is ItemListViewItemViewModel item)
                {
                    // The inspection and PDF checks are separate ifs, and file types other than
                    // these two do nothing on tap. A PDF is shown from the first path that
                    // FileService.GetFilePath returns.
                    if (item.Item is InspectionItem inspection)
                    {
                        Logger.Information("Tapped on an inspection so we are navigating to the subfolder", null, nameof(ItemTapped));
                        await NavigationService.NavigateTo(new InspectionViewPage(inspection), true);
                    }
                    if (item.Item is PDFItem pdf)
                    {
                        Logger.Information("user tapped the icon of a pdf, navigating there now", null, nameof(ItemTapped));
                        NavigationService.DisplayLocalPDF(FileService.GetFilePath(pdf)[0]);
                    }
                }
            }
        }

        private void LongPressed(object obj)
        {
            Logger.UserInteraction("User Long pressed an entry");
            //Long pressing an item will put you into selection mode and select that item, but if you are already in selection mode, we want to not do anything
            if (!InSelectionMode)
            {
                // The mode is set first, so UpdateTitle below shows a count that includes the
                // newly selected row.
                InSelectionMode = true;
                if (obj is FolderListViewItemViewModel folderItem)
                {
                    folderItem.Selected = true;
                }
                if (obj is ItemListViewItemViewModel fileItem)
                {
                    fileItem.Selected = true;
                }
                UpdateTitle();
            }
        }

        private void OnCancelTapped(object obj)
        {
            Logger.UserInteraction("user pressed the cancel button to get out of selection mode");
            // Leaving the mode first makes UpdateTitle below show the folder name again instead of
            // a count.
            InSelectionMode = false;
            //we have to reset all items to their original status
            foreach (var item in Items)
            {
                FolderListViewItemViewModel folderItem = item as FolderListViewItemViewModel;
                if (folderItem != null)
                {
                    folderItem.Selected = false;
                }
                ItemListViewItemViewModel fileItem = item as ItemListViewItemViewModel;
                if (fileItem != null)
                {
                    fileItem.Selected = false;
                }
            }
            UpdateTitle();
        }

        private async void OnIconTapped(object obj)
        {
            Logger.UserInteraction("user tapped the icon of an item");

            // Expects an ItemListViewItemViewModel, since Refresh gives this command only to file
            // rows.
            Item item = (obj as ItemListViewItemViewModel).Item;
            // Each type is tested in its own if. PDFs open in the PDF viewer, overlay and fiber
            // items open in the image display, and inspections open on an ImageViewPage with their
            // image and overlay data.
            if (item is PDFItem)
            {
                Logger.Information("user tapped the icon of a pdf, navigating there now", null, nameof(OnIconTapped));
                NavigationService.DisplayLocalPDF(FileService.GetFilePath(item as PDFItem)[0]);
            }
            if (item is OverlayItem)
            {
                Logger.Information("user tapped the icon of an overlay, Popping it up in a view now", null, nameof(OnIconTapped));
                NavigationService.DisplayLocalImage(item as OverlayItem);
            }
            if (item is FiberItem)
            {
                Logger.Information("user tapped the icon of an inspection, popping it up in a view now", null, nameof(OnIconTapped));
                NavigationService.DisplayLocalImage(item as FiberItem);
            }
            if (item is InspectionItem inspection)
            {
                Logger.Information("user tapped the icon of an inspection, popping it up in a view now", null, nameof(OnIconTapped));
                await NavigationService.NavigateTo(new ImageViewPage(inspection.ImageData, inspection.OverlayData, inspection.Name), true);
            }
        }

        private void OnShareAllTapped(object obj)
        {
            Logger.UserInteraction("User tapped the Share all button, we need to zip all files up and get ready to send it somewhere.");
            // Leaving selection mode first means the final UpdateTitle shows the folder name.
            InSelectionMode = false;
            List<Item> items = new List<Item>();
            foreach (var item in Items)
            {
                FolderListViewItemViewModel folderItem = item as FolderListViewItemViewModel;
                if (folderItem != null)
                {
                    if (folderItem.Selected)
                    {
                        // A selected folder contributes every item beneath it through GetAllItems,
                        // not only its direct items. Every row is deselected, whether or not it
                        // was selected.
                        items.AddRange(FileService.GetAllItems(folderItem.Folder));
                    }
                    folderItem.Selected = false;
                }
                ItemListViewItemViewModel fileItem = item as ItemListViewItemViewModel;
                if (fileItem != null)
                {
                    if (fileItem.Selected)
                    {
                        items.Add(fileItem.Item);
                    }
                    fileItem.Selected = false;
                }
            }
            // All the collected items go to FileService in one call; with nothing selected, the
            // list is empty.
            FileService.ShareItems(items);
            UpdateTitle();
        }

        /// <summary>
        /// Each selected entry not yet marked for upload is passed to SyncFileTapped, which marks
        /// it. An entry already marked for upload is left as it is.
        /// </summary>
        private void OnSyncAllTapped(object obj)
        {
            Logger.UserInteraction("User tapped the sync all button syncing all selected files");
            // Selection mode is left before the loop, and each row is deselected after its own
            // sync check.
            InSelectionMode = false;
            foreach (var item in Items)
            {
                FolderListViewItemViewModel folderItem = item as FolderListViewItemViewModel;
                if (folderItem != null)
                {
                    if (folderItem.Selected && !folderItem.Syncing)
                    {
                        SyncFileTapped(item);
                    }
                    folderItem.Selected = false;
                }
                ItemListViewItemViewModel fileItem = item as ItemListViewItemViewModel;
                if (fileItem != null)
                {
                    if (fileItem.Selected && !fileItem.Syncing)
                    {
                        SyncFileTapped(item);
                    }
                    fileItem.Selected = false;
                }
            }
            UpdateTitle();
        }

        private void ShareFileTapped(object obj)
        {
            if (obj is ItemListViewItemViewModel item)
            {
                Logger.UserInteraction("User tapped the share button for an item ");
                FileService.ShareItem(item.Item);
            }
            if (obj is FolderListViewItemViewModel folderItem)
            {
                Logger.UserInteraction("User tapped the share button for a folder ");
                FileService.ShareFolder(folderItem.Folder);
            }
        }

        /// <summary>
        /// This toggles the upload mark. For a folder it covers the folder's own items and the
        /// items of its subfolders at every depth. The row is then refreshed so its syncing state
        /// updates.
        /// </summary>
        private void SyncFileTapped(object obj)
        {
            if (obj is FolderListViewItemViewModel folderItem)
            {
                // The direction follows the folder row's Syncing flag and is applied to every item
                // under it, regardless of each item's own mark.
                if (folderItem.Syncing == true)
                {
                    Logger.UserInteraction("User tapped the Cancel sync button on a folder");
                    // Direct items come from GetItems, and deeper ones come from GetAllItems on
                    // each direct subfolder.
                    var itemsToUnmark = FileService.GetItems(folderItem.Folder);
                    foreach (var item in itemsToUnmark)
                    {
                        AerosLinkFileService.UnMarkItemForUpload(item);
                    }
                    var foldersToUnmark = FileService.GetFolders(folderItem.Folder);
                    foreach (var folder in foldersToUnmark)
                    {
                        var subfolderItemsToUnmark = FileService.GetAllItems(folder);
                        foreach (var item in subfolderItemsToUnmark)
                        {
                            AerosLinkFileService.UnMarkItemForUpload(item);
                        }
                    }
                    folderItem.Refresh();
                }
                else
                {
                    Logger.UserInteraction("User tapped the sync button on a folder");
                    var items = FileService.GetItems(folderItem.Folder);
                    foreach (var item in items)
                    {
                        AerosLinkFileService.MarkItemForUpload(item);
                    }
                    var folders = FileService.GetFolders(folderItem.Folder);
                    foreach (var folder in folders)
                    {
                        var subfolderItems = FileService.GetAllItems(folder);
                        foreach (var item in subfolderItems)
                        {
                            AerosLinkFileService.MarkItemForUpload(item);
                        }
                    }
                    folderItem.Refresh();
                }
            }
            if (obj is ItemListViewItemViewModel fileItem)
            {
                if (fileItem.Syncing == true)
                {
                    Logger.UserInteraction("User tapped the Cancel sync button on a item");
                    AerosLinkFileService.UnMarkItemForUpload(fileItem.Item);
                    // File rows use RefreshMarked rather than Refresh to update their mark state.
                    fileItem.RefreshMarked();
                }
                else
                {
                    Logger.UserInteraction("User tapped the sync button on a item");
                    AerosLinkFileService.MarkItemForUpload(fileItem.Item);
                    fileItem.RefreshMarked();
                }
            }
        }
    }
}
