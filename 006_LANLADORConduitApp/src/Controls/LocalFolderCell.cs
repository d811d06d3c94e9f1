using System.Windows.Input;
using LANLADOR.ConduitApp.Converters;
using LANLADOR.ConduitApp.Effects;
using LANLADOR.ConduitApp.Resources;
using Xamarin.Forms;

namespace LANLADOR.ConduitApp.Controls
{
    /// <summary>
    /// A folder row of the Local Files list: name and item count over a divider, bound to a
    /// FolderListViewItemViewModel (Name, ItemsCountLabel, TextColor, BackgroundColor). Swiping
    /// shows sync, delete and share; a given share or sync command replaces the row's own
    /// (ShareFileTapped, SyncFileTapped) and is run with the row, and a given cancel command
    /// adds a Cancel action run with the row. The flags are read once, when the cell is made: a
    /// row made in selection mode has no swipe actions, and only with canSelect does a long
    /// press run the row's LongPressed.
    /// </summary>
    public class LocalFolderCell : ViewCell
    {
        public LocalFolderCell(bool canSelect, ICommand cancel, ICommand share, ICommand sync, bool inSelectionMode)
        {
            var fontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label));

            var grid = new Grid
            {
                Padding = new Thickness(0),
                RowSpacing = 0,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(50) },
                    new RowDefinition { Height = new GridLength(5) },
                    new RowDefinition { Height = new GridLength(5) }
                }
            };
            grid.SetBinding(VisualElement.BackgroundColorProperty, new Binding("BackgroundColor"));
            AddLongPress(grid, canSelect);

            var nameLabel = new Label
            {
                Margin = new Thickness(5, 0),
                FontSize = fontSize,
                LineBreakMode = LineBreakMode.TailTruncation,
                MaxLines = 2,
                VerticalOptions = LayoutOptions.Center
            };
            nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));
            nameLabel.SetBinding(Label.TextColorProperty, new Binding("TextColor"));
            grid.Children.Add(nameLabel, 0, 0);

            var countLabel = new Label
            {
                Margin = new Thickness(5, 0),
                FontSize = fontSize,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Center
            };
            countLabel.SetBinding(Label.TextProperty, new Binding("ItemsCountLabel"));
            countLabel.SetBinding(Label.TextColorProperty, new Binding("TextColor"));
            grid.Children.Add(countLabel, 1, 0);

            AddDivider(grid, 2);

            var swipeView = new SwipeView { Content = grid };
            if (!inSelectionMode)
            {
                swipeView.RightItems.Add(CreateSyncItem(sync));
                swipeView.RightItems.Add(CreateItem(null, "DeleteFileTapped", ColorResources.Red, Base64Images.DeleteBlue, "Delete"));
                swipeView.RightItems.Add(CreateItem(share, "ShareFileTapped", ColorResources.Green, Base64Images.ShareIcon, "Share"));
                if (cancel != null)
                    swipeView.RightItems.Add(CreateItem(cancel, null, ColorResources.Gray, Base64Images.CancelUploadEzDriveIcon, "Cancel"));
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
