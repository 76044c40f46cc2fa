/*
 * Drives an AppSession through the app's screens with text commands ("tap", "pick", "set",
 * "answer", "back", "double", "network") and checks both the screen text and the plant's JSON data
 * written through the server. The helpers read plant collections (List, Fichaje), poll until the
 * app's asynchronous writes land (Eventually), and cut numbered rows out of the screen text (Row,
 * Rows). Each test builds its own AppSession and often changes its plant before logging in. Some
 * tests start a second PlantServer whose URL is put in an environment variable. Tests that change
 * the static timer speed or the network state restore it in a finally block.
 */
using System;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading;
using FendaFen.Portable.Idiomas;
using FendaFen.Server;
using Microsoft.AspNetCore.Builder;

namespace FendaFen.Tests
{
    // Start, session and settings: shifts, servers and users, modes and settings, out of workshop, closing sessions.
    public class StartTests
    {
        /// <summary>
        /// Reads the named property of the plant inside its Read call and keeps only the object
        /// elements of that array; a name that is missing or not an array makes the call throw.
        /// </summary>
        static JsonObject[] List(AppSession app, string name) => app.Plant.Read(p => p[name]).AsArray().OfType<JsonObject>().ToArray();

        /// <summary>
        /// Takes the last matching sign-in record, so a test that ends and restarts a shift checks
        /// the newest one; Last throws when nothing matches, which fails the test.
        /// </summary>
        static JsonObject Fichaje(AppSession app, int idMaquina, int numOperario)
            => List(app, "fichajes").Last(f => (int)f["idMaquina"] == idMaquina && (int)f["numOperario"] == numOperario);

        // What the plant holds once the app's calls have reached it.
        static T Eventually<T>(Func<T> read, Func<T, bool> done)
        {
            // One read comes first, then at most 50 more reads with 100 ms sleeps between them, so
            // the wait is about five seconds at most. The last value is returned even if done
            // never held, and the assertion after the call then fails on that value.
            T value = read();
            for (int i = 0; i < 50 && !done(value); i++, value = read()) Thread.Sleep(100);
            return value;
        }

        /// <summary>
        /// A row line is six spaces, the number and ". ", so the prefix is 8 characters plus the
        /// digit count: row 3 strips 9 characters and row 12 strips 10. When no line matches, the
        /// result is null through ?. rather than an exception.
        /// </summary>
        static string Row(string screen, int row) => screen.Split('\n').FirstOrDefault(l => l.StartsWith($"      {row}. "))?.Substring(8 + row.ToString().Length);

        // The rows that a list or picker of the screen shows.
        static string[] Rows(string screen, string name)
            => screen.Split('\n').SkipWhile(l => !l.StartsWith("  " + name + " ")).Skip(1).TakeWhile(l => l.StartsWith("      ")).Select(l => l.Substring(l.IndexOf(". ") + 2)).ToArray();

        // Another server of this machine, with its own plant (changed before the app reaches it).
        static WebApplication OtherServer(string variable, Action<JsonObject> change)
        {
            // Port 0 lets the system pick a free port, so the real address is only known from
            // server.Urls after the start.
            var server = PlantServer.Create(new[] { "--urls", "http://127.0.0.1:0", "--Logging:LogLevel:Default=Warning", "--hostBuilder:reloadConfigOnChange=false" });
            ((Plant)server.Services.GetService(typeof(Plant))).Write(change);
            // The plant is changed before StartAsync, so no request can see the unchanged data.
            server.StartAsync().GetAwaiter().GetResult();
            // TrimEnd plus "/" leaves exactly one trailing slash whatever form Urls gives.
            Environment.SetEnvironmentVariable(variable, server.Urls.First().TrimEnd('/') + "/");
            // The caller owns the server and disposes it with using, which ends it when the test
            // finishes.
            return server;
        }

        /// <summary>
        /// Starts the shift on one row of the Turnos screen and returns only once the loading popup
        /// is gone and that row offers to end the shift, so later steps see the saved state.
        /// </summary>
        static void StartOnTurnos(AppSession app, int row)
        {
            app.Do($"pick MaquinaslogueableslistView {row} Comenzar turno");
            app.ScreenWhen(s => s.Contains("Aceptar Turno"));
            app.Do("tap Aceptar Turno");
            app.ScreenWhen(s => !s.Contains("PopUpCargaStack") && Row(s, row)?.EndsWith(LangFile.TerminarTurno) == true);
        }

