namespace LANLADOR.ConduitApp.ViewModels.ControlsViewModels
{
    /// <summary>
    /// A third-party library and the address of its licence.
    /// </summary>
    public class ExternalComponentListViewItemViewModel : ListViewItemViewModel
    {
        public string EULAUrl { get; set; }
        public string Name { get; set; }
    }
}
