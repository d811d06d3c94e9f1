// Stand-in for Lottie.Forms (not served here): the AnimationView UploadPage.xaml places; it keeps its settings and play state, draws nothing.
using Xamarin.Forms;

namespace Lottie.Forms
{
    /// <summary>What happens when the animation reaches its end.</summary>
    public enum RepeatMode
    {
        Restart,
        Reverse
    }

    /// <summary>
    /// A plain View holding the animation file name (e.g. "loadingdots.json"), AutoPlay and RepeatMode.
    /// <see cref="IsAnimating"/> tells whether the animation would be running: AutoPlay starts it,
    /// Stop/Pause end it, Resume starts it again.
    /// </summary>
    public class AnimationView : View
    {
        public static readonly BindableProperty AnimationProperty =
            BindableProperty.Create(nameof(Animation), typeof(string), typeof(AnimationView));

        public static readonly BindableProperty AutoPlayProperty =
            BindableProperty.Create(nameof(AutoPlay), typeof(bool), typeof(AnimationView), false,
                propertyChanged: (view, oldValue, newValue) => ((AnimationView)view).IsAnimating = (bool)newValue);

        public static readonly BindableProperty RepeatModeProperty =
            BindableProperty.Create(nameof(RepeatMode), typeof(RepeatMode), typeof(AnimationView), RepeatMode.Restart);

        private static readonly BindablePropertyKey IsAnimatingPropertyKey =
            BindableProperty.CreateReadOnly(nameof(IsAnimating), typeof(bool), typeof(AnimationView), false);

        public static readonly BindableProperty IsAnimatingProperty = IsAnimatingPropertyKey.BindableProperty;

        /// <summary>The animation's JSON file name.</summary>
        public string Animation
        {
            get => (string)GetValue(AnimationProperty);
            set => SetValue(AnimationProperty, value);
        }

        public bool AutoPlay
        {
            get => (bool)GetValue(AutoPlayProperty);
            set => SetValue(AutoPlayProperty, value);
        }

        public RepeatMode RepeatMode
        {
            get => (RepeatMode)GetValue(RepeatModeProperty);
            set => SetValue(RepeatModeProperty, value);
        }

        public bool IsAnimating
        {
            get => (bool)GetValue(IsAnimatingProperty);
            private set => SetValue(IsAnimatingPropertyKey, value);
        }

        public void StopAnimation() => IsAnimating = false;

        public void PauseAnimation() => IsAnimating = false;

        public void ResumeAnimation() => IsAnimating = true;
    }
}
