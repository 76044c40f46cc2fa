/*
 * Exercises the machines screen and the machine pages through an AppSession, with the fake plant
 * as the server's data. Tests either pass plant edits to the AppSession constructor or write them
 * afterwards, then log in, start the shift and open a machine. The screen text is checked, and
 * then the plant is read back to confirm what the app stored. Run reads operation runs, Entry
 * finds any list entry by id, and StatesOfLathe returns the lathe's process kinds sorted by start
 * time. Top gives the page on top of the modal stack, which lets a test tell one page instance
 * from another.
 */
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading;
using FendaFen.Portable.Idiomas;
using FendaFen.Server;

namespace FendaFen.Tests
{
    public class MachinesTests
    {
        // Ana starts her shift on the lathe (machine 1) and opens its page, once it shows the machine's data.
        static string OpenLathe(AppSession app)
        {
            // Seeded user ana logs in and starts a shift on machine 1; the wait ends once the page
            // shows both the machine's name and the customer.
            app.LogIn();
            app.StartShift(1);
            app.OpenMachine(1);
            return app.ScreenWhen(s => s.Contains("Torno CNC 01") && s.Contains("Talleres Norte"));
        }

        /// <summary>
        /// A run in historicoOperaciones, looked up by id; it throws if no run has that id.
        /// </summary>
        static JsonObject Run(AppSession app, int id)
            => (JsonObject)app.Plant.Read(p => p["historicoOperaciones"].AsArray().First(h => (int)h["id"] == id));

        // The kinds of the lathe's processes in the order they began.
        static int[] StatesOfLathe(AppSession app)
            => app.Plant.Read(p => new JsonArray(p["historicoProcesos"].AsArray().Where(h => (int)h["idMaquina"] == 1)
                .OrderBy(h => (string)h["inicio"], System.StringComparer.Ordinal).Select(h => h["idProcesos_Tipo"].DeepClone()).ToArray())).AsArray().Select(t => (int)t).ToArray();

        /// <summary>
        /// Works on any list of the plant whose entries carry an integer "id".
        /// </summary>
        static JsonObject Entry(JsonObject plant, string list, int id) => plant[list].AsArray().OfType<JsonObject>().First(e => (int)e["id"] == id);

        /// <summary>
        /// The last page pushed modally in the running Xamarin.Forms application.
        /// </summary>
        static Xamarin.Forms.Page Top => Xamarin.Forms.Application.Current.MainPage.Navigation.ModalStack.Last();

        [Fact]
        public void The_machines_screen_follows_the_plant_on_its_ten_second_refresh()
        {
            using var app = new AppSession();
            app.LogIn();
            // StartShift returns the machines screen, where the printer is still off.
            Assert.Contains("5. Impresora 05 | Apagada", app.StartShift(1));
            // The printer starts running, as told by its controller.
            app.Plant.Write(p =>
            {
                // The printer's open process 9 is closed now, and a new one of kind 1 (the kind
                // that shows as Ejecucion) starts for machine 5.
                Entry(p, "historicoProcesos", 9)["fin"] = Plant.Date(System.DateTime.Now);
                p["historicoProcesos"].AsArray().Add(new JsonObject { ["id"] = 200, ["idMaquina"] = 5, ["idHistoricoOperaciones"] = 0, ["idProcesos_Tipo"] = 1, ["inicio"] = Plant.Date(System.DateTime.Now), ["fin"] = null });
            });
            // The wait is retried up to three times, stopping as soon as the row shows, so a
            // periodic refresh has several chances to land.
            for (int i = 0; i < 3 && !app.Platform.Screen().Contains("5. Impresora 05 | Ejecucion"); i++) app.ScreenWhen(s => s.Contains("5. Impresora 05 | Ejecucion"));
            Assert.Contains("5. Impresora 05 | Ejecucion", app.Platform.Screen());
        }

