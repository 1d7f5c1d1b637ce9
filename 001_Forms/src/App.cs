using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using TorteFen;
using Xamarin.Forms;

namespace GarbeBex
{
    /// <summary>Aplikace: konfigurace, přihlášení uživatelé, vnitřní nastavení z Pohody a zdroje (barvy).</summary>
    public class App : Application
    {
        /// <summary>Uživatelská agenda centrální jednotky s vnitřním nastavením aplikace (klíč / hodnota).</summary>
        public const string TABULKA_NASTAVENI = "VTbNastaveni";

        public static cConfiguration Conf { get; private set; }
        public static bool IsConfigLoaded { get; private set; }
        public static PrihlasenyUzivatelEx Pracovnik { get; set; }
        public static PrihlasenyUzivatelEx Mistr { get; set; }

        /// <summary>Vnitřní nastavení aplikace načtené z Pohody.</summary>
        public static Dictionary<string, string> Nastaveni { get; } = new Dictionary<string, string>();

        public App()
        {
            Resources = new ResourceDictionary
            {
                { "myTextColor", Color.FromHex("#1B5E20") },
                { "myTextDarkColor", Color.FromHex("#0D3311") },
                { "myBackColor", Color.FromHex("#F1F8E9") },
                { "myButtonBackColor", Color.FromHex("#C5E1A5") },
                { "disabled_gray", Color.FromHex("#9E9E9E") },
                { "button_text", Color.FromHex("#1B5E20") },
                { "Green", Color.FromHex("#2E7D32") },
                { "Red", Color.FromHex("#C62828") },
                { "dlg_button_text", Color.FromHex("#1B5E20") },
            };

            Conf = new cConfiguration();
            IsConfigLoaded = true;

            MainPage = new NavigationPage(new Forms.frmMain());
        }

        /// <summary>Načte vnitřní nastavení aplikace z Pohody (centrální jednotka = výchozí databáze XMLgate).</summary>
        public static async Task<bool> LoadNastaveni(bool ASilent)
        {
            var oTab = new alnenexDataTable(Conf.Pohoda);
            var bOk = await oTab.DBLoadSQLAsync("select VPrKlic, VPrHodnota from " + TABULKA_NASTAVENI);
            if (bOk)
            {
                Nastaveni.Clear();
                foreach (DataRow r in oTab.Rows)
                    Nastaveni[r["VPrKlic"].ToStringDef("")] = r["VPrHodnota"].ToStringDef("");
            }
            if (!Nastaveni.Any() && !ASilent)
                await Conf.DoLogError(nameof(LoadNastaveni), "Nepodařilo se načíst nastavení aplikace z Pohody!");
            return bOk && Nastaveni.Any();
        }

        static string SET(string AKlic) => Nastaveni.TryGetValue(AKlic, out var s) ? s : "";

        /// <summary>Databáze (účetní jednotka) farmy.</summary>
        public static string SET_Jednotka(TypFarmy AFarma) => SET("Jednotka" + AFarma);
        /// <summary>Podmínka SQL pro objednávky k výrobě (OBJ, OBJpol, SKz).</summary>
        public static string SET_SqlObj() => SET("SqlObj");
        /// <summary>Podmínka SQL pro obaly (SKz) farmy.</summary>
        public static string SET_SqlObal(TypFarmy AFarma) => SET("SqlObal" + AFarma);
        /// <summary>Podmínka SQL pro výrobky (SKz) farmy.</summary>
        public static string SET_SqlVyrobek(TypFarmy AFarma) => SET("SqlVyrobek" + AFarma);
        /// <summary>Číselná řada výroby na farmě (může obsahovat yyyy / yy).</summary>
        public static string SET_CRadaVyroba(TypFarmy AFarma) => SET("CRadaVyroba" + AFarma);
        /// <summary>Číselná řada výdeje výrobků na farmě.</summary>
        public static string SET_CRadaVyrobaVyd(TypFarmy AFarma) => SET("CRadaVyrobaVyd" + AFarma);
        /// <summary>Číselná řada příjmu výrobků farmy v centrální jednotce.</summary>
        public static string SET_CRadaVyrobaPriCENT(TypFarmy AFarma) => SET("CRadaVyrobaPriCENT" + AFarma);
    }
}
