/*
 * Drives a real app session through machine 1's consumables page and its spindle-head page, then
 * checks both the rendered screen text and the records the fake plant stores. Each test builds its
 * own AppSession with a using declaration, optionally edits the plant first, and then goes through
 * the same steps: log in, start the shift, open the lathe and tap a menu button. Rows and Row read
 * lists out of the text dump with a regex. Historico, Bajas and Sitios look up
 * historicoConsumibles entries by id, so every check on the plant names specific unit ids and
 * returns results in that same order. Principal waits for the main consumables page after a popup
 * or subpage closes.
 */
using System;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using FendaFen.Portable.Idiomas;
using FendaFen.Server;

namespace FendaFen.Tests
{
    // Consumables and tools: the machine's consumables page (booking in, out and moving) and its spindle head
    // (tool breakage, the tools' inserts), reached from the lathe's page (machine 1, whose spindle head is warehouse 3).
    public class ConsumiblesTests
    {
        // Logged in, the shift started, the lathe open, its menu button tapped: the page shows once it has loaded. The
        // plant may be changed first (the way the plant books units out: 1 the oldest, 2 those the user picks).
        static AppSession Open(string button, Func<string, bool> loaded, Action<JsonObject> cambio = null)
        {
            // A fresh session for every page opened; the caller disposes it.
            var app = new AppSession();
            // The plant is changed before logging in, so the configuration is already in place
            // when the app first reads it.
            if (cambio != null) app.Plant.Write(cambio);
            app.LogIn();
            app.StartShift(1);
            app.OpenMachine(1);
            // The button is tapped by its visible text, for example "Herramientas" or "Cabezal".
            app.Do("tap " + button);
            // Blocks until the page passes the given check; the screen text is dropped here, and
            // callers read it again from Platform.Screen().
            app.ScreenWhen(loaded);
            return app;
        }

        /// <summary>
        /// Writes configuracion.tipo_baja_consumibles; without this call, the seeded plant's value
        /// applies.
        /// </summary>
        static Action<JsonObject> TipoBaja(int tipo) => p => p["configuracion"]["tipo_baja_consumibles"] = tipo;
        /// <summary>
        /// The consumables page counts as loaded once the cutting-oil row shows in the grid, and
        /// the head page once tool FP50-001 (in position 1) shows.
        /// </summary>
        static AppSession Consumibles(Action<JsonObject> cambio = null) => Open("Herramientas", s => s.Contains("Aceite de corte 5L |"), cambio);
        static AppSession Cabezal() => Open("Cabezal", s => s.Contains("FP50-001"));

        // The rows that a list or grid of the screen shows.
        static string[] Rows(string screen, string list)
            => Regex.Match(screen, $@"\n  {Regex.Escape(list)} +\w+ *((\n      .*)*)").Groups[1].Value.Split('\n', StringSplitOptions.RemoveEmptyEntries).Select(r => r.Trim()).ToArray();

        // The row (from 1) of a list or grid that shows this text.
        static int Row(string screen, string list, string text) => Array.FindIndex(Rows(screen, list), r => r.Contains(text)) + 1;

        // The spindle head's positions: the list of its tab (a page's view that has no name on the head's page).
        static string Posiciones(string screen) => Regex.Match(screen, @"\n  (#\d+) +RadListView").Groups[1].Value;

        // What the plant holds of these booked consumables: out or not, and where ("warehouse/position/consumable it is in").
        static JsonObject[] Historico(AppSession app, params int[] ids)
            => ids.Select(id => (JsonObject)app.Plant.Read(p => p.List("historicoConsumibles").First(h => (int)h["id"] == id))).ToArray();
        /// <summary>
        /// One flag per id, in the order the ids are passed, so the expected arrays line up with
        /// the id lists in the tests.
        /// </summary>
        static bool[] Bajas(AppSession app, params int[] ids) => Historico(app, ids).Select(h => (bool)h["baja"]).ToArray();
        /// <summary>
        /// A null or missing field interpolates as empty, so "2//" means warehouse 2 with no
        /// position and no parent, and "2/1/1" means warehouse 2, position 1, inside consumable 1.
        /// </summary>
        static string[] Sitios(AppSession app, params int[] ids) => Historico(app, ids).Select(h => $"{h["idAlmacen"]}/{h["posicion"]}/{h["idPadre"]}").ToArray();

