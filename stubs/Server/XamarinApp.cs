// The plant server's replacement: XamarinApp/* (configuration, permissions, shifts and the screens' reads and writes).
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using static FendaFen.Server.PlantServer;

namespace FendaFen.Server
{
    public static class XamarinApp
    {
        public static void Map(WebApplication app, Plant plant)
        {
            // A1 start, session and settings
            app.MapGet("/XamarinApp/getConfiguraciones", () => Json(plant.Read(p => new JsonObject { ["data"] = new JsonArray(p["configuracion"].DeepClone()) })));
            app.MapGet("/XamarinApp/getPermisos", (HttpRequest request) =>
                Signed(plant, request, user => new JsonArray(new JsonObject { ["permisoCalidad"] = user["permisoCalidad"]?.DeepClone() })));
            app.MapGet("/XamarinApp/getDatosUsuarios", (HttpRequest request) =>
                Signed(plant, request, user => new JsonArray(new JsonObject { ["numOperario"] = user["numOperario"]?.DeepClone() })));
            // Registering the hours of the operator's shift on a machine: refused (code -2) while another operator's
            // sign-in is open on it.
            app.MapPost("/XamarinApp/RegistrarTurno", (JsonObject turno) =>
            {
                JsonObject answer = null;
                plant.Write(p =>
                {
                    int idMaquina = int.Parse((string)turno["idMaquina"]), numOperario = int.Parse((string)turno["idOperario"]);
                    var otro = p["fichajes"].AsArray().OfType<JsonObject>().FirstOrDefault(f => f["fin"] == null && (int)f["idMaquina"] == idMaquina && (int)f["numOperario"] != numOperario);
                    if (otro != null)
                    {
                        answer = new JsonObject { ["error"] = true, ["code"] = -2, ["operario"] = p.NombreOperario((int)otro["numOperario"]) };
                        return;
                    }
                    var horarios = (JsonArray)(p["horarios"] ??= new JsonArray());
                    horarios.Add(new JsonObject
                    {
                        ["id"] = Plant.NextId(horarios), ["idMaquina"] = idMaquina, ["numOperario"] = numOperario,
                        ["fechaInicio"] = turno["fechaInicio"]?.DeepClone(), ["fechaFin"] = turno["fechaFin"]?.DeepClone(), ["fechaIniTurno"] = turno["fechaIniTurno"]?.DeepClone(),
                    });
                    answer = new JsonObject { ["error"] = false, ["code"] = 0 };
                });
                return Json(answer);
            });
            // A2 machines
            // A2 machines: the pictures of an operation's run. A picture comes as the file "path::run::user::machine".
            app.MapPost("/XamarinApp/Add_imagen_operacion", (HttpRequest request) => AddImagen(plant, request));
            app.MapGet("/XamarinApp/Get_TodasImagenesOperacion/{idHistoricoOperaciones:int}", (int idHistoricoOperaciones) => Json(plant.Read(p =>
                new JsonArray(p.List("imagenesOperacion").Where(i => (int)i["idHistoricoOperaciones"] == idHistoricoOperaciones)
                    .Select(i => (JsonNode)new JsonObject { ["id"] = i["id"]?.DeepClone(), ["fotoOperario"] = i["fotoOperario"]?.DeepClone() }).ToArray()))));
            app.MapGet("/XamarinApp/Get_ImagenesOperacion/{idHistoricoOperaciones:int}", (int idHistoricoOperaciones) => Imagen(plant, idHistoricoOperaciones));
            app.MapGet("/XamarinApp/Eliminar_ImagenesOperacion/{id:int}", (int id) => EliminarImagenes(plant, i => (int)i["id"] == id));
            // A2 machines: the machines of this device (the active ones show on the machines screen); all until it saves some.
            app.MapGet("/XamarinApp/estadoMaquinas/{dispositivo}", (string dispositivo) => Json(plant.Read(p => new JsonArray(p.List("maquinas").Select(m =>
                (JsonNode)new JsonObject { ["idMaquina"] = m["id"]?.DeepClone(), ["nombreMaquina"] = m["nombre"]?.DeepClone(), ["activa"] = p.Activa(dispositivo, (int)m["id"]) }).ToArray()))));
            app.MapPost("/XamarinApp/guardarConfiguracionMaquinas", (JsonObject body) =>
            {
                plant.Write(p => ((JsonObject)(p["dispositivos"] ??= new JsonObject()))[(string)body["idDispositivo"]] = (string)body["maquinasActivas"]);
                return Json(true);
            });
            // A2 machines: the processes open on an offline station (those with an operation), the work order of one,
            // and ending one (the operation's run on the station ends with it).
            app.MapPost("/XamarinApp/Get_procesosAsignadosMaquina", (JsonObject body) => Json(plant.Read(p => new JsonObject
            {
                ["data"] = new JsonArray(p.List("historicoProcesos").Where(h => (int)h["idMaquina"] == int.Parse((string)body["idMaquina"]) && h["fin"] == null && (int)h["idHistoricoOperaciones"] > 0)
                    .Select(h => (JsonNode)Proceso(p, h)).ToArray())
            })));
            app.MapPost("/XamarinApp/Get_InfoProcesoEnCurso", (JsonObject body) => Json(plant.Read(p =>
            {
                var proceso = p.List("historicoProcesos").FirstOrDefault(h => (int)h["id"] == int.Parse((string)body["idHistoricoProcesos"]));
                var run = proceso == null ? null : p.List("historicoOperaciones").FirstOrDefault(o => (int)o["id"] == (int)proceso["idHistoricoOperaciones"]);
                var operacion = run == null ? null : p.List("operaciones").First(o => (int)o["id"] == (int)run["idOperacion"]);
                var of = operacion == null ? null : p.List("ofs").First(o => (int)o["id"] == (int)operacion["idOF"]);
                return new JsonObject { ["data"] = of == null ? new JsonArray() : new JsonArray(new JsonObject
                {
                    ["id"] = of["id"]?.DeepClone(), ["idOperacion"] = operacion["id"].ToString(), ["idMaquina"] = proceso["idMaquina"].ToString(), ["refOF"] = of["numero"]?.DeepClone(),
                    ["nombrePieza"] = of["pieza"]?.DeepClone(), ["nombreParte"] = of["parte"]?.DeepClone(), ["cliente"] = of["cliente"]?.DeepClone(), ["tiempoEstimado"] = operacion["tiempoEstimado"]?.DeepClone(),
                }) };
            })));
            app.MapPost("/XamarinApp/finalizarAsignacionOffline", (JsonObject body) =>
            {
                bool hecho = false;
                plant.Write(p =>
                {
                    var proceso = p.List("historicoProcesos").FirstOrDefault(h => (int)h["id"] == int.Parse((string)body["idHistoricoProcesos"]) && h["fin"] == null);
                    if (proceso == null) return;
                    var ahora = Plant.Date(System.DateTime.Now);
                    proceso["fin"] = ahora;
                    foreach (var run in p.List("historicoOperaciones").Where(o => (int)o["id"] == (int)proceso["idHistoricoOperaciones"] && o["fin"] == null)) run["fin"] = ahora;
                    hecho = true;
                });
                return hecho ? Results.Ok() : Results.NotFound();
            });
            // A3 HMI and installations
            // A4 planning and operations
            // A5 losses and stops
            // A6 quality
            // A7 consumables and tools
            // A8 documents, manuals, maintenance, notes, incidents, alarms, programs
            app.MapPost("/XamarinApp/Get_MantenimientosRecientes_Xamarin", (JsonObject body) => Documentos.Recientes(plant, body));
            app.MapPost("/XamarinApp/RealizarMantenimiento", (JsonObject body, HttpRequest request) => Mantenimiento(plant, body, request, (bool)body["asignarAMaquina"]));
            app.MapPost("/XamarinApp/FinalizarMantenimiento", (JsonObject body, HttpRequest request) => Mantenimiento(plant, body, request, false));
            // The document of a maintenance, as base64 text.
            app.MapGet("/XamarinApp/Get_DocumentoMantenimiento/{pdf}", (string pdf) => plant.Read(p => p["mantenimientos"].AsArray().OfType<JsonObject>()
                .FirstOrDefault(m => (string)m["PDF"] == pdf)?["archivo"]) is JsonNode archivo && Documentos.Archivo((string)archivo) is string base64
                ? Results.Text(base64) : Results.NotFound());
        }