        [Fact]
        public void With_redirigirDirectamenteHMI_an_operator_of_one_machine_goes_to_it_once_the_shift_starts_and_comes_back_to_it()
        {
            using var app = new AppSession(p =>
            {
                // The flag is set in the plant before the session logs in, together with ana's
                // machine fields.
                p["configuracion"]["redirigirDirectamenteHMI"] = true;
                var ana = p["usuarios"].AsArray().OfType<JsonObject>().First(u => (string)u["NombreDeUsuario"] == "ana");
                (ana["idMaquinas"], ana["permisoMaquinas"]) = ("1", "2");
            });
            app.LogIn();
            // The shift's hours show by themselves for the one machine.
            app.ScreenWhen(s => s.Contains("Aceptar Turno") && s.Contains("comboFechaFin") && s.Contains("1. "));
            // A short pause before tapping the shift button.
            Thread.Sleep(500);
            app.Do("tap Aceptar Turno");
            // Accepting the shift raises an alert titled Nota; answering Ignorar continues to the
            // machine page.
            app.ScreenWhen(s => app.Alert?.Title == LangFile.Nota);
            app.Do("answer " + LangFile.Ignorar);
            Assert.Contains("Talleres Norte", app.ScreenWhen(s => s.StartsWith("== Maquina ") && s.Contains("Talleres Norte")));
            // The first machine page is kept so a later check can show that a new instance was
            // opened.
            var pagina = Top;

            app.Do("tap " + LangFile.Maquinas);
            // Tapping Maquinas leads back to a machine page, not the list, and the wait holds
            // until a different page is on top.
            app.ScreenWhen(s => Top != pagina && s.StartsWith("== Maquina ") && s.Contains("Talleres Norte"));
            Assert.NotSame(pagina, Top);
            Assert.IsType<FendaFen.Portable.Maquina>(Top);
        }

        [Fact]
        public void A_kind_without_its_own_pages_opens_the_machine_page_and_so_does_a_taken_machine_the_operator_worked_on_lately()
        {
            using var app = new AppSession(p =>
            {
                // Machine 4 is given kind 6; the test expects this kind to open the generic
                // machine page.
                Entry(p, "maquinas", 4)["tipo_maquina"] = 6;
                // Operator 101 signed out of machine 2 two hours ago, with the record ending on a
                // date computed from the clock.
                p["fichajes"].AsArray().Add(new JsonObject { ["id"] = 200, ["idMaquina"] = 2, ["numOperario"] = 101, ["inicio"] = "2020-01-01T06:00:00", ["fin"] = Plant.Date(System.DateTime.Now.AddHours(-2)) });
            });
            app.LogIn();
            app.StartShift(1);

            // Luis's shift is open on the injection machine; Ana signed out of it two hours ago.
            Assert.StartsWith("== Maquina ", app.OpenMachine(2));
            // The page shows the shift holder's name as a label.
            Assert.Contains("\"Luis Martin\"", app.ScreenWhen(s => s.Contains("Inyectora 02") && s.Contains("Luis Martin")));
            app.Do("tap " + LangFile.Maquinas);
            app.ScreenWhen(s => s.StartsWith("== Maquinas") && s.Contains("1. "));
            // Back on the list, machine 4 also opens the generic Maquina page.
            Assert.StartsWith("== Maquina ", app.OpenMachine(4));
            Assert.Contains("\"Extrusora 04\"", app.ScreenWhen(s => s.Contains("Extrusora 04")));
        }

        [Fact]
        public void The_machine_page_shows_the_operation_state_counts_and_times_of_the_machine()
        {
            using var app = new AppSession();
            string screen = OpenLathe(app);

            Assert.StartsWith("== Maquina", screen);
            // Each value appears quoted, as the screen dump renders labels.
            foreach (var text in new[] { "\"Ejecucion\"", "\"24%\"", "\"OF-24001\"", "\"Eje de transmision\"", "\"10 - Torneado exterior\"", "\"Ana Garcia\"", "\"12/50\"", "\"00:04:00\"" })
                Assert.Contains(text, screen);
            // Accepts either 0:50 or 0:51, as the seconds tick on between seeding and reading.
            Assert.Matches("\"0:5[01]:\\d\\d\"", screen);  // in execution since 50 minutes ago
        }

