using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading;
using FendaFen.Portable;
using FendaFen.Portable.Idiomas;
using FendaFen.Server;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Xamarin.Forms.Internals;
using Zentaria;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FendaFen.Tests
{
    // The app as the start runs it (ConsolePlatform + new App()), against the plant server's replacement on a loopback
    // port of its own, with the plant of seed.json.
    public sealed class AppSession : IDisposable
    {
        readonly WebApplication server;

        // The plant's recent history is seeded relative to now; so that the day and the shift that the screens show hold
        // it whatever the hour the tests run at, the tests' local time is about midday.
        static AppSession()
        {
            // The zone that puts local time at noon now: at 20:00 UTC the offset is -8 and the
            // zone is "Etc/GMT+8", whose sign is reversed, so it is UTC-8 and local time is 12:00.
            // At 00:00 UTC the zone is "Etc/GMT-12", which is UTC+12.
            int offset = 12 - DateTime.UtcNow.Hour;
            Environment.SetEnvironmentVariable("TZ", offset == 0 ? "Etc/GMT" : $"Etc/GMT{(offset > 0 ? "-" : "+")}{Math.Abs(offset)}");
            // Without clearing, TimeZoneInfo.Local keeps the zone it read before TZ changed.
            TimeZoneInfo.ClearCachedData();
        }

        // The plant is seed.json, changed first by "plant" if given (a configuration switch, a machine's field ...).
        // stored: the app starts with what an earlier run stored (Application.Properties); else as just installed.
        public AppSession(Action<JsonObject> plant = null, bool stored = false)
        {
            // The file is kept only when asked for. Otherwise a file an earlier session left would
            // make this one start as a returning install.
            if (!stored && File.Exists(Xamarin.Forms.Application.PropertiesPath)) File.Delete(Xamarin.Forms.Application.PropertiesPath);
            // No watching of the settings files: each session's watcher would take one of the few the system allows.
            server = PlantServer.Create(new[] { "--urls", "http://127.0.0.1:0", "--Logging:LogLevel:Default=Warning", "--hostBuilder:reloadConfigOnChange=false" });
            // Written before the server starts, so the very first request already sees the changed
            // plant.
            if (plant != null) Plant.Write(plant);
            server.StartAsync().GetAwaiter().GetResult();
            // Read after StartAsync, because only then does Urls hold the port the system picked.
            // It ends in exactly one slash.
            string address = server.Urls.First().TrimEnd('/') + "/";
            // Both servers the app knows of point at this one.
            Environment.SetEnvironmentVariable("FENDAFEN_SERVIDOR", address);
            Environment.SetEnvironmentVariable("FENDAFEN_SERVIDOR2", address);
            // MessagingCenter is static, so subscribers of an earlier session's app would
            // otherwise still get this one's messages.
            Xamarin.Forms.MessagingCenter.ClearSubscribers();
            Platform = new ConsolePlatform(Output);
            Platform.LoadApplication(() => new App());
        }

        public StringWriter Output { get; } = new StringWriter();
        public ConsolePlatform Platform { get; }

        public void Do(params string[] commands)
        {
            foreach (var command in commands) Platform.Execute(command);
        }

        // The screen once it shows what is awaited (the app's calls to the server take their time).
        public string ScreenWhen(Func<string, bool> shows)
        {
            string screen = Platform.Screen();
            // At most 100 waits of 100 ms, about 10 s. On timeout the last screen is returned
            // anyway, so the caller's assert is what fails.
            for (int i = 0; i < 100 && !shows(screen); i++)
            {
                Thread.Sleep(100);
                screen = Platform.Screen();
            }
            return screen;
        }

        // Logs in as a user of the plant: the shift screen shows.
        public string LogIn(string user = "ana", string password = "ana123")
        {
            Do("set lbl_UserID 1", "set lbl_Username " + user, "set lbl_Password " + password, "tap Btn_signin");
            // The shift screen counts as shown only once its first row is listed.
            return ScreenWhen(s => s.StartsWith("== Turnos") && s.Contains("1. "));
        }

        // Starts the shift on the machines of these rows of the shift screen (the hours the popup proposes; the machine's
        // notes that show are ignored), then goes on to the machines screen once it lists the machines.
        public string StartShift(params int[] rows)
        {
            foreach (int row in rows)
            {
                Do($"pick MaquinaslogueableslistView {row} Comenzar turno");
                ScreenWhen(s => s.Contains("Aceptar Turno"));
                Do("tap Aceptar Turno");
                // Rows are indented six spaces. The row is done once the loading popup is gone and
                // its button reads TerminarTurno.
                ScreenWhen(s => !s.Contains("PopUpCargaStack") && s.Split('\n').Any(l => l.StartsWith($"      {row}. ") && l.EndsWith(LangFile.TerminarTurno)));
                while (Alert?.Title == LangFile.Nota) Do("answer " + LangFile.Ignorar);
            }
            Do("tap Aceptar");
            return ScreenWhen(s => s.StartsWith("== Maquinas") && s.Contains("1. "));
        }

        // Opens the machine of this row of the machines screen: the page for its kind shows.
        public string OpenMachine(int row)
        {
            Do($"pick MaquinaslistView {row}");
            return ScreenWhen(s => !s.StartsWith("== Maquinas"));
        }

        public AlertArguments Alert => Platform.Pending as AlertArguments;

        // The plant that the server holds: a test reads what a write left in it, or changes a setting before the app reads it.
        public Plant Plant => (Plant)server.Services.GetService(typeof(Plant));

        public void Dispose()
        {
            Platform.Dispose();
            server.StopAsync().GetAwaiter().GetResult();
            ((IDisposable)server).Dispose();
        }
    }
}