        /// <summary>
        /// The newline after the heading is required: without it, the _Baja and _Mover subpages,
        /// whose headings start the same way, would also match.
        /// </summary>
        static string Principal(AppSession app, Func<string, bool> shows) => app.ScreenWhen(s => s.StartsWith("== AltasBajasConsumibles\n") && shows(s));

        [Fact]
        public void The_consumables_page_lists_the_warehouses_the_types_and_what_is_booked_and_filters_it_by_warehouse()
        {
            using var app = Consumibles();
            string screen = app.Platform.Screen();
            // The warehouse combo lists all three warehouses, including the lathe's spindle head
            // as warehouse 3.
            Assert.Equal(new[] { "1. Almacen central", "2. Almacen taller", "3. Cabezal Torno CNC 01" }, Rows(screen, "comboAlmacenes"));
            Assert.Equal(4, Rows(screen, "comboTiposHerramientas").Length);
            // The first grid row is the tool mounted in the spindle head, with its two times shown
            // as "x / y".
            Assert.Contains("| Fresa de planear D50 | Fresa | FP50-001 | Cabezal Torno CNC 01 | 1 | 03:30:00 / 10:00:00", Rows(screen, "gridConsumibles")[0]);
            Assert.Contains("| Plaquita CNMG 120408 | Plaquita |  | Almacen central | 3 | 00:30:00", screen);

            // Filtering by warehouse reloads the grid, and the wait for FP50-001 to drop out makes
            // sure the rows are read after that reload.
            app.Do("set comboAlmacenes Almacen taller");
            screen = app.ScreenWhen(s => !s.Contains("FP50-001"));
            var rows = Rows(screen, "gridConsumibles");
            // Only two stocks sit in Almacen taller: drill BR08-003 and 2 litres of oil.
            Assert.Equal(2, rows.Length);
            Assert.Contains("BR08-003 | Almacen taller", rows[0]);
            Assert.Contains("Aceite de corte 5L | Aceite de corte |  | Almacen taller | 2", rows[1]);
        }

        [Fact]
        public void Booking_in_asks_for_what_and_where_and_each_serial_number_refuses_one_in_use_and_numbers_units_without_one()
        {
            using var app = Consumibles();
            // Alta opens a popup; the wait for its warehouse list means the popup's combos are
            // filled before they are set.
            app.Do("tap Alta");
            app.ScreenWhen(s => s.Contains("2. Almacen taller"));
            // A type with no consumable chosen is refused with DebeSeleccionar.
            app.Do("set comboTipoConsumibles Broca", "tap Aceptar");
            Assert.Equal(LangFile.DebeSeleccionar, app.Alert?.Message);
            // A serial-tracked consumable with its serial cell left empty is refused.
            app.Do("answer Aceptar", "set comboConsumibles Broca HSS D8", "set comboAlmacenes Almacen central", "tap Aceptar");
            Assert.Equal(LangFile.RellenarTodosNSeries, app.Alert?.Message);
            // After the refusal the loading popup must be gone, or later taps would land under it.
            Assert.DoesNotContain("PopUpCargaStack", app.Platform.Screen());
            // BR08-002 already exists in the history, so booking it in again is refused.
            app.Do("answer Aceptar", "type gridNseries 1 BR08-002", "tap Aceptar");
            Assert.Equal(LangFile.existeElementoAlta, app.Alert?.Message);
            Assert.DoesNotContain("PopUpCargaStack", app.Platform.Screen());

            app.Do("answer Aceptar", "type gridNseries 1 BR08-010", "tap Aceptar");
            string screen = Principal(app, s => s.Contains("BR08-010"));
            // A newly booked unit starts at 00:00:00 of its 02:00:00.
            Assert.Contains("| Broca HSS D8 | Broca | BR08-010 | Almacen central | 1 | 00:00:00 / 02:00:00", screen);

            app.Do("tap Alta");
            app.ScreenWhen(s => s.Contains("2. Almacen taller"));
            // The insert type has no serial, so the popup asks for a quantity instead of a serial
            // grid.
            app.Do("set comboTipoConsumibles Plaquita", "set comboConsumibles Plaquita CNMG 120408", "set comboAlmacenes Almacen taller", "set Cantidad 4", "tap Aceptar");
            screen = Principal(app, s => s.Contains("Almacen taller | 4"));
            Assert.Contains("| Plaquita CNMG 120408 | Plaquita |  | Almacen taller | 4 | 00:30:00", screen);
            var historico = app.Plant.Read(p => p["historicoConsumibles"]).AsArray().OfType<JsonObject>().ToList();
            // Each of the 4 units gets its own generated serial, in order, because the type has
            // none of its own.
            Assert.Equal(new[] { "3_NS_6", "3_NS_7", "3_NS_8", "3_NS_9" }, historico.Where(h => (int)h["idAlmacen"] == 2 && (int)h["idConsumible"] == 3).Select(h => (string)h["nSerie"]));
            // The refused BR08-002 booking added no second record.
            Assert.Single(historico, h => (string)h["nSerie"] == "BR08-002");
        }

