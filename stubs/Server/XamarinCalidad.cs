// The plant server's replacement: XamarinCalidad/* (quality: an operation's characteristics and limits, the values
// recorded on its pieces, their validation and pictures). A recorded value (historicoValoresCalidad) is kept as the
// app's ValorHistoricoCalidad reads it: the piece's number (frecuencia), the value, whether it is validated and out of
// limits, who measured and validated it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using static FendaFen.Server.PlantServer;

namespace FendaFen.Server
{
    public static class XamarinCalidad
    {
        public static void Map(WebApplication app, Plant plant)
        {
            app.MapPost("/XamarinCalidad/Get_ConfiguracionCalidadOperacion", (JsonObject r) => Json(plant.Read(p =>
                new JsonArray(p.List("calidadConfiguracion").Where(c => (int)c["idOperacion"] == (int)r["idOperacion"]).Select(c => c.DeepClone()).ToArray()))));
            app.MapPost("/XamarinCalidad/Get_ValoresCalidad", (JsonObject r) => Json(plant.Read(p =>
                Calidad.Array(p.List("calidadCaracteristicas").Where(c => (int)c["idOperacion"] == (int)r["idOperacion"]).Select(c => Calidad.Valor(p, c, (int)r["idHistoricoOperaciones"]))))));
            // Every characteristic of the operations of the same work order, the operation's own marked EsCotaActual.
            app.MapGet("/XamarinCalidad/Get_TodosValoresCalidad/{idOperacion}", (int idOperacion) => Json(plant.Read(p =>
                Calidad.Array(Calidad.OperacionesOF(p, idOperacion).SelectMany(o => p.List("calidadCaracteristicas").Where(c => (int)c["idOperacion"] == (int)o["id"])
                    .Select(c => Calidad.Valor(p, c, (int?)p.List("historicoOperaciones").LastOrDefault(h => (int)h["idOperacion"] == (int)o["id"])?["id"] ?? 0, idOperacion)))))));
            // The time frequencies (minutes) of the operation's characteristics measured by time.
            app.MapGet("/XamarinCalidad/Get_Tiempo_Calidad/{idOperacion}", (int idOperacion) => Json(plant.Read(p => Calidad.Array(p.List("calidadCaracteristicas")
                .Where(c => (int)c["idOperacion"] == idOperacion && (int?)c["tipoFrecuencia"] == 2).Select(c => (int)c["frecuenciaMinutos"]).Distinct().Select(m => JsonValue.Create(m))))));
            // A serial piece: the characteristics on the run that made it on the machine, and every characteristic of its work
            // order on the runs of the same piece.
            app.MapGet("/XamarinCalidad/get_valores_calidad_seriado/{idOperacion}/{nSerie}/{idMaquina}", (int idOperacion, string nSerie, int idMaquina) => Json(plant.Read(p =>
                Calidad.Array(p.List("calidadCaracteristicas").Where(c => (int)c["idOperacion"] == idOperacion).Select(c => Calidad.Valor(p, c, (int?)p.List("historicoOperaciones")
                    .LastOrDefault(h => (int)h["idOperacion"] == idOperacion && (string)h["nSerie"] == nSerie && (int)h["idMaquina"] == idMaquina)?["id"] ?? 0))))));
            app.MapGet("/XamarinCalidad/getTodosValoresCalidadSeriado/{idOperacion}/{nSerie}", (int idOperacion, string nSerie) => Json(plant.Read(p =>
                Calidad.Array(Calidad.OperacionesOF(p, idOperacion).SelectMany(o => p.List("calidadCaracteristicas").Where(c => (int)c["idOperacion"] == (int)o["id"])
                    .Select(c => Calidad.Valor(p, c, (int?)p.List("historicoOperaciones").LastOrDefault(h => (int)h["idOperacion"] == (int)o["id"] && (string)h["nSerie"] == nSerie)?["id"] ?? 0, idOperacion)))))));
            app.MapGet("/XamarinCalidad/get_ultimas_validadas_seriado/{idMaquina}/{idHistoricoOperaciones}", (int idMaquina) => Json(plant.Read(p =>
                Calidad.UltimasValidadas(p, h => (int)h["idMaquina"] == idMaquina && !string.IsNullOrEmpty((string)h["nSerie"])))));
            app.MapPost("/XamarinCalidad/Get_HistoricoValoresCalidad", (JsonObject r) => Json(plant.Read(p =>
                Calidad.Array(Calidad.Registros(p).Where(v => (int)v["idHistorico_operaciones"] == (int)r["idHistoricoOperaciones"] && (int)v["idMaquina"] == (int)r["idMaquina"])))));
            app.MapGet("/XamarinCalidad/CargarTodosHistoricoValoresCalidad/{idOperacion}/{nSerie}", (int idOperacion, string nSerie) => Json(plant.Read(p =>
            {
                var historicos = p.List("historicoOperaciones").Where(h => Calidad.OperacionesOF(p, idOperacion).Any(o => (int)o["id"] == (int)h["idOperacion"])
                    && (nSerie == "-" || (string)h["nSerie"] == nSerie)).Select(h => (int)h["id"]).ToHashSet();
                return Calidad.Array(Calidad.Registros(p).Where(v => historicos.Contains((int)v["idHistorico_operaciones"])));
            })));
            // The serial numbers of the measuring tools (utillajes) that the characteristics name.
            app.MapGet("/XamarinCalidad/getdatosSerieUtillaje/{ids?}", (string ids) => Json(plant.Read(p => Calidad.Utillajes(p, ids))));
            // The pieces to measure that the app computes from the frequencies, still without a value.
            app.MapPost("/XamarinCalidad/Crear_ValoresCalidad", (JsonObject r) => Calidad.Escribir(plant, p =>
            {
                var lista = Calidad.Lista(p);
                var nuevos = JsonNode.Parse((string)r["dt"]).AsArray().OfType<JsonObject>().ToList();
                foreach (var v in nuevos)
                {
                    v["id"] = Plant.NextId(lista);
                    v["fecha"] = Calidad.Fecha(v["fecha"]);
                    lista.Add(v.DeepClone());
                }
                return nuevos.Count;
            }));
            // Saving or validating a piece's values: each ValorCalidad sets the value of its piece (frecuencia).
            app.MapPost("/XamarinCalidad/Set_ValoresCalidad", (JsonObject r) => Calidad.Escribir(plant, p =>
                Calidad.Medidas(r).Count(v => Calidad.Guardar(p, v, (string)v["frecuencia"]) != null)));
            // Validating every piece still waiting (ValidarTodas) or those up to this one (ValidarAnterior) with the values given.
            app.MapPost("/XamarinCalidad/ValidarTodas_ValoresCalidad", (JsonObject r) => Calidad.Escribir(plant, p => Calidad.ValidarPendientes(p, r, int.MaxValue)));
            app.MapPost("/XamarinCalidad/ValidarAnterior_ValoresCalidad", (JsonObject r) => Calidad.Escribir(plant, p => Calidad.ValidarPendientes(p, r, null)));
            // Dropping the pieces not validated yet of the operation on the machine: how many.
            app.MapPost("/XamarinCalidad/Eliminar_HistoricoValoresCalidad", (JsonObject r) => Calidad.Escribir(plant, p =>
            {
                var lista = Calidad.Lista(p);
                var pendientes = lista.OfType<JsonObject>().Where(v => (int)v["idHistorico_operaciones"] == (int)r["idHistoricoOperaciones"]
                    && (int)v["idMaquina"] == (int)r["idMaquina"] && (bool?)v["validada"] != true).ToList();
                pendientes.ForEach(v => lista.Remove(v));
                return pendientes.Count;
            }));
            // The measurements by time due on the operation's run on the machine (one every frecuenciaMinutos since the run began),
            // or one more now (Crear_CotaCalidad_Tiempo); those not there yet wait for their values.
            app.MapPost("/XamarinCalidad/Crear_ValoresCalidad_Tiempo", (JsonObject r) => Calidad.Escribir(plant, p => Calidad.MedicionesTiempo(p, r, false)));
            app.MapPost("/XamarinCalidad/Crear_CotaCalidad_Tiempo", (JsonObject r) => Calidad.Escribir(plant, p => Calidad.MedicionesTiempo(p, r, true)));
            // A new operator or tool on the run (reset in the operation's settings): its pieces waiting are dropped, to be
            // counted again from the last validated one.
            app.MapPost("/XamarinCalidad/crear_frecuencias_teoricas", (JsonObject r) => Calidad.Escribir(plant, p =>
            {
                var run = p.OperacionActual((int)r["idMaquina"]);
                if ((bool?)r["resetearEnCambioOperario"] == true || (bool?)r["cambioDeHerramienta"] == true)
                    Calidad.Registros(p).Where(v => (int)v["idHistorico_operaciones"] == ((int?)run?["id"] ?? 0) && (bool?)v["validada"] != true).ToList().ForEach(v => Calidad.Lista(p).Remove(v));
                return 1;
            }));
            // The serial number of the operation's open runs' pieces waiting.
            app.MapGet("/XamarinCalidad/actualizar_frecuencias_teoricas/{idOperacion}/{nSerie}", (int idOperacion, string nSerie) => Calidad.Escribir(plant, p =>
                Calidad.Registros(p).Where(v => (bool?)v["validada"] != true && Calidad.Run(p, v) is JsonObject h && (int)h["idOperacion"] == idOperacion && h["fin"] == null)
                    .Count(v => (v["nSerie"] = nSerie) != null)));
            // A serial piece's number in its operation: its place among the serial numbers the operation's runs made.
            app.MapGet("/XamarinCalidad/get_posicion_pieza/{idOperacion}/{nSerie}/{idMaquina}", (int idOperacion, string nSerie) => Json(plant.Read(p =>
                JsonValue.Create(p.List("historicoOperaciones").Where(h => (int)h["idOperacion"] == idOperacion).OrderBy(h => (string)h["inicio"])
                    .Select(h => (string)h["nSerie"]).Distinct().ToList().IndexOf(nSerie) + 1))));
            app.MapPost("/XamarinCalidad/uploadImages", (HttpRequest request) => Calidad.Subir(plant, request));
            app.MapGet("/XamarinCalidad/Get_ImagenesHistoricoValoresCalidad/{imagen}", (string imagen) => Calidad.Imagen(plant, imagen));
            app.MapGet("/XamarinCalidad/get_ultimas_validadas/{idOperacion}", (int idOperacion) => Json(plant.Read(p =>
                Calidad.UltimasValidadas(p, h => (int)h["idOperacion"] == idOperacion))));
        }
    }

