/*
 * Builds an inspection result from a JPG, a GIF and a comma-separated zone string. ParseZoneInfo
 * walks the fields, reading a FOD header (version, rule code, overall result) and 8-field records
 * for zones A to D. SetContamination fills each zone's scratch and defect limits. The constructor
 * then takes Passed and RuleApplied from the parsed header, forcing 'N' when the rule is the NONE
 * id. ZoneInfo.GetZoneInfo reuses this class with empty images just to parse the string.
 */
using LANLADOR.AppKit.Core.Resources;
using System;

namespace LANLADOR.ConduitApp.Classes
{
    public class InspectionResult
    {
        /// <summary>
        /// Both arrays are copied, so later changes to the caller's buffers don't reach this
        /// result; null arrays throw. When the rule is not NONE, the zone string must have a FOD
        /// header with a non-empty overall result, or taking its first character throws.
        /// </summary>
        public InspectionResult(byte[] data, byte[] gifData, string zoneInfo)
        {
            EndfaceJPGImageBytes = new byte[data.Length];
            Buffer.BlockCopy(data, 0, EndfaceJPGImageBytes, 0, data.Length);
            EndFaceGIFImageBytes = new byte[gifData.Length];
            Buffer.BlockCopy(gifData, 0, EndFaceGIFImageBytes, 0, gifData.Length);
            ZoneInfo = ParseZoneInfo(zoneInfo);
            // An overall result field "F" gives Passed 'F', while a rule of NONE gives 'N'
            // whatever the field holds.
            if (ZoneInfo.Rule == Translations.DataStorage_EfiStandard_NONE_Id)
                Passed = 'N';
            else
                Passed = ZoneInfo.OverallResult.ToCharArray()[0];

            RuleApplied = ZoneInfo.Rule;
        }

        public byte[] EndfaceJPGImageBytes { get; }

        public byte[] EndFaceGIFImageBytes { get; }

        public char Passed { get; }

        public string RuleApplied { get; }
        
        public ZoneInfo ZoneInfo { get; }

        /// <summary>
        /// Maps a numeric rule code to its display name, so 3 gives "IEC 61300-3-35 PC-SM-RL-26".
        /// Codes 12 and 13 give an empty string, and any code not listed gives the NONE id.
        /// </summary>
        public string IntToRule(int rule)
        {
            switch (rule)
            {
                case 1:
                    return "IEC 61300-3-35 PC-SM-RL-45";
                case 2:
                    return "IEC 61300-3-35 APC SM";
                case 3:
                    return "IEC 61300-3-35 PC-SM-RL-26";
                case 4:
                    return "IEC 61300-3-35 PC-MM";
                case 9:
                    return "IPC 610-DC 16.1.1/2";
                case 10:
                    return "AT&T SM TP-76461";
                case 11:
                    return "AT&T MM TP-76461";
                case 12:
                    return "";
                case 13:
                    return "";
                default:
                    return Translations.DataStorage_EfiStandard_NONE_Id;
            }
        }

        /// <summary>
        /// Trace for "FOD,v,1,F,A,S,x,-,2,5,3,F": the header sets Version "v", Rule from code 1 and
        /// OverallResult "F". The loop then lands on "A", whose record makes ZoneA.ScratchLimit1
        /// "2-5 μm", detected "3", failed 'F'. Fields that start no record are skipped one at a
        /// time.
        /// </summary>
        private ZoneInfo ParseZoneInfo(string zoneInfo)
        {
            ZoneInfo info = new ZoneInfo();
            // Zone info values are separated by ','
            string[] zoneInfoSplit = zoneInfo.Split(',');
            // The length before processing the zone information
            int length = zoneInfoSplit.Length - 1;

            // length is one less than the field count, so a record can't start on the last field.
            // A record cut short by the end of the string throws IndexOutOfRangeException.
            for (int i = 0; i < length; ++i)
            {
                // The header uses fields i+1 to i+3. Adding 3 here, plus the loop's ++i, steps
                // past them so a rule letter such as "A" is not read again as a zone header.
                if (zoneInfoSplit[i].Equals("FOD"))
                {
                    info.Version = zoneInfoSplit[i + 1];
                    info.Rule = zoneInfoSplit[i + 2];
                    if (!string.IsNullOrEmpty(info.Rule))
                    {
						// Continue change use of Image Standards for New Zone Overall info.
                        // Older Zone info is parsed by Standard.
						// Older standards had multiple check fails for:
                        // AT&T SM TP-76461 , IEC APC and IPC-610 (12) and
                        // AT&T MM TP-76461 , IEC MM and IPC-610 (13)
                        switch (info.Rule)
                        {
                            case "A":
                                info.Rule = IntToRule(10);
                                break;
                            case "B":
                                info.Rule = IntToRule(11);
                                break;
                            case "C":
                                info.Rule = IntToRule(12);
                                break;
                            case "D":
                                info.Rule = IntToRule(13);
                                break;
                            default:
                                // Numeric codes go through IntToRule, so "1" becomes "IEC
                                // 61300-3-35 PC-SM-RL-45". Non-numeric text makes int.Parse throw,
                                // which is swallowed and leaves the raw text as the rule.
                                try
                                {
                                    info.Rule = IntToRule(int.Parse(info.Rule));
                                }
                                catch
                                {
                                }
                                break;
                        }
                    }
                    // OverallResult is read after the rule is mapped, so a code that maps to NONE
                    // reports "N" and the field is ignored.
                    info.OverallResult = info.Rule == Translations.DataStorage_EfiStandard_NONE_Id ? "N" : zoneInfoSplit[i + 3];
                    i += 3;                    
                    if (i >= length)
                        return info;
                }
                else if (zoneInfoSplit[i] == "A")
                {
                    // A zone record is 8 fields from the zone letter on, and adding 7 plus the
                    // loop's ++i moves past it. The rule passed in is whatever has been parsed so
                    // far, so a zone record before the header gets a null rule.
                    SetContamination(zoneInfoSplit, i, info.ZoneA, info.Rule);
                    i += 7;
                    if (i >= length)
                        return info;
                }
                else if (zoneInfoSplit[i] == "B")
                {
                    SetContamination(zoneInfoSplit, i, info.ZoneB, info.Rule);
                    i += 7;
                    if (i >= length)
                        return info;
                }
                else if (zoneInfoSplit[i] == "C")
                {
                    SetContamination(zoneInfoSplit, i, info.ZoneC, info.Rule);
                    i += 7;
                    if (i >= length)
                        return info;
                }
                else if (zoneInfoSplit[i] == "D")
                {
                    SetContamination(zoneInfoSplit, i, info.ZoneD, info.Rule);
                    i += 7;
                    if (i >= length)
                        return info;
                }
            }

            return info;
        }
        
