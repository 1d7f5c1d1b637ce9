/*
 * Builds in code the views of the pallet list. CreatePaletaTemplate gives a DataTemplate whose
 * view is a grid bound to one pallet, showing its number, its status hint and its item rows, plus
 * a balancing button bound to the nearest ancestor MainData. Each item row is loaded from the
 * nested PaletaRowTemplate, with page elements passed in as parents for resource lookup. The inner
 * list's height is bound to a pallet value, so it grows with its rows.
 */
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using TorteFen;


namespace GarbeBex.Forms
{
	public partial class frmData : ContentPage
	{
		private sealed partial class PaletaTemplates
		{
			internal sealed partial class PaletaRowTemplate
			{
				/// <summary> Nadřazené prvky, v jejichž zdrojích se hledají zdroje šablony. </summary>
				internal object[] parentValues = new object[0];
			}
		}

		/// <summary>
		/// A new template object is made for every row view, so each row gets its own parent array:
		/// the pallet list, the page content and the page, in that order.
		/// </summary>
		private object CreatePolozkaView()
		{
			return new PaletaTemplates.PaletaRowTemplate { parentValues = new object[] { cvPalety, Content, this } }.LoadDataTemplate();
		}

		/// <summary>
		/// The factory delegate means CreatePaletaView runs for each pallet view the list creates,
		/// so no grid or label is shared between pallets.
		/// </summary>
		private DataTemplate CreatePaletaTemplate()
		{
			return new DataTemplate(CreatePaletaView);
		}

		private object CreatePaletaView()
		{
			// The three star columns share the width 0.75 : 0.5 : 2. With 650 units to share they
			// come out 150, 100 and 400. The first row holds the number, the status and the
			// button; the auto-sized second row holds the item list.
			var grid = new Grid
			{
				ColumnDefinitions = new ColumnDefinitionCollection
				{
					new ColumnDefinition { Width = new GridLength(0.75, GridUnitType.Star) },
					new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star) },
					new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) }
				},
				RowDefinitions = new RowDefinitionCollection
				{
					new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
					new RowDefinition { Height = GridLength.Auto }
				},
				RowSpacing = 0,
				Padding = new Thickness(5)
			};

			// The backdrop spans both rows and all columns and is added first, so every later
			// child is drawn over it.
			var pozadi = new BoxView { Opacity = 0.65 };
			Grid.SetRowSpan(pozadi, 2);
			Grid.SetColumnSpan(pozadi, 3);
			// A dynamic resource, so the backdrop follows later changes to the application's
			// myTextColor entry instead of copying it once.
			pozadi.SetDynamicResource(BoxView.ColorProperty, "myTextColor");
			grid.Children.Add(pozadi);

			var lblCislo = new Label
			{
				Margin = new Thickness(10),
				FontAttributes = FontAttributes.Bold
			};
			// D3 pads the number to three digits: Cislo 7 shows as "Paleta: 007", while 1234 keeps
			// all four digits.
			lblCislo.SetBinding(Label.TextProperty, new Binding("Cislo", stringFormat: "Paleta: {0:D3}"));
			grid.Children.Add(lblCislo);

			var lblStatus = new Label
			{
				Margin = new Thickness(5),
				FontSize = 22,
				FontAttributes = FontAttributes.Bold,
				TextColor = Color.Red,
				MaxLines = 2,
				HorizontalOptions = LayoutOptions.Fill,
				VerticalOptions = LayoutOptions.Fill
			};
			Grid.SetColumn(lblStatus, 1);
			lblStatus.SetBinding(Label.TextProperty, new Binding("StatusTextHint"));
			grid.Children.Add(lblStatus);

			var btnDorovnani = new alnenexAwesomeButton
			{
				Margin = new Thickness(10),
				Text = "Dorovnání palet",
				HorizontalOptions = LayoutOptions.End
			};
			Grid.SetColumn(btnDorovnani, 2);
			// The row's binding context is the pallet, so these three bindings look upward for the
			// nearest BindingContext of type MainData to read its editing flag, its visibility
			// flag and its command.
			btnDorovnani.SetBinding(VisualElement.IsEnabledProperty, new Binding("PovolitEditaci",
				source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(MainData))));
			btnDorovnani.SetBinding(VisualElement.IsVisibleProperty, new Binding("ZobrazitDorovnani",
				source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(MainData))));
			btnDorovnani.SetBinding(Button.CommandProperty, new Binding("DorovnaniPaletCommand",
				source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(MainData))));
			grid.Children.Add(btnDorovnani);

			var cvPolozky = new CollectionView
			{
				Margin = new Thickness(10),
				SelectionMode = SelectionMode.None,
				BackgroundColor = Color.Transparent,
				VerticalOptions = LayoutOptions.Start
			};
			Grid.SetRow(cvPolozky, 1);
			Grid.SetColumnSpan(cvPolozky, 3);
			// Polozky is an ObservableCollection, so rows added later, such as the remainder row
			// from a lowered quantity, appear without rebinding.
			cvPolozky.SetBinding(ItemsView.ItemsSourceProperty, new Binding("Polozky", BindingMode.OneWay));
			// VelikostPolozek is the row count times 60, so three rows request 180 units.
			// DataPaleta raises it whenever a row is added.
			cvPolozky.SetBinding(VisualElement.HeightRequestProperty, new Binding("VelikostPolozek", BindingMode.OneWay));
			cvPolozky.ItemTemplate = new DataTemplate(CreatePolozkaView);
			grid.Children.Add(cvPolozky);

			return grid;
		}
	}
}
