/*
 * Backs a carousel popup over a list of image resource names. It keeps a position label in step
 * with the item being shown and closes the popup when X is tapped.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using LANLADOR.ConduitApp.ViewModels.Base;
using Microsoft.AppCenter.Analytics;
using Xamarin.Forms;

namespace LANLADOR.ConduitApp.ViewModels.PopupViewModels
{
    internal class ImagesCarouselPopupViewModel : BasePopupViewModel
    {
        public int CurIndex;

        public string labelText;

        public ObservableCollection<string> Images { get; set; }

        public string LabelText
        {
            get => labelText;
            set
            {
                labelText = value;
                OnPropertyChanged();
            }
        }

        public string Title { get; set; }

        public Command XTapped { get; set; }

        public ImagesCarouselPopupViewModel(List<string> ResourceNames, string title)
        {
            Title = title;
            Images = new ObservableCollection<string>(ResourceNames);
            XTapped = new Command(OnXTapped);
        }

        internal void CurrentItemChanged(object sender, CurrentItemChangedEventArgs e)
        {
            // IndexOf returns the first match, so duplicate names report the first one's position.
            // Showing the third of five items gives "3 Of 5", and an item not in the list gives "0
            // Of 5".
            CurIndex = Images.IndexOf((string)e.CurrentItem);
            LabelText = (CurIndex + 1) + " Of " + Images.Count;
        }

        private void OnXTapped(object obj)
        {
            Pop();
        }
    }
}
