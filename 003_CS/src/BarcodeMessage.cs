/*
 * Messenger message carrying a scanned barcode string as value.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace TorteFen
{
    public class BarcodeMessage : ValueChangedMessage<string>
    {
        public BarcodeMessage(string value) : base(value) { }
    }
}
