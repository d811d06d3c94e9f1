/*
 * Holds the parsed zone data of one inspection: header values and four Zone objects, each with up
 * to two scratch and two defect limits plus their detected values and failure flags. GetZoneInfo
 * pulls the zone text out of a raw byte buffer and parses it through InspectionResult.
 */
using System;
using System.Linq;
using System.Text;

namespace LANLADOR.ConduitApp.Classes
{
    public class ZoneInfo
    {
        /// <summary>
        /// All four zones are created here so SetContamination can write into them without null
        /// checks.
        /// </summary>
        public ZoneInfo()
        {
            ZoneA = new Zone();
            ZoneB = new Zone();
            ZoneC = new Zone();
            ZoneD = new Zone();
        }

        public string OverallResult
        {
            get;
            set;
        }

        public string Rule
        {
            get;
            set;
        }

        public string Version
        {
            get;
            set;
        }

        public Zone ZoneA
        {
            get;
            set;
        }

        public Zone ZoneB
        {
            get;
            set;
        }

        public Zone ZoneC
        {
            get;
            set;
        }

        public Zone ZoneD
        {
            get;
            set;
        }

        /// <summary>
        /// Finds the first FF FE marker, reads a two-byte big-endian length after it, and copies
        /// that length minus two bytes, starting four bytes past the marker, as UTF-8 text. Any
        /// exception, including a missing marker or a parse failure, makes it return null.
        /// </summary>
        public static ZoneInfo GetZoneInfo(byte[] data)
        {
            try
            {
                byte[] versionSplit = new byte[] { 0xFF, 0xFE };
                int i = 0;
                // If the marker is absent, i ends at data.Length, so the index read below throws
                // and the method returns null.
                for (i = 0; i < data.Length; ++i)
                {
                    if (data.Skip(i).Take(versionSplit.Length).SequenceEqual(versionSplit))
                    {
                        break;
                    }
                }
                // For example, data[i+2] 0x00 and data[i+3] 0x22 give 34, so 32 bytes of text are
                // read. The bytes are swapped because BitConverter follows host byte order, and on
                // little-endian hosts this makes data[i+2] the high byte.
                int zoneInfoSize = BitConverter.ToUInt16(new byte[] { data[i + 3], data[i + 2] }, 0) - 2;
                byte firstChar = data[i + 4 + zoneInfoSize];
                byte secondChar = data[i + 6 + zoneInfoSize];
                // When the byte just past the text is not 0xFF but the one two bytes further is,
                // the length grows by two. A stored 34 becomes 36 and is written back into the
                // caller's array as 0x00, 0x24, and then 34 bytes are copied.
                if (firstChar != 0xFF && secondChar == 0xFF)
                {
                    zoneInfoSize += 4;
                    byte[] zoneInfoSizeBytes = BitConverter.GetBytes((UInt16)zoneInfoSize);
                    data[i + 3] = zoneInfoSizeBytes[0];
                    data[i + 2] = zoneInfoSizeBytes[1];
                    zoneInfoSize -= 2;
                }
                byte[] zoneInfoBytes = new byte[zoneInfoSize];
                Buffer.BlockCopy(data, i + 4, zoneInfoBytes, 0, zoneInfoSize);
                string zoneInfo = Encoding.UTF8.GetString(zoneInfoBytes);

                // The image arrays are empty because only the parsed ZoneInfo is needed here.
                return new InspectionResult(new byte[0], new byte[0], zoneInfo).ZoneInfo;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// The limit strings carry the " μm" suffix added when parsing. Each Failed flag holds the
        /// record's one-character flag, or 'N' when no rule applies, and stays '\0' if no record
        /// set it.
        /// </summary>
        public class Zone
        {
            public string DefectLimit1
            {
                get;
                set;
            }

            public string DefectLimit1Detected
            {
                get;
                set;
            }

            public char DefectLimit1Failed
            {
                get;
                set;
            }

            public string DefectLimit2
            {
                get;
                set;
            }

            public string DefectLimit2Detected
            {
                get;
                set;
            }

            public char DefectLimit2Failed
            {
                get;
                set;
            }

            public string Name
            {
                get;
                set;
            }

            public string ScratchLimit1
            {
                get;
                set;
            }

            public string ScratchLimit1Detected
            {
                get;
                set;
            }

            public char ScratchLimit1Failed
            {
                get;
                set;
            }

            public string ScratchLimit2
            {
                get;
                set;
            }

            public string ScratchLimit2Detected
            {
                get;
                set;
            }

            public char ScratchLimit2Failed
            {
                get;
                set;
            }
        }
    }
}
