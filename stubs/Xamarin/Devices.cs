// Stand-in for Plugin.NFC and Android.Runtime: an NFC reader that the start program or a test feeds with
// CrossNFC.PresentTag(serial), and the resource-id hook the Android head's Resource.Designer.cs calls.
using System;

namespace Plugin.NFC
{
    public delegate void NdefMessageReceivedEventHandler(ITagInfo tagInfo);

    public interface ITagInfo
    {
        string SerialNumber { get; }
    }

    public interface INFC
    {
        event NdefMessageReceivedEventHandler OnMessageReceived;
        void StartListening();
        void StopListening();
    }

    public static class CrossNFC
    {
        sealed class Reader : INFC
        {
            public bool Listening;
            public event NdefMessageReceivedEventHandler OnMessageReceived;
            public void StartListening() => Listening = true;
            public void StopListening() => Listening = false;
            public bool Present(ITagInfo tag)
            {
                var handler = OnMessageReceived;
                if (!Listening || handler == null) return false;
                handler(tag);
                return true;
            }
        }

        sealed class TagInfo : ITagInfo
        {
            public string SerialNumber { get; set; }
        }

        static readonly Reader reader = new Reader();

        public static bool IsSupported { get; set; } = true;
        public static INFC Current => reader;

        /// <summary>What the Android head calls at start; nothing to prepare here.</summary>
        public static void Init() { }

        /// <summary>True while someone listens for tags (between StartListening and StopListening).</summary>
        public static bool IsListening => reader.Listening;

        /// <summary>Holds a tag with this serial number to the reader; false when nobody was listening.</summary>
        public static bool PresentTag(string serialNumber) => IsSupported && reader.Present(new TagInfo { SerialNumber = serialNumber });
    }
}

namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        public static void UpdateIdValues() { }
    }
}
