// Stand-in for Xamarin.Essentials DeviceInfo: this machine's facts, presented as an Android phone.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Xamarin.Essentials
{
    /// <summary>A device platform, compared by name (DeviceInfo.Platform == DevicePlatform.Android).</summary>
    public readonly struct DevicePlatform : IEquatable<DevicePlatform>
    {
        private readonly string name;

        private DevicePlatform(string name) => this.name = name;

        public static DevicePlatform Android { get; } = new DevicePlatform("Android");

        public static DevicePlatform iOS { get; } = new DevicePlatform("iOS");

        public static DevicePlatform macOS { get; } = new DevicePlatform("macOS");

        public static DevicePlatform UWP { get; } = new DevicePlatform("UWP");

        public static bool operator ==(DevicePlatform left, DevicePlatform right) => left.Equals(right);

        public static bool operator !=(DevicePlatform left, DevicePlatform right) => !left.Equals(right);

        public bool Equals(DevicePlatform other) => string.Equals(name, other.name, StringComparison.Ordinal);

        public override bool Equals(object obj) => obj is DevicePlatform other && Equals(other);

        public override int GetHashCode() => name?.GetHashCode() ?? 0;

        public override string ToString() => name ?? string.Empty;
    }

    /// <summary>
    /// Platform is always Android (the app plays an Android phone); Name is the host name; Manufacturer and
    /// Model are the machine's DMI vendor and product name where Linux shows them; VersionString is the OS
    /// version.
    /// </summary>
    public static class DeviceInfo
    {
        public static DevicePlatform Platform => DevicePlatform.Android;

        public static string Name => Environment.MachineName;

        public static string Manufacturer => Dmi("sys_vendor") ?? "unknown";

        public static string Model => Dmi("product_name") ?? RuntimeInformation.OSDescription;

        public static string VersionString => Environment.OSVersion.Version.ToString();

        private static string Dmi(string field)
        {
            try
            {
                var value = File.ReadAllText(Path.Combine("/sys/devices/virtual/dmi/id", field)).Trim();
                return value.Length == 0 ? null : value;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                return null;
            }
        }
    }
}
