/*
 * Drives an AppSession through planning and operation flows on the lathe (machine 1), the offline
 * station (7), the oven (3) and the injection machine (2), and checks the screens and the plant
 * records they write. Abrir is the shared setup: it collects the pages of earlier tests, builds a
 * session whose seed the planta delegate can edit, signs in, starts shift 1 and opens a machine.
 * Torno, Puesto, TornoBase53 and PerdidasDelTorno build on it, and Run, Proceso and Palet read
 * records back by id. Plant records are read only after ScreenWhen has seen the page the flow ends
 * on, so each check follows the write it expects.
 */
using FendaFen.Portable.Idiomas;
using System.Linq;
using System.Text.Json.Nodes;
using FendaFen.Server;

namespace FendaFen.Tests
{
    // Planning and operations: planned work, assigning work orders, serial numbers, operators, finishing and stopping
    // operations and pieces, multiple assignments, the preparation split and palletising.
    public class PlanningTests
    {
        // Logged in as ana (of database 1, or the one given) with the shift started, the page of the machine open once it
        // shows what is awaited.
        static AppSession Abrir(int maquina, string muestra, System.Action<JsonObject> planta, int idDb = 1)
        {
            // The pages of an earlier run are gone, as in a new process (their view models still listen to MessagingCenter).
            System.GC.Collect();
            System.GC.WaitForPendingFinalizers();
            // planta edits the seed before anything is signed in; a null delegate leaves the seed
            // as it is.
            var app = new AppSession(planta);
            // Signing in through the fields rather than LogIn is what lets the database id be
            // chosen.
            app.Do($"set lbl_UserID {idDb}", "set lbl_Username ana", "set lbl_Password ana123", "tap Btn_signin");
            // StartShift(1) needs the shift screen with at least one listed machine; Abrir starts
            // shift 1 whichever machine it opens afterwards.
            app.ScreenWhen(s => s.StartsWith("== Turnos") && s.Contains("1. "));
            app.StartShift(1);
            app.OpenMachine(maquina);
            app.ScreenWhen(s => s.Contains(muestra));
            return app;
        }

        // The lathe (machine 1), which turns OF-24001 (run 1).
        static AppSession Torno(System.Action<JsonObject> planta = null) => Abrir(1, "OF-24001", planta);

        // The offline station (machine 7), which assembles the flange BR-001 (run 5).
        static AppSession Puesto(System.Action<JsonObject> planta = null) => Abrir(7, "OF-24003", planta);

        // The lathe for ana as a user of database 53, whose plant asks for heats and lots (pedirColadaLote) and ends the
        // operations before the one finished (terminarOperacionesAnteriores); the lathe runs the threading (op 2) of OF-24001.
        static AppSession TornoBase53() => Abrir(1, "20 - Roscado", p =>
        {
            // User 101's IdDb must equal the 53 passed to Abrir, which is typed into lbl_UserID
            // when signing in.
            p.Usuario(101)["IdDb"] = 53;
            p["configuracion"]["pedirColadaLote"] = true;
            p["configuracion"]["terminarOperacionesAnteriores"] = true;
            // Run 1 is moved to operation 2, which is why the lathe's page shows "20 - Roscado",
            // the text Abrir waits for.
            p.Por("historicoOperaciones", 1)["idOperacion"] = 2;
        }, 53);

        static JsonObject Run(AppSession app, int id) => (JsonObject)app.Plant.Read(p => p.Por("historicoOperaciones", id));

        static JsonObject Proceso(AppSession app, int id) => (JsonObject)app.Plant.Read(p => p.Por("historicoProcesos", id));

        // The lathe's losses page (its processes listed; the morning's stop without work order, process 16, lasted ten
        // minutes and waits to be justified).
        static AppSession PerdidasDelTorno()
        {
            // The end is set relative to the current time, so the stop lies in the recent past on
            // whatever day the test runs.
            var app = Torno(p => p.Por("historicoProcesos", 16)["fin"] = Plant.Date(System.DateTime.Now.AddMinutes(-180)));
            app.Do("tap Pérdidas");
            // The predicate looks for a row whose work order and loss columns are empty, which is
            // the stop the tests below act on.
            app.ScreenWhen(s => s.StartsWith("== Perdidas") && s.Contains("| Parada |  |  |"));
            return app;
        }

        [Fact]
        public void Planned_work_lists_the_lathes_operations_and_on_request_those_it_can_also_make_and_cannot_make_yet()
        {
            using var app = Torno();
            app.Do("tap Planificado");
            string screen = app.ScreenWhen(s => s.Contains("Mandrinado"));
            Assert.Contains("1. OF-24001 | Talleres Norte | Eje de transmision | Torneado exterior | 50", screen);
            Assert.Contains("2. OF-24001 | Talleres Norte | Eje de transmision | Roscado | 50", screen);
            // The list is numbered in order; the boring of OF-24004 is third, and the assignment
            // tests below pick it as gridOF 3.
            Assert.Contains("3. OF-24004 | Hidraulicas Este | Casquillo guia | Mandrinado | 30", screen);

            // The final check of OF-24004 can also run on the lathe, but the boring before it has made no piece yet.
            app.Do("tap Ver compatibles", "tap Ver operaciones no realizables");
            // The makeable and compatible rows are added after the three planned ones, so the
            // final check comes fourth.
            Assert.Contains("4. OF-24004 | Hidraulicas Este | Casquillo guia | Control final | 30", app.ScreenWhen(s => s.Contains("Control final")));
            app.Do("back");
            Assert.StartsWith("== Maquina", app.ScreenWhen(s => s.StartsWith("== Maquina")));
        }

