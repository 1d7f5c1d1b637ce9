/*
 * Settings contract for a barcode reader: enabling, Bluetooth use and device name, and broadcast
 * and data strings.
 */
namespace WelviNex
{
    /// <summary>Nastavení čtečky čárových kódů.</summary>
    public interface IConfigBarcode
    {
        string BarcodeBtName { get; set; }
        bool BarcodeEnable { get; set; }
        bool BarcodeUseBt { get; set; }
        string BarcodeBroadcast { get; set; }
        string BarcodeData { get; set; }
    }
}
