/*
 * Represents one offloaded inspection. Its image file and overlay file share a base name in the
 * folder's directory under "Offloaded", and each is read lazily on first access.
 */
using System;
using System.IO;
using ConduitApp;

namespace LANLADOR.ConduitApp.Classes
{
    public class InspectionItem : Item
    {
        public string FileNameNoExtension;
        public Folder folder;
        private readonly string name;
        /// <summary>
        /// Each cache stays null until a read succeeds, so a failed read is tried again on the next
        /// access.
        /// </summary>
        private byte[] _ImageData = null;
        private byte[] _OverlayData = null;

        public InspectionItem(string name, Folder folder, string fileNameNoExtension)
        {
            this.name = name;
            this.folder = folder;
            FileNameNoExtension = fileNameNoExtension;
        }

        public Folder Folder
        {
            get
            {
                return folder;
            }
        }

        public byte[] ImageData
        {
            get
            {
                if (_ImageData == null)
                {
                    try
                    {
                        // For example, folder path "a/b" and base name "img1" read
                        // "Offloaded/a/b/img1.jpg". For the root folder the empty segment is
                        // dropped, giving "Offloaded/img1.jpg". A read exception is swallowed and
                        // null is returned.
                        _ImageData = App.FileSaveInterface.Read(Path.Combine("Offloaded", folder.RelativePath, FileNameNoExtension + ".jpg"));
                    }
                    catch (Exception)
                    {
                        // Do Nothing
                    }
                }

                return _ImageData;
            }
        }

        public string Name
        {
            get
            {
                return name;
            }
        }

        public byte[] OverlayData
        {
            get
            {
                if (_OverlayData == null)
                {
                    try
                    {
                        // Same lookup as ImageData but for the ".gif" overlay, with its own cache.
                        _OverlayData = App.FileSaveInterface.Read(Path.Combine("Offloaded", folder.RelativePath, FileNameNoExtension + ".gif"));
                    }
                    catch (Exception)
                    {
                        // Do Nothing
                    }
                }

                return _OverlayData;
            }
        }
    }
}
