/*
 * Data for one drawer row, derived from MvvmLight's ViewModelBase; its auto-properties raise no
 * PropertyChanged, so the drawer shows only the values present when the row is bound.
 */
using GalaSoft.MvvmLight;
using Xamarin.Forms;

namespace LANLADOR.ConduitApp.ViewModels.ControlsViewModels
{
    /// <summary>
    /// A drawer entry (MenuTitle, MenuImage as base64, OnTapped) or a section header (SectionTitle).
    /// </summary>
    public class DrawerItemViewModel : ViewModelBase
    {
        public bool IsSectionHeader { get; set; }
        public string MenuImage { get; set; }
        public string MenuTitle { get; set; }
        public object Message { get; set; }
        public string NavigationUrl { get; set; }
        public Command OnTapped { get; set; }
        public int SectionIndex { get; set; }
        public string SectionTitle { get; set; }
        public string Tag { get; set; }
        public FontAttributes TitleFontAttributes { get; set; }
        public double TitleFontSize { get; set; }
    }
}
