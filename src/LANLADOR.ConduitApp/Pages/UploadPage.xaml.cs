using LANLADOR.ConduitApp.Pages.Bases;
using LANLADOR.ConduitApp.ViewModels.PageViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LANLADOR.ConduitApp.Pages
{
    /// <summary>
    /// UploadPage to the view of the UploadPageViewModel
    /// </summary>
    /// <seealso cref="LANLADOR.ConduitApp.Pages.Bases.BasePage" />
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UploadPage : BasePage
    {
        /// <summary>
        /// The view model
        /// </summary>
        readonly UploadPageViewModel ViewModel = new UploadPageViewModel
        {
            Title = LANLADOR.AppKit.Core.Resources.Translations.FlexApp,
        };

        /// <summary>
        /// Initializes a new instance of the <see cref="UploadPage"/> class.
        /// </summary>
        public UploadPage() : base(true)
        {
            // InitializeComponent must run first: it creates the named Lottie views used below, so
            // touching them earlier would hit null fields.
            InitializeComponent();

            //Setting the binding context
            BindingContext = ViewModel;

            //Stopping any animations
            FromDeviceLoadingAnimation.StopAnimation();
            // The XAML sets AutoPlay on both animations. This one is paused and immediately
            // resumed, so it keeps running, while the device animation is stopped.
            ToAerosLoadingAnimation.PauseAnimation();
            ToAerosLoadingAnimation.ResumeAnimation();
        }
    }
}
