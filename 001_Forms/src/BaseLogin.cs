/*
 * Keeps the two login slots shared by pages and toggles them through one command. The values live
 * in static fields on App, so every instance sees the same users. Each setter also raises
 * notifications for the derived name property. IsWorking is a busy flag: ControlsEnabled is its
 * inverse, and subclasses react to it through the virtual IsWorkingChanged.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using GarbeBex.Forms;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using TorteFen;
using TorteFen.Resources;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace GarbeBex
{
    public partial class BaseLogin : ObservableObject
    {
		#region Pole

		internal ContentPage FPage;

		/// <summary>
		/// Setting IsWorking also notifies ControlsEnabled, so bound controls disable and enable
		/// together with it.
		/// </summary>
		[ObservableProperty] [NotifyPropertyChangedFor(nameof(ControlsEnabled))] public partial bool IsWorking { get; set; } = false;
		partial void OnIsWorkingChanged(bool value) { IsWorkingChanged(value); }
		/// <summary>
		/// Override point for subclasses, so they need not touch the generated partial hook;
		/// MainForm uses it to stop and restart its timer.
		/// </summary>
		protected virtual void IsWorkingChanged(bool value) { }
		public bool ControlsEnabled => !IsWorking;

		/// <summary>
		/// The setter notifies only this instance's bindings. Other instances must re-raise these
		/// notifications themselves, as MainForm.Init does.
		/// </summary>
		public PrihlasenyUzivatelEx Pracovnik
		{
			get { return App.Pracovnik; }
			set
			{
				App.Pracovnik = value;
				OnPropertyChanged(nameof(Pracovnik));
				OnPropertyChanged(nameof(PracovnikJmeno));
			}
		}
		public string PracovnikJmeno => App.Pracovnik?.celeJmeno;

		public PrihlasenyUzivatelEx Mistr
		{
			get { return App.Mistr; }
			set
			{
				App.Mistr = value;
				OnPropertyChanged(nameof(Mistr));
				OnPropertyChanged(nameof(MistrJmeno));
			}
		}
		public string MistrJmeno => App.Mistr?.celeJmeno;

		#endregion
		#region Akce

		[RelayCommand]
		private async Task PrihlasitOdhlasit(string ATyp)
		{
			IsWorking = true;
			try
			{
				// "mistr" picks the Mistr slot; any other value, null included, goes to Pracovnik.
				// A filled slot is cleared (logout); an empty one receives the dialog's result.
				switch (ATyp)
				{
					case "mistr":
						if (Mistr != null)
							Mistr = null;
						else
							Mistr = await dlgLogin.Prihlasit(FPage, "Mistr");
						break;
					default:
						if (Pracovnik != null)
							Pracovnik = null;
						else
							Pracovnik = await dlgLogin.Prihlasit(FPage, "Obsluha");
						break;
				}
			}
			finally { IsWorking = false; }
		}

		#endregion

		public BaseLogin(ContentPage APage)
		{
			FPage = APage;
		}
	}
}