    // The quality data that the XamarinCalidad and XamarinApp paths share.
    public static class Calidad
    {
        public static JsonArray Array(IEnumerable<JsonNode> nodes) => new JsonArray(nodes.Select(n => n.DeepClone()).ToArray());

        // A write and its answer (how many values it wrote, as the app parses it, or what it made).
        public static IResult Escribir(Plant plant, Func<JsonObject, JsonNode> cambio)
        {
            JsonNode answer = null;
            plant.Write(p => answer = cambio(p));
            return Json(answer);
        }

        public static JsonArray Utillajes(JsonObject p, string ids)
            => Array(p.List("utillajesNSerie").Where(u => (ids ?? "").Split(',').Contains(((int)u["idConsumible"]).ToString())));

        public static JsonArray Lista(JsonObject p) => (JsonArray)(p["historicoValoresCalidad"] ??= new JsonArray());

        public static IEnumerable<JsonObject> Registros(JsonObject p) => p.List("historicoValoresCalidad");

        public static JsonObject Usuario(JsonObject p, int id) => p.List("usuarios").FirstOrDefault(u => (int)u["Id"] == id);

        // The operations of the work order that the operation belongs to.
        public static IEnumerable<JsonObject> OperacionesOF(JsonObject p, int idOperacion)
        {
            var of = p.List("operaciones").FirstOrDefault(o => (int)o["id"] == idOperacion)?["idOF"];
            return p.List("operaciones").Where(o => of != null && (int)o["idOF"] == (int)of);
        }

