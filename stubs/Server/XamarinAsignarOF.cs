// The plant server's replacement: XamarinAsignarOF/* (the serial numbers, heats and lots of the parts' pieces).
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using static FendaFen.Server.PlantServer;

namespace FendaFen.Server
{
    public static class XamarinAsignarOF
    {
        public static void Map(WebApplication app, Plant plant)
        {
            app.MapGet("/XamarinAsignarOF/Get_NSeries", () => Json(plant.Read(p => new JsonArray(p.Lista("numerosSerie").Select(n => (JsonNode)Serie(n)).ToArray()))));
            // The pieces of the part, with their state for the operation (1 to make, 2 the operation before has not finished it,
            // 3 made) and its last run of the operation and of the one before.
            app.MapGet("/XamarinAsignarOF/Get_NSeries_By_IdParte/{idParte:int}/{idOperacion:int}", (int idParte, int idOperacion) => Json(plant.Read(p =>
            {
                var operacion = p.Por("operaciones", idOperacion);
                var anterior = operacion == null ? null : p.Anterior(operacion);
                return new JsonArray(p.Lista("numerosSerie").Where(n => (int)n["idParte"] == idParte).Select(n =>
                {
                    var serie = Serie(n);
                    serie["idEstado"] = p.Estado(n, idOperacion);
                    serie["idHistorico_operacionesActual"] = (int?)p.Runs(idOperacion).LastOrDefault(h => (string)h["nSerie"] == (string)n["numeroSerie"])?["id"] ?? 0;
                    serie["idHistorico_operacionesAnterior"] = anterior == null ? 0 : (int?)p.Runs((int)anterior["id"]).LastOrDefault(h => (string)h["nSerie"] == (string)n["numeroSerie"])?["id"] ?? 0;
                    return (JsonNode)serie;
                }).ToArray());
            })));
            // The part's other pieces that its last operation has not finished yet.
            app.MapPost("/XamarinAsignarOF/Get_NSeries_NoAcabadas", (JsonObject body) => Json(plant.Read(p =>
            {
                int idParte = OperacionesData.Int(body["idParte"]);
                var ultima = p.Lista("operaciones").Where(o => (int)p.OF(o)["idParte"] == idParte).OrderBy(o => int.Parse((string)o["secuencia"])).LastOrDefault();
                return new JsonArray(p.Lista("numerosSerie").Where(n => (int)n["idParte"] == idParte && (int)n["id"] != OperacionesData.Int(body["id"])
                    && (ultima == null || p.Estado(n, (int)ultima["id"]) != 3)).Select(n => (JsonNode)Serie(n)).ToArray());
            })));
            app.MapPost("/XamarinAsignarOF/Insert_OFs_Partes_NumerosDeSerie", (JsonObject body) =>
            {
                plant.Write(p =>
                {
                    var series = (JsonArray)(p["numerosSerie"] ??= new JsonArray());
                    series.Add(new JsonObject { ["id"] = Plant.NextId(series), ["idParte"] = OperacionesData.Int(body["idParte"]), ["numeroSerie"] = (string)body["numeroSerie"] ?? "",
                        ["numeroSerieCliente"] = (string)body["numeroSerieCliente"] ?? "", ["colada"] = (string)body["colada"] ?? "", ["lote"] = (string)body["lote"] ?? "" });
                });
                return Json(new JsonObject { ["data"] = 1 });
            });
            app.MapPost("/XamarinAsignarOF/Update_OFs_Partes_NumerosDeSerie", (JsonObject body) =>
            {
                bool hecho = false;
                plant.Write(p =>
                {
                    if (p.Por("numerosSerie", OperacionesData.Int(body["id"])) is not JsonObject serie) return;
                    foreach (var campo in new[] { "numeroSerie", "colada", "lote" }) serie[campo] = (string)body[campo] ?? "";
                    hecho = true;
                });
                return hecho ? Json(new JsonObject { ["data"] = 1 }) : Microsoft.AspNetCore.Http.Results.NotFound();
            });
        }

        static JsonObject Serie(JsonObject n) => new JsonObject { ["id"] = n["id"]?.DeepClone(), ["idParte"] = n["idParte"]?.DeepClone(),
            ["numeroSerie"] = n["numeroSerie"]?.DeepClone(), ["numeroSerieCliente"] = n["numeroSerieCliente"]?.DeepClone(), ["colada"] = n["colada"]?.DeepClone(),
            ["lote"] = n["lote"]?.DeepClone(), ["nombre"] = n["numeroSerie"]?.DeepClone(), ["idEstado"] = 1 };
    }
}
