// The plant server's replacement: Perdidas/*.
using System;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using static FendaFen.Server.PlantServer;

namespace FendaFen.Server
{
    public static class Perdidas
    {
        public static JsonObject Planificadas(JsonObject p, JsonObject body, bool corto)
        {
            int idMaquina = OperacionesData.Int(body["idMaquina"]);
            string texto = ((string)body["textoBusqueda"] ?? "").ToLowerInvariant();
            bool Puede(JsonObject o) => (int)o["idMaquina"] == idMaquina || (o["maquinasCompatibles"]?.AsArray().Any(m => (int)m == idMaquina) ?? false);
            var lista = p.Lista("operaciones").Where(o => corto ? (int)o["idMaquina"] == idMaquina || OperacionesData.Bool(body["ensennarCompatibles"]) && Puede(o)
                    : !OperacionesData.Bool(body["soloMaqCompatibles"]) || Puede(o))
                .Where(o => OperacionesData.Bool(body["mostrarFinalizadas"]) || !OperacionesData.Bool(o["terminada"]))
                .Select(o => p.Planificada(o))
                .Where(f => texto == "" || new[] { "refOF", "cliente", "nombrePieza", "nombreParte", "nombrePrograma" }.Any(k => ((string)f[k] ?? "").ToLowerInvariant().Contains(texto)));
            return new JsonObject { ["data"] = new JsonArray(lista.ToArray()) };
        }

        // The run that a request names (idHistoricoOperaciones, the process's, else the machine's open one) gets its pieces and
        // ends or stops.
        public static IResult Imputar(Plant plant, JsonObject body, bool terminar)
        {
            int id = 0;
            plant.Write(p =>
            {
                var run = p.Por("historicoOperaciones", OperacionesData.Int(body["idHistoricoOperaciones"]))
                    ?? p.Por("historicoOperaciones", OperacionesData.Int(p.Por("historicoProcesos", OperacionesData.Int(body["idHistoricoProcesos"]))?["idHistoricoOperaciones"]))
                    ?? p.OperacionActual(OperacionesData.Int(body["idMaquina"]));
                id = (int?)run?["id"] ?? 0;
                p.Imputar(run, OperacionesData.Int(body["piezasTerminadas"]), OperacionesData.Int(body["piezasAchatarradas"]), OperacionesData.Int(body["piezasApartadas"]), terminar, !terminar);
            });
            return id == 0 ? Results.NotFound() : Json(JsonValue.Create(id));
        }

        public static IResult Asignar(Plant plant, JsonObject body)
        {
            JsonObject run = null;
            plant.Write(p =>
            {
                int idMaquina = OperacionesData.Int(body["idMaquina"]), idOperacion = OperacionesData.Int(body["idOperacion"]);
                var operacion = p.Por("operaciones", idOperacion);
                if (operacion == null || p.Maquina(idMaquina) == null) return;
                bool previaFinalizada = OperacionesData.Bool(body["operacionPreviaFinalizada"]);
                if (previaFinalizada || OperacionesData.Bool(body["operacionPreviaParada"]))
                    p.Imputar(p.Por("historicoOperaciones", OperacionesData.Int(body["idHistorico_Operaciones_Anterior"])), OperacionesData.Int(body["piezasTerminadas_Anterior"]),
                        OperacionesData.Int(body["piezasAchatarradas_Anterior"]), OperacionesData.Int(body["piezasApartadas_Anterior"]), previaFinalizada, !previaFinalizada);
                // A piece named by its heat and lot only: the part's serial number with them that this operation has not finished.
                string nSerie = (string)body["nserie"], colada = (string)body["colada"], lote = (string)body["lote"];
                if (string.IsNullOrEmpty(nSerie) && !string.IsNullOrEmpty(colada))
                    nSerie = (string)p.Lista("numerosSerie").FirstOrDefault(n => (int)n["idParte"] == (int)p.OF(operacion)["idParte"] && (string)n["colada"] == colada
                        && (string)n["lote"] == (lote ?? "") && !p.Runs(idOperacion).Any(h => (string)h["nSerie"] == (string)n["numeroSerie"] && OperacionesData.Bool(h["terminado"])))?["numeroSerie"];
                run = p.Asignar(idMaquina, idOperacion, OperacionesData.Int(body["numoperario"]), OperacionesData.Int(body["idProcesoTipo"]), nSerie, colada, lote);
                // A multiple assignment: every operation of the list runs on the machine at once, with its share of the time.
                var filas = body["asignacionMultiple"]?.AsArray().OfType<JsonObject>().Where(f => OperacionesData.Int(f["idOperacion"]) > 0).ToList();
                if (filas == null || filas.Count == 0) return;
                int idOperacionManual = p.Lista("historicoOperaciones").Max(h => (int?)h["idOperacionManual"] ?? 0) + 1;
                for (int i = 0; i < filas.Count; i++)
                {
                    var junto = i == 0 ? run : p.Asignar(idMaquina, OperacionesData.Int(filas[i]["idOperacion"]), OperacionesData.Int(body["numoperario"]), 1,
                        (string)filas[i]["nSerie"], (string)filas[i]["colada"], (string)filas[i]["lote"], true);
                    junto["idOperacionManual"] = idOperacionManual;
                    junto["idHOAM"] = junto["id"]?.DeepClone();
                    junto["porcentaje"] = double.TryParse((string)filas[i]["porcentajeString"], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double porcentaje) ? porcentaje : 100.0 / filas.Count;
                }
            });
            return run == null ? Results.NotFound() : Json(JsonValue.Create(((int)run["id"]).ToString()));
        }

