/*
 * Asks another app to open a file; the MIME type defaults to PDF.
 */
namespace LANLADOR.ConduitApp.Interfaces
{
    public interface IViewFileService
    {
        void OpenFileWithOtherApp(string file, string mimeType = "application/pdf");
    }
}
