using System.Windows.Input;
using GalaSoft.MvvmLight;

namespace LANLADOR.ConduitApp.ViewModels.ControlsViewModels
{
    /// <summary>
    /// A list row; its page runs OnTap with the row when the row is selected.
    /// </summary>
    public class ListViewItemViewModel : ViewModelBase
    {
        public ICommand OnTap { get; set; }
    }
}
