/*
 * Abstract serial-style channel layered on IReader: subclasses supply opening, closing, text reads
 * and string, byte-array or single-byte writes, and callers may attach a DataReceived handler.
 */
using System;
namespace LANLADOR.AppKit.Core.Interfaces.DataAbstractions
{
    public abstract class ISerialCom:IReader
    {
        public abstract bool IsOpen { get; }

        public EventHandler<EventArgs> DataReceived { get; set; }
        
        public abstract void Close();

        public abstract void Open();

        public abstract string ReadExisting();

        public abstract void Write(string ToWrite);

        public abstract void Write(byte[] ToWrite);

        public abstract void WriteByte(byte ToWrite);

        /// <summary>
        /// Hands the endianness flag straight to the IReader base constructor.
        /// </summary>
        public ISerialCom(bool Endianness) : base(Endianness)
        { }

    }
}
