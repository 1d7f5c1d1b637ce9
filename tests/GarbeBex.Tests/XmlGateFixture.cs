// Shared test fixture: the XMLgate stand-in (stubs/XmlGate) started in-process on a free port of 127.0.0.1 with a fresh
// temp data folder (demo data GB_CENT, GB_FB, GB_SL, GB_sys) and a PohodaDB of the library connected to it.
// Use it from any test class: `public class MyTests : IClassFixture<XmlGateFixture>`.
using System;
using System.IO;
using TorteFen;
using XmlGate;

namespace GarbeBex.Tests
{
    public class XmlGateFixture : IDisposable
    {
        /// <summary>Šifrovací klíč brány (pro XMLgateClient s encrypt = true).</summary>
        public const string Klic = "GarbeBex-test";

        public XmlGateServer Server { get; }
        public int Port => Server.Port;
        public string DataFolder { get; }
        /// <summary>PohodaDB nad centrální firmou GB_CENT (výchozí databáze serveru).</summary>
        public PohodaDB Pohoda { get; }

        public XmlGateFixture()
        {
            // The GUID makes each fixture's folder unique, so every test class that uses the
            // fixture starts from its own fresh copy of the demo data.
            DataFolder = Path.Combine(Path.GetTempPath(), "xmlgate-test-" + Guid.NewGuid().ToString("N"));
            // Port 0 asks for any free port. Port reads back the one actually bound, and
            // NovaPohoda connects there.
            Server = XmlGateServer.Start(0, DataFolder, Klic);
            Pohoda = NovaPohoda();
        }

        /// <summary>Nová PohodaDB (typDB = 3, XMLgate) na server fixture.</summary>
        public PohodaDB NovaPohoda(string sqlDB = "GB_CENT") =>
            new PohodaDB(new NastaveniPohody { typDB = 3, serverIP = "127.0.0.1", serverPort = Port, sqlDB = sqlDB });

        public void Dispose()
        {
            Server.Stop();
            // Cleanup errors are ignored, so a folder that is still locked does not fail the test
            // run.
            try { Directory.Delete(DataFolder, true); } catch { }
        }
    }
}
