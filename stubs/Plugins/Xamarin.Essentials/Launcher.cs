// Stand-in for Xamarin.Essentials: Launcher, Browser and VersionTracking. Opening a link or a file is the platform's:
// it is reported through the UI loop's report (the start prints it).
using System;
using System.Reflection;
using System.Threading.Tasks;
using Xamarin.Forms.Platform;

namespace Xamarin.Essentials
{
    public enum BrowserLaunchMode { SystemPreferred, External }

    public class ReadOnlyFile
    {
        public ReadOnlyFile(string fullPath) => FullPath = fullPath;
        public string FullPath { get; }
    }

    public class OpenFileRequest
    {
        public ReadOnlyFile File { get; set; }
    }

    public static class Launcher
    {
        public static Task OpenAsync(Uri uri)
        {
            MainLoop.Report("open " + uri);
            return Task.CompletedTask;
        }

        public static Task OpenAsync(OpenFileRequest request)
        {
            if (!System.IO.File.Exists(request.File.FullPath)) throw new System.IO.FileNotFoundException(request.File.FullPath);
            MainLoop.Report("open file " + request.File.FullPath);
            return Task.CompletedTask;
        }
    }

    public static class Browser
    {
        public static Task OpenAsync(string uri, BrowserLaunchMode launchMode) => OpenAsync(new Uri(uri), launchMode);

        public static Task OpenAsync(Uri uri, BrowserLaunchMode launchMode) => Launcher.OpenAsync(uri);
    }

    public static class VersionTracking
    {
        // The version of the app that runs: the version of the program that started it.
        public static string CurrentVersion => (Assembly.GetEntryAssembly() ?? typeof(VersionTracking).Assembly).GetName().Version.ToString();
    }
}
