using System.Windows.Input;
using Xamarin.Forms;

namespace LANLADOR.ConduitApp.Effects
{
    /// <summary>
    /// Marks an element for long-press handling; the attached Command is what a long press on it
    /// runs. Only a platform effect registered as "LANLADOR.LongPressedEffect" detects the press,
    /// and none is registered here, so on its own the effect does nothing.
    /// </summary>
    public class LongPressedEffect : RoutingEffect
    {
        public static readonly BindableProperty CommandProperty = BindableProperty.CreateAttached(
            "Command", typeof(ICommand), typeof(LongPressedEffect), null);

        public LongPressedEffect() : base("LANLADOR.LongPressedEffect")
        {
        }

        public static ICommand GetCommand(BindableObject view)
        {
            return (ICommand)view.GetValue(CommandProperty);
        }

        public static void SetCommand(BindableObject view, ICommand value)
        {
            view.SetValue(CommandProperty, value);
        }
    }
}
