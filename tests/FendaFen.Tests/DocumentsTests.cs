/*
 * Drives the app through an AppSession against the in-memory plant server, with text commands that
 * tap, pick, set or answer controls by name. Each test waits on the rendered screen text, then
 * checks both what the user sees and what the plant's JSON holds afterwards. Writes and screens
 * settle asynchronously, so helpers poll instead of asserting at once. Opened compares the bytes
 * the platform was asked to open with the sources under smb/ (Share) or archivos/ (Archivo), so a
 * test shows the right file arrived, not just a matching name.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using FendaFen.Portable.Idiomas;
using FendaFen.Server;

namespace FendaFen.Tests
{
    // Documents, manuals, maintenance, notes, incidents, alarms and programs, from the lathe's page (machine 1).
    public class DocumentsTests
    {
        // The SMB stand-in reads the plant's shared folder (smb/ beside seed.json); the files the app downloads go to its
        // data folder, which a tablet has.
        static DocumentsTests()
        {
            // The static constructor runs before the class's first test touches a member, so every
            // session created here already sees this share root.
            Environment.SetEnvironmentVariable("FENDAFEN_SMB", Path.Combine(AppContext.BaseDirectory, "smb"));
            // With SpecialFolderOption.Create the folder is created if it is missing; the return
            // value is not needed.
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);
        }

        /// <summary>
        /// Logs in, starts a shift on machine 1 and opens its page. Waiting for the customer name
        /// "Talleres Norte" means the page has loaded its running order before a test acts on it.
        /// </summary>
        static AppSession Lathe()
        {
            var app = new AppSession();
            app.LogIn();
            app.StartShift(1);
            app.OpenMachine(1);
            app.ScreenWhen(s => s.Contains("Talleres Norte"));
            return app;
        }

        /// <summary>
        /// Files as the shared folder holds them, under fileserver/documentos by order, e.g.
        /// "OF-24001/Plano PL-100.pdf".
        /// </summary>
        static byte[] Share(string path) => File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "smb", "fileserver", "documentos", path));
        /// <summary>
        /// Files the server serves from its own archivos folder, e.g. manuals and maintenance
        /// documents.
        /// </summary>
        static byte[] Archivo(string path) => File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "archivos", path));

        // The file that the platform was last asked to open with this name, as the user gets it.
        static byte[] Opened(AppSession app, string name)
        {
            // Polls the session output up to 100 times, 100 ms apart, for about ten seconds in
            // all, because the open request is logged asynchronously.
            string line = null;
            // Takes the last matching line, so an earlier open of the same name in the session
            // does not satisfy a later check.
            for (int i = 0; i < 100 && line == null; i++, Thread.Sleep(100))
                line = app.Output.ToString().Split('\n').LastOrDefault(l => l.StartsWith("[open file ") && l.TrimEnd().EndsWith(name + "]"));
            // Substring(11) drops the 11-character "[open file " prefix and TrimEnd drops the
            // closing bracket. If no line appeared in time, line is still null and the test fails
            // here.
            return File.ReadAllBytes(line.TrimEnd().Substring(11).TrimEnd(']'));
        }

        // An entry of the machine page's side menu: its page, once it shows what is awaited.
        static string SideMenu(AppSession app, string entry, string shows)
        {
            // The menu must be opened before its entry can be tapped; both commands run in this
            // order.
            app.Do("tap Btn_menu", "tap " + entry);
            // Returns the screen text once it contains the awaited text, so callers can assert on
            // it without a second read.
            return app.ScreenWhen(s => s.Contains(shows));
        }

        // A button of the machine page that shares its text with a label.
        static void TapButton(AppSession app, string text)
            => app.Do("tap " + Regex.Match(app.Platform.Screen(), $@"(#\d+) +Button +""{text}""").Groups[1].Value);

        // Waits (a few seconds at most) until the plant shows what a write left.
        static void Eventually(Func<bool> done)
        {
            // Gives up silently after about ten seconds; the assertion that follows is what fails
            // if the write never landed.
            for (int i = 0; i < 100 && !done(); i++) Thread.Sleep(100);
        }

        /// <summary>
        /// First throws when no entry has that id, so a missing record fails the test at once.
        /// </summary>
        static JsonObject Item(AppSession app, string list, int id)
            => (JsonObject)app.Plant.Read(p => p[list].AsArray().First(n => (int)n["id"] == id));

        [Fact]
        public void The_documents_of_the_running_operation_open_from_the_shared_folder_and_so_do_its_folders()
        {
            using var app = Lathe();
            app.Do("tap Gestor documental");
            string screen = app.ScreenWhen(s => s.Contains("Instrucciones de torneado"));
            // Rows are numbered from 1 and columns are separated by " | "; only documents of
            // operation 1 are listed.
            Assert.Matches(@"1\. .* \| Plano PL-100\.pdf \| ", screen);
            Assert.DoesNotContain("Tabla de roscas", screen);  // the thread's operation

            // Row 1 is a file: picking it opens that exact file from the order's folder on the
            // share.
            app.Do("pick gridGestorDocumental 1");
            Assert.Equal(Share("OF-24001/Plano PL-100.pdf"), Opened(app, "Plano PL-100.pdf"));
            // Row 2 is a folder: picking it lists its contents instead of opening anything, and
            // back returns to the top list.
            app.Do("pick gridGestorDocumental 2");
            Assert.Matches(@"2\. .* \| Paso 2 - Desbaste\.txt", app.ScreenWhen(s => s.Contains("Paso 1 - Amarre.txt")));
            app.Do("tap back_button");
            Assert.Contains("Plano PL-100.pdf", app.ScreenWhen(s => s.Contains("Plano PL-100.pdf")));
        }

        [Fact]
        public void A_document_link_that_cannot_be_opened_says_so()
        {
            // Adds a fourth document to operation 1, a link whose target cannot be opened, and
            // lets it show as row 3 beside the two seeded ones.
            using var app = new AppSession(p => p["documentos"].AsArray().Add(new JsonObject { ["id"] = 5, ["idOperacion"] = 1,
                ["nombre"] = "Catalogo del proveedor", ["fichero"] = "www.proveedor.example/catalogo", ["fecha"] = Plant.Date(DateTime.Now), ["isDir"] = false, ["esLink"] = true }));
            app.LogIn();
            app.StartShift(1);
            app.OpenMachine(1);
            app.ScreenWhen(s => s.Contains("Talleres Norte"));
            app.Do("tap Gestor documental");
            app.ScreenWhen(s => s.Contains("3.  | Catalogo del proveedor"));
            app.Do("pick gridGestorDocumental 3");
            // Waits up to five seconds for the alert, since the failure is reported
            // asynchronously.
            for (int i = 0; i < 50 && app.Alert == null; i++) Thread.Sleep(100);
            Assert.Equal("ERROR", app.Alert?.Title);
            app.Do("answer OK");
            // After the alert is answered, the loading popup must be gone; otherwise the page
            // would stay blocked.
            Assert.DoesNotContain("PopUpCargaStack", app.ScreenWhen(s => !s.Contains("PopUpCargaStack")));
        }

        [Fact]
        public void The_document_filter_keeps_what_the_user_types_and_a_double_tap_opens_the_document()
        {
            using var app = Lathe();
            app.Do("tap Filtrar");
            // The filter page lists the documents of every order with their order, customer, piece
            // and operation; waiting for row 4 means the list has loaded.
            Assert.Contains("3. Tabla de roscas.pdf | OF-24001 | Talleres Norte | Eje de transmision | Roscado", app.ScreenWhen(s => s.Contains("4. ")));

            // Typing lower-case "plast" narrows the list to the customer "Plasticos Sur", and the
            // lathe's own plan drops out.
            app.Do("set ntry_Cliente plast");
            string screen = app.Platform.Screen();
            Assert.Contains("1. Ficha de inyeccion CF-200.pdf | OF-24002 | Plasticos Sur | Carcasa frontal | Inyeccion", screen);
            Assert.DoesNotContain("Plano PL-100.pdf", screen);
            // A double tap opens the viewer page and also hands the file to the platform.
            app.Do("double gridGestorDocumental 1");
            Assert.StartsWith("== GestorDocumentalVisor", app.ScreenWhen(s => s.StartsWith("== GestorDocumentalVisor")));
            Assert.Equal(Share("OF-24002/Ficha de inyeccion CF-200.pdf"), Opened(app, "Ficha de inyeccion CF-200.pdf"));
        }

        [Fact]
        public void The_machines_manuals_open_by_themselves_inside_their_folder_and_on_the_shared_folder()
        {
            using var app = Lathe();
            // Only the lathe's manuals show; a folder's contents stay hidden until the folder is
            // picked.
            string screen = SideMenu(app, "Manuales", "3. Documentacion del fabricante");
            Assert.Contains("2. Esquemas electricos", screen);
            Assert.DoesNotContain("Esquema del cuadro principal", screen);  // inside the folder
            Assert.DoesNotContain("inyectora", screen);

            // Picks name both the row number and the text of the row's element to act on.
            app.Do("pick ManualeslistView 1 Manual de operacion");
            Assert.Equal(Archivo("manuales/Manual de operacion Torno CNC 01.pdf"), Opened(app, "Manual de operacion Torno CNC 01.pdf"));
            app.Do("pick ManualeslistView 2 Esquemas electricos");
            app.ScreenWhen(s => s.Contains("1. Esquema del cuadro principal"));
            app.Do("pick ManualeslistView 1 Esquema del cuadro principal", "tap test_Menu_button");
            Assert.Equal(Archivo("manuales/Esquema del cuadro principal.pdf"), Opened(app, "Esquema del cuadro principal.pdf"));
            app.Do("pick ManualeslistView 3 Documentacion del fabricante");
            Assert.Contains("2. Manual del control.pdf", app.ScreenWhen(s => s.Contains("Lista de repuestos.txt")));
        }

        [Fact]
        public void A_maintenance_done_from_the_list_starts_counting_again_and_its_document_opens()
        {
            using var app = Lathe();
            string screen = SideMenu(app, "Mantenimientos", "3. Revisar bornas");
            // The row shows the hours left, negative once overdue.
            Assert.Matches(@"2\. Cambiar el filtro cada 2 horas de ejecucion \| -\d+ h", screen);  // 2 h of execution and more since

            app.Do("pick MantenimeintoslistView 2 Switch");
            // Switching the row marks the maintenance done now; the wait ends once fechaUltimo is
            // within a minute of the clock.
            Eventually(() => DateTime.Now - DateTime.Parse((string)Item(app, "mantenimientos", 2)["fechaUltimo"]) < TimeSpan.FromMinutes(1));
            // Exactly one history entry is written for maintenance 2, not one per refresh.
            Assert.Single(app.Plant.Read(p => p["historicoMantenimientos"]).AsArray(), h => (int)h["idMantenimiento"] == 2);
            app.Do("pick MantenimeintoslistView 1 Image");
            Assert.Equal(Archivo("mantenimientos/Engrase de guias.pdf"), Opened(app, "Engrase de guias.pdf"));
        }

        [Fact]
        public void Without_network_a_maintenance_done_from_the_list_says_so_and_the_app_goes_on()
        {
            using var app = Lathe();
            SideMenu(app, "Mantenimientos", "3. Revisar bornas");
            // The network goes off only after the list has loaded, so only the switch's request
            // fails.
            app.Do("network off");
            try
            {
                // Runs the pick on another task so that a hung app fails the test after ten
                // seconds instead of blocking it.
                var toggled = Task.Run(() => app.Do("pick MantenimeintoslistView 2 Switch"));
                Assert.True(toggled.Wait(TimeSpan.FromSeconds(10)), "the app does not answer");
                Assert.Equal(LangFile.ErrorRespuesta, app.Alert?.Message);
            }
            finally { Xamarin.Essentials.Connectivity.Switched = null; }
            app.Do("answer " + LangFile.Aceptar);
            Assert.Null(app.Alert);
            // The failed request leaves no history for maintenance 2.
            Assert.Empty(app.Plant.Read(p => p["historicoMantenimientos"]).AsArray().Where(h => (int)h["idMantenimiento"] == 2));
        }

        [Fact]
        public void A_maintenance_begun_on_the_machine_shows_its_document_and_ends_with_its_reason()
        {
            using var app = Lathe();
            TapButton(app, LangFile.Mantenimiento);
            app.ScreenWhen(s => s.Contains("2. Engrase de guias"));
            app.Do("pick MantenimeintoslistView 2 Engrase de guias", "answer " + LangFile.Nuevo, "answer " + LangFile.Aceptar);  // overdue: the new one
            string screen = app.ScreenWhen(s => s.StartsWith("== Maquina") && s.Contains("\"Engrase de guias\""));
            Assert.Contains("\"Mantenimiento\"", screen);
            // The history entry is open while the maintenance runs: it has no end yet.
            Assert.Null(Item(app, "historicoMantenimientos", 2)["fin"]);

            // Leaving for the machine list and reopening the machine shows that the running
            // maintenance, and its document button, come back from the plant.
            app.Do("tap Máquinas");
            app.ScreenWhen(s => s.StartsWith("== Maquinas"));
            app.OpenMachine(1);
            app.ScreenWhen(s => s.Contains(LangFile.documento));
            app.Do("tap " + LangFile.documento);
            Assert.Equal(Archivo("mantenimientos/Engrase de guias.pdf"), Opened(app, "Engrase de guias.pdf"));

            TapButton(app, LangFile.Mantenimiento);
            app.ScreenWhen(s => s.StartsWith("== prueba"));
            // Ending takes a reason, then a confirmation; the history's end also becomes
            // maintenance 1's last date.
            app.Do("set motivoMantenimiento Guias engrasadas", "tap btn_Guardar", "answer " + LangFile.Aceptar);
            Eventually(() => Item(app, "historicoMantenimientos", 2)["fin"] != null);
            var hecho = Item(app, "historicoMantenimientos", 2);
            Assert.StartsWith("== Maquina", app.Platform.Screen());
            Assert.Equal((string)hecho["fin"], (string)Item(app, "mantenimientos", 1)["fechaUltimo"]);
        }

        [Fact]
        public void A_note_without_text_is_not_kept_a_new_one_shows_on_the_list_and_at_the_next_shift_start()
        {
            using var app = Lathe();
            SideMenu(app, "Notas", "1. Revisar la presion");
            // Inserting with no text is refused by the server, so the form stays open and the
            // plant keeps its single seeded note.
            app.Do("tap Crear_Nota_button", "tap InsertarButton", "wait 1");
            Assert.StartsWith("== CrearNota", app.Platform.Screen());
            Assert.Single(app.Plant.Read(p => p["notas"]).AsArray());

            // The switch sends permanente as "1", which the server stores as true.
            app.Do("set DescripcionNota Cambiar la plaquita", "tap PermanenteSwitch", "tap InsertarButton");
            app.ScreenWhen(s => s.Contains("2. Cambiar la plaquita"));
            // A double tap opens note 2 for editing; the update goes by the note's id and keeps
            // the creator and the open state.
            app.Do("double gridNotas 2", "set DescripcionNota Cambiar la plaquita CNMG", "tap ActualizarButton");
            app.ScreenWhen(s => s.Contains("2. Cambiar la plaquita CNMG"));
            var nota = Item(app, "notas", 2);
            // 101 is the number of the user signed in when the note was created.
            Assert.Equal(("Cambiar la plaquita CNMG", true, true, 101), ((string)nota["texto"], (bool)nota["permanente"], (bool)nota["abierto"], (int)nota["numOperario"]));

            // Row 3 of the shift menu's machine list starts a new shift; the open, permanent note
            // is then shown as an alert.
            app.Do("tap Turnos_Menu_button", "pick MaquinaslogueableslistView 3 Comenzar turno");
            app.ScreenWhen(s => s.Contains("Aceptar Turno"));
            app.Do("tap Aceptar Turno");
            // Waits for this exact message rather than for any alert.
            for (int i = 0; i < 50 && app.Alert?.Message != "Cambiar la plaquita CNMG"; i++) Thread.Sleep(100);
            Assert.Equal(LangFile.Nota, app.Alert?.Title);
            Assert.Equal("Cambiar la plaquita CNMG", app.Alert?.Message);
        }

        [Fact]
        public void An_incident_about_a_piece_made_is_created_and_then_changed()
        {
            using var app = Lathe();
            // Tapping ToggleAbierto switches the list to the open incidents.
            app.Do("tap Incidencias", "wait 1", "tap ToggleAbierto");
            app.ScreenWhen(s => s.Contains("1. Operador | Leve | OF-24001"));
            app.Do("tap btn_NuevaIncidencia");
            app.ScreenWhen(s => s.Contains("1. Fuga de aceite") && s.Contains("5. Torneado exterior"));
            app.Do("set ntry_Cliente Talleres Norte", "tap " + LangFile.SeleccionarPieza, "set Combo_Of OF-24001", "set Combo_Pieza Eje de transmision",
                "tap btn_FiltrarPieza_Aceptar");
            app.ScreenWhen(s => s.Contains("1.  | OF-24001 | Eje de transmision | Eje | Torneado exterior"));
            // The network is cut only before saving, so the form has been filled from the server
            // first.
            app.Do("pick gridPiezas 1 CheckBox", "tap btn_SeleccionarPieza_Aceptar", "tap chck_Geminis", "set Combo_GrupoIncidencia Calidad",
                "set Combo_TipoIncidencia Pieza fuera de cota", "tap chck_AfectaProduccion", "tap chck_Observaciones", "set edt_Observaciones1 Diametro fuera de tolerancia",
                "network off", "tap " + LangFile.Guardar);
            // Not saved: the user is told and the form is free to be saved again.
            try { app.ScreenWhen(s => app.Alert != null); }
            finally { app.Do("network on"); }
            Assert.Equal(LangFile.ErrorGuardar, app.Alert?.Message);
            app.Do("answer " + LangFile.Aceptar);
            // No activity indicator remains, so the form is not stuck busy and can be saved again.
            Assert.DoesNotContain("ActivityIndicator", app.Platform.Screen());
            app.Do("tap " + LangFile.Guardar);
            app.ScreenWhen(s => s.StartsWith("== Incidencias"));
            // Toggling twice reloads the list, which now shows the new incident as row 2.
            app.Do("tap ToggleAbierto", "wait 1", "tap ToggleAbierto");
            string screen = app.ScreenWhen(s => s.Contains("2. Maquina"));
            Assert.Contains("2. Maquina | Media | OF-24001 | Talleres Norte | Eje de transmision | Eje |  | Ana Garcia | Sí", screen);
            var nueva = Item(app, "incidencias", 4);
            // The stored incident has id 4 and keeps the cause, loss, operation history and
            // description picked on the form.
            Assert.Equal(("2", 1, 1, "Diametro fuera de tolerancia"), ((string)nueva["causa"], (int)nueva["idPerdida"], (int)nueva["idHistoricoOperaciones"], (string)nueva["descripcion"]));

            app.Do("pick gridIncidencias 2");
            app.ScreenWhen(s => s.Contains("\"Diametro fuera de tolerancia\""));
            app.Do("set edt_Observaciones2 Se corrige la herramienta", "tap " + LangFile.Guardar);
            app.ScreenWhen(s => s.StartsWith("== Incidencias"));
            nueva = Item(app, "incidencias", 4);
            // Editing sets the actions text and leaves the incident tied to the same operation
            // history.
            Assert.Equal(("Se corrige la herramienta", 1), ((string)nueva["acciones"], (int)nueva["idHistoricoOperaciones"]));
        }

        [Fact]
        public void The_incidents_list_shows_the_closed_or_the_open_ones_from_the_day_the_user_picks()
        {
            using var app = Lathe();
            app.Do("tap Incidencias", "wait 1");
            Assert.DoesNotContain("1. ", app.Platform.Screen());  // closed ones of today: none
            // "#4" is the control's screen handle; the calendar moves to three days ago, where a
            // closed incident exists.
            app.Do("tap #4", "set calendario " + DateTime.Today.AddDays(-3).ToString("yyyy-MM-dd"));
            Assert.Contains("1. Maquina | Media | OF-24001 | Talleres Norte | Eje de transmision | Eje |  | Luis Martin | Sí | Luis Martin",
                app.ScreenWhen(s => s.Contains("1. Maquina")));
            // The same toggle then shows that day's open incidents.
            app.Do("tap ToggleAbierto");
            Assert.Contains("1. Operador | Leve", app.ScreenWhen(s => s.Contains("1. Operador")));
        }

        [Fact]
        public void The_machines_alarms_show_the_last_first()
        {
            using var app = Lathe();
            string screen = SideMenu(app, "Alarmas", "2. ");
            // Newest first: the door alarm is row 1, the oil pressure alarm row 2, each with time
            // and date.
            Assert.Matches(@"1\. \d\d:\d\d:\d\d \| [\d-]+ \| Puerta abierta durante el ciclo\n +2\. .* \| Presion de aceite baja", screen);
            Assert.DoesNotContain("husillo", screen);  // the injection machine's
        }

        [Fact]
        public void An_installation_with_an_alarm_on_says_so()
        {
            using var app = new AppSession();
            app.LogIn();
            app.StartShift(6);
            app.OpenMachine(6);
            // Machine 6's page shows the Alarmas button; the assertion pins its full rendered
            // line, control type and spacing included.
            Assert.Contains("RadButton              \"" + LangFile.Alarmas + "\"", app.ScreenWhen(s => s.Contains(LangFile.Alarmas)));
        }

        [Fact]
        public void A_program_of_the_machines_repository_is_sent_to_the_machine()
        {
            using var app = Lathe();
            app.Do("tap " + LangFile.VisorProgramas, "tap " + LangFile.DescargarProgramaAMaquina);
            // By default only the running operation's programs are listed; O1003 is row 2.
            string screen = app.ScreenWhen(s => s.Contains("2.  | O1003"));
            Assert.DoesNotContain("O1002", screen);  // the thread's program: not for the running operation
            // Todas lists every program of the repository, and O1002 for the threading operation
            // moves into row 2.
            app.Do("tap " + LangFile.Todas);
            app.ScreenWhen(s => s.Contains("2.  | O1002 | 1 | Roscado"));
            app.Do("pick gridProgramas 2");
            // Picking the row fills the send form with the program's name before it is confirmed.
            Assert.Contains("txtNombrePrograma        Label                  \"O1002\"", app.Platform.Screen());
            app.Do("tap btnAceptar");
            // Sending writes a programasEnMaquinas record asynchronously, so the test waits for
            // the first one.
            Eventually(() => app.Plant.Read(p => p["programasEnMaquinas"]).AsArray().Count > 0);
            var enviado = (JsonObject)app.Plant.Read(p => p["programasEnMaquinas"][0]);
            Assert.Equal(("O1002", 1, 1), ((string)enviado["nombrePrograma"], (int)enviado["idRepositorio"], (int)enviado["idMaquina"]));
            // The machine's current program also becomes the one sent.
            Assert.Equal("O1002", (string)app.Plant.Read(p => p.Maquina(1)["programa"]));
        }
    }
}