        // What a characteristic has when the plant does not say: no tool, counted by piece, no frequency (-1) ...
        static readonly (string, JsonNode)[] defectos = { ("icono", ""), ("icono64", ""), ("nombreControl", ""), ("nombreTolerancia", ""), ("unidades", ""),
            ("funcion", ""), ("ruta", ""), ("utillaje", -1), ("utillajeNombre", "-"), ("idUtillajeNSerie", -1), ("tipoFrecuencia", 1), ("valorVariable", ""), ("importanciaCaracteristica", ""),
            ("frecuencia1_cant", -1), ("frecuencia2_cant", -1), ("frecuencia3_cant", -1), ("frecuencia4_cant", -1), ("frecuencia5_cant", -1) };

        // A characteristic as the app's ValorCalidad reads it, for a run of its operation (historicoOperaciones).
        public static JsonObject Valor(JsonObject p, JsonObject c, int idHistoricoOperaciones, int? idOperacionActual = null)
        {
            var v = (JsonObject)c.DeepClone();
            var operacion = p.List("operaciones").First(o => (int)o["id"] == (int)c["idOperacion"]);
            v["idOFs_Operaciones_Valor"] = (int)c["id"];
            v["idHistoricoOperaciones"] = idHistoricoOperaciones;
            v["cantidad"] = (int)operacion["cantidad"];
            v["ordenOperacion"] = int.Parse((string)operacion["secuencia"]);
            v["EsCotaActual"] = idOperacionActual == null || idOperacionActual == (int)c["idOperacion"];
            foreach (var (campo, valor) in defectos) v[campo] ??= valor.DeepClone();
            return v;
        }

        public static IEnumerable<JsonObject> Medidas(JsonObject r) => JsonNode.Parse((string)r["listaValoresJ"]).AsArray().OfType<JsonObject>();

        // Writes a ValorCalidad's measure on its piece (frecuencia) of the run, creating the piece if it was not waiting.
        public static JsonObject Guardar(JsonObject p, JsonObject v, string frecuencia)
        {
            var lista = Lista(p);
            var registro = lista.OfType<JsonObject>().FirstOrDefault(h => (int)h["idHistorico_operaciones"] == (int)v["idHistoricoOperaciones"]
                && (int)h["idOFs_Operaciones_Valor"] == (int)v["idOFs_Operaciones_Valor"] && (string)h["frecuencia"] == frecuencia);
            if (registro == null)
            {
                var historico = p.List("historicoOperaciones").FirstOrDefault(h => (int)h["id"] == (int)v["idHistoricoOperaciones"]);
                registro = new JsonObject { ["id"] = Plant.NextId(lista), ["idMaquina"] = (int?)historico?["idMaquina"] ?? 0, ["idHistorico_operaciones"] = (int)v["idHistoricoOperaciones"],
                    ["idOFs_Operaciones_Valor"] = (int)v["idOFs_Operaciones_Valor"], ["frecuencia"] = frecuencia, ["tipoFrecuencia"] = v["tipoFrecuencia"]?.DeepClone() };
                lista.Add(registro);
            }
            registro["valor"] = (string)v["Medicion"];
            registro["fecha"] = Fecha(v["fecha"]) ?? Plant.Date(DateTime.Now);
            foreach (var campo in new[] { "valorFueraLimites", "validada", "idOperario", "idOperarioValidacion", "observacionResponsable", "foto", "esPrimera", "idUtillajeNSerie" })
                registro[campo] = v[campo]?.DeepClone();
            registro["fechaValidacion"] = Fecha(v["fechaValidada"]);
            return registro;
        }

