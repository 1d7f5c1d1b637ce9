/*
 * Barcode scanner settings with defaults: scanning on, Bluetooth used, no device name set, plus
 * default broadcast and data keys.
 */
using System.Diagnostics.CodeAnalysis;
using System.Net.Sockets;
using static TorteFen.cExtensions;
using WelviNex;
using Xamarin.Forms;

namespace GarbeBex
{
    public class cConfiguration : TorteFen.BaseConfig, IConfigBarcode
    {
        public string BarcodeBtName { get; set; }
        public bool BarcodeEnable { get; set; } = true;
        public bool BarcodeUseBt { get; set; } = true;
        public string BarcodeBroadcast { get; set; } = "com.scanner.broadcast";
        public string BarcodeData { get; set; } = "data";
    }
}
