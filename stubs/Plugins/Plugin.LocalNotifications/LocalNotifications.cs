// Stand-in for Plugin.LocalNotifications (Xam.Plugins.Notifier): a notification is printed, through the UI loop's
// report ("notification TITLE: BODY"); one given a time is printed when that time comes.
using System;
using System.Threading.Tasks;
using Plugin.LocalNotifications.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Platform;

namespace Plugin.LocalNotifications
{
    public static class CrossLocalNotifications
    {
        public static ILocalNotifications Current { get; } = new Printer();

        sealed class Printer : ILocalNotifications
        {
            public Task Show(string title, string body, int id, DateTime notifyTime)
            {
                var wait = notifyTime - DateTime.Now;
                if (wait <= TimeSpan.Zero) return Show(title, body, id, "");
                Device.StartTimer(wait, () => { Show(title, body, id, ""); return false; });
                return Task.CompletedTask;
            }

            public Task Show(string title, string body, long id, string tag)
            {
                MainLoop.Report("notification " + title + ": " + body);
                return Task.CompletedTask;
            }
        }
    }
}

namespace Plugin.LocalNotifications.Abstractions
{
    public interface ILocalNotifications
    {
        Task Show(string title, string body, int id, DateTime notifyTime);
        Task Show(string title, string body, long id, string tag);
    }
}
