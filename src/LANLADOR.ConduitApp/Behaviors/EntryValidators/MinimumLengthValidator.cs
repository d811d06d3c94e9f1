/*
 * Marks an Entry valid once it contains at least one character, and invalid when it is empty or
 * null. The result is exposed through a two-way bindable IsValid. Unlike the other validators
 * here, it leaves the text color alone.
 */
using Xamarin.Forms;

namespace LANLADOR.ConduitApp.Behaviors.EntryValidators
{
    public class MinimumLengthValidator : Behavior<Entry>
    {
        public static readonly BindableProperty IsValidProperty = BindableProperty.Create(
            "IsValid", typeof(bool), typeof(MinimumLengthValidator), false, BindingMode.TwoWay);

        public bool IsValid
        {
            get { return (bool)GetValue(IsValidProperty); }
            private set { SetValue(IsValidProperty, value); }
        }

        #region BehaviorOverrides

        protected override void OnAttachedTo(Entry bindable)
        {
            bindable.TextChanged += Bindable_TextChanged;
        }

        protected override void OnDetachingFrom(Entry bindable)
        {
            bindable.TextChanged -= Bindable_TextChanged;
        }

        #endregion

        private void Bindable_TextChanged(object sender, TextChangedEventArgs e)
        {
            // For null text the null-conditional yields null, and null > 0 is false, so null falls
            // to the else branch.
            if (e.NewTextValue?.Length > 0)
            {
                this.IsValid = true;
            }
            else
            {
                this.IsValid = false;
            }
        }
    }
}
