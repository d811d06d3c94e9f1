using System;
using System.IO;
using ConduitApp;
using LANLADOR.ConduitApp.Classes;
using LANLADOR.ConduitApp.Classes.Items;
using LANLADOR.ConduitApp.Resources;
using Xamarin.Forms;

namespace LANLADOR.ConduitApp.ViewModels.ControlsViewModels
{
    public class ItemListViewItemViewModel : FileListViewItemViewModel
    {
        private bool syncing;

        public ItemListViewItemViewModel(Item item, Command delete, Command tap, Command sync, Command share, Command iconTap, Command longPress,
            Tuple<Color, Color> selectedColors, Tuple<Color, Color> normalColors, Tuple<Color, Color> syncingColors, bool selected = false)
            : base(delete, tap, sync, share, longPress, selectedColors, normalColors, syncingColors, selected)
        {
            Item = item;
            IconTapped = new Command(() => iconTap.Execute(this));
            // Read once here and kept in syncing. It changes only through RefreshMarked.
            syncing = App.AerosLinkFileService.IsItemMarkedForUpload(item);
        }

        public Command IconTapped { get; }

        /// <summary>
        /// The picture of an inspection, fiber or overlay image, the PDF icon for a PDF.
        /// </summary>
        public ImageSource Image
        {
            // A new ImageSource is built on each get. The PDF icon is decoded from base64 on each
            // read.
            get
            {
                switch (Item)
                {
                    case InspectionItem inspection:
                        return FromBytes(inspection.ImageData);
                    case FiberItem fiber:
                        return FromBytes(fiber.ImageData);
                    case OverlayItem overlay:
                        return FromBytes(overlay.ImageData);
                    case PDFItem _:
                        return FromBytes(Convert.FromBase64String(Base64Images.PdfFileIcon));
                    default:
                        // Item types other than these give no image.
                        return null;
                }
            }
        }

        public Item Item { get; }

        public override string Name => Item.Name;

        /// <summary>
        /// Only inspection items have an overlay.
        /// </summary>
        public bool OverlayIsVisible => Item is InspectionItem;

        public ImageSource OverlayImage => Item is InspectionItem inspection ? FromBytes(inspection.OverlayData) : null;

        public override bool Syncing => syncing;

        /// <summary>
        /// Reads again whether the item is marked for upload.
        /// </summary>
        public void RefreshMarked()
        {
            syncing = App.AerosLinkFileService.IsItemMarkedForUpload(Item);
            RaiseStateChanged();
        }

        private static ImageSource FromBytes(byte[] data)
        {
            // The factory opens a new MemoryStream over the same array on each load, so the source
            // can be loaded more than once. Null data gives a null source.
            return data == null ? null : ImageSource.FromStream(() => new MemoryStream(data));
        }
    }
}
