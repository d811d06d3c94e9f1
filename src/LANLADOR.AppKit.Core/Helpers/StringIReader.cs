using System.Linq;

namespace LANLADOR.AppKit.Core.Helpers
{
    /// <summary>
    /// Reads a string whose characters each hold one byte (0-255), as built with (char)byte.
    /// </summary>
    public class StringIReader : ByteArrayIReader
    {
        public StringIReader(bool Endianness, string data) : base(data.Select(c => (byte)c).ToArray(), Endianness)
        {
        }
    }
}
