using System.Linq;

namespace LANLADOR.AppKit.Core.Helpers
{
    public static class FileNamingUtils
    {
        /// <summary>
        /// Keeps letters, digits, '.', '_', '-', spaces and DefaultValues.FlexScanAllowableSpecialChars;
        /// any other character of an offloaded file name becomes '_'.
        /// </summary>
        public static string ConvertToTRMFriendlyFileName(string fileName, string deviceName)
        {
            return new string(fileName.Select(c => char.IsLetterOrDigit(c) || "._- ".Contains(c)
                || DefaultValues.FlexScanAllowableSpecialChars.Contains(c) ? c : '_').ToArray());
        }
    }
}