        [Fact]
        public void The_user_who_logged_in_is_logged_in_again_when_the_app_starts_next()
        {
            // The first session logs in and is disposed before the second one starts.
            using (var first = new AppSession()) first.LogIn();
            // The password is kept in the device's secure storage, not among the app's properties.
            Assert.DoesNotContain("ana123", System.IO.File.ReadAllText(Xamarin.Forms.Application.PropertiesPath));
            using var app = new AppSession(stored: true);

            // No log-in step follows, so the Turnos screen can only appear from the stored log-in;
            // in the default plant, row 2 shows a machine taken by another operator.
            string screen = app.ScreenWhen(s => s.StartsWith("== Turnos") && s.Contains("1. "));
            Assert.Equal("Inyectora 02 | Turno ocupado por Luis Martin", Row(screen, 2));
        }

        [Fact]
        public void A_newer_version_on_the_server_stops_the_log_in_with_the_apps_notice()
        {
            using var app = new AppSession();
            // Puts version number 102 in the plant's Android versions, which the test expects to
            // count as newer than the app.
            app.Plant.Write(p => p["versiones"]["Android"] = new JsonArray(new JsonObject { ["numVersion"] = 102, ["version"] = "10/12/2026" }));
            // The form fields are filled by hand so the test can stop at the update alert instead
            // of a shift screen.
            app.Do("set lbl_UserID 1", "set lbl_Username ana", "set lbl_Password ana123", "tap Btn_signin");
            app.ScreenWhen(_ => app.Alert != null);
            Assert.Equal(LangFile.AppNoActualizada, app.Alert?.Message);

            app.Do("answer " + LangFile.ActualizarAhora);
            // Choosing to update only records an open of the store link in the output; the screen
            // stays on Login.
            Assert.Contains("[open https://play.store.example/", app.Output.ToString());
            Assert.StartsWith("== Login", app.Platform.Screen());
        }

        [Fact]
        public void Starting_the_shift_on_two_machines_signs_the_operator_in_on_them_and_opens_the_machines_screen()
        {
            using var app = new AppSession();
            app.LogIn();
            string screen = app.StartShift(1, 3);

            Assert.StartsWith("== Maquinas", screen);
            Assert.Equal("Torno CNC 01 | Ejecucion | OF-24001 | Torneado exterior | 12/50", Row(screen, 1));
            // Operator 101 has an open sign-in on both machines, meaning no "fin" value.
            Assert.All(new[] { 1, 3 }, id => Assert.Null(Fichaje(app, id, 101)["fin"]));
            // The schedule entries of operator 101 must list machine 1 and then machine 3, in that
            // order.
            Assert.Equal(new[] { 1, 3 }, List(app, "horarios").Where(h => (int)h["numOperario"] == 101).Select(h => (int)h["idMaquina"]));
            // The operator on machine 3's current process is written asynchronously, so the test
            // polls until numOperario is set.
            Assert.Equal(101, (int?)Eventually(() => app.Plant.Read(p => p.ProcesoActual(3)), h => h["numOperario"] != null)["numOperario"]);
        }