        /// <summary>
        /// Writes into the Zone object passed in, so the change shows in the ZoneInfo that owns it.
        /// Field +1 equal to "S" picks the scratch limits and anything else picks the defect
        /// limits. Field +2 is not read.
        /// </summary>
        private void SetContamination(string[] zoneInfoSplit, int index, ZoneInfo.Zone zone, string rule)
        {
            zone.Name = zoneInfoSplit[index];
            // The first record of a kind fills Limit1 and the next fills Limit2; any later one
            // overwrites Limit2.
            if (zoneInfoSplit[index + 1] == "S")
            {
                if (string.IsNullOrEmpty(zone.ScratchLimit1))
                {
                    // For minus dimension values, the column delimiter is placed before the minus so the minus
                    // and the the second column should be combined.
                    if (zoneInfoSplit[index + 3].Trim() == "-")
                    {
                        // Fields +3 " -", +4 "2" and +5 "5" give "2-5 μm".
                        zone.ScratchLimit1 = zoneInfoSplit[index + 4] + zoneInfoSplit[index + 3].Trim() + zoneInfoSplit[index + 5] + " μm";
                    }
                    else
                    {
                        // Field +4 is not used here: +3 "<" and +5 "3" give "<3 μm".
                        zone.ScratchLimit1 = zoneInfoSplit[index + 3].Trim() + zoneInfoSplit[index + 5] + " μm";
                    }
                    zone.ScratchLimit1Detected = zoneInfoSplit[index + 6];
                    // Convert.ToChar needs the failed field to be exactly one character and throws
                    // otherwise; with no rule the flag is 'N'.
                    if (rule == Translations.DataStorage_EfiStandard_NONE_Id)
                        zone.ScratchLimit1Failed = 'N';
                    else
                        zone.ScratchLimit1Failed = Convert.ToChar(zoneInfoSplit[index + 7]);
                }
                else
                {
                    // For minus dimension values, the column delimiter is placed before the minus so the minus
                    // and the the second column should be combined.
                    if (zoneInfoSplit[index + 3].Trim() == "-")
                    {
                        zone.ScratchLimit2 = zoneInfoSplit[index + 4] + zoneInfoSplit[index + 3].Trim() + zoneInfoSplit[index + 5] + " μm";
                    }
                    else
                    {
                        zone.ScratchLimit2 = zoneInfoSplit[index + 3].Trim() + zoneInfoSplit[index + 5] + " μm";
                    }
                    zone.ScratchLimit2Detected = zoneInfoSplit[index + 6];
                    if (rule == Translations.DataStorage_EfiStandard_NONE_Id)
                        zone.ScratchLimit2Failed = 'N';
                    else
                        zone.ScratchLimit2Failed = Convert.ToChar(zoneInfoSplit[index + 7]);
                }
            }
            else
            {
                // Defect records use the same field layout and the same Limit1-then-Limit2 order
                // as scratch records.
                if (string.IsNullOrEmpty(zone.DefectLimit1))
                {
                    // For minus dimension values, the column delimiter is placed before the minus so the minus
                    // and the the second column should be combined.
                    if (zoneInfoSplit[index + 3].Trim() == "-")
                    {
                        zone.DefectLimit1 = zoneInfoSplit[index + 4] + zoneInfoSplit[index + 3].Trim() + zoneInfoSplit[index + 5] + " μm";
                    }
                    else
                    {
                        zone.DefectLimit1 = zoneInfoSplit[index + 3].Trim() + zoneInfoSplit[index + 5] + " μm";
                    }
                    zone.DefectLimit1Detected = zoneInfoSplit[index + 6];
                    if (rule == Translations.DataStorage_EfiStandard_NONE_Id)
                        zone.DefectLimit1Failed = 'N';
                    else
                        zone.DefectLimit1Failed = Convert.ToChar(zoneInfoSplit[index + 7]);
                }
                else
                {
                    // For minus dimension values, the column delimiter is placed before the minus so the minus
                    // and the the second column should be combined.
                    if (zoneInfoSplit[index + 3].Trim() == "-")
                    {
                        zone.DefectLimit2 = zoneInfoSplit[index + 4] + zoneInfoSplit[index + 3].Trim() + zoneInfoSplit[index + 5] + " μm";
                    }
                    else
                    {
                        zone.DefectLimit2 = zoneInfoSplit[index + 3].Trim() + zoneInfoSplit[index + 5] + " μm";
                    }
                    zone.DefectLimit2Detected = zoneInfoSplit[index + 6];
                    if (rule == Translations.DataStorage_EfiStandard_NONE_Id)
                        zone.DefectLimit2Failed = 'N';
                    else
                        zone.DefectLimit2Failed = Convert.ToChar(zoneInfoSplit[index + 7]);
                }
            }
        }
    }
}
