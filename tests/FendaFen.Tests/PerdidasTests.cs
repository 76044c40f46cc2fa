/*
 * These UI tests drive the app through an AppSession, following the losses page, loss assignment,
 * multi-loss splits, unjustified losses and stops entered by hand. Each test builds its own
 * session with Sesion, which gives the plant a shift running around the current hour plus any
 * test-specific changes, and disposes it at the end. The helpers log in, start a shift and reach
 * the losses page. The tests then act on controls by name with Do and wait with ScreenWhen until
 * the rendered screen matches before asserting. What the app saved is read back from the plant
 * JSON through Plant.Read, either with Proceso or Procesos.
 */
using System;
using System.Linq;
using System.Text.Json.Nodes;
using FendaFen.Portable.Idiomas;

namespace FendaFen.Tests
{
    // Losses and stops: the losses page, assigning a loss, multi-loss, unjustified losses, justifying a stop by hand.
    // Torno CNC 01 has a stop of 20 minutes to justify (historicoProcesos 3) and one of 3, shorter than TiempoParada (16).
    public class PerdidasTests
    {
        // Starts the shift on Torno CNC 01, opens it and its losses page (the machine page's "Pérdidas").
        static string PerdidasDelTorno(AppSession app)
        {
            app.LogIn();
            app.StartShift(1);
            app.OpenMachine(1);
            // Waits for the machine page to show its "Pérdidas" control, so the tap below is not
            // sent before the page has rendered.
            app.ScreenWhen(s => s.Contains("\"Pérdidas\""));
            app.Do("tap Pérdidas");
            // The page counts as loaded once its second row appears. In the default plant, row 1
            // is the execution and row 2 is the stop that the tests select.
            return app.ScreenWhen(s => s.StartsWith("== Perdidas") && s.Contains("2. "));
        }

        // Starts the shift on the machine of this row of the shift screen and ends it: the app warns of the losses to
        // justify; "Sí" opens the machine's losses page.
        static string PerdidasAlTerminarTurno(AppSession app, int row)
        {
            TerminarTurno(app, row);
            app.Do("answer Sí");
            // Waits only for row 1, since the machine of row 7 in the default plant has a single
            // process (see the Assert.Single in the hand-entered stop test).
            return app.ScreenWhen(s => s.StartsWith("== Perdidas") && s.Contains("1. "));
        }

        // (from the machines screen, its menu's "Turnos" shows the shift screen again)
        static void TerminarTurno(AppSession app, int row)
        {
            app.LogIn();
            app.StartShift(row);
            app.Do("tap Turnos_Menu_button");
            app.ScreenWhen(s => s.StartsWith("== Turnos") && s.Contains($"{row}. "));
            // The item text picks that row's "Terminar turno" action rather than just selecting
            // the row.
            app.Do($"pick MaquinaslogueableslistView {row} Terminar turno");
            // This helper fits only cases where ending the shift raises an alert for the caller to
            // answer. When no alert appears, as with a stop shorter than TiempoParada, this wait
            // would not be met, so that test repeats the steps itself.
            app.ScreenWhen(s => app.Alert != null);
        }

        // The app against the plant (changed first by "plant"), whose shift began some 5 hours ago: the losses page lists the
        // processes of the shift and those still to justify, so the stops of the example stay listed once justified.
        static AppSession Sesion(Action<JsonObject> plant = null) => new AppSession(p =>
        {
            // The calendar spans whole hours from five before now to five after. For example, at
            // 14:37 it runs from "09:00" to "19:00", so the fixture's processes fall inside the
            // current shift.
            p["calendario"] = new JsonArray(new JsonObject { ["nombre"] = "Turno", ["inicio"] = $"{DateTime.Now.AddHours(-5):HH}:00", ["fin"] = $"{DateTime.Now.AddHours(5):HH}:00" });
            // Runs after the calendar is set, so a test's changes are applied last and can also
            // replace it.
            plant?.Invoke(p);
        });

        /// <summary>
        /// Returns the stored entry with this id without cloning it. First throws if no process has
        /// that id.
        /// </summary>
        static JsonObject Proceso(AppSession app, int id)
            => (JsonObject)app.Plant.Read(p => p["historicoProcesos"].AsArray().First(h => (int)h["id"] == id));

