/*
 * Displays one inspection item: the fiber image and its overlay, a pass/fail banner and labels for
 * fiber group, fiber number, project and result. The constructor passes the item's image bytes to
 * UpdateInspectionInfo, which finds the FF FE comment segment, reads its big-endian length, may
 * rewrite that length in the array, and builds an InspectionResult from the data, the overlay
 * bytes and the comment decoded as UTF-8. The labels are cut from the item name and the folder
 * path. The two commands open the full image page or share the item.
 */
using LANLADOR.ConduitApp.Classes;
using LANLADOR.ConduitApp.Pages;

using System;
using System.IO;
using System.Linq;
using System.Text;

using Xamarin.Essentials;
using Xamarin.Forms;

namespace LANLADOR.ConduitApp.ViewModels.PageViewModels.FilesBranch
{
    public class InspectionViewPageViewModel : Base.BasePageViewModel
    {
        /// <summary>
        /// Kept after construction for the image-tap navigation and for sharing.
        /// </summary>
        private readonly InspectionItem Item;
        public ImageSource FiberSource { get; set; }
        public ImageSource OverlaySource { get; set; }
        public ImageSource ZoneAImage { get; set; }
        public ImageSource ZoneBImage { get; set; }
        public ImageSource ZoneCImage { get; set; }
        public ImageSource ZoneDImage { get; set; }
        public Command ShareTapped { get; set; }
        public Command ImageTapped { get; set; }
        public string PassFailText { get; set; }

        public Color PassFailBackgroundColor { get; set; }

        public Color PassFailTextColor { get; set; }


        public string FiberNumber { get; set; }

        public string FiberGroup { get; set; }

        public string Project { get; set; }

        public string Results { get; set; }
        public Classes.ZoneInfo ZoneInfo { get; set; }

        private Classes.InspectionResult result;
        public InspectionViewPageViewModel(InspectionItem item)
        {
            Item = item;
            Title = item.Name;

            // ImageSource.FromStream stores a factory, so a new MemoryStream over the byte array
            // is created each time the image is loaded.
            FiberSource = ImageSource.FromStream(() => new MemoryStream(item.ImageData));
            OverlaySource = ImageSource.FromStream(() => new MemoryStream(item.OverlayData));

            ShareTapped = new Command(OnShareTapped);

            ImageTapped = new Command(OnImageTapped);

            // This call sits outside the try below, so an InvalidDataException from a missing or
            // malformed comment escapes the constructor.
            result = UpdateInspectionInfo(item.ImageData, item.OverlayData);

            PassFailText = result.RuleApplied;

            // A Passed value other than N, P or F leaves both colours at their defaults.
            switch (result.Passed)
            {
                case 'N':
                    PassFailBackgroundColor = Resources.ColorResources.PrimaryColor;
                    PassFailTextColor = Resources.ColorResources.SecondaryTextColor;
                    break;
                case 'P':
                    PassFailBackgroundColor = Resources.ColorResources.Green;
                    PassFailTextColor = Resources.ColorResources.LANLADORBlueTextColor;
                    break;
                case 'F':
                    PassFailBackgroundColor = Resources.ColorResources.Red;
                    PassFailTextColor = Resources.ColorResources.LANLADORBlueTextColor;
                    break;
            }

            ZoneInfo = result.ZoneInfo;


            // Each zone image is decoded from its base64 resource every time its stream is opened.
            ZoneAImage = ImageSource.FromStream(() => new MemoryStream(Convert.FromBase64String(Resources.Base64Images.ZoneA)));
            ZoneBImage = ImageSource.FromStream(() => new MemoryStream(Convert.FromBase64String(Resources.Base64Images.ZoneB)));
            ZoneCImage = ImageSource.FromStream(() => new MemoryStream(Convert.FromBase64String(Resources.Base64Images.ZoneC)));
            ZoneDImage = ImageSource.FromStream(() => new MemoryStream(Convert.FromBase64String(Resources.Base64Images.ZoneD)));
            //taking the name of the capture
            try
            {
                // Example: the name "G12_7_x" gives index 3, group "G12", remainder "7_x" and
                // fiber number "7", and "G12_7" gives the same values. A name without '_' makes
                // Substring(0, -1) throw, and the catch leaves all four labels unset. The labels
                // are assigned together at the end, so a failure anywhere earlier sets none of
                // them.
                int FiberGrupNameEnd = item.Name.IndexOf('_');

                string fiberGroup = item.Name.Substring(0, FiberGrupNameEnd).Replace("_", "");

                int FiberNumberNameEnd = item.Name.Substring(FiberGrupNameEnd + 1).IndexOf('_');
                if (FiberNumberNameEnd == -1)
                {
                    FiberNumberNameEnd = item.Name.Substring(FiberGrupNameEnd + 1).Length;
                }
                string fiberNumber = item.Name.Substring(FiberGrupNameEnd + 1, FiberNumberNameEnd).Replace("_", "");
                //Taking the name of the project with path seperators removed
                string project = "";

                // The project is the first path segment. On UWP the separator is a backslash,
                // otherwise a forward slash; a folder directly under Offloaded is the project itself.
                if (AppSettings.LastKnownPlatform == "UWP")
                {
                    // Example: "ProjX\\Site" splits to "ProjX". A path without the separator gives
                    // the whole path.
                    project = item.Folder.RelativePath.Split('\\')[0];
                }
                else
                {
                    project = item.Folder.RelativePath.Split('/')[0];
                }

                FiberNumber = $"{LANLADOR.AppKit.Core.Resources.Translations.FiberNumber}: " + fiberNumber;
                FiberGroup = $"{LANLADOR.AppKit.Core.Resources.Translations.FiberGroup}: " + fiberGroup;
                Project = $"{LANLADOR.AppKit.Core.Resources.Translations.Project}: " + project;
                // 'N' shows "N/A", 'P' shows the pass text and any other value shows the fail
                // text.
                Results = $"{LANLADOR.AppKit.Core.Resources.Translations.Results}: " + (result.Passed == 'N' ? "N/A" : result.Passed == 'P' ? LANLADOR.AppKit.Core.Resources.Translations.Pass : LANLADOR.AppKit.Core.Resources.Translations.Fail);
            }
            catch (Exception)
            {
                //dont update these fields
            }
        }

