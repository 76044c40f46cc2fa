// The plant server's replacement: what the paths of documents, manuals and maintenance share (no path of its own).
// The files that the server hands out itself (manuals, maintenance documents) are under archivos/ beside seed.json;
// the plant's shared folder, which the app reads through SMB, is under smb/ (FENDAFEN_SMB).
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Http;

namespace FendaFen.Server
{
    public static class Documentos
    {
        // The file under archivos/ as base64; null when there is none.
        public static string Archivo(string ruta)
        {
            string path = Path.Combine(AppContext.BaseDirectory, "archivos", ruta ?? "");
            return ruta != null && File.Exists(path) ? Convert.ToBase64String(File.ReadAllBytes(path)) : null;
        }

        public static DateTime Fecha(JsonNode date) => date == null ? DateTime.Now : DateTime.Parse((string)date);

        // Seconds of execution of the machine since a moment.
        static int SegundosEjecucion(JsonObject p, int idMaquina, DateTime desde) => (int)p["historicoProcesos"].AsArray().OfType<JsonObject>()
            .Where(h => (int)h["idMaquina"] == idMaquina && (int)h["idProcesos_Tipo"] == 1)
            .Sum(h => Math.Max(0, (Fecha(h["fin"]) - (Fecha(h["inicio"]) > desde ? Fecha(h["inicio"]) : desde)).TotalSeconds));

        // The maintenance of the machine that the body names (XamarinApp/ and XamarinMenuHMI/Get_MantenimientosRecientes_Xamarin):
        // the time left in seconds, or in whole hours for XamarinApp's, which the maintenance list shows in hours.
        public static IResult Recientes(Plant plant, JsonObject body, int segundosUnidad = 1)
            => PlantServer.Json(plant.Read(p => new JsonObject { ["data"] = Mantenimientos(p, int.Parse((string)body["idMaquina"]), segundosUnidad) }));

        // The machine's maintenance as the app's itemMantenimiento reads it: the time left of those due after hours of
        // execution (idTipoFechaTiempo 2, 3) is counted from the execution since the last time it was done.
        public static JsonArray Mantenimientos(JsonObject p, int idMaquina, int segundosUnidad) => new JsonArray(p["mantenimientos"].AsArray().OfType<JsonObject>()
            .Where(m => (int)m["idMaquina"] == idMaquina).Select(m =>
            {
                var item = (JsonObject)m.DeepClone();
                item["nombreMantenimiento"] = m["nombre"]?.DeepClone();
                item["textoMantenimiento"] = m["texto"]?.DeepClone();
                item["tiempoRestante"] = (int)m["idTipoFechaTiempo"] == 1 ? null
                    : (int)Math.Floor(((int)m["horas"] * 3600 - SegundosEjecucion(p, idMaquina, Fecha(m["fechaUltimo"]))) / (double)segundosUnidad);
                return (JsonNode)item;
            }).ToArray());
    }
}
