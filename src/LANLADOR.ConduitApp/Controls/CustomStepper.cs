/*
 * Builds a numeric stepper from two buttons and an entry that share one Text value. The entry is
 * two-way bound to Text. Each click runs Step, which parses Text, moves it by one, clamps it and
 * writes it back, and the binding then shows the new value in the entry. Minimum and Maximum are
 * read only when a button is clicked, so changing them does not re-clamp text that is already
 * shown.
 */
using LANLADOR.ConduitApp.Resources;
using Xamarin.Forms;

namespace LANLADOR.ConduitApp.Controls
{
    /// <summary>
    /// A "-" button, an entry and a "+" button over a whole number kept as Text. The buttons step
    /// the number by one within Minimum..Maximum; text that is not a number steps from Minimum.
    /// Typed text is taken as it is, and only the buttons clamp it.
    /// </summary>
    public class CustomStepper : ContentView
    {
        /// <summary>
        /// TwoWay by default, so a page that binds Text gets stepped or typed values back without
        /// giving a mode.
        /// </summary>
        public static readonly BindableProperty TextProperty = BindableProperty.Create(
            nameof(Text), typeof(string), typeof(CustomStepper), null, BindingMode.TwoWay);

        public static readonly BindableProperty MinimumProperty = BindableProperty.Create(
            nameof(Minimum), typeof(int), typeof(CustomStepper), 0);

        /// <summary>
        /// Defaults to int.MaxValue, so unless Maximum is set, only Minimum (default 0) limits the
        /// steps.
        /// </summary>
        public static readonly BindableProperty MaximumProperty = BindableProperty.Create(
            nameof(Maximum), typeof(int), typeof(CustomStepper), int.MaxValue);

        public CustomStepper()
        {
            var minusButton = new Button
            {
                Text = "-",
                WidthRequest = 45,
                BackgroundColor = ColorResources.LANLADORBlueColor,
                TextColor = ColorResources.LANLADORBlueTextColor
            };
            minusButton.Clicked += (sender, e) => Step(-1);

            var entry = new Entry
            {
                WidthRequest = 80,
                Keyboard = Keyboard.Numeric,
                HorizontalTextAlignment = TextAlignment.Center,
                BackgroundColor = ColorResources.PrimaryColor,
                TextColor = ColorResources.PrimaryTextColor
            };
            // The source is this control, not the BindingContext, so typing updates Text and
            // Step's writes reach the entry.
            entry.SetBinding(Entry.TextProperty, new Binding(nameof(Text), BindingMode.TwoWay, source: this));

            var plusButton = new Button
            {
                Text = "+",
                WidthRequest = 45,
                BackgroundColor = ColorResources.LANLADORBlueColor,
                TextColor = ColorResources.LANLADORBlueTextColor
            };
            plusButton.Clicked += (sender, e) => Step(1);

            Content = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 5,
                Children = { minusButton, entry, plusButton }
            };
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public int Minimum
        {
            get => (int)GetValue(MinimumProperty);
            set => SetValue(MinimumProperty, value);
        }

        public int Maximum
        {
            get => (int)GetValue(MaximumProperty);
            set => SetValue(MaximumProperty, value);
        }

        private void Step(int delta)
        {
            // Text "7" with +1 gives 8; Text that is empty, null or "abc" gives Minimum whatever
            // the delta.
            int value = int.TryParse(Text, out var current) ? current + delta : Minimum;

            // Example with Minimum 0 and Maximum 10: "10" and +1 gives 11, lowered to 10; "-3" and
            // -1 gives -4, raised to 0. Maximum is checked last, so it wins if Minimum exceeds it.
            if (value < Minimum)
                value = Minimum;
            if (value > Maximum)
                value = Maximum;

            Text = value.ToString();
        }
    }
}