        [Fact]
        public void The_machines_note_shows_when_its_shift_starts_and_ending_the_shift_closes_the_sign_in()
        {
            using var app = new AppSession();
            // Adds an open note for machine 3, which is expected to show as an alert when that
            // machine's shift starts.
            app.Plant.Write(p => p["notas"].AsArray().Add(new JsonObject { ["id"] = 9, ["idMaquina"] = 3, ["fecha"] = "2026-01-01T08:00:00", ["texto"] = "Cambiar el inductor", ["abierto"] = true }));
            app.LogIn();
            StartOnTurnos(app, 3);
            Assert.Equal("Cambiar el inductor", app.Alert?.Message);
            app.Do("answer " + LangFile.MarcarLeido);
            // Marking the note read changes "abierto" to false in the plant; the test polls
            // because the write lands later.
            Assert.False((bool)Eventually(() => List(app, "notas").Single(n => (int)n["id"] == 9), n => !(bool)n["abierto"])["abierto"]);

            app.Do("pick MaquinaslogueableslistView 3 " + LangFile.TerminarTurno);
            // Waits until row 3 offers to start the shift again, which shows that the end of the
            // shift was saved.
            string screen = app.ScreenWhen(s => !s.Contains("PopUpCargaStack") && Row(s, 3) == "Horno de induccion 03 | " + LangFile.ComenzarTurno);
            Assert.Equal("Horno de induccion 03 | " + LangFile.ComenzarTurno, Row(screen, 3));
            Assert.NotNull(Fichaje(app, 3, 101)["fin"]);
        }

        [Fact]
        public void A_machine_taken_by_another_operator_asks_to_close_their_shift_and_then_starts_the_users()
        {
            using var app = new AppSession();
            app.LogIn();
            // In the default plant, machine 2 is already signed in by operator 102, so its row
            // shows it as taken.
            app.Do("pick MaquinaslogueableslistView 2 Turno ocupado por Luis Martin");
            app.ScreenWhen(s => s.Contains("Aceptar Turno"));
            app.Do("tap Aceptar Turno");
            app.ScreenWhen(_ => app.Alert != null);
            // The alert text is built from localized fragments around the other operator's name.
            Assert.Equal($"{LangFile.Abierto} {LangFile.Por} Luis Martin {LangFile.CerrarAOtro}", app.Alert?.Message);

            app.Do("answer " + LangFile.Si);
            string screen = app.ScreenWhen(s => !s.Contains("PopUpCargaStack") && Row(s, 2) == "Inyectora 02 | " + LangFile.TerminarTurno);
            Assert.Equal("Inyectora 02 | " + LangFile.TerminarTurno, Row(screen, 2));
            // Accepting closes the other operator's sign-in, while the user's new one on the same
            // machine stays open.
            Assert.NotNull(Fichaje(app, 2, 102)["fin"]);
            Assert.Null(Fichaje(app, 2, 101)["fin"]);
        }

        [Fact]
        public void Ending_a_shift_with_operations_open_asks_to_end_them_on_the_operations_screen()
        {
            using var app = new AppSession();
            // This setting makes ending a shift warn about open operations before the sign-in is
            // closed.
            app.Plant.Write(p => p["configuracion"]["cerrarSesion_ensennarOperaciones"] = true);
            app.LogIn();
            StartOnTurnos(app, 3);
            app.Do("pick MaquinaslogueableslistView 3 " + LangFile.TerminarTurno);
            app.ScreenWhen(_ => app.Alert != null);
            Assert.Equal(LangFile.AvisoOperaciones, app.Alert?.Message);

            app.Do("answer " + LangFile.Si);
            Assert.StartsWith("== TerminarAsignacionMultiple", app.ScreenWhen(s => s.StartsWith("== TerminarAsignacionMultiple")));
        }

        [Fact]
        public void The_shift_closes_itself_at_its_end_and_the_session_goes_back_to_the_login()
        {
            using var app = new AppSession();
            // The device timer speed is static, so it is set back to 1 in finally; otherwise it
            // would carry over to other tests.
            Xamarin.Forms.Device.TimerSpeed = 100;
            try
            {
                app.LogIn();
                app.Do("pick MaquinaslogueableslistView 7 Comenzar turno");
                // Waits until the end-time picker has options before choosing from it.
                string screen = app.ScreenWhen(s => Rows(s, "comboFechaFin").Length > 0);
                var inicio = Rows(screen, "comboFechaIni");
                // Picks the next-to-last start option and the first end option; the test then
                // expects the app to close the shift and return to Login without any other input.
                app.Do($"set comboFechaIni {inicio[inicio.Length - 2]}", $"set comboFechaFin {Rows(screen, "comboFechaFin")[0]}", "tap Aceptar Turno");

                Assert.StartsWith("== Login", app.ScreenWhen(s => s.StartsWith("== Login")));
                Assert.NotNull(Fichaje(app, 7, 101)["fin"]);
            }
            finally { Xamarin.Forms.Device.TimerSpeed = 1; }
        }

