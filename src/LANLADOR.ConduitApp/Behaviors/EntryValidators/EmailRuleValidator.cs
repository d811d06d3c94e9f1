/*
 * Tracks whether an Entry holds an email address. It rechecks on every text change and whenever
 * the field gains focus, and publishes the result through a two-way bindable IsValid that a
 * binding can read. A passing address turns the text green; anything else restores the default
 * color.
 */
using LANLADOR.ConduitApp.Resources;
using Xamarin.Forms;

namespace LANLADOR.ConduitApp.Behaviors.EntryValidators
{
    public class EmailRuleValidator : Behavior<Entry>
    {
        public static readonly BindableProperty IsValidProperty = BindableProperty.Create(
            "IsValid", typeof(bool), typeof(EmailRuleValidator), false, BindingMode.TwoWay);

        public bool IsValid
        {
            get => (bool) GetValue(IsValidProperty);
            private set
            {
                SetValue(IsValidProperty, value);
                // Notifies listeners under the IsValid name on every assignment, even when the
                // value is the same as before.
                OnPropertyChanged(nameof(IsValid));
            }
        }

        #region BehaviorOverrides

        protected override void OnAttachedTo(Entry bindable)
        {
            // Until one of these events fires, IsValid keeps its default of false and the color is
            // untouched.
            bindable.TextChanged += Bindable_TextChanged;
            bindable.Focused += Bindable_Focused;
        }

        protected override void OnDetachingFrom(Entry bindable)
        {
            bindable.TextChanged -= Bindable_TextChanged;
            bindable.Focused -= Bindable_Focused;
        }

        #endregion

        private void Bindable_Focused(object sender, FocusEventArgs e)
        {
            if (sender != null && sender is Entry)
            {
                ValidateEmailAddress(sender as Entry);
            }
        }

        private void Bindable_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (sender != null && sender is Entry)
            {
                ValidateEmailAddress(sender as Entry);
            }
        }

        private void ValidateEmailAddress(Entry emailAddressField)
        {
            string emailAddress = emailAddressField.Text;

            // Null or empty text is rejected before EmailHelper is consulted, so the helper never
            // receives it.
            if (!string.IsNullOrEmpty(emailAddress) && EmailHelper.IsEmailValid(emailAddress))
            {
                IsValid = true;
            }
            else
            {
                IsValid = false;
            }

            emailAddressField.TextColor = IsValid ? ColorResources.Green : Color.Default;
        }
    }
}
