// Stand-in for Android.OS.Bundle, IParcelable and Build: the saved-state bag, the parcelable marker and the SDK level (Android 12, API 31).
namespace Android.OS
{
    /// <summary>Saved instance state handed to OnCreate; the stand-in keeps nothing in it.</summary>
    public sealed class Bundle : Java.Lang.Object
    {
    }

    /// <summary>An object that can travel in an Intent extra.</summary>
    public interface IParcelable
    {
    }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>The phone runs Android 12 (API 31), so 004 uses the Bluetooth permission set.</summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.S;
        }
    }

    public enum BuildVersionCodes
    {
        S = 31
    }
}
