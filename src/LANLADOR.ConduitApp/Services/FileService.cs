/*
 * Manages the app's local file store under App.FileSaveInterface.DefaultSaveLocation. The
 * Offloaded tree holds the stored files, while ExportDirectory and Offloading are scratch
 * directories that the constructor resets. Files are turned into typed Item objects by extension,
 * and a .jpg with a same-named .gif becomes one inspection item. Folders are Folder objects
 * holding a path relative to Offloaded, which GetFolderFromFolderPath derives from absolute paths
 * using the separator for App.AppSettings.LastKnownPlatform. Listing, counting and upload-filtered
 * methods walk the tree either flat or recursively, and their Folder overloads send the empty
 * relative path to the root versions. Deletion goes through DeleteFile, which sends a
 * FileDeletedMessage on App.Messenger, and sharing copies or zips files into ExportDirectory
 * before handing them to the platform share sheet.
 */
using System;
using LANLADOR.ConduitApp.Classes;
using LANLADOR.ConduitApp.Classes.Items;
using LANLADOR.ConduitApp.Messages;
using System.IO;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Serialization;
using CommonServiceLocator;
using Xamarin.Forms;
using ConduitApp;

namespace LANLADOR.ConduitApp.Services
{
    public class FileService
    {
        /// <summary>
        /// Runs on every construction. Directories that hold stored files are created only if they
        /// are missing, while scratch directories are deleted recursively and created again, so
        /// anything left there by earlier shares is gone once a new FileService exists.
        /// </summary>
        public FileService()
        {
            //Create the directories required by the app
            if (!Directory.Exists(Path.Combine(App.FileSaveInterface.DefaultSaveLocation, "Offloaded")))
            {
                // Offloaded is only created when it is missing and is never cleared here. Every
                // listing, count and delete below works inside it.
                Directory.CreateDirectory(Path.Combine(App.FileSaveInterface.DefaultSaveLocation, "Offloaded"));
            }
            if (!Directory.Exists(Path.Combine(App.FileSaveInterface.DefaultSaveLocation, "Offloaded")))
            {
                Directory.CreateDirectory(Path.Combine(App.FileSaveInterface.DefaultSaveLocation, "Offloading"));
            }
            // ExportDirectory is removed with all its contents and then recreated. ShareFolder
            // writes into it without creating it, so it relies on this step.
            if (Directory.Exists(Path.Combine(App.FileSaveInterface.DefaultSaveLocation, "ExportDirectory")))
            {
                Directory.Delete(Path.Combine(App.FileSaveInterface.DefaultSaveLocation, "ExportDirectory"), true);
            }
            Directory.CreateDirectory(Path.Combine(App.FileSaveInterface.DefaultSaveLocation, "ExportDirectory"));
            // Offloading is likewise removed recursively and then recreated, which leaves it
            // present and empty.
            if (Directory.Exists(Path.Combine(App.FileSaveInterface.DefaultSaveLocation, "Offloading")))
            {
                Directory.Delete(Path.Combine(App.FileSaveInterface.DefaultSaveLocation, "Offloading"), true);
            }

            Directory.CreateDirectory(Path.Combine(App.FileSaveInterface.DefaultSaveLocation, "Offloading"));
        }

        /// <summary>
        /// Path.GetDirectoryName drops the file name. For a file sitting directly in Offloaded, the
        /// directory ends in "Offloaded" with no trailing separator, and GetFolderFromFolderPath
        /// maps that to the root Folder with an empty relative path.
        /// </summary>
        public static Folder GetFolderFromFilePath(string FilePath)
        {
            string Folder = Path.GetDirectoryName(FilePath);
            return GetFolderFromFolderPath(Folder);
        }

