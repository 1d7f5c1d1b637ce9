using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using TorteFen;
using Xunit;

namespace GarbeBex.Tests
{
    public class LoggingTests
    {
        [Fact]
        public void LogEvent_ReachesDayFileInCp1250AndHandler_OldFilesDeleted()
        {
            string dir = Path.Combine(Path.GetTempPath(), "garbebex-log-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string stary = Path.Combine(dir, "2000-01-01.log"), novejsi = Path.Combine(dir, "2000-01-02.log");
            File.WriteAllText(stary, "x");
            File.SetLastWriteTime(stary, DateTime.Now.AddDays(-10));
            File.WriteAllText(novejsi, "x");
            File.SetLastWriteTime(novejsi, DateTime.Now.AddDays(-2));
            string predtim = Logger.LogDir;
            Logger.LogDir = dir;
            LoggerArgs udalost = null;

            using (var log = new Logger(5))
            {
                log.OnLogEvent += (s, e) => udalost = e;
                log.logEvent(2, "Odeslání souborů", "Záloha", "Chyba: žluťoučký kůň");
            }
            Logger.LogDir = predtim;

            Assert.False(File.Exists(stary));
            Assert.True(File.Exists(novejsi));
            Assert.Equal((2, "Odeslání souborů", "Záloha", "Chyba: žluťoučký kůň"), (udalost.typ, udalost.aktivita, udalost.zdroj, udalost.text));
            string text = Encoding.GetEncoding(1250).GetString(File.ReadAllBytes(Path.Combine(dir, DateTime.Now.ToString("yyyy-MM-dd") + ".log")));
            Assert.Contains(udalost.cas + "(PID:", text);
            Assert.Contains(":2\tTYP:Odeslání souborů\tSRC:Záloha\tDATA:Chyba: žluťoučký kůň" + Environment.NewLine, text);

            // souběžné zápisy a ukládání: každá událost je v souboru právě jednou
            File.Delete(Path.Combine(dir, DateTime.Now.ToString("yyyy-MM-dd") + ".log"));
            Logger.LogDir = dir;
            using (var log = new Logger())
            {
                var zapis = Task.WhenAll(Enumerable.Range(0, 8).Select(v => Task.Run(() => { for (int i = 0; i < 5000; i++) log.logEvent(1, "A", "S", v + "-" + i); })));
                Parallel.For(0, 4, _ => { while (!zapis.IsCompleted) log.SaveLogs(); });
                zapis.Wait();
            }
            Logger.LogDir = predtim;
            var radky = File.ReadAllLines(Path.Combine(dir, DateTime.Now.ToString("yyyy-MM-dd") + ".log"), Encoding.GetEncoding(1250));
            Assert.Equal(40000, radky.Select(x => x.Substring(x.IndexOf("DATA:"))).Distinct().Count());
            Assert.Equal(40000, radky.Length);
            Directory.Delete(dir, true);
        }
    }
}
