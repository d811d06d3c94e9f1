using System;
using System.Globalization;
using LANLADOR.ConduitApp.Resources;
using Xamarin.Forms;

namespace LANLADOR.ConduitApp.Converters
{
    /// <summary>
    /// Pass/fail character of an inspection to its background colour, as the inspection page
    /// colours it: 'P' green, 'F' red, anything else ('N' included) the primary colour. A string
    /// is judged by its first character.
    /// </summary>
    public class CharToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            char result;
            if (value is char c)
                result = c;
            else if (value is string text && text.Length > 0)
                result = text[0];
            else
                result = 'N';

            switch (result)
            {
                case 'P':
                    return ColorResources.Green;
                case 'F':
                    return ColorResources.Red;
                default:
                    return ColorResources.PrimaryColor;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
