/*
 * Builds a file row on a grid with a fixed 60-unit icon column and a name column that fills the
 * rest. The content row takes the height left above two 5-unit divider rows. The icon and an
 * optional overlay share the icon cell, and each has its own tap bound to IconTapped. The grid
 * then goes to SetRow, which adds the background, long press, divider and swipe actions, Retry
 * included when a retry command is given.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace LANLADOR.ConduitApp.Controls
{
    /// <summary>
    /// A file row of the Local Files list: icon (with the inspection overlay on top), name and a
    /// divider, bound to an ItemListViewItemViewModel (Image, OverlayImage, OverlayIsVisible,
    /// IconTapped, Name, TextColor, BackgroundColor).
    /// </summary>
    public class LocalItemCell : LocalFileCell
    {
        public LocalItemCell(bool canSelect, ICommand cancel, ICommand share, ICommand sync, ICommand retry, bool inSelectionMode)
        {
            // The star content row lets the row's height come from the icon and the name; rows 1
            // and 2 are the divider that SetRow adds.
            var grid = new Grid
            {
                Padding = new Thickness(0),
                RowSpacing = 0,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(60) },
                    new ColumnDefinition { Width = GridLength.Star }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = new GridLength(5) },
                    new RowDefinition { Height = new GridLength(5) }
                }
            };

            var iconImage = new Image
            {
                Margin = new Thickness(5),
                Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            iconImage.SetBinding(Image.SourceProperty, new Binding("Image"));
            // Bound to the row's IconTapped, so the item decides what tapping the icon does.
            var iconTap = new TapGestureRecognizer();
            iconTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("IconTapped"));
            iconImage.GestureRecognizers.Add(iconTap);
            grid.Children.Add(iconImage, 0, 0);

            // Added after the icon, in the same cell, so it draws on top of it.
            var overlayImage = new Image
            {
                Margin = new Thickness(5),
                Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            // When OverlayIsVisible is false, only the icon shows in column 0.
            overlayImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("OverlayIsVisible"));
            overlayImage.SetBinding(Image.SourceProperty, new Binding("OverlayImage"));
            // The overlay gets its own tap bound to the same IconTapped, so a tap on it runs the
            // same command as a tap on the icon.
            var overlayTap = new TapGestureRecognizer();
            overlayTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("IconTapped"));
            overlayImage.GestureRecognizers.Add(overlayTap);
            grid.Children.Add(overlayImage, 0, 0);

            var nameLabel = new Label
            {
                Margin = new Thickness(5, 0),
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                LineBreakMode = LineBreakMode.TailTruncation,
                MaxLines = 2,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));
            nameLabel.SetBinding(Label.TextColorProperty, new Binding("TextColor"));
            grid.Children.Add(nameLabel, 1, 0);

            // Unlike the folder row, passes retry through, so a file row can get a Retry action.
            SetRow(grid, canSelect, cancel, share, sync, retry, inSelectionMode);
        }
    }
}
