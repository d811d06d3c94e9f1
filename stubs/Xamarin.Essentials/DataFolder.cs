// Stand-in for Xamarin.Essentials (platform half): the folder that plays the phone's app storage.
using System;
using System.IO;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Root of everything the app keeps on the "phone": the environment variable CONDUITAPP_DATA names it,
    /// else a ConduitApp folder under the user's local application data.
    /// </summary>
    internal static class DataFolder
    {
        public const string Variable = "CONDUITAPP_DATA";

        public static string Root
        {
            get
            {
                var root = Environment.GetEnvironmentVariable(Variable);
                if (string.IsNullOrEmpty(root))
                {
                    root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ConduitApp");
                }
                Directory.CreateDirectory(root);
                return root;
            }
        }
    }
}

namespace Xamarin.Essentials
{
    public static class FileSystem
    {
        public static string AppDataDirectory => DataFolder.Root;

        public static string CacheDirectory => Directory.CreateDirectory(Path.Combine(DataFolder.Root, "cache")).FullName;
    }
}

namespace Xamarin.Essentials
{
    public static class VersionTracking
    {
        /// <summary>The version of the program that runs the app.</summary>
        public static string CurrentVersion => (System.Reflection.Assembly.GetEntryAssembly()?.GetName().Version ?? new Version(1, 0, 0)).ToString(3);

        /// <summary>Called once at start; keeps no version history here (nothing reads it).</summary>
        public static void Track()
        {
        }
    }
}