        [Fact]
        public void A_planned_operations_tools_show_where_they_are_and_lead_on_to_the_consumables_page()
        {
            using var app = Torno();
            app.Do("tap Planificado");
            app.ScreenWhen(s => s.Contains("Mandrinado"));
            // The threading needs no tools.
            app.Do("pick gridOF 2 Button");
            // This predicate ignores the screen text and waits only until an alert is open.
            app.ScreenWhen(s => app.Alert != null);
            Assert.Equal(LangFile.operacionSinHerramientas, app.Alert?.Message);
            app.Do("answer " + LangFile.Cancelar);
            // The trailing newline keeps this from matching the Planificado_consumibles page,
            // whose heading starts with the same word.
            app.ScreenWhen(s => s.StartsWith("== Planificado\n"));

            // The turning's cutter and drill are in the lathe's spindle head; the drill's life runs out before the pieces left.
            app.Do("pick gridOF 1 Button");
            string screen = app.ScreenWhen(s => s.StartsWith("== Planificado_consumibles") && s.Contains("2. "));
            // Each tool row gives its location, the count needed, its life used against its total
            // life, the time left and its unit code.
            Assert.Contains("1. FP-50 | Fresa de planear D50 | Fresa | Cabezal Torno CNC 01 | 1 | 0/0 | 03:30:00/10:00:00 | 03:58:00 | FP50-001", screen);
            Assert.Contains("2. BR-08 | Broca HSS D8 | Broca | Cabezal Torno CNC 01 | 2 |", screen);
            // its time left is negative: the minus sign before its hours, minutes and seconds
            Assert.Contains("| 01:00:00/02:00:00 | -01:32:00 | BR08-001", screen);
            // The second row's button is picked by its text and opens the consumables page already
            // searched for that drill.
            app.Do("pick gridConsumibles 2 \uE906");
            screen = app.ScreenWhen(s => s.StartsWith("== AltasBajasConsumibles") && s.Contains("3. "));
            Assert.Contains("BusquedaEntry            Entry                  \"Broca HSS D8\"", screen);
            // The third row is a unit of the same drill kept in another place, BR08-003.
            Assert.Contains("3.  | Broca HSS D8 | Broca | BR08-003 | Almacen taller", screen);
        }

        [Fact]
        public void Assigning_an_operation_searched_for_starts_it_on_the_lathe_and_leaves_the_one_before_pending()
        {
            using var app = Torno();
            app.Do("tap Asignar operaciones");
            app.ScreenWhen(s => s.Contains("Mandrinado"));
            // The popup's search text narrows the list before Buscar_Popup_Btn runs it.
            app.Do("tap Buscar", "set BusquedaAvanzadaEntry casquillo", "tap Buscar_Popup_Btn");
            string screen = app.ScreenWhen(s => s.Contains("Control final"));
            Assert.Contains("1. OF-24004 | Hidraulicas Este | Casquillo guia | Casquillo | Mandrinado | 30", screen);
            // The threading is absent, so the search replaced the list rather than adding to it.
            Assert.DoesNotContain("Roscado", screen);

            app.Do("pick gridOF 1");
            Assert.Contains("OF-24004", app.ScreenWhen(s => s.StartsWith("== Maquina") && s.Contains("OF-24004")));
            // The lathe now runs operation 6, and the turning's run 1 stays open but is marked
            // parado.
            var run = (JsonObject)app.Plant.Read(p => p.OperacionActual(1));
            Assert.Equal(6, (int)run["idOperacion"]);
            Assert.True((bool)Run(app, 1)["parado"]);
        }

        // The plant as seeded: OF-24001's threading follows the lathe's turning, and is the work order's last operation.
        [Fact]
        public void The_lathes_next_operation_ends_the_turning_and_starts_the_threading()
        {
            using var app = Torno();
            // SiguienteOp asks for the pieces finished; 5 are entered before saving.
            app.Do("tap " + LangFile.SiguienteOp, "set Ntry_PiezasTerminadas 5", "tap Guardar");
            string screen = app.ScreenWhen(s => s.StartsWith("== Maquina") && s.Contains("20 - Roscado"));
            // With the threading current there is no next operation, so the page no longer offers
            // SiguienteOp.
            Assert.DoesNotContain(LangFile.SiguienteOp, screen);
            Assert.Equal(2, (int)((JsonObject)app.Plant.Read(p => p.OperacionActual(1)))["idOperacion"]);
            Assert.NotNull(Run(app, 1)["fin"]);
        }

        [Fact]
        public void The_ovens_next_operation_ends_the_quench_with_its_piece_and_starts_the_flanges_assembly()
        {
            using var app = Abrir(3, "Temple por induccion", null);
            // The oven moves on without any quantity being entered; its run 3 still ends with 7
            // made.
            app.Do("tap " + LangFile.SiguienteOp);
            app.ScreenWhen(s => s.StartsWith("== HornosInduccion") && s.Contains("Montaje de brida"));
            Assert.Equal(5, (int)((JsonObject)app.Plant.Read(p => p.OperacionActual(3)))["idOperacion"]);
            Assert.Equal(7, (int)Run(app, 3)["hechas"]);
        }

