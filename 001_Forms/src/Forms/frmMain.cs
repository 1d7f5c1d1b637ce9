/*
 * Builds the main page in code: a row with login buttons for the operator and the foreman and a
 * settings button, a red status line, a busy indicator, a scrollable list of orders with a "load
 * more" button, and a version label. One MainForm instance is the page's binding context, so every
 * label and button binds to its properties and commands by name. Tapping an order row runs that
 * same MainForm's VybratObjednavkuCommand with the row's order. Data is loaded through
 * MainForm.Init when the page appears, not in the constructor.
 */
using System;
using TorteFen;
using Xamarin.Forms;

namespace GarbeBex.Forms
{
    /// <summary>Hlavní stránka: přihlášení obsluhy a mistra, nastavení a seznam objednávek k výrobě.</summary>
    public class frmMain : ContentPage
    {
        private readonly MainForm FData;

        public frmMain()
        {
            Title = "GarbeBex";
            // Created before any binding is set up, so the bindings below and the row template's
            // tap binding have a source.
            FData = new MainForm(this);
            BindingContext = FData;

            var lblStatus = new Label { TextColor = Color.Red, FontAttributes = FontAttributes.Bold };
            // Binding paths come from nameof, so renaming a MainForm property changes the path
            // here as well.
            lblStatus.SetBinding(Label.TextProperty, nameof(MainForm.StatusText));

            var lblVerze = new Label { HorizontalOptions = LayoutOptions.End };
            lblVerze.SetBinding(Label.TextProperty, nameof(MainForm.AppVer));

            var cvObjednavky = new CollectionView { SelectionMode = SelectionMode.None, ItemTemplate = new DataTemplate(CreateObjednavkaView) };
            cvObjednavky.SetBinding(ItemsView.ItemsSourceProperty, nameof(MainForm.SeznamObjednavek));

            // Each press passes the fixed parameter true to LoadDataCommand.
            var btnDalsi = new Button { Text = "Načíst další", CommandParameter = true };
            btnDalsi.SetBinding(Button.CommandProperty, nameof(MainForm.LoadDataCommand));

            // IsRunning stays true, so the IsWorking binding on visibility alone shows or hides
            // the spinner.
            var indicator = new ActivityIndicator { IsRunning = true };
            indicator.SetBinding(IsVisibleProperty, nameof(MainForm.IsWorking));

            Content = new StackLayout
            {
                Padding = new Thickness(10),
                Children =
                {
                    new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Children =
                        {
                            CreateLoginButton("btnPracovnik", "pracovnik", nameof(MainForm.PracovnikJmeno), "Obsluha"),
                            CreateLoginButton("btnMistr", "mistr", nameof(MainForm.MistrJmeno), "Mistr"),
                            CreateButton("btnNastaveni", "Nastavení", nameof(MainForm.NastaveniCommand)),
                        }
                    },
                    lblStatus,
                    indicator,
                    new ScrollView { Content = new StackLayout { Children = { cvObjednavky, btnDalsi } } },
                    lblVerze,
                }
            };
        }

        private static Button CreateButton(string AName, string AText, string ACommand)
        {
            var btn = new Button { AutomationId = AName, Text = AText };
            btn.SetBinding(Button.CommandProperty, ACommand);
            return btn;
        }

        /// <summary>
        /// Both login buttons run PrihlasitOdhlasitCommand, and the parameter "pracovnik" or
        /// "mistr" tells them apart. The text shows the bound name, e.g. "Mistr: {name}", or
        /// "Mistr: nepřihlášen" while the name is null.
        /// </summary>
        private static Button CreateLoginButton(string AName, string ATyp, string AJmeno, string APopisek)
        {
            // Text starts as null because the binding set below supplies it.
            var btn = CreateButton(AName, null, nameof(MainForm.PrihlasitOdhlasitCommand));
            btn.CommandParameter = ATyp;
            btn.SetBinding(Button.TextProperty, new Binding(AJmeno, stringFormat: APopisek + ": {0}") { TargetNullValue = APopisek + ": nepřihlášen" });
            return btn;
        }

        /// <summary>
        /// Row template: a grid with four columns in star widths 1:2:2:1 and one HTML label per
        /// column.
        /// </summary>
        private object CreateObjednavkaView()
        {
            var grid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                },
                Padding = new Thickness(5)
            };
            string[] aPole = { nameof(Objednavka.Cislo), nameof(Objednavka.Zakaznik), nameof(Objednavka.Produkt), nameof(Objednavka.MnozstviHtml) };
            for (int i = 0; i < aPole.Length; i++)
            {
                // The Html text type lets bound values such as MnozstviHtml carry markup.
                var lbl = new Label { TextType = TextType.Html };
                lbl.SetBinding(Label.TextProperty, aPole[i]);
                // Add(view, column, row) puts label i in column i of the only row.
                grid.Children.Add(lbl, i, 0);
            }
            var tap = new TapGestureRecognizer();
            // The source is set to FData explicitly, because inside the template the binding
            // context is the order row, not MainForm.
            tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(nameof(MainForm.VybratObjednavkuCommand), source: FData));
            // "." passes the whole row object, the order, as the command parameter.
            tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
            grid.GestureRecognizers.Add(tap);
            return grid;
        }

        /// <summary>
        /// The override has to be async void to await Init. It runs each time the page is shown,
        /// including on return to it from a page above it on the navigation stack.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            await FData.Init();
        }
    }
}
