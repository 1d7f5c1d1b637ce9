/*
 * Tests MessageBoxEx dialogs on a bare Application, without the app's pages. Spustit gives each
 * test a new app data folder and BaseConfig and starts a NavigationPage around an empty
 * ContentPage on a TextScreen. Each dialog is opened through screen.Invoke with an async lambda
 * that stores the result in a local, so the local stays null while the dialog is open. The test
 * then types and taps through Execute and checks that local, the open overlays and the last toast.
 */
using System;
using System.IO;
using System.Linq;
using TorteFen;
using TorteFen.Resources;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform;
using Xunit;

namespace GarbeBex.Tests
{
    /// <summary>Dialogy MessageBoxEx na stránce, ovládané příkazy textové obrazovky (jako uživatel: psaní, klepnutí).</summary>
    [Collection("UI")]
    public class DialogTests
    {
        private static (TextScreen, ContentPage, BaseConfig) Spustit(StringWriter AVystup)
        {
            // Every call sets a new GUID folder so that one test's saved settings cannot leak into
            // another.
            FileSystem.AppDataDirectory = Path.Combine(Path.GetTempPath(), "garbebex-dlg-" + Guid.NewGuid().ToString("N"));
            var conf = new BaseConfig();
            var page = new ContentPage { Title = "Test" };
            var screen = new TextScreen(AVystup);
            screen.Start(() => new Application { MainPage = new NavigationPage(page) });
            return (screen, page, conf);
        }

        [Fact]
        public void ConstructQuery_Edit_RequiredRefusedThenTypedValueReturned()
        {
            var vystup = new StringWriter();
            var (screen, page, conf) = Spustit(vystup);
            using (screen)
            {
                object[] vysledek = null;
                // "sarze" is the name under which the type command finds the edit box.
                screen.Invoke(async () => vysledek = await MessageBoxEx.ConstructQuery(page, conf, "Šarže")
                    .AddControl(null, null, -1, 1, true, "sarze").AsEdit().ShowDialog());
                string tlacitkoOk = Strings.btn_ok.ToUpper();

                screen.Execute("tap " + tlacitkoOk);
                // OK with the required box empty leaves the popup open and the result unset.
                Assert.True(Application.Overlays.LastOrDefault() is BasePopup, vystup.ToString());
                Assert.Null(vysledek);
                Assert.Equal(Strings.err_required_is_empty, ToastExtensions.Toasts.Last());

                screen.Execute("type sarze L-123");
                screen.Execute("tap " + tlacitkoOk);
                // The dialog returns its result followed by the value of each control, here the
                // typed text.
                Assert.Equal(new object[] { DialogResult.OK, "L-123" }, vysledek);
                Assert.DoesNotContain(Application.Overlays, x => x is BasePopup);

                // povinný je jen výběr ze seznamu: bez výběru se dialog nezavře
                vysledek = null;
                // This combo box is given no name, so it is addressed as ComboBox1.
                screen.Invoke(async () => vysledek = await MessageBoxEx.ConstructQuery(page, conf, "Obal")
                    .AddControl(null, null, -1, 1, true).AsComboBox(new[] { "Krabice", "Paleta" }).ShowDialog());
                screen.Execute("tap " + tlacitkoOk);
                Assert.Null(vysledek);
                screen.Execute("pick ComboBox1 Paleta");
                screen.Execute("tap " + tlacitkoOk);
                // A combo box returns the index of the chosen item: "Paleta" is the second item,
                // so 1.
                Assert.Equal(new object[] { DialogResult.OK, 1 }, vysledek);
            }
        }

        [Fact]
        public void CheckPassword_WrongThenRight()
        {
            var vystup = new StringWriter();
            var (screen, page, conf) = Spustit(vystup);
            using (screen)
            {
                bool? ok = null;
                // The stored password is passed encrypted; CheckPassword compares the typed text
                // with it and returns false on a mismatch.
                screen.Invoke(async () => ok = await MessageBoxEx.CheckPassword(page, conf, "tajne".Encrypt()));
                screen.Execute("type Edit1 spatne");
                screen.Execute("tap " + Strings.btn_ok.ToUpper());
                // A wrong password closes the dialog with false and a toast.
                Assert.False(ok, vystup.ToString());
                Assert.Equal(Strings.err_pswd_wrong, ToastExtensions.Toasts.Last());

                ok = null;
                screen.Invoke(async () => ok = await MessageBoxEx.CheckPassword(page, conf, "tajne".Encrypt()));
                screen.Execute("type Edit1 tajne");
                screen.Execute("tap " + Strings.btn_ok.ToUpper());
                Assert.True(ok, vystup.ToString());

                // povinné heslo: nové neprázdné heslo se uloží bez dotazu na zrušení
                Tuple<bool, string> zmena = null;
                // With an empty current password and true as the last argument, the new password
                // is typed into Edit2 and Edit3 alike.
                screen.Invoke(async () => zmena = await MessageBoxEx.ChangePassword(page, conf, "", true));
                screen.Execute("type Edit2 nove");
                screen.Execute("type Edit3 nove");
                screen.Execute("tap " + Strings.btn_ok.ToUpper());
                // The result holds true and the new password already encrypted, the form in which
                // it is stored.
                Assert.Equal(Tuple.Create(true, "nove".Encrypt()), zmena);
            }
        }
    }
}