        /// <summary>
        /// Each entry is DeepCloned before going into the new JsonArray, because a JsonNode that
        /// already has a parent cannot be added to another array. The result is a snapshot that
        /// later changes do not affect.
        /// </summary>
        static JsonObject[] Procesos(AppSession app, int idMaquina)
            => app.Plant.Read(p => new JsonArray(p["historicoProcesos"].AsArray().Where(h => (int)h["idMaquina"] == idMaquina).Select(h => h.DeepClone()).ToArray()))
                .AsArray().OfType<JsonObject>().ToArray();

        // From the unjustified losses, the first machine's losses page, where its stop is justified as an electrical fault.
        static void JustificarPrimeraMaquina(AppSession app)
        {
            // Row 1 of the unjustified losses opens that machine's losses page.
            app.Do("pick PerdidasSinJustificarLista 1");
            app.ScreenWhen(s => s.StartsWith("== Perdidas") && s.Contains("2. "));
            // Row 2 is the 20-minute stop.
            app.Do("pick gridPerdidas 2", "tap Validador_AsignarPerdida");
            app.ScreenWhen(s => s.Contains("1. Averias"));
            app.Do("pick gridTipoPerdidas 1");
            app.ScreenWhen(s => s.Contains("Averia electrica"));
            // Type 2 of the Averias group is Averia electrica, which asks no explanation, so only
            // the confirmation is answered.
            app.Do("pick gridTipoPerdidas 2", "answer " + LangFile.Aceptar);
            app.ScreenWhen(s => s.StartsWith("== Perdidas") && s.Contains("| Averia electrica |"));
        }

        [Fact]
        public void The_losses_page_lists_the_machines_processes_filters_its_stops_opens_its_links_and_marks_one_repeated()
        {
            using var app = Sesion();
            string screen = PerdidasDelTorno(app);
            Assert.Contains("Bonos - Torno CNC 01", screen);
            Assert.Contains("1.  | Ejecucion | OF-24001 |", screen);
            Assert.Contains("2.  | Parada | OF-24001 |", screen);

            // With the toggle on, only stops still to justify are listed. The 3-minute stop stays
            // out because it is under TiempoParada, which leaves a single row.
            app.Do("tap ToggleMostrarParadas");
            screen = app.Platform.Screen();
            Assert.Contains("1.  | Parada | OF-24001 |", screen);
            Assert.DoesNotContain("2. ", screen);
            // Turned back off so that row 2 is the stop again for the steps below.
            app.Do("tap ToggleMostrarParadas");

            app.Do("pick gridPerdidas 2", "tap Validador_AsignarOF");
            Assert.StartsWith("== AsignarOF", app.Platform.Screen());
            // Each link page is left with "back", and the next step waits for row 2 so that it
            // selects a loaded list.
            app.Do("back");
            app.ScreenWhen(s => s.StartsWith("== Perdidas") && s.Contains("2. "));
            app.Do("pick gridPerdidas 2", "tap Editar_Cantidades");
            Assert.StartsWith("== EditarHMICantidades", app.Platform.Screen());
            app.Do("back");
            app.ScreenWhen(s => s.StartsWith("== Perdidas") && s.Contains("2. "));

            app.Do("pick gridPerdidas 2", "tap Validador_Repetido");
            Assert.Equal(LangFile.MarcarRepetidoDescripcion, app.Alert?.Message);
            app.Do("answer " + LangFile.Aceptar);
            // Waits on the saved data rather than the screen, since marking a process as repeated
            // shows only in the stored process 3.
            app.ScreenWhen(s => (bool?)Proceso(app, 3)["repetido"] == true);
            Assert.True((bool?)Proceso(app, 3)["repetido"]);
        }