        // A date the app sends, as the plant keeps dates.
        public static string Fecha(JsonNode fecha) => fecha == null ? null : Plant.Date(DateTime.Parse((string)fecha));

        // The pieces of the run still waiting for validation (up to the given piece, or every one) get the values given.
        public static int ValidarPendientes(JsonObject p, JsonObject r, int? hasta)
        {
            int n = 0;
            foreach (var v in Medidas(r))
                foreach (var pendiente in Registros(p).Where(h => (int)h["idHistorico_operaciones"] == (int)v["idHistoricoOperaciones"]
                    && (int)h["idOFs_Operaciones_Valor"] == (int)v["idOFs_Operaciones_Valor"] && (bool?)h["validada"] != true
                    && int.Parse((string)h["frecuencia"]) <= (hasta ?? int.Parse((string)v["frecuencia"]))).ToList())
                {
                    Guardar(p, v, (string)pendiente["frecuencia"]);
                    n++;
                }
            return n;
        }

        // The pieces validated on the runs that the filter takes, newest first, one row per piece.
        public static JsonArray UltimasValidadas(JsonObject p, Func<JsonObject, bool> historicos)
        {
            var filas = new List<JsonObject>();
            foreach (var h in p.List("historicoOperaciones").Where(historicos))
            {
                var operacion = p.List("operaciones").First(o => (int)o["id"] == (int)h["idOperacion"]);
                var of = p.List("ofs").First(o => (int)o["id"] == (int)operacion["idOF"]);
                foreach (var pieza in Registros(p).Where(v => (int)v["idHistorico_operaciones"] == (int)h["id"] && (bool?)v["validada"] == true).GroupBy(v => (string)v["frecuencia"]))
                {
                    var ultima = pieza.OrderBy(v => (string)v["fechaValidacion"]).Last();
                    var usuario = Usuario(p, (int?)ultima["idOperarioValidacion"] ?? 0);
                    filas.Add(new JsonObject
                    {
                        ["nombreOF"] = of["numero"]?.DeepClone(), ["pieza"] = of["pieza"]?.DeepClone(), ["parte"] = of["parte"]?.DeepClone(), ["ruta"] = "",
                        ["operacion"] = operacion["nombre"]?.DeepClone(), ["numPieza"] = int.Parse(pieza.Key), ["colada"] = h["colada"]?.DeepClone(),
                        ["lote"] = h["lote"]?.DeepClone(), ["nSerie"] = h["nSerie"]?.DeepClone(),
                        ["operario"] = usuario == null ? "" : (string)usuario["Nombre"] + " " + (string)usuario["Apellido1"],
                        ["cotasOK"] = pieza.Count(v => (bool?)v["valorFueraLimites"] != true) + "/" + pieza.Count(),
                        ["fechaValidacion"] = ultima["fechaValidacion"]?.DeepClone(), ["idOperacion"] = (int)h["idOperacion"], ["idHistorico_Operaciones"] = (int)h["id"],
                    });
                }
            }
            return Array(filas.OrderByDescending(f => (string)f["fechaValidacion"]));
        }

        // The quality history (XamarinApp/getHistoricoCalidad...): the measured pieces of each operation, grouped by run and
        // piece; a supervisor's revision (medicionResponsable, validadaResponsable ...) is kept beside the operator's value.
        static IEnumerable<IGrouping<(int, string), JsonObject>> Piezas(JsonObject p, int idOperacion) => Registros(p)
            .Where(v => (bool?)v["validada"] == true && Historico(p, (int)v["idHistorico_operaciones"]) is JsonObject h && (int)h["idOperacion"] == idOperacion)
            .GroupBy(v => ((int)v["idHistorico_operaciones"], (string)v["frecuencia"]));

        static JsonObject Historico(JsonObject p, int id) => p.List("historicoOperaciones").FirstOrDefault(h => (int)h["id"] == id);

        static JsonObject Caracteristica(JsonObject p, JsonObject v) => p.List("calidadCaracteristicas").First(c => (int)c["id"] == (int)v["idOFs_Operaciones_Valor"]);

        static bool Mal(JsonObject v) => (bool?)v["valorFueraLimites"] == true;

