// The plant server's replacement: Maquinas/*.
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using static FendaFen.Server.PlantServer;

namespace FendaFen.Server
{
    public static class Maquinas
    {
        public static void Map(WebApplication app, Plant plant)
        {
            // A1 start, session and settings
            // A2 machines
            // The machine page's data: the machine as the machines screen reads it, and the values of its axes.
            app.MapPost("/Maquinas/GetDatosMaquinasXamarin_ById", (JsonObject body) => Json(plant.Read(p =>
                p.Maquina(int.Parse((string)body["idMaquina"])) == null ? null : new JsonObject { ["data"] = new JsonArray(p.DatosMaquina(int.Parse((string)body["idMaquina"]))) })));
            app.MapPost("/Maquinas/GetDatosEjesMaquina", (JsonObject body) => Json(plant.Read(p =>
                new JsonObject { ["data"] = new JsonArray(p["ejesMaquinas"].AsArray().Where(e => (int)e["idMaquina"] == int.Parse((string)body["idMaquina"])).Select(e => e.DeepClone()).ToArray()) })));
            // A3 HMI and installations
            // A4 planning and operations
            // A5 losses and stops
            // A6 quality
            // A7 consumables and tools
            // A8 documents, manuals, maintenance, notes, incidents, alarms, programs
        }
    }
}