        [Fact]
        public void Scrapping_a_piece_with_a_serial_number_asks_its_loss_which_the_machine_counts_on_its_operation_and_piece()
        {
            // Makes the first operation ask for a serial number, the case in which scrapping a
            // piece asks its loss.
            using var app = Sesion(p => p["operaciones"][0]["solicitar_N_Serie"] = true);
            app.LogIn();
            app.StartShift(1);
            app.OpenMachine(1);
            app.ScreenWhen(s => s.Contains("\"Achatarrar\""));
            app.Do("tap Achatarrar", "answer " + LangFile.Aceptar);
            // The first level of AsignarPerdidas lists three groups. Group 2 holds "Cambio de
            // herramienta" as type 1.
            app.ScreenWhen(s => s.StartsWith("== AsignarPerdidas") && s.Contains("3. "));
            app.Do("pick gridTipoPerdidas 2");
            app.ScreenWhen(s => s.Contains("1. Cambio de herramienta"));
            app.Do("pick gridTipoPerdidas 1");

            app.ScreenWhen(s => s.StartsWith("== Maquina") && app.Alert != null);
            Assert.Equal(LangFile.DeseaComenzarOtraPieza, app.Alert?.Message);
            var perdida = (JsonObject)app.Plant.Read(p => p["perdidasPiezas"][0]);
            // The loss of type 1 in group 2 is stored under id 111 in perdidasPiezas. It is linked
            // to the run with id 1, and the same id is set on that run itself.
            Assert.Equal(111, (int)perdida["idPerdida"]);
            Assert.Equal(1, (int)perdida["piezasAchatarradas"]);
            Assert.Equal(1, (int)perdida["idHistoricoOperaciones"]);
            Assert.Equal(111, (int)app.Plant.Read(p => p["historicoOperaciones"][0]["idPerdida"]));
        }

        [Fact]
        public void Assigning_a_loss_asks_its_explanation_and_a_confirmation_and_the_stop_leaves_the_ones_to_justify()
        {
            using var app = Sesion();
            PerdidasDelTorno(app);
            app.Do("pick gridPerdidas 2", "tap Validador_AsignarPerdida");
            string screen = app.ScreenWhen(s => s.StartsWith("== AsignarPerdidas") && s.Contains("1. "));
            // Groups are listed as "name | description".
            Assert.Contains("1. Averias | Fallos de la maquina", screen);
            Assert.Contains("3. Falta de recursos", screen);

            app.Do("pick gridTipoPerdidas 1");
            app.ScreenWhen(s => s.Contains("Averia electrica"));
            // Type 1 of Averias asks an explanation, answered here with "Rotura de correa". The
            // confirmation alert that follows names the loss.
            app.Do("pick gridTipoPerdidas 1", "answer Rotura de correa");
            Assert.Contains("Averia mecanica", app.Alert?.Message);
            app.Do("answer " + LangFile.Aceptar);

            screen = app.ScreenWhen(s => s.StartsWith("== Perdidas") && s.Contains("Averia mecanica: Rotura de correa"));
            // The justified row shows its loss followed by the explanation.
            Assert.Contains("2.  | Parada | OF-24001 | Averia mecanica: Rotura de correa |", screen);
            var parada = Proceso(app, 3);
            Assert.True((bool)parada["justificado"]);
            Assert.Equal(101, (int)parada["idObservacion"]);
            Assert.Equal("Rotura de correa", (string)parada["observacion"]);

            // With only the stops to justify shown, the list is now empty.
            app.Do("tap ToggleMostrarParadas");
            Assert.DoesNotContain("1. ", app.Platform.Screen());
        }

        [Fact]
        public void A_loss_that_requires_an_explanation_is_not_saved_without_one_nor_when_the_confirmation_is_cancelled()
        {
            using var app = Sesion();
            PerdidasDelTorno(app);
            app.Do("pick gridPerdidas 2", "tap Validador_AsignarPerdida");
            app.ScreenWhen(s => s.Contains("1. Averias"));
            app.Do("pick gridTipoPerdidas 1");
            app.ScreenWhen(s => s.Contains("Averia electrica"));
            // An empty answer brings up the required-explanation message instead of saving.
            app.Do("pick gridTipoPerdidas 1", "answer");
            Assert.Equal(LangFile.ObservacionRequeridaMsg, app.Alert?.Message);
            // After the message, the explanation is given but the confirmation is cancelled. The
            // page stays open and process 3 remains unjustified.
            app.Do("answer " + LangFile.Aceptar, "answer Rotura de correa", "answer " + LangFile.Cancelar);

            Assert.StartsWith("== AsignarPerdidas", app.Platform.Screen());
            Assert.False((bool)Proceso(app, 3)["justificado"]);
        }

