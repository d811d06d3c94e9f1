/*
 * A drawer list cell that passes each tap to its bound item's OnTapped command, with the cell as
 * parameter.
 */
using LANLADOR.ConduitApp.ViewModels.ControlsViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LANLADOR.ConduitApp.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DrawerRowView : ViewCell
    {
        public DrawerRowView()
        {
            InitializeComponent();
        }

        protected override void OnTapped()
        {
            // If the context isn't a DrawerItemViewModel or OnTapped is null, the tap is quietly
            // dropped.
            base.OnTapped();
            (BindingContext as DrawerItemViewModel)?.OnTapped?.Execute(this);
        }
    }
}
