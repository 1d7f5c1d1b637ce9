using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CommunityToolkit.Mvvm.Input;

using WelviNex;

using TorteFen;

#nullable enable

namespace GarbeBex.Forms
{
    public partial class frmData : ContentPage
    {
    }
}
