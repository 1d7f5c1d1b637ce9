/*
 * Carries either a scanned barcode string or a dictionary of RFID tags to event handlers, records
 * which of the two filled it, and lets a handler mark it handled.
 */
using System;
using System.Collections.Generic;

namespace TorteFen
{
    public class BarcodeEventArgs : System.EventArgs
    {
        public enum Sources { Barcode, RFID }

        public string Barcode { get; private set; }
        public Dictionary<string, string> RFIDtags { get; private set; }

        public Sources Source { get; private set; } = Sources.Barcode;

        /// <summary>
        /// Indikuje, zda event byl handled - jinak se předává dál
        /// </summary>
        public bool Handled { get; set; } = false;

        public BarcodeEventArgs(string? ABarcode)
        {
            this.Barcode = ABarcode;
            this.Source = Sources.Barcode;
        }

        /// <summary>
        /// Each constructor sets only its own payload and leaves the other one null, so handlers
        /// should check Source first.
        /// </summary>
        public BarcodeEventArgs(Dictionary<string, string>? ATags)
        {
            this.RFIDtags = ATags;
            this.Source = Sources.RFID;
        }
    }
}