        [Fact]
        public void A_picture_taken_on_the_machine_page_is_kept_with_the_operation_and_can_be_deleted()
        {
            using var app = new AppSession();
            OpenLathe(app);
            // A temporary file with four bytes is queued in the media plugin's Photos queue, so
            // the Foto tap takes it as the photo.
            string foto = Path.GetTempFileName();
            File.WriteAllBytes(foto, new byte[] { 1, 2, 3, 4 });
            Plugin.Media.CrossMedia.Photos.Enqueue(foto);

            app.Do("tap Foto");
            string screen = app.ScreenWhen(s => s.Contains("1. Eliminar"));
            Assert.Contains("Lista_Imagen_De_PopUp", screen);
            var imagen = (JsonObject)app.Plant.Read(p => p["imagenesOperacion"][0]);
            // The stored picture is tied to the lathe's running operation, run 1.
            Assert.Equal(1, (int)imagen["idHistoricoOperaciones"]);
            Assert.Equal("AQIDBA==", (string)imagen["fotoOperario"]);

            // Eliminar on the picture's row deletes it, both on screen and in the plant.
            app.Do("pick Lista_Imagen_De_PopUp 1 Eliminar");
            app.ScreenWhen(s => !s.Contains("1. Eliminar"));
            Assert.Empty(app.Plant.Read(p => p["imagenesOperacion"]).AsArray());
        }

        [Fact]
        public void Scrapping_a_piece_counts_it_in_the_operation_and_records_it()
        {
            using var app = new AppSession();
            OpenLathe(app);

            app.Do("tap Achatarrar");
            // Scrapping asks for confirmation first.
            Assert.Equal(LangFile.SeguroAchatarrar, app.Alert?.Message);
            app.Do("answer Aceptar");

            // The wait reads the plant until the run's count goes from 1 to 2.
            app.ScreenWhen(s => (int)Run(app, 1)["achatarradas"] == 2);
            Assert.Equal(2, (int)Run(app, 1)["achatarradas"]);
            // A record is also added to achatarramientos, and exactly one.
            Assert.Single(app.Plant.Read(p => p["achatarramientos"]).AsArray());
        }

        [Fact]
        public void Going_to_the_next_operation_ends_the_running_one_with_the_pieces_counted_in_its_popup()
        {
            using var app = new AppSession();
            OpenLathe(app);

            app.Do("tap " + LangFile.SiguienteOp);
            app.ScreenWhen(s => s.Contains("Ntry_PiezasApartadas"));
            // 5 pieces are finished, 1 scrapped and 2 set aside.
            app.Do("set Ntry_PiezasTerminadas 5", "set Ntry_PiezasAchatarradas 1", "set Ntry_PiezasApartadas 2", "tap " + LangFile.Guardar);

            app.ScreenWhen(s => Run(app, 1)["fin"] != null);
            // The counts add to the run's own: 12 + 5 = 17 made, 1 + 1 = 2 scrapped, 0 + 2 = 2 set
            // aside.
            Assert.Equal((17, 2, 2), ((int)Run(app, 1)["hechas"], (int)Run(app, 1)["achatarradas"], (int)Run(app, 1)["apartadas"]));
            Assert.True((bool)Run(app, 1)["terminado"]);
        }

        [Fact]
        public void Preparation_is_set_on_the_machine_and_ended_into_a_stop()
        {
            using var app = new AppSession();
            OpenLathe(app);

            // Preparación asks for confirmation; a new process of kind 3 becomes the lathe's
            // latest.
            app.Do("tap Preparación", "answer Aceptar");
            Assert.Contains("\"Preparacion\"", app.ScreenWhen(s => s.Contains("\"Preparacion\"")));
            Assert.Equal(3, StatesOfLathe(app).Last());

            app.Do("tap Preparación");
            // Tapping it again ends preparation, after a confirmation.
            Assert.Equal(LangFile.SeguroQuitarPrep, app.Alert?.Message);
            app.Do("answer Aceptar");
            Assert.Contains("\"Parada\"", app.ScreenWhen(s => s.Contains("\"Parada\"")));
            // Execution (1), then preparation (3), then stop (2), sorted by start time.
            Assert.Equal(new[] { 1, 3, 2 }, StatesOfLathe(app).TakeLast(3).ToArray());
        }

