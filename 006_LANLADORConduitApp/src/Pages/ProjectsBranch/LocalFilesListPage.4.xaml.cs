using LANLADOR.ConduitApp.Helpers;
using LANLADOR.ConduitApp.Logging;
using LANLADOR.ConduitApp.Pages.Bases;
using LANLADOR.ConduitApp.Resources;
using System.IO.Compression;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using LANLADOR.ConduitApp.Extensions;
using ResX = LANLADOR.ConduitApp.Resources;
using LANLADOR.ConduitApp.Popups;
using LANLADOR.ConduitApp.Cards;
using LANLADOR.ConduitApp.Effects;
using LANLADOR.ConduitApp.MarkupExtensions;

namespace LANLADOR.ConduitApp.Pages.ProjectsBranch
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LocalFilesListPage : BasePage
    {
        #region Private Constants
        const string className = nameof(LocalFilesListPage);

        #endregion

        #region ctor
        public LocalFilesListPage()
        {
            InitializeComponent();

            this.BindingContext = new ViewModels.LocalFilesListPageViewModel();
        }
        #endregion

        #region Protected Methods
        protected override bool OnBackButtonPressed()
        {
            // With any other binding context there is no loading state to check, so the default
            // back behaviour applies.
            if (!(BindingContext is ViewModels.LocalFilesListPageViewModel viewModel)) return base.OnBackButtonPressed();

            // Swallow the back press while a load or refresh is in flight, so the page cannot be
            // popped out from under work that still updates its view model. Returning true marks
            // the press as handled.
            if (viewModel.IsLoading || viewModel.IsRefreshing) return true;
            return base.OnBackButtonPressed();
        }
        #endregion

        #region Item Template
        private object FindResource(string key)
        {
            // A key defined on this page shadows the application-wide one. If neither defines it,
            // the application indexer throws rather than returning null.
            if (Resources != null && Resources.TryGetValue(key, out var value)) return value;
            return Application.Current.Resources[key];
        }

        private DataTemplate CreateFileItemTemplate()
        {
            return new DataTemplate(() =>
            {
                // Both resources are looked up inside the factory, so each cell created from the
                // template reads the current values. The casts throw if a resource of another type
                // is stored under either key.
                var base64Converter = (IValueConverter)FindResource("Base64Converter");
                var largeFontSize = (double)FindResource("Large");

                var syncItem = new SwipeItem();
                // Fixed colours and images are bound with "." against an explicit source instead
                // of being assigned. Only the command and the sync icon and text come from the
                // row's item.
                syncItem.SetBinding(SwipeItem.BackgroundColorProperty, new Binding(".", source: ColorResources.LANLADORBlueColor));
                syncItem.SetBinding(MenuItem.CommandProperty, new Binding("SyncFileTapped"));
                syncItem.SetBinding(MenuItem.IconImageSourceProperty, new Binding("SyncFileImageSource", converter: base64Converter));
                syncItem.SetBinding(MenuItem.TextProperty, new Binding("SyncFileText"));

                var deleteItem = new SwipeItem();
                deleteItem.SetBinding(SwipeItem.BackgroundColorProperty, new Binding(".", source: ColorResources.Red));
                deleteItem.SetBinding(MenuItem.CommandProperty, new Binding("DeleteFileTapped"));
                deleteItem.SetBinding(MenuItem.IconImageSourceProperty, new Binding(".", converter: base64Converter, source: Base64Images.DeleteBlue));
                // Delete and share captions are translated once per created cell and are not
                // bound. A language change only reaches cells created afterwards.
                deleteItem.Text = (string)new TranslateExtension { Text = "Delete" }.ProvideValue(null);

                var shareItem = new SwipeItem();
                shareItem.SetBinding(SwipeItem.BackgroundColorProperty, new Binding(".", source: ColorResources.Green));
                shareItem.SetBinding(MenuItem.CommandProperty, new Binding("ShareFileTapped"));
                shareItem.SetBinding(MenuItem.IconImageSourceProperty, new Binding(".", converter: base64Converter, source: Base64Images.ShareIcon));
                shareItem.Text = (string)new TranslateExtension { Text = "Share" }.ProvideValue(null);

                var swipeView = new SwipeView();
                // Actions are listed in this order, so sync sits first among the right-hand swipe
                // items, followed by delete and share.
                swipeView.RightItems.Add(syncItem);
                swipeView.RightItems.Add(deleteItem);
                swipeView.RightItems.Add(shareItem);

                var grid = new Grid
                {
                    Padding = new Thickness(0),
                    RowSpacing = 0
                };
                // The long-press command is read by the effect added below, so the effect has to
                // stay in the grid's effect list for the binding to do anything.
                grid.SetBinding(LongPressedEffect.CommandProperty, new Binding("LongPressed"));
                grid.SetBinding(VisualElement.BackgroundColorProperty, new Binding("BackgroundColor"));
                grid.Effects.Add(new LongPressedEffect());
                // Name and count share the width 2:1, e.g. 200 and 100 units out of 300.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
                // The two 5-unit rows form a 10-unit strip under the 50-unit content row.
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(5) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(5) });

                var nameLabel = new Label
                {
                    Margin = new Thickness(5, 0),
                    FontSize = largeFontSize,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    MaxLines = 2,
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetRow(nameLabel, 0);
                Grid.SetColumn(nameLabel, 0);
                nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));
                nameLabel.SetBinding(Label.TextColorProperty, new Binding("TextColor"));
                grid.Children.Add(nameLabel);

                var countLabel = new Label
                {
                    Margin = new Thickness(5, 0),
                    FontSize = largeFontSize,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetRow(countLabel, 0);
                Grid.SetColumn(countLabel, 1);
                countLabel.SetBinding(Label.TextProperty, new Binding("ItemsCountLabel"));
                countLabel.SetBinding(Label.TextColorProperty, new Binding("TextColor"));
                grid.Children.Add(countLabel);

                var separator = new BoxView { Margin = new Thickness(0) };
                Grid.SetRow(separator, 1);
                // The separator fills both lower rows, 10 units high. The base line is added after
                // it and covers only the first of them, so the separator colour shows just in the
                // last 5 units.
                Grid.SetRowSpan(separator, 2);
                Grid.SetColumn(separator, 0);
                Grid.SetColumnSpan(separator, 2);
                separator.SetBinding(VisualElement.BackgroundColorProperty, new Binding(".", source: ColorResources.LighterColor));
                grid.Children.Add(separator);

                var baseLine = new BoxView { Margin = new Thickness(0) };
                Grid.SetRow(baseLine, 1);
                Grid.SetColumn(baseLine, 0);
                Grid.SetColumnSpan(baseLine, 2);
                baseLine.SetBinding(VisualElement.BackgroundColorProperty, new Binding(".", source: ColorResources.BaseColor));
                grid.Children.Add(baseLine);

                swipeView.Content = grid;

                // The swipe view must be the cell's root so the whole row swipes, with the grid as
                // its content.
                return new ViewCell { View = swipeView };
            });
        }
        #endregion
    }
}