        [Fact]
        public void Booking_out_takes_the_chosen_tool_the_oldest_units_and_on_request_the_inserts_of_a_tool()
        {
            using var app = Consumibles();
            // Rows are found by their text, not by a fixed index, so this works whatever order the
            // grid uses.
            app.Do($"pick gridConsumibles {Row(app.Platform.Screen(), "gridConsumibles", "BR08-002")}", "tap Baja");
            // The _Baja subpage lists the units of the chosen stock to pick from.
            app.ScreenWhen(s => s.StartsWith("== AltasBajasConsumibles_Baja") && s.Contains("1.  | BR08-002 | Almacen central"));
            app.Do("pick gridConsumibles 1", "tap Aceptar");
            string screen = Principal(app, s => !s.Contains("BR08-002"));

            app.Do($"pick gridConsumibles {Row(screen, "gridConsumibles", "Plaquita")}", "tap Baja");
            app.ScreenWhen(s => s.StartsWith("== AltasBajasConsumibles_Baja") && s.Contains("Cantidad"));
            // With the default booking-out type, a quantity is asked and the oldest units go out:
            // 3 inserts in central become 1.
            app.Do("set Cantidad 2", "tap Aceptar");
            screen = Principal(app, s => s.Contains("Almacen central | 1 | 00:30:00"));

            app.Do($"pick gridConsumibles {Row(screen, "gridConsumibles", "FP50-001")}", "tap Baja");
            app.ScreenWhen(s => s.Contains("1.  | FP50-001 | Cabezal Torno CNC 01"));
            app.Do("pick gridConsumibles 1", "tap Aceptar");
            // The tool holds inserts, so the user is warned about them; answering Sí books them
            // out with it.
            Assert.Equal(LangFile.tenerEnCuentaHijosBaja, app.Alert?.Message);
            app.Do("answer Sí");
            Principal(app, s => !s.Contains("FP50-001"));

            // Ids 6 (BR08-002), 8 and 9 (the two oldest inserts), and 1, 2 and 3 (the tool and its
            // two inserts) are out, while insert 10 stays.
            Assert.Equal(new[] { true, true, true, true, true, true, false }, Bajas(app, 6, 8, 9, 1, 2, 3, 10));
        }

