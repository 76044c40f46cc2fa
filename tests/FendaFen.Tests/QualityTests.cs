/*
 * UI tests that drive an AppSession through the quality screens: operators measuring and
 * validating pieces, supervisors revising the history and auditing, the validator, the timed and
 * serial quality pages, the dimensions page and the pieces summary. The helpers at the top chain
 * login, shift start, machine opening and menu taps. Each test then waits on screen text with
 * ScreenWhen and checks plant data through Plant.Read. Seed changes go in before any page opens,
 * through the AppSession callback, Configurar or Plant.Write, so the pages load with them. Pieza
 * and Numero pull records and element handles out of plant data and screen dumps.
 */
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using FendaFen.Portable.Idiomas;
using FendaFen.Server;

namespace FendaFen.Tests
{
    public class QualityTests
    {
        // Logs in, starts the shift on the machine of that row and opens its quality page from the machine's menu.
        static string OpenQuality(AppSession app, int row, string user = "ana", string password = "ana123")
        {
            app.LogIn(user, password);
            app.StartShift(row);
            app.OpenMachine(row);
            // The tap only goes ahead once the machine page shows the Calidad entry.
            app.ScreenWhen(s => s.Contains("Calidad"));
            app.Do("tap Calidad");
            // Returns as soon as the quoted Validar label or any alert appears, so a page that
            // opens with a message instead of the form still ends the wait.
            return app.ScreenWhen(s => s.Contains("Validar\"") || app.Alert != null);
        }

        // The supervisor's quality history from the machines screen's side menu, and the pieces of its first operation.
        static string OpenHistory(AppSession app)
        {
            app.LogIn("luis", "luis123");
            // The supervisor's login is followed by a tap on Aceptar before the machines list with
            // at least one row is awaited.
            app.Do("tap Aceptar");
            app.ScreenWhen(s => s.StartsWith("== Maquinas") && s.Contains("1. "));
            app.Do("tap Historico_calidad_Menu_button");
            // Grid cells wrap long texts, which is why words come split, as in "transmis- | ion".
            Assert.Contains("1.  | OF-24001 | Eje de transmis- | ion | Eje | Torneado exteri- | or", app.ScreenWhen(s => s.Contains("OF-24001")));
            app.Do("pick gridPadre 1");
            // Returns only once the fifth piece row, 5/50, is on screen.
            return app.ScreenWhen(s => s.Contains("5. 5/50"));
        }

        /// <summary>
        /// Reads the quality records of one historic operation. A null pieza keeps every frequency,
        /// and otherwise frequency is compared as a string, such as "10".
        /// </summary>
        static JsonObject[] Pieza(AppSession app, int historico, string pieza) => app.Plant.Read(p => Calidad.Array(Calidad.Registros(p)
            .Where(v => (int)v["idHistorico_operaciones"] == historico && (pieza == null || (string)v["frecuencia"] == pieza)))).AsArray().OfType<JsonObject>().ToArray();

        // Logs in, starts the shift on the lathe and opens its page's side menu.
        static void OpenMachineMenu(AppSession app)
        {
            app.LogIn();
            app.StartShift(1);
            app.OpenMachine(1);
            app.ScreenWhen(s => s.Contains("Btn_menu"));
            app.Do("tap Btn_menu");
        }

        /// <summary>
        /// Writes one key of the plant's configuracion object, so tests call it before opening the
        /// page that reads it.
        /// </summary>
        static void Configurar(AppSession app, string clave, JsonNode valor) => app.Plant.Write(p => p["configuracion"][clave] = valor);

        // The audit of the lathe's operation, which ran on it alone, offers its pieces; the views it shows have no name.
        static string OpenAudit(AppSession app)
        {
            OpenHistory(app);
            app.Do("tap " + LangFile.Auditoria);
            // Waits for row 50, so all fifty pieces are listed before the caller looks for
            // handles.
            return app.ScreenWhen(s => s.Contains("50. 50 | 1 | 1 | Pieza 50"));
        }

