// The plant server's replacement: XamarinRepositorioProgramas/* (the program repositories, the machines they serve
// and their programs; a program sent to a machine becomes the machine's program).
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using static FendaFen.Server.PlantServer;

namespace FendaFen.Server
{
    public static class XamarinRepositorioProgramas
    {
        public static void Map(WebApplication app, Plant plant)
        {
            app.MapGet("/XamarinRepositorioProgramas/getRepositorios", () => Json(plant.Read(p => p["repositorios"])));
            app.MapGet("/XamarinRepositorioProgramas/getRepositoriosMaquinas", () => Json(plant.Read(p => p["repositoriosMaquinas"])));
            // The programs of the repositories that serve the machine, with the operation each is for.
            app.MapGet("/XamarinRepositorioProgramas/getRepositoriosProgramas/{idMaquina:int}", (int idMaquina) => Json(plant.Read(p =>
            {
                var repositorios = p["repositoriosMaquinas"].AsArray().OfType<JsonObject>().Where(r => (int)r["idMaquina"] == idMaquina).Select(r => (int)r["idRepositorio"]).ToList();
                return new JsonArray(p["repositoriosProgramas"].AsArray().OfType<JsonObject>().Where(r => repositorios.Contains((int)r["idRepositorio"])).Select(r =>
                {
                    var programa = (JsonObject)r.DeepClone();
                    programa["idRepositorioProgramas"] = r["id"]?.DeepClone();
                    programa["idMaquina"] = idMaquina;
                    programa["nombreOperacion"] = InformeProyectos.Operacion(p, (int)r["idOperacionPredefinida"])?["nombre"]?.DeepClone();
                    return (JsonNode)programa;
                }).ToArray());
            })));
            app.MapPost("/XamarinRepositorioProgramas/insert_programaEnMaquina", (JsonObject body) => Registrar(plant, "programasEnMaquinas", body, true));
            app.MapPost("/XamarinRepositorioProgramas/insert_programaEnRepositorio", (JsonObject body) => Registrar(plant, "programasEnRepositorios", body, false));
        }

        // A program sent to the machine (which then runs it) or from the machine to a repository; refused when the
        // repository does not serve the machine.
        static IResult Registrar(Plant plant, string lista, JsonObject body, bool aMaquina)
        {
            bool hecho = false;
            plant.Write(p =>
            {
                int idMaquina = (int)body["idMaquina"], idRepositorio = (int)body["idRepositorio"];
                if (!p["repositoriosMaquinas"].AsArray().OfType<JsonObject>().Any(r => (int)r["idMaquina"] == idMaquina && (int)r["idRepositorio"] == idRepositorio)) return;
                var registro = (JsonObject)body.DeepClone();
                registro["id"] = Plant.NextId(p[lista].AsArray());
                registro["fecha"] = Plant.Date(System.DateTime.Now);
                p[lista].AsArray().Add(registro);
                if (aMaquina) p.Maquina(idMaquina)["programa"] = (string)body["nombrePrograma"];
                hecho = true;
            });
            return hecho ? Results.Ok() : Results.BadRequest();
        }
    }
}