        [Fact]
        public void With_groups_of_losses_the_types_are_chosen_through_their_group_and_without_confirmation_it_saves_at_once()
        {
            using var app = Sesion(p =>
            {
                // With groups of losses, the choice takes three picks: group of groups, then
                // group, then type. Here that is Paros organizativos, then Falta de recursos, then
                // Falta de operario.
                p["configuracion"]["UsaGruposDePerdidas"] = true;
                // Without confirmation, the last pick saves and returns to the losses page with no
                // alert to answer.
                p["configuracion"]["confirmacionAlJustificarPerdida"] = false;
            });
            PerdidasDelTorno(app);
            app.Do("pick gridPerdidas 2", "tap Validador_AsignarPerdida");
            string screen = app.ScreenWhen(s => s.Contains("1. Paros tecnicos"));
            Assert.Contains("2. Paros organizativos", screen);
            app.Do("pick gridTipoPerdidas 2");
            app.ScreenWhen(s => s.Contains("1. Falta de recursos"));
            app.Do("pick gridTipoPerdidas 1");
            app.ScreenWhen(s => s.Contains("2. Falta de operario"));
            app.Do("pick gridTipoPerdidas 2");

            app.ScreenWhen(s => s.StartsWith("== Perdidas") && s.Contains("| Falta de operario |"));
            Assert.Equal(202, (int?)Proceso(app, 3)["idObservacion"]);
        }

        [Fact]
        public void A_multi_loss_splits_the_stop_in_stretches_each_justified_with_its_loss()
        {
            using var app = Sesion();
            PerdidasDelTorno(app);
            var inicio = DateTime.Parse((string)Proceso(app, 3)["inicio"]);
            // Cuts the stop 8 minutes after its start, truncated to the minute, because the date
            // field takes "yyyy-MM-dd HH:mm". For example, a start of 10:03:27 gives 10:11:27,
            // formatted as "10:11" and parsed back as 10:11:00.
            var corte = DateTime.Parse(inicio.AddMinutes(8).ToString("yyyy-MM-dd HH:mm"));
            app.Do("pick gridPerdidas 2", "tap Validador_AsignarMultiPerdida");
            app.ScreenWhen(s => s.StartsWith("== AsignarMultiPerdida") && s.Contains("1. "));
            // Setting row 1's date in list #7 splits the stop there and adds a row 2 starting at
            // the cut.
            app.Do($"set #7 1 {corte:yyyy-MM-dd HH:mm}");
            string screen = app.ScreenWhen(s => s.Contains("2. "));
            // The expected text uses corte's default ToString, so it follows the current culture.
            Assert.Contains($"2. Fecha inicio | {corte}", screen);

            // Row 1 gets group 1, type 2 (Averia electrica). Row 2 gets group 3, type 1 (Falta de
            // material).
            foreach (var (row, grupo, tipo) in new[] { (1, 1, 2), (2, 3, 1) })
            {
                app.Do($"pick #7 {row}");
                app.ScreenWhen(s => s.StartsWith("== AsignarPerdidas") && s.Contains("3. "));
                app.Do($"pick gridTipoPerdidas {grupo}");
                // The group list has three rows, so its disappearance means the chosen group's
                // types are shown.
                app.ScreenWhen(s => !s.Contains("3. "));
                app.Do($"pick gridTipoPerdidas {tipo}");
                app.ScreenWhen(s => s.StartsWith("== AsignarMultiPerdida"));
            }
            screen = app.Platform.Screen();
            Assert.Contains("1. Fecha inicio", screen);
            Assert.Contains("| Pérdida | Averia electrica", screen);
            Assert.Contains("| Pérdida | Falta de material", screen);

            app.Do("tap JustificarMultiPerdida_button");
            app.ScreenWhen(s => app.Alert != null);
            Assert.Equal(LangFile.OperacionCorrecta, app.Alert.Title);
            app.Do("answer " + LangFile.Aceptar);
            screen = app.ScreenWhen(s => s.StartsWith("== Perdidas") && s.Contains("| Falta de material |"));
            // newest first (the page loads twice on coming back, its view model's reload and its appearing, which may
            // show rows twice)
            Assert.InRange(screen.IndexOf("| Parada | OF-24001 | Falta de material |"), 0, screen.IndexOf("| Parada | OF-24001 | Averia electrica |"));

            // Stops (idProcesos_Tipo 2) starting at or after the original start are the stretches.
            // Their "inicio" text is ordered by plain string comparison, which matches time order
            // for this fixed-width date format.
            var tramos = Procesos(app, 1).Where(h => (int)h["idProcesos_Tipo"] == 2 && DateTime.Parse((string)h["inicio"]) >= inicio).OrderBy(h => (string)h["inicio"]).ToArray();
            // Id 102 is Averia electrica for the first stretch and 201 is Falta de material for
            // the second.
            Assert.Equal(new[] { 102, 201 }, tramos.Select(h => (int)h["idObservacion"]));
            Assert.All(tramos, h => Assert.True((bool)h["justificado"]));
            // The stretches are contiguous: the first ends where the second starts.
            Assert.Equal((string)tramos[0]["fin"], (string)tramos[1]["inicio"]);
        }

