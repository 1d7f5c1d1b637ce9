using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xamarin.Essentials;

namespace TorteFen
{
    /// <summary>
    /// Buffers log lines in memory. A timer appends them every 200 ms to a daily file named
    /// yyyy-MM-dd.log in logDir.
    /// </summary>
    public class Logger : ILogger, IDisposable
    {
        internal System.Threading.Timer tmrLog;
        /// <summary>Flag ukazuje, zda se zrovna zapisují nějaká data. Pokud ano, tak zápis další etapy je odložen.</summary>
        private bool FIsWorking;
        internal string vlastniPripona = null;

        /// <summary>
        /// Adresář, kam se ukládají logovací informace.
        /// </summary>
        public string logDir { get; } = LogDir;

        /// <summary>
        /// Static and evaluated once. logDir copies its value at construction, so changing LogDir
        /// later affects only Logger instances created afterwards.
        /// </summary>
        public static string LogDir = FileSystem.CacheDirectory;

        /// <summary>Logovací deník.</summary>
        internal List<string> log = new List<string>();

        public Logger()
        {
            // Runs on a thread-pool thread every 200 ms, starting 200 ms after construction. Ticks
            // can overlap; SaveLogs lets only one of them write.
            tmrLog = new System.Threading.Timer(this.tmrLog_Tick, null, 200, 200);
            FIsWorking = false;
        }

        public Logger(int deleteOlder, string vlastniPripona = null)
            : this()
        {
            try
            {
                // Deletes *.log files whose last write is older than deleteOlder days. 0 or less
                // keeps everything, and any I/O error is ignored.
                if (Directory.Exists(logDir) && deleteOlder > 0)
                {
                    String[] files = Directory.GetFiles(logDir, "*.log", System.IO.SearchOption.TopDirectoryOnly);
                    foreach (var f in files)
                        if (new FileInfo(f).LastWriteTime < DateTime.Now.AddDays(-deleteOlder))
                            File.Delete(f);
                }
            }
            catch { }

            this.vlastniPripona = vlastniPripona;
        }

        /// <summary>
        /// Při vypršení Timeru zajistí uložení událostí do lognu.
        /// </summary>
        private void tmrLog_Tick(object state)
        {
            SaveLogs();
        }

        /// <summary>
        /// Uloží vytvořené logy do souborů. Zámkem nad seznamem logů, FIsWorking a ošetřením #0 zajišťuje, že pokud
        /// již běží jedna etapa zápisu, další nezačne souběžně (počká na ni).
        /// </summary>
        public void SaveLogs()
        {
            // Locking the list also blocks logEvent callers until the whole buffer has been
            // flushed.
            lock (log)
            {
                // #0
                if (log.Count == 0 || FIsWorking) return;
                try
                {
                    try {
                        // #1
                        FIsWorking = true;
                        if (!Directory.Exists(logDir)) Directory.CreateDirectory(logDir);
                        string logFile = Path.Combine(logDir, getToday() + ".log");
                        // Each entry is removed only after its append succeeds. An exception
                        // therefore leaves the unwritten rest in the buffer for the next tick.
                        while (log.Count > 0)
                        {
                            // The file is opened and closed for every line. Text is written in
                            // code page 1250 with the platform newline.
                            File.AppendAllText(logFile, log[0] + System.Environment.NewLine, System.Text.Encoding.GetEncoding(1250));
                            log.RemoveAt(0);
                        }
                    }
                    catch (Exception) { }
                }
                finally
                {
                    FIsWorking = false;
                }
            }
        }

        /// <summary>Speciální event, zachycující informaci o zalogování události. Lze připojit funkci reagující na událost.</summary>
        public event EventHandler<LoggerArgs> OnLogEvent;

        /// <summary>
        /// Provede zalogování události.
        /// </summary>
        /// <param name="typ">Typ logování, je to int kvůli možnosti rozšíření třídy.</param>
        /// <param name="aktivita">Aktivita, která se má logovat.</param>
        /// <param name="zdroj">Zdroj události, typ a jméno sestavy.</param>
        /// <param name="text">Vlastní událost, podrobný popis toho co se stalo.</param>
        public void logEvent(int typ, string aktivita, string zdroj, string text)
        {
            String now = getNow();
            // Entry format: time(PID:n):typ, then TAB TYP:aktivita, TAB SRC:zdroj, TAB DATA:text.
            // Example: 09:05:03.007(PID:412):0\tTYP:LOG\tSRC:…
            lock (log) log.Add(now + "(PID:" + Process.GetCurrentProcess().Id.ToString() + "):" + typ + "\tTYP:" + aktivita + "\tSRC:" + zdroj + "\tDATA:" + text);
            // Handlers run on the caller's thread. Their exceptions are swallowed, so a failing
            // subscriber never breaks logging.
            if (OnLogEvent != null)
            {
                try
                {
                    OnLogEvent(this, new LoggerArgs(typ, now, aktivita, zdroj, text));
                }
                catch { /* nic neděláme, jsou to jen nějaké akce, je jedno, že se nepovedou */}
            }
        }

        public void logEvent(int typ, string aktivita, string zdroj, Exception ex)
        {
            logEvent(typ, aktivita, zdroj, ex.GetFullReport());
        }

        /// <summary> Vrátí textovou podobu aktuálního času. Používá se při logování událostí.</summary>
        private string getNow()
        {
            DateTime now = DateTime.Now;
            String h = (now.Hour < 10 ? "0" : "") + now.Hour.ToString();
            String m = (now.Minute < 10 ? "0" : "") + now.Minute.ToString();
            String s = (now.Second < 10 ? "0" : "") + now.Second.ToString();
            // Pads milliseconds to three digits, e.g. 7 becomes "007".
            String ms = now.Millisecond.ToString(); while (ms.Length < 3) ms = "0" + ms;
            return h + ":" + m + ":" + s + "." + ms;
        }

        /// <summary>
        /// Vrací textovou podobu aktuálního dne. Používá se při logování událostí.
        /// </summary>
        private string getToday()
        {
            DateTime now = DateTime.Now;
            String y = now.Year.ToString();
            String m = (now.Month < 10 ? "0" : "") + now.Month.ToString();
            String d = (now.Day < 10 ? "0" : "") + now.Day.ToString();
            // Hand-built yyyy-MM-dd, e.g. month 3 and day 9 give "-03-09". This is the daily file
            // name.
            return y + "-" + m + "-" + d;
        }

        public void Dispose()
        {
            // Flushes before stopping the timer. A tick already in progress is serialised with
            // this flush by the lock.
            SaveLogs();
            if (tmrLog != null) tmrLog.Dispose();
        }
    }
}
