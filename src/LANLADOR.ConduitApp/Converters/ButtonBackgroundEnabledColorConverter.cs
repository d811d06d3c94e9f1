using System;
using System.Globalization;
using LANLADOR.ConduitApp.Resources;
using Xamarin.Forms;

namespace LANLADOR.ConduitApp.Converters
{
    /// <summary>
    /// Button background from an IsEnabled-style bool, as App.xaml's MainButtonStyle colours it:
    /// enabled is the LANLADOR blue, disabled (or not a bool) is gray.
    /// </summary>
    public class ButtonBackgroundEnabledColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool enabled && enabled ? ColorResources.LANLADORBlueColor : ColorResources.Gray;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
