// Stand-in for Android.Provider.Settings: the action that opens the Wi-Fi settings screen.
namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionWifiSettings = "android.settings.WIFI_SETTINGS";
    }
}
