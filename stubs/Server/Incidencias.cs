// The plant server's replacement: Incidencias/* (the machines' incidents, with their attachments and the actions
// taken, and the pieces made that an incident can be about).
using System;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using static FendaFen.Server.PlantServer;

namespace FendaFen.Server
{
    public static class Incidencias
    {
        static readonly string[] causas = { "", "Operador", "Maquina" };

        public static void Map(WebApplication app, Plant plant)
        {
            // The machine's incidents, open or closed as asked, of the dates asked.
            app.MapPost("/Incidencias/GetIncidenciasXam", (JsonObject body) => Json(plant.Read(p =>
            {
                DateTime desde = Documentos.Fecha(body["Fini"]), hasta = Documentos.Fecha(body["Ffin"]);
                return new JsonObject
                {
                    ["data"] = new JsonArray(p["incidencias"].AsArray().OfType<JsonObject>().Where(i => i["idMaquina"].ToString() == (string)body["IdMaquina"]
                        && (bool)i["cerrado"] != (bool)body["Abierto"] && Documentos.Fecha(i["fechaIncidencia"]) >= desde && Documentos.Fecha(i["fechaIncidencia"]) <= hasta
                        && ((int)body["Id"] == -1 || (int)i["id"] == (int)body["Id"])).Select(i =>
                        {
                            var item = Datos(p, i);
                            item["maquina"] = p.Maquina((int)i["idMaquina"])?["nombre"]?.DeepClone();
                            item["causaStr"] = causas[int.Parse((string)i["causa"])];
                            item["_OF"] = item["numeroOF"]?.DeepClone();
                            item["pieza"] = item["nombrePieza"]?.DeepClone();
                            item["parte"] = item["nombreParte"]?.DeepClone();
                            item["operacion"] = item["nombreOperacion"]?.DeepClone();
                            item["operarioIncidencia"] = item["operario"]?.DeepClone();
                            item["operarioResuelto"] = Operario(p, i["idOperarioResuelto"]);
                            return (JsonNode)item;
                        }).ToArray())
                };
            })));

            // One incident with its attachments and actions.
            app.MapGet("/Incidencias/GetIncidenciaXam/{id:int}", (int id) => Json(plant.Read(p =>
                p["incidencias"].AsArray().OfType<JsonObject>().FirstOrDefault(i => (int)i["id"] == id) is JsonObject i ? new JsonObject
                {
                    ["data"] = new JsonArray(Datos(p, i)),
                    ["adjuntos"] = new JsonArray(i["adjuntos"].AsArray().OfType<JsonObject>().Select(a => { var c = (JsonObject)a.DeepClone(); c["idIncidencia"] = id; return (JsonNode)c; }).ToArray()),
                    ["acciones"] = new JsonArray(i["accionesTomadas"].AsArray().OfType<JsonObject>().Select(a =>
                    {
                        var c = (JsonObject)a.DeepClone();
                        c["idIncidencia"] = id;
                        c["operario"] = Operario(p, a["idOperario"]);
                        return (JsonNode)c;
                    }).ToArray()),
                } : null)));

            // A new incident, and a change of one (a piece not chosen again keeps the one it had).
            app.MapPost("/Incidencias/crear/{x}", (JsonObject body) => Guardar(plant, body, true));
            app.MapPost("/Incidencias/editar/{x}", (JsonObject body) => Guardar(plant, body, false));

            // The pieces made (each run of an operation on a machine) of the work order, part, route and operation
            // asked (-1: any).
            app.MapPost("/Incidencias/getTablaPiezasIncidencias", (JsonObject body) => Json(plant.Read(p =>
            {
                bool Es(JsonNode valor, string filtro) => (int)body[filtro] == -1 || (int?)valor == (int)body[filtro];
                return new JsonObject
                {
                    ["data"] = new JsonArray(p["historicoOperaciones"].AsArray().OfType<JsonObject>().Select(h =>
                    {
                        var operacion = InformeProyectos.Operacion(p, (int)h["idOperacion"]);
                        var of = InformeProyectos.Of(p, (int)h["idOperacion"]);
                        return Es(of["id"], "idOFs") && Es(of["idPieza"], "idOFs_Piezas") && Es(of["idParte"], "idOFs_Partes") && Es(of["id"], "idOfs_Rutas") && Es(operacion["id"], "idOfs_Operacion")
                            ? new JsonObject
                            {
                                ["idHo"] = h["id"]?.DeepClone(), ["idOperacion"] = operacion["id"]?.DeepClone(), ["idOF"] = of["id"]?.DeepClone(), ["idParte"] = of["idParte"]?.DeepClone(),
                                ["idRuta"] = of["id"]?.DeepClone(), ["idPieza"] = of["idPieza"]?.DeepClone(), ["operacion"] = operacion["nombre"]?.DeepClone(),
                                ["numeroOf"] = of["numero"]?.DeepClone(), ["pieza"] = of["pieza"]?.DeepClone(), ["parte"] = of["parte"]?.DeepClone(),
                                ["operarios"] = p.NombreOperario((int)h["numOperario"]), ["maquinas"] = p.Maquina((int)h["idMaquina"])?["nombre"]?.DeepClone(),
                                ["fechaini"] = h["inicio"]?.DeepClone(), ["fechafin"] = h["fin"]?.DeepClone(), ["cantidadLote"] = operacion["cantidad"]?.DeepClone(),
                                ["cantidadLoteHechas"] = h["hechas"]?.DeepClone(), ["nSerie"] = h["nSerie"]?.DeepClone(),
                            } : null;
                    }).Where(r => r != null).ToArray())
                };
            })));
        }

