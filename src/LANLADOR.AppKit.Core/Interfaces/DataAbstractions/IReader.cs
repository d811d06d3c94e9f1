using System.Collections.Generic;

namespace LANLADOR.AppKit.Core.Interfaces.DataAbstractions
{
    /// <summary>
    /// Byte source with multi-byte reads. Endianness true reads the most significant byte first
    /// (big-endian, as OBEX lengths are); false reads the least significant byte first (as GIF is).
    /// </summary>
    public abstract class IReader
    {
        protected readonly bool Endianness;

        protected IReader(bool Endianness)
        {
            this.Endianness = Endianness;
        }

        public abstract bool CanBeRead { get; }

        public abstract byte ReadByte();

        /// <summary>
        /// Whatever can be read now.
        /// </summary>
        public abstract byte[] ReadAllBytes();

        public ushort ReadUInt16()
        {
            var first = ReadByte();
            var second = ReadByte();
            return Endianness ? (ushort)((first << 8) | second) : (ushort)((second << 8) | first);
        }

        public byte[] ReadX(int count)
        {
            var bytes = new List<byte>(count);
            for (var i = 0; i < count; i++)
            {
                bytes.Add(ReadByte());
            }
            return bytes.ToArray();
        }
    }
}