        public static void Map(WebApplication app, Plant plant)
        {
            // Machines: the machine's processes of a day (d/M/yyyy) (marking one repeated: the losses' path below).
            app.MapPost("/Perdidas/getHistoricoProcesos", (JsonObject body) => Json(plant.Read(p =>
            {
                var dia = System.DateTime.ParseExact((string)body["fechaCal"], "d/M/yyyy", System.Globalization.CultureInfo.InvariantCulture);
                return new JsonObject { ["data"] = new JsonArray(p.List("historicoProcesos").Where(h => (int)h["idMaquina"] == (int)body["idMaquina"]
                    && System.DateTime.Parse((string)h["inicio"]).Date <= dia && (h["fin"] == null || System.DateTime.Parse((string)h["fin"]).Date >= dia)).Select(h =>
                {
                    var run = p.List("historicoOperaciones").FirstOrDefault(o => (int)o["id"] == (int)h["idHistoricoOperaciones"]);
                    var operacion = run == null ? null : p.List("operaciones").First(o => (int)o["id"] == (int)run["idOperacion"]);
                    var of = operacion == null ? null : p.List("ofs").First(o => (int)o["id"] == (int)operacion["idOF"]);
                    int tipo = (int)h["idProcesos_Tipo"];
                    return (JsonNode)new JsonObject
                    {
                        ["id"] = h["id"].ToString(), ["idTipoProceso"] = tipo, ["tipoproceso"] = PlantData.Estado(tipo), ["refOF"] = (string)of?["numero"] ?? "-",
                        ["numeroPlano"] = (string)of?["numeroPlano"] ?? "-", ["parte"] = (string)of?["parte"] ?? "-", ["descripcion"] = (string)operacion?["nombre"] ?? "-",
                        ["nombrePrograma"] = (string)p.Maquina((int)h["idMaquina"])["programa"] ?? "-", ["fechaini"] = h["inicio"]?.DeepClone(),
                        ["fechafin"] = h["fin"]?.DeepClone() ?? Plant.Date(System.DateTime.Now), ["tiempoEstimado"] = (int?)operacion?["tiempoEstimado"] ?? 0,
                        ["repetido"] = (bool?)h["repetido"] ?? false,
                    };
                }).ToArray()) };
            })));
            // Planning and operations
            // The work orders' operations for the machine: those planned on it (and those it can also make, ensennarCompatibles),
            // or every one of the plant (only those it can make: soloMaqCompatibles), by the text searched; finished ones if asked.
            app.MapPost("/Perdidas/cargarOFsAsignarOperacionesCorto", (JsonObject body) => Json(plant.Read(p => Planificadas(p, body, true))));
            app.MapPost("/Perdidas/cargarOFsAsignarOperacionesTodasBusqueda", (JsonObject body) => Json(plant.Read(p => Planificadas(p, body, false))));
            app.MapPost("/Perdidas/cargarOFsAsignarOperacionesTodas", (JsonObject body) => Json(plant.Read(p => Planificadas(p, body, false))));
            app.MapPost("/Perdidas/GetHechas", (JsonObject body) => Json(plant.Read(p => new JsonObject
            {
                ["data"] = p.Por("operaciones", OperacionesData.Int(body["idOperacion"])) is JsonObject o
                    ? new JsonArray(new JsonObject { ["hechos"] = p.Hechas((int)o["id"]), ["cantidad"] = o["cantidad"]?.DeepClone() }) : new JsonArray(),
            })));
            // Starts the operation on the machine (ending or stopping the one before with its pieces, if asked): the new run's id.
            app.MapPost("/Perdidas/asignar_OF_a_operacion", (JsonObject body) => Asignar(plant, body));
            // Ends (finalizar) or stops (parar) the machine's run with the pieces made, scrapped and set apart.
            app.MapPost("/Perdidas/finalizarAsignacion", (JsonObject body) => Imputar(plant, body, true));
            app.MapPost("/Perdidas/pararAsignacion", (JsonObject body) => Imputar(plant, body, false));
            // A piece of a run ends (finished or stopped) with its pieces.
            app.MapPost("/Perdidas/TerminarPieza", (JsonObject body) => Imputar(plant, body, OperacionesData.Bool(body["piezaTerminada"])));
            // The operator given runs the operations of the processes chosen (ids separated by ';').
            app.MapPost("/Perdidas/AsignarOperarioOperacion", (JsonObject body) =>
            {
                int numOperario = OperacionesData.Int(body["numoperario"]);
                plant.Write(p =>
                {
                    foreach (var id in ((string)body["idHistoricoProcesos"] ?? "").Split(';', System.StringSplitOptions.RemoveEmptyEntries).Select(int.Parse))
                        if (p.Por("historicoProcesos", id) is JsonObject proceso)
                        {
                            proceso["numOperario"] = numOperario;
                            if (p.Por("historicoOperaciones", (int)proceso["idHistoricoOperaciones"]) is JsonObject run) run["numOperario"] = numOperario;
                        }
                });
                return Json(new JsonObject { ["data"] = numOperario });
            });
            // Losses and stops
            // The loss types under a group (0: every parent) and under a parent (-1: every type); the request names
            // the one it hangs from "idMaquina".
            app.MapPost("/Perdidas/Get_GruposTiposObservacionesPorMaquina", (JsonObject body) => Json(plant.Read(p => Bonos.TiposDeMaquina(p, 0, (int)body["idMaquina"]))));
            app.MapPost("/Perdidas/Get_GruposPadresTiposObservacionesPorMaquina", (JsonObject body) =>
                Json(plant.Read(p => Bonos.Tipos(p, 1, t => (int)body["idMaquina"] == 0 || (int)t["idSuperior"] == (int)body["idMaquina"]))));
            app.MapPost("/Perdidas/Get_TiposObservacionesPorMaquina_v2", (JsonObject body) =>
                Json(plant.Read(p => Bonos.Tipos(p, 2, t => (int)body["idMaquina"] == -1 || (int)t["idSuperior"] == (int)body["idMaquina"]))));
            app.MapPost("/Perdidas/guardarObservaciones", (JsonObject body) =>
            {
                plant.Write(p => Bonos.Justificar(p, (string)body["Procesos"], int.Parse((string)body["idTipo"]), (string)body["observacion"]));
                return Results.Ok();
            });
            app.MapPost("/Perdidas/set_Repetido_historico_procesos", (JsonObject body) =>
            {
                var ids = ((string)body["idHistorico_Procesos"]).Split(';').Select(int.Parse).ToList();
                plant.Write(p => p.List("historicoProcesos").Where(h => ids.Contains((int)h["id"])).ToList().ForEach(h => h["repetido"] = true));
                return Results.Ok();
            });
            // A stop split in the stretches of its timeline, each justified with its loss ("-1": none); the last one
            // reaches the end of the stop when asked (justificarHastaFinProceso).
            app.MapPost("/Perdidas/justificarMultiPerdida", (JsonObject body) =>
            {
                var ids = ((string)body["idsHistoricoProceso"]).Split(',').Select(int.Parse).ToList();
                var tramos = body["timelinePerdidas"].AsArray().OfType<JsonObject>().OrderBy(t => DateTime.Parse((string)t["fechaInicio"])).ToList();
                bool hecho = false;
                plant.Write(p =>
                {
                    var lista = p["historicoProcesos"].AsArray();
                    var procesos = p.List("historicoProcesos").Where(h => ids.Contains((int)h["id"])).OrderBy(h => DateTime.Parse((string)h["inicio"])).ToList();
                    if (procesos.Count == 0 || tramos.Count == 0) return;
                    string finOriginal = (string)procesos.Last()["fin"];
                    foreach (var sobra in procesos.Skip(tramos.Count)) lista.Remove(sobra);
                    for (int i = 0; i < tramos.Count; i++)
                    {
                        var h = i < procesos.Count ? procesos[i] : (JsonObject)procesos[0].DeepClone();
                        if (i >= procesos.Count) { h["id"] = Plant.NextId(lista); lista.Add(h); }
                        bool ultimo = i == tramos.Count - 1;
                        h["inicio"] = Plant.Date(DateTime.Parse((string)tramos[i]["fechaInicio"]));
                        h["fin"] = ultimo && (bool?)body["justificarHastaFinProceso"] == true ? finOriginal : Plant.Date(DateTime.Parse((string)tramos[i]["fechaFin"]));
                        var observacion = tramos[i]["observacion"];
                        h["justificado"] = (string)observacion["id"] != "-1";
                        h["idObservacion"] = int.Parse((string)observacion["id"]);
                        h["observacion"] = (string)observacion["descripcion"] ?? "";
                    }
                    hecho = true;
                });
                return Json(JsonValue.Create(hecho));
            });
            // Quality
            app.MapPost("/Perdidas/GetCombo", () => Json(plant.Read(p => Calidad.Array(p.List("diccionarioPerdidas").SelectMany(g => g["perdidas"].AsArray().OfType<JsonObject>())
                .Select(x => new JsonObject { ["value"] = (int)x["id"], ["text"] = x["nombre"]?.DeepClone() })))));
        }
    }
}
