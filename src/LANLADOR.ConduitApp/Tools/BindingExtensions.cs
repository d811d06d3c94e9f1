using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace LANLADOR.ConduitApp.Tools
{
    public static class BindingExtensions
    {
        private static readonly Regex PathPattern = new Regex(@"^(\.|[A-Za-z_][A-Za-z0-9_]*(\[[^\]]*\])?(\.[A-Za-z_][A-Za-z0-9_]*(\[[^\]]*\])?)*)\z");

        /// <summary>
        /// A OneWay binding. A string that reads as a property path ("Title", "Item.Name", at most
        /// 80 characters) binds that path of the binding context. Anything else, a base64 image
        /// such as Base64Images.CancelIcon, a Color, or a longer string, is the binding's Source,
        /// bound as ".", so the converter receives the value itself.
        /// </summary>
        public static Binding CreateOneWayBinding(object pathOrSource, IValueConverter converter = null)
        {
            if (pathOrSource is string path && path.Length <= 80 && PathPattern.IsMatch(path))
                return new Binding(path, BindingMode.OneWay, converter);

            return new Binding(".", BindingMode.OneWay, converter, source: pathOrSource);
        }
    }
}
