/*
 * A login popup that takes a PIN from an on-screen keypad or from an NFC tag's serial number,
 * checks it through App.Conf and closes with the logged-in user as its result. NFC listening
 * starts when the popup opens and stops on dismissal or on a successful login. Keypad commands and
 * NFC reads both go through KeypadPressed, whose IsWorking busy flag makes overlapping presses be
 * ignored. Prihlasit shows the popup and awaits that result.
 */
using Plugin.NFC;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.CommunityToolkit.UI.Views;
using CommunityToolkit.Mvvm.Input;
using TorteFen;
using TorteFen.Resources;
using Xamarin.Essentials;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace GarbeBex.Forms
{
	public partial class dlgLogin : Popup<PrihlasenyUzivatelEx>
	{
		// ==========================================================================
		private IAsyncRelayCommand<string> FKeypadCommand;
		/// <summary>
		/// Created on first access; each keypad button passes its key string, which is a digit,
		/// "clear", "backspace" or "login".
		/// </summary>
		public IAsyncRelayCommand<string> KeypadCommand => FKeypadCommand ??= new AsyncRelayCommand<string>(async (AData) => await KeypadPressed(AData));
		
		// ==========================================================================
		public string AppVer => "v" + Xamarin.Essentials.AppInfo.VersionString;

		public string Popisek { get; }

		private bool FIsWorking;
		public bool IsWorking
		{
			get => FIsWorking;
			set { FIsWorking = value; OnPropertyChanged(nameof(IsWorking)); }
		}

		private bool FLoginEnabled;
		public bool LoginEnabled
		{
			get => FLoginEnabled;
			set { FLoginEnabled = value; OnPropertyChanged(nameof(LoginEnabled)); }
		}

		// ==========================================================================
		public dlgLogin(string APopisek)
		{
			InitializeComponent();
			Popisek = APopisek;
			BindingContext = this;

			// registrace nfc eventu pri zobrazeni
			Opened += (e, i) =>
			{
				// While subscribing, IsWorking is true, so keypad presses arriving in the meantime
				// are dropped by KeypadPressed.
				IsWorking = true;
				try
				{
					if (CrossNFC.IsSupported)
					{
						try
						{
							// Any NFC failure is swallowed, leaving keypad entry usable.
							CrossNFC.Current.OnMessageReceived += OnNfcMessageReceived;
							CrossNFC.Current.StartListening();
						}
						catch { }
					}
				} finally { IsWorking = false; }
			};

			// odregistrace nfc eventu pri skryti
			Dismissed += (e, i) => UnregNfc();
		}

		// ===============================================================================================
		private void UnregNfc()
		{
			if (CrossNFC.IsSupported)
			{
				try
				{
					CrossNFC.Current.StopListening();
					CrossNFC.Current.OnMessageReceived -= OnNfcMessageReceived;
				}
				catch { }
			}
		}

		// ===============================================================================================
		private async void OnNfcMessageReceived(ITagInfo tagInfo)
		{
			// The tag's serial number serves as the PIN, and ANfc is passed as true so CheckLogin
			// knows the source and the field is cleared afterwards.
			edtPin.Text = tagInfo.SerialNumber;
			await KeypadPressed("login", true);
		}

		// ===============================================================================================
		private async Task KeypadPressed(string AData, bool ANfc = false)
		{
			if (IsWorking) return; // pokud se uz neco dela, tak nic nedelam!
			IsWorking = true;
			try
			{
				// vycistit
				if (AData == "clear")
				{
					edtPin.Text = "";
				}
				// zmazat
				else if (AData == "backspace")
				{
					// For example, "123" becomes "12", while an empty or null text stays "".
					edtPin.Text = edtPin.Text.ToStringDef() == "" ? "" : edtPin.Text.Substring(0, edtPin.Text.Length - 1);
				}
				// prihlaseni
				else if (AData == "login")
				{
					// overeni/inicializace konfigu
					if (App.Conf == null) { await Application.Current.MainPage.DisplayToastAsync(Strings.err_null_config); return; }

					// test pripojeni k Pohode
					var bServerOnline = await App.Conf.CheckConnectionToPohodaAsync(false);
					if (!bServerOnline) return; // pokud neni syska dostupna, tak se nic nedela!
					if (edtPin.Text.ToStringDef() == "")
					{
						App.Conf.DoLogError("btnLogin_Click", Strings.err_login_pin_empty, null);
						return;
					}

					// vyhledani uzivatele podle zadaneho pinu
					if (!App.Conf.CheckLogin(edtPin.Text, ANfc))
					{
						edtPin.Text = null;
						App.Conf.DoLogError("btnLogin_Click", Strings.err_login_pin_wrong, null);
						return;
					}
					edtPin.Text = null;

					// uspesne prihlasen => vracim aktivni
					var oResult = App.Conf.ActiveUser;
					// ActiveUser is cleared after it is read, so the user is handed back only
					// through the popup's result and is not left in the shared config.
					App.Conf.ActiveUser = null;
					// Listening stops before Dismiss, and Dismissed calls UnregNfc again; both
					// calls sit inside try/catch.
					UnregNfc();
					Dismiss(oResult);
				}
				// klik na tlacitko s cislem, na konec textboxu prida znak
				else
				{
					// Any other key is appended as typed, so "12" followed by "3" gives "123".
					edtPin.Text += AData;
				}
			}
			finally
			{
				IsWorking = false;
				// After an NFC attempt the serial number is cleared even if the server was offline
				// or the login failed.
				if (ANfc) edtPin.Text = null;
			}
		}

		// ==================================================================================
		public static async Task<PrihlasenyUzivatelEx> Prihlasit(Page AOwner, string APopisek) => await AOwner.Navigation.ShowPopupAsync(new dlgLogin(APopisek));
	}
}