        [Fact]
        public void Ending_a_shift_where_stops_must_be_justified_lists_the_machines_with_losses_until_they_are_justified()
        {
            // Requiring stops to be justified on the first machine makes ending its shift fail
            // with ErrorPerdidas while the 20-minute stop is unjustified.
            using var app = Sesion(p => p["maquinas"][0]["justificar_paradas_app"] = true);
            TerminarTurno(app, 1);
            Assert.Equal(LangFile.ErrorPerdidas, app.Alert?.Message);
            app.Do("answer " + LangFile.Justificar);
            string screen = app.ScreenWhen(s => s.StartsWith("== PerdidasSinJustificar"));
            Assert.Contains("1. Torno CNC 01", screen);

            JustificarPrimeraMaquina(app);

            // Going back once the stop is justified ends the shift, and the row offers "Comenzar
            // turno" again.
            app.Do("tap <");
            screen = app.ScreenWhen(s => s.StartsWith("== Turnos") && s.Contains("1. Torno CNC 01 | Comenzar turno"));
            Assert.Contains("1. Torno CNC 01 | Comenzar turno", screen);
        }

        [Fact]
        public void Once_justified_a_machine_with_open_operations_goes_on_to_ending_them_where_the_plant_asks_it_and_its_shift_ends()
        {
            using var app = Sesion(p =>
            {
                p["maquinas"][0]["justificar_paradas_app"] = true;
                // These two settings make ending the shift show the open operations and offer to
                // end them.
                p["configuracion"]["cerrarSesion_ensennarOperaciones"] = true;
                p["configuracion"]["cerrarSesion_pararOperacion"] = true;
            });
            TerminarTurno(app, 1);
            app.Do("answer " + LangFile.Justificar);
            app.ScreenWhen(s => s.StartsWith("== PerdidasSinJustificar") && s.Contains("1. "));
            JustificarPrimeraMaquina(app);

            app.Do("tap <");
            app.ScreenWhen(s => app.Alert != null);
            Assert.Equal(LangFile.AvisoOperaciones, app.Alert?.Message);
            app.Do("answer " + LangFile.Si);
            Assert.Contains("1. Torno CNC 01 | Torneado exterior", app.ScreenWhen(s => s.StartsWith("== OperacionesAbiertasLista") && s.Contains("1. ")));
            app.Do("pick operacionesAbiertasLista 1");
            app.ScreenWhen(s => s.StartsWith("== FinalizarPararOperacion") && s.Contains("\"12/50\""));
            // Adds 3 finished pieces to the 12 already done out of 50. After the two
            // confirmations, the run holds 12 + 3 = 15 and is marked finished.
            app.Do("set ntry_PiezasTerminadas 3", "tap " + LangFile.Finalizar, "answer " + LangFile.Aceptar, "answer " + LangFile.Aceptar);
            Assert.Contains("1. Torno CNC 01 | Comenzar turno", app.ScreenWhen(s => s.StartsWith("== Turnos") && s.Contains("1. Torno CNC 01 | Comenzar turno")));
            var run = (JsonObject)app.Plant.Read(p => p["historicoOperaciones"][0]);
            Assert.Equal((15, true), ((int)run["hechas"], (bool)run["terminado"]));
        }

