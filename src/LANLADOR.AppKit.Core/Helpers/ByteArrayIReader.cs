/*
 * Serves an in-memory array one byte at a time to the multi-byte reads of its base reader, keeping
 * a cursor that only moves forward.
 */
using System.IO;
using LANLADOR.AppKit.Core.Interfaces.DataAbstractions;

namespace LANLADOR.AppKit.Core.Helpers
{
    /// <summary>
    /// Reads an array from its start; reading past its end throws EndOfStreamException.
    /// </summary>
    public class ByteArrayIReader : IReader
    {
        private readonly byte[] Data;
        private int Position;

        public ByteArrayIReader(byte[] data, bool Endianness = false) : base(Endianness)
        {
            Data = data;
        }

        public override bool CanBeRead => Position < Data.Length;

        public override byte ReadByte()
        {
            if (!CanBeRead)
            {
                throw new EndOfStreamException();
            }
            return Data[Position++];
        }

        public override byte[] ReadAllBytes()
        {
            // Returns what is left after the cursor and moves the cursor to the end: with 2 of 5
            // bytes read, this returns the last 3.
            return ReadX(Data.Length - Position);
        }
    }
}