        [Fact]
        public void A_state_that_the_machine_already_has_is_refused_and_the_user_told()
        {
            using var app = new AppSession();
            OpenLathe(app);
            // Meanwhile the machine went into preparation from another terminal.
            app.Plant.Write(p =>
            {
                var procesos = p["historicoProcesos"].AsArray();
                // The lathe's last process is closed and a preparation starting in 2030 is added,
                // so it sorts last and is the current one.
                procesos.OfType<JsonObject>().Last(h => (int)h["idMaquina"] == 1)["fin"] = "2030-01-01T00:00:00";
                procesos.Add(new JsonObject { ["id"] = 99, ["idMaquina"] = 1, ["idHistoricoOperaciones"] = 1, ["idProcesos_Tipo"] = 3, ["inicio"] = "2030-01-01T00:00:00", ["fin"] = null });
            });

            app.Do("tap Preparación", "answer Aceptar");

            // The app refuses, since the machine is already in preparation.
            app.ScreenWhen(s => app.Alert?.Message == LangFile.ErrorPreparacionIni);
            Assert.Equal(LangFile.ErrorPreparacionIni, app.Alert?.Message);
            // Only the seeded preparation and the one just written exist, so the refused tap added
            // none.
            Assert.Equal(2, StatesOfLathe(app).Count(t => t == 3));
        }

        [Fact]
        public void Stopping_and_resuming_the_operation_changes_the_kind_of_its_process()
        {
            using var app = new AppSession();
            OpenLathe(app);

            // Parar adds a stop (kind 2); Reanudar adds execution again.
            app.Do("tap Parar");
            app.ScreenWhen(s => s.Contains("\"Parada\""));
            Assert.Equal(2, StatesOfLathe(app).Last());
            app.Do("tap Reanudar");
            app.ScreenWhen(s => s.Contains("\"Ejecucion\""));
            Assert.Equal(new[] { 1, 2, 1 }, StatesOfLathe(app).TakeLast(3).ToArray());
        }

        [Fact]
        public void The_process_history_lists_the_machines_processes_of_the_day()
        {
            using var app = new AppSession();
            OpenLathe(app);

            // Procesos is reached through the "..." menu.
            app.Do("tap ...", "tap Procesos");
            string screen = app.ScreenWhen(s => s.StartsWith("== HistoricoProcesos") && s.Contains("4. "));
            // The history shows the lathe's processes with their work order.
            Assert.Contains("1. Preparacion | OF-24001", screen);
            Assert.Contains("3. Parada | OF-24001", screen);
            Assert.Contains("4. Ejecucion | OF-24001", screen);
        }

        [Fact]
        public void A_station_with_several_posts_lists_its_processes_in_course_and_opens_the_one_chosen()
        {
            using var app = new AppSession();
            // Machine 7 is set as multi-post before login.
            app.Plant.Write(p => p["maquinas"].AsArray().OfType<JsonObject>().First(m => (int)m["id"] == 7)["multipuesto"] = true);
            app.LogIn();
            app.StartShift(1);
            app.Do("pick MaquinaslistView 7");

            // A multi-post station first lists its processes in course; picking one opens the
            // station page.
            string screen = app.ScreenWhen(s => s.StartsWith("== MaquinaOfflineSeleccionEnproceso") && s.Contains("1. "));
            Assert.Contains("1. OF-24003 | Talleres Norte | Brida de acero | Brida | Montaje de brida", screen);
            app.Do("pick gridOperacionesAsignadas 1");
            Assert.StartsWith("== MaquinaOffline\n", app.ScreenWhen(s => s.StartsWith("== MaquinaOffline\n")));
        }

        [Fact]
        public void A_single_post_station_goes_straight_to_the_station()
        {
            using var app = new AppSession();
            app.LogIn();
            app.StartShift(1);
            // Without the multi-post flag, picking machine 7 opens the station page directly.
            app.Do("pick MaquinaslistView 7");

            Assert.StartsWith("== MaquinaOffline\n", app.ScreenWhen(s => s.StartsWith("== MaquinaOffline\n")));
        }