        [Fact]
        public void Closing_the_session_where_stops_must_be_justified_opens_the_losses_page_which_keeps_the_user_while_some_remain()
        {
            using var app = Sesion(p => p["maquinas"][0]["justificar_paradas_app"] = true);
            app.LogIn();
            app.StartShift(1);
            // Closing the session is confirmed first. The next alert about losses to justify is
            // answered "Sí", which opens the losses page.
            app.Do("tap CerrarSesion_Menu_button", "answer " + LangFile.CerrarSesion);
            app.ScreenWhen(s => app.Alert != null);
            app.Do("answer " + LangFile.Si);
            string screen = app.ScreenWhen(s => s.StartsWith("== Perdidas") && s.Contains("2. "));
            Assert.Contains("Bonos - Torno CNC 01", screen);

            // Leaving while a stop remains unjustified only shows AvisoPerdidas, and the user
            // stays on the losses page.
            app.Do("tap <");
            Assert.Equal(LangFile.AvisoPerdidas, app.Alert?.Message);
            app.Do("answer " + LangFile.Aceptar);
            Assert.StartsWith("== Perdidas", app.Platform.Screen());
        }

        [Fact]
        public void A_stop_shorter_than_TiempoParada_needs_no_justification_and_the_shift_ends_without_asking()
        {
            // With TiempoParada at 30, the 20-minute and 3-minute stops are both shorter, so none
            // needs justifying.
            using var app = Sesion(p => p["configuracion"]["TiempoParada"] = 30);
            app.LogIn();
            app.StartShift(1);
            app.Do("tap Turnos_Menu_button");
            app.ScreenWhen(s => s.StartsWith("== Turnos") && s.Contains("1. Torno CNC 01 | Terminar turno"));
            app.Do("pick MaquinaslogueableslistView 1 Terminar turno");

            string screen = app.ScreenWhen(s => s.Contains("1. Torno CNC 01 | Comenzar turno"));
            Assert.Contains("1. Torno CNC 01 | Comenzar turno", screen);
            Assert.Null(app.Alert);
            // Ending the shift leaves process 3 unjustified.
            Assert.False((bool)Proceso(app, 3)["justificado"]);
        }

        [Fact]
        public void On_an_offline_station_a_stop_entered_by_hand_is_saved_justified_unless_it_ends_before_it_starts()
        {
            using var app = Sesion();
            PerdidasAlTerminarTurno(app, 7);
            app.Do("tap Asignar_Pararada_Justificada");
            app.ScreenWhen(s => s.StartsWith("== AsignarParadaJustificada") && s.Contains("3. Falta de recursos"));
            // Group 3, type 1 is Falta de material, stored as idObservacion 201.
            app.Do("pick gridTipoPerdidas 3");
            app.ScreenWhen(s => s.Contains("1. Falta de material"));
            app.Do("pick gridTipoPerdidas 1");

            var dia = DateTime.Today;
            // The end, 00:05, comes before the start, 00:20. Saving leaves the page open and adds
            // nothing, and "wait 1" gives any save time to happen before the count is checked.
            app.Do($"set fechaInicio {dia.AddMinutes(20):yyyy-MM-dd HH:mm}", $"set fechaFin {dia.AddMinutes(5):yyyy-MM-dd HH:mm}", "tap Guardar", "wait 1");
            Assert.StartsWith("== AsignarParadaJustificada", app.Platform.Screen());
            // The station's single existing process means the invalid stop was not stored.
            Assert.Single(Procesos(app, 7));

            app.Do($"set fechaFin {dia.AddMinutes(35):yyyy-MM-dd HH:mm}", "tap Guardar");
            app.ScreenWhen(s => s.StartsWith("== Perdidas"));
            var parada = Procesos(app, 7).Last();
            Assert.Equal(2, (int)parada["idProcesos_Tipo"]);
            Assert.Equal(201, (int)parada["idObservacion"]);
            Assert.True((bool)parada["justificado"]);
            // Times are stored in ISO form with zero seconds. With dia at midnight, the stop runs
            // from 00:20 to 00:35.
            Assert.Equal($"{dia.AddMinutes(20):yyyy-MM-ddTHH:mm}:00", (string)parada["inicio"]);
            Assert.Equal($"{dia.AddMinutes(35):yyyy-MM-ddTHH:mm}:00", (string)parada["fin"]);
        }
    }
}
