/*
 * Keeps the ordered list of drawer entries, both section headers and menu items, in one observable
 * collection that a bound view can follow as it changes. A section is found by its position among
 * the header entries only, counted in the order they were added. Each menu item records that
 * position as its section index, or -1 when it belongs to no section. Sections must be added
 * before the items that name them by id, and removing a section shifts the stored indexes of the
 * later sections' items down.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using GalaSoft.MvvmLight;
using Xamarin.Forms;

namespace LANLADOR.ConduitApp.ViewModels.ControlsViewModels
{
    public class DrawerComponentViewModel : ViewModelBase
    {
        /// <summary>
        /// Backing field for Menus; the constructor fills it with an empty collection, so lookups
        /// never see null unless a caller sets Menus to null.
        /// </summary>
        ObservableCollection<DrawerItemViewModel> menus;
        public DrawerComponentViewModel()
        {
            Menus = new ObservableCollection<DrawerItemViewModel>();
        }

        bool isSeparatorVisible = true;
        public bool IsSeparatorVisible
        {
            get { return isSeparatorVisible; }
            set
            {
                isSeparatorVisible = value;
                RaisePropertyChanged(() => IsSeparatorVisible);
            }
        }

        public ObservableCollection<DrawerItemViewModel> Menus
        {
            get { return menus; }
            set
            {
                menus = value;
                RaisePropertyChanged(() => Menus);
            }
        }

        /// <summary>
        /// Opaque dark grey, with red, green and blue at 0.28 each.
        /// </summary>
        Color separatorColor = new Color(0.28, 0.28, 0.28, 1);
        public Color SeparatorColor
        {
            get
            {
                return separatorColor;
            }
            set
            {
                separatorColor = value;
                RaisePropertyChanged(() => SeparatorColor);
            }
        }

        /// <summary>
        /// Stores the section index as given, without checking it against the current headers.
        /// </summary>
        public void AddMenu(string menuId, 
                            string title,
                            string menuImage,
                            Command onTapped = null,
                            string navigationUrl = null,
                            object msg = null,
                            int sectionIndex = -1)
        {                                              
            Menus.Add(new DrawerItemViewModel   {
                                                Tag = menuId,
                                                MenuTitle = title,
                                                MenuImage = menuImage,
                                                OnTapped = onTapped,
                                                NavigationUrl = navigationUrl,
                                                Message = msg,
                                                SectionIndex = sectionIndex
                                                });
        }

        /// <summary>
        /// The section id is resolved at call time, so the section must already have been added. An
        /// unknown or null id gives -1, which leaves the item outside every section.
        /// </summary>
        public void AddMenu(string menuId,
                            string title,
                            string menuImage,
                            Command onTapped = null,
                            string navigationUrl = null,
                            object msg = null,
                            string section = null)
        {
            // finding the section index of a section of a given section id (section)
            int sectionIndex = -1;
            if (section != null ){
                // Example: with headers "a", "b" and "c" in that order, section "c" gives index 2.
                sectionIndex = Array.IndexOf(Menus.Where(arg => arg.IsSectionHeader).Select((arg) => arg.Tag).ToArray(), section);
            }
            else{
                sectionIndex = -1;
            }

            // Invoke the other overload with the computed section index parameter
            AddMenu(menuId: menuId, title: title, menuImage: menuImage, onTapped: onTapped, navigationUrl: navigationUrl, msg: msg, sectionIndex: sectionIndex);
        }

        public void AddSection(string sectionId, string sectionTitle)
        {
            // The default header style is bold text at the platform's medium system font size.
            double titleSize = Font.SystemFontOfSize(NamedSize.Medium).FontSize;
            Menus.Add(new DrawerItemViewModel   {
                                                Tag = sectionId,
                                                SectionTitle = sectionTitle,
                                                TitleFontAttributes = FontAttributes.Bold,
                                                TitleFontSize = titleSize,
                                                IsSectionHeader = true
                                                });
        }

        public void AddSection(string sectionId, string sectionTitle, FontAttributes fontAttribs, double titleFontSize)
        {
            Menus.Add(new DrawerItemViewModel   {
                                                Tag = sectionId,
                                                SectionTitle = sectionTitle,
                                                TitleFontAttributes = fontAttribs,
                                                TitleFontSize = titleFontSize,
                                                IsSectionHeader = true
                                                });
        }
        
        /// <summary>
        /// Compares tags with string equality and returns the first match, or null when none
        /// matches; any later entry with a duplicate tag is not reached.
        /// </summary>
        public DrawerItemViewModel GetMenu(string menuId)
        {
            return (Menus.Where(arg => arg.Tag == menuId)).FirstOrDefault();
        }

        /// <summary>
        /// Gives the zero-based position of the first header with this tag among the headers only,
        /// ignoring menu items, or -1 when no header has it.
        /// </summary>
        public int GetSectionIndex(string sectionId)
        {
            return Array.IndexOf(Menus.Where(arg => arg.IsSectionHeader)
                                                                .Select((arg) => arg.Tag)
                                                                .ToArray(), 
                                                                sectionId);
        }

        public void HideMenu(string menuId)
        {
            var menu = (Menus.Where(arg => arg.Tag == menuId)).FirstOrDefault();
        }

        public void RemoveAll()
        {
            // Count is read once because it drops with every removal; removing at index 0 raises
            // one change notification per entry.
            int allMenuCount = Menus.Count;
            for (int i = 0; i < allMenuCount; i++)
            {
                Menus.RemoveAt(0);
            }
        }

        /// <summary>
        /// Removes only the first entry with this tag and throws when none matches, unlike GetMenu,
        /// which returns null.
        /// </summary>
        public DrawerItemViewModel RemoveMenu(string menuId)
        {
            var toBeRemoved = (Menus.Where(arg => arg.Tag == menuId)).FirstOrDefault();
            if(toBeRemoved != null)
            {
                Menus.Remove(toBeRemoved);
                return toBeRemoved;
            }
            throw new Exception("Menu id not found: " + menuId);
        }

        public void RemoveSection(string sectionId)
        {
            // An unknown id gives -1, which the integer overload ignores, so nothing is removed.
            int sectionIndex = Array.IndexOf(Menus.Where(arg => arg.IsSectionHeader).Select((arg) => arg.Tag).ToArray(), sectionId);
            RemoveSection(sectionIndex);
        }

        public void RemoveSection(int sectionIndex)
        {
            // The headers are captured before any removal so the header can still be found by its
            // old position after its items are gone.
            var sections = Menus.Where(arg => arg.IsSectionHeader).ToArray();
            if (sections != null)
            {
                if (sectionIndex >= 0 && sections.Count() > sectionIndex)
                {
                    // The collection is copied to a list first, because removing from the
                    // collection while enumerating it directly throws.
                    foreach (var item in Menus.ToList())
                    {
                        if (item.SectionIndex == sectionIndex)
                        {
                            Menus.Remove(item);
                        }
                    }

                    // re-align all menus belonging to other sections
                    foreach (var item in Menus)
                    {
                        // Example: removing section 1 of 0, 1 and 2 removes items marked 1, then
                        // items marked 2 become 1, matching the header's new position once header
                        // 1 is removed below.
                        if (item.SectionIndex > sectionIndex)
                        {
                            item.SectionIndex = item.SectionIndex - 1;
                        }
                    }

                    var toBeRemoved = sections.ElementAtOrDefault(sectionIndex);
                    if (toBeRemoved != null)
                    {
                        Menus.Remove(toBeRemoved);
                    }
                }

            }
            return;
        }

    }
}