        [Fact]
        public void The_offline_station_goes_to_the_next_operation_with_the_pieces_counted_in_its_popup()
        {
            using var app = new AppSession(p =>
            {
                // Operation 5 no longer asks for a serial number, and operation 9 is added as the
                // next step (sequence 30) on machine 7.
                Entry(p, "operaciones", 5)["solicitar_N_Serie"] = false;
                p["operaciones"].AsArray().Add(new JsonObject { ["id"] = 9, ["idOF"] = 3, ["secuencia"] = "30", ["nombre"] = "Embalaje", ["idMaquina"] = 7, ["cantidad"] = 20, ["tiempoEstimado"] = 60, ["tiempoPreparacion"] = 0, ["idOperacion_Tipo"] = 1, ["terminada"] = false });
            });
            app.LogIn();
            app.StartShift(1);
            app.Do("pick MaquinaslistView 7");
            app.ScreenWhen(s => s.StartsWith("== MaquinaOffline\n") && s.Contains("\"Montaje de brida\""));

            app.Do("tap " + LangFile.SiguienteOp);
            string screen = app.ScreenWhen(s => s.Contains("\"" + LangFile.Apartadas + "\""));
            // The popup's boxes have no name: each is the entry under its label.
            string Box(string label) { var lines = screen.Split('\n'); return lines[System.Array.FindIndex(lines, l => l.EndsWith("\"" + label + "\"")) + 1].Trim().Split(' ')[0]; }
            app.Do($"set {Box(LangFile.Terminadas)} 4", $"set {Box(LangFile.Achatarradas)} 1", $"set {Box(LangFile.Apartadas)} 2", "tap " + LangFile.Guardar);

            app.ScreenWhen(s => Run(app, 5)["fin"] != null);
            // The offline station stores the counts exactly as entered: 4 finished, 1 scrapped, 2
            // set aside.
            Assert.Equal((4, 1, 2), ((int)Run(app, 5)["hechas"], (int)Run(app, 5)["achatarradas"], (int)Run(app, 5)["apartadas"]));
        }

        [Fact]
        public void Ending_the_operation_of_the_offline_station_ends_its_process_and_run_and_leaves_the_station_free()
        {
            using var app = new AppSession();
            app.LogIn();
            app.StartShift(1);
            app.Do("pick MaquinaslistView 7");
            app.ScreenWhen(s => s.StartsWith("== MaquinaOffline\n") && s.Contains("\"Montaje de brida\""));

            app.Do("tap " + LangFile.TerminarOperacion);
            app.ScreenWhen(s => s.StartsWith("== FinalizarPararOperacion"));
            // Finalizar is confirmed with Aceptar, and the follow-up question is answered with
            // Cancelar.
            app.Do("tap " + LangFile.Finalizar, "answer " + LangFile.Aceptar, "answer " + LangFile.Cancelar);

            // Both the work order and operation labels drop back to "-", so the station is free.
            string screen = app.ScreenWhen(s => s.StartsWith("== MaquinaOffline\n") && s.Contains("LabelOF                  Label                  \"-\""));
            Assert.Contains("LabelOperacion           Label                  \"-\"", screen);
            // Process 11 of the station is closed together with run 5.
            Assert.NotNull(app.Plant.Read(p => Entry(p, "historicoProcesos", 11))["fin"]);
            var run = app.Plant.Read(p => Entry(p, "historicoOperaciones", 5));
            Assert.NotNull(run["fin"]);
            Assert.True((bool)run["terminado"]);
        }

