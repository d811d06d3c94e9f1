/*
 * Builds device display names from a model string and a colon-separated hex MAC address.
 * GetDeviceModel maps a model string to the enum by its prefix. CalculateMACAddrHash turns the MAC
 * into bytes in an order set by the model, hashes them with Jenkins lookup2 and formats the hash
 * as hex. GetDeviceNameFull joins the short model name and that hash with a dash. One hasher
 * instance is created lazily and shared by all calls.
 */
using System;
using System.Data.HashFunction;
using System.Data.HashFunction.Jenkins;
using System.Linq;
using System.Text;

namespace LANLADOR.ConduitApp.Classes
{
    public class FodDeviceUtils
    {
        private static IJenkinsLookup2 _jenkinsLookup2;
        /// <summary>
        /// The hasher is created on first access through this property and reused for every later
        /// hash.
        /// </summary>
        private static IJenkinsLookup2 JenkinsLookup2 =>
            _jenkinsLookup2 ?? (_jenkinsLookup2 = JenkinsLookup2Factory.Instance.Create());

        /// <summary>
        /// Each colon-separated field is parsed as hex into one byte; a field that is not valid hex
        /// makes Convert throw, and this method does not catch it.
        /// </summary>
        public static string CalculateMACAddrHash(string macAddr, FodDeviceModel model)
        {
            // Writes each byte as two uppercase hex digits, so {0x0A, 0xFF} gives "0AFF" and a
            // 4-byte hash gives 8 characters.
            string ByteArrayToString(byte[] ba)
            {
                StringBuilder hex = new StringBuilder(ba.Length * 2);
                foreach (byte b in ba)
                    hex.AppendFormat("{0:X2}", b);
                return hex.ToString();
            }

            IHashValue hash = null;
            // FOCIS models hash the MAC bytes in reverse order, so "01:02:03:04:05:06" is hashed
            // as 06 05 04 03 02 01.
            if (model == FodDeviceModel.FOCIS_Lightning || model == FodDeviceModel.FOCIS_Flex2)
            {
                sbyte[] macSigned = null;

                if (model == FodDeviceModel.FOCIS_Lightning || model == FodDeviceModel.FOCIS_Flex2)
                {
                    // switch endian-ness and convert to signed integers.
                    macSigned = macAddr.Split(':').Select(x => Convert.ToSByte(x, 16)).Reverse().ToArray();
                }

                if (model == FodDeviceModel.FOCIS_Flex2)
                {
                    // switch endian-ness and convert to signed integers.
                    macSigned = macAddr.Split(':').Select(x => Convert.ToSByte(x, 16)).Reverse().ToArray();
                }

                // Convert.ToSByte with base 16 reads two's complement, so "FF" becomes -1, and the
                // array cast back to byte[] gives 0xFF again; the hashed bytes match the unsigned
                // reversed form.
                if (macSigned != null)
                {
                    // convert to unsigned integers.
                    var macUnsigned = (byte[])((Array)macSigned);

                    // hash the reversed, unsigned integers.
                    hash = JenkinsLookup2.ComputeHash(macUnsigned);
                }
            }
            else
            {
                byte[] intData = null;

                // FS300 hashes the bytes reversed. FS200, TS100 and the enum's zero value hash
                // them in the order given. Any other model leaves intData null and ends in the
                // fixed error id.
                switch(model)
                {
                case FodDeviceModel.FS300: // reversed unsigned
                    intData = macAddr.Split(':').Select(x => Convert.ToByte(x, 16)).Reverse().ToArray();
                    break;
                case FodDeviceModel.FS200: // non-reversed unsigned
                case FodDeviceModel.TS100:
                case default(FodDeviceModel):
                    intData = macAddr.Split(':').Select(x => Convert.ToByte(x, 16)).ToArray();
                    break;
                }
                // hash the unsigned mac address bytes.
                if (intData != null)
                    hash = JenkinsLookup2.ComputeHash(intData);
            }

            // hash stays null only when no byte array was built, that is, when the model matched
            // none of the cases above.
            if (hash == null)
            {
                // error hashing, return a static id.
                return "HASH_ERROR";
            }

            // The hash bytes are reversed before formatting, so hash bytes 01 02 03 04 give
            // "04030201".
            byte[] reversedHashBytes = hash.Hash.Reverse().ToArray();
            return ByteArrayToString(reversedHashBytes);
        }

        /// <summary>
        /// Checks are case-sensitive ordinal prefixes tried in this order, and the first match
        /// wins. "FS300-A" gives FS300, while "focis light" in lowercase gives Unknown. A null
        /// string throws from StartsWith.
        /// </summary>
        public static FodDeviceModel GetDeviceModel(string ModelString)
        {
            if (ModelString.StartsWith("FS300", StringComparison.Ordinal))
                return FodDeviceModel.FS300;
            if (ModelString.StartsWith("FS200", StringComparison.Ordinal))
                return FodDeviceModel.FS200;
            if (ModelString.StartsWith("TS100", StringComparison.Ordinal))
                return FodDeviceModel.TS100;
            if (ModelString.StartsWith("FOCIS Flex2", StringComparison.Ordinal))
                return FodDeviceModel.FOCIS_Flex2;
            if (ModelString.StartsWith("Focis Light", StringComparison.Ordinal))
                return FodDeviceModel.FOCIS_Lightning;

            return FodDeviceModel.Unknown;
        }

        /// <summary>
        /// For example, FS300 with hash bytes 01 02 03 04 gives "FS300-04030201". A model that
        /// can't be hashed gives a name ending in "-HASH_ERROR".
        /// </summary>
        public static string GetDeviceNameFull(string macAddr, FodDeviceModel model)
        {
            string hash = CalculateMACAddrHash(macAddr, model);
            return GetDeviceNameShort(model) + "-" + hash;
        }

        /// <summary>
        /// The model string goes through GetDeviceModel, so an unrecognised prefix is named and
        /// hashed as Unknown.
        /// </summary>
        public static string GetDeviceNameFull(string macAddr, string modelName)
        {
            FodDeviceModel model = GetDeviceModel(modelName);
            return GetDeviceNameFull(macAddr, model);
        }

        /// <summary>
        /// This short name is the part GetDeviceNameFull puts before the dash; FOCIS_Lightning is
        /// shortened to "FOCIS LTNG".
        /// </summary>
        public static string GetDeviceNameShort(FodDeviceModel model)
        {
            switch(model)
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
            default:
                return "UNKNOWN";
            }
        }

    }
}