        [Fact]
        public void Moving_takes_units_to_another_warehouse_a_tool_with_its_inserts_and_a_tool_to_a_free_place_of_the_spindle_head()
        {
            using var app = Consumibles();
            // Destination row 2 (Almacen taller) is chosen before the quantity subpage opens.
            app.Do($"pick gridConsumibles {Row(app.Platform.Screen(), "gridConsumibles", "Plaquita")}", "tap Mover", "pick gridAlmacenes 2", "tap Aceptar");
            app.ScreenWhen(s => s.StartsWith("== AltasBajasConsumibles_Mover") && s.Contains("Cantidad"));
            app.Do("set Cantidad 2", "tap Aceptar");
            // 2 of the 3 inserts move, and 1 stays in central.
            string screen = Principal(app, s => s.Contains("Plaquita |  | Almacen taller | 2"));
            Assert.Contains("| Plaquita CNMG 120408 | Plaquita |  | Almacen central | 1 |", screen);

            app.Do($"pick gridConsumibles {Row(screen, "gridConsumibles", "FP50-001")}", "tap Mover", "pick gridAlmacenes 2", "tap Aceptar");
            app.ScreenWhen(s => s.Contains("1.  | FP50-001 | Cabezal Torno CNC 01"));
            app.Do("pick gridConsumibles 1", "tap Aceptar");
            // A tool with inserts asks whether they go along; Sí moves them together.
            Assert.Equal(LangFile.tenerEnCuentaHijosMover, app.Alert?.Message);
            app.Do("answer Sí");
            screen = Principal(app, s => s.Contains("FP50-001 | Almacen taller"));

            // Choosing warehouse 3, the spindle head, brings up its positions so a place can be
            // picked.
            app.Do($"pick gridConsumibles {Row(screen, "gridConsumibles", "BR08-002")}", "tap Mover", "pick gridAlmacenes 3", "tap Aceptar");
            screen = app.ScreenWhen(s => s.Contains("gridPosiciones"));
            // Row 2 is position 2, already holding BR08-001. Double spaces are collapsed because
            // the grid pads its columns.
            Assert.Contains("2. | 2 | Broca HSS D8 | BR08-001", Rows(screen, "gridPosiciones")[1].Replace("  ", " "));
            app.Do("pick gridPosiciones 2", "tap Aceptar");
            // An occupied position is refused with SeleccionarElemento.
            Assert.Equal(LangFile.SeleccionarElemento, app.Alert?.Message);
            // Position 3 is free and is accepted.
            app.Do("answer Aceptar", "pick gridPosiciones 3", "tap Aceptar");
            app.ScreenWhen(s => s.StartsWith("== AltasBajasConsumibles_Mover") && s.Contains("1.  | BR08-002"));
            app.Do("tap Aceptar");
            Principal(app, s => s.Contains("BR08-002 | Cabezal Torno CNC 01"));

            // Inserts 8 and 9 are in taller, 10 stays in central, tool 1 is in taller with inserts
            // 2 and 3 still at positions 1 and 2 under it, and BR08-002 (id 6) is at head position
            // 3.
            Assert.Equal(new[] { "2//", "2//", "1//", "2//", "2/1/1", "2/2/1", "3/3/" }, Sitios(app, 8, 9, 10, 1, 2, 3, 6));
        }

        [Fact]
        public void A_broken_tool_is_booked_out_of_the_spindle_head_its_inserts_are_managed_and_a_tool_goes_back_to_a_warehouse()
        {
            using var app = Cabezal();
            // The positions list has no name, so its id is taken from the screen dump and kept in
            // lista.
            string screen = app.Platform.Screen(), lista = Posiciones(screen);
            // Each row is cut before its " | cambiar.png" image column. Positions 3 and 4 are
            // empty, and the last column counts inserts (2/2 on the mill, 0/0 on the drill).
            Assert.Equal(new[] { "1. 1 | FP-50 | Fresa de planear D50 | Fresa | FP50-001 | 03:30:00 / 10:00:00 | 2/2", "2. 2 | BR-08 | Broca HSS D8 | Broca | BR08-001 | 01:00:00 / 02:00:00 | 0/0",
                "3. 3 | - | -", "4. 4 | - | -" }, Rows(screen, lista).Select(r => r.Split(" | cambiar.png")[0]));
            // The bin image on position 2 books out its tool once confirmed.
            app.Do($"pick {lista} 2 papelera.png");
            Assert.Equal(LangFile.SeguroDarDeBajaConsumible, app.Alert?.Message);
            app.Do("answer Sí");
            screen = app.ScreenWhen(s => !s.Contains("BR08-001"));
            Assert.StartsWith("2. 2 | - | -", Rows(screen, Posiciones(screen))[1]);

            // The gear image on position 1 opens the tool's insert slots; the wait is for insert
            // 3_NS_2's row.
            app.Do($"pick {Posiciones(screen)} 1 engranaje.png");
            screen = app.ScreenWhen(s => s.Contains("3_NS_2 | 00:15:00"));
            Assert.Contains("Consumible principal: Fresa de planear D50", screen);
            // Booking out the insert in slot 2 leaves that slot with an Añadir button.
            app.Do("pick gridConsumiblesHijos 2 Dar de baja", "answer Sí");
            app.ScreenWhen(s => s.Contains("2. 2 | - | - | - | - | Añadir"));
            // Cambiar on slot 1 sends its insert to warehouse 2, which empties the slot.
            app.Do("pick gridConsumiblesHijos 1 Cambiar", "pick gridAlmacenes 2", "tap Aceptar");
            app.ScreenWhen(s => s.Contains("1. 1 | - | - | - | - | Añadir"));

            app.Do("back");
            // Back on the head page, the mill now shows 0/2 inserts.
            screen = app.ScreenWhen(s => s.StartsWith("== Roturadeherramienta\n") && s.Contains("| 0/2 |"));
            // Cambiar on the tool to warehouse 1 asks whether to assign inserts; answering No
            // moves the tool alone.
            app.Do($"pick {Posiciones(screen)} 1 cambiar.png", "pick gridAlmacenes 1", "tap Aceptar");
            app.ScreenWhen(s => s.Contains("(waiting for an answer)"));
            Assert.Equal(LangFile.DeseaAsignarSubconsumibles, app.Alert?.Message);
            app.Do("answer No");
            app.ScreenWhen(s => !s.Contains("FP50-001"));

            // BR08-001 (id 4) and insert 3 are out, while insert 2 and tool 1 were moved, not
            // booked out.
            Assert.Equal(new[] { true, false, true, false }, Bajas(app, 4, 2, 3, 1));
            // Insert 2 is in warehouse 2 and tool 1 in warehouse 1, both with no position or
            // parent.
            Assert.Equal(new[] { "2//", "1//" }, Sitios(app, 2, 1));
        }

