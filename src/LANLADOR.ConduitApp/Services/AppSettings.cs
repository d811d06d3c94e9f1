/*
 * Implements the abstract settings store by forwarding every call straight to Xamarin.Essentials
 * Preferences, which keeps string values on the device. Each operation has a plain form that uses
 * the default store and a form taking a shared name that selects a separate named store. A key set
 * through one form is therefore not seen by the other.
 */
using Xamarin.Essentials;
using LANLADOR.AppKit.Core.Interfaces.AppSettings;
using System.Collections.Generic;

namespace LANLADOR.ConduitApp.Services
{
    public class AppSettings : AbstractAppSettings
    {
        public override void Clear()
        {
            Preferences.Clear();
        }

        public override void Clear(string sharedName)
        {
            Preferences.Clear(sharedName);
        }

        public override bool ContainsKey(string key)
        {
            return Preferences.ContainsKey(key);
        }

        public override bool ContainsKey(string key, string sharedName)
        {
            return Preferences.ContainsKey(key, sharedName);
        }

        /// <summary>
        /// Returns defaultValue when the key is absent; this call does not store that value.
        /// </summary>
        public override string Get(string key, string defaultValue)
        {
            return Preferences.Get(key, defaultValue);
        }

        public override string Get(string key, string defaultValue, string SharedName)
        {
            return Preferences.Get(key, defaultValue, SharedName);
        }

        public override void Remove(string key)
        {
            Preferences.Remove(key);
        }

        public override void Remove(string key, string sharedName)
        {
            Preferences.Remove(key, sharedName);
        }

        public override void Set(string key, string value)
        {
            Preferences.Set(key, value);
        }

        public override void Set(string key, string value, string SharedName)
        {
            Preferences.Set(key, value, SharedName);
        }
    }
}
