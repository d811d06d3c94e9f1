// Stand-in for Rg.Plugins.Popup (not served here): the popup page base that PleaseWaitPopup and BasePopup derive from.
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    /// <summary>
    /// A ContentPage shown above the app's pages by <see cref="PopupNavigation"/>. The properties are kept for
    /// the callers; nothing is drawn, so the animation and paddings have no visible effect.
    /// </summary>
    public class PopupPage : ContentPage
    {
        public static readonly BindableProperty AnimationProperty =
            BindableProperty.Create(nameof(Animation), typeof(IPopupAnimation), typeof(PopupPage));

        public static readonly BindableProperty HasKeyboardOffsetProperty =
            BindableProperty.Create(nameof(HasKeyboardOffset), typeof(bool), typeof(PopupPage), true);

        public static readonly BindableProperty HasSystemPaddingProperty =
            BindableProperty.Create(nameof(HasSystemPadding), typeof(bool), typeof(PopupPage), true);

        public static readonly BindableProperty CloseWhenBackgroundIsClickedProperty =
            BindableProperty.Create(nameof(CloseWhenBackgroundIsClicked), typeof(bool), typeof(PopupPage), true);

        /// <summary>Open/close animation (PleaseWaitPopup.xaml sets a ScaleAnimation).</summary>
        public IPopupAnimation Animation
        {
            get => (IPopupAnimation)GetValue(AnimationProperty);
            set => SetValue(AnimationProperty, value);
        }

        /// <summary>Move the popup above the on-screen keyboard.</summary>
        public bool HasKeyboardOffset
        {
            get => (bool)GetValue(HasKeyboardOffsetProperty);
            set => SetValue(HasKeyboardOffsetProperty, value);
        }

        /// <summary>Leave room for the status and navigation bars.</summary>
        public bool HasSystemPadding
        {
            get => (bool)GetValue(HasSystemPaddingProperty);
            set => SetValue(HasSystemPaddingProperty, value);
        }

        /// <summary>A tap on the dimmed background closes the popup (see <see cref="SendBackgroundClick"/>).</summary>
        public bool CloseWhenBackgroundIsClicked
        {
            get => (bool)GetValue(CloseWhenBackgroundIsClickedProperty);
            set => SetValue(CloseWhenBackgroundIsClickedProperty, value);
        }

        /// <summary>
        /// What a tap on the background outside the popup does; a host or test calls it, as there is no screen.
        /// The popup is removed from the stack when <see cref="OnBackgroundClicked"/> says so.
        /// </summary>
        public Task SendBackgroundClick()
        {
            return OnBackgroundClicked() && PopupNavigation.Instance.PopupStack.Contains(this)
                ? PopupNavigation.Instance.RemovePageAsync(this, true)
                : Task.CompletedTask;
        }

        /// <summary>Return true to close the popup; by default that is <see cref="CloseWhenBackgroundIsClicked"/>.</summary>
        protected virtual bool OnBackgroundClicked() => CloseWhenBackgroundIsClicked;

        /// <summary>Return true to keep the popup open on Android's back button; by default it closes (see <see cref="Popup.SendBackPressed"/>).</summary>
        protected override bool OnBackButtonPressed() => false;
    }
}
