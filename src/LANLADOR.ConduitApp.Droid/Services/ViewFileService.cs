using System;
using LANLADOR.ConduitApp.Interfaces;

namespace LANLADOR.ConduitApp.Droid.Services
{
    /// <summary>
    /// Hands a file to another app; with none here, it says which file would open.
    /// </summary>
    public class ViewFileService : IViewFileService
    {
        public void OpenFileWithOtherApp(string file, string mimeType = "application/pdf")
        {
            Console.WriteLine($"Open with another app: {file} ({mimeType})");
        }
    }
}
