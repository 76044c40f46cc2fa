// The Android head's start. Xamarin.Android can't be had here, so this console program does the platform's part on
// the stand-ins, as MainActivity does on a device: it starts the platform, loads the app (new App()) and shows its
// main page; the user's taps and typing come as commands on standard input (see ConsolePlatform).
using System;
using FendaFen.Portable;

namespace Zentaria
{
    public static class MainActivity
    {
        // Options: --photo FILE (the camera's next picture), --scan CODE (the scanner's next code),
        // --file FILE (the file picker's next file); each may be given more than once.
        public static int Main(string[] args)
        {
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--photo": Plugin.Media.CrossMedia.Photos.Enqueue(args[i + 1]); break;
                    case "--scan": ZXing.Mobile.ScannerFeed.Codes.Enqueue(args[i + 1]); break;
                    case "--file": Xamarin.Essentials.FilePicker.Files.Enqueue(args[i + 1]); break;
                    default:
                        Console.Error.WriteLine("usage: Zentaria.Android [--photo FILE] [--scan CODE] [--file FILE] ...");
                        return 2;
                }
            }

            using (var platform = new ConsolePlatform(Console.Out))
            {
                platform.LoadApplication(() => new App());
                platform.Run(Console.In);
            }
            return 0;
        }
    }
}
