using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Input;
using Android.OS;
using LANLADOR.ConduitApp.Droid;
using LANLADOR.AppKit.Core.Resources;
using LANLADOR.ConduitApp.Pages;
using LANLADOR.ConduitApp.Pages.ProjectsBranch;
using LANLADOR.ConduitApp.ViewModels.ControlsViewModels;
using LANLADOR.ConduitApp.ViewModels.PageViewModels.ProjectsBranch;
using LANLADOR.ConduitApp.Popups;
using LANLADOR.ConduitApp.ViewModels.PageViewModels;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ConduitApp.Tests
{
    /// <summary>
    /// The app as Android starts it: MainActivity created, started and resumed on the main thread,
    /// over a fresh data folder. One per test run, shared by the tests of the "App" collection.
    /// </summary>
    public sealed class AppFixture
    {
        public AppFixture()
        {
            DataFolder = Directory.CreateTempSubdirectory("conduitapp").FullName;
            Environment.SetEnvironmentVariable("CONDUITAPP_DATA", DataFolder);
            Environment.SetEnvironmentVariable("CONDUITAPP_BLUETOOTH_PORT", FreePort().ToString());
            Environment.SetEnvironmentVariable("CONDUITAPP_BLUETOOTH_DEVICES", Path.Combine(DataFolder, "devices.json"));
            OnMainThread(() =>
            {
                Activity = new MainActivity();
                Activity.PerformCreate(null);
                Activity.PerformStart();
                Activity.PerformResume();
            });
        }

        public MainActivity Activity { get; private set; }

        /// <summary>
        /// The popup shown first, on the fresh data folder.
        /// </summary>
        public Page FirstPopup { get; private set; }

        /// <summary>
        /// The carousel shown after the terms were agreed to.
        /// </summary>
        public ImagesCarouselPopup Carousel { get; private set; }

        public string DataFolder { get; }

        /// <summary>
        /// The last popup, else the page shown in the flyout's detail.
        /// </summary>
        public static Page Shown => OnMainThread(() => PopupNavigation.Instance.PopupStack.LastOrDefault()
            ?? ((Application.Current.MainPage as FlyoutPage).Detail as NavigationPage).CurrentPage);

        public static void OnMainThread(Action action)
        {
            OnMainThread(() =>
            {
                action();
                return true;
            });
        }

        public static T OnMainThread<T>(Func<T> function)
        {
            if (Looper.MyLooper() == Looper.MainLooper)
            {
                return function();
            }
            var result = default(T);
            var error = default(Exception);
            using (var done = new ManualResetEventSlim())
            {
                new Handler(Looper.MainLooper).Post(() =>
                {
                    try
                    {
                        result = function();
                    }
                    catch (Exception e)
                    {
                        error = e;
                    }
                    done.Set();
                });
                Assert.True(done.Wait(TimeSpan.FromSeconds(30)), "the main thread did not answer");
            }
            if (error != null)
            {
                throw new InvalidOperationException("On the main thread: " + error.Message, error);
            }
            return result;
        }

        /// <summary>
        /// Waits up to 15 s for the condition, checked on the main thread.
        /// </summary>
        public static void WaitFor(Func<bool> condition, string what)
        {
            var deadline = DateTime.UtcNow.AddSeconds(15);
            while (!OnMainThread(condition))
            {
                Assert.True(DateTime.UtcNow < deadline, "Timed out waiting for " + what);
                Thread.Sleep(50);
            }
        }

        /// <summary>
        /// The first launch as a user passes it, once: the terms agreed to, the welcome carousel
        /// closed, the offer to pair a device declined. Afterwards the dashboard is shown.
        /// </summary>
        public void AgreeToTerms()
        {
            if (Carousel != null)
            {
                BackToDashboard();
                return;
            }
            WaitFor(() => Shown is TermsOfUsePopup, "the terms of use");
            FirstPopup = Shown;
            Tap(Shown.BindingContext, "AgreeTapped");
            WaitFor(() => Shown is ImagesCarouselPopup, "the welcome carousel");
            Carousel = (ImagesCarouselPopup)Shown;
            Tap(Carousel.BindingContext, "XTapped");
            WaitFor(() => Dialogs.Open.Count == 1, "the offer to pair a device");
            Dialogs.Open[0].Answer("No");
            WaitFor(() => Shown is UploadPage, "the dashboard");
        }

        /// <summary>
        /// Runs the command a view model binds under that name.
        /// </summary>
        public static void Tap(object viewModel, string command, object parameter = null)
        {
            OnMainThread(() => ((ICommand)viewModel.GetType().GetProperty(command).GetValue(viewModel)).Execute(parameter));
        }

        /// <summary>
        /// Taps the drawer entry with that title.
        /// </summary>
        public static void Drawer(string title)
        {
            OnMainThread(() => ((DrawerPageViewModel)((FlyoutPage)Application.Current.MainPage).Flyout.BindingContext)
                .DrawerComponentVM.Menus.First(menu => menu.MenuTitle == title).OnTapped.Execute(null));
        }

        /// <summary>
        /// Opens Local Files from the drawer, then the folders named, one inside the other.
        /// </summary>
        public static LocalFilesListPageViewModel OpenLocalFiles(params string[] folders)
        {
            Drawer(Translations.LocalFiles);
            WaitFor(() => Shown is LocalFilesListPage, "Local Files");
            foreach (var name in folders)
            {
                var folder = ((LocalFilesListPageViewModel)Shown.BindingContext).Items.OfType<FolderListViewItemViewModel>().Single(f => f.Name == name);
                OnMainThread(() => folder.OnTap.Execute(folder));
                WaitFor(() => ((LocalFilesListPageViewModel)Shown.BindingContext).Title == name, name);
            }
            return (LocalFilesListPageViewModel)Shown.BindingContext;
        }

        /// <summary>
        /// Closes the popups and pages above the dashboard.
        /// </summary>
        public static void BackToDashboard()
        {
            OnMainThread(() =>
            {
                while (PopupNavigation.Instance.PopupStack.Count > 0)
                {
                    PopupNavigation.Instance.PopAsync();
                }
                ((FlyoutPage)Application.Current.MainPage).Detail.Navigation.PopToRootAsync();
            });
            WaitFor(() => Shown is UploadPage, "the dashboard");
        }

        /// <summary>
        /// A second app, as the host starts it, over that data folder, with no Bluetooth listener.
        /// </summary>
        public static ProcessStartInfo HostStart(string data)
        {
            var host = Path.Combine(AppContext.BaseDirectory, "../../../../../host/bin", Path.GetFileName(Path.GetDirectoryName(Path.GetDirectoryName(AppContext.BaseDirectory))), "net10.0/host.dll");
            var start = new ProcessStartInfo("dotnet", $"\"{host}\"") { RedirectStandardInput = true, RedirectStandardOutput = true };
            start.Environment["CONDUITAPP_DATA"] = data;
            start.Environment["CONDUITAPP_BLUETOOTH_PORT"] = "0";
            return start;
        }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }

    [CollectionDefinition("App")]
    public class AppCollection : ICollectionFixture<AppFixture>
    {
    }
}
