using System.Linq;
using System.Text.Json.Nodes;
using FendaFen.Server;

namespace FendaFen.Tests
{
    // Planning and operations: planned work, assigning work orders, serial numbers, operators, finishing and stopping
    // operations and pieces, multiple assignments, the preparation split and palletising.
    public class PlanningTests
    {
        // Logged in as ana with the shift started on the lathe (machine 1), its page open once it shows its work order.
        static AppSession Torno(System.Action<JsonObject> planta = null)
        {
            // The pages of an earlier run are gone, as in a new process (their view models still listen to MessagingCenter).
            System.GC.Collect();
            System.GC.WaitForPendingFinalizers();
            var app = new AppSession();
            if (planta != null) app.Plant.Write(planta);
            app.LogIn();
            app.StartShift(1);
            app.OpenMachine(1);
            app.ScreenWhen(s => s.Contains("Torno CNC 01") && s.Contains("OF-24001"));
            return app;
        }

        static JsonObject Run(AppSession app, int id) => (JsonObject)app.Plant.Read(p => p.Por("historicoOperaciones", id));

        static JsonObject Proceso(AppSession app, int id) => (JsonObject)app.Plant.Read(p => p.Por("historicoProcesos", id));

        // The lathe's losses page (its processes listed).
        static AppSession PerdidasDelTorno()
        {
            var app = Torno();
            app.Do("tap Pérdidas");
            app.ScreenWhen(s => s.StartsWith("== Perdidas") && s.Contains("5. "));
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
            Assert.Contains("3. OF-24004 | Hidraulicas Este | Casquillo guia | Mandrinado | 30", screen);

            // The final check of OF-24004 can also run on the lathe, but the boring before it has made no piece yet.
            app.Do("tap Ver compatibles", "tap Ver operaciones no realizables");
            Assert.Contains("4. OF-24004 | Hidraulicas Este | Casquillo guia | Control final | 30", app.ScreenWhen(s => s.Contains("Control final")));
            app.Do("back");
            Assert.StartsWith("== Maquina", app.ScreenWhen(s => s.StartsWith("== Maquina")));
        }

        [Fact]
        public void Assigning_an_operation_searched_for_starts_it_on_the_lathe_and_leaves_the_one_before_pending()
        {
            using var app = Torno();
            app.Do("tap Asignar operaciones");
            app.ScreenWhen(s => s.Contains("Mandrinado"));
            app.Do("tap Buscar", "show", "set #12 casquillo", "tap #16");
            string screen = app.ScreenWhen(s => s.Contains("Control final"));
            Assert.Contains("1. OF-24004 | Hidraulicas Este | Casquillo guia | Casquillo | Mandrinado | 30", screen);
            Assert.DoesNotContain("Roscado", screen);

            app.Do("pick gridOF 1");
            Assert.Contains("OF-24004", app.ScreenWhen(s => s.StartsWith("== Maquina") && s.Contains("OF-24004")));
            var run = (JsonObject)app.Plant.Read(p => p.OperacionActual(1));
            Assert.Equal(6, (int)run["idOperacion"]);
            Assert.True((bool)Run(app, 1)["parado"]);
        }

        [Fact]
        public void A_serialised_operation_asks_for_the_piece_a_new_serial_number_is_added_and_a_missing_heat_completed()
        {
            using var app = Torno();
            app.Do("tap Asignar operaciones");
            app.ScreenWhen(s => s.Contains("Mandrinado"));
            app.Do("tap Buscar", "show", "set #12 brida", "tap chck_SoloMaqCompatibles", "tap #16");
            app.ScreenWhen(s => s.Contains("Temple por induccion"));
            app.Do("pick gridOF 1");
            // The quench's pieces: those it has not made yet, with their heat.
            string screen = app.ScreenWhen(s => s.Contains("BR-004"));
            Assert.Contains("1. BR-003 | C-5522 | BR-003", screen);
            Assert.Contains("2. BR-004 |  | BR-004", screen);

            app.Do("tap Nuevo", "show", "set #13 BR-005", "set #16 C-5530", "tap #19");
            Assert.Contains("3. BR-005 | C-5530 | BR-005", app.ScreenWhen(s => s.Contains("BR-005")));
            // BR-004 has no heat yet: choosing it asks for one, then starts the quench on it.
            app.Do("pick #8 2", "show", "set #16 C-5523", "tap #19");
            Assert.Contains("BR-004", app.ScreenWhen(s => s.StartsWith("== Maquina") && s.Contains("BR-004")));

            var run = (JsonObject)app.Plant.Read(p => p.OperacionActual(1));
            Assert.Equal((4, "BR-004", "C-5523"), ((int)run["idOperacion"], (string)run["nSerie"], (string)run["colada"]));
            var series = app.Plant.Read(p => p["numerosSerie"]).AsArray();
            Assert.Contains(series, n => (string)n["numeroSerie"] == "BR-005" && (string)n["colada"] == "C-5530");
            Assert.Contains(series, n => (string)n["numeroSerie"] == "BR-004" && (string)n["colada"] == "C-5523");
        }

