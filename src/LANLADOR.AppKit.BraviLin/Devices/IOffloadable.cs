using System;

namespace LANLADOR.AppKit.BraviLin.Devices
{
    // Generic data capture device
    public interface IOffloadable : IDisposable
    {
        /// <summary>
        /// Implementers must also provide Dispose, since this interface extends IDisposable.
        /// </summary>
        string Name { get; }
    }
}
