/*
 * Registers BluetoothDeviceManager as the IBluetoothDeviceManager implementation in the SimpleIoc
 * container behind ServiceLocator.Current, which must be a SimpleIoc.
 */
using LANLADOR.AppKit.BTClassic.Interfaces;
using CommonServiceLocator;
using GalaSoft.MvvmLight.Ioc;

namespace LANLADOR.AppKit.BTClassic
{
    public static class BTClassic
    {
        public static void RegisterServices()
        {
            (ServiceLocator.Current as SimpleIoc).Register<IBluetoothDeviceManager, BluetoothDeviceManager>();
        }
    }
}
