// Stand-in for the backup server (http://backup.example/backup.php) that TorteFen.cBackup sends files to.
// HTTP POST of JSON cBackupData: Check=true → the same list back with Resend=true for files it does not hold
// with the same DateChange; Check=false → stores each FileContent under <folder>/<ICO>/<Program>/<Directory>/<FileName>
// (last write time = DateChange) and answers {"Error":""}.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;

namespace BackupServerStub
{
    /// <summary>
    /// Runs a local HTTP listener on a background thread that answers cBackup's JSON posts, writes
    /// received files into a folder tree under the given folder, and records their paths in
    /// Prijato.
    /// </summary>
    public class BackupServer : IDisposable
    {
        private readonly string slozka;
        private HttpListener listener;

        /// <summary>Cesty uložených souborů v pořadí příjmu.</summary>
        public List<string> Prijato { get; } = new List<string>();
        public string Url { get; private set; }

        public BackupServer(string ASlozka)
        {
            slozka = Path.GetFullPath(ASlozka);
        }

        /// <summary>Spustí server na 127.0.0.1; port 0 = volný port. Vrací adresu pro cBackup.</summary>
        public string Start(int APort = 0)
        {
            if (APort == 0)
            {
                var tcp = new TcpListener(IPAddress.Loopback, 0);
                tcp.Start();
                APort = ((IPEndPoint)tcp.LocalEndpoint).Port;
                tcp.Stop();
            }
            listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{APort}/");
            listener.Start();
            new Thread(Smycka) { IsBackground = true }.Start();
            return Url = $"http://127.0.0.1:{APort}/backup.php";
        }

        private void Smycka()
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = listener.GetContext(); }
                catch { return; }
                string odpoved;
                try
                {
                    using (var reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8))
                        odpoved = Zpracuj(JsonNode.Parse(reader.ReadToEnd())).ToJsonString();
                }
                catch (Exception ex)
                {
                    odpoved = new JsonObject { ["Error"] = ex.Message }.ToJsonString();
                }
                byte[] data = Encoding.UTF8.GetBytes(odpoved);
                ctx.Response.ContentType = "application/json";
                ctx.Response.OutputStream.Write(data, 0, data.Length);
                ctx.Response.Close();
            }
        }

        private JsonNode Zpracuj(JsonNode AData)
        {
            string adresar = Path.Combine(slozka, Bezpecna((string)AData["ICO"]), Bezpecna((string)AData["Program"]));
            bool check = (bool?)AData["Check"] ?? true;
            foreach (JsonNode f in AData["Files"]?.AsArray() ?? new JsonArray())
            {
                string cesta = Path.Combine(adresar, Bezpecna((string)f["Directory"]), Bezpecna((string)f["FileName"]));
                DateTime zmena = DateTimeOffset.Parse((string)f["DateChange"], CultureInfo.InvariantCulture).UtcDateTime;
                if (check)
                    f["Resend"] = !File.Exists(cesta) || File.GetLastWriteTimeUtc(cesta) != zmena;
                else if (f["FileContent"] != null)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(cesta));
                    File.WriteAllBytes(cesta, Convert.FromBase64String((string)f["FileContent"]));
                    File.SetLastWriteTimeUtc(cesta, zmena);
                    lock (Prijato) Prijato.Add(cesta);
                    Console.WriteLine("Uloženo: " + cesta);
                }
            }
            return check ? AData : new JsonObject { ["Error"] = "" };
        }

        /// <summary>Relativní cesta bez kořene, disku a "..".</summary>
        private static string Bezpecna(string ACesta)
        {
            return string.Join("/", (ACesta ?? "").Replace('\\', '/').Replace(":", "").Split('/').Where(s => s != "" && s != "." && s != ".."));
        }

        public void Dispose()
        {
            listener?.Close();
        }
    }

    static class Program
    {
        /// <summary>BackupServer [port=8090] [složka=./backup]</summary>
        static void Main(string[] args)
        {
            var server = new BackupServer(args.Length > 1 ? args[1] : "backup");
            Console.WriteLine("Záložní server: " + server.Start(args.Length > 0 ? int.Parse(args[0]) : 8090));
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