        public static JsonArray HistoricoPadre(JsonObject p, JsonObject r) => Array(p.List("operaciones").Select(o =>
        {
            var piezas = Piezas(p, (int)o["id"]).ToList();
            if (piezas.Count == 0) return null;
            var of = p.List("ofs").First(f => (int)f["id"] == (int)o["idOF"]);
            var h = Historico(p, piezas.Max(g => g.Key.Item1));
            return new JsonObject
            {
                ["OF"] = of["numero"]?.DeepClone(), ["idOFs_Operacion"] = (int)o["id"], ["Pieza"] = of["pieza"]?.DeepClone(), ["Parte"] = of["parte"]?.DeepClone(),
                ["Operacion"] = o["nombre"]?.DeepClone(), ["Lote"] = h["lote"]?.DeepClone(), ["Colada"] = h["colada"]?.DeepClone(), ["NSerie"] = h["nSerie"]?.DeepClone(),
                ["operario"] = p.NombreOperario((int)h["numOperario"]), ["fechaFin"] = h["fin"]?.DeepClone(),
                ["correctas"] = piezas.Count(g => !g.Any(Mal)).ToString(), ["incorrectas"] = piezas.Count(g => g.Any(Mal)).ToString(),
            };
        }).Where(f => f != null && ((bool?)r["incorrectas"] != true || (string)f["incorrectas"] != "0")
            && new[] { "OF", "Pieza", "Parte", "Operacion" }.Any(k => ((string)f[k] ?? "").Contains((string)r["palabraBuscar"] ?? "", StringComparison.OrdinalIgnoreCase))));

        public static JsonArray HistoricoPiezas(JsonObject p, JsonObject r) => Array(Piezas(p, (int)r["idOfs_Operacion"]).Select(g =>
        {
            var h = Historico(p, g.Key.Item1);
            var criticos = g.Where(v => (bool?)Caracteristica(p, v)["critico"] == true).ToList();
            var ultima = g.OrderBy(v => (string)v["fechaValidacion"]).Last();
            var validador = Usuario(p, (int?)ultima["idOperarioValidacion"] ?? 0);
            return new JsonObject
            {
                ["cantidad"] = g.Key.Item2 + "/" + (int)p.List("operaciones").First(o => (int)o["id"] == (int)h["idOperacion"])["cantidad"] + (g.Any(v => (bool?)v["auditoria"] == true) ? "(A)" : ""),
                ["valores"] = string.Join(",", g.Select(v => (int)v["id"])), ["frecuencia"] = int.Parse(g.Key.Item2), ["idOFs_Operacion"] = (int)h["idOperacion"],
                ["esPrimeraPiezaOk"] = g.Any(v => (bool?)v["esPrimera"] == true), ["pintarRojo"] = criticos.Any(Mal), ["pintarNaranja"] = !criticos.Any(Mal) && g.Any(Mal),
                ["operario"] = validador == null ? (string)r["textoDesatendido"] : (string)validador["Nombre"] + " " + (string)validador["Apellido1"],
                ["criticosOk"] = criticos.Count(v => !Mal(v)) + "/" + criticos.Count, ["otrosOk"] = g.Except(criticos).Count(v => !Mal(v)) + "/" + g.Except(criticos).Count(),
                ["totalOk"] = g.Count(v => !Mal(v)) + "/" + g.Count(), ["fechaValidacion"] = ultima["fechaValidacion"]?.DeepClone(),
                ["observacionResponsable"] = ultima["observacionResponsable"]?.DeepClone(), ["validadas"] = g.All(v => (int?)v["validadaResponsable"] == 1),
                ["sinValidar"] = g.Any(v => (int?)v["validadaResponsable"] != 1), ["idMaquina"] = (int)h["idMaquina"], ["nombreMaquina"] = p.Maquina((int)h["idMaquina"])?["nombre"]?.DeepClone(),
            };
        }).OrderBy(f => (int)f["idMaquina"]).ThenBy(f => (int)f["frecuencia"]));

        // The characteristics of a piece with its values (the records that the piece's row named).
        public static JsonArray HistoricoCotas(JsonObject p, JsonObject r)
        {
            var ids = ((string)r["idsValores"] ?? "").Split(',');
            return Array(Registros(p).Where(v => ids.Contains(((int)v["id"]).ToString())).Select(v =>
            {
                var c = Valor(p, Caracteristica(p, v), (int)v["idHistorico_operaciones"]);
                var fila = new JsonObject
                {
                    ["idMaquina"] = v["idMaquina"]?.DeepClone(), ["critico"] = (bool?)c["critico"] ?? false, ["valor"] = c["valor"]?.DeepClone(), ["icono64"] = "",
                    ["valorNominal"] = c["valorNominal"]?.DeepClone() ?? 0, ["toleranciaMin"] = c["toleranciaMin"]?.DeepClone() ?? 0, ["toleranciaMax"] = c["toleranciaMax"]?.DeepClone() ?? 0,
                    ["utillajeNombre"] = c["utillajeNombre"]?.DeepClone(), ["idUtillaje"] = c["utillaje"]?.DeepClone(), ["dejaImagen"] = (bool?)c["dejaImagen"] ?? false,
                    ["tipoValor"] = c["tipoValor"]?.DeepClone(), ["esFuncion"] = false, ["esFuncionEnabled"] = true, ["funcion"] = "", ["orden"] = c["orden"]?.DeepClone(), ["frecuencia"] = int.Parse((string)v["frecuencia"]),
                    ["medicion"] = v["valor"]?.DeepClone(), ["medicionResponsable"] = (v["medicionResponsable"] ?? v["valor"])?.DeepClone(), ["validada"] = (bool?)v["validada"] == true ? 1 : 0,
                    ["editable"] = (int?)v["validadaResponsable"] != 1, ["esAuditoria"] = (bool?)v["auditoria"] == true, ["mostrarValoresFueraLimites"] = true,
                };
                foreach (var campo in new[] { "idHistorico_operaciones", "idOFs_Operaciones_Valor", "valorFueraLimites", "fecha", "fechaValidacionResponsable", "validadaResponsable",
                    "idUtillajeNSerie", "foto", "observacion", "observacionResponsable", "idOperarioResponsable", "idOperario" })
                    fila[campo] ??= v[campo]?.DeepClone();
                return fila;
            }).OrderBy(f => (int)f["orden"]));
        }

