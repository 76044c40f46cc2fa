// The plant server's replacement: XamarinMaquinasMecanizado/* (the machining centres and the offline stations: their
// data, axes and states, the work orders referenced on the machine, the description of its alarm).
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using static FendaFen.Server.PlantServer;

namespace FendaFen.Server
{
    public static class XamarinMaquinasMecanizado
    {
        public static void Map(WebApplication app, Plant plant)
        {
            app.MapPost("/XamarinMaquinasMecanizado/GetDatosMaquinasXamarin_ById", (JsonObject body) => Maquinas.DatosById(plant, body));
            app.MapPost("/XamarinMaquinasMecanizado/GetDatosEjesMaquina", (JsonObject body) => Maquinas.Ejes(plant, body));
            app.MapPost("/XamarinMaquinasMecanizado/TerminarEstado", (JsonObject body) => Maquinas.CambiarEstado(plant, body, p => 2));

            // The work orders whose operations are referenced on the machine and not yet asked about, with the name of
            // the operation running on it; marking them asked, or deleting them once one is assigned.
            app.MapGet("/XamarinMaquinasMecanizado/GetOfsReferenciadas/{idMaquina:int}", (int idMaquina) => Json(plant.Read(p =>
            {
                var ofs = Referencias(p, idMaquina).Where(r => (bool?)r["marcada"] != true).Select(r =>
                {
                    var operacion = p.List("operaciones").First(o => (int)o["id"] == (int)r["idOperacion"]);
                    return (JsonNode)new JsonObject
                    {
                        ["numeroOF"] = p.List("ofs").First(o => (int)o["id"] == (int)operacion["idOF"])["numero"]?.DeepClone(), ["idOperacion"] = operacion["id"]?.DeepClone(),
                        ["solicitar_lote"] = (bool?)operacion["solicitar_Lote"] ?? false, ["solicitar_colada"] = (bool?)operacion["solicitar_Colada"] ?? false,
                        ["solicitar_nserie"] = (bool?)operacion["solicitar_N_Serie"] ?? false,
                    };
                }).ToArray();
                var actual = p.OperacionActual(idMaquina);
                return new JsonObject
                {
                    ["idMaquina"] = idMaquina, ["ofsReferenciadas"] = new JsonArray(ofs), ["volverAPreguntar"] = ofs.Length > 0,
                    ["nombreOperacion"] = actual == null ? "" : p.List("operaciones").First(o => (int)o["id"] == (int)actual["idOperacion"])["nombre"]?.DeepClone(),
                };
            })));
            app.MapGet("/XamarinMaquinasMecanizado/MarcarOFsReferencias/{idMaquina:int}", (int idMaquina) =>
            {
                plant.Write(p => { foreach (var r in Referencias(p, idMaquina).ToList()) r["marcada"] = true; });
                return Results.Ok(true);
            });
            app.MapGet("/XamarinMaquinasMecanizado/EliminarReferencias/{idMaquina:int}", (int idMaquina) =>
            {
                plant.Write(p => { foreach (var r in Referencias(p, idMaquina).ToList()) p["ofsReferenciadas"].AsArray().Remove(r); });
                return Results.Ok(true);
            });

            // The description of the alarm the machine is in (state 6 or 7), from its last alarm.
            app.MapGet("/XamarinMaquinasMecanizado/GetDescripcionDeAlarmaMaquina/{idMaquina:int}", (int idMaquina) => Json(plant.Read(p =>
                new JsonObject { ["data"] = new JsonArray(p.List("alarmas").Where(a => (int)a["idMaquina"] == idMaquina).TakeLast(1)
                    .Select(a => (JsonNode)new JsonObject { ["descripcion"] = (string)a["nombre"] + " " + (string)a["texto"] }).ToArray()) })));
        }

        static System.Collections.Generic.IEnumerable<JsonObject> Referencias(JsonObject p, int idMaquina)
            => p.List("ofsReferenciadas").Where(r => (int)r["idMaquina"] == idMaquina);
    }
}
