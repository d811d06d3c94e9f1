/*
 * Contract for platform file storage: saving bytes to a path or to downloads, reading, deleting,
 * moving, and opening new file streams.
 */
using System.IO;

namespace LANLADOR.AppKit.Core.Interfaces
{
    public interface IFileSaveInterface
    {
        string DefaultSaveLocation { get; }
        string SaveToDownload(string FileName, byte[] data);
        string Save(string FilePath, byte[] data);
        byte[] Read(string FilePath);
        void Delete(string FilePath);
        Stream CreateFile(string FileName, out string RealFileName);
        string Move(string FilePath, string NewPath);
    }
}
