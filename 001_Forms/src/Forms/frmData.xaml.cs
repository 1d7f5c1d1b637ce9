/*
 * Shows an order's data through a MainData object that the constructor builds from the order and
 * sets as the binding context. While the page is visible, a Bluetooth barcode reader runs if the
 * configuration allows it. Each scan is passed to FormData. The back button is routed to
 * FormData.Prerusit.
 */
using TorteFen;
using Plugin.NFC;
using Xamarin.CommunityToolkit.Behaviors;
using Xamarin.CommunityToolkit.Behaviors.Internals;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CommunityToolkit.Mvvm.Input;
using WelviNex;

namespace GarbeBex.Forms
{
    /// <summary> Form for working with the data of an order. </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class frmData : ContentPage
    {
        /// <summary> Data for the form. </summary>
        public MainData FormData { get; }


        /// <summary> Constructor. </summary>
        /// <param name="AObjednavka"> Order. </param>
        public frmData(Objednavka AObjednavka)
        {
            InitializeComponent();
            // Must follow InitializeComponent, because cvPalety exists only after the XAML has
            // loaded.
            cvPalety.ItemTemplate = CreatePaletaTemplate();

            FormData = new MainData(this, AObjednavka);
            // Runs before BindingContext is set.
            FormData.LoadObalyCommand.Execute(null);
            BindingContext = FormData;
        }

        protected override bool OnBackButtonPressed()
        {
            FormData.Prerusit();
            // Returning true cancels the platform's default back navigation.
            return true;
        }
        #region bt čtečky čárových kódů
        protected override void OnAppearing()
        {
            base.OnAppearing();

            try
            {
                // Starts only when barcodes are enabled, Bluetooth mode is on and a device name is
                // set; any exception is swallowed so the page still appears.
                if (App.Conf.BarcodeEnable && App.Conf.BarcodeUseBt && App.Conf.BarcodeBtName.ToStringDef("") != "")
                    App.Conf.StartBTReader(OnBarcode, App.Conf.BarcodeBtName, 200, false);
            }
            catch
            {
            }
        }
        protected override void OnDisappearing()
        {
            try
            {
                // Uses the same condition as OnAppearing, so a stop only follows a matching start.
                if (App.Conf.BarcodeEnable && App.Conf.BarcodeUseBt && App.Conf.BarcodeBtName.ToStringDef("") != "")
                    App.Conf.StopBTReader();
            }
            catch
            {
            }

            base.OnDisappearing();
        }
        /// <summary> Passes BT reader data to form data. </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnBarcode(object sender, BarcodeEventArgs e)
        {
            // Only the scanned text is forwarded; the sender is ignored.
            FormData.OnBarcode(e.Barcode);
        }
        #endregion

    }
}
