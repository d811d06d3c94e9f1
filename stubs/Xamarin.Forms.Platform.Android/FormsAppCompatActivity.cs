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
        /// its detail too, as the Android flyout renderer does, and the pages its detail pushes and pops.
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
                    // As the Android navigation renderer does: the page pushed or uncovered appears, the one it hides disappears.
                    navigationPage.Pushed += (sender, e) =>
                    {
                        var stack = navigationPage.Navigation.NavigationStack;
                        (stack.Count > 1 ? stack[stack.Count - 2] : null)?.SendDisappearing();
                        e.Page.SendAppearing();
                    };
                    navigationPage.Popped += (sender, e) =>
                    {
                        e.Page.SendDisappearing();
                        navigationPage.CurrentPage.SendAppearing();
                    };
                    navigationPage.PoppedToRoot += (sender, e) =>
                    {
                        foreach (var page in ((PoppedToRootEventArgs)e).PoppedPages)
                        {
                            page.SendDisappearing();
                        }
                        navigationPage.CurrentPage.SendAppearing();
                    };
                }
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
