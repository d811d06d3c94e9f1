/*
 * Picks one of four templates to render an item in a Bluetooth device list, based on the item's
 * pairing state, and treats a null item as a separator.
 */
using LANLADOR.AppKit.BTClassic.Enums;
using LANLADOR.ConduitApp.Controls.ViewAdapters;
using Xamarin.Forms;

namespace LANLADOR.ConduitApp.Controls.Templates
{
    public class BluetoothDeviceTemplateSelector : DataTemplateSelector
    {
        public DataTemplate PairedDeviceTemplate { get; set; }
        public DataTemplate SeparatorTemplate { get; set; }
        public DataTemplate UnpairedDeviceTemplate { get; set; }
        public DataTemplate UnreachableDeviceTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            if (item == null)
                return SeparatorTemplate;

            // Any non-null item must be a BluetoothDeviceViewAdapter, and any other type throws an
            // InvalidCastException here.
            var BtState = ((BluetoothDeviceViewAdapter)item).BtState;

            switch (BtState)
            {
                case BluetoothPairedState.NotPaired: //Not Paired
                    return UnpairedDeviceTemplate;
                case BluetoothPairedState.Paired: //Paired
                    return PairedDeviceTemplate;
                case BluetoothPairedState.PairFailed: //Pair Failed
                    return UnreachableDeviceTemplate;
                // Any state value not matched above falls back to the separator template.
                default:
                    return SeparatorTemplate;
            }
        }
    }
}
