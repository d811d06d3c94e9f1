using System;
using System.Globalization;
using ConduitApp;
using Xamarin.Forms;

namespace LANLADOR.ConduitApp.Converters
{
    /// <summary>
    /// Turns an embedded resource id (for example
    /// "LANLADOR.ConduitApp.Resources.EmbeddedImages.GettingStartedCarousel.GettingStarted1.jpg")
    /// into an ImageSource read from the app assembly. A null or empty id gives null.
    /// </summary>
    public class ImageSourceFromResourceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var resourceId = value as string;
            if (string.IsNullOrEmpty(resourceId))
                return null;

            return ImageSource.FromResource(resourceId, typeof(App).Assembly);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