        // The station's run ended with its piece BR-001: its page offers assigning an operation, and no longer ending one.
        [Fact]
        public void The_offline_station_without_an_operation_is_given_one_from_its_own_page()
        {
            // Run 5 is ended five minutes ago and marked finished before login.
            using var app = new AppSession(p => { var run = Entry(p, "historicoOperaciones", 5); run["fin"] = Plant.Date(System.DateTime.Now.AddMinutes(-5)); run["terminado"] = true; });
            app.LogIn();
            app.StartShift(1);
            app.Do("pick MaquinaslistView 7");
            // With no run in course, the page offers AsignarOperaciones and hides
            // TerminarOperacion.
            string screen = app.ScreenWhen(s => s.StartsWith("== MaquinaOffline\n") && s.Contains(LangFile.AsignarOperaciones));
            Assert.DoesNotContain(LangFile.TerminarOperacion, screen);

            app.Do("tap " + LangFile.AsignarOperaciones);
            app.ScreenWhen(s => s.StartsWith("== AsignarOF") && s.Contains("1. OF-24003"));
            // The work order is picked first, then one of its serial numbers, BR-002.
            app.Do("pick gridOF 1");
            app.ScreenWhen(s => s.Contains("1. BR-002 |"));
            app.Do("pick gridNSeries 1");
            screen = app.ScreenWhen(s => s.StartsWith("== MaquinaOffline\n") && s.Contains("\"BR-002\""));
            Assert.Contains("LabelOperacion           Label                  \"Montaje de brida\"", screen);
            Assert.Contains(LangFile.TerminarOperacion, screen);
            // The plant's current run of machine 7 now holds operation 5 with serial BR-002.
            var run = (JsonObject)app.Plant.Read(p => p.OperacionActual(7));
            Assert.Equal((5, "BR-002"), ((int)run["idOperacion"], (string)run["nSerie"]));

            app.Do("back");
            // The list shows the station running, with 0 of 20 pieces done.
            Assert.Contains("7. Puesto de montaje 07 | Ejecucion | OF-24003 | Montaje de brida | 0/20", app.ScreenWhen(s => s.StartsWith("== Maquinas") && s.Contains("7. ")));
        }

        [Fact]
        public void Closing_the_session_where_operations_stop_lists_the_open_ones_to_end_or_stop_and_then_goes_to_the_login()
        {
            // Both flags make closing the session go straight to the machine list and have open
            // operations ended or stopped.
            using var app = new AppSession(p => (p["configuracion"]["cerrarSesionDirecto"], p["configuracion"]["cerrarSesion_pararOperacion"]) = (true, true));
            app.LogIn();
            // The shift is started on machines 1 and 3, which gives two open operations.
            app.StartShift(1, 3);
            app.Do("tap CerrarSesion_Menu_button");
            app.ScreenWhen(s => s.StartsWith("== CerrarSesionMaquinas") && s.Contains("2. "));
            app.Do("tap CerrarSesion_Aceptar");
            // A warning that operations in course would be lost comes before the list of open
            // operations.
            app.ScreenWhen(s => app.Alert?.Message == LangFile.AvisoOperacionEnCursoPerdidas);
            app.Do("answer " + LangFile.Aceptar);

            string screen = app.ScreenWhen(s => s.StartsWith("== OperacionesAbiertasLista") && s.Contains("2. "));
            Assert.Contains("1. Torno CNC 01 | Torneado exterior", screen);
            Assert.Contains("2. Horno de induccion 03 | Temple por induccion", screen);
            app.Do("pick operacionesAbiertasLista 1");
            app.ScreenWhen(s => s.StartsWith("== FinalizarPararOperacion") && s.Contains("\"12/50\""));
            // 3 pieces are finished; two confirmations follow.
            app.Do("set ntry_PiezasTerminadas 3", "tap " + LangFile.Finalizar, "answer " + LangFile.Aceptar, "answer " + LangFile.Aceptar);
            // The finished operation leaves the list, so only the furnace remains, now as row 1.
            screen = app.ScreenWhen(s => s.StartsWith("== OperacionesAbiertasLista") && s.Contains("1. ") && !s.Contains("2. "));
            Assert.Contains("1. Horno de induccion 03 | Temple por induccion", screen);
            app.Do("pick operacionesAbiertasLista 1");
            app.ScreenWhen(s => s.StartsWith("== FinalizarPararOperacion") && s.Contains("\"6/20\""));
            // The furnace's operation is stopped, not ended; with none left open, the app goes to
            // Login.
            app.Do("tap " + LangFile.Parar, "answer " + LangFile.Aceptar);

            Assert.StartsWith("== Login", app.ScreenWhen(s => s.StartsWith("== Login")));
            // The lathe's run counts 12 + 3 = 15 made and is marked finished.
            Assert.Equal((15, true), ((int)Run(app, 1)["hechas"], (bool)Run(app, 1)["terminado"]));
            Assert.True((bool)Run(app, 3)["parado"]);
        }

