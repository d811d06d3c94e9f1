using LANLADOR.AppKit.BraviLin.Devices;
using LANLADOR.AppKit.BTClassic.Messages;

namespace Lanlador.BraviLin.Interfaces
{
    public interface IBluetoothOffloadable : IOffloadable
    {
        /// <summary>
        /// Spelled Addresss; implementers must use this exact member name.
        /// </summary>
        string Addresss { get; } // note that this is used to match the address for the connection of the device
        void DeviceConnected(BluetoothDeviceConnected args);
    }
}
