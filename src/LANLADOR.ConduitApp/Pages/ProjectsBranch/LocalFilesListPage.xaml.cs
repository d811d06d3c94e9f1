/*
 * Builds a local file browser page entirely in code and drives it from a
 * LocalFilesListPageViewModel. Each constructor first builds the resources, title bar and list,
 * then creates the view model, optionally for one folder, and makes it the BindingContext. From
 * then on, every binding given only a path reads from the view model. The list picks a folder or
 * item cell through a template selector, and selecting a row clears the selection and runs that
 * row's OnTap. The title bar switches between selection actions and a help icon by
 * InSelectionMode, and the back button is held while the view model is busy.
 */
using Microsoft.AppCenter.Crashes;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using LANLADOR.ConduitApp.Classes;
using LANLADOR.ConduitApp.Pages.Bases;
using LANLADOR.ConduitApp.ViewModels.PageViewModels.ProjectsBranch;
using LANLADOR.ConduitApp.ViewModels.ControlsViewModels;
using LANLADOR.ConduitApp.Resources;
using LANLADOR.ConduitApp.Tools;
using LANLADOR.ConduitApp.Controls;
using LANLADOR.ConduitApp.Controls.Templates;
using System.IO.Compression;
using ResX = LANLADOR.ConduitApp.Resources;
using LANLADOR.ConduitApp.Popups;
using LANLADOR.ConduitApp.Effects;
using LANLADOR.ConduitApp.MarkupExtensions;

