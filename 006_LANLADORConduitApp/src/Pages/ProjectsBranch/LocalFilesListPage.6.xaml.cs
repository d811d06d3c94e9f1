using LANLADOR.ConduitApp.Pages.Bases;
using LANLADOR.ConduitApp.Resources;
using Xamarin.Forms.Xaml;
using Xamarin.Forms;
using LANLADOR.ConduitApp.Models;
using LANLADOR.ConduitApp.ViewModels.FilesBranch;
using LANLADOR.ConduitApp.Enumerators;
using LANLADOR.ConduitApp.MarkupExtensions;
using LANLADOR.ConduitApp.Effects;

namespace LANLADOR.ConduitApp.Pages.ProjectsBranch
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LocalFilesListPage : BasePage
    {
        /// <summary>
        /// Page-level resources take precedence, and the application dictionary is the fallback.
        /// That indexer throws when the key is absent in both places.
        /// </summary>
        private object FindResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }

        private static string Translate(string text)
        {
            return (string)((IMarkupExtension)new TranslateExtension { Text = text }).ProvideValue(null);
        }

        /// <summary>
        /// Builds one list row: a SwipeView whose right-side actions are sync, delete and share,
        /// wrapping a grid with the icon, overlay, name and two divider lines. The bindings have no
        /// source, so every path (SyncFileTapped, IconTapped, Name and so on) resolves against the
        /// row's binding context.
        /// </summary>
        private ViewCell CreateFileCell()
        {
            var base64Converter = (IValueConverter)FindResource("Base64Converter");

            var syncItem = new SwipeItem();
            // A binding to "." with an explicit source hands over the color value itself, not a
            // property of the row.
            syncItem.SetBinding(SwipeItem.BackgroundColorProperty, new Binding(".", source: ColorResources.LANLADORBlueColor));
            syncItem.SetBinding(MenuItem.CommandProperty, new Binding("SyncFileTapped"));
            syncItem.SetBinding(MenuItem.IconImageSourceProperty, new Binding("SyncFileImageSource", converter: base64Converter));
            syncItem.SetBinding(MenuItem.TextProperty, new Binding("SyncFileText"));

            var deleteItem = new SwipeItem();
            deleteItem.SetBinding(SwipeItem.BackgroundColorProperty, new Binding(".", source: ColorResources.Red));
            deleteItem.SetBinding(MenuItem.CommandProperty, new Binding("DeleteFileTapped"));
            // The delete and share icons come from fixed base64 strings passed through the
            // converter. The sync icon, by contrast, is bound per row through SyncFileImageSource.
            deleteItem.SetBinding(MenuItem.IconImageSourceProperty, new Binding(".", converter: base64Converter, source: Base64Images.DeleteBlue));
            // Delete and Share use fixed translated text, while the sync label comes from
            // SyncFileText on each row.
            deleteItem.Text = Translate("Delete");

            var shareItem = new SwipeItem();
            shareItem.SetBinding(SwipeItem.BackgroundColorProperty, new Binding(".", source: ColorResources.Green));
            shareItem.SetBinding(MenuItem.CommandProperty, new Binding("ShareFileTapped"));
            shareItem.SetBinding(MenuItem.IconImageSourceProperty, new Binding(".", converter: base64Converter, source: Base64Images.ShareIcon));
            shareItem.Text = Translate("Share");

            var swipeView = new SwipeView();
            swipeView.RightItems.Add(syncItem);
            swipeView.RightItems.Add(deleteItem);
            swipeView.RightItems.Add(shareItem);

            var grid = new Grid
            {
                Padding = new Thickness(0),
                RowSpacing = 0
            };
            grid.SetBinding(LongPressedEffect.CommandProperty, new Binding("LongPressed"));
            grid.SetBinding(VisualElement.BackgroundColorProperty, new Binding("BackgroundColor"));
            // The effect's command is bound above. The effect only has to be attached for a long
            // press anywhere on the grid to reach LongPressed.
            grid.Effects.Add(new LongPressedEffect());
            // The first column is a fixed 60 units for the icon, and the name takes the remaining
            // width.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(5) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(5) });

            var iconImage = new Image
            {
                Margin = new Thickness(5),
                Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            Grid.SetRow(iconImage, 0);
            Grid.SetColumn(iconImage, 0);
            iconImage.SetBinding(Image.SourceProperty, new Binding("Image"));
            var iconTap = new TapGestureRecognizer();
            iconTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("IconTapped"));
            iconImage.GestureRecognizers.Add(iconTap);
            grid.Children.Add(iconImage);

            var overlayImage = new Image
            {
                Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            // The overlay shares row 0 and column 0 with the icon and is added after it, so it
            // draws on top. It carries its own IconTapped recognizer so that a tap on the overlay
            // runs the same command as a tap on the icon.
            Grid.SetRow(overlayImage, 0);
            Grid.SetColumn(overlayImage, 0);
            overlayImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("OverlayIsVisible"));
            overlayImage.SetBinding(Image.SourceProperty, new Binding("OverlayImage"));
            var overlayTap = new TapGestureRecognizer();
            overlayTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("IconTapped"));
            overlayImage.GestureRecognizers.Add(overlayTap);
            grid.Children.Add(overlayImage);

            var nameLabel = new Label
            {
                Margin = new Thickness(5, 0),
                FontSize = (double)FindResource("Medium"),
                LineBreakMode = LineBreakMode.TailTruncation,
                MaxLines = 2,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            Grid.SetRow(nameLabel, 0);
            Grid.SetColumn(nameLabel, 1);
            nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));
            nameLabel.SetBinding(Label.TextColorProperty, new Binding("TextColor"));
            grid.Children.Add(nameLabel);

            var lighterLine = new BoxView { Margin = new Thickness(0) };
            Grid.SetRow(lighterLine, 1);
            Grid.SetRowSpan(lighterLine, 2);
            Grid.SetColumn(lighterLine, 0);
            Grid.SetColumnSpan(lighterLine, 2);
            // The two divider rows are 5 units each. This line spans both rows, for 10 units, and
            // the base line below covers only the first. Because it is added later, the base line
            // draws over the top half, which leaves a 5-unit lighter strip under a 5-unit base
            // strip.
            lighterLine.SetBinding(VisualElement.BackgroundColorProperty, new Binding(".", source: ColorResources.LighterColor));
            grid.Children.Add(lighterLine);

            var baseLine = new BoxView { Margin = new Thickness(0) };
            Grid.SetRow(baseLine, 1);
            Grid.SetColumn(baseLine, 0);
            Grid.SetColumnSpan(baseLine, 2);
            baseLine.SetBinding(VisualElement.BackgroundColorProperty, new Binding(".", source: ColorResources.BaseColor));
            grid.Children.Add(baseLine);

            swipeView.Content = grid;

            return new ViewCell { View = swipeView };
        }
    }
}