        [Fact]
        public void The_machine_page_shows_its_alarm_and_asks_about_the_work_orders_referenced_on_it_marking_them_or_starting_one_that_clears_them()
        {
            // Process 6 is changed to kind 6 before the session starts; the test expects an alarm
            // on machine 2.
            using var app = new AppSession(p => Entry(p, "historicoProcesos", 6)["idProcesos_Tipo"] = 6);
            app.LogIn("luis", "luis123");
            // Luis accepts on the first screen and reaches the machine list.
            app.Do("tap Aceptar");
            app.ScreenWhen(s => s.StartsWith("== Maquinas") && s.Contains("2. "));
            app.OpenMachine(2);
            // The wait holds until both the referenced work-order row and the alarm code show.
            string screen = app.ScreenWhen(s => s.Contains("1. OF-24002 | Aceptar") && s.Contains("E-310"));
            Assert.Contains("\"E-310 Temperatura del husillo alta\"", screen);
            Assert.Contains("1. OF-24002 | Aceptar", screen);
            // NoContinuar stores a marcada flag on the reference.
            app.Do("tap " + LangFile.NoContinuar);
            app.ScreenWhen(s => app.Plant.Read(p => p["ofsReferenciadas"][0]["marcada"]) != null);
            Assert.True((bool)app.Plant.Read(p => p["ofsReferenciadas"][0]["marcada"]));

            // The work order is referenced again on the machine: starting it there clears the machine's references.
            app.Plant.Write(p => p["ofsReferenciadas"].AsArray().Add(new JsonObject { ["idMaquina"] = 2, ["idOperacion"] = 3 }));
            app.Do("tap " + LangFile.Maquinas);
            app.ScreenWhen(s => s.StartsWith("== Maquinas") && s.Contains("2. "));
            app.OpenMachine(2);
            app.ScreenWhen(s => s.Contains("1. OF-24002 | Aceptar"));
            // Aceptar on the reference starts that work order on the machine.
            app.Do("pick ListaOFsReferenciadas 1 Aceptar");
            // Starting it removes every reference held on the plant.
            app.ScreenWhen(s => app.Plant.Read(p => p["ofsReferenciadas"]).AsArray().Count == 0);
            Assert.Empty(app.Plant.Read(p => p["ofsReferenciadas"]).AsArray());
            Assert.Equal(3, (int)app.Plant.Read(p => p.OperacionActual(2))["idOperacion"]);
            // The current run is of operation 3 but is a new run, not the earlier run 2.
            Assert.NotEqual(2, (int)app.Plant.Read(p => p.OperacionActual(2))["id"]);
        }

        [Fact]
        public void The_supervisor_deactivates_the_machines_of_this_device()
        {
            using var app = new AppSession();
            app.LogIn("luis", "luis123");
            app.StartShift(1);

            // The supervisor's page lists the machines configured for this device.
            app.Do("tap Máquinas configuradas");
            Assert.Contains("7. Puesto de montaje 07", app.ScreenWhen(s => s.StartsWith("== MaquinasActivas") && s.Contains("7. ")));
            // All machines are switched off, and leaving the page saves the choice.
            app.Do("set switch_SelectAll false", "tap Back_button");

            // The wait holds until the device list is written.
            app.ScreenWhen(s => app.Plant.Read(p => p["dispositivos"]) != null);
            // The one device entry is stored as an empty string once no machine is left on.
            Assert.Equal("", (string)app.Plant.Read(p => p["dispositivos"]).AsObject().Single().Value);
        }
    }
}
