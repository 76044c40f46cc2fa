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
            app.MapPost("/XamarinCalidad/Get_HistoricoValoresCalidad", (JsonObject r) => Json(plant.Read(p =>
                Calidad.Array(Calidad.Registros(p).Where(v => (int)v["idHistorico_operaciones"] == (int)r["idHistoricoOperaciones"] && (int)v["idMaquina"] == (int)r["idMaquina"])))));
            app.MapGet("/XamarinCalidad/CargarTodosHistoricoValoresCalidad/{idOperacion}/{nSerie}", (int idOperacion, string nSerie) => Json(plant.Read(p =>
            {
                var historicos = p.List("historicoOperaciones").Where(h => Calidad.OperacionesOF(p, idOperacion).Any(o => (int)o["id"] == (int)h["idOperacion"])
                    && (nSerie == "-" || (string)h["nSerie"] == nSerie)).Select(h => (int)h["id"]).ToHashSet();
                return Calidad.Array(Calidad.Registros(p).Where(v => historicos.Contains((int)v["idHistorico_operaciones"])));
            })));
            // The serial numbers of the measuring tools (utillajes) that the characteristics name.
            app.MapGet("/XamarinCalidad/getdatosSerieUtillaje/{ids?}", (string ids) => Json(plant.Read(p => Calidad.Array(
                p.List("utillajesNSerie").Where(u => (ids ?? "").Split(',').Contains(((int)u["idConsumible"]).ToString()))))));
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

        // A write whose answer is a number (how many values it wrote), as the app parses it.
        public static IResult Escribir(Plant plant, Func<JsonObject, int> cambio)
        {
            int n = 0;
            plant.Write(p => n = cambio(p));
            return Json(JsonValue.Create(n));
        }

        public static JsonArray Lista(JsonObject p) => (JsonArray)(p["historicoValoresCalidad"] ??= new JsonArray());

        public static IEnumerable<JsonObject> Registros(JsonObject p) => p.List("historicoValoresCalidad");

        public static JsonObject Usuario(JsonObject p, int id) => p.List("usuarios").FirstOrDefault(u => (int)u["Id"] == id);

        // The operations of the work order that the operation belongs to.
        public static IEnumerable<JsonObject> OperacionesOF(JsonObject p, int idOperacion)
        {
            var of = p.List("operaciones").FirstOrDefault(o => (int)o["id"] == idOperacion)?["idOF"];
            return p.List("operaciones").Where(o => of != null && (int)o["idOF"] == (int)of);
        }

        static readonly (string, JsonNode)[] defectos = { ("icono", ""), ("icono64", ""), ("nombreControl", ""), ("nombreTolerancia", ""), ("unidades", ""),
            ("funcion", ""), ("ruta", ""), ("utillaje", -1), ("utillajeNombre", "-"), ("idUtillajeNSerie", -1), ("tipoFrecuencia", 1), ("valorVariable", ""), ("importanciaCaracteristica", "") };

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