        [Fact]
        public void A_serialised_operation_asks_for_the_piece_a_new_serial_number_is_added_and_a_missing_heat_completed()
        {
            using var app = Torno();
            app.Do("tap Asignar operaciones");
            app.ScreenWhen(s => s.Contains("Mandrinado"));
            // chck_SoloMaqCompatibles is toggled before the search so that the oven's quench is
            // among the results for the lathe.
            app.Do("tap Buscar", "set BusquedaAvanzadaEntry brida", "tap chck_SoloMaqCompatibles", "tap Buscar_Popup_Btn");
            app.ScreenWhen(s => s.Contains("Temple por induccion"));
            app.Do("pick gridOF 1");
            // The quench's pieces: those it has not made yet, with their heat.
            string screen = app.ScreenWhen(s => s.Contains("BR-004"));
            // Each row shows the serial number, its heat and the serial number again; BR-004 has
            // an empty heat.
            Assert.Contains("1. BR-003 | C-5522 | BR-003", screen);
            Assert.Contains("2. BR-004 |  | BR-004", screen);

            // Nuevo adds a piece with its heat before any piece is chosen, and the list then shows
            // it as row 3.
            app.Do("tap Nuevo", "set Entry_NSerie_PopUp BR-005", "set Entry_Colada_PopUp C-5530", "tap Btn_AceptarDatosOperacion");
            Assert.Contains("3. BR-005 | C-5530 | BR-005", app.ScreenWhen(s => s.Contains("BR-005")));
            // BR-004 has no heat yet: choosing it asks for one, then starts the quench on it.
            app.Do("pick gridNSeries 2", "set Entry_Colada_PopUp C-5523", "tap Btn_AceptarDatosOperacion");
            Assert.Contains("BR-004", app.ScreenWhen(s => s.StartsWith("== Maquina") && s.Contains("BR-004")));

            var run = (JsonObject)app.Plant.Read(p => p.OperacionActual(1));
            // One tuple compares operation, serial number and heat at once, so a mismatch in any
            // of them fails the assertion.
            Assert.Equal((4, "BR-004", "C-5523"), ((int)run["idOperacion"], (string)run["nSerie"], (string)run["colada"]));
            var series = app.Plant.Read(p => p["numerosSerie"]).AsArray();
            Assert.Contains(series, n => (string)n["numeroSerie"] == "BR-005" && (string)n["colada"] == "C-5530");
            // The heat given when BR-004 was picked is saved on its serial number record, not only
            // on the run.
            Assert.Contains(series, n => (string)n["numeroSerie"] == "BR-004" && (string)n["colada"] == "C-5523");
        }

        [Fact]
        public void Updating_the_lathes_quantities_adds_the_pieces_and_leaves_the_operation_running()
        {
            using var app = Torno();
            app.Do("tap Terminar pieza");
            // The row shows 20 for the turning before anything is entered.
            app.ScreenWhen(s => s.StartsWith("== TerminarAsignacionMultiple") && s.Contains("Torneado exterior | 20 |"));
            // The 7 entered are added to the run's 12 made, giving the 19 checked below; fin stays
            // empty because the operation goes on.
            app.Do("set listaOperaciones 1 7", "tap Guardar");
            app.ScreenWhen(s => s.StartsWith("== Maquina"));
            Assert.Equal(19, (int)Run(app, 1)["hechas"]);
            Assert.Null(Run(app, 1)["fin"]);
        }

        [Fact]
        public void Finishing_the_lathes_operation_saves_the_pieces_it_proposes_and_ends_it()
        {
            using var app = Torno();
            app.Do("tap Terminar operación");
            app.ScreenWhen(s => s.Contains("Torneado exterior | "));
            // #5 addresses the list by its position on screen; the next test picks the same list
            // by its name, listaOperaciones.
            app.Do("pick #5 1 Estado", "pick #5 1 Terminada");
            // Choosing Terminada proposes the pieces still to make: 50 planned less 12 made gives
            // 38.
            Assert.Contains("Torneado exterior | 38 | 0 | 0", app.ScreenWhen(s => s.Contains("| 38 |")));
            // Guardar asks for a confirmation, and a second alert follows, which is cancelled so
            // that no further operation is started.
            app.Do("tap Guardar", "answer Aceptar");
            app.ScreenWhen(s => app.Alert != null);
            app.Do("answer Cancelar");
            // "-" is what the machine page shows once no operation runs on the lathe.
            app.ScreenWhen(s => s.StartsWith("== Maquina") && s.Contains("\"-\""));

            // The run's 12 made plus the 38 proposed give 50, and operation 1 is marked terminada.
            Assert.Equal(50, (int)Run(app, 1)["hechas"]);
            Assert.True((bool)app.Plant.Read(p => p.Por("operaciones", 1))["terminada"]);
            Assert.Null(app.Plant.Read(p => p.OperacionActual(1)));
        }

