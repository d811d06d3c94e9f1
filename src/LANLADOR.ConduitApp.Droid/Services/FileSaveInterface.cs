using System.IO;
using LANLADOR.AppKit.Core.Interfaces;
using Xamarin.Essentials;

namespace LANLADOR.ConduitApp.Droid.Services
{
    /// <summary>
    /// Files under the app's data folder; relative paths are taken from DefaultSaveLocation.
    /// </summary>
    public class FileSaveInterface : IFileSaveInterface
    {
        private static readonly object Moving = new object();

        public string DefaultSaveLocation => FileSystem.AppDataDirectory;

        /// <summary>
        /// Like Android's files, one still open elsewhere can be made again.
        /// </summary>
        public Stream CreateFile(string FileName, out string RealFileName)
        {
            RealFileName = FullPath(FileName);
            return new FileStream(RealFileName, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite | FileShare.Delete);
        }

        public void Delete(string FilePath)
        {
            File.Delete(FullPath(FilePath));
        }

        /// <summary>
        /// An existing file is kept: the moved one gets a free name (name(1).ext, ...), which is returned.
        /// Moves take turns, as File.Move looks for an existing file before it renames, so two at once
        /// could both take the same free name.
        /// </summary>
        public string Move(string FilePath, string NewPath)
        {
            var source = FullPath(FilePath);
            var requested = FullPath(NewPath);
            var target = requested;
            lock (Moving)
            {
                for (var i = 1; target != source && File.Exists(target); i++)
                {
                    target = Path.Combine(Path.GetDirectoryName(requested), $"{Path.GetFileNameWithoutExtension(requested)}({i}){Path.GetExtension(requested)}");
                }
                if (target != source)
                {
                    File.Move(source, target);
                }
            }
            return target;
        }

        public byte[] Read(string FilePath)
        {
            return File.ReadAllBytes(FullPath(FilePath));
        }

        public string Save(string FilePath, byte[] data)
        {
            var target = FullPath(FilePath);
            File.WriteAllBytes(target, data);
            return target;
        }

        public string SaveToDownload(string FileName, byte[] data)
        {
            return Save(Path.Combine("Download", FileName), data);
        }

        /// <summary>
        /// The full path of a file, its folder made if missing.
        /// </summary>
        private string FullPath(string filePath)
        {
            var fullPath = Path.Combine(DefaultSaveLocation, filePath);
            Directory.CreateDirectory(Path.GetDirectoryName(fullPath));
            return fullPath;
        }
    }
}