        [Fact]
        public void Server_2_closes_the_session_and_the_login_talks_to_that_server()
        {
            using var app = new AppSession();
            // Server 2's plant has no sign-ins, so after logging in there, machine 2 is free
            // rather than taken as in the default plant.
            using var servidor2 = OtherServer("FENDAFEN_SERVIDOR2", p => p["fichajes"] = new JsonArray());
            app.LogIn();
            app.Do("tap Aceptar");
            app.ScreenWhen(s => s.StartsWith("== Maquinas"));
            app.Do("tap Cambiar_Servidor_button", "tap Servidor 2");
            Assert.StartsWith("== Login", app.ScreenWhen(s => s.StartsWith("== Login")));

            // LogIn returns the screen text it reached, which is read here for row 2.
            Assert.Equal("Inyectora 02 | " + LangFile.ComenzarTurno, Row(app.LogIn(), 2));
        }

        [Fact]
        public void Another_operator_logs_in_over_the_user_and_gets_their_own_shifts_a_wrong_password_is_refused()
        {
            using var app = new AppSession();
            app.LogIn();
            app.StartShift(1);
            // The log-out menu offers a change of user, which opens the list of other operators.
            app.Do("tap CerrarSesion_Menu_button", "answer " + LangFile.CambiarUsuario);
            string screen = app.ScreenWhen(s => s.StartsWith("== CambioUsuario") && s.Contains("2. "));
            Assert.Equal(new[] { "Ana Garcia Ruiz", "Marta Lopez Gil" }, Rows(screen, "OperarioslistView"));
            // A wrong password should be refused with the data-error alert while the first user's
            // session stays.
            app.Do("pick OperarioslistView 2 Marta Lopez Gil", "set ntry_Pass marta", "tap Aceptar");
            Assert.Equal(LangFile.ErrorDatos, app.Alert?.Message);
            // After the refusal, the first user's shift on machine 1 is still shown as open.
            Assert.Equal("Torno CNC 01 | " + LangFile.TerminarTurno, Row(app.ScreenWhen(s => s.StartsWith("== Turnos") && s.Contains("1. ")), 1));

            app.Do("answer " + LangFile.Aceptar, "tap Aceptar");
            app.ScreenWhen(s => s.StartsWith("== Maquinas"));
            app.Do("tap CerrarSesion_Menu_button", "answer " + LangFile.CambiarUsuario);
            app.ScreenWhen(s => s.StartsWith("== CambioUsuario") && s.Contains("2. "));
            app.Do("pick OperarioslistView 2 Marta Lopez Gil", "set ntry_Pass marta123", "tap Aceptar");
            // The new operator's Turnos screen shows no end-shift action, and machine 1 appears
            // taken by the first user.
            screen = app.ScreenWhen(s => s.StartsWith("== Turnos") && s.Contains("1. ") && !s.Contains(LangFile.TerminarTurno));
            Assert.Equal("Torno CNC 01 | Turno ocupado por Ana Garcia", Row(screen, 1));
            // The second operator's password must not reach the app's properties file either.
            Assert.DoesNotContain("marta123", System.IO.File.ReadAllText(Xamarin.Forms.Application.PropertiesPath));
        }

