/*
 * A settings page that binds to itself and passes barcode reader options straight through to
 * App.Conf. Each setter raises change notifications, so the derived enable flags refresh when
 * their inputs change. App.Conf saves everything when the page disappears. A command lists paired
 * Bluetooth devices and stores the chosen name. Other handlers show the password while its button
 * is held, toggle a named switch from its label, change the password, and clear or send logs.
 */
using CommunityToolkit.Mvvm.Input;
using TorteFen;
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarbeBex.Forms
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class frmNastaveni : ContentPage
	{
		/// <summary>
		/// Starts true so the password is hidden until the show button is pressed.
		/// </summary>
		private bool FHidePassword = true;
		public bool HidePassword { get => FHidePassword; set { OnPropertyChanging(); FHidePassword = value; OnPropertyChanged(); } }

		/// <summary>
		/// The Barcode properties below read App.Conf directly, without a null check.
		/// </summary>
		public bool HasBarcode => App.Conf != null;

		/// <summary>
		/// Also notifies the two derived flags, because both depend on this value and BarcodeUseBt.
		/// </summary>
		public bool BarcodeEnable { get => App.Conf.BarcodeEnable; set { App.Conf.BarcodeEnable = value; OnPropertyChanged(); OnPropertyChanged(nameof(BarcodeBroadcastEnable)); OnPropertyChanged(nameof(BarcodeBtEnable)); } }

		public bool BarcodeUseBt { get => App.Conf.BarcodeUseBt; set { App.Conf.BarcodeUseBt = value; OnPropertyChanged(); OnPropertyChanged(nameof(BarcodeBroadcastEnable)); OnPropertyChanged(nameof(BarcodeBtEnable)); } }

		public string BarcodeBtName { get => App.Conf.BarcodeBtName; set { App.Conf.BarcodeBtName = value; OnPropertyChanged(); } }

		public string BarcodeBroadcast { get => App.Conf.BarcodeBroadcast; set { App.Conf.BarcodeBroadcast = value; OnPropertyChanged(); } }

		public string BarcodeData { get => App.Conf.BarcodeData; set { App.Conf.BarcodeData = value; OnPropertyChanged(); } }

		/// <summary>
		/// Enabled without Bluetooth gives broadcast true and Bt false; enabled with Bluetooth
		/// gives the reverse; disabled makes both false.
		/// </summary>
		public bool BarcodeBroadcastEnable => BarcodeEnable && !BarcodeUseBt;

		public bool BarcodeBtEnable => BarcodeEnable && BarcodeUseBt;

		private AsyncRelayCommand FBtListCommand;
		/// <summary>
		/// Created on first access, then reused.
		/// </summary>
		public IAsyncRelayCommand BtListCommand { get => FBtListCommand ?? (FBtListCommand = new AsyncRelayCommand(ShowBtList)); }

		public frmNastaveni()
		{
			InitializeComponent();

			// The page is its own binding source, so XAML binds to these properties.
			BindingContext = this;
		}

		protected override void OnDisappearing()
		{
			App.Conf.SaveConfig();

			base.OnDisappearing();
		}

		private async Task ShowBtList()
		{
			try
			{
				var xList = App.Conf.GetPairedBTDevices();
				if ((xList == null) || (xList.Count == 0))
				{
					await App.Conf.DoLogError(@$"{nameof(ShowBtList)}", "Nebylo nalezeno žádné spárované zařízení!");
					return;
				}

				// Stays -1 (no preselection) unless the stored name is non-empty and matches a
				// device; with duplicate names, the first match wins.
				var xSel = -1;
				if ((BarcodeBtName.ToStringDef("") != "") && (xList.Any(x => (x.Name == BarcodeBtName))))
					xSel = Array.IndexOf(xList.Select(x => (x.Name)).ToArray(), BarcodeBtName);

				var xModal = await MessageBoxEx.Select(this, xList, "Vyberte čtečku", xSel);
				// Only OK stores the name, through the setter into App.Conf.
				if (xModal.Item1 == DialogResult.OK)
					BarcodeBtName = xModal.Item2.Name;
			}
			catch (Exception ex)
			{
				await App.Conf.DoLogError(ex, @$"{nameof(ShowBtList)}", @$"");
			}
		}

		private void btnPasswordShow_Pressed(object sender, EventArgs e)
		{
			HidePassword = false;
		}

		private void btnPasswordShow_Released(object sender, EventArgs e)
		{
			HidePassword = true;
		}

		private void lblSwitch_Tapped(object sender, EventArgs e)
		{
			try
			{
				if (sender is Label)
				{
					// Reads the switch name from the CommandParameter of the label's first
					// TapGestureRecognizer, or "" if there is none.
					var xSwitchName = (((sender as Label).GestureRecognizers?.FirstOrDefault(x => x is TapGestureRecognizer) as TapGestureRecognizer)?.CommandParameter).ToStringDef("");
					if (xSwitchName != "")
					{
						var xSwitch = (Switch)FindByName(xSwitchName);

						if (xSwitch != null)
							xSwitch.IsToggled = !xSwitch.IsToggled;
					}
				}
			}
			catch { };
		}

		private async void lblChangePassword_Tapped(object sender, EventArgs e)
		{
			var xRes = await MessageBoxEx.ChangePassword(this, App.Conf, edtPswdSetup.Text, false);
			// Item1 true means Item2 holds the new password.
			if (xRes.Item1)
				edtPswdSetup.Text = xRes.Item2;
		}

		private void btnLogClear_Pressed(object sender, EventArgs e)
		{
			App.Conf.ClearLogs();
		}

		private async void btnLogSend_Pressed(object sender, EventArgs e)
		{
			await App.Conf.SendLogs();
		}
	}
}