        // "Nombre Apellido1" of a user by the user's id (the app sends UserData.Id).
        static string Operario(JsonObject p, JsonNode id) => p["usuarios"].AsArray().OfType<JsonObject>()
            .Where(u => (int)u["Id"] == (int)id).Select(u => (string)u["Nombre"] + " " + (string)u["Apellido1"]).FirstOrDefault();

        // An incident as the app's IncidenciasResponse reads it: its fields, who reported it, and the work order, part
        // and operation of its piece.
        static JsonObject Datos(JsonObject p, JsonObject i)
        {
            var datos = (JsonObject)i.DeepClone();
            datos.Remove("adjuntos");
            datos.Remove("accionesTomadas");
            var historico = p["historicoOperaciones"].AsArray().OfType<JsonObject>().FirstOrDefault(h => (int)h["id"] == (int)i["idHistoricoOperaciones"]);
            var of = historico == null ? null : InformeProyectos.Of(p, (int)historico["idOperacion"]);
            datos["operario"] = Operario(p, i["idOperarioIncidencia"]);
            datos["numeroOF"] = of?["numero"]?.DeepClone();
            datos["nombrePieza"] = of?["pieza"]?.DeepClone();
            datos["nombreParte"] = of?["parte"]?.DeepClone();
            datos["nombreOperacion"] = historico == null ? null : InformeProyectos.Operacion(p, (int)historico["idOperacion"])["nombre"]?.DeepClone();
            return datos;
        }

        static IResult Guardar(Plant plant, JsonObject body, bool crear)
        {
            JsonObject incidencia = null;
            plant.Write(p =>
            {
                var incidencias = p["incidencias"].AsArray();
                incidencia = crear ? new JsonObject { ["id"] = Plant.NextId(incidencias), ["cerrado"] = false, ["fechaResuelto"] = null, ["idOperarioResuelto"] = -1 }
                    : incidencias.OfType<JsonObject>().FirstOrDefault(i => (int)i["id"] == (int)body["id"]);
                if (incidencia == null) return;
                foreach (var campo in new[] { "idMaquina", "idOperarioIncidencia", "fechaIncidencia", "causa", "afectaProduccion", "descripcion", "acciones", "cliente",
                    "idPerdida", "gravedad", "seguimiento", "observaciones", "idHistoricoOperaciones" })
                    if (crear || campo != "idHistoricoOperaciones" || (int)body[campo] != -1) incidencia[campo] = body[campo]?.DeepClone();
                int id = (int)incidencia["id"];
                incidencia["adjuntos"] = new JsonArray(body["incidenciaFicheros"].AsArray().OfType<JsonObject>().Select((f, n) => (JsonNode)new JsonObject
                    { ["id"] = n + 1, ["nombre"] = f["ruta"]?.DeepClone(), ["ruta"] = $"incidencias/{id}/{f["ruta"]}" }).ToArray());
                incidencia["accionesTomadas"] = new JsonArray(body["incidenciaAcciones"].AsArray().OfType<JsonObject>().Select((a, n) => (JsonNode)new JsonObject
                    { ["id"] = n + 1, ["idOperario"] = a["idOperario"]?.DeepClone(), ["accion"] = a["accion"]?.DeepClone(), ["fecha"] = a["fecha"]?.DeepClone() }).ToArray());
                if (crear) incidencias.Add(incidencia);
            });
            return incidencia == null ? Results.NotFound() : Json(new JsonObject { ["data"] = (int)incidencia["id"] });
        }
    }
}
