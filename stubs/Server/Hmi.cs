// The plant server's replacement: Hmi/*.
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using static FendaFen.Server.PlantServer;

namespace FendaFen.Server
{
    public static class Hmi
    {
        public static void Map(WebApplication app, Plant plant)
        {
            // A1 start, session and settings
            // A2 machines
            // A3 HMI and installations
            app.MapPost("/Hmi/Get_DatosTiempoReal_ejes_det", (JsonObject body) => Json(plant.Read(p => CentroMecanizado.Ejes(p, (int)body["IdMaquina"]))));
            app.MapGet("/Hmi/CargaTiempoRealImpresora_byId_Xam/{id:int}", (int id) => Json(plant.Read(p => new JsonObject { ["data"] = new JsonArray(CentroMecanizado.Ejecucion(p, id)) })));
            app.MapGet("/Hmi/CargaTiempoRealInyectora_byId_Xam/{id:int}", (int id) => Json(plant.Read(p => new JsonObject { ["ejecuciones"] = new JsonArray(CentroMecanizado.Ejecucion(p, id)) })));
            app.MapGet("/Hmi/CargaTiempoRealHorno_byId_Xam/{id:int}", (int id) => Json(plant.Read(p => new JsonObject { ["ejecuciones"] = new JsonArray(CentroMecanizado.Ejecucion(p, id)) })));
            // A4 planning and operations
            // A5 losses and stops
            // A6 quality
            // A7 consumables and tools
            // A8 documents, manuals, maintenance, notes, incidents, alarms, programs
        }
    }
}
