// Stand-in for Android.Bluetooth (paired devices, RFCOMM/SPP socket) and Java.Util.UUID: a device stand-in.
// A paired "barcode reader" is a BluetoothDevice whose connected socket streams what Scan() feeds it,
// one code per line, as a reader in SPP mode sends it.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading.Tasks;

namespace Java.Util
{
    public class UUID
    {
        private readonly Guid FValue;
        private UUID(Guid AValue) { FValue = AValue; }
        public static UUID FromString(string AValue) => new UUID(Guid.Parse(AValue));
        public override string ToString() => FValue.ToString();
    }
}

namespace Android.Bluetooth
{
    public class BluetoothAdapter
    {
        public static BluetoothAdapter DefaultAdapter { get; } = new BluetoothAdapter();

        /// <summary>Paired devices (the start program and tests add the readers they simulate).</summary>
        public ICollection<BluetoothDevice> BondedDevices { get; } = new List<BluetoothDevice>();
    }

    public class BluetoothDevice
    {
        private BluetoothSocket FSocket;

        public string Name { get; }

        public BluetoothDevice(string AName) { Name = AName; }

        public BluetoothSocket CreateRfcommSocketToServiceRecord(Java.Util.UUID AUuid) => FSocket = new BluetoothSocket();

        /// <summary>Simulates a scan: the code arrives on the connected socket. False when nothing is connected.</summary>
        public bool Scan(string ACode) => FSocket?.Feed(ACode + "\r\n") ?? false;

        public override string ToString() => Name;
    }

    public class BluetoothSocket : IDisposable
    {
        private readonly AnonymousPipeServerStream FWriter = new AnonymousPipeServerStream(PipeDirection.Out);
        private AnonymousPipeClientStream FReader;

        public bool IsConnected { get; private set; }
        public Stream InputStream => FReader;

        public Task ConnectAsync()
        {
            FReader = new AnonymousPipeClientStream(PipeDirection.In, FWriter.ClientSafePipeHandle);
            IsConnected = true;
            return Task.CompletedTask;
        }

        internal bool Feed(string AData)
        {
            if (!IsConnected) return false;
            var bytes = Encoding.UTF8.GetBytes(AData);
            FWriter.Write(bytes, 0, bytes.Length);
            FWriter.Flush();
            return true;
        }

        public void Close()
        {
            IsConnected = false;
            FWriter.Dispose();
            FReader?.Dispose();
        }

        public void Dispose() => Close();
    }
}
