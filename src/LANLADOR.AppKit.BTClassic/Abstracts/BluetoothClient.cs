using System.Threading.Tasks;
using LANLADOR.AppKit.BTClassic.Interfaces;

namespace LANLADOR.AppKit.BTClassic.Abstracts
{
    /// <summary>
    /// Abstract Bluetooth Client class.
    /// Defines the connection methods needed.
    /// </summary>
    public abstract class BluetoothClient
    {
        /// <summary>
        /// Connect to the associated device
        /// </summary>
        /// <returns>Async task for the connection</returns>
        public abstract Task ConnectToDevice();

        /// <summary>
        /// Disconnect from the device
        /// </summary>
        public abstract void DisconnectFromDevice();
    }
}
