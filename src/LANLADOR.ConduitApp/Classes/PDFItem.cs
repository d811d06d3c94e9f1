/*
 * Holds the display name, the containing Folder and the file name of one listed file; nothing is
 * read from disk.
 */
namespace LANLADOR.ConduitApp.Classes
{
    public class PDFItem : Item
    {
        public string FileName;
        /// <summary>
        /// This public field backs the Folder property, so assigning it changes what Folder
        /// returns.
        /// </summary>
        public Folder folder;
        private readonly string name;
        

        public PDFItem(string name, Folder folder, string fileName)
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

        public string Name
        {
            get
            {
                return name;
            }
        }
    }
}
