// Stand-in for the devices a phone's radio can see: reads the JSON file that CONDUITAPP_BLUETOOTH_DEVICES names.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace Android.Bluetooth
{
    /// <summary>
    /// The file is a JSON array of {"name": "...", "address": "AA:BB:CC:DD:EE:FF", "bonded": true|false}.
    /// Unset variable or missing file: no devices.
    /// </summary>
    internal static class DevicesFile
    {
        public const string Variable = "CONDUITAPP_BLUETOOTH_DEVICES";

        private static readonly JsonSerializerOptions Options = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true,
            ReadCommentHandling = JsonCommentHandling.Skip,
            AllowTrailingCommas = true
        };

        /// <summary>The entries, an empty list when there is no file, or null when the file cannot be read.</summary>
        public static List<Entry> Read()
        {
            string path = Environment.GetEnvironmentVariable(Variable);
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                return new List<Entry>();
            }

            try
            {
                return JsonSerializer.Deserialize<List<Entry>>(File.ReadAllText(path), Options) ?? new List<Entry>();
            }
            catch (Exception e) when (e is IOException || e is JsonException || e is UnauthorizedAccessException)
            {
                Console.Error.WriteLine($"Bluetooth: cannot read devices file {path}: {e.Message}");
                return null;
            }
        }

        public sealed class Entry
        {
            public string Name { get; set; }
            public string Address { get; set; }
            public bool Bonded { get; set; }
        }
    }
}
