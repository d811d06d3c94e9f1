/*
 * Holds a Bluetooth device's address and name, which Json.NET maps to the JSON keys "address" and
 * "name". Two devices are equal when both fields match, and the hash uses the same pair so the
 * type works as a dictionary or set key. Helper methods sort a device into families by the start
 * of its name.
 */
using Newtonsoft.Json;
using System;

namespace LANLADOR.AppKit.BTClassic.Abstracts
{
    public class BluetoothDevice : IEquatable<BluetoothDevice>
    {
        [JsonProperty(PropertyName = "address")]
        public string Address { get; set; }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }


        /// <summary>
        /// Both fields compare with case-sensitive ordinal string equality, and two null Addresses
        /// count as equal.
        /// </summary>
        public bool Equals(BluetoothDevice other)
        {
            if (other == null)
            {
                return false;
            }

            return this.Address == other.Address && this.Name == other.Name;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as BluetoothDevice);
        }

        /// <summary>
        /// Hashes the same two fields Equals compares, so equal devices always give the same hash.
        /// </summary>
        public override int GetHashCode()
        {
            return (Address, Name).GetHashCode();
        }


        #region Helper

        /// <summary>
        /// A null or empty Name returns false. Prefix matches are case-sensitive, so "fs300" gives
        /// false.
        /// </summary>
        public bool IsLANLADORDevice()
        {
            if (string.IsNullOrEmpty(Name)) return false;

            if (Name.StartsWith("FS", StringComparison.Ordinal) || Name.StartsWith("TS", StringComparison.Ordinal) || Name.StartsWith("BB", StringComparison.Ordinal) || Name.StartsWith("FOCIS", StringComparison.Ordinal) || Name.StartsWith("FlexScan", StringComparison.Ordinal)) return true;

            return false;
        }

        public bool IsFlexScanDevice()
        {
            if (string.IsNullOrEmpty(Name)) return false;

            // These are the same prefixes as IsLANLADORDevice, without "FOCIS".
            if (Name.StartsWith("FS", StringComparison.Ordinal) || Name.StartsWith("TS", StringComparison.Ordinal) || Name.StartsWith("BB", StringComparison.Ordinal) || Name.StartsWith("FlexScan", StringComparison.Ordinal)) return true;

            return false;
        }

        public bool IsFocisFlexDevice()
        {
            if (string.IsNullOrEmpty(Name)) return false;

            // Names starting with "UNKNOWN" count as FOCIS here, though IsLANLADORDevice returns
            // false for them.
            if (Name.StartsWith("FOCIS", StringComparison.Ordinal) || Name.StartsWith("UNKNOWN", StringComparison.Ordinal)) return true;

            return false;
        }


        public bool IsFS300()
        {
            if (string.IsNullOrEmpty(Name)) return false;

            // Only the start of the name is checked, so "FS3000" also matches.
            if(Name.StartsWith("FS300", StringComparison.Ordinal) || Name.StartsWith("FlexScan FS300", StringComparison.Ordinal)) return true;

            return false;
        }


        #endregion


        public override string ToString()
        {
            return "{ Name: " + Name + ", Address: " + Address + " }";
        }
    }
}
