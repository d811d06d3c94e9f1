// Stand-in for Xamarin.Forms' Android platform: Forms.Init hands Forms this machine's main thread, timers and sizes.
using System;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static bool IsInitialized { get; private set; }

        public static void Init(Context activity, Bundle bundle)
        {
            Device.SetIdiom(TargetIdiom.Phone);
            Device.Info = new PhoneDeviceInfo();
            Device.PlatformServices = new PlatformServices();
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
            Platform.Android.Dialogs.Listen();
            IsInitialized = true;
        }

        private class PhoneDeviceInfo : DeviceInfo
        {
            /// <summary>
            /// Fixed phone-sized values, where the real platform reads them from the screen's
            /// display metrics.
            /// </summary>
            public override Size PixelScreenSize => new Size(1080, 1920);
            public override Size ScaledScreenSize => new Size(360, 640);
            public override double ScalingFactor => 3;
        }

        private class SystemResourcesProvider : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources()
            {
                return new ResourceDictionary();
            }
        }

        /// <summary>
        /// Work for the main thread goes to Android's main looper.
        /// </summary>
        private class PlatformServices : IPlatformServices
        {
            private static readonly HttpClient Http = new HttpClient();

            public bool IsInvokeRequired => Looper.MyLooper() != Looper.MainLooper;

            /// <summary>
            /// Always Light here; the real service follows the phone's night mode setting.
            /// </summary>
            public OSAppTheme RequestedTheme => OSAppTheme.Light;

            public string RuntimePlatform => Device.Android;

            public void BeginInvokeOnMainThread(Action action)
            {
                new Handler(Looper.MainLooper).Post(action);
            }

            public Ticker CreateTicker()
            {
                return new MainThreadTicker();
            }

            public Assembly[] GetAssemblies()
            {
                return AppDomain.CurrentDomain.GetAssemblies();
            }

            public string GetHash(string input)
            {
                return GetMD5Hash(input);
            }

            public string GetMD5Hash(string input)
            {
                using (var md5 = MD5.Create())
                {
                    return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(input))).Replace("-", "").ToLowerInvariant();
                }
            }

            public Color GetNamedColor(string name)
            {
                return Color.Default;
            }

            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
            {
                switch (size)
                {
                    case NamedSize.Micro: return 10;
                    case NamedSize.Small: return 14;
                    case NamedSize.Medium: return 17;
                    case NamedSize.Large: return 22;
                    case NamedSize.Title: return 24;
                    case NamedSize.Subtitle: return 16;
                    case NamedSize.Header: return 14;
                    case NamedSize.Caption: return 12;
                    default: return 14;
                }
            }

            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
            {
                // Every view measures as zero here, whereas the real service asks the native view
                // to measure itself.
                return new SizeRequest(new Size(0, 0));
            }

            public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
            {
                // A failed status still hands back the response body here; the real Android
                // service returns null for it.
                var response = await Http.GetAsync(uri, cancellationToken);
                return await response.Content.ReadAsStreamAsync();
            }

            public IIsolatedStorageFile GetUserStoreForApplication()
            {
                // The real Android service gives the app's isolated storage; here the call always
                // throws.
                throw new NotSupportedException("No isolated storage on this machine.");
            }

            public void OpenUriAction(Uri uri)
            {
                // Only printed; the real service starts an Android activity to view the address.
                Console.WriteLine($"Open: {uri}");
            }

            public void QuitApplication()
            {
                Console.WriteLine("Quit");
            }

            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                var handler = new Handler(Looper.MainLooper);
                void Tick()
                {
                    if (callback())
                    {
                        handler.PostDelayed(Tick, (long)interval.TotalMilliseconds);
                    }
                }
                handler.PostDelayed(Tick, (long)interval.TotalMilliseconds);
            }
        }

        /// <summary>
        /// Animation frames every 16 ms on the main thread.
        /// </summary>
        private class MainThreadTicker : Ticker
        {
            private Timer timer;

            protected override void EnableTimer()
            {
                // A thread-pool timer posts a frame to the main thread every 16 ms, where the real
                // Android ticker follows the display's frames through a ValueAnimator.
                timer = new Timer(state => Device.BeginInvokeOnMainThread(() => SendSignals()), null, 16, 16);
            }

            protected override void DisableTimer()
            {
                timer?.Dispose();
                timer = null;
            }
        }
    }
}