        // A supervisor's revision of a piece's values (GridTerceroHistoricoModel), validated or only saved.
        public static int RevisarCotas(JsonObject p, JsonObject r, bool validar) => Medidas(r).Count(v =>
        {
            var registro = Registros(p).FirstOrDefault(h => (int)h["idHistorico_operaciones"] == (int)v["idHistorico_operaciones"]
                && (int)h["idOFs_Operaciones_Valor"] == (int)v["idOFs_Operaciones_Valor"] && (string)h["frecuencia"] == ((int)v["frecuencia"]).ToString());
            if (registro == null) return false;
            foreach (var campo in new[] { "medicionResponsable", "observacionResponsable", "valorFueraLimites", "foto", "idUtillajeNSerie" })
                registro[campo] = v[campo]?.DeepClone();
            if (validar)
            {
                registro["validadaResponsable"] = 1;
                registro["fechaValidacionResponsable"] = Plant.Date(DateTime.Now);
                registro["idOperarioResponsable"] = v["idOperario"]?.DeepClone();
            }
            return true;
        });

        // A supervisor validates the records of the pieces chosen (ModelValidacionPiezas: a record's id, or every
        // record of an operation when the piece is -1).
        public static int ValidarPiezasResponsable(JsonObject p, JsonObject r) => Medidas(r).Sum(m => Registros(p)
            .Where(v => (int)m["frecuencia"] == -1 ? Piezas(p, (int)m["idOfs_Operacion"]).Any(g => g.Contains(v)) : (int)v["id"] == (int)m["idOFs_Operaciones_Valor"])
            .Where(v => (int?)v["validadaResponsable"] != 1).ToList().Count(v =>
            {
                v["validadaResponsable"] = 1;
                v["fechaValidacionResponsable"] = Plant.Date(DateTime.Now);
                v["idOperarioResponsable"] = m["idOperario"]?.DeepClone();
                v["observacionResponsable"] = m["observacionResponsable"]?.DeepClone();
                return true;
            }));

        // An audit of a piece of an operation run on a machine: a new record per characteristic, to measure; their ids.
        public static JsonArray Auditoria(JsonObject p, JsonObject r)
        {
            var h = p.List("historicoOperaciones").Last(x => (int)x["idOperacion"] == (int)r["idOfs_Operacion"] && (int)x["idMaquina"] == (int)r["idMaquina"]);
            var lista = Lista(p);
            return Array(p.List("calidadCaracteristicas").Where(c => (int)c["idOperacion"] == (int)r["idOfs_Operacion"]).ToList().Select(c =>
            {
                var registro = new JsonObject { ["id"] = Plant.NextId(lista), ["idMaquina"] = (int)h["idMaquina"], ["idHistorico_operaciones"] = (int)h["id"], ["idOFs_Operaciones_Valor"] = (int)c["id"],
                    ["frecuencia"] = ((int)r["frecuencia"]).ToString(), ["validada"] = true, ["auditoria"] = true, ["fecha"] = Plant.Date(DateTime.Now), ["fechaValidacion"] = Plant.Date(DateTime.Now), ["idUtillajeNSerie"] = -1 };
                lista.Add(registro);
                return new JsonObject { ["valor_id"] = (int)registro["id"] };
            }));
        }

