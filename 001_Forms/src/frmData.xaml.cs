using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CommunityToolkit.Mvvm.Input;

using WelviNex;
using TorteFen.Dialogs;

using Quatevia.Data;
using TorteFen;
using TorteFen.Rest;
using TorteFen.Model;

#nullable enable

namespace GarbeBex.Forms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class frmData : ContentPage
    {
    }
}
