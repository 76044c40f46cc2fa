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
            // A2 machines
            // A2 machines: the scrapped piece is recorded with its loss and observation.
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
            // A3 HMI and installations
            // A4 planning and operations
            // A5 losses and stops
            // A6 quality
            // A7 consumables and tools
            // A8 documents, manuals, maintenance, notes, incidents, alarms, programs
        }
    }
}
