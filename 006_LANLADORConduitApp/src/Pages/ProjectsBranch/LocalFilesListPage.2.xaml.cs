using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using LANLADOR.ConduitApp.Pages.Bases;
using LANLADOR.ConduitApp.Enums;
using LANLADOR.ConduitApp.Resources;
using LANLADOR.ConduitApp.Rules;
using LANLADOR.ConduitApp.Tools;
using LANLADOR.ConduitApp.Models;
using LANLADOR.ConduitApp.Singletons;
using LANLADOR.ConduitApp.Rules.ConnectivityBranch;
using LANLADOR.ConduitApp.Controls;
using LANLADOR.ConduitApp.Rules.FilesBranch;
using LANLADOR.ConduitApp.Controls.Templates;
using LANLADOR.ConduitApp.Rules.LANLADORDeviceBranch;


namespace LANLADOR.ConduitApp.Pages.ProjectsBranch
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LocalFilesListPage : BasePage
    {
        /// <summary>
        /// Builds the page in code: title bar with cancel, share and sync icons in selection mode,
        /// help icon otherwise in the same last column, over a recycled file list with empty-folder
        /// hint.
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
                FontSize = (double)Application.Current.Resources["Subtitle"],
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
            var retryTap = new TapGestureRecognizer();
            retryTap.SetBinding(TapGestureRecognizer.CommandProperty, "SyncAllTapped");
            uploadEZDriveIcon.GestureRecognizers.Add(retryTap);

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
            var planListTap = new TapGestureRecognizer();
            planListTap.SetBinding(TapGestureRecognizer.CommandProperty, "HelpTapped");
            helpHeaderImage.GestureRecognizers.Add(planListTap);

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
            var selectEachTap = new TapGestureRecognizer();
            selectEachTap.SetBinding(TapGestureRecognizer.CommandProperty, "CancelTapped");
            noFilesListIconImage.GestureRecognizers.Add(selectEachTap);

            outterGrid.Children.Add(noFilesListIconImage);
            Grid.SetRow(noFilesListIconImage, 1);


            var noFilesTitleLabel = new Label()
            {
                FontSize = (double)Application.Current.Resources["Subtitle"],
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
    }
}
