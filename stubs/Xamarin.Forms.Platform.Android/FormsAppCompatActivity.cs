// Stand-in for Xamarin.Forms' Android activity: it holds the Forms application and tells it the activity's lifecycle.
using Android.OS;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : AndroidX.AppCompat.App.AppCompatActivity
    {
        private Application application;
        private bool started;
        private bool paused;

        /// <summary>
        /// Makes the application current and shows its MainPage; a flyout page shows its flyout and
        /// its detail too, as the Android flyout renderer does.
        /// </summary>
        protected void LoadApplication(Application application)
        {
            this.application = application;
            Application.SetCurrentApplication(application);
            // A page with a platform can show alerts; the ones the app shows them on have one.
            application.MainPage.IsPlatformEnabled = true;
            application.MainPage.SendAppearing();
            if (application.MainPage is FlyoutPage flyoutPage)
            {
                flyoutPage.Flyout.SendAppearing();
                flyoutPage.Detail.SendAppearing();
                if (flyoutPage.Detail is NavigationPage navigationPage)
                {
                    ShowNavigation(navigationPage);
                }
            }
        }

        /// <summary>
        /// As the Android navigation renderer does: the page pushed or uncovered appears, the one
        /// covered or popped disappears.
        /// </summary>
        private static void ShowNavigation(NavigationPage navigationPage)
        {
            navigationPage.Pushed += (sender, args) =>
            {
                var stack = navigationPage.Navigation.NavigationStack;
                if (stack.Count > 1)
                {
                    stack[stack.Count - 2].SendDisappearing();
                }
                args.Page.SendAppearing();
            };
            navigationPage.Popped += (sender, args) =>
            {
                args.Page.SendDisappearing();
                navigationPage.CurrentPage.SendAppearing();
            };
            navigationPage.PoppedToRoot += (sender, args) =>
            {
                foreach (var page in ((PoppedToRootEventArgs)args).PoppedPages)
                {
                    page.SendDisappearing();
                }
                navigationPage.CurrentPage.SendAppearing();
            };
        }

        /// <summary>
        /// As Forms does: the application's page gets the back button (a flyout hands it to its detail, a
        /// navigation page to its page, then pops); unhandled, the activity's own back handling runs.
        /// </summary>
        public override void OnBackPressed()
        {
            if (application?.MainPage?.SendBackButtonPressed() != true)
            {
                base.OnBackPressed();
            }
        }

        protected override void OnStart()
        {
            base.OnStart();
            if (!started)
            {
                started = true;
                application?.SendStart();
            }
        }

        protected override void OnResume()
        {
            base.OnResume();
            if (paused)
            {
                paused = false;
                application?.SendResume();
            }
        }

        protected override void OnPause()
        {
            base.OnPause();
            paused = true;
            application?.SendSleep();
        }
    }
}
