/*
 * Rechecks an Entry's text against PasswordChecker on every change and reports the outcome through
 * a two-way bindable IsValid. The text is green while it passes and the default color otherwise.
 */
using LANLADOR.ConduitApp.Classes;
using LANLADOR.ConduitApp.Resources;
using Xamarin.Forms;

namespace LANLADOR.ConduitApp.Behaviors.EntryValidators
{
    public class PasswordAeRosRuleValidator : Behavior<Entry>
    {
        public static readonly BindableProperty IsValidProperty = BindableProperty.Create(
            "IsValid", typeof(bool), typeof(PasswordAeRosRuleValidator), false, BindingMode.TwoWay);

        public bool IsValid
        {
            get => (bool)GetValue(IsValidProperty);
            private set
            {
                SetValue(IsValidProperty, value);
            }
        }

        protected override void OnAttachedTo(Entry bindable)
        {
            bindable.TextChanged += Bindable_TextChanged;
        }

        protected override void OnDetachingFrom(Entry bindable)
        {
            bindable.TextChanged -= Bindable_TextChanged;
        }

        private void Bindable_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Blank or whitespace-only input is rejected here without calling PasswordChecker.
            if(!string.IsNullOrWhiteSpace(e.NewTextValue))
            {
                this.IsValid = PasswordChecker.IsPasswordValid(e.NewTextValue);
            } else
            {
                this.IsValid = false;
            }

            // The cast relies on the sender being the attached Entry, which holds because only
            // that Entry's TextChanged is subscribed.
            var viewSender = (Entry)sender;
            viewSender.TextColor = IsValid ? ColorResources.Green : Color.Default;
        }
    }
}
