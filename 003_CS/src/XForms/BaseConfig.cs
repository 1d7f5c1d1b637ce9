/*
 * Keeps the app settings: the constructor loads them from the config file, and SaveConfig writes
 * back every public property not marked ConfigDontStore. The Pohoda connection and the Logger are
 * built lazily from those settings, and the connection is rebuilt when a value it depends on
 * changes. Errors, info and questions are logged through Logger, which is null while Logovani is
 * off, and shown on the main page as a toast or a dialog. StartBTReader runs a background loop
 * that reconnects to a paired scanner until StopBTReader cancels the token held in FBtCancel.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Bluetooth;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TorteFen
{
    /// <summary>
    /// Základ konfigurace aplikace: nastavení ukládaná mezi spuštěními, připojení k Pohodě přes XMLgate,
    /// přihlášení uživatele, logování a hlášení uživateli, čtečka čárových kódů přes Bluetooth.
    /// </summary>
    public class BaseConfig
    {
        /// <summary>Soubor s uloženým nastavením (ve složce dat aplikace).</summary>
        public static string ConfigFile => Path.Combine(FileSystem.AppDataDirectory, "config.dat");

        /// <summary>UUID služby sériového portu (SPP) Bluetooth čteček.</summary>
        private const string BT_SPP_UUID = "00001101-0000-1000-8000-00805F9B34FB";

        /// <summary>
        /// Cached connection, plus the address:port:logging key it was built for; Pohoda reuses it
        /// while the key still matches.
        /// </summary>
        private PohodaDB FPohoda;
        private string FPohodaKey;
        /// <summary>
        /// Created on the first Logger access while Logovani is true and then kept, even after
        /// logging is switched off.
        /// </summary>
        private Logger FLogger;
        /// <summary>
        /// Token of the running reader loop, or null when no reader has been started.
        /// </summary>
        private CancellationTokenSource FBtCancel;

        #region Nastavení

        public string XGateAdresa { get; set; } = "";
        public int XGatePort { get; set; } = alnenexConstants.XGATE_DEFAULT_PORT;
        public bool XGateEncrypt { get; set; }
        public string _XGateEncryptionKey { get; set; } = "";
        public string DeviceName { get; set; } = alnenexConstants.DEFAULT_CONFIG_DEVICE;
        /// <summary>Heslo k nastavení (šifrované), "" = bez hesla.</summary>
        public string _HesloNastaveni { get; set; } = "";
        public bool Logovani { get; set; }
        /// <summary>Adresa serveru pro odesílání logů ("" = výchozí adresa zálohování).</summary>
        public string BackupAdresa { get; set; } = "";

        /// <summary>
        /// Set by CheckLogin and never written to the config file.
        /// </summary>
        [ConfigDontStore]
        public PrihlasenyUzivatelEx ActiveUser { get; set; }

        #endregion

        public BaseConfig()
        {
            // A broken or partial file must not stop start-up, so read errors are only logged.
            try
            {
                if (File.Exists(ConfigFile))
                    Tools.SetProperties(this, alnenexConstants.GetPropertiesFromString(File.ReadAllText(ConfigFile)), false);
            }
            catch (Exception ex)
            {
                // This is logged only if Logovani was already loaded as true; with logging off the
                // error is dropped.
                Logger?.logEvent(2, "Načtení nastavení", nameof(BaseConfig), ex);
            }
        }

        /// <summary>Uloží nastavení (jednoduché vlastnosti bez [ConfigDontStore]).</summary>
        public void SaveConfig()
        {
            // Settings that Tools.GetProperties returns under the names of ConfigDontStore
            // properties are then removed, so values such as ActiveUser stay out of the file.
            var props = Tools.GetProperties(this, false, true);
            foreach (var p in GetType().GetProperties().Where(x => x.GetCustomAttribute<ConfigDontStoreAttribute>() != null))
                props.Remove(p.Name);
            // Creates the folder so that the first save on a new install can succeed.
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFile));
            File.WriteAllText(ConfigFile, alnenexConstants.GetStringFromProperties(props));
        }

        /// <summary>Logger aplikace (jen při zapnutém logování).</summary>
        [ConfigDontStore]
        public Logger Logger => Logovani ? (FLogger ??= new Logger(30)) : null;

        /// <summary>Připojení k Pohodě přes XMLgate podle nastavené adresy a portu.</summary>
        [ConfigDontStore]
        public PohodaDB Pohoda
        {
            get
            {
                var key = XGateAdresa + ":" + XGatePort + ":" + Logovani;
                if (FPohoda == null || FPohodaKey != key)
                {
                    FPohoda = new PohodaDB(new NastaveniPohody { typDB = 3, serverIP = XGateAdresa, serverPort = XGatePort }, Logger);
                    FPohodaKey = key;
                }
                return FPohoda;
            }
        }

        public static Task Wait(int AMilliseconds) => Task.Delay(AMilliseconds);

        /// <summary>Ověří spojení s Pohodou dotazem přes XMLgate; bez <paramref name="ASilent"/> nahlásí chybu uživateli.</summary>
        public async Task<bool> CheckConnectionToPohodaAsync(bool ASilent)
        {
            // Without an address or a positive port no query is sent; the synchronous sqlToOne
            // runs on the thread pool so the caller is not blocked.
            bool ok = XGateAdresa.ToStringDef("") != "" && XGatePort > 0
                && await Task.Run(() => Pohoda.sqlToOne("select Release from Verze", out _));
            if (!ok && !ASilent)
                await DoLogError(nameof(CheckConnectionToPohodaAsync), XGateAdresa.ToStringDef("") == "" ? Resources.Strings.err_conn_no_server : "Nepodařilo se připojit k serveru " + XGateAdresa + ":" + XGatePort + "!");
            return ok;
        }

        /// <summary>Ověří uživatele Pohody podle PINu (nebo čísla NFC čipu) a nastaví <see cref="ActiveUser"/>.</summary>
        public bool CheckLogin(string APin, bool AIsNfc)
        {
            // Replaced on every attempt, so a failed login leaves ActiveUser null.
            ActiveUser = PrihlasenyUzivatelEx.OveritUzivatelePohoda(Pohoda, APin, AIsNfc);
            return ActiveUser != null;
        }

        #region Logování a hlášení

        public async Task DoLogError(string AMethod, string AMessage, Exception AException = null, LogMessageType AType = LogMessageType.Toast)
        {
            if (AException != null)
                Logger?.logEvent(2, AMethod, GetType().Name, AMessage + Environment.NewLine + AException.GetFullReport());
            else
                Logger?.logEvent(2, AMethod, GetType().Name, AMessage);
            // A dialog needs a main page; without one, and for every other AType, the message goes
            // to a toast.
            if (AType == LogMessageType.Dialog && Application.Current?.MainPage != null)
                await MessageBoxEx.Show(Application.Current.MainPage, AMessage, "Chyba", MessageBoxButtons.OK, MessageBoxIcon.Error);
            else
                ShowToastError(AMessage);
        }

        /// <summary>
        /// The caller's text goes before the exception message. Example: "Uložení" with "Disk full"
        /// gives "Uložení Disk full"; an empty AMessage leaves only "Disk full".
        /// </summary>
        public Task DoLogError(Exception AException, string AMethod, string AMessage) =>
            DoLogError(AMethod, (AMessage.ToStringDef("") == "" ? "" : AMessage + " ") + AException.Message, AException);

        public async Task DoLogInfo(string AMethod, string AMessage)
        {
            Logger?.logEvent(0, AMethod, GetType().Name, AMessage);
            if (Application.Current?.MainPage != null)
                await Application.Current.MainPage.DisplayToastAsync(AMessage);
        }

        public async Task<DialogResult> DoLogQuestion(string AMethod, string AMessage, MessageBoxButtons AButtons = MessageBoxButtons.YesNo)
        {
            // With no main page the question is not shown and None is returned; the answer is
            // logged with the question.
            var result = Application.Current?.MainPage == null ? DialogResult.None
                : await MessageBoxEx.Show(Application.Current.MainPage, AMessage, "Dotaz", AButtons, MessageBoxIcon.Question);
            Logger?.logEvent(1, AMethod, GetType().Name, AMessage + " => " + result);
            return result;
        }

        public void ShowToastError(string AMessage)
        {
            // Not awaited, so the caller goes on while the toast is shown.
            Application.Current?.MainPage?.DisplayToastAsync(AMessage);
        }

        public void ClearLogs()
        {
            // Buffered entries are saved before the files are deleted.
            Logger?.SaveLogs();
            if (Directory.Exists(Logger.LogDir))
                foreach (var f in Directory.GetFiles(Logger.LogDir, "*.log"))
                    File.Delete(f);
        }

        /// <summary>Odešle logy na server zálohování.</summary>
        public async Task SendLogs()
        {
            // Saves buffered entries first so that the files being sent are complete.
            Logger?.SaveLogs();
            var backup = new cBackup(DeviceName, Assembly.GetEntryAssembly()?.GetName().Name, Logger, BackupAdresa);
            backup.AddFileOrDir(Logger.LogDir, "*.log", "", false);
            var result = await backup.BackupAsync(true);
            // An empty result from BackupAsync counts as success.
            if (result.ToStringDef("") == "")
                await DoLogInfo(nameof(SendLogs), "Logy odeslány.");
            else
                await DoLogError(nameof(SendLogs), result);
        }

        #endregion
        #region Bluetooth čtečka

        /// <summary>Spárovaná Bluetooth zařízení.</summary>
        public List<BluetoothDevice> GetPairedBTDevices() => BluetoothAdapter.DefaultAdapter?.BondedDevices?.ToList();

        /// <summary>
        /// Spustí čtení kódů ze spárované Bluetooth čtečky (SPP, kódy ukončené CR/LF) a předává je do <paramref name="AOnBarcode"/>.
        /// Při ztrátě spojení se po <paramref name="ARetryDelay"/> ms připojí znovu.
        /// </summary>
        public void StartBTReader(EventHandler<BarcodeEventArgs> AOnBarcode, string ABtName, int ARetryDelay, bool AShowErrors)
        {
            // Only one loop runs at a time: any earlier loop is cancelled first.
            StopBTReader();
            // Kept in a local so the loop goes on watching its own token after FBtCancel is
            // replaced or set to null.
            var cancel = FBtCancel = new CancellationTokenSource();
            Task.Run(async () =>
            {
                while (!cancel.IsCancellationRequested)
                {
                    try
                    {
                        // The device is looked up again on each pass, so a scanner paired after
                        // the start is found on the next retry.
                        var device = GetPairedBTDevices()?.FirstOrDefault(x => x.Name == ABtName)
                            ?? throw new Exception("Čtečka " + ABtName + " není spárována!");
                        // The registration closes the socket on cancel, which breaks off a pending
                        // connect or read.
                        using (var socket = device.CreateRfcommSocketToServiceRecord(Java.Util.UUID.FromString(BT_SPP_UUID)))
                        using (cancel.Token.Register(socket.Close))
                        {
                            await socket.ConnectAsync();
                            var reader = new StreamReader(socket.InputStream, Encoding.UTF8);
                            string code;
                            // A null line means the stream has ended; the socket is disposed and
                            // the loop retries after the delay. Lines that are empty after
                            // trimming are skipped, and each code is raised on the main thread.
                            while (!cancel.IsCancellationRequested && (code = await reader.ReadLineAsync()) != null)
                                if (code.Trim() is var barcode && barcode != "")
                                    Device.BeginInvokeOnMainThread(() => AOnBarcode?.Invoke(this, new BarcodeEventArgs(barcode)));
                        }
                    }
                    catch (Exception ex) when (!cancel.IsCancellationRequested)
                    {
                        // Only errors raised while the loop is not cancelled reach this handler;
                        // errors caused by closing the socket on cancel go to the empty catch.
                        Logger?.logEvent(2, nameof(StartBTReader), GetType().Name, ex);
                        if (AShowErrors)
                            ShowToastError(ex.Message);
                    }
                    catch { }
                    // The wait also follows a normal end of stream and takes no token, so after a
                    // cancel the loop can run for up to ARetryDelay ms before it stops.
                    await Task.Delay(ARetryDelay);
                }
            });
        }

        public void StopBTReader()
        {
            FBtCancel?.Cancel();
            FBtCancel = null;
        }

        #endregion
    }
}
