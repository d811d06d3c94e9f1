using System;
using System.Globalization;
using System.IO;
using Xamarin.Forms;

namespace LANLADOR.ConduitApp.Converters
{
    /// <summary>
    /// Turns a base64-encoded image (such as a Base64Images member) into an ImageSource. A null or
    /// empty string gives null, so the image shows nothing; text that is not base64 throws
    /// FormatException.
    /// </summary>
    public class Base64Converter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var base64 = value as string;
            if (string.IsNullOrEmpty(base64))
                return null;

            // Decoded once here; each stream the image asks for reads the same bytes.
            var bytes = System.Convert.FromBase64String(base64);
            return ImageSource.FromStream(() => new MemoryStream(bytes));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
