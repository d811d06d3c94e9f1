namespace LANLADOR.ConduitApp.Popups
{
    #region  Using Directives

    using System.Collections.Generic;
    using LANLADOR.ConduitApp.Pages.Bases;
    using LANLADOR.ConduitApp.ViewModels.PopupViewModels;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    #endregion Using Directives

    /// <summary>
    /// Images Carousel Popup
    /// </summary>
    [XamlCompilation( XamlCompilationOptions.Compile )]
    public partial class ImagesCarouselPopup : BasePopup
    {
        #region  Private Fields

        /// <summary>
        /// Kept as a typed field so the event handler reaches the view model without casting
        /// BindingContext.
        /// </summary>
        private readonly ImagesCarouselPopupViewModel ViewModel;

        #endregion Private Fields

        #region  Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ImagesCarouselPopup"/> class.
        /// </summary>
        /// <param name="ResourceNames">List of images names</param>
        /// <param name="Title">Title for popup</param>
        public ImagesCarouselPopup( List<string> ResourceNames, string Title )
        {
            InitializeComponent();
            ViewModel = new ImagesCarouselPopupViewModel( ResourceNames, Title );
            // Title, Images, LabelText and XTapped in the XAML all resolve against this view
            // model.
            BindingContext = ViewModel;
        }

        #endregion Constructors

        #region  Event Methods

        /// <summary>
        /// Trigger when carousel view item changed
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Event Args</param>
        private void CarouselView_CurrentItemChanged( object sender, CurrentItemChangedEventArgs e )
        {
            // Forwarded so the view model can update LabelText, the caption under the carousel, to
            // follow the current image.
            ViewModel.CurrentItemChanged( sender, e );
        }

        #endregion Event Methods
    }
}