        // Doing a maintenance of a machine: done now, or (empieza) begun now on the machine, where it stays until
        // FinalizarMantenimiento ends it; its last time is when it is done.
        static IResult Mantenimiento(Plant plant, JsonObject body, HttpRequest request, bool empieza)
        {
            var user = plant.UserOf(request);
            JsonObject hecho = null;
            plant.Write(p =>
            {
                int idMaquina = (int)body["idMaquina"], id = (int)body["idMantenimiento"];
                var mantenimiento = p["mantenimientos"].AsArray().OfType<JsonObject>().FirstOrDefault(m => (int)m["id"] == id && (int)m["idMaquina"] == idMaquina);
                if (mantenimiento == null) return;
                var historico = p["historicoMantenimientos"].AsArray();
                string ahora = Plant.Date(System.DateTime.Now);
                hecho = historico.OfType<JsonObject>().LastOrDefault(h => (int)h["idMantenimiento"] == id && h["fin"] == null);
                if (hecho == null) historico.Add(hecho = new JsonObject
                {
                    ["id"] = Plant.NextId(historico), ["idMantenimiento"] = id, ["idMaquina"] = idMaquina, ["numOperario"] = user?["numOperario"]?.DeepClone(),
                    ["inicio"] = ahora, ["fin"] = null, ["esNuevo"] = body["esNuevo"]?.DeepClone(),
                });
                if (empieza) return;
                hecho["fin"] = ahora;
                mantenimiento["fechaUltimo"] = ahora;
            });
            return hecho == null ? Results.NotFound() : Json(plant.Read(p => hecho));
        }

