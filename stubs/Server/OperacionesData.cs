// The plant's work orders, operations and their runs on the machines, as the planning and operations paths read and
// change them (XamarinGestionOperaciones, Perdidas, XamarinApp, XamarinAsignarOF ...).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace FendaFen.Server
{
    public static class OperacionesData
    {
        public static IEnumerable<JsonObject> Lista(this JsonObject plant, string name)
            => plant[name]?.AsArray().OfType<JsonObject>() ?? Enumerable.Empty<JsonObject>();

        public static JsonObject Por(this JsonObject plant, string name, int id) => plant.Lista(name).FirstOrDefault(e => (int)e["id"] == id);

        // A number the app sends as a number or as text (null, "" or "-1": none).
        public static int Int(JsonNode node) => node == null ? 0 : node.GetValueKind() == System.Text.Json.JsonValueKind.Number
            ? (int)node.GetValue<double>() : int.TryParse(node.ToString(), out int n) ? n : 0;

        public static bool Bool(JsonNode node) => node != null && node.GetValueKind() == System.Text.Json.JsonValueKind.True;

        public static JsonObject OF(this JsonObject plant, JsonObject operacion) => plant.Por("ofs", (int)operacion["idOF"]);

        public static IEnumerable<JsonObject> Runs(this JsonObject plant, int idOperacion) => plant.Lista("historicoOperaciones").Where(h => (int)h["idOperacion"] == idOperacion);

        public static int Hechas(this JsonObject plant, int idOperacion) => plant.Runs(idOperacion).Sum(h => (int?)h["hechas"] ?? 0);

        // The operation before this one in its work order (by sequence), if any.
        public static JsonObject Anterior(this JsonObject plant, JsonObject operacion) => plant.Lista("operaciones")
            .Where(o => (int)o["idOF"] == (int)operacion["idOF"] && int.Parse((string)o["secuencia"]) < int.Parse((string)operacion["secuencia"]))
            .OrderBy(o => int.Parse((string)o["secuencia"])).LastOrDefault();

        // Pieces the operation can still make: what the previous operation made (the work order's quantity for the first)
        // less what it made itself.
        public static int Posibles(this JsonObject plant, JsonObject operacion)
        {
            var anterior = plant.Anterior(operacion);
            int disponibles = anterior == null ? (int)operacion["cantidad"] : plant.Hechas((int)anterior["id"]);
            return Math.Max(Math.Min(disponibles, (int)operacion["cantidad"]) - plant.Hechas((int)operacion["id"]), 0);
        }

        static double Segundos(JsonObject proceso) => ((proceso["fin"] == null ? DateTime.Now : DateTime.Parse((string)proceso["fin"])) - DateTime.Parse((string)proceso["inicio"])).TotalSeconds;

        // Pieces a run made and the operator has not confirmed yet: the machine's counter if it has one, else the pieces its
        // execution time gives at the operation's estimated time.
        public static int Sugeridas(this JsonObject plant, JsonObject run)
        {
            var operacion = plant.Por("operaciones", (int)run["idOperacion"]);
            int hechas = (int?)run["hechas"] ?? 0, estimado = Math.Max((int?)operacion?["tiempoEstimado"] ?? 0, 1);
            int contadas = (int?)run["contadorAutomatico"] ?? (int)(plant.Lista("historicoProcesos")
                .Where(h => (int)h["idHistoricoOperaciones"] == (int)run["id"] && (int)h["idProcesos_Tipo"] == 1).Sum(Segundos) / estimado);
            return Math.Max(Math.Min(contadas - hechas, plant.Posibles(operacion)), 0);
        }

        // A piece (serial number) for an operation: 3 the operation finished it, 2 the operation before has not, else 1.
        public static int Estado(this JsonObject plant, JsonObject serie, int idOperacion)
        {
            bool Terminada(int op) => plant.Runs(op).Any(h => (string)h["nSerie"] == (string)serie["numeroSerie"] && Bool(h["terminado"]));
            var anterior = plant.Por("operaciones", idOperacion) is JsonObject o ? plant.Anterior(o) : null;
            return Terminada(idOperacion) ? 3 : anterior != null && !Terminada((int)anterior["id"]) ? 2 : 1;
        }

        // The heats and lots of the pieces of the operation's part that the filter keeps.
        public static JsonArray LotesColadas(this JsonObject plant, int idOperacion, Func<JsonObject, bool> filtro)
        {
            var operacion = plant.Por("operaciones", idOperacion);
            return new JsonArray(operacion == null ? new JsonNode[0] : plant.Lista("numerosSerie").Where(n => (int)n["idParte"] == (int)plant.OF(operacion)["idParte"]).Where(filtro)
                .Select(n => (JsonNode)new JsonObject { ["idHistorico_piezas"] = n["id"]?.DeepClone(), ["colada"] = n["colada"]?.DeepClone(), ["lote"] = n["lote"]?.DeepClone() }).ToArray());
        }

        // The tools (consumables) the operation needs on the machine: the unit in its spindle head, else the warehouses' ones,
        // with the life left after the pieces it can still make.
        public static List<JsonObject> Herramientas(this JsonObject plant, JsonObject operacion, int idMaquina)
        {
            var cabezal = plant.Lista("almacenes").Where(a => (int?)a["idMaquina"] == idMaquina).Select(a => (int)a["id"]).ToList();
            return plant.Lista("herramientasOperacion").Where(h => (int)h["idOperacion"] == (int)operacion["id"]).Select(h =>
            {
                var consumible = plant.Por("consumibles", (int)h["idConsumible"]);
                var unidades = plant.Lista("historicoConsumibles").Where(u => (int)u["idConsumible"] == (int)h["idConsumible"] && (bool?)u["baja"] != true).ToList();
                var enCabezal = unidades.FirstOrDefault(u => cabezal.Contains((int)u["idAlmacen"]));
                var almacen = unidades.Where(u => !cabezal.Contains((int)u["idAlmacen"]) && u["idPadre"] == null).ToList();
                var unidad = enCabezal ?? almacen.FirstOrDefault();
                int vida = (int?)consumible?["vidaUtil"] ?? 0;
                return new JsonObject
                {
                    ["orden"] = h["orden"]?.DeepClone(), ["idOperacion"] = operacion["id"]?.DeepClone(), ["idConsumible"] = h["idConsumible"]?.DeepClone(),
                    ["referencia"] = consumible?["referencia"]?.DeepClone(), ["consumible"] = consumible?["nombre"]?.DeepClone(),
                    ["tipo"] = plant.Por("consumiblesTipos", (int?)consumible?["idConsumibles_tipos"] ?? 0)?["nombre"]?.DeepClone(),
                    ["ubicacion"] = unidad == null ? "" : plant.Por("almacenes", (int)unidad["idAlmacen"])?["nombre"]?.DeepClone(),
                    ["hayEnAlmacen"] = unidad != null, ["enCabezal"] = enCabezal != null, ["cantidadAlmacen"] = almacen.Count,
                    ["nSerie"] = (string)unidad?["nSerie"] ?? "-1", ["tieneNSerie"] = consumible?["tieneNserie"]?.DeepClone(), ["vidaUtil"] = vida,
                    ["tUsado"] = (int?)unidad?["tUsado"] ?? 0,
                    ["tiempoEstimadoConsumible"] = vida - ((int?)unidad?["tUsado"] ?? 0) - (int)operacion["tiempoEstimado"] * plant.Posibles(operacion),
                };
            }).OrderBy(h => (int?)h["orden"] ?? 0).ToList();
        }

        // An operation as the planning lists read it (OFsResponse).
        public static JsonObject Planificada(this JsonObject plant, JsonObject operacion)
        {
            var of = plant.OF(operacion);
            var anterior = plant.Anterior(operacion);
            var abierta = plant.Runs((int)operacion["id"]).LastOrDefault(h => h["fin"] == null);
            var compatibles = operacion["maquinasCompatibles"]?.AsArray().Select(m => (int)m).ToList() ?? new List<int> { (int)operacion["idMaquina"] };
            var herramientas = plant.Herramientas(operacion, (int)operacion["idMaquina"]);
            return new JsonObject
            {
                ["id"] = operacion["id"]?.DeepClone(), ["idOperacion"] = operacion["id"].ToString(), ["idMaquina"] = operacion["idMaquina"].ToString(),
                ["idMaquinas"] = string.Join("/", compatibles), ["refOF"] = of["numero"]?.DeepClone(), ["cliente"] = of["cliente"]?.DeepClone(),
                ["nombrePieza"] = of["pieza"]?.DeepClone(), ["refPieza"] = of["referenciaPieza"]?.DeepClone(), ["nombrePlano"] = of["numeroPlano"]?.DeepClone(),
                ["nombreParte"] = of["parte"]?.DeepClone(), ["nombrePrograma"] = operacion["nombre"]?.DeepClone(), ["secuencia"] = operacion["secuencia"]?.DeepClone(),
                ["planificado"] = plant.Maquina((int)operacion["idMaquina"])?["nombre"]?.DeepClone(), ["planCorden"] = (int?)operacion["orden"] ?? 0,
                ["tiempoEstimado"] = operacion["tiempoEstimado"]?.DeepClone(), ["tiempoPreparacion"] = operacion["tiempoPreparacion"]?.DeepClone(),
                ["cantidad"] = operacion["cantidad"]?.DeepClone(), ["hechos"] = plant.Hechas((int)operacion["id"]),
                ["hechosAnterior"] = anterior == null ? 0 : plant.Hechas((int)anterior["id"]), ["cantidadPosibles"] = plant.Posibles(operacion),
                ["idHistorico"] = (int?)abierta?["id"] ?? 0, ["fechaEntrega"] = operacion["fechaEntrega"]?.DeepClone() ?? Plant.Date(DateTime.Today.AddDays(14)),
                ["horaServidor"] = Plant.Date(DateTime.Now), ["observaciones"] = operacion["observaciones"]?.DeepClone() ?? "",
                ["solicitar_N_Serie"] = Bool(operacion["solicitar_N_Serie"]), ["solicitar_Colada"] = Bool(operacion["solicitar_Colada"]),
                ["solicitar_Lote"] = Bool(operacion["solicitar_Lote"]),
                // The tools it needs: how many are at hand (none needed: -1), and the least time left of any.
                ["cantidadConsumible"] = herramientas.Count == 0 ? -1 : herramientas.Count(h => (bool)h["hayEnAlmacen"]),
                ["tiempoLibreConsumible"] = herramientas.Count == 0 ? 0 : herramientas.Min(h => (int)h["tiempoEstimadoConsumible"]),
            };
        }

        // A run of an operation as the operations' lists read it (AsignacionMultiple, OperacionesAbiertas ...).
        public static JsonObject Fila(this JsonObject plant, JsonObject run)
        {
            var operacion = plant.Por("operaciones", (int)run["idOperacion"]);
            var of = plant.OF(operacion);
            var proceso = plant.Lista("historicoProcesos").LastOrDefault(h => (int)h["idHistoricoOperaciones"] == (int)run["id"]);
            var serie = plant.Lista("numerosSerie").FirstOrDefault(n => (string)n["numeroSerie"] == (string)run["nSerie"] && (int)n["idParte"] == (int)of["idParte"]);
            string nSerie = (string)run["nSerie"] ?? "", colada = (string)run["colada"] ?? "", lote = (string)run["lote"] ?? "";
            return new JsonObject
            {
                ["id"] = run["id"]?.DeepClone(), ["idMaquina"] = run["idMaquina"]?.DeepClone(), ["nombreMaquina"] = plant.Maquina((int)run["idMaquina"])?["nombre"]?.DeepClone(),
                ["idOperacion"] = operacion["id"]?.DeepClone(), ["idHistorico_operaciones"] = run["id"]?.DeepClone(), ["idHistorico_procesos"] = (int?)proceso?["id"] ?? 0,
                ["idHP"] = (int?)proceso?["id"] ?? 0, ["idHO"] = run["id"]?.DeepClone(), ["idProcesosTipo"] = (int?)proceso?["idProcesos_Tipo"] ?? 0,
                ["idHOAM"] = (int?)run["idHOAM"] ?? 0, ["numeroOF"] = of["numero"]?.DeepClone(), ["nombreCliente"] = of["cliente"]?.DeepClone(),
                ["nombrePieza"] = of["pieza"]?.DeepClone(), ["nombreParte"] = of["parte"]?.DeepClone(), ["idParte"] = of["idParte"]?.DeepClone(),
                ["nombreOperacion"] = operacion["nombre"]?.DeepClone(), ["secuencia"] = operacion["secuencia"]?.DeepClone(),
                ["nombrePrograma"] = operacion["nombre"]?.DeepClone(), ["cantidadTotal"] = operacion["cantidad"].ToString(),
                ["refOFPrimeraLinea"] = of["numero"] + " - " + of["cliente"], ["refOFSegundaLinea"] = of["pieza"] + " - " + operacion["secuencia"] + " " + operacion["nombre"],
                ["nSerie"] = nSerie, ["numSerie"] = nSerie, ["colada"] = colada, ["lote"] = lote, ["numeroSerieCliente"] = (string)serie?["numeroSerieCliente"] ?? "",
                ["idOFs_Partes_NumerosDeSerie"] = (int?)serie?["id"] ?? 0, ["nSerie_visible"] = nSerie != "", ["colada_visible"] = colada != "", ["lote_visible"] = lote != "",
                ["solicitar_N_Serie"] = Bool(operacion["solicitar_N_Serie"]), ["solicitar_Colada"] = Bool(operacion["solicitar_Colada"]), ["solicitar_Lote"] = Bool(operacion["solicitar_Lote"]),
                ["enMaquina"] = run["fin"] == null, ["enEspera"] = run["fin"] != null, ["esOperacionActual"] = run == plant.OperacionActual((int)run["idMaquina"]),
                ["anteriormenteTerminado"] = Bool(run["terminado"]), ["estado"] = run["fin"] == null ? 1 : 2,
            };
        }

        // A run of a multiple assignment as the time split reads it (DistribucionTiemposModel).
        public static JsonObject Distribucion(this JsonObject plant, JsonObject run)
        {
            var fila = plant.Fila(run);
            var operacion = plant.Por("operaciones", (int)run["idOperacion"]);
            return new JsonObject { ["idMaquina"] = run["idMaquina"]?.DeepClone(), ["idOperario"] = run["numOperario"]?.DeepClone(), ["idOperacion"] = run["idOperacion"]?.DeepClone(),
                ["idHistorico_operaciones"] = run["id"]?.DeepClone(), ["idHOAM"] = (int?)run["idHOAM"] ?? (int)run["id"], ["numeroOF"] = fila["numeroOF"]?.DeepClone(),
                ["nombreCliente"] = fila["nombreCliente"]?.DeepClone(), ["nombrePieza"] = fila["nombrePieza"]?.DeepClone(), ["nombreOperacion"] = fila["nombreOperacion"]?.DeepClone(),
                ["nSerie"] = fila["nSerie"]?.DeepClone(), ["colada"] = fila["colada"]?.DeepClone(), ["lote"] = fila["lote"]?.DeepClone(),
                ["porcentaje"] = (double?)run["porcentaje"] ?? 100, ["cantidadTotal"] = operacion["cantidad"]?.DeepClone(),
                ["tiempoEstimado"] = (int)operacion["tiempoEstimado"] * (int)operacion["cantidad"], ["terminado"] = Bool(run["terminado"]) };
        }

        // The operations that ran on a machine and were stopped before they were finished: the machine's pending ones.
        public static IEnumerable<JsonObject> Pendientes(this JsonObject plant, int idMaquina) => plant.Lista("historicoOperaciones")
            .Where(h => (int)h["idMaquina"] == idMaquina && Bool(h["parado"]) && !Bool(h["terminado"]) && !Bool(plant.Por("operaciones", (int)h["idOperacion"])["terminada"])
                && !plant.Runs((int)h["idOperacion"]).Any(o => (int)o["id"] > (int)h["id"]));

        // Ends the state the machine is in and starts another one, on the run given (0: no operation).
        public static void CambiarEstado(this JsonObject plant, int idMaquina, int tipo, int idHistoricoOperaciones)
        {
            string ahora = Plant.Date(DateTime.Now);
            foreach (var abierto in plant.Lista("historicoProcesos").Where(h => (int)h["idMaquina"] == idMaquina && h["fin"] == null)) abierto["fin"] = ahora;
            var procesos = plant["historicoProcesos"].AsArray();
            procesos.Add(new JsonObject { ["id"] = Plant.NextId(procesos), ["idMaquina"] = idMaquina, ["idHistoricoOperaciones"] = idHistoricoOperaciones,
                ["idProcesos_Tipo"] = tipo, ["inicio"] = ahora, ["fin"] = null, ["justificado"] = tipo != 2 });
        }

        // Adds the pieces made, scrapped and set apart to a run; stopping or finishing it closes it, and finishing ends the
        // operation once it has made its quantity (a serial number's run: that piece). The machine goes on without it.
        public static void Imputar(this JsonObject plant, JsonObject run, int terminadas, int achatarradas, int apartadas, bool terminar, bool parar)
        {
            if (run == null) return;
            run["hechas"] = ((int?)run["hechas"] ?? 0) + terminadas;
            run["achatarradas"] = ((int?)run["achatarradas"] ?? 0) + achatarradas;
            run["apartadas"] = ((int?)run["apartadas"] ?? 0) + apartadas;
            if (!terminar && !parar) return;
            bool abierto = run["fin"] == null;
            run["fin"] ??= Plant.Date(DateTime.Now);
            run[terminar ? "terminado" : "parado"] = true;
            var operacion = plant.Por("operaciones", (int)run["idOperacion"]);
            if (terminar && (string.IsNullOrEmpty((string)run["nSerie"]) || plant.Hechas((int)operacion["id"]) >= (int)operacion["cantidad"]))
                operacion["terminada"] = true;
            var proceso = plant.ProcesoActual((int)run["idMaquina"]);
            if (abierto && proceso != null && (int)proceso["idHistoricoOperaciones"] == (int)run["id"])
                plant.CambiarEstado((int)run["idMaquina"], (int)proceso["idProcesos_Tipo"], (int?)plant.OperacionActual((int)run["idMaquina"])?["id"] ?? 0);
        }

        // Starts a run of the operation on the machine, in the state given (1 execution, 3 preparation); the runs open on it
        // are stopped, unless this one joins them (a multiple assignment's next operation).
        public static JsonObject Asignar(this JsonObject plant, int idMaquina, int idOperacion, int numOperario, int tipo, string nSerie, string colada, string lote, bool junto = false)
        {
            if (!junto)
                foreach (var abierto in plant.Lista("historicoOperaciones").Where(h => (int)h["idMaquina"] == idMaquina && h["fin"] == null).ToList())
                    plant.Imputar(abierto, 0, 0, 0, false, true);
            var runs = plant["historicoOperaciones"].AsArray();
            var run = new JsonObject { ["id"] = Plant.NextId(runs), ["idMaquina"] = idMaquina, ["idOperacion"] = idOperacion, ["numOperario"] = numOperario,
                ["inicio"] = Plant.Date(DateTime.Now), ["fin"] = null, ["hechas"] = 0, ["achatarradas"] = 0, ["nSerie"] = nSerie ?? "", ["colada"] = colada ?? "", ["lote"] = lote ?? "" };
            runs.Add(run);
            if (!junto) plant.CambiarEstado(idMaquina, tipo == 3 ? 3 : 1, (int)run["id"]);
            return run;
        }
    }
}
