using System;
using System.Text;

namespace GarbeBex.Droid
{
    /// <summary>
    /// Start program: does what the Android head's MainActivity does (Forms.Init, XCT init, NFC init,
    /// LoadApplication(new App())) and hands the screen and the input to the stand-in platform's text screen.
    /// </summary>
    public static class MainActivity
    {
        public static void Main(string[] args)
        {
            Console.OutputEncoding = Encoding.UTF8;
            Xamarin.Forms.Forms.Init();
            Xamarin.CommunityToolkit.Helpers.XCT.Init();
            Plugin.NFC.CrossNFC.Init();
            Xamarin.Forms.Platform.TextScreen.Run(() => new App(), Console.In, Console.Out);
        }
    }
}
