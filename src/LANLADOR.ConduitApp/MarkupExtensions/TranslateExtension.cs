using System;
using LANLADOR.AppKit.Core.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LANLADOR.ConduitApp.MarkupExtensions
{
    /// <summary>
    /// {Extensions:Translate Key}, {Extensions:Translate Text=Key} and
    /// {Extensions:TranslateExtension Text=Key} give the Translations string named Key. A key with
    /// no translation gives the key itself, and a null or empty key is returned as it is.
    /// </summary>
    [ContentProperty("Text")]
    public class TranslateExtension : IMarkupExtension
    {
        public string Text { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (string.IsNullOrEmpty(Text))
                return Text;

            return Translations.ResourceManager.GetString(Text) ?? Text;
        }
    }
}