        [Fact]
        public void Finishing_the_lathes_operation_saves_the_pieces_it_proposes_and_ends_it()
        {
            using var app = Torno();
            app.Do("tap Terminar operación");
            app.ScreenWhen(s => s.Contains("Torneado exterior | "));
            app.Do("pick #5 1 Estado", "pick #5 1 Terminada");
            Assert.Contains("Torneado exterior | 38 | 0 | 0", app.ScreenWhen(s => s.Contains("| 38 |")));
            app.Do("tap Guardar", "answer Aceptar");
            app.ScreenWhen(s => app.Alert != null);
            app.Do("answer Cancelar");
            app.ScreenWhen(s => s.StartsWith("== Maquina") && s.Contains("\"-\""));

            Assert.Equal(50, (int)Run(app, 1)["hechas"]);
            Assert.True((bool)app.Plant.Read(p => p.Por("operaciones", 1))["terminada"]);
            Assert.Null(app.Plant.Read(p => p.OperacionActual(1)));
        }
    
        [Fact]
        public void A_stop_without_work_order_is_given_one_from_the_losses_page()
        {
            using var app = PerdidasDelTorno();
            // Row 5: a short stop of the morning that ran no operation (process 16).
            app.Do("pick gridPerdidas 5", "tap Validador_AsignarOF");
            app.ScreenWhen(s => s.StartsWith("== AsignarOF") && s.Contains("Mandrinado"));
            app.Do("pick gridOF 3");
            app.ScreenWhen(s => s.StartsWith("== Perdidas"));

            var run = Run(app, (int)Proceso(app, 16)["idHistoricoOperaciones"]);
            Assert.Equal(6, (int)run["idOperacion"]);
            Assert.Equal((string)Proceso(app, 16)["fin"], (string)run["fin"]);
        }

        [Fact]
        public void The_offline_station_enters_an_operation_made_earlier_with_its_pieces()
        {
            using var app = new AppSession();
            // Ending the shift on the station asks to justify its stop: its losses page offers deferred operations.
            app.LogIn();
            app.Do("pick MaquinaslogueableslistView 7 Comenzar turno");
            app.ScreenWhen(s => s.Contains("Aceptar Turno"));
            app.Do("tap Aceptar Turno");
            app.ScreenWhen(s => s.Contains("7. ") && s.Contains("Terminar turno"));
            app.Do("pick MaquinaslogueableslistView 7 Terminar turno");
            app.ScreenWhen(s => app.Alert != null);
            app.Do("answer Sí");
            app.ScreenWhen(s => s.StartsWith("== Perdidas") && s.Contains("1. "));

            app.Do("tap Asignar_Operacion_Indiferido");
            app.ScreenWhen(s => s.Contains("Montaje de brida"));
            app.Do("tap Ver operaciones no realizables");
            app.ScreenWhen(s => s.Contains("Control final"));
            app.Do("pick gridOF 2");
            string screen = app.ScreenWhen(s => s.StartsWith("== AsignarOFIndiferida") && s.Contains("\"30\""));
            Assert.Matches(@"lbl_PiezasRestantes\s+Label\s+""30""", screen);
            app.Do("set ntry_PiezasTerminadas 5", "tap Guardar");
            app.ScreenWhen(s => s.StartsWith("== Perdidas"));

            var run = (JsonObject)app.Plant.Read(p => p.Lista("historicoOperaciones").Last());
            Assert.Equal((7, 7, 5, true), ((int)run["idMaquina"], (int)run["idOperacion"], (int)run["hechas"], (bool)run["terminado"]));
        }

        [Fact]
        public void Another_operator_is_given_the_operation_of_a_stop_by_a_double_tap()
        {
            using var app = PerdidasDelTorno();
            app.Do("pick gridPerdidas 2", "tap Validador_AsignarOperario");
            Assert.Contains("2. 103 | Marta Lopez", app.ScreenWhen(s => s.StartsWith("== AsignarOperario") && s.Contains("2. ")));
            app.Do("double gridUsuarios 2");
            app.ScreenWhen(s => s.StartsWith("== Perdidas"));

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
            app.ScreenWhen(s => s.StartsWith("== DistribucionPreparacion") && s.Contains("2. "));
            foreach (var (fila, operacion) in new[] { (1, 2), (2, 3) })
            {
                app.Do($"pick gridAsignacionMultiple {fila} Frame");
                app.ScreenWhen(s => s.StartsWith("== AsignarOF") && s.Contains("Mandrinado"));
                app.Do($"pick gridOF {operacion}");
                app.ScreenWhen(s => s.StartsWith("== DistribucionPreparacion"));
            }
            app.Do("tap Aceptar");
            app.ScreenWhen(s => s.StartsWith("== Maquina"));
            var runs = app.Plant.Read(p => new JsonArray(p.Lista("historicoOperaciones").Where(h => (int)h["idMaquina"] == 1 && h["fin"] == null).Select(h => h.DeepClone()).ToArray())).AsArray();
            Assert.Equal(new[] { 2, 6 }, runs.Select(h => (int)h["idOperacion"]));
            Assert.All(runs, h => Assert.Equal(50, (double)h["porcentaje"]));
            Assert.Single(runs.Select(h => (int)h["idOperacionManual"]).Distinct());

            // Preparation on both, then its end asks for each one's pieces.
            app.Do("tap Preparación", "answer Aceptar");
            app.ScreenWhen(s => (int?)app.Plant.Read(p => p.ProcesoActual(1))["idProcesos_Tipo"] == 3);
            app.Do("tap Preparación");
            app.ScreenWhen(s => s.StartsWith("== DistribucionPreparacion") && s.Contains("2. "));
            app.Do("set gridAsignacionMultiple 1 4", "set gridAsignacionMultiple 2 2", "tap Aceptar");
            app.ScreenWhen(s => s.StartsWith("== Maquina"));
            Assert.Equal((4, 2), ((int)Run(app, (int)runs[0]["id"])["hechas"], (int)Run(app, (int)runs[1]["id"])["hechas"]));
        }
    }
}
