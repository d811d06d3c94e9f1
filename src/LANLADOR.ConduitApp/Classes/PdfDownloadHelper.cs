/*
 * Checks for a cached user guide under the save location and downloads files over HTTP when the
 * device reports internet access.
 */
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Essentials;
using ConduitApp;

namespace LANLADOR.ConduitApp.Classes
{
    public static class PdfDownloadHelper
    {
        public static bool PDFIsDownloaded(string Name)
        {
            return File.Exists(Path.Combine(App.FileSaveInterface.DefaultSaveLocation, "CachedUserGuides", Name));
        }

        public static async Task<byte[]> DownloadFile(string url)
        {
            using (HttpClient client = new HttpClient())
            {
                // Without internet an empty array is returned and no request is made. A request
                // that fails throws from GetByteArrayAsync.
                return App.Connectivity.NetworkAccess == NetworkAccess.Internet ?  await client.GetByteArrayAsync(url) : new byte[0];
            }
        }
    }
}
