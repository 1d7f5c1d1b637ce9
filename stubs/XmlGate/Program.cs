// Stand-in for the XMLgate server (and POHODA behind it): command line start.
// dotnet run --project stubs/XmlGate -- [--port 3900] [--data <folder>] [--key <encryptionKey>] [--database GB_CENT]
using System;
using System.Threading;

namespace XmlGate
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = 3900;
            string data = "xmlgate-data", klic = null, databaze = "GB_CENT";
            for (int i = 0; i + 1 < args.Length; i += 2)
                switch (args[i])
                {
                    case "--port": port = int.Parse(args[i + 1]); break;
                    case "--data": data = args[i + 1]; break;
                    case "--key": klic = args[i + 1]; break;
                    case "--database": databaze = args[i + 1]; break;
                    default: Console.Error.WriteLine("Neznámý parametr " + args[i]); return;
                }
            using (XmlGateServer server = XmlGateServer.Start(port, data, klic, databaze))
            {
                Console.WriteLine($"XMLgate stand-in: 127.0.0.1:{server.Port}, data {server.DataFolder}, výchozí databáze {databaze}" + (klic != null ? ", šifrování klíčem" : ""));
                var stop = new ManualResetEventSlim();
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
                stop.Wait();
            }
        }
    }
}
