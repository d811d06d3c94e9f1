using System;
using System.Reflection;
using LANLADOR.ConduitApp.Converters;
using LANLADOR.ConduitApp.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LANLADOR.ConduitApp.MarkupExtensions
{
    /// <summary>
    /// {Extensions:Base64Image Name=X} gives the image of the public static string field or
    /// property Base64Images.X. A name that Base64Images does not have gives null, so the image
    /// shows nothing.
    /// </summary>
    [ContentProperty("Name")]
    public class Base64ImageExtension : IMarkupExtension<ImageSource>
    {
        public string Name { get; set; }

        public ImageSource ProvideValue(IServiceProvider serviceProvider)
        {
            if (string.IsNullOrEmpty(Name))
                return null;

            string base64 = null;
            var field = typeof(Base64Images).GetField(Name, BindingFlags.Public | BindingFlags.Static);
            if (field != null)
            {
                base64 = field.GetValue(null) as string;
            }
            else
            {
                var property = typeof(Base64Images).GetProperty(Name, BindingFlags.Public | BindingFlags.Static);
                if (property != null)
                    base64 = property.GetValue(null) as string;
            }

            return (ImageSource)new Base64Converter().Convert(base64, typeof(ImageSource), null, null);
        }

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider)
        {
            return ProvideValue(serviceProvider);
        }
    }
}
