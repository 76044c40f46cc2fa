// The plant server's replacement: XamarinGestionOperaciones/*.
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using static FendaFen.Server.PlantServer;

namespace FendaFen.Server
{
    public static class XamarinGestionOperaciones
    {
        // An operation as the app's Operaciones reads it.
        static JsonObject Operacion(JsonObject p, JsonObject o)
        {
            var of = p.OF(o);
            return new JsonObject { ["idOperacion"] = o["id"]?.DeepClone(), ["numeroOF"] = of["numero"]?.DeepClone(), ["nombreCliente"] = of["cliente"]?.DeepClone(),
                ["nombrePieza"] = of["pieza"]?.DeepClone(), ["nombreParte"] = of["parte"]?.DeepClone(), ["nombreOperacion"] = o["secuencia"] + " - " + o["nombre"],
                ["idParte"] = of["idParte"]?.DeepClone(), ["idRuta"] = of["id"]?.DeepClone() };
        }

        public static void Map(WebApplication app, Plant plant)
        {
            // Machines: the scrapped piece is recorded with its loss and observation.
            app.MapPost("/XamarinGestionOperaciones/Achatarrar_BaseNueva", (JsonObject body) =>
            {
                plant.Write(p =>
                {
                    var lista = (JsonArray)(p["achatarramientos"] ??= new JsonArray());
                    lista.Add(new JsonObject
                    {
                        ["id"] = Plant.NextId(lista), ["idHistoricoOperaciones"] = body["idHistoricoOperaciones"]?.DeepClone(), ["idMaquina"] = body["idMaquina"]?.DeepClone(),
                        ["idOperacion"] = body["idOperacion"]?.DeepClone(), ["idPerdida"] = body["idPerdida"]?.DeepClone(), ["observacion"] = body["observacion"]?.DeepClone(),
                        ["fecha"] = Plant.Date(System.DateTime.Now),
                    });
                });
                return Results.Ok(1);
            });
            // Planning and operations
            // The operations open on the machines asked for (ids separated by commas) that the operator runs.
            app.MapPost("/XamarinGestionOperaciones/TieneOperacionesAbiertas", (JsonObject body) => Json(plant.Read(p =>
            {
                var maquinas = HistoricoMaquinasDatos.Ids((string)body["idsMaquina"]);
                return new JsonArray(p.Lista("historicoOperaciones").Where(h => h["fin"] == null && maquinas.Contains((int)h["idMaquina"])
                    && (int)h["numOperario"] == OperacionesData.Int(body["numOperario"])).Select(h => (JsonNode)p.Fila(h)).ToArray());
            })));
            // The operations of a work order up to the one of that order (sequence).
            app.MapGet("/XamarinGestionOperaciones/Get_Operaciones_Anterior/{numeroOF}/{orden:int}", (string numeroOF, int orden) => Json(plant.Read(p =>
                new JsonArray(p.Lista("operaciones").Where(o => (string)p.OF(o)["numero"] == numeroOF && int.Parse((string)o["secuencia"]) <= orden)
                    .Select(o => (JsonNode)Operacion(p, o)).ToArray()))));
            app.MapGet("/XamarinGestionOperaciones/Get_Operacion_By_Id/{idOperacion:int}", (int idOperacion) => Json(plant.Read(p =>
                p.Por("operaciones", idOperacion) is JsonObject o ? new JsonArray(Operacion(p, o)) : new JsonArray())));
            // The operation before this one in its work order, as a machine runs it, while it is not finished (none: finished).
            app.MapGet("/XamarinGestionOperaciones/Get_operacion_anterior/{idMaquina:int}/{idOperacion:int}", (int idMaquina, int idOperacion) => Json(plant.Read(p =>
            {
                var anterior = p.Por("operaciones", idOperacion) is JsonObject o ? p.Anterior(o) : null;
                if (anterior == null || OperacionesData.Bool(anterior["terminada"])) return new JsonArray();
                var of = p.OF(anterior);
                return new JsonArray(new JsonObject { ["idOperacion"] = anterior["id"]?.DeepClone(), ["_OF"] = of["numero"]?.DeepClone(), ["Operacion"] = anterior["nombre"]?.DeepClone(),
                    ["secuencia"] = anterior["secuencia"]?.DeepClone(), ["idMaquina"] = anterior["idMaquina"]?.DeepClone(), ["hechas"] = p.Hechas((int)anterior["id"]),
                    ["cantidad"] = anterior["cantidad"]?.DeepClone(), ["terminadoAnterior"] = false });
            })));
            app.MapGet("/XamarinGestionOperaciones/Get_operaciones_activas/{idMaquina:int}", (int idMaquina) => Json(plant.Read(p =>
                new JsonArray(p.Lista("historicoOperaciones").Where(h => h["fin"] == null && (int)h["idMaquina"] == idMaquina).Select(h => (JsonNode)p.Fila(h)).ToArray()))));
            app.MapGet("/XamarinGestionOperaciones/Get_operaciones_pendientes/{idMaquina:int}", (int idMaquina) => Json(plant.Read(p =>
                new JsonArray(p.Pendientes(idMaquina).Select(h => (JsonNode)p.Fila(h)).ToArray()))));
            // The machine's last state with the operation it ran (preparation to go on with on the next shift: continuar).
            app.MapGet("/XamarinGestionOperaciones/Get_Ultima_OperacionManual_ByIdMaquina/{idMaquina:int}", (int idMaquina) => Json(plant.Read(p =>
            {
                var proceso = p.Lista("historicoProcesos").LastOrDefault(h => (int)h["idMaquina"] == idMaquina && (int)h["idHistoricoOperaciones"] > 0);
                var run = proceso == null ? null : p.Por("historicoOperaciones", (int)proceso["idHistoricoOperaciones"]);
                if (run == null) return new JsonArray();
                var fila = p.Fila(run);
                return new JsonArray(new JsonObject { ["idOperacionManual"] = proceso["id"]?.DeepClone(), ["idProcesos_Tipo"] = proceso["idProcesos_Tipo"]?.DeepClone(),
                    ["continuar"] = proceso["fin"] != null && OperacionesData.Bool(proceso["continuar"]), ["idOperacion"] = run["idOperacion"]?.DeepClone(),
                    ["secuencia"] = fila["secuencia"]?.DeepClone(), ["nombreOperacion"] = fila["nombreOperacion"]?.DeepClone(), ["idMaquina"] = idMaquina,
                    ["idHistoricoOperaciones"] = run["id"]?.DeepClone(), ["fechaIni"] = proceso["inicio"]?.DeepClone(), ["puestoOffline"] = p.Maquina(idMaquina)["puestoOffline"]?.DeepClone(),
                    ["idProceso"] = proceso["id"]?.DeepClone(), ["numeroSerieHP"] = run["nSerie"]?.DeepClone(), ["coladaHP"] = run["colada"]?.DeepClone(),
                    ["loteHP"] = run["lote"]?.DeepClone(), ["nombrePrograma"] = fila["nombreOperacion"]?.DeepClone() });
            })));
            // The pieces a run has made and the operator has not confirmed.
            app.MapGet("/XamarinGestionOperaciones/Get_PiezasSugeridas/{idMaquina:int}/{idOperacion:int}/{idHistorico:int}/{endiferido:int}", (int idMaquina, int idOperacion, int idHistorico) =>
                Json(plant.Read(p => JsonValue.Create(p.Por("historicoOperaciones", idHistorico) is JsonObject run ? p.Sugeridas(run) : 0))));
            // The work order's operations before that order (sequence) are finished.
            app.MapGet("/XamarinGestionOperaciones/TerminarOperacionesAnteriores/{idRuta:int}/{orden:int}", (int idRuta, int orden) =>
            {
                int terminadas = 0;
                plant.Write(p =>
                {
                    foreach (var o in p.Lista("operaciones").Where(o => (int)o["idOF"] == idRuta && int.Parse((string)o["secuencia"]) < orden && !OperacionesData.Bool(o["terminada"])))
                    {
                        o["terminada"] = true;
                        terminadas++;
                    }
                });
                return Json(JsonValue.Create(terminadas));
            });
            // Each run sent gets its pieces, and ends (terminado) or stops (parado) unless only quantities are imputed.
            app.MapPost("/XamarinGestionOperaciones/Update_CantidadesYEstadoOperacion", (JsonObject body) =>
            {
                plant.Write(p =>
                {
                    foreach (var dato in body["data"]?.AsArray().OfType<JsonObject>() ?? Enumerable.Empty<JsonObject>())
                    {
                        // A multiple assignment's run got its pieces with the time split (Update_CantidadesDistribucionPreparacion).
                        int pieza(string campo) => OperacionesData.Int(dato["idHOAM"]) > 0 ? 0 : OperacionesData.Int(dato[campo]);
                        p.Imputar(p.Por("historicoOperaciones", OperacionesData.Int(dato["idHistorico_operaciones"])), pieza("piezasTerminadas"), pieza("piezasAchatarradas"), pieza("piezasApartadas"),
                            !OperacionesData.Bool(body["soloImputarCantidades"]) && OperacionesData.Bool(dato["terminado"]),
                            !OperacionesData.Bool(body["soloImputarCantidades"]) && OperacionesData.Bool(dato["parado"]));
                    }
                });
                return Json(new JsonObject { ["data"] = body["data"]?.AsArray().Count ?? 0 });
            });
            // The operations that run on the machine now, with their share of its time (a multiple assignment).
            app.MapGet("/XamarinGestionOperaciones/Get_Operaciones_Multiples_Actuales/{idMaquina:int}", (int idMaquina) => Json(plant.Read(p =>
                new JsonArray(p.Lista("historicoOperaciones").Where(h => h["fin"] == null && (int)h["idMaquina"] == idMaquina).Select(h => (JsonNode)p.Distribucion(h)).ToArray()))));
            app.MapGet("/XamarinGestionOperaciones/Get_DistribucionPreparacion/{idMaquina:int}", (int idMaquina) => Json(plant.Read(p =>
            {
                var actual = p.OperacionActual(idMaquina);
                int grupo = (int?)actual?["idOperacionManual"] ?? -1;
                return new JsonArray(p.Lista("historicoOperaciones").Where(h => h["fin"] == null && (int)h["idMaquina"] == idMaquina && (h == actual || grupo > 0 && (int?)h["idOperacionManual"] == grupo))
                    .Select(h => (JsonNode)p.Distribucion(h)).ToArray());
            })));
            // The pieces of each operation of the time split (idHOAM: its run), and its end (terminado, or the piece's).
            app.MapPost("/XamarinGestionOperaciones/Update_CantidadesDistribucionPreparacion", (JsonArray filas) =>
            {
                int imputadas = 0;
                plant.Write(p =>
                {
                    foreach (var fila in filas.OfType<JsonObject>())
                        if (p.Por("historicoOperaciones", OperacionesData.Int(fila["idHOAM"])) is JsonObject run)
                        {
                            bool terminar = OperacionesData.Bool(fila["terminado"]) || OperacionesData.Bool(fila["piezaTerminada"]);
                            p.Imputar(run, OperacionesData.Int(fila["cantidadTerminada"]), OperacionesData.Int(fila["cantidadAchatarrada"]), OperacionesData.Int(fila["cantidadApartada"]), terminar, false);
                            imputadas++;
                        }
                });
                return Json(JsonValue.Create(imputadas));
            });
            // Before a new preparation, the operations of the machine's multiple assignment get the pieces they made.
            app.MapGet("/XamarinGestionOperaciones/Update_CantidadesDistribucion_By_idOperacionManual/{idOperacionManual:int}", (int idOperacionManual) =>
            {
                plant.Write(p =>
                {
                    foreach (var run in p.Lista("historicoOperaciones").Where(h => h["fin"] == null && (int?)h["idOperacionManual"] == idOperacionManual).ToList())
                        p.Imputar(run, p.Sugeridas(run), 0, 0, false, false);
                });
                return Json(JsonValue.Create(idOperacionManual));
            });
            // The next shift does not go on with the preparation the machine was left in.
            app.MapGet("/XamarinGestionOperaciones/UpdateContinuarConPreparacion/{idMaquina:int}", (int idMaquina) =>
            {
                plant.Write(p => { foreach (var h in p.Lista("historicoProcesos").Where(h => (int)h["idMaquina"] == idMaquina)) h.Remove("continuar"); });
                return Json(new JsonObject { ["data"] = idMaquina });
            });
        }
    }
}