        [Fact]
        public void Finishing_the_lathes_operation_to_start_another_on_its_time_split_saves_its_scrapped_pieces()
        {
            using var app = Torno(p => p.Maquina(1)["distribuirTiempoOperacion"] = true);
            app.Do("tap Terminar operación");
            app.ScreenWhen(s => s.Contains("Torneado exterior | "));
            app.Do("pick listaOperaciones 1 Estado", "pick listaOperaciones 1 Terminada");
            app.ScreenWhen(s => s.Contains("Torneado exterior | 38 | 0 | 0"));
            // The row's boxes have no name: the scrapped pieces are the first that shows 0, before the set-aside ones.
            app.Do("set 0 2");
            // The 2 typed into the first box land in the scrapped column, leaving the set-aside
            // column at 0.
            app.ScreenWhen(s => s.Contains("Torneado exterior | 38 | 2 | 0"));
            app.Do("tap Guardar", "answer Aceptar");
            // With distribuirTiempoOperacion on, saving offers to start another operation, in the
            // alert checked here.
            app.ScreenWhen(s => app.Alert?.Message == LangFile.comenzarOtraOperacion);
            // Another operation, the threading, on the time split: accepting it ends the turning.
            app.Do("answer Aceptar");
            // The distribution page shows one row taking 100 before a second operation is chosen
            // for it.
            app.ScreenWhen(s => s.StartsWith("== DistribucionPreparacion") && s.Contains("| 100 |"));
            app.Do("pick gridAsignacionMultiple 1 Frame");
            app.ScreenWhen(s => s.StartsWith("== AsignarOF") && s.Contains("Roscado"));
            app.Do("pick gridOF 2");
            app.ScreenWhen(s => s.StartsWith("== DistribucionPreparacion") && s.Contains("Roscado"));
            app.Do("tap Aceptar");
            app.ScreenWhen(s => s.StartsWith("== Maquinas"));

            // The seed's scrapped piece and the two entered.
            Assert.Equal((50, 3), ((int)Run(app, 1)["hechas"], (int)Run(app, 1)["achatarradas"]));
            Assert.True((bool)Run(app, 1)["terminado"]);
        }
    
        [Fact]
        public void A_stop_without_work_order_is_given_one_from_the_losses_page()
        {
            using var app = PerdidasDelTorno();
            // Its row: a stop without work order nor loss.
            string fila = System.Text.RegularExpressions.Regex.Match(app.Platform.Screen(), @"(\d+)\.  \| Parada \|  \|  \|").Groups[1].Value;
            app.Do($"pick gridPerdidas {fila}", "tap Validador_AsignarOF");
            app.ScreenWhen(s => s.StartsWith("== AsignarOF") && s.Contains("Mandrinado"));
            // Row 3 of the assignable list is the boring of OF-24004, operation 6.
            app.Do("pick gridOF 3");
            app.ScreenWhen(s => s.StartsWith("== Perdidas"));

            // The stop's process points to the run it was given through idHistoricoOperaciones,
            // and that run is the one checked.
            var run = Run(app, (int)Proceso(app, 16)["idHistoricoOperaciones"]);
            Assert.Equal(6, (int)run["idOperacion"]);
            // The run's end equals the stop's end, both compared as stored strings.
            Assert.Equal((string)Proceso(app, 16)["fin"], (string)run["fin"]);
        }

        [Fact]
        public void The_offline_station_enters_an_operation_made_earlier_with_its_pieces()
        {
            using var app = new AppSession();
            // Ending the shift on the station asks to justify its stop: its losses page offers deferred operations.
            app.LogIn();
            // Starting the shift from the list row of machine 7 asks for confirmation through
            // Aceptar Turno.
            app.Do("pick MaquinaslogueableslistView 7 Comenzar turno");
            app.ScreenWhen(s => s.Contains("Aceptar Turno"));
            app.Do("tap Aceptar Turno");
            app.ScreenWhen(s => s.Contains("7. ") && s.Contains("Terminar turno"));
            // Ending the shift raises an alert; answering Sí leads to the station's losses page.
            app.Do("pick MaquinaslogueableslistView 7 Terminar turno");
            app.ScreenWhen(s => app.Alert != null);
            app.Do("answer Sí");
            app.ScreenWhen(s => s.StartsWith("== Perdidas") && s.Contains("1. "));

            app.Do("tap Asignar_Operacion_Indiferido");
            app.ScreenWhen(s => s.Contains("Montaje de brida"));
            app.Do("tap Ver operaciones no realizables");
            app.ScreenWhen(s => s.Contains("Control final"));
            // With the unmakeable operations shown, row 2 is the one assigned as a deferred
            // operation.
            app.Do("pick gridOF 2");
            string screen = app.ScreenWhen(s => s.StartsWith("== AsignarOFIndiferida") && s.Contains("\"30\""));
            // The final check of OF-24004 still has all 30 pieces to make.
            Assert.Matches(@"lbl_PiezasRestantes\s+Label\s+""30""", screen);
            app.Do("set ntry_PiezasTerminadas 5", "tap Guardar");
            app.ScreenWhen(s => s.StartsWith("== Perdidas"));

            // The run entered is appended, so it is the last record of historicoOperaciones.
            var run = (JsonObject)app.Plant.Read(p => p.Lista("historicoOperaciones").Last());
            // The run belongs to machine 7 and operation 7, with the 5 pieces entered, and is
            // marked terminado.
            Assert.Equal((7, 7, 5, true), ((int)run["idMaquina"], (int)run["idOperacion"], (int)run["hechas"], (bool)run["terminado"]));
        }