        [Fact]
        public void The_operators_of_the_machine_are_offered_and_a_double_tap_assigns_one_to_the_losses_chosen()
        {
            // Adds a fourth user with operator number 104 who is tied to machine 1, so the assign
            // screen offers three operators.
            using var app = new AppSession(p => p["usuarios"].AsArray().Add(new JsonObject { ["Id"] = 4, ["IdDb"] = 1, ["NombreDeUsuario"] = "pedro",
                ["Nombre"] = "Pedro", ["Apellido1"] = "Ruiz", ["Apellido2"] = "Vega", ["Usuarios_TiposId"] = "2", ["numOperario"] = 104, ["idMaquinas"] = "1", ["permisoMaquinas"] = "2" }));
            app.LogIn();
            app.StartShift(1);
            app.OpenMachine(1);
            app.Do("tap " + LangFile.Perdidas);
            app.ScreenWhen(s => s.StartsWith("== Perdidas") && s.Contains("2. "));
            // Chooses the second loss row and then opens the operator picker for it.
            app.Do("pick gridPerdidas 2", "tap Validador_AsignarOperario");

            string screen = app.ScreenWhen(s => s.StartsWith("== AsignarOperario") && s.Contains("3. "));
            Assert.Equal(new[] { "101 | Ana Garcia Ruiz | ana", "103 | Marta Lopez Gil | marta", "104 | Pedro Ruiz Vega | pedro" }, Rows(screen, "gridUsuarios"));
            app.Do("double gridUsuarios 3");
            // Double-tapping the third operator writes 104 into the process history record with id
            // 3, asynchronously.
            Assert.Equal(104, (int?)Eventually(() => List(app, "historicoProcesos").Single(h => (int)h["id"] == 3), h => h["numOperario"] != null)["numOperario"]);
        }

        [Fact]
        public void A_supervisor_sets_the_read_only_mode_and_an_operator_then_reaches_the_machine_only_through_its_HMI()
        {
            using var app = new AppSession();
            // Logs in with another account to switch the app to read-only mode.
            app.LogIn("luis", "luis123");
            app.Do("tap Aceptar");
            app.ScreenWhen(s => s.StartsWith("== Maquinas"));
            app.Do("tap LecturaEscritura_Menu_button", "tap button_Read");
            Assert.Equal(LangFile.InterfazLectura, app.Alert?.Message);
            // Closes that session and answers No to the follow-up question so the app returns to
            // Login.
            app.Do("answer Aceptar", "back", "tap CerrarSesion_Menu_button", "answer " + LangFile.CerrarSesion, "answer " + LangFile.No);
            app.ScreenWhen(s => s.StartsWith("== Login"));

            app.LogIn();
            app.StartShift(1);
            app.OpenMachine(1);
            app.Do("tap Btn_menu", "tap " + LangFile.FueraTaller);
            app.ScreenWhen(s => s.StartsWith("== FueraTaller"));
            app.Do("tap Maquina_Menu_button");
            // In read-only mode, the machine button on the out-of-workshop screen leads to the HMI
            // screen.
            Assert.StartsWith("== HMI", app.ScreenWhen(s => s.StartsWith("== HMI")));
        }

        [Fact]
        public void The_settings_save_the_users_language_and_the_debug_switch_moves_the_app_to_the_test_server()
        {
            using var app = new AppSession();
            using var pruebas = OtherServer("FENDAFEN_SERVIDOR_PRUEBAS", p => p["fichajes"] = new JsonArray());
            app.LogIn();
            app.Do("tap Aceptar");
            app.ScreenWhen(s => s.StartsWith("== Maquinas"));
            app.Do("tap Ajustes_Menu_button", "set ViewModel_Idioma_list " + LangFile.EN);
            // Choosing English saves "en-GB" as the language of the first user in the plant.
            Assert.Equal("en-GB", (string)Eventually(() => List(app, "usuarios")[0], u => (string)u["Idioma"] == "en-GB")["Idioma"]);

            // The debug switch moves the app to the test server, whose plant has no sign-ins, so
            // machine 2 then shows as free.
            app.Do("tap toggleActivateDebugg", "back", "tap Turnos_Menu_button");
            string screen = app.ScreenWhen(s => s.StartsWith("== Turnos") && s.Contains("2. "));
            Assert.Equal("Inyectora 02 | " + LangFile.ComenzarTurno, Row(screen, 2));
        }