        public static Folder GetFolderFromFolderPath(string FolderPath)
        {
            // The separator comes from the stored platform name, not Path.DirectorySeparatorChar.
            // A path that mentions Offloaded with nothing after it, such as the Offloaded
            // directory itself, is treated as the root and gets an empty relative path.
            if (App.AppSettings.LastKnownPlatform == "UWP")
            {
                if (!FolderPath.Contains(@"Offloaded\") && FolderPath.Contains("Offloaded"))
                {
                    return new Folder("");
                }
            }
            else
            {
                if (!FolderPath.Contains("Offloaded/") && FolderPath.Contains("Offloaded"))
                {
                    return new Folder("");
                }
            }
            // The prefix is stripped with the platform's separator, so the relative path uses it too.
            string separator = App.AppSettings.LastKnownPlatform == "UWP" ? @"\" : "/";
            // Both prefixes are removed with plain string Replace. Example on a non-UWP device
            // with DefaultSaveLocation "/data/files": "/data/files/Offloaded/ProjA/Sub" first
            // loses "/data/files/", giving "Offloaded/ProjA/Sub", and then loses "Offloaded/",
            // giving "ProjA/Sub". A path that does not mention Offloaded keeps whatever remains
            // after the save-location prefix.
            return new Folder(FolderPath.Replace(App.FileSaveInterface.DefaultSaveLocation + separator, "").Replace("Offloaded" + separator,""));
        }

        /// <summary>
        /// Creates name inside the given folder under Offloaded. Directory.CreateDirectory also
        /// creates any missing parents and does nothing if the directory already exists, so
        /// repeating a name is not an error. No message is sent and no Folder is returned.
        /// </summary>
        public void CreateFolder(Folder ContainingFolder, string name)
        {
            if(ContainingFolder.RelativePath == "")
            {
                Directory.CreateDirectory(Path.Combine(App.FileSaveInterface.DefaultSaveLocation, "Offloaded", name));
            }
            else
            {
                Directory.CreateDirectory(Path.Combine(App.FileSaveInterface.DefaultSaveLocation, "Offloaded", ContainingFolder.RelativePath, name));
            }
        }

        /// <summary>
        /// Resolves the item to its absolute paths and deletes each one through DeleteFile, so
        /// every removed file sends its own FileDeletedMessage. An inspection item therefore sends
        /// two messages, one for the .jpg and one for the .gif. DeleteFile logs its own File.Delete
        /// failures, so this catch only sees errors from resolving paths or from the rest of
        /// DeleteFile.
        /// </summary>
        public void Delete(Item item)
        {
            try
            {
                foreach (string FilePath in GetFilePath(item))
                {
                    DeleteFile(FilePath);
                }
            }
            catch(Exception e)
            {
                App.Logger.Exception($"Exception deleting item {item}", e);
            }
        }

        /// <summary>
        /// Items are deleted first, recursively through GetAllItems, so subscribers hear about each
        /// file before the directory goes. For the root Folder the combined path is the Offloaded
        /// directory itself, so that directory is removed too. Any exception stops the remaining
        /// work and is only logged.
        /// </summary>
        public void Delete(Folder folder)
        {
            try
            {
                foreach (Item item in GetAllItems(folder))
                {
                    Delete(item);
                }
                App.Logger.Information("Deleting Folder " + Path.Combine(App.FileSaveInterface.DefaultSaveLocation, "Offloaded", folder.RelativePath), null, "Delete");
                // The recursive delete also takes files that produced no item and any empty
                // subfolders that remain after the item deletes.
                Directory.Delete(Path.Combine(App.FileSaveInterface.DefaultSaveLocation, "Offloaded", folder.RelativePath), true);
            }
            catch(Exception e)
            {
                App.Logger.Exception($"Exception deleting folder {folder}", e);
            }
            
        }

        /// <summary>
        /// Accepts either an absolute path under the save location or a path relative to Offloaded.
        /// Anything that does not contain DefaultSaveLocation is treated as relative, so
        /// "ProjA/a.sor" becomes DefaultSaveLocation/Offloaded/ProjA/a.sor.
        /// </summary>
        public void DeleteFile(string FilePath)
        {
            if (!FilePath.Contains(App.FileSaveInterface.DefaultSaveLocation))
            {
                FilePath = Path.Combine(App.FileSaveInterface.DefaultSaveLocation, "Offloaded", FilePath);
            }

            App.Logger.Information("Deleting file " + FilePath,  null, "DeleteFile");
            try
            {
                // File.Delete does not throw when the file is already missing. Other failures are
                // logged and execution carries on, so the deleted message below is sent even when
                // the delete failed.
                File.Delete(FilePath);
            }
            catch(Exception e)
            {
                App.Logger.Exception("Exception deleting " + FilePath, e);
            }
            // The folder and names come from the resolved absolute path before the task starts.
            // The message therefore describes that full path, and GetFolderFromFilePath turns it
            // back into a Folder relative to Offloaded.
            Folder Folder = FileService.GetFolderFromFilePath(FilePath);
            // ItemName and the message's FileName end up with the same value: the file name with
            // its extension, such as "a.sor".
            string ItemName = "";
            ItemName = Path.GetFileName(FilePath);
            // The message is sent on a thread-pool task, so DeleteFile returns before subscribers
            // run and their handlers execute off the calling thread. Messages from several quick
            // deletes are not guaranteed to arrive in call order.
            Task.Run(() =>
            {
                FileDeletedMessage FileMessage = new FileDeletedMessage()
                {
                    FileName = Path.GetFileName(FilePath),
                    FilePath = FilePath,
                    ContainingFolder = Folder,
                    ItemName = ItemName
                };
                App.Logger.Information("SendingDeleted file " + FilePath, null, "DeleteFile");
                App.Messenger.Send<FileDeletedMessage>(FileMessage);
                App.Logger.Information("SentDeleted file " + FilePath, null, "DeleteFile");

            });
        }

        /// <summary>
        /// Converts an absolute directory path to a Folder and delegates. A path to the Offloaded
        /// directory itself maps to the root, so every item and the Offloaded directory are
        /// deleted.
        /// </summary>
        public void DeleteFolder(string DirectoryPath)
        {   
            Delete(GetFolderFromFolderPath(DirectoryPath));
        }

        /// <summary>
        /// Builds the recursive item list for the whole store. Root files come first, in the order
        /// Directory.GetFiles returns them, then each subfolder's subtree depth-first through the
        /// Folder overload. Unlike GetItems there is no try/catch, so a missing Offloaded directory
        /// or an access error reaches the caller.
        /// </summary>
        public List<Item> GetAllItems()
        {
            List<Item> ItemList = new List<Item>();

            // GetFiles returns absolute paths. They serve both as keys for the partner-file
            // lookups below and as the source of the item names.
            List<string> FileList = new List<string>(Directory.GetFiles(Path.Combine(App.FileSaveInterface.DefaultSaveLocation, "Offloaded")));
            foreach (string file in FileList)
            {
                // Extension tests are case-insensitive through ToLower, but the partner lookup
                // compares full paths as exact strings after swapping ".jpg" for ".gif". Example:
                // with a.jpg and a.gif present, a.jpg yields one InspectionItem and a.gif is
                // skipped on its own turn. A lone b.jpg becomes a FiberItem, and a lone c.gif
                // becomes an OverlayItem.
                if (Path.GetExtension(file).ToLower() == ".jpg")
                {
                    if (FileList.Contains(file.Replace(".jpg", ".gif")))
                    {
                        // The InspectionItem gets the bare name with no extension, because
                        // GetFilePath later rebuilds both the .jpg and the .gif path from it.
                        ItemList.Add(new InspectionItem(Path.GetFileNameWithoutExtension(file), new Folder(""), Path.GetFileNameWithoutExtension(file)));
                    }
                    else
                    {
                        ItemList.Add(new FiberItem(Path.GetFileNameWithoutExtension(file), new Folder(""), Path.GetFileName(file)));
                    }
                }
                else if (Path.GetExtension(file).ToLower() == ".gif")
                {
                    // Skipping a .gif that has a .jpg partner keeps a jpg/gif pair from being
                    // listed twice, since the .jpg already produced the InspectionItem.
                    if (!FileList.Contains(file.Replace(".gif", ".jpg")))
                    {
                        ItemList.Add(new OverlayItem(Path.GetFileNameWithoutExtension(file), new Folder(""), Path.GetFileName(file)));
                    }
                }
                else if (Path.GetExtension(file).ToLower() == ".sor")
                {
                    ItemList.Add(new SorItem(Path.GetFileNameWithoutExtension(file), new Folder(""), Path.GetFileName(file)));
                }
                else if (Path.GetExtension(file).ToLower() == ".pdf")
                {
                    ItemList.Add(new PDFItem(Path.GetFileNameWithoutExtension(file), new Folder(""), Path.GetFileName(file)));
                }
                else if (Path.GetExtension(file).ToLower() == ".json")
                {
                    ItemList.Add(new JsonItem(Path.GetFileNameWithoutExtension(file), new Folder(""), Path.GetFileName(file)));
                }
                else if (Path.GetExtension(file).ToLower() == ".atd")
                {
                    ItemList.Add(new AtdItem(Path.GetFileNameWithoutExtension(file), new Folder(""), Path.GetFileName(file)));
                }
                else
                {
                    // Unrecognised extensions become a GeneralFileItem whose name keeps the
                    // extension, unlike the typed items, whose name drops it.
                    ItemList.Add(new GeneralFileItem(Path.GetFileName(file), new Folder(""), Path.GetFileName(file)));
                }
            }

            // Subdirectories come back as absolute paths, and GetFolderFromFolderPath turns each
            // into a relative Folder before the recursive call.
            List<string> FolderList = new List<string>(Directory.EnumerateDirectories(Path.Combine(App.FileSaveInterface.DefaultSaveLocation, "Offloaded")));

            foreach (string directory in FolderList)
            {
                ItemList.AddRange(GetAllItems(FileService.GetFolderFromFolderPath(directory)));
            }
            return ItemList;
        }

        /// <summary>
        /// The empty relative path is the root and delegates to the parameterless version, so
        /// Folder("") and the root give the same list. Otherwise the same classification runs on
        /// this folder's directory, every item carries the passed-in folder object, and recursion
        /// continues into subdirectories with no depth limit.
        /// </summary>
        public List<Item> GetAllItems(Folder folder)
        {
            if(folder.RelativePath == "")
            {
                return GetAllItems();
            }
            List<Item> ItemList = new List<Item>();
            List<string> FileList = new List<string>(Directory.GetFiles(Path.Combine(App.FileSaveInterface.DefaultSaveLocation, "Offloaded", folder.RelativePath)));
            foreach (string file in FileList)
            {
                if (Path.GetExtension(file).ToLower() == ".jpg")
                {
                    if (FileList.Contains(file.Replace(".jpg", ".gif")))
                    {
                        ItemList.Add(new InspectionItem(Path.GetFileNameWithoutExtension(file), folder, Path.GetFileNameWithoutExtension(file)));
                    }
                    else
                    {
                        ItemList.Add(new FiberItem(Path.GetFileNameWithoutExtension(file), folder, Path.GetFileName(file)));
                    }
                }
                else if (Path.GetExtension(file).ToLower() == ".gif")
                {
                    if (!FileList.Contains(file.Replace(".gif", ".jpg")))
                    {
                        ItemList.Add(new OverlayItem(Path.GetFileNameWithoutExtension(file), folder, Path.GetFileName(file)));
                    }
                }
                else if (Path.GetExtension(file).ToLower() == ".sor")
                {
                    ItemList.Add(new SorItem(Path.GetFileNameWithoutExtension(file), folder, Path.GetFileName(file)));
                }
                else if (Path.GetExtension(file).ToLower() == ".pdf")
                {
                    ItemList.Add(new PDFItem(Path.GetFileNameWithoutExtension(file), folder, Path.GetFileName(file)));
                }
                else if (Path.GetExtension(file).ToLower() == ".json")
                {
                    ItemList.Add(new JsonItem(Path.GetFileNameWithoutExtension(file), folder, Path.GetFileName(file)));
                }
                else if (Path.GetExtension(file).ToLower() == ".atd")
                {
                    ItemList.Add(new AtdItem(Path.GetFileNameWithoutExtension(file), folder, Path.GetFileName(file)));
                }
                else
                {
                    ItemList.Add(new GeneralFileItem(Path.GetFileName(file), folder, Path.GetFileName(file)));
                }
            }

            List<string> FolderList = new List<string>(Directory.EnumerateDirectories(Path.Combine(App.FileSaveInterface.DefaultSaveLocation, "Offloaded", folder.RelativePath)));

            foreach (string directory in FolderList)
            {
                ItemList.AddRange(GetAllItems(FileService.GetFolderFromFolderPath(directory)));
            }
            return ItemList;
        }

        /// <summary>
        /// Same recursive walk as GetAllItems, but a file is considered only if
        /// IsFileMarkedForUpload returns true for its absolute path. Because the .gif of a pair is
        /// skipped whenever its .jpg exists, a pair is returned only when the .jpg is marked; a
        /// marked .gif beside an unmarked .jpg yields nothing.
        /// </summary>
        public List<Item> GetAllItemsMarkedForUpload()
        {
            List<Item> ItemList = new List<Item>();

            List<string> FileList = new List<string>(Directory.GetFiles(Path.Combine(App.FileSaveInterface.DefaultSaveLocation, "Offloaded")));
            foreach (string file in FileList)
            {
                if (App.AerosLinkFileService.IsFileMarkedForUpload(file))
                {
                    if (Path.GetExtension(file).ToLower() == ".jpg")
                    {
                        if (FileList.Contains(file.Replace(".jpg", ".gif")))
                        {
                            ItemList.Add(new InspectionItem(Path.GetFileNameWithoutExtension(file), new Folder(""), Path.GetFileNameWithoutExtension(file)));
                        }
                        else
                        {
                            ItemList.Add(new FiberItem(Path.GetFileNameWithoutExtension(file), new Folder(""), Path.GetFileName(file)));
                        }
                    }
                    else if (Path.GetExtension(file).ToLower() == ".gif")
                    {
                        if (!FileList.Contains(file.Replace(".gif", ".jpg")))
                        {
                            ItemList.Add(new OverlayItem(Path.GetFileNameWithoutExtension(file), new Folder(""), Path.GetFileName(file)));
                        }
                    }
                    else if (Path.GetExtension(file).ToLower() == ".sor")
                    {
                        ItemList.Add(new SorItem(Path.GetFileNameWithoutExtension(file), new Folder(""), Path.GetFileName(file)));
                    }
                    else if (Path.GetExtension(file).ToLower() == ".pdf")
                    {
                        ItemList.Add(new PDFItem(Path.GetFileNameWithoutExtension(file), new Folder(""), Path.GetFileName(file)));
                    }
                    else if (Path.GetExtension(file).ToLower() == ".json")
                    {
                        ItemList.Add(new JsonItem(Path.GetFileNameWithoutExtension(file), new Folder(""), Path.GetFileName(file)));
                    }
                    else if (Path.GetExtension(file).ToLower() == ".atd")
                    {
                        ItemList.Add(new AtdItem(Path.GetFileNameWithoutExtension(file), new Folder(""), Path.GetFileName(file)));
                    }
                    else
                    {
                        ItemList.Add(new GeneralFileItem(Path.GetFileName(file), new Folder(""), Path.GetFileName(file)));
                    }
                }
            }

            List<string> FolderList = new List<string>(Directory.EnumerateDirectories(Path.Combine(App.FileSaveInterface.DefaultSaveLocation, "Offloaded")));

            foreach (string directory in FolderList)
            {
                // Subfolders are walked whether or not anything in them is marked, because the
                // filter is applied file by file.
                ItemList.AddRange(GetAllItemsMarkedForUpload(FileService.GetFolderFromFolderPath(directory)));
            }
            return ItemList;
        }

        /// <summary>
        /// The root delegates to the parameterless overload. Otherwise this works like
        /// GetAllItems(Folder) with the same per-file mark check, and it throws instead of
        /// returning a partial list when a directory cannot be read.
        /// </summary>
        public List<Item> GetAllItemsMarkedForUpload(Folder folder)
        {
            if (folder.RelativePath == "")
            {
                return GetAllItemsMarkedForUpload();
            }
            List<Item> ItemList = new List<Item>();
            List<string> FileList = new List<string>(Directory.GetFiles(Path.Combine(App.FileSaveInterface.DefaultSaveLocation, "Offloaded", folder.RelativePath)));
            foreach (string file in FileList)
            {
                if (App.AerosLinkFileService.IsFileMarkedForUpload(file))
                {
                    if (Path.GetExtension(file).ToLower() == ".jpg")
                    {
                        if (FileList.Contains(file.Replace(".jpg", ".gif")))
                        {
                            ItemList.Add(new InspectionItem(Path.GetFileNameWithoutExtension(file), folder, Path.GetFileNameWithoutExtension(file)));
                        }
                        else
                        {
                            ItemList.Add(new FiberItem(Path.GetFileNameWithoutExtension(file), folder, Path.GetFileName(file)));
                        }
                    }
                    else if (Path.GetExtension(file).ToLower() == ".gif")
                    {
                        if (!FileList.Contains(file.Replace(".gif", ".jpg")))
                        {
                            ItemList.Add(new OverlayItem(Path.GetFileNameWithoutExtension(file), folder, Path.GetFileName(file)));
                        }
                    }
                    else if (Path.GetExtension(file).ToLower() == ".sor")
                    {
                        ItemList.Add(new SorItem(Path.GetFileNameWithoutExtension(file), folder, Path.GetFileName(file)));
                    }
                    else if (Path.GetExtension(file).ToLower() == ".pdf")
                    {
                        ItemList.Add(new PDFItem(Path.GetFileNameWithoutExtension(file), folder, Path.GetFileName(file)));
                    }
                    else if (Path.GetExtension(file).ToLower() == ".json")
                    {
                        ItemList.Add(new JsonItem(Path.GetFileNameWithoutExtension(file), folder, Path.GetFileName(file)));
                    }
                    else if (Path.GetExtension(file).ToLower() == ".atd")
                    {
                        ItemList.Add(new AtdItem(Path.GetFileNameWithoutExtension(file), folder, Path.GetFileName(file)));
                    }
                    else
                    {
                        ItemList.Add(new GeneralFileItem(Path.GetFileName(file), folder, Path.GetFileName(file)));
                    }
                }
            }
            List<string> FolderList = new List<string>(Directory.EnumerateDirectories(Path.Combine(App.FileSaveInterface.DefaultSaveLocation, "Offloaded", folder.RelativePath)));

            foreach (string directory in FolderList)
            {
                ItemList.AddRange(GetAllItemsMarkedForUpload(FileService.GetFolderFromFolderPath(directory)));
            }
            return ItemList;
        }
        
        /// <summary>
        /// Maps an item back to absolute paths under Offloaded using its folder's relative path.
        /// InspectionItem returns two entries, .jpg first and then .gif, both rebuilt from
        /// FileNameNoExtension; the other shown types return their one stored FileName. The type
        /// tests run top to bottom, so a type matching more than one pattern takes the first
        /// branch.
        /// </summary>
        public List<string> GetFilePath(Item item)
        {
            if(item is OverlayItem oitem)
            {
                return new List<string>()
                {                                       
                    Path.Combine(App.FileSaveInterface.DefaultSaveLocation, "Offloaded", oitem.folder.RelativePath, oitem.FileName)
                };
            }
            else if(item is InspectionItem iitem)
            {
                return new List<string>()
                {
                    Path.Combine(App.FileSaveInterface.DefaultSaveLocation, "Offloaded", iitem.folder.RelativePath, iitem.FileNameNoExtension + ".jpg"),
                    Path.Combine(App.FileSaveInterface.DefaultSaveLocation, "Offloaded", iitem.folder.RelativePath, iitem.FileNameNoExtension + ".gif")
                };
            }
            else if(item is FiberItem fitem)
            {
                return new List<string>()
                {
                    Path.Combine(App.FileSaveInterface.DefaultSaveLocation, "Offloaded", fitem.folder.RelativePath, fitem.FileName)
                };
            }
            else if(item is SorItem sitem)
            {
                return new List<string>()
                {
                    Path.Combine(App.FileSaveInterface.DefaultSaveLocation, "Offloaded", sitem.folder.RelativePath, sitem.FileName)
                };
            }
            else if(item is PDFItem pitem)
            {
                return new List<string>()
                {
                    Path.Combine(App.FileSaveInterface.DefaultSaveLocation, "Offloaded", pitem.folder.RelativePath, pitem.FileName)
                };
            }
            else if(item is JsonItem jitem)
            {
                return new List<string>()
                {
                    Path.Combine(App.FileSaveInterface.DefaultSaveLocation, "Offloaded", jitem.folder.RelativePath, jitem.FileName)
                };
            }
            else if (item is AtdItem aitem)
            {
                return new List<string>()
                {
                    Path.Combine(App.FileSaveInterface.DefaultSaveLocation, "Offloaded", aitem.folder.RelativePath, aitem.FileName)
                };
            }
            else if (item is GeneralFileItem gitem)
            {
                return new List<string>()
                {
                    Path.Combine(App.FileSaveInterface.DefaultSaveLocation, "Offloaded", gitem.folder.RelativePath, gitem.FileName)
                };
            }
            else
            {
                // An unrecognised item type gets a one-element list holding an empty string, not
                // an empty list. Callers that read index 0, such as ShareItem, therefore still
                // find an element.
                return new List<string>() { "" };
            }
        }

        /// <summary>
        /// Lists only the immediate subdirectories of the folder, not deeper ones, each converted
        /// to a relative Folder. The root delegates to the parameterless overload, and a missing
        /// directory throws to the caller.
        /// </summary>
        public List<Folder> GetFolders(Folder folder)
        {
            if (folder.RelativePath == "")
            {
                return GetFolders();
            }
            List<Folder> FolderList = new List<Folder>();
            List<string> Directories = new List<string>(Directory.EnumerateDirectories(Path.Combine(App.FileSaveInterface.DefaultSaveLocation, "Offloaded", folder.RelativePath)));
            foreach (string directory in Directories)
            {
                FolderList.Add(FileService.GetFolderFromFolderPath(directory));
            }
            return FolderList;
        }

        /// <summary>
        /// Root version: the top-level directories under Offloaded, each as a Folder whose relative
        /// path is its own name.
        /// </summary>
        public List<Folder> GetFolders()
        {
            List<Folder> FolderList = new List<Folder>();
            List<string> Directories = new List<string>(Directory.EnumerateDirectories(Path.Combine(App.FileSaveInterface.DefaultSaveLocation, "Offloaded")));
            foreach (string directory in Directories)
            {
                FolderList.Add(FileService.GetFolderFromFolderPath(directory));
            }
            return FolderList;
        }

        /// <summary>
        /// Counts immediate subfolders only, by building the full list from GetFolders and taking
        /// its Count.
        /// </summary>
        public int GetFoldersCount(Folder folder)
        {
            return GetFolders(folder).Count;
        }

        /// <summary>
        /// Only the forward-slash Offloaded prefix is removed. Any subfolder part is dropped by
        /// Path.GetFileName, and the item is placed in the folder that holds the file.
        /// </summary>
        public Item GetItemFromPath(string file)
        {
            // The folder is taken from the untouched absolute path, before the prefix is stripped
            // below.
            Folder folder = GetFolderFromFilePath(file);
            file = file.Replace(App.FileSaveInterface.DefaultSaveLocation + "/Offloaded/", "");
            if (Path.GetExtension(file).ToLower() == ".jpg")
            {
                // Both .jpg and .gif map to an InspectionItem without checking for the partner
                // file. So here a lone image still becomes an inspection item, whereas the listing
                // methods would make it a FiberItem or OverlayItem.
                return new InspectionItem(Path.GetFileNameWithoutExtension(file), folder, Path.GetFileNameWithoutExtension(file));
            }
            else if (Path.GetExtension(file).ToLower() == ".gif")
            {
                return new InspectionItem(Path.GetFileNameWithoutExtension(file), folder, Path.GetFileNameWithoutExtension(file));
            }
            else if (Path.GetExtension(file).ToLower() == ".sor")
            {
                return new SorItem(Path.GetFileNameWithoutExtension(file), folder, Path.GetFileName(file));
            }
            else if (Path.GetExtension(file).ToLower() == ".pdf")
            {
                return new PDFItem(Path.GetFileNameWithoutExtension(file), folder, Path.GetFileName(file));
            }
            else if (Path.GetExtension(file).ToLower() == ".json")
            {
                return new JsonItem(Path.GetFileNameWithoutExtension(file), folder, Path.GetFileName(file));
            }
            else if (Path.GetExtension(file).ToLower() == ".atd")
            {
                return new AtdItem(Path.GetFileNameWithoutExtension(file), folder, Path.GetFileName(file));
            }
            else
            {
                return new GeneralFileItem(Path.GetFileName(file), folder, Path.GetFileName(file));
            }
        }
        /// <summary>
        /// Non-recursive: returns only the files directly inside the folder, classified as in
        /// GetAllItems, with no entries for subfolders. Any exception is swallowed, leaving
        /// whatever was added before it, which is an empty list when the directory cannot be
        /// listed.
        /// </summary>
        public List<Item> GetItems(Folder folder)
        {
            if (folder.RelativePath == "")
            {
                return GetItems();
            }
            List<Item> ItemList = new List<Item>();
            try
            {
                List<string> FileList = new List<string>(Directory.GetFiles(Path.Combine(App.FileSaveInterface.DefaultSaveLocation, "Offloaded", folder.RelativePath)));
                foreach (string file in FileList)
                {
                    if (Path.GetExtension(file).ToLower() == ".jpg")
                    {
                        if (FileList.Contains(file.Replace(".jpg", ".gif")))
                        {
                            ItemList.Add(new InspectionItem(Path.GetFileNameWithoutExtension(file), folder, Path.GetFileNameWithoutExtension(file)));
                        }
                        else
                        {
                            ItemList.Add(new FiberItem(Path.GetFileNameWithoutExtension(file), folder, Path.GetFileName(file)));
                        }
                    }
                    else if (Path.GetExtension(file).ToLower() == ".gif")
                    {
                        if (!FileList.Contains(file.Replace(".gif", ".jpg")))
                        {
                            ItemList.Add(new OverlayItem(Path.GetFileNameWithoutExtension(file), folder, Path.GetFileName(file)));
                        }
                    }
                    else if (Path.GetExtension(file).ToLower() == ".sor")
                    {
                        ItemList.Add(new SorItem(Path.GetFileNameWithoutExtension(file), folder, Path.GetFileName(file)));
                    }
                    else if (Path.GetExtension(file).ToLower() == ".pdf")
                    {
                        ItemList.Add(new PDFItem(Path.GetFileNameWithoutExtension(file), folder, Path.GetFileName(file)));
                    }
                    else if (Path.GetExtension(file).ToLower() == ".json")
                    {
                        ItemList.Add(new JsonItem(Path.GetFileNameWithoutExtension(file), folder, Path.GetFileName(file)));
                    }
                    else if (Path.GetExtension(file).ToLower() == ".atd")
                    {
                        ItemList.Add(new AtdItem(Path.GetFileNameWithoutExtension(file), folder, Path.GetFileName(file)));
                    }
                    else
                    {
                        ItemList.Add(new GeneralFileItem(Path.GetFileName(file), folder, Path.GetFileName(file)));
                    }
                }
            }
            catch { }
            return ItemList;
        }

        /// <summary>
        /// Root version of the flat listing: only files directly in Offloaded, each carrying a
        /// fresh root Folder, with errors swallowed the same way.
        /// </summary>
        public List<Item> GetItems()
        {
            List<Item> ItemList = new List<Item>();
            try
            {
                List<string> FileList = new List<string>(Directory.GetFiles(Path.Combine(App.FileSaveInterface.DefaultSaveLocation, "Offloaded")));
                foreach (string file in FileList)
                {
                    if (Path.GetExtension(file).ToLower() == ".jpg")
                    {
                        if (FileList.Contains(file.Replace(".jpg", ".gif")))
                        {
                            ItemList.Add(new InspectionItem(Path.GetFileNameWithoutExtension(file), new Folder(""), Path.GetFileNameWithoutExtension(file)));
                        }
                        else
                        {
                            ItemList.Add(new FiberItem(Path.GetFileNameWithoutExtension(file), new Folder(""), Path.GetFileName(file)));
                        }
                    }
                    else if (Path.GetExtension(file).ToLower() == ".gif")
                    {
                        if (!FileList.Contains(file.Replace(".gif", ".jpg")))
                        {
                            ItemList.Add(new OverlayItem(Path.GetFileNameWithoutExtension(file), new Folder(""), Path.GetFileName(file)));
                        }
                    }
                    else if (Path.GetExtension(file).ToLower() == ".sor")
                    {
                        ItemList.Add(new SorItem(Path.GetFileNameWithoutExtension(file), new Folder(""),Path.GetFileName(file)));
                    }
                    else if (Path.GetExtension(file).ToLower() == ".pdf")
                    {
                        ItemList.Add(new PDFItem(Path.GetFileNameWithoutExtension(file), new Folder(""), Path.GetFileName(file)));
                    }
                    else if (Path.GetExtension(file).ToLower() == ".json")
                    {
                        ItemList.Add(new JsonItem(Path.GetFileNameWithoutExtension(file), new Folder(""), Path.GetFileName(file)));
                    }
                    else if (Path.GetExtension(file).ToLower() == ".atd")
                    {
                        ItemList.Add(new AtdItem(Path.GetFileNameWithoutExtension(file), new Folder(""), Path.GetFileName(file)));
                    }
                    else
                    {
                        ItemList.Add(new GeneralFileItem(Path.GetFileName(file), new Folder(""), Path.GetFileName(file)));
                    }
                }
            }
            catch { }
            return ItemList;
        }

        /// <summary>
        /// Counts items recursively, subfolders before files, with its own rules rather than
        /// GetItems. Every .jpg counts once whether or not it has a .gif partner; a .gif counts
        /// only without a .jpg partner; .sor, .json, .pdf and .atd count once each; other
        /// extensions do not count. Example: a.jpg, a.gif, b.gif and notes.txt give 2.
        /// </summary>
        public int GetItemsCount(Folder ContainingFolder)
        {
            int count = 0;
            try
            {
                List<string> FileList = new List<string>(Directory.GetFiles(Path.Combine(App.FileSaveInterface.DefaultSaveLocation, "Offloaded", ContainingFolder.RelativePath)));
                List<string> Folders = new List<string>(Directory.GetDirectories(Path.Combine(App.FileSaveInterface.DefaultSaveLocation, "Offloaded", ContainingFolder.RelativePath)));
                foreach (string folder in Folders)
                {
                    // Child folders are built with Path.Combine of the relative path and the
                    // directory name, not through GetFolderFromFolderPath. A failure inside a
                    // child is caught there and returns that child's partial count, so it does not
                    // discard the parent's total.
                    count += GetItemsCount(new Folder(Path.Combine(ContainingFolder.RelativePath, Path.GetFileName(folder))));
                }
                foreach (string file in FileList)
                {
                    if (Path.GetExtension(file).ToLower() == ".gif")
                    {
                        if (!FileList.Contains(file.Replace(".gif", ".jpg")))
                        {
                            count++;
                        }
                    }
                    else if (Path.GetExtension(file).ToLower() == ".sor" || Path.GetExtension(file).ToLower() == ".jpg" || Path.GetExtension(file).ToLower() == ".json" || Path.GetExtension(file).ToLower() == ".pdf" || Path.GetExtension(file).ToLower() == ".atd")
                    {
                        count++;
                    }
                }
            }
            catch { }
            return count;
        }

        /// <summary>
        /// Root version: each top-level directory's name serves as its relative path. If listing
        /// the root fails the result is 0; failures deeper down lower the total only by what that
        /// subtree missed.
        /// </summary>
        public int GetItemsCount()
        {
            int count = 0;
            try
            {
                List<string> FileList = new List<string>(Directory.GetFiles(Path.Combine(App.FileSaveInterface.DefaultSaveLocation, "Offloaded")));
                List<string> Folders = new List<string>(Directory.GetDirectories(Path.Combine(App.FileSaveInterface.DefaultSaveLocation, "Offloaded")));
                foreach (string folder in Folders)
                {
                    count += GetItemsCount(new Folder(Path.GetFileName(folder)));
                }
                foreach (string file in FileList)
                {
                    if (Path.GetExtension(file).ToLower() == ".gif")
                    {
                        if (!FileList.Contains(file.Replace(".gif", ".jpg")))
                        {
                            count++;
                        }
                    }
                    else if (Path.GetExtension(file).ToLower() == ".sor" || Path.GetExtension(file).ToLower() == ".jpg" || Path.GetExtension(file).ToLower() == ".json" || Path.GetExtension(file).ToLower() == ".pdf" || Path.GetExtension(file).ToLower() == ".atd")
                    {
                        count++;
                    }
                }
            }
            catch { }
            return count;
        }

        /// <summary>
        /// Flat, filtered counterpart of GetItems. It returns the files directly in the folder that
        /// IsFileMarkedForUpload accepts, applying the same pairing rules, and swallows errors.
        /// </summary>
        public List<Item> GetItemsMarkedForUpload(Folder folder)
        {
            if (folder.RelativePath == "")
            {
                return GetItemsMarkedForUpload();
            }
            List<Item> ItemList = new List<Item>();
            try
            {
                List<string> FileList = new List<string>(Directory.GetFiles(Path.Combine(App.FileSaveInterface.DefaultSaveLocation, "Offloaded", folder.RelativePath)));
                foreach (string file in FileList)
                {
                    if (App.AerosLinkFileService.IsFileMarkedForUpload(file))
                    {
                        if (Path.GetExtension(file).ToLower() == ".jpg")
                        {
                            if (FileList.Contains(file.Replace(".jpg", ".gif")))
                            {
                                ItemList.Add(new InspectionItem(Path.GetFileNameWithoutExtension(file), folder, Path.GetFileNameWithoutExtension(file)));
                            }
                            else
                            {
                                ItemList.Add(new FiberItem(Path.GetFileNameWithoutExtension(file), folder, Path.GetFileName(file)));
                            }
                        }
                        else if (Path.GetExtension(file).ToLower() == ".gif")
                        {
                            if (!FileList.Contains(file.Replace(".gif", ".jpg")))
                            {
                                ItemList.Add(new OverlayItem(Path.GetFileNameWithoutExtension(file), folder, Path.GetFileName(file)));
                            }
                        }
                        else if (Path.GetExtension(file).ToLower() == ".sor")
                        {
                            ItemList.Add(new SorItem(Path.GetFileNameWithoutExtension(file), folder, Path.GetFileName(file)));
                        }
                        else if (Path.GetExtension(file).ToLower() == ".pdf")
                        {
                            ItemList.Add(new PDFItem(Path.GetFileNameWithoutExtension(file), folder, Path.GetFileName(file)));
                        }
                        else if (Path.GetExtension(file).ToLower() == ".json")
                        {
                            ItemList.Add(new JsonItem(Path.GetFileNameWithoutExtension(file), folder, Path.GetFileName(file)));
                        }
                        else if (Path.GetExtension(file).ToLower() == ".atd")
                        {
                            ItemList.Add(new AtdItem(Path.GetFileNameWithoutExtension(file), folder, Path.GetFileName(file)));
                        }
                        else
                        {
                            ItemList.Add(new GeneralFileItem(Path.GetFileName(file), folder, Path.GetFileName(file)));
                        }
                    }
                }
            }
            catch { }
            return ItemList;
        }

        /// <summary>
        /// Root version of the flat marked listing. Subfolders are not visited, and the items carry
        /// a fresh root Folder.
        /// </summary>
        public List<Item> GetItemsMarkedForUpload()
        {
            List<Item> ItemList = new List<Item>();
            try
            {
                List<string> FileList = new List<string>(Directory.GetFiles(Path.Combine(App.FileSaveInterface.DefaultSaveLocation, "Offloaded")));
                foreach (string file in FileList)
                {
                    if (App.AerosLinkFileService.IsFileMarkedForUpload(file))
                    {
                        if (Path.GetExtension(file).ToLower() == ".jpg")
                        {
                            if (FileList.Contains(file.Replace(".jpg", ".gif")))
                            {
                                ItemList.Add(new InspectionItem(Path.GetFileNameWithoutExtension(file), new Folder(""), Path.GetFileNameWithoutExtension(file)));
                            }
                            else
                            {
                                ItemList.Add(new FiberItem(Path.GetFileNameWithoutExtension(file), new Folder(""), Path.GetFileName(file)));
                            }
                        }
                        else if (Path.GetExtension(file).ToLower() == ".gif")
                        {
                            if (!FileList.Contains(file.Replace(".gif", ".jpg")))
                            {
                                ItemList.Add(new OverlayItem(Path.GetFileNameWithoutExtension(file), new Folder(""), Path.GetFileName(file)));
                            }
                        }
                        else if (Path.GetExtension(file).ToLower() == ".sor")
                        {
                            ItemList.Add(new SorItem(Path.GetFileNameWithoutExtension(file), new Folder(""), Path.GetFileName(file)));
                        }
                        else if (Path.GetExtension(file).ToLower() == ".pdf")
                        {
                            ItemList.Add(new PDFItem(Path.GetFileNameWithoutExtension(file), new Folder(""), Path.GetFileName(file)));
                        }
                        else if (Path.GetExtension(file).ToLower() == ".json")
                        {
                            ItemList.Add(new JsonItem(Path.GetFileNameWithoutExtension(file), new Folder(""), Path.GetFileName(file)));
                        }
                        else if (Path.GetExtension(file).ToLower() == ".atd")
                        {
                            ItemList.Add(new AtdItem(Path.GetFileNameWithoutExtension(file), new Folder(""), Path.GetFileName(file)));
                        }
                        else
                        {
                            ItemList.Add(new GeneralFileItem(Path.GetFileName(file), new Folder(""), Path.GetFileName(file)));
                        }
                    }
                }
            }
            catch { }
            return ItemList;
        }

        /// <summary>
        /// Recursive count of marked files using the GetItemsCount rules. The mark check comes
        /// first, so a paired .jpg counts only when the .jpg itself is marked, and the .gif of a
        /// pair never counts.
        /// </summary>
        public int GetMarkedItemsCount()
        {
            int count = 0;
            try
            {
                List<string> FileList = new List<string>(Directory.GetFiles(Path.Combine(App.FileSaveInterface.DefaultSaveLocation, "Offloaded")));
                List<string> Folders = new List<string>(Directory.GetDirectories(Path.Combine(App.FileSaveInterface.DefaultSaveLocation, "Offloaded")));
                foreach (string folder in Folders)
                {
                    count += GetMarkedItemsCount(new Folder(Path.GetFileName(folder)));
                }
                foreach (string file in FileList)
                {
                    if (App.AerosLinkFileService.IsFileMarkedForUpload(file))
                    {
                        if (Path.GetExtension(file).ToLower() == ".gif")
                        {
                            if (!FileList.Contains(file.Replace(".gif", ".jpg")))
                            {
                                count++;
                            }
                        }
                        else if (Path.GetExtension(file).ToLower() == ".sor" || Path.GetExtension(file).ToLower() == ".jpg" || Path.GetExtension(file).ToLower() == ".json" || Path.GetExtension(file).ToLower() == ".pdf" || Path.GetExtension(file).ToLower() == ".atd")
                        {
                            count++;
                        }
                    }
                }
            }
            catch { }
            return count;
        }

        /// <summary>
        /// Same as the parameterless count but starting from ContainingFolder. Passing the empty
        /// relative path makes it cover the whole store, because Path.Combine then yields the
        /// Offloaded directory and the bare subfolder names.
        /// </summary>
        public int GetMarkedItemsCount(Folder ContainingFolder)
        {
            int count = 0;
            try
            {
                List<string> FileList = new List<string>(Directory.GetFiles(Path.Combine(App.FileSaveInterface.DefaultSaveLocation, "Offloaded", ContainingFolder.RelativePath)));
                List<string> Folders = new List<string>(Directory.GetDirectories(Path.Combine(App.FileSaveInterface.DefaultSaveLocation, "Offloaded", ContainingFolder.RelativePath)));
                foreach (string folder in Folders)
                {
                    count += GetMarkedItemsCount(new Folder(Path.Combine(ContainingFolder.RelativePath, Path.GetFileName(folder))));
                }
                foreach (string file in FileList)
                {
                    if (App.AerosLinkFileService.IsFileMarkedForUpload(file))
                    {
                        if (Path.GetExtension(file).ToLower() == ".gif")
                        {
                            if (!FileList.Contains(file.Replace(".gif", ".jpg")))
                            {
                                count++;
                            }
                        }
                        else if (Path.GetExtension(file).ToLower() == ".sor" || Path.GetExtension(file).ToLower() == ".jpg" || Path.GetExtension(file).ToLower() == ".json" || Path.GetExtension(file).ToLower() == ".pdf" || Path.GetExtension(file).ToLower() == ".atd")
                        {
                            count++;
                        }
                    }
                }
            }
            catch { }
            return count;
        }

        /// <summary>
        /// Because the method is async void, the caller regains control at the await and cannot
        /// observe when sharing completes or catch exceptions from the share request. The analytics
        /// event is recorded only after RequestAsync finishes without throwing.
        /// </summary>
        public async void ShareFile(string FileName)
        {
            await Xamarin.Essentials.Share.RequestAsync(new Xamarin.Essentials.ShareFileRequest
            {
                Title = "Share Results",
                File = new Xamarin.Essentials.ShareFile(FileName)
            });
            App.AnalyticsService.FileShared(FileName);
        }

        /// <summary>
        /// Wraps each path in a ShareFile and asks the platform to share them all in one request.
        /// As with ShareFile, completion and errors are not visible to the caller, and the
        /// analytics call runs only after the request returns.
        /// </summary>
        public async void ShareFiles(List<string> files)
        {
            List<Xamarin.Essentials.ShareFile> shareFiles = new List<Xamarin.Essentials.ShareFile>();

            foreach (string file in files)
            {
                shareFiles.Add(new Xamarin.Essentials.ShareFile(file));
            }

            await Xamarin.Essentials.Share.RequestAsync(new Xamarin.Essentials.ShareMultipleFilesRequest
            {
                Title = "Share Results",
                Files = shareFiles
            });
            App.AnalyticsService.FilesShared(files);
        }

        /// <summary>
        /// Zips the contents of the folder's directory into ExportDirectory and shares the zip; the
        /// directory itself is not added as a top-level entry. The old zip is removed first because
        /// ZipFile.CreateFromDirectory throws if the destination already exists. The method returns
        /// before sharing finishes.
        /// </summary>
        public void ShareFolder(Folder Folder)
        {
            // Folder.Name is used directly in the zip name, so two folders with the same name
            // share one zip path, and the later share replaces the earlier zip.
            String outPath = Path.Combine(App.FileSaveInterface.DefaultSaveLocation, "ExportDirectory", Folder.Name + "-Export.zip");
            if (File.Exists(outPath))
            {
                File.Delete(outPath);
            }
            ZipFile.CreateFromDirectory(Path.Combine(App.FileSaveInterface.DefaultSaveLocation, "Offloaded", Folder.RelativePath), outPath);
            ShareFile(outPath);
        }

        /// <summary>
        /// Inspection items are shared as a generated preview report built from the image's
        /// embedded comment. Other items share their raw files, using the multi-file request when
        /// GetFilePath returns more than one path.
        /// </summary>
        public void ShareItem(Item item)
        {
            if(item is InspectionItem iItem)
            {
                try
                {
                    // Item names are split on underscores into group and number. If the name has
                    // no underscore, IndexOf returns -1 and Substring throws, which the catch
                    // below logs, so nothing is shared.
                    int firstUnderscore = item.Name.IndexOf("_");
                    string group = item.Name.Substring(0, firstUnderscore).Replace("_", "");
                    // secondUnderscore is an index within the remainder after the first
                    // underscore, and is then used as a length for Substring.
                    int secondUnderscore = item.Name.Substring(firstUnderscore + 1).IndexOf("_");

                    if (secondUnderscore == -1)
                    {
                        secondUnderscore = item.Name.Substring(firstUnderscore + 1).Length;
                    }


                    // Example: Name "G12_34_B" gives firstUnderscore 3 and group "G12"; the
                    // remainder "34_B" has its underscore at 2, so number is "34". For "G12_34"
                    // the remainder has no underscore, secondUnderscore becomes its length 2, and
                    // number is again "34".
                    string number = item.Name.Substring(firstUnderscore + 1, secondUnderscore).Replace("_", "");
                    string ProjectFolder = "";
                    // The project is the first path segment of the folder's relative path, split
                    // on the platform's separator: the whole path for a folder directly under
                    // Offloaded, and empty for the root.
                    if(App.AppSettings.LastKnownPlatform == "UWP")
                    {
                        ProjectFolder = iItem.Folder.RelativePath.Split('\\')[0];
                    }
                    else
                    {
                        ProjectFolder = iItem.Folder.RelativePath.Split('/')[0];
                    }

                    // UpdateInspectionInfo reads the comment segment out of ImageData and may
                    // rewrite that array's length bytes in place. The resulting InspectionResult
                    // goes to the report generator together with the parsed group, number and
                    // project, and the generated report is then shared.
                    ShareFile(PreviewReportService.GenerateInspectionPreviewReport(iItem, UpdateInspectionInfo(iItem.ImageData, iItem.OverlayData), 
                        new Classes.Generators.InspectionPreviewGenerator.FiberGroup() { Group = group, Number = number, Project = ProjectFolder }));
                }
                catch(Exception e)
                {
                    App.Logger.Exception($"Exception sharing item {item.Name}", e);
                }
            }
            else
            {
                List<String> files = GetFilePath(item);
                if (files.Count > 1)
                {
                    ShareFiles(files);
                }
                else
                {
                    // GetFilePath never returns an empty list, so files[0] exists even for an
                    // unrecognised item type.
                    ShareFile(files[0]);
                }
            }
        }

        /// <summary>
        /// Copies the chosen items into a staging folder that mirrors their folders below
        /// Offloaded, zips it to ExportDirectory/Export.zip and shares the zip. Every call uses the
        /// same staging folder and zip name, so each share replaces the previous archive.
        /// </summary>
        public void ShareItems(List<Item> items)
        {
            String outPath = Path.Combine(App.FileSaveInterface.DefaultSaveLocation, "ExportDirectory", "TempArchiveFolder");
            string zipPath;
            // The staging folder is wiped first so the archive holds only this call's items.
            // CreateDirectory also recreates ExportDirectory if it is missing.
            if (Directory.Exists(outPath))
            {
                Directory.Delete(outPath, true);
            }
            Directory.CreateDirectory(outPath);
            foreach (Item item in items)
            {
                foreach(string FilePath in GetFilePath(item))
                {
                    // Example: DefaultSaveLocation/Offloaded/ProjA/a.sor maps to
                    // DefaultSaveLocation/ExportDirectory/TempArchiveFolder/ProjA/a.sor, which
                    // keeps the relative structure inside the zip.
                    string FileToAdd = FilePath.Replace(Path.Combine(App.FileSaveInterface.DefaultSaveLocation, "Offloaded"), Path.Combine(App.FileSaveInterface.DefaultSaveLocation, "ExportDirectory", "TempArchiveFolder"));
                    string Target = Path.GetDirectoryName(FileToAdd);
                    if (!Directory.Exists(Target))
                    {
                        Directory.CreateDirectory(Target);
                    }
                    // File.Copy without overwrite throws if the target exists. The same file
                    // reached twice, for example through a duplicated item in the list, therefore
                    // raises an IOException, as does a missing source file, and neither is caught
                    // here.
                    File.Copy(FilePath, FileToAdd);
                }
            }
            zipPath = Path.Combine(App.FileSaveInterface.DefaultSaveLocation, "ExportDirectory", "Export.zip");
            if (File.Exists(zipPath))
            {
                File.Delete(zipPath);
            }

            // The zip is built from the staging folder's contents. The earlier Export.zip was
            // removed above because CreateFromDirectory will not overwrite an existing file.
            ZipFile.CreateFromDirectory(outPath, zipPath);
            ShareFile(zipPath);
        }
        //Reads the comment segment of the JPG data and builds an inspection result from it
        public InspectionResult UpdateInspectionInfo(byte[] data, byte[] GifData)
        {

            byte[] pattern = new byte[] { 0xFF, 0xFE }; // The comment marker we are looking for in the JPG data
            // i is declared outside the loop so that, after the search, it holds the index of the
            // first 0xFF 0xFE pair anywhere in the array. If no pair is found, i ends at
            // data.Length and the indexing below throws IndexOutOfRangeException.
            int i;

            //Find position of the marker in the data array
            for (i = 0; i < data.Length; i++)
            {
                // Near the end of the array Take returns fewer than two bytes, so no false match
                // is possible there.
                if (data.Skip(i).Take(pattern.Length).SequenceEqual(pattern))
                {
                    break;
                }
            }

            //Calculate length of the comment in bytes, subtracting the length of the header to ensure the structure is left uneffected
            int bufferLength = BitConverter.ToUInt16(new byte[] { data[i + 3], data[i + 2] }, 0) - 2;

            // The two bytes after the marker are the big-endian segment length, which counts the
            // two length bytes themselves; they are swapped above so BitConverter reads them
            // correctly on a little-endian host. The payload starts at i + 4. Example: length
            // bytes 0x00 0x10 give 16, so bufferLength is 14 and the payload runs from data[i+4]
            // to data[i+17].
            byte firstByte = data[i + 4 + bufferLength];
            // firstByte is the byte just past the declared end, where the next segment's 0xFF
            // would normally sit, and secondByte is two bytes after that. In the example these are
            // data[i+18] and data[i+20].
            byte secondByte = data[i + 6 + bufferLength];

            //If the marker found is actually the comment indicator
            if (firstByte != 0xFF && secondByte == 0xFF)
            {
                //Increase the comment size to reflect its true length
                bufferLength += 4;
                // When the next 0xFF sits two bytes past the declared end, the segment is widened
                // by two bytes. With a stored length of 16, bufferLength goes from 14 to 18, 18 is
                // written back as the new length, and bufferLength drops to 16. The comment read
                // below is then 16 bytes long and ends just before that 0xFF.
                byte[] newLength = BitConverter.GetBytes((ushort)bufferLength);

                // On a little-endian host GetBytes puts the low byte first, so writing it to i + 3
                // and the high byte to i + 2 stores the length big-endian, as it was read. This
                // changes the array passed in, and that modified array is what goes into the
                // InspectionResult.
                data[i + 3] = newLength[0];
                data[i + 2] = newLength[1];

                bufferLength -= 2;
            }

            //Initalize a new buffer
            byte[] buffer = new byte[bufferLength];

            //Copy the comment into the buffer
            Buffer.BlockCopy(data, i + 4, buffer, 0, bufferLength);

            //Convert buffer to a string
            string stringData = System.Text.Encoding.UTF8.GetString(buffer);

            //Return the result
            return new InspectionResult(data, GifData, stringData);
        }
    }
}
