/*
 * A WebView that adds a bindable string property, Uri, which has no default value and is stored
 * through UriProperty.
 */
using System;
using Xamarin.Forms;

namespace LANLADOR.ConduitApp.Controls
{
    public class PdfView : WebView
    {
        public static readonly BindableProperty UriProperty = BindableProperty.Create("Uri", typeof(string), typeof(PdfView), default(string));
        public string Uri
        {
            get => (string)GetValue(UriProperty);
            set
            {
                SetValue(UriProperty, value);
            }
        }
    }
}
