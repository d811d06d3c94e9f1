/*
 * Describes one folder of the file browser. Its name, subfolders and item counts are filled from
 * App.FileService as soon as it is constructed, and the string properties expose those counts for
 * display.
 */
using System.Collections.Generic;
using System.IO;
using ConduitApp;

namespace LANLADOR.ConduitApp.Classes
{
    public class Folder
    {
        public string Name;
        public int NumberOfItems;
        public int NumberOfMarkedItems;
        public string RelativePath;
        public List<Folder> SubFolders;

        public Folder(string relativePath)
        {
            RelativePath = relativePath;
            // The empty relative path is the root and gets the name "root". Any other path takes
            // its last segment as the name, so "a/b" gives "b".
            if (relativePath == "")
            {
                Name = "root";
            }
            else
            {
                Name = Path.GetFileName(relativePath);
            }
            // These calls receive this Folder, so RelativePath and Name must be set above them.
            // The counts are computed once here and are not read again later.
            SubFolders = App.FileService.GetFolders(this);
            NumberOfItems = App.FileService.GetItemsCount(this);
            NumberOfMarkedItems = App.FileService.GetMarkedItemsCount(this);
        }

        public string NumberOfItemsString
        {
            get
            {
                return NumberOfItems.ToString();
            }
        }

        public string NumberOfMarkedItemsString
        {
            get
            {
                return NumberOfMarkedItems.ToString();
            }
        }

        public int NumberOfSubFolders
        {
            get
            {
                return SubFolders.Count;
            }
        }

        public string NumberOfSubFoldersString
        {
            get
            {
                return NumberOfSubFolders.ToString();
            }
        }
    }
}
