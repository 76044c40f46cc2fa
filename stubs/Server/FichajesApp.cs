// The plant server's replacement: FichajesApp/* (the operators' sign-ins on the machines and the machines' notes).
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using static FendaFen.Server.PlantServer;

namespace FendaFen.Server
{
    public static class FichajesApp
    {
        public static void Map(WebApplication app, Plant plant)
        {
            // The machines that the operator may sign in on, with whose shift is open on each.
            app.MapPost("/FichajesApp/getfichaje", (HttpRequest request) =>
                Signed(plant, request, user => new JsonObject { ["data"] = plant.Fichajes(user) }));

            // The operator's sign-ins: opened on the active machines, closed on the others. A machine where another
            // operator's is open is answered "activoOtro" (machine;operator;number, ...) and nothing changes; else the
            // open notes of the active machines.
            app.MapPost("/FichajesApp/updateFichajes", (JsonObject body) =>
            {
                int numOperario = (int)body["numoperario"];
                var activos = body["idActivos"].AsArray().Select(i => (int)i).ToList();
                var terminados = body["idTerminados"].AsArray().Select(i => (int)i).ToList();
                JsonNode answer = null;
                plant.Write(p =>
                {
                    var fichajes = p["fichajes"].AsArray();
                    var open = fichajes.OfType<JsonObject>().Where(f => f["fin"] == null).ToList();
                    var otros = open.Where(f => activos.Contains((int)f["idMaquina"]) && (int)f["numOperario"] != numOperario).ToList();
                    if (otros.Count > 0)
                    {
                        answer = new JsonObject { ["data"] = "activoOtro" + string.Concat(otros.Select(f =>
                            $"{p.Maquina((int)f["idMaquina"])["nombre"]};{p.NombreOperario((int)f["numOperario"])};{f["numOperario"]},")) };
                        return;
                    }
                    foreach (var f in open.Where(f => terminados.Contains((int)f["idMaquina"]) && (int)f["numOperario"] == numOperario))
                        f["fin"] = Plant.Date(System.DateTime.Now);
                    foreach (int id in activos.Where(id => !open.Any(f => (int)f["idMaquina"] == id)))
                        fichajes.Add(new JsonObject { ["id"] = Plant.NextId(fichajes), ["idMaquina"] = id, ["numOperario"] = numOperario, ["inicio"] = Plant.Date(System.DateTime.Now), ["fin"] = null });
                    answer = new JsonObject { ["data"] = new JsonArray(p["notas"]?.AsArray().OfType<JsonObject>()
                        .Where(n => activos.Contains((int)n["idMaquina"]) && (bool?)n["abierto"] == true).Select(n => n.DeepClone()).ToArray() ?? new JsonNode[0]) };
                });
                return Json(answer);
            });

            // Closing the sign-ins that are open on the machines that end (whoever they are of).
            app.MapPost("/FichajesApp/updateFichajesCerrar", (JsonObject body) =>
            {
                var terminados = body["idTerminados"].AsArray().Select(i => (int)i).ToList();
                plant.Write(p =>
                {
                    foreach (var f in p["fichajes"].AsArray().OfType<JsonObject>().Where(f => f["fin"] == null && terminados.Contains((int)f["idMaquina"])))
                        f["fin"] = Plant.Date(System.DateTime.Now);
                });
                return Results.Ok();
            });

            // Notes: a note that the operator marks as read at the shift's start is no longer open.
            app.MapPost("/FichajesApp/marcarNotaComoLeida", (JsonObject nota) =>
            {
                plant.Write(p =>
                {
                    foreach (var n in p["notas"].AsArray().OfType<JsonObject>().Where(n => (int)n["id"] == (int)nota["id"])) n["abierto"] = false;
                });
                return Results.Ok();
            });

            // The shift's end reached: the operator's sign-in open on the machine is closed.
            app.MapPost("/FichajesApp/cerrarFichajeAutomatico", (JsonObject body) =>
            {
                plant.Write(p => p["fichajes"].AsArray().OfType<JsonObject>()
                    .Where(f => f["fin"] == null && (int)f["idMaquina"] == (int)body["maquina"] && (int)f["numOperario"] == (int)body["numoperario"])
                    .ToList().ForEach(f => f["fin"] = Plant.Date(System.DateTime.Now)));
                return Results.Ok();
            });
        }
    }
}
