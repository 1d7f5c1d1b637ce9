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
            // --backup <url>: the backup server that "send logs" uses (on this machine the backup server stand-in)
            var i = Array.IndexOf(args, "--backup");
            var backup = i >= 0 && i + 1 < args.Length ? args[i + 1] : null;
            Xamarin.Forms.Platform.TextScreen.Run(() =>
            {
                var app = new App();
                if (backup != null)
                    App.Conf.BackupAdresa = backup;
                return app;
            }, Console.In, Console.Out);
        }
    }
}
