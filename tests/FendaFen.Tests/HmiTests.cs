/*
 * Drives an AppSession through the HMI pages of lathe, printer, extruder, oven, injection and
 * installation machines, and checks both the rendered screen text and the plant JSON behind it.
 * Each test logs in, starts a shift, opens a machine by id, then passes a ScreenWhen predicate
 * naming a value the finished page must show, so assertions run on a filled page rather than one
 * still loading. Writes through app.Plant change a reading while a page is open, and the following
 * ScreenWhen only passes once the page shows the new value. Entry reads one saved record back by
 * id.
 */
using FendaFen.Portable.Idiomas;
using System.Linq;
using System.Text.Json.Nodes;

namespace FendaFen.Tests
{
    // HMI pages and installations, opened from the machines screen (an operator without a shift on the machine gets
    // its HMI page) or from the machine page's menu.
    public class HmiTests
    {
        /// <summary>
        /// LogIn must come before StartShift. When no shifts are given, StartShift receives an
        /// empty array, so the operator has no shift on any machine.
        /// </summary>
        static AppSession OnMachinesScreen(string user = "ana", string password = "ana123", params int[] shifts)
        {
            var app = new AppSession();
            app.LogIn(user, password);
            app.StartShift(shifts);
            return app;
        }

        /// <summary>
        /// OfType skips list items that are not objects, and First throws InvalidOperationException
        /// when no object has the id, so a missing record fails the test here rather than at the
        /// assertion.
        /// </summary>
        static JsonObject Entry(AppSession app, string list, int id)
            => (JsonObject)app.Plant.Read(p => p[list].AsArray().OfType<JsonObject>().First(e => (int)e["id"] == id));

        [Fact]
        public void The_machine_HMI_shows_what_runs_on_the_lathe_and_its_axes_and_follows_the_controller()
        {
            using var app = OnMachinesScreen();
            app.OpenMachine(1);

            // The work order text only appears once the page has loaded the run, so the predicate
            // keeps the assertions below from seeing an empty page.
            string screen = app.ScreenWhen(s => s.Contains("OF-24001"));
            Assert.StartsWith("== HMI", screen);
            Assert.Contains("LabelOperacion           Label                  \"Torneado exterior\"", screen);
            Assert.Contains("LabelPorcentaje          Label                  \"24\"", screen);
            Assert.Contains("LabelPrograma            Label                  \"O1001 EJE-100\"", screen);
            Assert.Contains("LabelrpmValue            Label                  \"1800\"", screen);
            // Row 1 of the axes list, its columns joined by " | " in the page's order.
            Assert.Contains("1. 100 | 0 | 0 | mmm/v | Tº | 31 | Kw | 1.1 | 315 | 310.2 | 4.8", screen);

            // The first axis's rpm is changed in the plant after the page has opened, so the new
            // value can only appear if the page keeps reading the plant while it stays open.
            app.Plant.Write(p => p["ejesMaquinas"][0]["rpm"] = 2650);
            Assert.Contains("LabelrpmValue            Label                  \"2650\"", app.ScreenWhen(s => s.Contains("\"2650\"")));
        }

        [Fact]
        public void The_machine_HMI_still_follows_the_controller_after_the_user_comes_back_from_a_page_of_its_menu()
        {
            using var app = OnMachinesScreen();
            // The test speeds the device timer, and the finally block puts it back to 1 so later
            // tests run at normal speed even when an assertion fails.
            Xamarin.Forms.Device.TimerSpeed = 100;
            try
            {
                app.OpenMachine(1);
                app.ScreenWhen(s => s.Contains("\"1800\""));

                app.Do("tap Manuales_Menu_button");
                app.ScreenWhen(s => s.StartsWith("== Manuales") && s.Contains("3. Documentacion del fabricante"));
                // Going back from the manuals page must bring the HMI page back into its update
                // cycle; the rpm written next checks exactly that.
                app.Do("back");
                app.ScreenWhen(s => s.StartsWith("== HMI"));
                app.Plant.Write(p => p["ejesMaquinas"][0]["rpm"] = 2650);
                Assert.Contains("LabelrpmValue            Label                  \"2650\"", app.ScreenWhen(s => s.Contains("\"2650\"")));
            }
            finally { Xamarin.Forms.Device.TimerSpeed = 1; }
        }

