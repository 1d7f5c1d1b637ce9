/*
 * Logging contract: an event is written with a type, an activity and a source, plus either a text
 * or an exception. OnLogEvent subscribers receive LoggerArgs, and SaveLogs persists the logs.
 */
using System;

namespace TorteFen
{
    /// <summary>Logování událostí (implementuje Logger).</summary>
    public interface ILogger
    {
        event EventHandler<LoggerArgs> OnLogEvent;
        void logEvent(int typ, string aktivita, string zdroj, string text);
        void logEvent(int typ, string aktivita, string zdroj, Exception ex);
        void SaveLogs();
    }

    /// <summary>Argumenty události zalogování.</summary>
    public class LoggerArgs : EventArgs
    {
        public int typ { get; }
        public string cas { get; }
        public string aktivita { get; }
        public string zdroj { get; }
        public string text { get; }

        /// <summary>
        /// All values are read-only once constructed. cas arrives as preformatted text, so whoever
        /// raises the event decides the time format.
        /// </summary>
        public LoggerArgs(int typ, string cas, string aktivita, string zdroj, string text)
        {
            this.typ = typ;
            this.cas = cas;
            this.aktivita = aktivita;
            this.zdroj = zdroj;
            this.text = text;
        }
    }
}
