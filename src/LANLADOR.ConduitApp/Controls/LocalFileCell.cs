using System.Windows.Input;
using LANLADOR.ConduitApp.Converters;
using LANLADOR.ConduitApp.Effects;
using LANLADOR.ConduitApp.Resources;
using Xamarin.Forms;

namespace LANLADOR.ConduitApp.Controls
{
    /// <summary>
    /// What the rows of the Local Files list share. Swiping shows sync, delete and share; a given
    /// share or sync command replaces the row's own (ShareFileTapped, SyncFileTapped) and is run
    /// with the row, and a given cancel or retry command adds a Cancel or Retry action run with
    /// the row. The flags are read once, when the cell is made: a row made in selection mode has
    /// no swipe actions, and only with canSelect does a long press run the row's LongPressed.
    /// </summary>
    public abstract class LocalFileCell : ViewCell
    {
        /// <summary>
        /// Makes the grid, whose first row holds the row's content, the cell's view.
        /// </summary>
        protected void SetRow(Grid grid, bool canSelect, ICommand cancel, ICommand share, ICommand sync, ICommand retry, bool inSelectionMode)
        {
            grid.SetBinding(VisualElement.BackgroundColorProperty, new Binding("BackgroundColor"));
            AddLongPress(grid, canSelect);
            AddDivider(grid, 2);

            var swipeView = new SwipeView { Content = grid };
            if (!inSelectionMode)
            {
                swipeView.RightItems.Add(CreateSyncItem(sync));
                swipeView.RightItems.Add(CreateItem(null, "DeleteFileTapped", ColorResources.Red, Base64Images.DeleteBlue, "Delete"));
                swipeView.RightItems.Add(CreateItem(share, "ShareFileTapped", ColorResources.Green, Base64Images.ShareIcon, "Share"));
                if (cancel != null)
                    swipeView.RightItems.Add(CreateItem(cancel, null, ColorResources.Gray, Base64Images.CancelUploadEzDriveIcon, "Cancel"));
                if (retry != null)
                    swipeView.RightItems.Add(CreateItem(retry, null, ColorResources.LANLADORBlueColor, Base64Images.RefreshIcon, "Retry"));
            }

            View = swipeView;
        }

        private static void AddLongPress(Grid grid, bool canSelect)
        {
            if (!canSelect)
                return;

            grid.SetBinding(LongPressedEffect.CommandProperty, new Binding("LongPressed"));
            grid.Effects.Add(new LongPressedEffect());
        }

        /// <summary>
        /// A 5-unit base-colour line over a 5-unit lighter line, across the last two rows.
        /// </summary>
        private static void AddDivider(Grid grid, int columns)
        {
            grid.Children.Add(new BoxView { Margin = new Thickness(0), BackgroundColor = ColorResources.LighterColor }, 0, columns, 1, 3);
            grid.Children.Add(new BoxView { Margin = new Thickness(0), BackgroundColor = ColorResources.BaseColor }, 0, columns, 1, 2);
        }

        private static SwipeItem CreateSyncItem(ICommand sync)
        {
            var item = CreateItem(sync, "SyncFileTapped", ColorResources.LANLADORBlueColor, null, null);
            item.SetBinding(MenuItem.IconImageSourceProperty, new Binding("SyncFileImageSource", converter: new Base64Converter()));
            item.SetBinding(MenuItem.TextProperty, new Binding("SyncFileText"));
            return item;
        }

        /// <summary>
        /// A given command runs with the row as its parameter; without one the item binds the
        /// row's own command at rowCommandPath.
        /// </summary>
        private static SwipeItem CreateItem(ICommand command, string rowCommandPath, Color background, string base64Icon, string textKey)
        {
            var item = new SwipeItem { BackgroundColor = background };
            if (command != null)
            {
                item.Command = command;
                item.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
            }
            else
            {
                item.SetBinding(MenuItem.CommandProperty, new Binding(rowCommandPath));
            }
            if (base64Icon != null)
                item.IconImageSource = (ImageSource)new Base64Converter().Convert(base64Icon, typeof(ImageSource), null, null);
            if (textKey != null)
                item.Text = textKey.Translate();
            return item;
        }
    }
}
