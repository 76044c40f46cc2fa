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
            // HMI and installations
            app.MapPost("/Hmi/Get_DatosTiempoReal_ejes_det", (JsonObject body) => Json(plant.Read(p => CentroMecanizado.Ejes(p, (int)body["IdMaquina"]))));
            app.MapGet("/Hmi/CargaTiempoRealImpresora_byId_Xam/{id:int}", (int id) => Json(plant.Read(p => new JsonObject { ["data"] = new JsonArray(CentroMecanizado.Ejecucion(p, id)) })));
            app.MapGet("/Hmi/CargaTiempoRealInyectora_byId_Xam/{id:int}", (int id) => Json(plant.Read(p => new JsonObject { ["ejecuciones"] = new JsonArray(CentroMecanizado.Ejecucion(p, id)) })));
            // The oven's execution carries the pieces and euros per hour of its running operation, as its panel's does.
            app.MapGet("/Hmi/CargaTiempoRealHorno_byId_Xam/{id:int}", (int id) => Json(plant.Read(p =>
            {
                var ejecucion = CentroMecanizado.Ejecucion(p, id);
                var horno = XamarinHornosInduccion.Horno(p, id);
                foreach (var campo in new[] { "piezas_hora", "porcentaje_piezas_hora", "euros_hora", "porcentaje_euros_hora" }) ejecucion[campo] = horno[campo]?.DeepClone();
                return new JsonObject { ["ejecuciones"] = new JsonArray(ejecucion) };
            })));
            // Quality
            app.MapPost("/Hmi/cargarPiezasSinValidarXamarin", (JsonObject r) => Json(plant.Read(p => Calidad.PiezasSinValidar(p, r))));
            app.MapPost("/Hmi/cargarPiezasSinValidarResumenXamarin", (JsonObject r) => Json(plant.Read(p => Calidad.PiezasSinValidarResumen(p, r))));
            app.MapPost("/Hmi/validarCalidad", (JsonObject r) => Calidad.Escribir(plant, p => Calidad.ValidarPiezas(p, r)));
            app.MapPost("/Hmi/validarCalidadResumen", (JsonObject r) => Calidad.Escribir(plant, p => Calidad.ValidarPiezas(p, r)));
            app.MapPost("/Hmi/validarCalidadResumenSinLinea", (JsonObject r) => Calidad.Escribir(plant, p => Calidad.ValidarPiezas(p, r)));
            // Documents, manuals, maintenance, notes, incidents, alarms, programs
            // The machine's notes that are open or permanent, with the name of who wrote them.
            app.MapPost("/Hmi/Get_NotasActualesMaquinaXamarin", (JsonObject body) => Json(plant.Read(p => new JsonObject
            {
                ["data"] = new JsonArray(p["notas"].AsArray().OfType<JsonObject>()
                    .Where(n => n["idMaquina"].ToString() == (string)body["idMaquina"] && ((bool)n["abierto"] || (bool)n["permanente"]))
                    .Select(n => { var nota = (JsonObject)n.DeepClone(); nota["nombre"] = p.NombreOperario((int)n["numOperario"]); return (JsonNode)nota; }).ToArray())
            })));
            // A new open note of the machine by the user signed in, and a change of a note's text and permanence (its id
            // comes as "idMaquina"); a note without text is refused.
            app.MapPost("/Hmi/CrearNota", (JsonObject body, HttpRequest request) => Nota(plant, body, plant.UserOf(request), true));
            app.MapPost("/Hmi/ActualizarNota", (JsonObject body) => Nota(plant, body, null, false));
        }

        static IResult Nota(Plant plant, JsonObject body, JsonObject user, bool nueva)
        {
            if (string.IsNullOrWhiteSpace((string)body["texto"])) return Results.BadRequest();
            JsonObject nota = null;
            plant.Write(p =>
            {
                var notas = p["notas"].AsArray();
                int id = int.Parse((string)body["idMaquina"]);
                nota = nueva ? new JsonObject { ["id"] = Plant.NextId(notas), ["idMaquina"] = id, ["fecha"] = Plant.Date(System.DateTime.Now), ["abierto"] = true, ["numOperario"] = user?["numOperario"]?.DeepClone() }
                    : notas.OfType<JsonObject>().FirstOrDefault(n => (int)n["id"] == id);
                if (nota == null) return;
                if (nueva) notas.Add(nota);
                nota["texto"] = (string)body["texto"];
                nota["permanente"] = (string)body["permanente"] == "1";
            });
            return nota == null ? Results.NotFound() : Json(plant.Read(p => nota));
        }
    }
}
