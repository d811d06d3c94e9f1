/*
 * One listed overlay file whose bytes are read lazily from the folder's directory under
 * "Offloaded", using FileName with its extension as stored.
 */
using System;
using System.IO;
using ConduitApp;

namespace LANLADOR.ConduitApp.Classes.Items
{
    public class OverlayItem : Item
    {
        public string FileName;
        public Folder folder;
        private readonly string name;
        private byte[] _ImageData = null;

        public OverlayItem(string name, Folder folder, string fileName)
        {
            this.name = name;
            this.folder = folder;
            FileName = fileName;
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
                        // For example, folder path "a" and file "o.gif" read "Offloaded/a/o.gif".
                        // A failed read is swallowed and leaves the cache null, so the next access
                        // reads again.
                        _ImageData = App.FileSaveInterface.Read(Path.Combine("Offloaded", folder.RelativePath, FileName));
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
    }
}
