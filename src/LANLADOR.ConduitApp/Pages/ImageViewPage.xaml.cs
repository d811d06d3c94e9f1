/*
 * Builds a page that shows image bytes: each constructor loads the XAML layout, then hands its
 * arguments to a new view model, which becomes the binding context.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Xamarin.Essentials;
using LANLADOR.ConduitApp.ViewModels.PopupViewModels;

using System.Net.Http;

namespace LANLADOR.ConduitApp.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ImageViewPage : Bases.BasePage
    {
        readonly ViewModels.PopupViewModels.ImageViewPageViewModel ViewModel;

		public ImageViewPage (byte[] FiberData,string Name, string FileName)  :base(true)
		{
			InitializeComponent ();

            ViewModel = new ViewModels.PopupViewModels.ImageViewPageViewModel(FiberData, Name, FileName);

            this.BindingContext = ViewModel;

        }

        /// <summary>
        /// This variant takes a second byte array instead of a file name, and only the view model
        /// overload it calls differs.
        /// </summary>
        public ImageViewPage(byte[] FiberData, byte[] OverlayData, string Name) : base(true)
        {
            InitializeComponent();

            ViewModel = new ViewModels.PopupViewModels.ImageViewPageViewModel(FiberData,OverlayData, Name);

            this.BindingContext = ViewModel;

        }
    }
}
