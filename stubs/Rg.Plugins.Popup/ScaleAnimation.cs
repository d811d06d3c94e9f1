// Stand-in for Rg.Plugins.Popup (not served here): the animation settings PleaseWaitPopup.xaml gives; nothing is animated.
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Animations
{
    /// <summary>Type of <c>PopupPage.Animation</c>.</summary>
    public interface IPopupAnimation
    {
    }

    /// <summary>Where the popup comes in from and goes out to.</summary>
    public enum MoveAnimationOptions
    {
        Center,
        Left,
        Right,
        Top,
        Bottom
    }

    /// <summary>Scale-in/scale-out settings, held as given (durations in milliseconds).</summary>
    public class ScaleAnimation : IPopupAnimation
    {
        public uint DurationIn { get; set; } = 200;

        public uint DurationOut { get; set; } = 200;

        public Easing EasingIn { get; set; } = Easing.Linear;

        public Easing EasingOut { get; set; } = Easing.Linear;

        public bool HasBackgroundAnimation { get; set; } = true;

        public MoveAnimationOptions PositionIn { get; set; } = MoveAnimationOptions.Center;

        public MoveAnimationOptions PositionOut { get; set; } = MoveAnimationOptions.Center;

        public double ScaleIn { get; set; } = 0.8;

        public double ScaleOut { get; set; } = 0.8;
    }
}