        [Fact]
        public void Out_of_workshop_gives_the_chosen_work_orders_their_exit_and_entry()
        {
            using var app = new AppSession();
            app.LogIn();
            app.StartShift(1);
            app.OpenMachine(1);
            app.Do("tap Btn_menu", "tap " + LangFile.FueraTaller);
            string screen = app.ScreenWhen(s => s.StartsWith("== FueraTaller") && s.Contains("2. "));
            // Checks only the start of row 1, because the rest of the line can change.
            Assert.StartsWith(" | 1 | Talleres Norte | Tratamientos Levante | Eje de transmision | Eje |  | 120 | ", Row(screen, 1));

            // Checks row 1 and gives it an exit, which sets its fechaSalida.
            app.Do("pick gridFueraTaller 1 CheckBox", "tap DarSalidaButton");
            Assert.NotNull(Eventually(() => List(app, "fueraTaller")[0], f => f["fechaSalida"] != null)["fechaSalida"]);
            // Picking row 1 again clears its check, so only row 2 gets an entry, as the last
            // assertion confirms.
            app.Do("pick gridFueraTaller 1 CheckBox", "pick gridFueraTaller 2 CheckBox", "tap DarEntradaButton");
            Assert.NotNull(Eventually(() => List(app, "fueraTaller")[1], f => f["fechaEntrada"] != null)["fechaEntrada"]);
            Assert.Null(List(app, "fueraTaller")[0]["fechaEntrada"]);
        }

        [Fact]
        public void Closing_the_session_lists_the_machines_with_their_open_operations_and_then_goes_to_the_login()
        {
            using var app = new AppSession();
            app.LogIn();
            app.StartShift(1, 3);
            app.Do("tap CerrarSesion_Menu_button", "answer " + LangFile.CerrarSesion);
            string screen = app.ScreenWhen(s => s.StartsWith("== CerrarSesionMaquinas") && s.Contains("2. "));
            // Row 1 lists machine 1 with its open operation, its work order, part and phase.
            Assert.StartsWith("Torno CNC 01 | Operación | OF-24001 - Eje de transmision - Torneado exterior | Bonos", Row(screen, 1));

            // Picking the operation opens the screen for ending it; going back and accepting then
            // warns about open shifts.
            app.Do("pick MaquinaslistView 1 OF-24001 - Eje de transmision - Torneado exterior");
            app.ScreenWhen(s => s.StartsWith("== TerminarAsignacionMultiple"));
            app.Do("back", "tap CerrarSesion_Aceptar");
            Assert.Equal(LangFile.TurnosAbiertos1, app.Alert?.Message);
            app.Do("answer " + LangFile.Aceptar);
            Assert.StartsWith("== Login", app.ScreenWhen(s => s.StartsWith("== Login")));
        }

        [Fact]
        public void Closing_the_session_with_one_shift_open_ends_it_when_the_user_says_so()
        {
            using var app = new AppSession();
            app.LogIn();
            app.StartShift(3);
            app.Do("tap CerrarSesion_Menu_button", "answer " + LangFile.CerrarSesion);
            // With only one shift open, closing the session asks whether to end it.
            Assert.Equal(LangFile.TurnoAbierto, app.Alert?.Message);

            app.Do("answer " + LangFile.Si);
            Assert.StartsWith("== Login", app.ScreenWhen(s => s.StartsWith("== Login")));
            // Answering yes closes the sign-in on machine 3 before the app returns to Login.
            Assert.NotNull(Fichaje(app, 3, 101)["fin"]);
        }

        [Fact]
        public void Without_network_the_login_shows_no_connection_until_the_network_comes_back()
        {
            using var app = new AppSession();
            try
            {
                // The network is switched back on in finally, so the checks after it run with a
                // connection even when an assertion fails.
                app.Do("network off");
                Assert.StartsWith("== NoConection", app.ScreenWhen(s => s.StartsWith("== NoConection")));
                Assert.Contains(LangFile.SinConexion, app.Platform.Screen());
            }
            finally { app.Do("network on"); }
            Assert.StartsWith("== Login", app.ScreenWhen(s => s.StartsWith("== Login")));
            // Logging in works again once the network is back.
            Assert.StartsWith("== Turnos", app.LogIn());
        }

        [Fact]
        public void The_machines_menu_opens_the_plate_change_of_that_machine()
        {
            using var app = new AppSession();
            app.LogIn();
            app.StartShift(1);
            app.OpenMachine(1);
            app.Do("tap " + LangFile.CambioPlaca);
            // The plate-change screen's title joins the localized label and the machine's name.
            Assert.Contains($"\"{LangFile.CambioPlaca} - Torno CNC 01\"", app.ScreenWhen(s => s.StartsWith("== Cambioplaca")));
        }
    }
}
