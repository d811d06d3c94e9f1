using System;
using System.Globalization;
using LANLADOR.AppKit.BTClassic.Enums;
using Xamarin.Forms;

namespace LANLADOR.ConduitApp.Converters
{
    /// <summary>
    /// Font attributes for a device row from its BluetoothPairedState: a paired device is bold,
    /// every other state (or a value that is not a state) is plain.
    /// </summary>
    public class BluetoothDeviceFontConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is BluetoothPairedState state && state == BluetoothPairedState.Paired ? FontAttributes.Bold : FontAttributes.None;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
