using System;
using System.Globalization;
using LANLADOR.ConduitApp.Resources;
using Xamarin.Forms;

namespace LANLADOR.ConduitApp.Converters
{
    /// <summary>
    /// Button text colour from an IsEnabled-style bool: enabled is the text colour for the
    /// LANLADOR blue, disabled (or not a bool) is the dimmer BaseColor over the gray background.
    /// </summary>
    public class ButtonTextEnabledColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool enabled && enabled ? ColorResources.LANLADORBlueTextColor : ColorResources.BaseColor;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