        [Fact]
        public void The_printer_HMI_opens_from_the_machine_page_and_the_extruder_HMI_from_the_machines_screen()
        {
            // With a shift on machine 5, opening it shows the machine page, so its HMI is reached
            // through the HMI button; machine 4 below has no shift and opens straight onto its
            // HMI.
            using var app = OnMachinesScreen(shifts: 5);
            app.OpenMachine(5);
            app.Do("tap HMI");

            string screen = app.ScreenWhen(s => s.Contains("64.5°"));
            Assert.StartsWith("== HMIImpresoras", screen);
            Assert.Contains("LabelOperacion           Label                  \"ETIQUETA 4C\"", screen);
            Assert.Contains("TextValor_bobinadora     Label                  \"71\"", screen);
            // Only machine 5's tiempoReal entry is changed, and its secadorTempBCD is shown with a
            // degree sign, 81.5 becoming "81.5°".
            app.Plant.Write(p => p["tiempoReal"].AsArray().OfType<JsonObject>().First(t => (int)t["idMaquina"] == 5)["secadorTempBCD"] = 81.5);
            Assert.Contains("\"81.5°\"", app.ScreenWhen(s => s.Contains("81.5°")));

            // The first back leaves the printer HMI for the machine page, and the second returns
            // to the machines list.
            app.Do("back", "back");
            app.ScreenWhen(s => s.StartsWith("== Maquinas"));
            app.OpenMachine(4);
            screen = app.ScreenWhen(s => s.Contains("\"Parada\""));
            Assert.StartsWith("== HMIExtrusoras", screen);
            Assert.Contains("LabelNombreMaquina       Label                  \"Extrusora 04\"", screen);
            Assert.Contains("LabelNombre              Label                  \"Parada\"", screen);
        }

        [Fact]
        public void The_induction_oven_shows_its_recipe_and_cycles_refuses_a_parameter_that_is_no_number_and_saves_one_that_is()
        {
            using var app = OnMachinesScreen();
            app.OpenMachine(3);

            string screen = app.ScreenWhen(s => s.Contains("Temple 850 C"));
            Assert.StartsWith("== HornosInduccion", screen);
            Assert.Contains("\"OF-24003\"", screen);
            Assert.Contains("\"Temple por induccion\"", screen);
            Assert.Contains("3. 3 | 00:02:11 | 2", screen);

            app.Do("tap Parámetros");
            app.ScreenWhen(s => s.Contains("listaParametros"));
            // "2" is typed first and then replaced by "2o0"; the row still shows the text as
            // typed, and nothing is saved until a number is typed and Validar is picked.
            app.Do("type listaParametros 1 2", "type listaParametros 1 2o0");
            Assert.Contains("1. Fecha | Potencia de consigna (kW) | 2o0 | Validado", app.Platform.Screen());
            app.Do("type listaParametros 1 200", "pick listaParametros 1 Validar");
            app.ScreenWhen(s => s.Contains("| 200 | Validado"));
            // The value is stored as the string "200", and the entry records operator id 1 with
            // it.
            Assert.Equal("200", (string)Entry(app, "parametrosMaquina", 1)["valor"]);
            Assert.Equal(1, (int)Entry(app, "parametrosMaquina", 1)["idOperario"]);

            // Cerrar closes the parameters before the document manager button can be tapped on the
            // oven page.
            app.Do("tap Cerrar", "tap Gestor documental");
            Assert.StartsWith("== GestorDocumental", app.ScreenWhen(s => s.StartsWith("== GestorDocumental")));
        }

        [Fact]
        public void The_oven_HMI_opens_from_the_shift_screen_when_the_plant_sends_an_operator_with_one_machine_straight_to_it()
        {
            using var app = new AppSession();
            // The plant is changed before LogIn, so the configuration and the user's machines are
            // already in place when the shift screen opens.
            app.Plant.Write(p =>
            {
                // idMaquinas and permisoMaquinas are set as strings, "3" and "2", not as numbers.
                p["configuracion"]["redirigirDirectamenteHMI"] = true;
                (p["usuarios"][0]["idMaquinas"], p["usuarios"][0]["permisoMaquinas"]) = ("3", "2");
                // The oven, third in the seeded list, is moved to the front so it becomes the
                // first machine of the list.
                var maquinas = p["maquinas"].AsArray();
                var horno = maquinas[2];
                maquinas.Remove(horno);
                maquinas.Insert(0, horno);
            });
            app.LogIn();
            // Accepting the shift screen goes straight to the oven's HMI, with no call to
            // StartShift or OpenMachine.
            app.Do("tap Aceptar");

            string screen = app.ScreenWhen(s => s.StartsWith("== HMIHornos") && s.Contains("OF-24003"));
            Assert.StartsWith("== HMIHornos", screen);
            Assert.Contains("LabelOperacion           Label                  \"TEMPLE BA-300\"", screen);
            Assert.Contains("LabelPieza               Label                  \"Brida de acero\"", screen);
            Assert.Contains("LabelOperario            Label                  \"Ana Garcia\"", screen);
            // The regex fixes only the 3 before the decimal point and lets the tenths digit and
            // the percentage vary.
            Assert.Matches("label_PiezasHora +Label +\"3\\.\\d Piezas/h - \\d+%\"", screen);  // the pieces per hour, not the euros (12.6)
        }