        [Fact]
        public void Another_operator_is_given_the_operation_of_a_stop_by_a_double_tap()
        {
            using var app = PerdidasDelTorno();
            app.Do("pick gridPerdidas 2", "tap Validador_AsignarOperario");
            // Row 2 of the users list is operator 103.
            Assert.Contains("2. 103 | Marta Lopez", app.ScreenWhen(s => s.StartsWith("== AsignarOperario") && s.Contains("2. ")));
            // A double tap on the row assigns the operator, with no button to confirm.
            app.Do("double gridUsuarios 2");
            app.ScreenWhen(s => s.StartsWith("== Perdidas"));

            // The stop's process 3 and the lathe's run 1 both take operator 103.
            Assert.Equal(103, (int)Proceso(app, 3)["numOperario"]);
            Assert.Equal(103, (int)Run(app, 1)["numOperario"]);
        }
    
        [Fact]
        public void Two_operations_share_the_lathe_and_its_preparation_and_each_gets_its_pieces_when_it_ends()
        {
            using var app = Torno(p =>
            {
                var torno = p.Maquina(1);
                torno["distribuirTiempoOperacion"] = true;
                torno["distribuirTiempoPreparacion"] = true;
                p["configuracion"]["pedirCantidadesPreparacion"] = true;
                p["configuracion"]["appLimitarTerminadasSuperiorAPlanificadas"] = false;
            });
            app.Do("tap Asignar operaciones");
            // With the time split, Asignar operaciones opens the distribution page with two rows
            // to fill, not the assignment list.
            app.ScreenWhen(s => s.StartsWith("== DistribucionPreparacion") && s.Contains("2. "));
            // Row 1 gets the threading, gridOF row 2, and row 2 gets the boring, gridOF row 3.
            foreach (var (fila, operacion) in new[] { (1, 2), (2, 3) })
            {
                app.Do($"pick gridAsignacionMultiple {fila} Frame");
                app.ScreenWhen(s => s.StartsWith("== AsignarOF") && s.Contains("Mandrinado"));
                app.Do($"pick gridOF {operacion}");
                app.ScreenWhen(s => s.StartsWith("== DistribucionPreparacion"));
            }
            // Each row shows the operation chosen for it.
            Assert.Contains("2. 2 | OF-24004 - Hidraulicas Este | Casquillo guia - Mandrinado |", app.ScreenWhen(s => s.Contains("Mandrinado")));
            app.Do("tap Aceptar");
            app.ScreenWhen(s => s.StartsWith("== Maquina"));
            // Each matching node is deep-cloned because a JsonNode that already has a parent
            // cannot be added to a new JsonArray; the copies also stay unchanged while the app
            // goes on writing.
            var runs = app.Plant.Read(p => new JsonArray(p.Lista("historicoOperaciones").Where(h => (int)h["idMaquina"] == 1 && h["fin"] == null).Select(h => h.DeepClone()).ToArray())).AsArray();
            Assert.Equal(new[] { 2, 6 }, runs.Select(h => (int)h["idOperacion"]));
            // Two operations share the lathe, so each gets 50 of 100.
            Assert.All(runs, h => Assert.Equal(50, (double)h["porcentaje"]));
            // Both runs carry the same idOperacionManual, which ties them together.
            Assert.Single(runs.Select(h => (int)h["idOperacionManual"]).Distinct());

            // Preparation on both, then its end asks for each one's pieces.
            app.Do("tap Preparación", "answer Aceptar");
            // The predicate waits on the plant, not the screen, until the lathe's current process
            // is of type 3.
            app.ScreenWhen(s => (int?)app.Plant.Read(p => p.ProcesoActual(1))["idProcesos_Tipo"] == 3);
            app.Do("tap Preparación");
            app.ScreenWhen(s => s.StartsWith("== DistribucionPreparacion") && s.Contains("2. "));
            // Ending the preparation asks each row for its pieces: 4 for the first run and 2 for
            // the second, checked below against the run ids saved earlier.
            app.Do("set gridAsignacionMultiple 1 4", "set gridAsignacionMultiple 2 2", "tap Aceptar");
            app.ScreenWhen(s => s.StartsWith("== Maquina"));
            Assert.Equal((4, 2), ((int)Run(app, (int)runs[0]["id"])["hechas"], (int)Run(app, (int)runs[1]["id"])["hechas"]));
        }
    
        static JsonObject Palet(AppSession app, int id) => (JsonObject)app.Plant.Read(p => p.Por("palets", id));

