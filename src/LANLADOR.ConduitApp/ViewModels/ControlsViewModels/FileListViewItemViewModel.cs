/*
 * Abstract row view model for the file lists: it wraps the page's commands so each receives this
 * row as its parameter, and it derives text colour, background colour, sync icon and sync label
 * from two flags, Selected and the subclass's Syncing. All of those are computed on read, so after
 * Syncing changes a subclass calls RaiseStateChanged to refresh the bindings.
 */
using System;
using LANLADOR.AppKit.Core.Resources;
using LANLADOR.ConduitApp.Resources;
using Xamarin.Forms;

namespace LANLADOR.ConduitApp.ViewModels.ControlsViewModels
{
    /// <summary>
    /// A row of the file lists, folder or item. Each command runs the page's command with the row.
    /// The colour pairs are (text, background): selected, normal, and marked for upload.
    /// </summary>
    public abstract class FileListViewItemViewModel : ListViewItemViewModel
    {
        private readonly Tuple<Color, Color> SelectedColors;
        private readonly Tuple<Color, Color> NormalColors;
        private readonly Tuple<Color, Color> SyncingColors;
        private bool selected;

        protected FileListViewItemViewModel(Command delete, Command tap, Command sync, Command share, Command longPress,
            Tuple<Color, Color> selectedColors, Tuple<Color, Color> normalColors, Tuple<Color, Color> syncingColors, bool selected)
        {
            // The wrappers capture this, so the page's command receives the row object; tap is
            // stored unwrapped.
            DeleteFileTapped = new Command(() => delete.Execute(this));
            OnTap = tap;
            SyncFileTapped = new Command(() => sync.Execute(this));
            ShareFileTapped = new Command(() => share.Execute(this));
            LongPressed = new Command(() => longPress.Execute(this));
            SelectedColors = selectedColors;
            NormalColors = normalColors;
            SyncingColors = syncingColors;
            // Written to the field directly, so no change events fire during construction.
            this.selected = selected;
        }

        public Command DeleteFileTapped { get; }
        public Command LongPressed { get; }
        public Command ShareFileTapped { get; }
        public Command SyncFileTapped { get; }

        public abstract string Name { get; }

        /// <summary>
        /// Marked for upload.
        /// </summary>
        public abstract bool Syncing { get; }

        public bool Selected
        {
            get => selected;
            set
            {
                selected = value;
                RaiseStateChanged();
            }
        }

        public Color TextColor => Colors.Item1;
        public Color BackgroundColor => Colors.Item2;
        /// <summary>
        /// These two skip Syncing: a row that is marked but not selected gets the normal pair here,
        /// while TextColor and BackgroundColor give it the syncing pair.
        /// </summary>
        public Color TextColorIgnoringSyncStatus => (Selected ? SelectedColors : NormalColors).Item1;
        public Color BackgroundColorIgnoringSyncStatus => (Selected ? SelectedColors : NormalColors).Item2;
        public string SyncFileImageSource => Syncing ? Base64Images.CancelUploadEzDriveIcon : Base64Images.UploadEzDriveIcon;
        public string SyncFileText => Syncing ? Translations.Cancel : Translations.EZDrive;

        /// <summary>
        /// Selection wins over sync state: a selected row that is also marked shows the selected
        /// pair.
        /// </summary>
        private Tuple<Color, Color> Colors => Selected ? SelectedColors : Syncing ? SyncingColors : NormalColors;

        protected void RaiseStateChanged()
        {
            // Raises every property that depends on Selected or Syncing, since they are computed
            // and cannot notify on their own.
            foreach (var name in new[] { nameof(Selected), nameof(Syncing), nameof(TextColor), nameof(BackgroundColor), nameof(TextColorIgnoringSyncStatus),
                nameof(BackgroundColorIgnoringSyncStatus), nameof(SyncFileImageSource), nameof(SyncFileText) })
            {
                RaisePropertyChanged(name);
            }
        }
    }
}