        // The pieces waiting for validation on a machine (Hmi/cargarPiezasSinValidar...): each finished execution of a
        // run not validated yet, with the pieces its time makes at the operation's cycle time.
        static IEnumerable<(JsonObject proceso, JsonObject operacion, JsonObject of, int segundos, int piezas)> SinValidar(JsonObject p, int idMaquina) => p.List("historicoProcesos")
            .Where(h => (int)h["idMaquina"] == idMaquina && (int)h["idProcesos_Tipo"] == 1 && h["fin"] != null && Historico(p, (int)h["idHistoricoOperaciones"]) != null
                && !p.List("validacionesCalidad").Any(v => (int)v["idHistorico_Procesos"] == (int)h["id"]))
            .Select(h =>
            {
                var o = p.List("operaciones").First(x => (int)x["id"] == (int)Historico(p, (int)h["idHistoricoOperaciones"])["idOperacion"]);
                int segundos = (int)(DateTime.Parse((string)h["fin"]) - DateTime.Parse((string)h["inicio"])).TotalSeconds;
                return (h, o, p.List("ofs").First(f => (int)f["id"] == (int)o["idOF"]), segundos, segundos / Math.Max(1, (int)o["tiempoEstimado"]));
            });

        // A piece of an operation planned on a line (its idPlanificado) comes with its line, detailed.
        public static JsonObject PiezasSinValidar(JsonObject p, JsonObject r) => new JsonObject { ["data"] = Array(SinValidar(p, int.Parse((string)r["idMaquina"])).Select(x =>
        {
            var pieza = new JsonObject
            {
                ["idOperacion"] = (int)x.operacion["id"], ["idHistorico_Procesos"] = (int)x.proceso["id"], ["nombrePieza"] = x.of["pieza"]?.DeepClone(), ["nombrePrograma"] = x.operacion["nombre"]?.DeepClone(),
                ["tiempoEjecucion"] = x.segundos, ["cantidad"] = x.piezas, ["fechaIni"] = x.proceso["inicio"]?.DeepClone(), ["fechaFin"] = x.proceso["fin"]?.DeepClone(),
                ["numeroOF"] = x.of["numero"]?.DeepClone(), ["parte"] = x.operacion["nombre"]?.DeepClone(), ["idPlanificado"] = (int?)x.operacion["idPlanificado"] ?? 0, ["visible"] = true, ["resumen"] = false, ["ocultado"] = false,
            };
            if (x.operacion["idPlanificado"] != null) pieza["detallado"] = true;
            return pieza;
        })) };

        public static JsonObject PiezasSinValidarResumen(JsonObject p, JsonObject r) => new JsonObject { ["data"] = Array(SinValidar(p, int.Parse((string)r["idMaquina"]))
            .GroupBy(x => (int)x.operacion["id"]).Select(g => new JsonObject
            {
                ["idOperacion"] = g.Key, ["nombrePieza"] = g.First().of["pieza"]?.DeepClone(), ["nombrePrograma"] = g.First().operacion["nombre"]?.DeepClone(), ["egoera"] = 1, ["idPlanificado"] = (int?)g.First().operacion["idPlanificado"] ?? 0,
                ["tiempoEjecucion"] = g.Sum(x => x.segundos), ["fechaIni"] = g.Min(x => (string)x.proceso["inicio"]), ["fechaFin"] = g.Max(x => (string)x.proceso["fin"]),
                ["numeroOF"] = g.First().of["numero"]?.DeepClone(), ["numeroOF1"] = g.First().of["numero"]?.DeepClone(), ["parte"] = g.First().operacion["nombre"]?.DeepClone(),
                ["porProducirTotal"] = (int)g.First().operacion["cantidad"], ["cantidadEstimadas"] = g.Sum(x => x.piezas),
                ["validados"] = p.List("validacionesCalidad").Where(v => (int)v["idOperacion"] == g.Key).Sum(v => (int)v["correctas"]),
            })) };

        // Validating the pieces: those of the executions named (idHistoricos, each correct or not), or every execution
        // waiting of the operations named with their correct and incorrect counts.
        public static int ValidarPiezas(JsonObject p, JsonObject r)
        {
            var validaciones = (JsonArray)(p["validacionesCalidad"] ??= new JsonArray());
            string[] Lista(string campo) => ((string)r[campo] ?? "").Split(',');
            var pendientes = SinValidar(p, int.Parse((string)r["idMaquina"])).ToList();
            var hechas = string.IsNullOrEmpty((string)r["idHistoricos"])
                ? pendientes.Where(x => Lista("idOperaciones").Contains(((int)x.operacion["id"]).ToString())).GroupBy(x => (int)x.operacion["id"]).SelectMany(g =>
                {
                    int i = System.Array.IndexOf(Lista("idOperaciones"), g.Key.ToString());
                    return g.Select((x, n) => (x, correctas: n == 0 ? int.Parse(Lista("correctos")[i]) : 0, incorrectas: n == 0 ? int.Parse(Lista("incorrectos")[i]) : 0));
                }).ToList()
                : pendientes.Where(x => Lista("idHistoricos").Contains(((int)x.proceso["id"]).ToString())).Select(x =>
                {
                    bool correcta = bool.Parse(Lista("egoeras")[System.Array.IndexOf(Lista("idHistoricos"), ((int)x.proceso["id"]).ToString())]);
                    return (x, correctas: correcta ? x.piezas : 0, incorrectas: correcta ? 0 : x.piezas);
                }).ToList();
            foreach (var (x, correctas, incorrectas) in hechas)
                validaciones.Add(new JsonObject { ["idHistorico_Procesos"] = (int)x.proceso["id"], ["idOperacion"] = (int)x.operacion["id"], ["correctas"] = correctas, ["incorrectas"] = incorrectas, ["fecha"] = Plant.Date(DateTime.Now) });
            return hechas.Count;
        }

