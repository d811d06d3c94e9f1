/*
 * Checks on every change that an Entry's text length falls within a fixed inclusive range. It
 * exposes the result through a two-way bindable IsValid and turns the text red while the length is
 * outside that range.
 */
using LANLADOR.ConduitApp.Resources;
using Xamarin.Forms;

namespace LANLADOR.ConduitApp.Behaviors.EntryValidators
{
    public class PasswordMinLengthValidator : Behavior<Entry>
    {
        /// <summary>
        /// Both bounds are inclusive: 6 and 16 characters pass, while 5 and 17 fail.
        /// </summary>
        private const int PASSWORD_MIN_LENGTH = 6;
        private const int PASSWORD_MAX_LENGTH = 16;
        
        public static readonly BindableProperty IsValidProperty = BindableProperty.Create(
            "IsValid", typeof(bool), typeof(PasswordMinLengthValidator), false, BindingMode.TwoWay);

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
            // Null text makes both lifted comparisons false, so it counts as invalid.
            if (e.NewTextValue?.Length >= PASSWORD_MIN_LENGTH && e.NewTextValue?.Length <= PASSWORD_MAX_LENGTH)
            {
                this.IsValid = true;
            }
            else
            {
                this.IsValid = false;
            }

            var viewSender = (Entry)sender;
            // The coloring is the reverse of the rule validators: valid text keeps the default
            // color, and invalid text, including empty text, shows red.
            viewSender.TextColor = IsValid ? Color.Default : ColorResources.Red;
        }
    }
}
