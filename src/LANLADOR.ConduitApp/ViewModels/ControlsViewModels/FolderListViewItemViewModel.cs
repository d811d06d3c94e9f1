/*
 * Folder row: Name, counts and Syncing are read from the wrapped Folder. Refresh replaces that
 * Folder with a new one built from the same relative path and re-raises every property that
 * depends on it.
 */
using System;
using LANLADOR.ConduitApp.Classes;
using Xamarin.Forms;

namespace LANLADOR.ConduitApp.ViewModels.ControlsViewModels
{
    public class FolderListViewItemViewModel : FileListViewItemViewModel
    {
        public FolderListViewItemViewModel(Folder folder, Command delete, Command tap, Command sync, Command share, Command longPress,
            Tuple<Color, Color> selectedColors, Tuple<Color, Color> normalColors, Tuple<Color, Color> syncingColors, bool selected = false)
            : base(delete, tap, sync, share, longPress, selectedColors, normalColors, syncingColors, selected)
        {
            Folder = folder;
        }

        public Folder Folder { get; private set; }

        public string ItemsCountLabel => Folder.NumberOfItems.ToString();

        public override string Name => Folder.Name;

        public string NumberOfMarkedItemsString => Folder.NumberOfMarkedItems.ToString();

        /// <summary>
        /// Any marked item makes the whole folder count as syncing; for example, 1 marked item out
        /// of 10 is enough.
        /// </summary>
        public override bool Syncing => Folder.NumberOfMarkedItems > 0;

        /// <summary>
        /// Counts the folder's items and marks again.
        /// </summary>
        public void Refresh()
        {
            Folder = new Folder(Folder.RelativePath);
            RaisePropertyChanged(nameof(ItemsCountLabel));
            RaisePropertyChanged(nameof(NumberOfMarkedItemsString));
            // Raised after the new Folder is assigned, so Syncing and the colours reflect the new
            // mark count.
            RaiseStateChanged();
        }
    }
}