        [Fact]
        public void A_free_pallet_of_the_injection_machine_is_given_an_operation_and_started()
        {
            using var app = new AppSession();
            app.LogIn("luis", "luis123");
            // Accepting the shift screen leads to the machines list, with no call to StartShift.
            app.Do("tap Aceptar");
            app.ScreenWhen(s => s.StartsWith("== Maquinas") && s.Contains("1. "));
            app.OpenMachine(2);
            app.ScreenWhen(s => s.StartsWith("== Maquina") && s.Contains("OF-24002"));

            // The machine's palletising system: operations go onto its pallets.
            app.Do("tap Asignar operaciones");
            string screen = app.ScreenWhen(s => s.StartsWith("== Paletizado") && s.Contains("3. "));
            // Each row shows the pallet and its work order, part, operation and a last column.
            Assert.Contains("1.  | P1 | OF-24002 - Plasticos Sur | Carcasa frontal - Carcasa | Inyeccion | 1", screen);
            app.Do("pick gridPaletizado 2 Frame");
            app.ScreenWhen(s => s.StartsWith("== AsignarOF") && s.Contains("Inyeccion tapa"));
            // The lid injection, row 2, is put on pallet P2; the list then shows it in row 2
            // beside OF-24005.
            app.Do("pick gridOF 2");
            Assert.Contains("2.  | P2 | OF-24005 - Plasticos Sur | Tapa trasera | Inyeccion tapa | 2", app.ScreenWhen(s => s.StartsWith("== Paletizado") && s.Contains("OF-24005")));
            app.Do("tap Guardar");
            app.ScreenWhen(s => s.StartsWith("== Maquina"));
            // After saving, pallet 2 holds operation 8 with estado 2.
            Assert.Equal((8, 2), ((int)Palet(app, 2)["idOperacion"], (int)Palet(app, 2)["estado"]));

            // The pallet goes onto the machine: its operation starts, the one before waits on its pallet.
            app.Do("tap Iniciar");
            app.ScreenWhen(s => s.StartsWith("== Paletizado") && s.Contains("3. "));
            // Row 2 is chosen by its Grid, not its Frame, which would open the assignment list
            // again.
            app.Do("pick gridPaletizado 2 Grid", "tap Iniciar");
            app.ScreenWhen(s => s.StartsWith("== Maquina"));
            Assert.Equal(8, (int)app.Plant.Read(p => p.OperacionActual(2))["idOperacion"]);
            // The two pallets swap estado values: pallet 2 goes from 2 to 1 and pallet 1 ends at
            // 2.
            Assert.Equal((1, 2), ((int)Palet(app, 2)["estado"], (int)Palet(app, 1)["estado"]));
        }
    
        [Fact]
        public void The_offline_station_finishes_its_serialised_operation_with_its_piece()
        {
            using var app = Puesto();
            app.Do("tap Terminar operación");
            app.ScreenWhen(s => s.StartsWith("== FinalizarPararOperacion") && s.Contains("Finalizar"));
            // Finalizar asks for a confirmation, and then offers another operation, which is
            // declined.
            app.Do("tap Finalizar", "answer Aceptar");
            app.ScreenWhen(s => app.Alert?.Message == LangFile.comenzarOtraOperacion);
            app.Do("answer Cancelar");
            app.ScreenWhen(s => s.StartsWith("== MaquinaOffline"));

            var run = Run(app, 5);
            // The station's serialised run ends with its one piece made.
            Assert.Equal((1, true), ((int)run["hechas"], (bool)run["terminado"]));
            Assert.NotNull((string)run["fin"]);
        }

        [Fact]
        public void Stopping_an_operation_takes_no_more_finished_pieces_than_it_still_has_to_make()
        {
            // The station runs the final check of OF-24004 instead (30 pieces, none made, no serial numbers).
            using var app = Puesto(p => { var run = p.Por("historicoOperaciones", 5); run["idOperacion"] = 7; run["nSerie"] = ""; });
            app.Do("tap Terminar operación");
            app.ScreenWhen(s => s.Contains("lbl_PiezasRestantes") && s.Contains("\"30\""));
            // 40 is typed while only 30 are left.
            app.Do("set ntry_PiezasTerminadas 40");
            // The input shows 30, so the value is held to the pieces left before Parar is tapped.
            Assert.Matches(@"ntry_PiezasTerminadas\s+RadNumericInput\s+""30""", app.Platform.Screen());
            app.Do("tap Parar", "answer Aceptar");
            app.ScreenWhen(s => app.Alert?.Message == LangFile.comenzarOtraOperacion);
            app.Do("answer Cancelar");
            app.ScreenWhen(s => s.StartsWith("== MaquinaOffline"));

            var run = Run(app, 5);
            // The run stops with 30 made, yet operation 7 is not marked terminada, as only
            // finishing does that.
            Assert.Equal((30, true), ((int)run["hechas"], (bool)run["parado"]));
            Assert.False((bool)app.Plant.Read(p => p.Por("operaciones", 7))["terminada"]);
        }

        [Fact]
        public void Finishing_the_stations_piece_starts_the_next_one_of_the_heat_and_lot_chosen()
        {
            using var app = Puesto();
            app.Do("tap Terminar pieza");
            // The page lists the heats to choose from, C-5521 first.
            app.ScreenWhen(s => s.StartsWith("== FinalizarPieza") && s.Contains("1. C-5521"));
            // After the heat is chosen, Aceptar leads to its lots, in which L-8 is second.
            app.Do("tap Finalizada", "pick rdgColadas 1", "tap Aceptar");
            Assert.Contains("2. L-8", app.ScreenWhen(s => s.Contains("rdgLotes")));
            app.Do("pick rdgLotes 2", "tap Aceptar");
            app.ScreenWhen(s => s.StartsWith("== MaquinaOffline"));

            Assert.Equal((1, true), ((int)Run(app, 5)["hechas"], (bool)Run(app, 5)["terminado"]));
            var siguiente = (JsonObject)app.Plant.Read(p => p.OperacionActual(7));
            // The next run starts on its own on operation 5 with the next serial number, BR-002.
            Assert.Equal((5, "BR-002"), ((int)siguiente["idOperacion"], (string)siguiente["nSerie"]));
        }
    
