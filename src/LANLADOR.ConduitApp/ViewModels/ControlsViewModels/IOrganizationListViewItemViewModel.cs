/*
 * Organization row view model: it wraps an IOrganization, its tap command and three colours, and
 * derives the text and background colour from Selected. An unselected row has a transparent
 * background and the normal text colour.
 */
using LANLADOR.AppKit.Core;
using Xamarin.Forms;

namespace LANLADOR.ConduitApp.ViewModels.ControlsViewModels
{
    /// <summary>
    /// An organization row; a selected row takes the selected text and background colours.
    /// </summary>
    public class IOrganizationListViewItemViewModel : ListViewItemViewModel
    {
        private readonly Color SelectedTextColor;
        private readonly Color UnselectedTextColor;
        private readonly Color SelectedBackgroundColor;
        private bool selected;

        /// <summary>
        /// The row starts unselected; only the Selected setter changes that and sends
        /// notifications.
        /// </summary>
        public IOrganizationListViewItemViewModel(IOrganization org, Command onTap, Color selectedTextColor, Color textColor, Color selectedBackgroundColor)
        {
            Org = org;
            OnTap = onTap;
            SelectedTextColor = selectedTextColor;
            UnselectedTextColor = textColor;
            SelectedBackgroundColor = selectedBackgroundColor;
        }

        public Color BackgroundColor => Selected ? SelectedBackgroundColor : Color.Transparent;

        public string Name => Org.Name;

        public IOrganization Org { get; }

        public bool Selected
        {
            get => selected;
            set
            {
                selected = value;
                // Selected, BackgroundColor and TextColor are raised together on every set, even
                // when the value is unchanged, because both colours are computed from Selected.
                RaisePropertyChanged(nameof(Selected));
                RaisePropertyChanged(nameof(BackgroundColor));
                RaisePropertyChanged(nameof(TextColor));
            }
        }

        public Color TextColor => Selected ? SelectedTextColor : UnselectedTextColor;
    }
}