        /// <summary>
        /// Finds every "#digits" handle followed by spaces and the vista pattern, and returns the
        /// last one with its '#'. For a line "#17 RadDataGrid" it gives "#17". vista is a regex
        /// fragment, so callers pass patterns such as RadButton +"Aceptar".
        /// </summary>
        static string Numero(string screen, string vista) => System.Text.RegularExpressions.Regex.Matches(screen, @"(#\d+) +" + vista).Last().Groups[1].Value;

        [Fact]
        public void The_operator_measures_the_next_piece_with_a_picture_and_validates_it()
        {
            using var app = new AppSession();
            // A temp file holding the bytes 1, 2, 3 is queued as the next picture the media plugin
            // hands back.
            string foto = Path.GetTempFileName();
            File.WriteAllBytes(foto, new byte[] { 1, 2, 3 });
            Plugin.Media.CrossMedia.Photos.Enqueue(foto);
            string screen = OpenQuality(app, 1);
            // Before measuring, the next piece is 10 of 50, five are validated and the diameter
            // row shows nominal 25 with limits 24.95 and 25.05.
            Assert.Contains("\"Pieza 10/50\"", screen);
            Assert.Contains("\"Últimas validadas(5/50)\"", screen);
            Assert.Contains("1. Diametro exterior | 25 | 24.95 | 25.05", screen);

            // Row 3 takes a picture and then Sí, and the network goes off only after the values
            // are typed.
            app.Do("type RadList_ValoresPieza1 1 25.02", "type RadList_ValoresPieza1 2 120.01", "pick RadList_ValoresPieza1 3 Image",
                "pick RadList_ValoresPieza1 3 Sí", "network off");
            // Without network the picture does not go up: the save stops with its message, the values keep their picture to be sent again.
            try
            {
                app.Do("tap Validar", "answer Continuar");
                app.ScreenWhen(s => app.Alert != null);
                Assert.Equal(LangFile.ErrorValoresCalidad, app.Alert?.Message);
                app.Do("answer Aceptar");
            }
            finally { app.Do("network on"); }
            // After the failed save there is no alert left and no spinner, and none of piece 10's
            // values is validated.
            Assert.Null(app.Alert?.Message);
            Assert.DoesNotContain("ActivityIndicator", app.Platform.Screen());
            Assert.DoesNotContain(Pieza(app, 1, "10"), v => (bool)v["validada"]);
            app.Do("tap Validar");
            // The second attempt asks for confirmation, with the piece label appended to the
            // question.
            Assert.Equal(LangFile.deseaValidarValoresCalidad + " Pieza 10/50?", app.Alert?.Message);
            app.Do("answer Continuar");
            app.ScreenWhen(s => app.Alert?.Message == LangFile.ValoresCalidadGuardados);
            app.Do("answer Aceptar");

            // Once piece 10 is saved the page moves on: tabs for pieces 15 and 25 show and the
            // validated count reaches 10/50.
            screen = app.ScreenWhen(s => s.Contains("\"Pieza 25/50\""));
            Assert.Contains("\"Pieza 15/50\"", screen);
            Assert.Contains("\"Últimas validadas(10/50)\"", screen);
            var pieza = Pieza(app, 1, "10");
            // Ordered by characteristic id, the values are the two typed numbers and "1" for the
            // Sí picked on row 3.
            Assert.Equal(new[] { "25.02", "120.01", "1" }, pieza.OrderBy(v => (int)v["idOFs_Operaciones_Valor"]).Select(v => (string)v["valor"]));
            Assert.All(pieza, v => Assert.True((bool)v["validada"]));
            // "AQID" is the base64 of the three bytes 1, 2, 3 written to the picture file.
            Assert.Equal("AQID", app.Plant.Read(p => p["imagenesCalidad"][0]["base64"]).ToString());
            // The third characteristic's foto field holds the name the uploaded image was stored
            // under.
            Assert.Equal(app.Plant.Read(p => p["imagenesCalidad"][0]["nombre"]).ToString(), (string)pieza.Single(v => (int)v["idOFs_Operaciones_Valor"] == 3)["foto"]);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void A_value_out_of_limits_is_refused_unless_the_plant_allows_it(bool permitir)
        {
            using var app = new AppSession();
            Configurar(app, "Permitir_valorCalidadFueraLimites", permitir);
            OpenQuality(app, 1);
            // 25.20 is above the diameter's upper limit of 25.05, so this validation trips the
            // out-of-limits check.
            app.Do("type RadList_ValoresPieza1 1 25.20", "type RadList_ValoresPieza1 2 120.01", "pick RadList_ValoresPieza1 3 Sí", "tap Validar", "answer Continuar");

            // When the plant allows it, the warning gets the continue question appended. Otherwise
            // the warning alone refuses the save.
            string aviso = permitir ? LangFile.valoresFueraRango + LangFile.quiereContinuar : LangFile.valoresFueraRango;
            app.ScreenWhen(s => app.Alert?.Message == aviso);
            Assert.Equal(aviso, app.Alert?.Message);
            if (permitir)
            {
                app.Do("answer Continuar");
                app.ScreenWhen(s => app.Alert?.Message == LangFile.ValoresCalidadGuardados);
            }
            var diametro = Pieza(app, 1, "10").Single(v => (int)v["idOFs_Operaciones_Valor"] == 1);
            // Comparing the bool? with true counts a missing field as false, so both flags must be
            // present and true only when allowed.
            Assert.Equal(permitir, (bool?)diametro["validada"] == true);
            Assert.Equal(permitir, (bool?)diametro["valorFueraLimites"] == true);
        }

        [Fact]
        public void The_operator_corrects_a_last_validated_piece_which_waits_again_for_validation()
        {
            using var app = new AppSession(p => p["calidadCaracteristicas"][1]["utillaje"] = 1);  // the length is measured with a tool
            OpenQuality(app, 1);
            app.Do("tap Ver últimas validadas");
            string grid = app.ScreenWhen(s => s.Contains("5. OF-24001"));
            // Row 3 shows 2/3 in its last column before the correction.
            Assert.Contains("3. OF-24001 | Eje de transmision | Eje |  | Torneado exterior | 3 |  |  |  | Ana Garcia | 2/3", grid);

            // Picks the third last validated piece and taps the last Aceptar button in the grid
            // screen's dump.
            app.Do("pick gridUltimasValidadas 3", "tap " + System.Text.RegularExpressions.Regex.Matches(grid, @"(#\d+) +RadButton +""Aceptar""").Last().Groups[1].Value);
            // The diameter's previous value, 25.08, is over the 25.05 limit.
            string screen = app.ScreenWhen(s => s.Contains("Diametro exterior | 25 | 24.95 | 25.05 | - | 25.08"));
            Assert.StartsWith("== Calidad_UltimasValidadas", screen);
            Assert.Contains("\"Pieza seleccionada: Pieza 3/50\"", screen);
            // 25.04 lies inside 24.95 to 25.05, so the corrected value is no longer out of limits.
            app.Do("type RadList_ValoresPieza1 1 25.04", "tap Btn_Aceptar1");
            app.ScreenWhen(s => app.Alert?.Message == LangFile.ValoresCalidadGuardados);

            var diametro = Pieza(app, 1, "3").Single(v => (int)v["idOFs_Operaciones_Valor"] == 1);
            Assert.Equal("25.04", (string)diametro["valor"]);
            Assert.False((bool)diametro["valorFueraLimites"]);
            // The corrected piece loses its validation and waits to be validated again.
            Assert.False((bool)diametro["validada"]);
        }

        [Fact]
        public void The_supervisor_revises_and_validates_a_piece_of_the_quality_history()
        {
            using var app = new AppSession();
            // Piece 3's history row before the revision, with the operator's name and the 0/1, 2/2
            // and 2/3 counts.
            Assert.Contains("3. 3/50 | 7,8,9 | 3 | 1 | Pieza 3/50 | False | True | False | Ana Garcia | 0/1 | 2/2 | 2/3", OpenHistory(app));
            app.Do("pick #3 3");
            Assert.Contains("1. Diametro exterior | 25 | 24.95 | 25.05 | - | 25.08 | 25.08", app.ScreenWhen(s => s.Contains("Diametro exterior")));
            // The validation asks for an observation, and the answer given is the text "Retocada a
            // medida".
            app.Do("type RadList_ValoresPieza1 1 25.03", "tap botonValidar", "answer Retocada a medida");
            app.ScreenWhen(s => app.Alert?.Message == LangFile.ValoresCalidadGuardados);
            app.Do("answer Aceptar");

            // After validating, the row's middle True turns False and the counts go from 0/1 to
            // 1/1 and from 2/3 to 3/3.
            Assert.Contains("3. 3/50 | 7,8,9 | 3 | 1 | Pieza 3/50 | False | False | False | Ana Garcia | 1/1 | 2/2 | 3/3", app.ScreenWhen(s => s.Contains("Retocada a medida")));
            var diametro = Pieza(app, 1, "3").Single(v => (int)v["idOFs_Operaciones_Valor"] == 1);
            // The supervisor fields hold the typed measure, validadaResponsable 1 and operator id
            // 2.
            Assert.Equal(("25.03", 1, 2), ((string)diametro["medicionResponsable"], (int)diametro["validadaResponsable"], (int)diametro["idOperarioResponsable"]));
        }

        // Cancelling the observation the validation asks for leaves the piece as it was.
        [Fact]
        public void The_supervisor_cancels_the_validation_of_a_piece_at_its_observation()
        {
            using var app = new AppSession();
            OpenHistory(app);
            app.Do("pick #3 3");
            app.ScreenWhen(s => s.Contains("Diametro exterior") && s.Contains("botonValidar"));
            app.Do("type RadList_ValoresPieza1 1 25.03", "tap botonValidar", "answer " + LangFile.Cancelar);
            app.ScreenWhen(s => s.Contains("botonValidar"));
            Assert.Null(app.Alert);
            var diametro = Pieza(app, 1, "3").Single(v => (int)v["idOFs_Operaciones_Valor"] == 1);
            // The typed 25.03 is not stored and the earlier observation is kept.
            Assert.Equal((null, "Diametro alto, pieza retocada"), ((string)diametro["medicionResponsable"], (string)diametro["observacionResponsable"]));
        }

        // The filter narrows the pieces and, cleared, shows them all again; the piece audited is the one picked last.
        [Fact]
        public void The_supervisor_audits_the_piece_picked_last_after_clearing_the_pieces_filter()
        {
            using var app = new AppSession();
            // The grid handle is taken from the first dump so it can be reused after the filter
            // changes the screen.
            string screen = OpenAudit(app), piezas = Numero(screen, "RadDataGrid");
            // Setting the entry to 5 narrows the list so that Pieza 49 drops out.
            app.Do($"set {Numero(screen, "Entry")} 5");
            Assert.DoesNotContain("Pieza 49", app.ScreenWhen(s => !s.Contains("Pieza 49")));
            // A set with no value clears the filter and brings row 49 back.
            app.Do($"set {Numero(screen, "Entry")}");
            Assert.Contains("49. 49 | 1 | 1 | Pieza 49", app.ScreenWhen(s => s.Contains("Pieza 49")));

            // Pieces 2 and then 3 are picked before Aceptar, so only the last pick counts.
            app.Do($"pick {piezas} 2", $"pick {piezas} 3", "tap " + Numero(screen, "RadButton +\"" + LangFile.Aceptar + "\""));
            app.ScreenWhen(s => s.StartsWith("== CalidadHistorico_cotas"));
            // Every audited record belongs to frequency "3", one distinct value.
            Assert.Equal(new[] { "3" }, Pieza(app, 1, null).Where(v => (bool?)v["auditoria"] == true).Select(v => (string)v["frecuencia"]).Distinct());
        }

        [Fact]
        public void Cancelling_the_audit_of_an_operation_run_on_one_machine_closes_it()
        {
            using var app = new AppSession();
            string screen = OpenAudit(app);
            app.Do("tap " + Numero(screen, "RadButton +\"" + LangFile.Cancelar + "\""));
            string aceptar = "\"" + LangFile.Aceptar + "\"";
            // The wait ends when no quoted Aceptar label is left on screen, which is how the
            // closed audit is detected.
            Assert.DoesNotContain(aceptar, app.ScreenWhen(s => !s.Contains(aceptar)));
        }

        [Fact]
        public void The_validator_turns_a_process_into_a_stop_with_its_loss_and_validates_it()
        {
            using var app = new AppSession();
            app.LogIn();
            app.StartShift(1);
            app.OpenMachine(1);
            app.Do("tap Btn_menu", "tap Validador");
            // Row 2 of the validator grid is an Ejecución process of OF-24001.
            Assert.Contains("2.  | Ejecución | OF-24001 | Eje de transmision | Eje | Torneado exterior |", app.ScreenWhen(s => s.Contains("4.  | Ejecución")));

            // Ticks row 2's check box and then opens the Tipo dialog.
            app.Do("pick gridValidador 2 CheckBox", "tap Tipo");
            Assert.Contains("1. Pieza fuera de cota", app.ScreenWhen(s => s.Contains("1. Pieza fuera de cota")));
            // The process type becomes Parada and its loss is set to "Pieza fuera de cota".
            app.Do("set comboTipo Parada", "set comboPerdidas Pieza fuera de cota");
            // Here the first Aceptar button in the dump is tapped, the dialog's, and then Validar.
            app.Do("tap " + System.Text.RegularExpressions.Regex.Matches(app.Platform.Screen(), @"(#\d+) +RadButton +""Aceptar""").First().Groups[1].Value, "tap Validar");

            Assert.Contains("2.  | parada | OF-24001 | Eje de transmision | Eje | Torneado exterior |", app.ScreenWhen(s => s.Contains("| parada |")));
            // The screen changes before the plant record is validated, so the wait polls
            // historicoProcesos[1] until validado is true.
            app.ScreenWhen(s => (bool?)app.Plant.Read(p => p["historicoProcesos"][1]["validado"]) == true);
            var proceso = app.Plant.Read(p => p["historicoProcesos"][1]);
            // The stored process takes type 2, loss 1 and is validated.
            Assert.Equal((2, 1, true), ((int)proceso["idProcesos_Tipo"], (int)proceso["idPerdida"], (bool)proceso["validado"]));
        }

        [Fact]
        public void The_supervisor_measures_the_timed_characteristics_due_on_the_injection_machine()
        {
            using var app = new AppSession();
            app.LogIn("luis", "luis123");
            app.Do("tap Aceptar");
            app.ScreenWhen(s => s.StartsWith("== Maquinas") && s.Contains("1. "));
            // The supervisor opens machine 2, whose quality entry leads to the timed CalidadTiempo
            // page.
            app.OpenMachine(2);
            app.ScreenWhen(s => s.Contains("\"Calidad\""));
            app.Do("tap Calidad");
            string screen = app.ScreenWhen(s => s.Contains("2. Rebabas"));
            Assert.StartsWith("== CalidadTiempo", screen);
            Assert.Contains("1. Peso | 48 | 47.5 | 48.5 | 2 | A", screen);
            // Characteristic 4 has five pending records, at frequencies 1 to 5.
            Assert.Equal(new[] { "1", "2", "3", "4", "5" }, Pieza(app, 2, null).Where(v => (int)v["idOFs_Operaciones_Valor"] == 4).Select(v => (string)v["frecuencia"]));

            // One measurement with Btn_ValidarAnteriores fills all five pending records.
            app.Do("type RadList_ValoresPieza1 1 48.1", "pick RadList_ValoresPieza1 2 Sí", "tap Btn_ValidarAnteriores", "answer Aceptar");
            app.ScreenWhen(s => app.Alert?.Message == LangFile.ValoresCalidadGuardados);

            var medidas = Pieza(app, 2, null).Where(v => (int)v["idOFs_Operaciones_Valor"] == 4).ToArray();
            // Each of the five records receives 48.1 and is validated.
            Assert.Equal(new[] { "48.1", "48.1", "48.1", "48.1", "48.1" }, medidas.Select(v => (string)v["valor"]));
            Assert.All(medidas, v => Assert.True((bool)v["validada"]));
        }

        [Fact]
        public void The_serial_piece_on_the_oven_is_measured_and_an_earlier_piece_reopens_from_the_last_validated()
        {
            using var app = new AppSession();
            string screen = OpenQuality(app, 3);
            screen = app.ScreenWhen(s => s.Contains("2. Profundidad de temple"));
            Assert.StartsWith("== CalidadSeriado", screen);
            // The serial page labels the piece by its serial code and its number, here 3.
            Assert.Contains("\"Pieza BA-0007 N.Pieza: 3\"", screen);

            app.Do("type RadList_ValoresPieza1 1 58.6", "type RadList_ValoresPieza1 2 2.2", "tap Validar", "answer Continuar");
            app.ScreenWhen(s => app.Alert?.Message == LangFile.ValoresCalidadGuardados);
            // The two values are stored under frequency "3", in characteristic order.
            Assert.Equal(new[] { "58.6", "2.2" }, Pieza(app, 3, "3").OrderBy(v => (int)v["idOFs_Operaciones_Valor"]).Select(v => (string)v["valor"]));

            app.Do("answer Aceptar", "tap Ver últimas validadas");
            string grid = app.ScreenWhen(s => s.Contains("3. OF-24003"));
            // The last validated grid shows the oven's piece with its tool code and serial.
            Assert.Contains("1. OF-24003 | Brida de acero | Brida |  | Temple por induccion | 3 | C-7781 |  | BA-0007 | Ana Garcia | 2/2", grid);
            // Reopening row 2 shows an earlier piece, awaited by its code BR-002 and its 1.9
            // value.
            app.Do("pick gridUltimasValidadas 2", "tap " + System.Text.RegularExpressions.Regex.Matches(grid, @"(#\d+) +RadButton +""Aceptar""").Last().Groups[1].Value);
            screen = app.ScreenWhen(s => s.Contains("BR-002") && s.Contains("| 1.9"));
            Assert.Contains("1. Dureza superficial | 58 | 56 | 60 | Durometro HR-150 | 57.2", screen);
        }

        [Fact]
        public void The_dimensions_page_lists_the_machine_runs_with_their_quality_and_opens_one()
        {
            using var app = new AppSession();
            app.LogIn();
            app.StartShift(1);
            app.OpenMachine(1);
            app.Do("tap HMI");
            app.ScreenWhen(s => s.StartsWith("== HMI"));
            app.Do("tap Cotas de calidad");
            string screen = app.ScreenWhen(s => s.Contains("1. OF-24001"));
            // The run row of OF-24001 shows its counts 11, 0 and 0 and the observation recorded on
            // it.
            Assert.Contains("1. OF-24001 - Torneado exterior | 11 | 0 | 0 |", screen);
            Assert.Contains("| Diametro alto, pieza retocada |", screen);

            app.Do("pick gridHistoricoProduccion 1");
            screen = app.ScreenWhen(s => s.StartsWith("== CotasCalidad2"));
            Assert.Contains("\"OF-24001 - Torneado exterior\"", screen);
            Assert.Contains("\"15\"", screen);
            app.Do("tap Cancelar");
            // Cancelar leaves CotasCalidad2, and the wait ends on the first dimensions page.
            Assert.StartsWith("== CotasCalidad", app.ScreenWhen(s => !s.StartsWith("== CotasCalidad2")));
        }

        [Fact]
        public void When_the_plant_allows_it_the_operator_validates_every_piece_waiting_with_the_first_one()
        {
            using var app = new AppSession();
            Configurar(app, "permitirValidarTodasCalidad", true);
            string screen = OpenQuality(app, 1);
            // With the setting on, the tab for piece 15 is not offered.
            Assert.DoesNotContain("\"Pieza 15/50\"", screen);
            app.Do("type RadList_ValoresPieza1 1 25.01", "type RadList_ValoresPieza1 2 120.02", "pick RadList_ValoresPieza1 3 Sí", "tap Validar todas", "answer Continuar");
            app.ScreenWhen(s => app.Alert?.Message == LangFile.ValoresCalidadGuardados);

            var diametros = app.Plant.Read(p => Calidad.Array(Calidad.Registros(p).Where(v => (int)v["idHistorico_operaciones"] == 1 && (int)v["idOFs_Operaciones_Valor"] == 1))).AsArray();
            // Fourteen diameter records exist for the run.
            Assert.Equal(14, diametros.Count);
            // Skipping the first five, the other nine all take 25.01 and are validated.
            Assert.All(diametros.Skip(5), v => Assert.Equal(("25.01", true), ((string)v["valor"], (bool)v["validada"])));
        }

        // Two pieces left to measure when the plant validates every waiting piece with the first one: the first one shows.
        [Fact]
        public void When_the_plant_allows_it_and_two_pieces_are_left_the_first_one_shows()
        {
            using var app = new AppSession();
            Configurar(app, "permitirValidarTodasCalidad", true);
            // A quantity of 15 changes the piece label to 10/15.
            app.Plant.Write(p => p["operaciones"][0]["cantidad"] = 15);
            OpenQuality(app, 1);
            Assert.Contains("1. Diametro exterior | 25 | 24.95 | 25.05", app.ScreenWhen(s => s.Contains("\"Pieza 10/15\"")));
        }

        // A run with a single value recorded still gets its next pieces to measure.
        [Fact]
        public void A_run_with_a_single_value_recorded_gets_its_next_pieces_to_measure()
        {
            using var app = new AppSession();
            // Keeps only the list entry with id 1. ToList takes a snapshot first, so removing
            // entries does not change the sequence being walked.
            app.Plant.Write(p => Calidad.Lista(p).OfType<JsonObject>().Where(v => (int)v["id"] != 1).ToList().ForEach(v => Calidad.Lista(p).Remove(v)));
            OpenQuality(app, 1);
            string screen = app.ScreenWhen(s => s.Contains("\"Pieza 1/50\""));
            // With that one value left, the first piece to measure is 1/50 with its length row,
            // and 2/50 follows.
            Assert.Contains("1. Longitud total | 120 | 119.8 | 120.2", screen);
            Assert.Contains("\"Pieza 2/50\"", screen);
        }

        [Theory]
        [InlineData(false, "Pieza 10/50", "10,11,12,15")]
        [InlineData(true, "Pieza 6/50", "6,7,8,9,10,15")]
        public void Another_operator_measures_from_the_last_validated_piece_when_the_operation_resets_its_frequencies(bool resetear, string primera, string pendientes)
        {
            using var app = new AppSession();
            app.Plant.Write(p =>
            {
                // resetearFrecuencia on the first quality configuration decides where the pending
                // frequencies restart.
                p["calidadConfiguracion"][0]["resetearFrecuencia"] = resetear;
                foreach (var c in new[] { 1, 2, 3 })
                    foreach (var pieza in new[] { "10", "15" })
                        Calidad.Lista(p).Add(new JsonObject { ["id"] = 100 + c * 10 + pieza.Length + int.Parse(pieza), ["idMaquina"] = 1, ["idHistorico_operaciones"] = 1, ["idOFs_Operaciones_Valor"] = c,
                            ["frecuencia"] = pieza, ["validada"] = false, ["idOperario"] = -1, ["idUtillajeNSerie"] = -1, ["fecha"] = "2026-01-01T00:00:00" });
            });
            // Another user, luis, opens the page.
            OpenQuality(app, 1, "luis", "luis123");
            Assert.Contains("TabViewItem            \"" + primera + "\"", app.ScreenWhen(s => s.Contains("\"" + primera + "\"")));
            // The pending frequencies of characteristic 1, sorted, must start with the expected
            // list and then 20. With reset they run on from 6, after the last validated 5.
            Assert.StartsWith(pendientes + ",20", string.Join(",", Calidad.Registros(app.Plant.Read(p => p).AsObject())
                .Where(v => (int)v["idOFs_Operaciones_Valor"] == 1 && (bool?)v["validada"] != true).Select(v => int.Parse((string)v["frecuencia"])).OrderBy(n => n)));
        }

        // Opening the quality page leaves the run's next pieces waiting with no value: the viewer shows what was measured.
        [Fact]
        public void The_quality_viewer_shows_the_operation_characteristics_with_the_last_measure_of_the_run()
        {
            using var app = new AppSession();
            OpenQuality(app, 1);
            app.Do("type RadList_ValoresPieza1 1 24.98", "type RadList_ValoresPieza1 2 119.85", "pick RadList_ValoresPieza1 3 Sí", "tap Validar", "answer Continuar");
            app.ScreenWhen(s => app.Alert?.Message == LangFile.ValoresCalidadGuardados);
            // Going back returns to the machine page, and its menu is reopened.
            app.Do("answer Aceptar", "back");
            app.ScreenWhen(s => s.Contains("Btn_menu"));
            // The viewer's menu entry carries the same text as ValoresCalidadGuardados.
            app.Do("tap Btn_menu", "tap " + LangFile.ValoresCalidadGuardados);
            string screen = app.ScreenWhen(s => s.StartsWith("== VisorCalidad") && s.Contains("3. Acabado"));
            // The viewer shows the last measure of each characteristic with its unit.
            Assert.Contains("1. Diametro exterior | 24.98 | mm", screen);
            Assert.Contains("2. Longitud total | 119.85 | mm", screen);
        }

        // A piece marked wrong on its quality cell is left waiting; the summary validates what the user counts, on the
        // operation's planning line when it has one (its page stays) or without it (back to the pieces).
        [Theory]
        [InlineData(true, "ValidacionPiezasResumen")]
        [InlineData(false, "ValidacionPiezas")]
        public void The_pieces_waiting_on_the_lathe_are_validated_one_by_one_or_by_their_summary(bool linea, string despues)
        {
            using var app = new AppSession();
            // Without idPlanificado the operation has no planning line, and the summary then
            // returns to the pieces page.
            if (!linea) app.Plant.Write(p => p["operaciones"][0].AsObject().Remove("idPlanificado"));
            // Reads validacionesCalidad, which is null until the plant creates the array.
            JsonArray Validaciones() => app.Plant.Read(p => p["validacionesCalidad"])?.AsArray();
            OpenMachineMenu(app);
            app.Do("tap " + LangFile.ValidacionPieza_titulo);
            Assert.Contains("1. OF-24001 | Eje de transmision | Torneado exterior | Torneado exterior | 0.01:20:00", app.ScreenWhen(s => s.Contains("1. OF-24001")));
            // Marking row 1 wrong leaves the array created but empty, so no validation is written.
            app.Do("double gridPiezas 1", "tap Aceptar");
            app.ScreenWhen(s => Validaciones() != null);
            Assert.Empty(Validaciones());

            app.Do("tap Ver resumen");
            // The summary row shows 50, 20, 20 and 0 before the user types a count.
            Assert.Contains("1. OF-24001 | Eje de transmision | Torneado exterior | 0.01:20:00 | 50 | 20 | 20 | 0", app.ScreenWhen(s => s.Contains("| 50 | 20")));
            app.Do("type gridResumen 1 18", "tap Validar");
            // Waits for both a stored validation and the page the summary goes to.
            string screen = app.ScreenWhen(s => Validaciones().Count > 0 && s.StartsWith("== " + despues + "\n"));
            var v = Validaciones().Single();
            // One validation is stored for process 2 and operation 1, with 18 correct and 0
            // incorrect pieces.
            Assert.Equal((2, 1, 18, 0), ((int)v["idHistorico_Procesos"], (int)v["idOperacion"], (int)v["correctas"], (int)v["incorrectas"]));
            Assert.StartsWith("== " + despues + "\n", screen);
        }
    }
}
