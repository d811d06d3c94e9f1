/*
 * Builds a folder row on a three-row grid. The name takes two thirds of the width and the item
 * count one third, in a fixed 50-unit row. The grid then goes to SetRow, which binds the
 * background, adds the long press and the divider, and wraps the grid in the swipe actions.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace LANLADOR.ConduitApp.Controls
{
    /// <summary>
    /// A folder row of the Local Files list: name and item count over a divider, bound to a
    /// FolderListViewItemViewModel (Name, ItemsCountLabel, TextColor, BackgroundColor).
    /// </summary>
    public class LocalFolderCell : LocalFileCell
    {
        public LocalFolderCell(bool canSelect, ICommand cancel, ICommand share, ICommand sync, bool inSelectionMode)
        {
            // One Large size, read once, is given to both labels.
            var fontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label));

            // Rows 1 and 2 must stay 5 units high and stay last, because SetRow's divider fills
            // them across both columns.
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

            // Passes null for retry, so a folder row never gets a Retry action; cancel, share and
            // sync work as on file rows.
            SetRow(grid, canSelect, cancel, share, sync, null, inSelectionMode);
        }
    }
}
