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
            // A4 planning and operations
            // A5 losses and stops
            // A6 quality
            app.MapPost("/Hmi/cargarPiezasSinValidarXamarin", (JsonObject r) => Json(plant.Read(p => Calidad.PiezasSinValidar(p, r))));
            app.MapPost("/Hmi/cargarPiezasSinValidarResumenXamarin", (JsonObject r) => Json(plant.Read(p => Calidad.PiezasSinValidarResumen(p, r))));
            app.MapPost("/Hmi/validarCalidad", (JsonObject r) => Calidad.Escribir(plant, p => Calidad.ValidarPiezas(p, r)));
            app.MapPost("/Hmi/validarCalidadResumen", (JsonObject r) => Calidad.Escribir(plant, p => Calidad.ValidarPiezas(p, r)));
            app.MapPost("/Hmi/validarCalidadResumenSinLinea", (JsonObject r) => Calidad.Escribir(plant, p => Calidad.ValidarPiezas(p, r)));
            // A7 consumables and tools
            // A8 documents, manuals, maintenance, notes, incidents, alarms, programs
        }
    }
}