        private async void OnImageTapped(object obj)
        {
            await NavigationService.NavigateTo(new ImageViewPage(Item.ImageData, Item.OverlayData, Item.Name));
        }

        private void OnShareTapped(object obj)
        {
            FileService.ShareItem(Item);
        }



        /// <summary>
        /// Builds the inspection result from the comment embedded in the raw image data.
        /// </summary>
        /// <param name="data">The image data holding the jpeg comment.</param>
        /// <param name="GifData">The full GIF needed when re-writing the comment to the GIF.</param>
        public Classes.InspectionResult UpdateInspectionInfo(byte[] data, byte[] GifData)
        {
            //get comment within gif:
            //find tag first
            byte[] tag = new byte[] { 0xFF, 0xFE };
            int j = 0;
            // Scans every offset for the two marker bytes. If they are not found, j ends equal to
            // data.Length and the check below throws.
            for (j = 0; j < data.Length; j++)
            {
                if (data.Skip(j).Take(tag.Length).SequenceEqual(tag))
                {
                    break; //break out leaving j as the index of the beginning of the tag
                }
            }
            // The two length bytes at j+2 and j+3 must exist. Example: a marker at the last byte
            // gives j + 4 > Length, so the data is rejected.
            if (j + 4 > data.Length)
            {
                throw new InvalidDataException("The image data does not contain a complete comment segment.");
            }
            // The bytes are swapped because the stored length is big-endian and BitConverter reads
            // little-endian on the usual platforms. The two bytes that store the length are
            // subtracted. Example: 0x00, 0x12 is 18, so 16 comment bytes start at j+4.
            int length = BitConverter.ToUInt16(new byte[] { data[j + 3], data[j + 2] }, 0) - 2;
            // The upper bound keeps j + 6 + length inside the array, so both reads below are
            // valid.
            if (length < 0 || j + 6 + length >= data.Length)
            {
                throw new InvalidDataException("The comment length in the image data is out of range.");
            }
            // These are the byte right after the comment and the byte two further on, compared
            // with 0xFF to decide whether to widen the comment.
            byte NextGifByte = data[j + 4 + length];
            byte NextGifByte2 = data[j + 6 + length];
            //if the gif is not being read right add the two more spaces for the terminating sequence at the end of the ImageData
            if (NextGifByte != 0xFF && NextGifByte2 == 0xFF)
            {
                // Example: a stored length of 18 gives length 16. It becomes 20, is written back
                // as the new stored value, and ends at 18, so two more bytes are read. GetBytes
                // puts the low byte first, so it goes to j+3 to keep the big-endian order. This
                // changes data in place before it is passed to InspectionResult.
                length += 4;
                byte[] newLen = BitConverter.GetBytes((UInt16)length);

                data[j + 3] = newLen[0];
                data[j + 2] = newLen[1];
                length -= 2;
            }

            // The length is checked again because the widening above may now reach past the end of
            // the array.
            if (j + 4 + length > data.Length)
            {
                throw new InvalidDataException("The comment length in the image data is out of range.");
            }
            byte[] comment = new byte[length];
            Buffer.BlockCopy(data, j + 4, comment, 0, length);
            //get the comment string
            var CommentString = System.Text.Encoding.UTF8.GetString(comment);

            return new Classes.InspectionResult(data, GifData, CommentString);
        }
    }
}