        [Fact]
        public void The_injection_moulding_HMI_shows_the_mould_and_the_work_order_of_luis_shift()
        {
            using var app = OnMachinesScreen();
            app.OpenMachine(2);
            // Both the mould and the "Parada" status must be on screen, so assertions about the
            // operator and the work order run only once both parts of the page are filled.
            string screen = app.ScreenWhen(s => s.Contains("MOLDE CF-200") && s.Contains("\"Parada\""));
            Assert.StartsWith("== HMIInyectoras", screen);
            Assert.Contains("LabelOF                  Label                  \"OF-24002\"", screen);
            Assert.Contains("LabelOperario            Label                  \"Luis Martin\"", screen);
            Assert.Contains("LabelNombre              Label                  \"Parada\"", screen);
        }

        [Fact]
        public void An_installation_HMI_shows_its_modules_readings()
        {
            using var app = OnMachinesScreen();
            app.OpenMachine(6);
            string screen = app.ScreenWhen(s => s.Contains("Temperatura impulsion"));
            Assert.StartsWith("== HMIInstalaciones", screen);
            Assert.Contains("1. Torre de enfriamiento 06", screen);
            // Each module reading is listed with its value and unit, one module per numbered row.
            Assert.Contains("2. Temperatura impulsion | 27.5 C", screen);
            Assert.Contains("3. Presion circuito | 4.2 bar", screen);
        }

        [Fact]
        public void The_installations_panels_show_their_modules_and_save_the_parameters_that_luis_enters()
        {
            // Logged in as luis, machine 6 opens onto the Instalaciones page, while ana in the
            // test above gets HMIInstalaciones.
            using var app = OnMachinesScreen("luis", "luis123");
            app.OpenMachine(6);
            string screen = app.ScreenWhen(s => s.Contains("Presion circuito"));
            Assert.StartsWith("== Instalaciones", screen);
            Assert.Contains("LabelNombre              Label                  \"Ejecución\"", screen);
            Assert.Contains("2. Presion circuito | 4.2", screen);
            // "3" is typed and then replaced by "30" before Validar is picked; only the last text
            // is saved, as entry 2 of parametrosMaquina.
            app.Do("tap Parámetros", "type listaParametros 1 3", "type listaParametros 1 30", "pick listaParametros 1 Validar");
            app.ScreenWhen(s => s.Contains("| 30 | Validado"));
            Assert.Equal("30", (string)Entry(app, "parametrosMaquina", 2)["valor"]);

            // One back from the installation page leads to the machines list.
            app.Do("back");
            app.ScreenWhen(s => s.StartsWith("== Maquinas"));
            app.OpenMachine(8);
            screen = app.ScreenWhen(s => s.Contains("Temperatura agua"));
            Assert.StartsWith("== InstalacionesSinProceso", screen);
            Assert.Contains("2. Temperatura agua | 62.5", screen);
        }

        [Fact]
        public void The_installations_panels_show_their_modules_when_a_chart_has_fewer_than_ten_readings()
        {
            using var app = OnMachinesScreen("luis", "luis123");
            // Index 9 removes the tenth reading of the first module, leaving a chart with nine.
            // The test checks only that the module rows still render.
            app.Plant.Write(p => p["modulosInstalacion"][0]["lecturas"].AsArray().RemoveAt(9));
            app.OpenMachine(6);
            Assert.Contains("2. Presion circuito | 4.2", app.ScreenWhen(s => s.Contains("Presion circuito")));
        }

        [Fact]
        public void The_quantities_of_a_process_are_edited_from_the_losses_page_and_a_quantity_that_is_no_number_is_refused()
        {
            // The shift on machine 1 makes opening it show the machine page, from which the losses
            // page is reached.
            using var app = OnMachinesScreen(shifts: 1);
            app.OpenMachine(1);
            string screen = "";
            // The same round runs twice: first "abc", which leaves the seed's 4 finished and 12
            // made, then "6", which raises finished from 4 to 6 and made by the same 2, from 12 to
            // 14.
            foreach (var (typed, terminadas, hechas) in new[] { ("abc", 4, 12), ("6", 6, 14) })
            {
                app.Do("tap Pérdidas");
                app.ScreenWhen(s => s.StartsWith("== Perdidas") && s.Contains("1.  | Ejecucion"));
                app.Do("pick gridPerdidas 1", "tap Editar_Cantidades");
                screen = app.ScreenWhen(s => s.StartsWith("== EditarHMICantidades") && s.Contains("Torno CNC 01"));
                // Both passes see 4 finished before editing, which shows the "abc" pass saved
                // nothing.
                Assert.Contains("| Torno CNC 01 | Ana Garcia | 4 | 0 | 0", screen);
                app.Do("type gridHMICantidades 1 " + typed, "tap Guardar");
                // The alert is titled OperacionCorrecta even in the "abc" pass, so the refusal
                // shows only in the plant values that stay unchanged.
                Assert.Equal(LangFile.OperacionCorrecta, app.Alert?.Title);
                app.Do("answer " + LangFile.Aceptar, "back");
                app.ScreenWhen(s => s.StartsWith("== Maquina"));
                Assert.Equal(terminadas, (int)Entry(app, "cantidadesProcesos", 2)["cantidadTerminada"]);
                Assert.Equal(hechas, (int)Entry(app, "historicoOperaciones", 1)["hechas"]);
            }
        }
    }
}
