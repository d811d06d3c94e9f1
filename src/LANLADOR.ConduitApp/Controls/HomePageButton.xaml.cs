using System;
using LANLADOR.ConduitApp.ViewModels.ControlsViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LANLADOR.ConduitApp.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomePageButton : Frame
    {
        public HomePageButton()
        {
            InitializeComponent();
        }

        void TapGestureRecognizer_Tapped(object sender, System.EventArgs e)
        {
            // A tile not bound to a tile view model, or bound to one without a command, ignores
            // taps; otherwise the item's command receives this tile itself as its argument.
            if (BindingContext != null)
            {
                (BindingContext as HomePageButtonViewModel)?.Command?.Execute(this);
            }
        }
       
    }

}
