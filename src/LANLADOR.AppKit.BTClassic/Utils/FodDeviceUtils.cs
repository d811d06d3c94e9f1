/*
 * Maps a model string to a device model, hashes a colon-separated hex MAC address with Jenkins
 * lookup2, and joins the model's short name and that hash into a full device name.
 * GetDeviceNameFull resolves the model when given a string, CalculateMACAddrHash picks the byte
 * order per model, and GetDeviceNameShort supplies the prefix. The short names are prefixes
 * GetDeviceModel recognises, so a full name maps back to its model.
 */
using System;
using System.Data.HashFunction;
using System.Data.HashFunction.Jenkins;
using System.Linq;
using System.Text;

namespace LANLADOR.AppKit.BTClassic.Utils
{
    public enum FodDeviceModel
    {
        Unknown,
        FS300,
        FS200,
        TS100,
        FOCIS_Lightning,
        FOCIS_Lightning2,
        FOCIS_Flex2
    }

    public class FodDeviceUtils
    {
        /// <summary>
        /// Hasher created on first use and reused by every later call.
        /// </summary>
        private static IJenkinsLookup2 _jenkinsLookup2;
        private static IJenkinsLookup2 JenkinsLookup2
        {
            get
            {
                if (_jenkinsLookup2 == null)
                {
                    _jenkinsLookup2 = JenkinsLookup2Factory.Instance.Create();
                }

                return _jenkinsLookup2;
            }
        }

        /// <summary>
        /// Each colon-separated part is parsed as hex; a part that isn't valid hex makes Convert
        /// throw a FormatException.
        /// </summary>
        public static string CalculateMACAddrHash(string macAddr, FodDeviceModel model)
        {
            // Writes each byte as two uppercase hex digits, e.g. {0x0A, 0xFF} gives 0AFF.
            string ByteArrayToString(byte[] by)
            {
                StringBuilder hex = new StringBuilder(by.Length * 2);
                foreach (byte b in by)
                {
                    hex.AppendFormat("{0:X2}", b);
                }

                return hex.ToString();
            }

            IHashValue vHash = null;

           // The three FOCIS models hash the MAC bytes in reversed order.
           if (model == FodDeviceModel.FOCIS_Lightning||model==FodDeviceModel.FOCIS_Lightning2 || model == FodDeviceModel.FOCIS_Flex2)
            {
                sbyte[] addrBytes = null;
                // FOCIS devices use the reverse MAC
                addrBytes = macAddr.Split(':')
                    .Select(x => Convert.ToSByte(x, 16)).Reverse().ToArray<sbyte>();

                if (addrBytes != null)
                {
                    // The CLR lets a signed byte array be viewed as an unsigned one through object
                    // with the bits unchanged, so a part FF parsed as -1 reaches the hash as 0xFF.
                    byte[] addrBytesUnsigned = (byte[])(object)addrBytes;
                    vHash = JenkinsLookup2.ComputeHash(addrBytesUnsigned);
                }
            }
            else
            {
                byte[] addrBytes = null;
                // FS300 reverses the bytes, e.g. 00:11:22 is hashed as 22,11,00; FS200, TS100 and
                // Unknown keep the given order.
                if (model == FodDeviceModel.FS300)
                {
                    // FS300 devices use the reverse MAC
                    addrBytes = macAddr.Split(':')
                        .Select(x => Convert.ToByte(x, 16)).Reverse().ToArray();
                }
                else if(model == FodDeviceModel.FS200 || model == FodDeviceModel.TS100 || model == FodDeviceModel.Unknown )
                {
                    // FS200 devices use the same MAC
                    // TS100 devices use the same MAC
                    addrBytes = macAddr.Split(':')
                        .Select(x => Convert.ToByte(x, 16)).ToArray();
                }
                // Null only for a model value no branch matches, such as an integer cast outside
                // the enum, which ends in HASH_ERROR.
                if (addrBytes != null)
                {
                    vHash = JenkinsLookup2.ComputeHash(addrBytes);
                }
            }

            // The hash bytes are reversed before formatting, so the last hash byte comes first in
            // the string.
            return vHash == null ? "HASH_ERROR" : ByteArrayToString(vHash.Hash.Reverse().ToArray());
        }

        /// <summary>
        /// Matches ordinal, case-sensitive prefixes; null or any unmatched string gives Unknown.
        /// </summary>
        public static FodDeviceModel GetDeviceModel(string ModelString)
        {
           // FOCIS LTNG2 is tested before FOCIS LTNG because the latter is its prefix; in the
           // other order a string starting with FOCIS LTNG2 would map to FOCIS_Lightning.
           if (ModelString == null)
                return FodDeviceModel.Unknown;
            else if (ModelString.StartsWith("FS300", StringComparison.Ordinal))
                return FodDeviceModel.FS300;
            else if (ModelString.StartsWith("FS200", StringComparison.Ordinal))
                return FodDeviceModel.FS200;
            else if (ModelString.StartsWith("TS100", StringComparison.Ordinal))
                return FodDeviceModel.TS100;
            else if (ModelString.StartsWith("FOCIS Flex2", StringComparison.Ordinal) || ModelString.StartsWith("FOCIS Flex 2", StringComparison.Ordinal) )
                return FodDeviceModel.FOCIS_Flex2;
            else if (ModelString.StartsWith("FOCIS LTNG2", StringComparison.Ordinal))
                return FodDeviceModel.FOCIS_Lightning2;
            else if (ModelString.StartsWith("FOCIS Light", StringComparison.Ordinal) || ModelString.StartsWith("FOCIS LTNG", StringComparison.Ordinal))
                return FodDeviceModel.FOCIS_Lightning;
            else
                return FodDeviceModel.Unknown;
        }

        public static string GetDeviceNameFull(string macAddr, FodDeviceModel model)
        {
            string hash = CalculateMACAddrHash(macAddr, model);

            // E.g. FS200 gives FS200- followed by the hex hash, or FS200-HASH_ERROR when no bytes
            // were hashed.
            return $"{GetDeviceNameShort(model)}-{hash}";
        }

        public static string GetDeviceNameFull(string macAddr, string modelName)
        {
            FodDeviceModel model = GetDeviceModel(modelName);

            return GetDeviceNameFull(macAddr, model);
        }

        /// <summary>
        /// Each name starts with a prefix GetDeviceModel tests, so
        /// GetDeviceModel(GetDeviceNameShort(m)) returns m for every listed model, and UNKNOWN maps
        /// back to Unknown.
        /// </summary>
        public static string GetDeviceNameShort(FodDeviceModel model)
        {
            switch (model)
            {
                case FodDeviceModel.FS300:
                    return "FS300";
                case FodDeviceModel.FS200:
                    return "FS200";
                case FodDeviceModel.TS100:
                    return "TS100";
                case FodDeviceModel.FOCIS_Flex2:
                    return "FOCIS Flex2";
                case FodDeviceModel.FOCIS_Lightning:
                    return "FOCIS LTNG";
                case FodDeviceModel.FOCIS_Lightning2:
                    return "FOCIS LTNG2";
                default:
                    return "UNKNOWN";
            }
        }
    }
}
