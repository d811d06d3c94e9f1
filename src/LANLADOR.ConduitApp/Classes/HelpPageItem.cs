/*
 * Models an expandable two-level help list for Xamarin.Forms data binding. Each HelpPageItem holds
 * a title, an expanded flag and a collection of HelpPageSubItem rows, and raises PropertyChanged
 * so bound views refresh. Tapping an item runs its own Tapped command, which flips Expanded, swaps
 * the arrow image between the side and down triangles, then forwards the tap to the caller's
 * command. Sub-items carry only an image, a label and a caller-supplied command.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using Xamarin.Forms;

using LANLADOR.ConduitApp.Resources;


namespace LANLADOR.ConduitApp.Classes
{
    public class HelpPageItem : INotifyPropertyChanged
    {
        public bool _Expanded;
        public ObservableCollection<HelpPageSubItem> _SubItems;
        public string _Title;

        private readonly Command OnTap;

        public HelpPageItem(string title, ObservableCollection<HelpPageSubItem> children, Command OnTap, bool expanded = false)
        {
            _SubItems = children;
            _Title = title;
            _Expanded = expanded;
            // Tapped wraps Tap rather than exposing the caller's command, so bound views always
            // get the toggle before the caller's command runs.
            Tapped = new Command(Tap);
            this.OnTap = OnTap;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Computed from _Expanded with no field of its own, so bound views only see it change when
        /// the Expanded setter also announces "Base64Image".
        /// </summary>
        public string Base64Image => !_Expanded ? LANLADOR.ConduitApp.Resources.Base64Images.SideTriangle
           : LANLADOR.ConduitApp.Resources.Base64Images.DownTriangle;

        public bool Expanded
        {
            get => _Expanded;
            set
            {
                _Expanded = value;
                OnPropertyChanged("Expanded");
                // Without this second notification, a bound arrow would keep showing the old
                // triangle after a toggle.
                OnPropertyChanged("Base64Image");
            }
        }

        public ObservableCollection<HelpPageSubItem> SubItems
        {
            get => _SubItems;
            set
            {
                _SubItems = value;
                OnPropertyChanged("SubItems");
            }
        }

        public Command Tapped { get; set; }

        public string Title
        {
            get => _Title;
            set
            {
                _Title = value;
                OnPropertyChanged("Title");
            }
        }

        public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }


        private void Tap(object sender)
        {
            Expanded = !Expanded;
            // Hands the tap parameter on unchanged; a null caller command is allowed and simply
            // skipped.
            OnTap?.Execute(sender);
        }
    }




    public class HelpPageSubItem : INotifyPropertyChanged
    {
        public string _Base64Image;
        public string _Label;
        public HelpPageSubItem(string image, string label, Command tapped)
        {
            this.Tapped = tapped;
            Base64Image = image;
            Label = label;
        }

        
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Always the side triangle and never notified, unlike the item arrow, which turns with
        /// Expanded.
        /// </summary>
        public string Base64ArrowImage => LANLADOR.ConduitApp.Resources.Base64Images.SideTriangle;

        public string Base64Image
        {
            get => _Base64Image;
            set
            {
                _Base64Image = value;
                OnPropertyChanged("Base64Image");
            }
        }

        public string Label
        {
            get => _Label;
            set
            {
                _Label = value;
                OnPropertyChanged("Label");
            }
        }



        public Command Tapped { get; set; }
        public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
