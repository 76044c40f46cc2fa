// The plant server's replacement: XamarinMenuHMI/* (the app's versions and the machine menu's forms).
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Builder;
using static FendaFen.Server.PlantServer;

namespace FendaFen.Server
{
    public static class XamarinMenuHMI
    {
        public static void Map(WebApplication app, Plant plant)
        {
            // A1 start, session and settings
            app.MapGet("/XamarinMenuHMI/Get_Actualizaciones/{platform}", (string platform) => Json(plant.Read(p => p["versiones"]?[platform])));
            // A2 machines
            // A2 machines: the machine menu's forms of the offline stations and machining centres.
            app.MapPost("/XamarinMenuHMI/AsignarEstado", (JsonObject body) => Maquinas.CambiarEstado(plant, body, null));
            app.MapPost("/XamarinMenuHMI/TerminarEstado", (JsonObject body) => Maquinas.CambiarEstado(plant, body, p => 2));
            app.MapPost("/XamarinMenuHMI/AchatarrarPieza", (JsonObject body) => Maquinas.Achatarrar(plant, body));
            app.MapPost("/XamarinMenuHMI/Add_imagen_operacion", (HttpRequest request) => XamarinApp.AddImagen(plant, request));
            app.MapGet("/XamarinMenuHMI/Get_ImagenesOperacion/{idHistoricoOperaciones:int}", (int idHistoricoOperaciones) => XamarinApp.Imagen(plant, idHistoricoOperaciones));
            app.MapGet("/XamarinMenuHMI/Eliminar_ImagenesOperacion/{idHistoricoOperaciones:int}", (int idHistoricoOperaciones) =>
                XamarinApp.EliminarImagenes(plant, i => (int)i["idHistoricoOperaciones"] == idHistoricoOperaciones));
            // The machine's parameters with their last value, and a new value of one (its id is the answer).
            app.MapPost("/XamarinMenuHMI/Get_maquinas_parametrosMaquinaById", (JsonObject body) => Json(plant.Read(p =>
                new JsonArray(p.List("parametrosMaquinas").Where(m => (int)m["idMaquina"] == int.Parse((string)body["idMaquina"])).Select(m =>
                {
                    var ultimo = p.List("hmiParametros").LastOrDefault(v => (int)v["idMaquinas_parametros"] == (int)m["id"]);
                    return (JsonNode)new JsonObject
                    {
                        ["id"] = (int?)ultimo?["id"] ?? 0, ["idMaquinas_parametros"] = m["id"]?.DeepClone(), ["nombre"] = m["nombre"]?.DeepClone(),
                        ["valor"] = (string)ultimo?["valor"] ?? "", ["valorAntiguo"] = (string)ultimo?["valor"] ?? "", ["idOperario"] = ultimo?["idOperario"]?.DeepClone() ?? 0,
                        ["fecha"] = ultimo?["fecha"]?.DeepClone() ?? Plant.Date(System.DateTime.Now), ["ultimaFecha"] = ultimo?["fecha"]?.DeepClone() ?? "",
                    };
                }).ToArray()))));
            app.MapPost("/XamarinMenuHMI/insert_HMIparametros", (JsonObject body) =>
            {
                int id = 0;
                plant.Write(p =>
                {
                    var lista = (JsonArray)(p["hmiParametros"] ??= new JsonArray());
                    id = Plant.NextId(lista);
                    lista.Add(new JsonObject
                    {
                        ["id"] = id, ["idMaquinas_parametros"] = body["idMaquinas_parametros"]?.DeepClone(), ["idOperario"] = body["idOperario"]?.DeepClone(),
                        ["valor"] = body["valor"]?.DeepClone(), ["fecha"] = Plant.Date(System.DateTime.Now),
                    });
                });
                return Json(JsonValue.Create(id));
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