        public static JsonObject Run(JsonObject p, JsonObject v) => Historico(p, (int)v["idHistorico_operaciones"]);

        public static int MedicionesTiempo(JsonObject p, JsonObject r, bool otra)
        {
            var run = p.OperacionActual((int)r["idMaquina"]);
            if (run == null || (int)run["idOperacion"] != (int)r["idOperacion"]) return 0;
            var lista = Lista(p);
            int creadas = 0;
            foreach (var c in p.List("calidadCaracteristicas").Where(c => (int)c["idOperacion"] == (int)r["idOperacion"] && (int?)c["tipoFrecuencia"] == 2).ToList())
            {
                var hechas = Registros(p).Where(v => (int)v["idHistorico_operaciones"] == (int)run["id"] && (int)v["idOFs_Operaciones_Valor"] == (int)c["id"]).Select(v => int.Parse((string)v["frecuencia"])).ToList();
                int debidas = otra ? hechas.DefaultIfEmpty(0).Max() + 1 : (int)(DateTime.Now - DateTime.Parse((string)run["inicio"])).TotalMinutes / (int)c["frecuenciaMinutos"] + 1;
                for (int n = 1; n <= debidas; n++)
                    if (!hechas.Contains(n))
                    {
                        lista.Add(new JsonObject { ["id"] = Plant.NextId(lista), ["idMaquina"] = (int)run["idMaquina"], ["idHistorico_operaciones"] = (int)run["id"], ["idOFs_Operaciones_Valor"] = (int)c["id"],
                            ["frecuencia"] = n.ToString(), ["tipoFrecuencia"] = 2, ["validada"] = false, ["fecha"] = Plant.Date(DateTime.Parse((string)run["inicio"]).AddMinutes((n - 1) * (int)c["frecuenciaMinutos"])),
                            ["idUtillajeNSerie"] = -1, ["nSerie"] = r["nSerie"]?.DeepClone(), ["colada"] = r["colada"]?.DeepClone(), ["lote"] = r["lote"]?.DeepClone() });
                        creadas++;
                    }
            }
            return creadas;
        }

        // A run as the production history (CotasCalidad) reads it.
        public static JsonObject Produccion(JsonObject p, JsonObject h)
        {
            var o = p.List("operaciones").First(x => (int)x["id"] == (int)h["idOperacion"]);
            var valores = Registros(p).Where(v => (int)v["idHistorico_operaciones"] == (int)h["id"] && (bool?)v["validada"] == true).ToList();
            return new JsonObject
            {
                ["id_operaciones_Tipos"] = o["idOperacion_Tipo"]?.DeepClone(), ["nombre"] = (string)p.List("ofs").First(f => (int)f["id"] == (int)o["idOF"])["numero"] + " - " + (string)o["nombre"],
                ["cantidadTotal"] = (int)o["cantidad"], ["hechos"] = (int)h["hechas"], ["cantidad"] = (int)h["hechas"] - (int)h["achatarradas"], ["edicion"] = 0, ["lote"] = 0,
                ["fechaIni"] = h["inicio"]?.DeepClone(), ["fechaFin"] = h["fin"]?.DeepClone() ?? Plant.Date(DateTime.Now), ["valor"] = valores.Count, ["valorFueraLimites"] = valores.Any(Mal),
                ["observacion"] = valores.Select(v => (string)v["observacionResponsable"]).LastOrDefault(t => !string.IsNullOrEmpty(t)) ?? "", ["textoIncidencia"] = "", ["fotoOperario"] = "",
            };
        }

        // A picture the app uploads (multipart "file"): kept in the plant under a new name, which the answer gives.
        public static IResult Subir(Plant plant, HttpRequest request)
        {
            var fichero = request.Form.Files.FirstOrDefault();
            if (fichero == null) return Results.BadRequest();
            using var datos = new MemoryStream();
            fichero.CopyTo(datos);
            string nombre = null;
            plant.Write(p =>
            {
                var imagenes = (JsonArray)(p["imagenesCalidad"] ??= new JsonArray());
                nombre = "calidad_" + (imagenes.Count + 1) + Path.GetExtension(fichero.FileName.Trim('"'));
                imagenes.Add(new JsonObject { ["nombre"] = nombre, ["base64"] = Convert.ToBase64String(datos.ToArray()) });
            });
            return Json(new JsonObject { ["error"] = false, ["code"] = 0, ["url"] = nombre });
        }

        // A picture as the app reads it: its bytes in base 64.
        public static IResult Imagen(Plant plant, string nombre)
        {
            var base64 = plant.Read(p => p.List("imagenesCalidad").FirstOrDefault(i => (string)i["nombre"] == nombre)?["base64"]);
            return base64 == null ? Results.NotFound() : Results.Text((string)base64);
        }
    }
}
