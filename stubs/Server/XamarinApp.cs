// The plant server's replacement: XamarinApp/* (configuration, permissions, shifts and the screens' reads and writes).
using System;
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
            // Start, session and settings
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
            // The operator who starts a shift on a machine takes the process open on it.
            app.MapGet("/XamarinApp/copiar_proceso_operario/{idMaquina:int}/{numOperario:int}", (int idMaquina, int numOperario) =>
            {
                plant.Write(p => { if (p.ProcesoActual(idMaquina) is JsonObject proceso) proceso["numOperario"] = numOperario; });
                return Results.Ok();
            });
            // The app's log entries, kept with those of Log/registrar.
            app.MapPost("/XamarinApp/Insert_Logs_Zitu", (JsonObject entry) =>
            {
                plant.Write(p => ((JsonArray)(p["logs"] ??= new JsonArray())).Add(entry.DeepClone()));
                return Results.Ok();
            });
            // The operations of the machine's work orders that go out of the workshop, with their exit and entry.
            app.MapPost("/XamarinApp/cargarOFsFueraTaller", (JsonObject body) => Json(plant.Read(p => new JsonObject
            {
                ["data"] = new JsonArray(p["fueraTaller"].AsArray().OfType<JsonObject>().Where(f => (int)f["idMaquina"] == int.Parse((string)body["idMaquina"])).Select(f =>
                {
                    var operacion = p["operaciones"].AsArray().OfType<JsonObject>().First(o => (int)o["id"] == (int)f["idOperacion"]);
                    var of = p["ofs"].AsArray().OfType<JsonObject>().First(o => (int)o["id"] == (int)operacion["idOF"]);
                    return (JsonNode)new JsonObject
                    {
                        ["id"] = f["id"]?.DeepClone(), ["idOperacion"] = f["idOperacion"]?.DeepClone(), ["refOF"] = of["id"]?.DeepClone(),
                        ["nomrePieza"] = of["pieza"]?.DeepClone(), ["nombreParte"] = of["parte"]?.DeepClone(),
                        ["cliente"] = of["cliente"]?.DeepClone(), ["subCliente"] = f["subCliente"]?.DeepClone(), ["planificado"] = f["id"]?.DeepClone(),
                        ["tiempoEstimado"] = operacion["tiempoEstimado"]?.DeepClone(), ["fechaSalida"] = f["fechaSalida"]?.DeepClone() ?? "1900-01-01T00:00:00",
                        ["fechaEntrada"] = f["fechaEntrada"]?.DeepClone() ?? "1900-01-01T00:00:00", ["fuera"] = f["fechaSalida"] != null && f["fechaEntrada"] == null,
                        ["idHPFuera"] = f["idHPFuera"]?.DeepClone() ?? 0,
                    };
                }).ToArray()),
            })));
            // Exit (the operations chosen leave the workshop now) and entry (they come back now).
            app.MapPost("/XamarinApp/DarSalidaTaller", (JsonObject body) => FueraTaller(plant, body, "fechaSalida"));
            app.MapPost("/XamarinApp/DarEntradaTaller", (JsonObject body) => FueraTaller(plant, body, "fechaEntrada"));
            // Machines: the pictures of an operation's run. A picture comes as the file "path::run::user::machine".
            app.MapPost("/XamarinApp/Add_imagen_operacion", (HttpRequest request) => AddImagen(plant, request));
            app.MapGet("/XamarinApp/Get_TodasImagenesOperacion/{idHistoricoOperaciones:int}", (int idHistoricoOperaciones) => Json(plant.Read(p =>
                new JsonArray(p.List("imagenesOperacion").Where(i => (int)i["idHistoricoOperaciones"] == idHistoricoOperaciones)
                    .Select(i => (JsonNode)new JsonObject { ["id"] = i["id"]?.DeepClone(), ["fotoOperario"] = i["fotoOperario"]?.DeepClone() }).ToArray()))));
            app.MapGet("/XamarinApp/Get_ImagenesOperacion/{idHistoricoOperaciones:int}", (int idHistoricoOperaciones) => Imagen(plant, idHistoricoOperaciones));
            app.MapGet("/XamarinApp/Eliminar_ImagenesOperacion/{id:int}", (int id) => EliminarImagenes(plant, i => (int)i["id"] == id));
            // Machines: the machines of this device (the active ones show on the machines screen); all until it saves some.
            app.MapGet("/XamarinApp/estadoMaquinas/{dispositivo}", (string dispositivo) => Json(plant.Read(p => new JsonArray(p.List("maquinas").Select(m =>
                (JsonNode)new JsonObject { ["idMaquina"] = m["id"]?.DeepClone(), ["nombreMaquina"] = m["nombre"]?.DeepClone(), ["activa"] = p.Activa(dispositivo, (int)m["id"]) }).ToArray()))));
            app.MapPost("/XamarinApp/guardarConfiguracionMaquinas", (JsonObject body) =>
            {
                plant.Write(p => ((JsonObject)(p["dispositivos"] ??= new JsonObject()))[(string)body["idDispositivo"]] = (string)body["maquinasActivas"]);
                return Json(true);
            });
            // Machines: the processes open on an offline station (those with an operation), the work order of one,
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
            // Planning and operations
            // The heats and lots of the pieces (serial numbers) of the operation's part: all, those it finished, and those it has
            // not (on a machine: only those the operation before has finished).
            app.MapGet("/XamarinApp/get_lote_colada/{idOperacion:int}", (int idOperacion) => Json(plant.Read(p => p.LotesColadas(idOperacion, n => true))));
            app.MapGet("/XamarinApp/get_lote_colada_todos/{idOperacion:int}", (int idOperacion) => Json(plant.Read(p => p.LotesColadas(idOperacion, n => true))));
            app.MapGet("/XamarinApp/get_lote_colada_Finalizado/{idOperacion:int}", (int idOperacion) => Json(plant.Read(p => p.LotesColadas(idOperacion, n => p.Estado(n, idOperacion) == 3))));
            app.MapGet("/XamarinApp/get_lote_colada_sinFinalizar/{idOperacion:int}/{idMaquina:int}", (int idOperacion, int idMaquina) => Json(plant.Read(p =>
                p.LotesColadas(idOperacion, n => p.Estado(n, idOperacion) is int e && e != 3 && (idMaquina == -1 || e != 2)))));
            app.MapGet("/XamarinApp/get_sticker_configuration", () => Json(plant.Read(p => p["configuracionPegatina"])));
            // An operation made on the machine between two dates, entered afterwards: a run with its pieces, finished or stopped,
            // that takes the machine's processes of those dates that had no operation.
            app.MapPost("/XamarinApp/asignar_operacion_indiferida", (JsonObject body) =>
            {
                int id = -1;
                plant.Write(p =>
                {
                    int idMaquina = OperacionesData.Int(body["idMaquina"]), idOperacion = OperacionesData.Int(body["idOperacion"]);
                    if (p.Maquina(idMaquina) == null || p.Por("operaciones", idOperacion) == null) return;
                    string inicio = Plant.Date(DateTime.Parse((string)body["fechaInicio"])), fin = Plant.Date(DateTime.Parse((string)body["fechaFin"]));
                    var runs = p["historicoOperaciones"].AsArray();
                    var run = new JsonObject { ["id"] = id = Plant.NextId(runs), ["idMaquina"] = idMaquina, ["idOperacion"] = idOperacion,
                        ["numOperario"] = OperacionesData.Int(body["numoperario"]), ["inicio"] = inicio, ["fin"] = fin, ["hechas"] = 0, ["achatarradas"] = 0,
                        ["nSerie"] = (string)body["nserie"] ?? "", ["colada"] = (string)body["colada"] ?? "", ["lote"] = (string)body["lote"] ?? "" };
                    runs.Add(run);
                    p.Imputar(run, OperacionesData.Int(body["piezasTerminadas"]), OperacionesData.Int(body["piezasAchatarradas"]), OperacionesData.Int(body["piezasApartadas"]),
                        OperacionesData.Bool(body["finalizado"]), !OperacionesData.Bool(body["finalizado"]));
                    foreach (var proceso in p.Lista("historicoProcesos").Where(h => (int)h["idMaquina"] == idMaquina && (int)h["idHistoricoOperaciones"] == 0
                        && string.Compare((string)h["inicio"], fin) < 0 && string.Compare((string)h["fin"] ?? Plant.Date(DateTime.Now), inicio) > 0))
                        proceso["idHistoricoOperaciones"] = id;
                });
                return Json(JsonValue.Create(id));
            });
            // The offline station's run (named, or the one of the process named: idHistoricoProcesos) ends with its pieces.
            app.MapPost("/XamarinApp/finalizarAsignacionOffline", (JsonObject body) => Perdidas.Imputar(plant, body, true));
            // Losses and stops
            // A stop entered by hand, justified with its loss: its id, or -1 when it does not end after it starts.
            app.MapPost("/XamarinApp/asignar_parada_justificada", (JsonObject body) =>
            {
                DateTime inicio = DateTime.Parse((string)body["fechaInicio"]), fin = DateTime.Parse((string)body["fechaFin"]);
                int id = -1;
                if (fin > inicio)
                    plant.Write(p =>
                    {
                        var lista = p["historicoProcesos"].AsArray();
                        id = Plant.NextId(lista);
                        lista.Add(new JsonObject
                        {
                            ["id"] = id, ["idMaquina"] = body["idMaquina"]?.DeepClone(), ["idHistoricoOperaciones"] = body["idHistoricoOperaciones"]?.DeepClone(),
                            ["idProcesos_Tipo"] = 2, ["inicio"] = Plant.Date(inicio), ["fin"] = Plant.Date(fin), ["justificado"] = true,
                            ["idObservacion"] = int.Parse((string)body["observacionPerdida"]["id"]), ["observacion"] = "",
                        });
                    });
                return Json(JsonValue.Create(id));
            });
            // Quality
            app.MapPost("/XamarinApp/Get_ValoresCalidad", (JsonObject r) => Json(plant.Read(p => new JsonObject { ["data"] = Calidad.Array(p.List("calidadCaracteristicas")
                .Where(c => (int)c["idOperacion"] == (int)r["idOperacion"]).Select(c =>
                {
                    // Each characteristic with the last value measured on the run (a piece waiting for validation has none).
                    var v = Calidad.Valor(p, c, (int)r["idHistoricoOperaciones"]);
                    v["Medicion"] = Calidad.Registros(p).LastOrDefault(h => (int)h["idHistorico_operaciones"] == (int)r["idHistoricoOperaciones"] && (int)h["idOFs_Operaciones_Valor"] == (int)c["id"]
                        && !string.IsNullOrEmpty((string)h["valor"]))?["valor"]?.DeepClone();
                    return v;
                })) })));
            // The runs of the machine with what they made and the quality values recorded on them, newest first.
            app.MapGet("/XamarinApp/GetHistoricoProduccion/{idMaquina}/{idDb}", (int idMaquina) => Json(plant.Read(p => new JsonObject { ["data"] = Calidad.Array(p.List("historicoOperaciones")
                .Where(h => (int)h["idMaquina"] == idMaquina).OrderByDescending(h => (string)h["inicio"]).Select(h => Calidad.Produccion(p, h))) })));
            app.MapGet("/XamarinApp/getNumValoresCalidad/{idOperacion}/{nSerie}", (int idOperacion) => Json(plant.Read(p => p.List("calidadCaracteristicas").Count(c => (int)c["idOperacion"] == idOperacion))));
            app.MapPost("/XamarinApp/getHistoricoCalidadPadre", (JsonObject r) => Json(plant.Read(p => Calidad.HistoricoPadre(p, r))));
            app.MapPost("/XamarinApp/getHistoricoCalidadPiezas", (JsonObject r) => Json(plant.Read(p => Calidad.HistoricoPiezas(p, r))));
            app.MapPost("/XamarinApp/getHistoricoCalidadCotas", (JsonObject r) => Json(plant.Read(p => Calidad.HistoricoCotas(p, r))));
            app.MapGet("/XamarinApp/getdatosSerieUtillaje/{ids?}", (string ids) => Json(plant.Read(p => Calidad.Utillajes(p, ids))));
            app.MapPost("/XamarinApp/Set_ValoresCalidadHistorico", (JsonObject r) => Calidad.Escribir(plant, p => Calidad.RevisarCotas(p, r, false)));
            app.MapPost("/XamarinApp/Validar_ValoresCalidadHistorico", (JsonObject r) => Calidad.Escribir(plant, p => Calidad.RevisarCotas(p, r, true)));
            app.MapPost("/XamarinApp/Validar_ValoresCalidadHistoricoPiezas", (JsonObject r) => Calidad.Escribir(plant, p => Calidad.ValidarPiezasResponsable(p, r)));
            app.MapPost("/XamarinApp/Validar_ValoresCalidadHistoricoPadre", (JsonObject r) => Calidad.Escribir(plant, p => Calidad.ValidarPiezasResponsable(p, r)));
            app.MapPost("/XamarinApp/SetValoresAuditoriaHistorico", (JsonObject r) => Calidad.Escribir(plant, p => Calidad.Auditoria(p, r)));
            app.MapPost("/XamarinApp/uploadImages", (HttpRequest request) => Calidad.Subir(plant, request));
            app.MapGet("/XamarinApp/Get_ImagenesHistoricoValoresCalidad/{imagen}", (string imagen) => Calidad.Imagen(plant, imagen));
            // Documents, manuals, maintenance, notes, incidents, alarms, programs
            app.MapPost("/XamarinApp/Get_MantenimientosRecientes_Xamarin", (JsonObject body) => Documentos.Recientes(plant, body, 3600));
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

        // The entries out of the workshop whose ids the app sends (",1,2") take the date now; an exit starts a new trip.
        static IResult FueraTaller(Plant plant, JsonObject body, string fecha)
        {
            var ids = HistoricoMaquinasDatos.Ids((string)body["idPlanificados"]);
            plant.Write(p =>
            {
                foreach (var f in p["fueraTaller"].AsArray().OfType<JsonObject>().Where(f => ids.Contains((int)f["id"])))
                {
                    if (fecha == "fechaSalida") f["fechaEntrada"] = null;
                    f[fecha] = Plant.Date(System.DateTime.Now);
                }
            });
            return Results.Ok();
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

        // Machines: a picture of an operation's run is kept (its id is the answer).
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
