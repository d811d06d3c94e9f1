/*
 * Plain data for one home tile; the class implements no change notification, so values set after
 * binding are not shown.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace LANLADOR.ConduitApp.ViewModels.ControlsViewModels
{
    /// <summary>
    /// A tile of the home page.
    /// </summary>
    public class HomePageButtonViewModel
    {
        public Color BackgroundColor { get; set; }
        public string Base64Image { get; set; }
        public int BorderRadius { get; set; }
        public ICommand Command { get; set; }
        public string Name { get; set; }
        public Color TextColor { get; set; }
    }
}
