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
        public static void Map(WebApplication app, Plant plant)
        {
            // A1 start, session and settings
            // The operations running on the machine (activas) and those of its queue not started nor finished (pendientes).
            app.MapGet("/XamarinGestionOperaciones/Get_operaciones_activas/{idMaquina:int}", (int idMaquina) => Json(plant.Read(p => Operaciones(p, idMaquina, true))));
            app.MapGet("/XamarinGestionOperaciones/Get_operaciones_pendientes/{idMaquina:int}", (int idMaquina) => Json(plant.Read(p => Operaciones(p, idMaquina, false))));
            // The operations that the operator has running on these machines (idsMaquina "1,3"), with their process now.
            app.MapPost("/XamarinGestionOperaciones/TieneOperacionesAbiertas", (JsonObject body) => Json(plant.Read(p => new JsonArray(p["historicoOperaciones"].AsArray().OfType<JsonObject>()
                .Where(h => h["fin"] == null && (int)h["numOperario"] == (int)body["numOperario"] && HistoricoMaquinasDatos.Ids((string)body["idsMaquina"]).Contains((int)h["idMaquina"]))
                .Select(h =>
                {
                    var datos = p.DatosMaquina((int)h["idMaquina"]);
                    return (JsonNode)new JsonObject
                    {
                        ["idMaquina"] = h["idMaquina"]?.DeepClone(), ["nombreMaquina"] = datos["nombre"]?.DeepClone(), ["idOperacion"] = h["idOperacion"]?.DeepClone(),
                        ["idHP"] = datos["idProceso"]?.DeepClone(), ["idHO"] = h["id"]?.DeepClone(), ["idProcesosTipo"] = datos["idProcesos_Tipo"]?.DeepClone(),
                        ["numeroOF"] = datos["_OF"]?.DeepClone(), ["numSerie"] = h["nSerie"]?.DeepClone(), ["nombrePieza"] = datos["Pieza"]?.DeepClone(), ["nombreOperacion"] = datos["Operacion"]?.DeepClone(),
                    };
                }).ToArray()))));
            // A2 machines
            // A3 HMI and installations
            // A4 planning and operations
            // A5 losses and stops
            // A6 quality
            // A7 consumables and tools
            // A8 documents, manuals, maintenance, notes, incidents, alarms, programs
        }

        // A machine's operations as AsignacionMultiple reads them: running now, or still to start.
        static JsonArray Operaciones(JsonObject p, int idMaquina, bool activas)
        {
            var historicos = p["historicoOperaciones"].AsArray().OfType<JsonObject>().ToList();
            JsonObject Abierto(JsonObject o) => historicos.LastOrDefault(h => (int)h["idOperacion"] == (int)o["id"] && h["fin"] == null);
            return new JsonArray(p["operaciones"].AsArray().OfType<JsonObject>()
                .Where(o => (int)o["idMaquina"] == idMaquina && !(bool)o["terminada"])
                .Where(o => activas ? Abierto(o) != null : !historicos.Any(h => (int)h["idOperacion"] == (int)o["id"])).Select(o =>
            {
                var historico = Abierto(o);
                var of = p["ofs"].AsArray().OfType<JsonObject>().First(f => (int)f["id"] == (int)o["idOF"]);
                return (JsonNode)new JsonObject
                {
                    ["id"] = o["id"]?.DeepClone(), ["idMaquina"] = idMaquina, ["idOperacion"] = o["id"]?.DeepClone(), ["idHistorico_operaciones"] = (int?)historico?["id"] ?? 0,
                    ["numeroOF"] = of["numero"]?.DeepClone(), ["nombreCliente"] = of["cliente"]?.DeepClone(), ["nombrePieza"] = of["pieza"]?.DeepClone(),
                    ["nombreParte"] = of["parte"]?.DeepClone(), ["nombreOperacion"] = o["nombre"]?.DeepClone(), ["secuencia"] = o["secuencia"]?.DeepClone(),
                    ["cantidadTotal"] = ((int)o["cantidad"]).ToString(), ["piezasConfirmadas"] = (int?)historico?["hechas"] ?? 0, ["esOperacionActual"] = historico != null,
                };
            }).ToArray());
        }
    }
}