        [Fact]
        public void A_plant_that_asks_for_heat_and_lot_gives_the_piece_the_heat_and_lot_chosen()
        {
            using var app = TornoBase53();
            app.Do("tap Asignar operaciones");
            app.ScreenWhen(s => s.StartsWith("== AsignarOF") && s.Contains("Mandrinado"));
            app.Do("tap Buscar", "set BusquedaAvanzadaEntry brida", "tap chck_SoloMaqCompatibles", "tap Buscar_Popup_Btn");
            app.ScreenWhen(s => s.Contains("Temple por induccion"));
            // The quench's heats still to make, then the lots of the one chosen.
            app.Do("pick gridOF 1");
            // With pedirColadaLote on, picking the quench asks for a heat instead of a serial
            // number.
            Assert.Contains("1. C-5522", app.ScreenWhen(s => s.Contains("gridColada") && s.Contains("1. C-5522")));
            app.Do("pick gridColada 1", "tap Aceptar");
            Assert.Contains("1. L-9", app.ScreenWhen(s => s.Contains("gridLote") && s.Contains("1. L-9")));
            app.Do("pick gridLote 1", "tap Aceptar");
            app.ScreenWhen(s => s.StartsWith("== Maquina") && s.Contains("C-5522"));

            var run = (JsonObject)app.Plant.Read(p => p.OperacionActual(1));
            // The serial number is built from heat and lot joined by an underscore, C-5522 and L-9
            // giving "C-5522_L-9".
            Assert.Equal((4, "C-5522", "L-9", "C-5522_L-9"), ((int)run["idOperacion"], (string)run["colada"], (string)run["lote"], (string)run["nSerie"]));
        }

        [Fact]
        public void Finishing_an_operation_finishes_those_before_it_when_the_plant_asks()
        {
            using var app = TornoBase53();
            // Database 53 ends the operation on its own page, with the pieces counted.
            app.Do("tap Terminar operación");
            // "12/50" shows the run's 12 made of 50.
            app.ScreenWhen(s => s.StartsWith("== FinalizarPararOperacion") && s.Contains("\"12/50\""));
            // Two confirmations follow Finalizar and both are accepted before the offer of another
            // operation appears.
            app.Do("set ntry_PiezasTerminadas 5", "tap Finalizar", "answer Aceptar", "answer Aceptar");
            app.ScreenWhen(s => app.Alert?.Message == LangFile.comenzarOtraOperacion);
            app.Do("answer Cancelar");
            app.ScreenWhen(s => s.StartsWith("== Maquina"));

            // The 5 entered are added to the 12 made, giving 17.
            Assert.Equal((17, true), ((int)Run(app, 1)["hechas"], (bool)Run(app, 1)["terminado"]));
            // The run is on operation 2, yet operation 1 is marked terminada, because
            // terminarOperacionesAnteriores also ends the operation before it.
            Assert.True((bool)app.Plant.Read(p => p.Por("operaciones", 1))["terminada"]);
        }

        [Fact]
        public void A_plant_that_asks_to_close_pending_operations_offers_them_when_the_machine_opens()
        {
            using var app = Torno(p =>
            {
                p["configuracion"]["pedirCierreOperacionAnterior"] = true;
                p.Maquina(1)["semiAutomatica"] = true;
                // Run 9 is a stopped, ended run of the boring with 4 made, so there is a pending
                // operation to offer.
                p["historicoOperaciones"].AsArray().Add(new JsonObject { ["id"] = 9, ["idMaquina"] = 1, ["idOperacion"] = 6, ["numOperario"] = 101,
                    ["inicio"] = "2024-01-01T06:00:00", ["fin"] = "2024-01-01T07:00:00", ["hechas"] = 4, ["achatarradas"] = 0, ["nSerie"] = "", ["parado"] = true });
            });
            // The alert appears as the lathe opens, with no tap.
            app.ScreenWhen(s => app.Alert?.Message == LangFile.OperacionesPendientesAviso);
            app.Do("answer Aceptar");
            // The pending row shows the operation with its sequence, 10, and 0 in the next column.
            Assert.Contains("1. OF-24004 - Hidraulicas Este | Casquillo guia - 10 Mandrinado | 0 |", app.ScreenWhen(s => s.StartsWith("== TerminarAsignacionMultiple") && s.Contains("1. ")));
            app.Do("pick listaPendientes 1 Estado", "pick listaPendientes 1 Terminada", "tap Guardar");
            app.ScreenWhen(s => s.StartsWith("== Maquina"));

            // Marking it Terminada raises its 4 made to the 30 planned for OF-24004, and operation
            // 6 becomes terminada.
            Assert.Equal((30, true), ((int)Run(app, 9)["hechas"], (bool)Run(app, 9)["terminado"]));
            Assert.True((bool)app.Plant.Read(p => p.Por("operaciones", 6))["terminada"]);
        }
    