        [Fact]
        public void A_tool_from_a_warehouse_goes_into_a_free_place_of_the_spindle_head_and_an_insert_into_a_tool()
        {
            using var app = Cabezal();
            // The plus image on free position 3 opens a selection list of every consumable, the
            // oil included.
            app.Do($"pick {Posiciones(app.Platform.Screen())} 3 mas.png");
            app.ScreenWhen(s => s.StartsWith("== Rotura_herramientas_Seleccion_Cabezal") && s.Contains("Aceite de corte 5L"));
            // The search box filters the list; the wait for the oil to drop out confirms the
            // filter was applied.
            app.Do("set BusquedaEntry BR08");
            string screen = app.ScreenWhen(s => !s.Contains("Aceite"));
            app.Do($"pick gridConsumibles {Row(screen, "gridConsumibles", "BR08-002")}", "tap Aceptar");
            screen = app.ScreenWhen(s => s.StartsWith("== Roturadeherramienta\n") && s.Contains("BR08-002"));
            // BR08-002 now fills position 3 (row index 2).
            Assert.StartsWith("3. 3 | BR-08 | Broca HSS D8 | Broca | BR08-002 |", Rows(screen, Posiciones(screen))[2]);

            app.Do($"pick {Posiciones(screen)} 1 engranaje.png");
            app.ScreenWhen(s => s.Contains("3_NS_2 | 00:15:00"));
            app.Do("pick gridConsumiblesHijos 2 Dar de baja", "answer Sí");
            app.ScreenWhen(s => s.Contains("2. 2 | - | - | - | - | Añadir"));
            // Añadir on the free slot opens the list of units that fit it.
            app.Do("pick gridConsumiblesHijos 2 Añadir");
            screen = app.ScreenWhen(s => s.StartsWith("== Rotura_herramientas_Gestion_Cabezal") && s.Contains("1. "));
            // Only the central inserts are offered, shown as one row; runs of spaces are collapsed
            // so the padding doesn't matter.
            Assert.Equal(new[] { "1. | Plaquita CNMG 120408 | | Almacen central | 00:30:00" }, Rows(screen, "gridConsumibles").Select(r => Regex.Replace(r, " +", " ")));
            app.Do("pick gridConsumibles 1", "tap Aceptar");
            screen = app.ScreenWhen(s => s.StartsWith("== Roturadeherramienta_Gestion") && s.Contains("3_NS_3"));
            // Under the default booking-out type, no unit is picked by hand, and 3_NS_3 goes into
            // slot 2 with no time used.
            Assert.StartsWith("2. 2 | 3_NS_3 | Plaquita | 3_NS_3 | 00:00:00 / 00:30:00", Rows(screen, "gridConsumiblesHijos")[1]);

            // BR08-002 (id 6) is at head position 3, and 3_NS_3 (id 8) is in slot 2 of tool 1.
            Assert.Equal(new[] { "3/3/", "3/2/1" }, Sitios(app, 6, 8));
        }

