/*
 * Builds the list of third-party libraries shown in the licences popup and opens the chosen
 * library's licence. The constructor fills Libraries with name and licence URL pairs, and each
 * item carries its own OnTap command bound to ItemTapped. Tapping an item closes the popup and
 * then asks NavigationService to display that URL as a PDF named after the library. The back
 * command only closes the popup.
 */
using LANLADOR.ConduitApp.Pages;
using LANLADOR.ConduitApp.Services;
using LANLADOR.ConduitApp.ViewModels.Base;
using LANLADOR.ConduitApp.ViewModels.ControlsViewModels;
using LANLADOR.ConduitApp.ViewModels.PageViewModels;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Microsoft.AppCenter.Analytics;
using Newtonsoft.Json;

namespace LANLADOR.ConduitApp.ViewModels.PopupViewModels
{
    public class ThirdPartyLibrariesPopupViewModel : BasePopupViewModel
    {
        /// <summary>
        /// Filled once by the constructor; nothing in this class adds or removes entries later.
        /// </summary>
        public ObservableCollection<ExternalComponentListViewItemViewModel> Libraries { get; set; } = new ObservableCollection<ExternalComponentListViewItemViewModel>();

        public ThirdPartyLibrariesPopupViewModel()
        {
            Logger.PageOpened("Third Party Libraries page opened");
            BackButtonTapped = new Command(BackTapped);

            // Each item gets its own Command over the same handler. The handler learns which
            // library was tapped only from the command parameter, not from the command itself.
            Libraries.Add(new ExternalComponentListViewItemViewModel() { Name = "AppCenter", EULAUrl = "https://github.com/Microsoft/AppCenter-SDK-DotNet/tree/master", OnTap = new Command(ItemTapped) });
            Libraries.Add(new ExternalComponentListViewItemViewModel() { Name = "CommonServiceLocator", EULAUrl = "https://github.com/unitycontainer/commonservicelocator", OnTap = new Command(ItemTapped) });
            Libraries.Add(new ExternalComponentListViewItemViewModel() { Name = "DotNet", EULAUrl = "https://github.com/dotnet", OnTap = new Command(ItemTapped) });
            Libraries.Add(new ExternalComponentListViewItemViewModel() { Name = "Mindscape.Raygun4Net", EULAUrl = "https://github.com/MindscapeHQ/raygun4net", OnTap = new Command(ItemTapped) });
            Libraries.Add(new ExternalComponentListViewItemViewModel() { Name = "MvvmLightLibs", EULAUrl = "https://github.com/lbugnion/mvvmlight", OnTap = new Command(ItemTapped) });
            Libraries.Add(new ExternalComponentListViewItemViewModel() { Name = "NewtonSoft", EULAUrl = "https://github.com/JamesNK/Newtonsoft.Json", OnTap = new Command(ItemTapped) });
            Libraries.Add(new ExternalComponentListViewItemViewModel() { Name = "NLog", EULAUrl = "https://github.com/NLog/NLog/", OnTap = new Command(ItemTapped) });
            Libraries.Add(new ExternalComponentListViewItemViewModel() { Name = "Rg.Plugins.Popup", EULAUrl = "https://github.com/rotorgames/Rg.Plugins.Popup", OnTap = new Command(ItemTapped) });
            Libraries.Add(new ExternalComponentListViewItemViewModel() { Name = "SkiaSharp", EULAUrl = "https://github.com/mono/SkiaSharp", OnTap = new Command(ItemTapped) });
            Libraries.Add(new ExternalComponentListViewItemViewModel() { Name = "Xamarin.Essentials", EULAUrl = "https://github.com/xamarin/Essentials", OnTap = new Command(ItemTapped) });
            Libraries.Add(new ExternalComponentListViewItemViewModel() { Name = "Xamarin.Forms", EULAUrl = "https://github.com/xamarin/Xamarin.Forms", OnTap = new Command(ItemTapped) });
            // A twelfth entry is added only on iOS; every other platform shows eleven.
            if (Device.RuntimePlatform == Device.iOS)
                Libraries.Add(new ExternalComponentListViewItemViewModel() { Name = "BTProgressHUD", EULAUrl = "https://github.com/nicwise/BTProgressHUD", OnTap = new Command(ItemTapped) });
        }

        public Command BackButtonTapped { get; set; }

        /// <summary>
        /// Back only closes the popup and opens no licence.
        /// </summary>
        private async void BackTapped(object obj)
        {
            Logger.UserInteraction("BackTapped");
            await NavigationService.PopPopup(true);
        }

        /// <summary>
        /// Expects the tapped ExternalComponentListViewItemViewModel as the command parameter.
        /// Closing the popup is awaited first. The display call that follows is not awaited, so the
        /// handler returns before the document is shown.
        /// </summary>
        private async void ItemTapped(object obj)
        {
            Logger.UserInteraction("Third Party Library Tapped, Eula URL is :(obj as ExternalComponentListViewItemViewModel).EULAUrl");
            Logger.Information("Eula URL is :" + (obj as ExternalComponentListViewItemViewModel).EULAUrl);
            await NavigationService.PopPopup(true);
            // The PDF file name is the library name plus ".pdf", for example "NLog.pdf".
            NavigationService.DisplayRemotePDF((obj as ExternalComponentListViewItemViewModel).EULAUrl, (obj as ExternalComponentListViewItemViewModel).Name + ".pdf");
        }
    }
}