        // A process open on an offline station as its list shows it.
        public static JsonObject Proceso(JsonObject p, JsonObject h)
        {
            var run = p.List("historicoOperaciones").First(o => (int)o["id"] == (int)h["idHistoricoOperaciones"]);
            var operacion = p.List("operaciones").First(o => (int)o["id"] == (int)run["idOperacion"]);
            var of = p.List("ofs").First(o => (int)o["id"] == (int)operacion["idOF"]);
            return new JsonObject
            {
                ["idHistorico_Procesos"] = h["id"].ToString(), ["refOF"] = of["numero"]?.DeepClone(), ["cliente"] = of["cliente"]?.DeepClone(), ["pieza"] = of["pieza"]?.DeepClone(),
                ["parte"] = of["parte"]?.DeepClone(), ["operacion"] = operacion["nombre"]?.DeepClone(), ["idOperacion"] = operacion["id"]?.DeepClone(), ["fechaini"] = h["inicio"]?.DeepClone(),
                ["operario"] = p.NombreOperario((int)run["numOperario"]), ["parado"] = (int)h["idProcesos_Tipo"] == 2,
            };
        }

        // A2 machines: a picture of an operation's run is kept (its id is the answer).
        public static IResult AddImagen(Plant plant, HttpRequest request)
        {
            var file = request.Form.Files.FirstOrDefault();
            var partes = (file?.FileName ?? "").Trim('"').Split("::");
            if (file == null || partes.Length < 3) return Results.BadRequest();
            using var datos = new System.IO.MemoryStream();
            file.CopyTo(datos);
            int id = 0;
            plant.Write(p =>
            {
                var lista = (JsonArray)(p["imagenesOperacion"] ??= new JsonArray());
                id = Plant.NextId(lista);
                lista.Add(new JsonObject
                {
                    ["id"] = id, ["idHistoricoOperaciones"] = int.Parse(partes[1]), ["idUsuario"] = int.Parse(partes[2]),
                    ["idMaquina"] = partes.Length > 3 ? int.Parse(partes[3]) : (int?)p.List("historicoOperaciones").FirstOrDefault(h => (int)h["id"] == int.Parse(partes[1]))?["idMaquina"],
                    ["fotoOperario"] = System.Convert.ToBase64String(datos.ToArray()), ["fecha"] = Plant.Date(System.DateTime.Now),
                });
            });
            return Results.Ok(id);
        }

        // The last picture of a run (its base64), or nothing.
        public static IResult Imagen(Plant plant, int idHistoricoOperaciones)
            => Results.Text((string)plant.Read(p => p.List("imagenesOperacion").LastOrDefault(i => (int)i["idHistoricoOperaciones"] == idHistoricoOperaciones)?["fotoOperario"]) ?? "");

        // Deletes the pictures that match; the answer is how many.
        public static IResult EliminarImagenes(Plant plant, System.Func<JsonObject, bool> cuales)
        {
            int borradas = 0;
            plant.Write(p =>
            {
                var lista = p["imagenesOperacion"]?.AsArray();
                foreach (var imagen in lista?.OfType<JsonObject>().Where(cuales).ToList() ?? new System.Collections.Generic.List<JsonObject>())
                {
                    lista.Remove(imagen);
                    borradas++;
                }
            });
            return Results.Text(borradas.ToString());
        }
    }
}