        [Fact]
        public void When_units_are_booked_out_by_choice_the_user_picks_the_units_to_book_out_and_to_put_into_the_spindle_head_and_a_tool()
        {
            using var app = Consumibles(TipoBaja(2));
            app.Do($"pick gridConsumibles {Row(app.Platform.Screen(), "gridConsumibles", "Plaquita")}", "tap Baja");
            // With type 2, booking out lists the units themselves (3_NS_5 among them) and asks no
            // quantity.
            string screen = app.ScreenWhen(s => s.StartsWith("== AltasBajasConsumibles_Baja") && s.Contains("3_NS_5"));
            Assert.DoesNotContain("Cantidad", screen);
            // The second unit is picked, so central drops from 3 to 2.
            app.Do("pick gridConsumibles 2", "tap Aceptar");
            Principal(app, s => s.Contains("Almacen central | 2 | 00:30:00"));

            // Back on the lathe's page, the spindle head is opened.
            app.Do("back", "tap Cabezal");
            screen = app.ScreenWhen(s => s.Contains("FP50-001"));
            app.Do($"pick {Posiciones(screen)} 4 mas.png");
            screen = app.ScreenWhen(s => s.StartsWith("== Rotura_herramientas_Seleccion_Cabezal") && s.Contains("Aceite"));
            app.Do($"pick gridConsumibles {Row(screen, "gridConsumibles", "Plaquita")}", "tap Aceptar");
            // Choosing a serial-less type brings up a _SinNSerie page with the 2 units left to
            // pick from.
            screen = app.ScreenWhen(s => s.StartsWith("== Rotura_herramientas_Seleccion_Cabezal_SinNSerie") && s.Contains("1. "));
            Assert.Equal(2, Rows(screen, "gridConsumibles").Length);
            app.Do("pick gridConsumibles 2", "tap Aceptar");
            screen = app.ScreenWhen(s => s.StartsWith("== Roturadeherramienta\n") && s.Contains("3_NS_5"));
            // The unit picked, 3_NS_5, now sits at position 4 (row index 3).
            Assert.StartsWith("4. 4 | PL-12 | Plaquita CNMG 120408 | Plaquita | 3_NS_5 |", Rows(screen, Posiciones(screen))[3]);

            app.Do($"pick {Posiciones(screen)} 1 engranaje.png");
            app.ScreenWhen(s => s.Contains("3_NS_2 | 00:15:00"));
            app.Do("pick gridConsumiblesHijos 2 Dar de baja", "answer Sí");
            app.ScreenWhen(s => s.Contains("2. 2 | - | - | - | - | Añadir"));
            app.Do("pick gridConsumiblesHijos 2 Añadir");
            app.ScreenWhen(s => s.StartsWith("== Rotura_herramientas_Gestion_Cabezal\n") && s.Contains("1. "));
            app.Do("pick gridConsumibles 1", "tap Aceptar");
            // After the insert type is chosen for the slot, the user also picks the unit; only
            // 3_NS_3 is left.
            screen = app.ScreenWhen(s => s.StartsWith("== Rotura_herramientas_Gestion_Cabezal_SinNSerie") && s.Contains("1. "));
            Assert.Equal(new[] { "1. | 3_NS_3 | Almacen central | 00:30:00" }, Rows(screen, "gridConsumibles").Select(r => Regex.Replace(r, " +", " ")));
            app.Do("pick gridConsumibles 1", "tap Aceptar");
            app.ScreenWhen(s => s.StartsWith("== Roturadeherramienta_Gestion") && s.Contains("2. 2 | 3_NS_3"));

            // Only unit 9, picked on the booking-out page, is out; 8 and 10 went into the tool and
            // the head.
            Assert.Equal(new[] { false, true, false }, Bajas(app, 8, 9, 10));
            // Unit 8 is in slot 2 of tool 1 at head 3, and unit 10 is at head position 4.
            Assert.Equal(new[] { "3/2/1", "3/4/" }, Sitios(app, 8, 10));
        }

        [Fact]
        public void A_machine_without_a_warehouse_of_its_own_has_no_spindle_head_to_show()
        {
            // The third warehouse (array index 2, the lathe's head) is unlinked from its machine,
            // so the page waits for an alert instead of the head list.
            using var app = Open("Cabezal", s => s.Contains("(waiting for an answer)"), p => p["almacenes"][2]["idMaquina"] = null);
            Assert.Equal(LangFile.maquinaSinAlmacenesAsignados, app.Alert?.Message);
        }
    }
}
