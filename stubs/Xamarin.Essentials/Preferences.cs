// Stand-in for Xamarin.Essentials Preferences and SecureStorage: string values kept in JSON files under the data folder.
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Xamarin.Essentials
{
    public static class Preferences
    {
        private const string DefaultStore = "preferences";
        private static readonly object Gate = new object();

        public static string Get(string key, string defaultValue) => Get(key, defaultValue, DefaultStore);

        public static string Get(string key, string defaultValue, string sharedName)
        {
            lock (Gate)
            {
                return Load(sharedName).TryGetValue(key, out var value) ? value : defaultValue;
            }
        }

        public static void Set(string key, string value) => Set(key, value, DefaultStore);

        public static void Set(string key, string value, string sharedName)
        {
            lock (Gate)
            {
                var store = Load(sharedName);
                if (value == null)
                {
                    store.Remove(key);
                }
                else
                {
                    store[key] = value;
                }
                Save(sharedName, store);
            }
        }

        public static bool ContainsKey(string key) => ContainsKey(key, DefaultStore);

        public static bool ContainsKey(string key, string sharedName)
        {
            lock (Gate)
            {
                return Load(sharedName).ContainsKey(key);
            }
        }

        public static void Remove(string key) => Remove(key, DefaultStore);

        public static void Remove(string key, string sharedName)
        {
            lock (Gate)
            {
                var store = Load(sharedName);
                if (store.Remove(key))
                {
                    Save(sharedName, store);
                }
            }
        }

        public static void Clear() => Clear(DefaultStore);

        public static void Clear(string sharedName)
        {
            lock (Gate)
            {
                File.Delete(StorePath(sharedName));
            }
        }

        /// <summary>
        /// Each shared name is its own JSON file in the data folder, where the real Preferences
        /// uses Android shared preferences; a null name means the default store.
        /// </summary>
        private static string StorePath(string sharedName) => Path.Combine(DataFolder.Root, (sharedName ?? DefaultStore) + ".json");

        private static Dictionary<string, string> Load(string sharedName)
        {
            var path = StorePath(sharedName);
            return File.Exists(path)
                ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path)) ?? new Dictionary<string, string>()
                : new Dictionary<string, string>();
        }

        /// <summary>
        /// Written beside, then moved over the store, so a reader never sees a half-written file.
        /// </summary>
        private static void Save(string sharedName, Dictionary<string, string> store)
        {
            var path = StorePath(sharedName);
            File.WriteAllText(path + ".new", JsonConvert.SerializeObject(store, Formatting.Indented));
            if (File.Exists(path))
            {
                File.Replace(path + ".new", path, null);
            }
            else
            {
                File.Move(path + ".new", path);
            }
        }
    }

    public static class SecureStorage
    {
        private const string Store = "securestorage";

        /// <summary>
        /// Values sit unencrypted in securestorage.json beside the preferences, where the real
        /// SecureStorage encrypts them with the Android keystore.
        /// </summary>
        public static Task<string> GetAsync(string key) => Task.FromResult(Preferences.Get(key, null, Store));

        public static Task SetAsync(string key, string value)
        {
            // A null value removes the key here; the real SetAsync throws ArgumentNullException
            // for a null value.
            Preferences.Set(key, value, Store);
            return Task.CompletedTask;
        }
    }
}