namespace LANLADOR.ConduitApp.Pages.ProjectsBranch
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LocalFilesListPage : BasePage
    {
        #region -- Private fields                    --

        /// <summary>
        /// Assigned only in the constructors, after InitializeComponent has run, and never
        /// replaced.
        /// </summary>
        private readonly LocalFilesListPageViewModel ViewModel;

        #endregion

        #region -- Constructors                --

        public LocalFilesListPage() : base(true)
        {
            // The UI is built before any BindingContext exists; its path bindings attach once
            // BindingContext is set below.
            InitializeComponent();

            ViewModel = new LocalFilesListPageViewModel();

            this.BindingContext = ViewModel;
        }

        /// <summary>
        /// Same order as the parameterless constructor, but the view model is created for the given
        /// folder.
        /// </summary>
        public LocalFilesListPage(Folder folder) : base(true)
        {
            InitializeComponent();

            ViewModel = new LocalFilesListPageViewModel(folder);

            this.BindingContext = ViewModel;
        }
        #endregion

        #region -- Row actions                --

        // What the rows are built with: any row can be selected, and each row runs its own
        // cancel, share, sync and retry, so none is handed in here.
        private bool CanSelectFolder => true;
        /// <summary>
        /// Read by the template factories each time a cell is created, so a cell gets the value of
        /// that moment rather than a live binding; the null check returns false if no view model is
        /// set yet.
        /// </summary>
        private bool InSelectionMode => ViewModel?.InSelectionMode ?? false;
        private System.Windows.Input.ICommand CancelTapped => null;
        private System.Windows.Input.ICommand ShareFolderTapped => null;
        private System.Windows.Input.ICommand SyncFolderTapped => null;
        private System.Windows.Input.ICommand ShareItemTapped => null;
        private System.Windows.Input.ICommand SyncItemTapped => null;
        private System.Windows.Input.ICommand RetryClicked => null;

        #endregion

        #region Private Constants
        const string className = nameof(LocalFilesListPage);

        #endregion

        #region Protected Methods
        /// <summary>
        /// Returning true marks the back press as handled, so the page stays open.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            // Any other binding context falls back to the default back handling.
            if (!(BindingContext is LocalFilesListPageViewModel viewModel)) return base.OnBackButtonPressed();

            // A busy view model swallows the back press; otherwise normal navigation applies.
            if (viewModel.IsBusy) return true;
            return base.OnBackButtonPressed();
        }
        #endregion

        #region -- Event handlers                --

        /// <summary>
        /// Turns a list selection into a tap command, so rows act as buttons instead of staying
        /// selected.
        /// </summary>
        private void ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Setting SelectedItem to null below raises this event again; this check ends that
            // second call at once.
            if ((sender as ListView).SelectedItem != null)
            {
                ListViewItemViewModel itemVM = (sender as ListView).SelectedItem as ListViewItemViewModel;

                if (itemVM != null)
                {
                    (sender as ListView).SelectedItem = null;
                    // The selection was cleared just before, so the same row fires again on its
                    // next tap; the item view model is passed to its own OnTap.
                    itemVM.OnTap?.Execute(itemVM);
                }
            }
        }
        #endregion

        /// <summary>
        /// The selector is added after the two templates because it reads them back out of
        /// Resources. The title row is 35 high, with a star column and three 45-wide columns.
        /// Cancel, share and sync show only in selection mode, while help shares column 3 with sync
        /// through an inverted binding, so one of the two shows at a time. Paths such as
        /// CancelTapped resolve on the view model, not on this page's properties. Content rows
        /// weigh .25, 1, 1 and .25, so 500 units of height split 50, 200, 200, 50. The list spans
        /// all four rows, so the empty-folder icon and text lie over its middle.
        /// </summary>
        private void InitializeComponent()
        {
            Resources = new ResourceDictionary
            {
                { "FolderTemplate", new DataTemplate(() =>
                {
                    return new LocalFolderCell(this.CanSelectFolder, this.CancelTapped, this.ShareFolderTapped, this.SyncFolderTapped, this.InSelectionMode);
                }) },
                { "ItemTemplate", new DataTemplate(() =>
                {
                    return new LocalItemCell(this.CanSelectFolder, this.CancelTapped, this.ShareItemTapped, this.SyncItemTapped,this.RetryClicked, this.InSelectionMode);
                }) },
            };

            Resources.Add("FileExplorerTemplateSelector", new FileExplorerTemplateSelector()
            {
                FolderTemplate = (DataTemplate)this.Resources["FolderTemplate"],
                ItemTemplate = (DataTemplate)this.Resources["ItemTemplate"],
            });

            this.BackgroundColor = ColorResources.PrimaryColor;


            Grid grid = new Grid()
            {
                RowDefinitions =
                {
                    new RowDefinition() { Height = new GridLength(35)},
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition()  { Width = new GridLength(1, GridUnitType.Star),  },
                    new ColumnDefinition()  { Width = new GridLength(45) },
                    new ColumnDefinition()  { Width = new GridLength(45) },
                    new ColumnDefinition()  { Width = new GridLength(45) }
                }
            };

            var titleSpaceLabel = new Label()
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = (OnPlatform<double>)Application.Current.Resources["Subtitle"],
                HorizontalOptions = LayoutOptions.Center,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            titleSpaceLabel.SetBinding(Label.TextProperty, BindingExtensions.CreateOneWayBinding("Title"));
            titleSpaceLabel.SetBinding(Label.TextColorProperty, BindingExtensions.CreateOneWayBinding(ColorResources.LANLADORBlueTextColor));
            titleSpaceLabel.VerticalOptions = LayoutOptions.Center;
            grid.Children.Add(titleSpaceLabel);
            Grid.SetColumn(titleSpaceLabel, 0);
            titleSpaceLabel.SetBinding(Grid.ColumnSpanProperty, "TitleColumnSpan");

            var cancelIcon = new Image()
            {
                Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            cancelIcon.SetBinding(Image.SourceProperty, BindingExtensions.CreateOneWayBinding(Base64Images.CancelIcon, converter: (Xamarin.Forms.IValueConverter)Application.Current.Resources["Base64Converter"]));
            cancelIcon.SetBinding(Image.IsVisibleProperty, BindingExtensions.CreateOneWayBinding("InSelectionMode"));
            cancelIcon.VerticalOptions = LayoutOptions.FillAndExpand;

            //Tap gesture
            var cancelIconTap = new TapGestureRecognizer();
            cancelIconTap.SetBinding(TapGestureRecognizer.CommandProperty, "CancelTapped");
            cancelIcon.GestureRecognizers.Add(cancelIconTap);

            grid.Children.Add(cancelIcon);
            Grid.SetColumn(cancelIcon, 1);


            var shareIcon = new Image()
            {
                Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            shareIcon.SetBinding(Image.SourceProperty, BindingExtensions.CreateOneWayBinding(Base64Images.ShareIcon, converter: (Xamarin.Forms.IValueConverter)Application.Current.Resources["Base64Converter"]));
            shareIcon.SetBinding(Image.IsVisibleProperty, BindingExtensions.CreateOneWayBinding("InSelectionMode"));
            shareIcon.VerticalOptions = LayoutOptions.FillAndExpand;

            var shareIconTap = new TapGestureRecognizer();
            shareIconTap.SetBinding(TapGestureRecognizer.CommandProperty, "ShareAllTapped");
            shareIcon.GestureRecognizers.Add(shareIconTap);

            grid.Children.Add(shareIcon);
            Grid.SetColumn(shareIcon, 2);



            var uploadEZDriveIcon = new Image()
            {
                Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            uploadEZDriveIcon.SetBinding(Image.SourceProperty, BindingExtensions.CreateOneWayBinding(Base64Images.UploadEzDriveIcon, converter: (Xamarin.Forms.IValueConverter)Application.Current.Resources["Base64Converter"]));
            uploadEZDriveIcon.SetBinding(Image.IsVisibleProperty, BindingExtensions.CreateOneWayBinding("InSelectionMode"));
            uploadEZDriveIcon.VerticalOptions = LayoutOptions.FillAndExpand;

            //Tap gesture
            var uploadEZDriveIconTap = new TapGestureRecognizer();
            uploadEZDriveIconTap.SetBinding(TapGestureRecognizer.CommandProperty, "SyncAllTapped");
            uploadEZDriveIcon.GestureRecognizers.Add(uploadEZDriveIconTap);

            grid.Children.Add(uploadEZDriveIcon);
            Grid.SetColumn(uploadEZDriveIcon, 3);

            var helpHeaderImage = new Image
            {
                Aspect = Aspect.AspectFit,
                Margin = new Thickness(2.5),
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };
            helpHeaderImage.SetBinding(Image.IsVisibleProperty, new Binding("InSelectionMode", converter: (IValueConverter)Application.Current.Resources["InverseBooleanConverter"]));
            helpHeaderImage.SetBinding(Image.SourceProperty, BindingExtensions.CreateOneWayBinding(Base64Images.WhiteHelpIcon, converter: (IValueConverter)Application.Current.Resources["Base64Converter"]));
            helpHeaderImage.VerticalOptions = LayoutOptions.FillAndExpand;

            //Tap gesture
            var helpHeaderImageTap = new TapGestureRecognizer();
            helpHeaderImageTap.SetBinding(TapGestureRecognizer.CommandProperty, "HelpTapped");
            helpHeaderImage.GestureRecognizers.Add(helpHeaderImageTap);

            grid.Children.Add(helpHeaderImage);
            Grid.SetColumn(helpHeaderImage, 3);

            //Add the whole grid as the title view
            this.SetValue(NavigationPage.TitleViewProperty, grid);


            Grid outterGrid = new Grid()
            {
                Margin = new Thickness(10),
                ColumnDefinitions =
                {
                    new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) },
                },
                RowDefinitions =
                {
                    new RowDefinition() { Height = new GridLength(.25, GridUnitType.Star) },
                    new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) },
                    new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) },
                    new RowDefinition() { Height = new GridLength(.25, GridUnitType.Star) },
                }
            };

            var fileListView = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                ItemTemplate = (FileExplorerTemplateSelector)this.Resources["FileExplorerTemplateSelector"]
            };
            fileListView.SetBinding(ItemsView<Cell>.ItemsSourceProperty, new Binding("Items"));
            fileListView.RowHeight = 60;
            fileListView.Margin = new Thickness(0);
            fileListView.ItemSelected += ItemSelected;

            outterGrid.Children.Add(fileListView);
            Grid.SetRow(fileListView, 0);
            Grid.SetRowSpan(fileListView, 4);
            Grid.SetColumn(fileListView, 0);


            var noFilesListIconImage = new Image
            {
                Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            noFilesListIconImage.SetBinding(Image.IsVisibleProperty, new Binding("NoFilesOnDevice"));
            noFilesListIconImage.SetBinding(Image.SourceProperty, BindingExtensions.CreateOneWayBinding(Base64Images.EmptyFolderIcon, converter: (Xamarin.Forms.IValueConverter)Application.Current.Resources["Base64Converter"]));
            noFilesListIconImage.VerticalOptions = LayoutOptions.FillAndExpand;

            //Tap gesture
            var noFilesListIconImageTap = new TapGestureRecognizer();
            noFilesListIconImageTap.SetBinding(TapGestureRecognizer.CommandProperty, "CancelTapped");
            noFilesListIconImage.GestureRecognizers.Add(noFilesListIconImageTap);

            outterGrid.Children.Add(noFilesListIconImage);
            Grid.SetRow(noFilesListIconImage, 1);


            var noFilesTitleLabel = new Label()
            {
                FontSize = (OnPlatform<double>)Application.Current.Resources["Subtitle"],
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center
            };
            noFilesTitleLabel.SetBinding(Label.IsVisibleProperty, BindingExtensions.CreateOneWayBinding("NoFilesOnDevice"));
            noFilesTitleLabel.Text = "NoFilesAreCurrentlySavedInTheAppOffloadSomeFromYourBraviLin".Translate();
            noFilesTitleLabel.SetBinding(Label.TextColorProperty, BindingExtensions.CreateOneWayBinding(ColorResources.PrimaryTextColor));
            noFilesTitleLabel.VerticalOptions = LayoutOptions.Start;

            outterGrid.Children.Add(noFilesTitleLabel);
            Grid.SetRow(noFilesTitleLabel, 2);
            Grid.SetColumn(noFilesTitleLabel, 0);
            noFilesTitleLabel.Margin = new Thickness(20);

            //Set the whole grid as the Content
            this.Content = outterGrid;

        }
        #region Item Template
        /// <summary>
        /// Looks in the page's own resources first, then in the application-wide dictionary, so a
        /// page entry of the same key wins.
        /// </summary>
        private object FindResource(string key)
        {
            // The null check lets the lookup go straight to the application dictionary when the
            // page has no resources yet.
            if (Resources != null && Resources.TryGetValue(key, out var value)) return value;
            return Application.Current.Resources[key];
        }

        /// <summary>
        /// A template builds a fresh swipe row each time the list asks for one; CreateFileCell
        /// below builds a single row directly.
        /// </summary>
        private DataTemplate CreateFileItemTemplate()
        {
            return new DataTemplate(() =>
            {
                // Resolved inside the factory, so each created cell looks the converter and the
                // Large size up again.
                var base64Converter = (IValueConverter)FindResource("Base64Converter");
                var largeFontSize = (double)FindResource("Large");

                var syncItem = new SwipeItem();
                // With "." and a source, the bound value is the source object itself, here a fixed
                // color; the sync icon and text instead come from the row's own view model.
                syncItem.SetBinding(SwipeItem.BackgroundColorProperty, new Binding(".", source: ColorResources.LANLADORBlueColor));
                syncItem.SetBinding(MenuItem.CommandProperty, new Binding("SyncFileTapped"));
                syncItem.SetBinding(MenuItem.IconImageSourceProperty, new Binding("SyncFileImageSource", converter: base64Converter));
                syncItem.SetBinding(MenuItem.TextProperty, new Binding("SyncFileText"));

                var deleteItem = new SwipeItem();
                deleteItem.SetBinding(SwipeItem.BackgroundColorProperty, new Binding(".", source: ColorResources.Red));
                deleteItem.SetBinding(MenuItem.CommandProperty, new Binding("DeleteFileTapped"));
                deleteItem.SetBinding(MenuItem.IconImageSourceProperty, new Binding(".", converter: base64Converter, source: Base64Images.DeleteBlue));
                // Fixed text from the translation key, set once when the cell is created.
                deleteItem.Text = (string)new TranslateExtension { Text = "Delete" }.ProvideValue(null);

                var shareItem = new SwipeItem();
                shareItem.SetBinding(SwipeItem.BackgroundColorProperty, new Binding(".", source: ColorResources.Green));
                shareItem.SetBinding(MenuItem.CommandProperty, new Binding("ShareFileTapped"));
                shareItem.SetBinding(MenuItem.IconImageSourceProperty, new Binding(".", converter: base64Converter, source: Base64Images.ShareIcon));
                shareItem.Text = (string)new TranslateExtension { Text = "Share" }.ProvideValue(null);

                // All three actions are revealed by swiping on the right side, in the order they
                // are added: sync, delete, share.
                var swipeView = new SwipeView();
                swipeView.RightItems.Add(syncItem);
                swipeView.RightItems.Add(deleteItem);
                swipeView.RightItems.Add(shareItem);

                var grid = new Grid
                {
                    Padding = new Thickness(0),
                    RowSpacing = 0
                };
                // The effect reads its command from this attached property, which is bound to the
                // row's LongPressed.
                grid.SetBinding(LongPressedEffect.CommandProperty, new Binding("LongPressed"));
                grid.SetBinding(VisualElement.BackgroundColorProperty, new Binding("BackgroundColor"));
                grid.Effects.Add(new LongPressedEffect());
                // Weights 2 and 1 split the width in thirds: on 300 units the name gets 200 and
                // the count 100.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                // Heights 50 + 5 + 5 with zero row spacing give 60, the RowHeight the list sets.
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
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

                // Spans both 5-high rows, so a 10-unit strip sits under the text.
                var separator = new BoxView { Margin = new Thickness(0) };
                Grid.SetRow(separator, 1);
                Grid.SetRowSpan(separator, 2);
                Grid.SetColumn(separator, 0);
                Grid.SetColumnSpan(separator, 2);
                separator.SetBinding(VisualElement.BackgroundColorProperty, new Binding(".", source: ColorResources.LighterColor));
                grid.Children.Add(separator);

                // Added after the separator and covering only row 1, so it draws over the upper
                // half. The strip then shows the base color on top and the lighter color below.
                var baseLine = new BoxView { Margin = new Thickness(0) };
                Grid.SetRow(baseLine, 1);
                Grid.SetColumn(baseLine, 0);
                Grid.SetColumnSpan(baseLine, 2);
                baseLine.SetBinding(VisualElement.BackgroundColorProperty, new Binding(".", source: ColorResources.BaseColor));
                grid.Children.Add(baseLine);

                swipeView.Content = grid;

                return new ViewCell { View = swipeView };
            });
        }
        #endregion
        /// <summary>
        /// Goes through the IMarkupExtension interface with no service provider and casts the
        /// result to string.
        /// </summary>
        private static string Translate(string text)
        {
            return (string)((IMarkupExtension)new TranslateExtension { Text = text }).ProvideValue(null);
        }

        /// <summary>
        /// Same swipe actions and divider layout as the template rows, but built once and with an
        /// icon column in place of a count.
        /// </summary>
        private ViewCell CreateFileCell()
        {
            // Looked up when the cell is built, with the page's resources taking precedence.
            var base64Converter = (IValueConverter)FindResource("Base64Converter");

            var syncItem = new SwipeItem();
            syncItem.SetBinding(SwipeItem.BackgroundColorProperty, new Binding(".", source: ColorResources.LANLADORBlueColor));
            syncItem.SetBinding(MenuItem.CommandProperty, new Binding("SyncFileTapped"));
            syncItem.SetBinding(MenuItem.IconImageSourceProperty, new Binding("SyncFileImageSource", converter: base64Converter));
            syncItem.SetBinding(MenuItem.TextProperty, new Binding("SyncFileText"));

            var deleteItem = new SwipeItem();
            deleteItem.SetBinding(SwipeItem.BackgroundColorProperty, new Binding(".", source: ColorResources.Red));
            deleteItem.SetBinding(MenuItem.CommandProperty, new Binding("DeleteFileTapped"));
            deleteItem.SetBinding(MenuItem.IconImageSourceProperty, new Binding(".", converter: base64Converter, source: Base64Images.DeleteBlue));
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
            grid.Effects.Add(new LongPressedEffect());
            // A fixed 60-wide icon column, with the name taking the remaining width.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            // The first row takes whatever height the two 5-high divider rows leave over.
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

            // Added after the icon in the same cell, so when visible it draws on top of it.
            var overlayImage = new Image
            {
                Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            Grid.SetRow(overlayImage, 0);
            Grid.SetColumn(overlayImage, 0);
            // Shown or hidden by the row's OverlayIsVisible, while the icon underneath stays in
            // place.
            overlayImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("OverlayIsVisible"));
            overlayImage.SetBinding(Image.SourceProperty, new Binding("OverlayImage"));
            var overlayTap = new TapGestureRecognizer();
            // Bound to the same IconTapped command as the icon, so a tap acts the same whichever
            // image is on top.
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

            // Same two-tone divider as the template rows: this strip covers both thin rows, and
            // the base line below overdraws the upper one.
            var lighterLine = new BoxView { Margin = new Thickness(0) };
            Grid.SetRow(lighterLine, 1);
            Grid.SetRowSpan(lighterLine, 2);
            Grid.SetColumn(lighterLine, 0);
            Grid.SetColumnSpan(lighterLine, 2);
            lighterLine.SetBinding(VisualElement.BackgroundColorProperty, new Binding(".", source: ColorResources.LighterColor));
            grid.Children.Add(lighterLine);

            var baseLine = new BoxView { Margin = new Thickness(0) };
            Grid.SetRow(baseLine, 1);
            Grid.SetColumn(baseLine, 0);
            Grid.SetColumnSpan(baseLine, 2);
            baseLine.SetBinding(VisualElement.BackgroundColorProperty, new Binding(".", source: ColorResources.BaseColor));
            grid.Children.Add(baseLine);

            swipeView.Content = grid;

            // The swipe view wraps the whole grid, so swiping anywhere on the row reveals the
            // actions.
            return new ViewCell { View = swipeView };
        }
    }
}