        [Fact]
        public void A_preparation_left_to_go_on_with_is_offered_when_the_shift_starts_and_declined()
        {
            using var app = new AppSession();
            // The lathe's last state was a preparation of its turning, stopped at the end of the shift to go on with.
            app.Plant.Write(p =>
            {
                p["configuracion"]["pararPreparacionAlTerminarTurno"] = true;
                // Process 4 is turned into a preparation, type 3, ended ten minutes ago and marked
                // to go on with.
                var proceso = p.Por("historicoProcesos", 4);
                proceso["idProcesos_Tipo"] = 3;
                proceso["fin"] = Plant.Date(System.DateTime.Now.AddMinutes(-10));
                proceso["continuar"] = true;
            });
            app.LogIn();
            app.Do("pick MaquinaslogueableslistView 1 Comenzar turno");
            app.ScreenWhen(s => s.Contains("Aceptar Turno"));
            app.Do("tap Aceptar Turno");
            // The prompt starts with the question's text and ends with the operation it would
            // resume, checked next.
            app.ScreenWhen(s => app.Alert?.Message?.StartsWith(LangFile.DeseaComenzarConPreparacionAnterior) == true);
            Assert.EndsWith("10 - Torneado exterior?", app.Alert.Message);
            app.Do("answer " + LangFile.Cancelar);
            // Declining clears continuar, which is then absent from process 4 rather than false.
            app.ScreenWhen(s => Proceso(app, 4)["continuar"] == null);
            Assert.Null(Proceso(app, 4)["continuar"]);
        }
    
        [Fact]
        public void A_sticker_read_by_the_scanner_picks_the_operation_by_the_plants_sticker_configuration()
        {
            // escaneoPegatina_hmi on the lathe gives the assignment page the LeerPegatina button.
            using var app = Torno(p => p.Maquina(1)["escaneoPegatina_hmi"] = true);
            app.Do("tap Asignar operaciones");
            app.ScreenWhen(s => s.StartsWith("== AsignarOF") && s.Contains("Mandrinado"));
            // The plant's stickers: work order and sequence, separated by ';'.
            ZXing.Mobile.ScannerFeed.Codes.Enqueue("OF-24004;10");
            // The scan takes the queued code, and the operation it names is assigned with no list
            // pick.
            app.Do("tap LeerPegatina");
            app.ScreenWhen(s => s.StartsWith("== Maquina") && s.Contains("10 - Mandrinado"));
            // OF-24004 with sequence 10 is the boring, operation 6.
            Assert.Equal(6, (int)app.Plant.Read(p => p.OperacionActual(1))["idOperacion"]);
        }

        [Fact]
        public void Cancelling_the_heat_of_a_piece_chosen_and_adding_a_new_serial_number_keeps_the_piece()
        {
            using var app = Torno();
            app.Do("tap Asignar operaciones");
            app.ScreenWhen(s => s.Contains("Mandrinado"));
            app.Do("tap Buscar", "set BusquedaAvanzadaEntry brida", "tap chck_SoloMaqCompatibles", "tap Buscar_Popup_Btn");
            app.ScreenWhen(s => s.Contains("Temple por induccion"));
            app.Do("pick gridOF 1");
            app.ScreenWhen(s => s.Contains("2. BR-004"));
            // BR-004 has no heat yet: choosing it asks for one; the operator cancels and adds a new piece instead.
            app.Do("pick gridNSeries 2");
            string screen = app.ScreenWhen(s => s.Contains("Btn_AceptarDatosOperacion"));
            // The last Cancelar button on screen belongs to the heat popup, and its reference,
            // such as "#12", is what the tap uses.
            string cancelar = System.Text.RegularExpressions.Regex.Matches(screen, @"(#\d+)\s+Button\s+""Cancelar""").Last().Groups[1].Value;
            app.Do("tap " + cancelar, "tap Nuevo", "set Entry_NSerie_PopUp BR-005", "set Entry_Colada_PopUp C-5530", "tap Btn_AceptarDatosOperacion");
            screen = app.ScreenWhen(s => s.Contains("BR-005"));
            // BR-004 keeps its empty heat after the cancel, and the new piece is added after it.
            Assert.Contains("2. BR-004 |  | BR-004", screen);
            Assert.Contains("3. BR-005 | C-5530 | BR-005", screen);
            // Cancelling the heat leaves BR-004's serial number in the plant.
            Assert.Contains(app.Plant.Read(p => p["numerosSerie"]).AsArray(), n => (string)n["numeroSerie"] == "BR-004");
        }

        [Fact]
        public void A_stop_that_the_network_lost_can_be_made_again()
        {
            // The station runs the final check of OF-24004 instead (30 pieces, none made, no serial numbers).
            using var app = Puesto(p => { var run = p.Por("historicoOperaciones", 5); run["idOperacion"] = 7; run["nSerie"] = ""; });
            app.Do("tap Terminar operación");
            app.ScreenWhen(s => s.Contains("lbl_PiezasRestantes") && s.Contains("\"30\""));
            // The stop made with the network off does not reach the plant; once it is back, the operator stops again.
            app.Do("set ntry_PiezasTerminadas 4", "network off", "tap Parar", "answer Aceptar");
            app.ScreenWhen(s => app.Alert?.Message == LangFile.comenzarOtraOperacion);
            // The second Parar is made with the network back, and again asks for a confirmation.
            app.Do("answer Cancelar", "network on", "tap Parar");
            app.ScreenWhen(s => app.Alert != null);
            app.Do("answer Aceptar");
            app.ScreenWhen(s => app.Alert?.Message == LangFile.comenzarOtraOperacion);
            app.Do("answer Cancelar");
            app.ScreenWhen(s => s.StartsWith("== MaquinaOffline"));

            // The run ends stopped with the 4 typed before the first stop, since the same page and
            // field are used again.
            Assert.Equal((4, true), ((int)Run(app, 5)["hechas"], (bool)Run(app, 5)["parado"]));
        }
    }
}
