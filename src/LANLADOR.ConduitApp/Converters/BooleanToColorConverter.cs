using System;
using System.Globalization;
using LANLADOR.ConduitApp.Resources;
using Xamarin.Forms;

namespace LANLADOR.ConduitApp.Converters
{
    /// <summary>
    /// True gives ColorResources.Green and anything else ColorResources.Red, the pair the app
    /// uses for valid / pass and invalid / fail.
    /// </summary>
    public class BooleanToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool flag && flag ? ColorResources.Green : ColorResources.Red;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
