/*
 * View model for a page that shows one image. One constructor adds a Share action for a named
 * file. The other pairs the image with an overlay image and hides sharing.
 */
using System.IO;
using LANLADOR.ConduitApp.Pages;
using LANLADOR.ConduitApp.Services;
using LANLADOR.ConduitApp.ViewModels.Base;
using LANLADOR.ConduitApp.ViewModels.PageViewModels;
using LANLADOR.AppKit.Core.Resources;
using LANLADOR.AppKit.Core;
using Xamarin.Forms;

namespace LANLADOR.ConduitApp.ViewModels.PopupViewModels
{
    public class ImageViewPageViewModel : BasePageViewModel
    {
        readonly string FileName;

        public ImageViewPageViewModel(byte[] ImageData,string Name,string FileName)
        {
            this.FileName = FileName;
            Title = Name;
            // The factory opens a fresh MemoryStream over the same byte array each time the image
            // loads, so a reload never reads an already consumed stream.
            ImageSource = ImageSource.FromStream(() => new MemoryStream(ImageData));
            ShareTapped = new Command(OnShareTapped);
            ShareVisible = true;
        }



        /// <summary>
        /// This constructor leaves FileName and ShareTapped null. Only ShareVisible being false
        /// keeps the share action hidden.
        /// </summary>
        public ImageViewPageViewModel(byte[] ImageData, byte[] Overlay, string Name)
        {
            Title = Name;
            ImageSource = ImageSource.FromStream(() => new MemoryStream(ImageData));
            OverlaySource = ImageSource.FromStream(() => new MemoryStream(Overlay));
            ShareVisible = false;
        }

        public ImageSource ImageSource { get; set; }

        public ImageSource OverlaySource { get; set; }

        public bool OverlayVisible { get; set; }

        public Command ShareTapped { get; set; }

        public bool ShareVisible { get; set; }

        private void OnShareTapped(object obj)
        {
            FileService.ShareFile(FileName);
        }
    }
}
