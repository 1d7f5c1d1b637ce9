/*
 * Czech UI texts, each exposed as a static read-only property that returns a fixed literal. Being
 * public static properties lets StringsExtension find them by name through reflection, so XAML can
 * refer to any of them by its property name. The prefixes group them: btn_ for button captions,
 * dlg_ for dialog titles and prompts, err_ and qu_ for error and question messages, txt_ for other
 * labels, and conf_ for entries of the configuration screen.
 */
namespace TorteFen.Resources
{
    /// <summary>Texty knihovny a aplikace (čeština).</summary>
    public static class Strings
    {
        /// <summary>
        /// Renaming a property breaks a XAML key that refers to it without an error, because
        /// StringsExtension then shows the key itself as the text.
        /// </summary>
        public static string btn_ok => "OK";
        public static string btn_cancel => "Zrušit";
        public static string btn_retry => "Opakovat";
        public static string btn_abort => "Přerušit";
        public static string btn_ignore => "Ignorovat";
        public static string btn_yes => "Ano";
        public static string btn_no => "Ne";

        public static string dlg_all_required => "Všechny údaje jsou povinné.";
        public static string dlg_required => "Údaje označené * jsou povinné.";
        public static string dlg_input_data => "Zadejte údaje";
        public static string dlg_password => "Heslo";
        public static string dlg_password_change => "Změna hesla";
        public static string dlg_password_old => "Původní heslo";
        public static string dlg_password_new => "Nové heslo";
        public static string dlg_password_verify => "Nové heslo znovu";
        public static string dlg_config => "Nastavení";

        public static string err_required_is_empty => "Není vyplněn povinný údaj!";
        public static string err_pswd_wrong => "Chybné heslo!";
        public static string err_pswd_mismatch => "Nové heslo a jeho kontrola se neshodují!";
        public static string qu_pswd_clear => "Opravdu chcete heslo zrušit?";
        public static string err_pswd_empty => "Heslo nesmí být prázdné!";
        public static string err_conn_no_server => "Není nastaven server XMLgate! Zadejte jej v nastavení.";
        public static string err_conn_no_connection => "Zařízení není připojeno k síti!";
        public static string err_null_config => "Není načtena konfigurace aplikace!";
        public static string err_login_pin_empty => "Zadejte PIN!";
        public static string err_login_pin_wrong => "Chybný PIN!";
        public static string txt_login => "Přihlásit";
        public static string txt_noentry => "Nezadáno";

        /// <summary>
        /// Entry names extend their section name, e.g. conf_connection is followed by
        /// conf_connection_address, conf_connection_port and conf_connection_key.
        /// </summary>
        public static string conf_connection => "Připojení";
        public static string conf_connection_address => "Adresa serveru XMLgate";
        public static string conf_connection_port => "Port";
        public static string conf_connection_key => "Šifrovací klíč";
        public static string conf_device => "Zařízení";
        public static string conf_device_name => "Název zařízení";
        public static string conf_device_lock_config => "Heslo k nastavení";
        public static string conf_reader_barcode => "Čtečka čárových kódů";
        public static string conf_reader_barcode_enable => "Používat čtečku";
        public static string conf_reader_broadcast => "Broadcast";
        public static string conf_reader_broadcast_data => "Broadcast / data";
        public static string conf_reader_data => "Data";
        public static string conf_log => "Logování";
        public static string conf_log_enable => "Zapnout logování";
        public static string conf_log_clear => "Smazat logy";
        public static string conf_log_send => "Odeslat logy";
    }
}
