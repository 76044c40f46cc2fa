// The plant server's replacement: XamarinMenuHMI/* (the app's versions and the machine menu's forms).
using System;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Builder;
using static FendaFen.Server.PlantServer;

namespace FendaFen.Server
{
    public static class XamarinMenuHMI
    {
        public static void Map(WebApplication app, Plant plant)
        {
            // Start, session and settings
            app.MapGet("/XamarinMenuHMI/Get_Actualizaciones/{platform}", (string platform) => Json(plant.Read(p => p["versiones"]?[platform])));
            // Machines: the machine menu's forms of the offline stations and machining centres.
            app.MapPost("/XamarinMenuHMI/AsignarEstado", (JsonObject body) => Maquinas.CambiarEstado(plant, body, null));
            app.MapPost("/XamarinMenuHMI/TerminarEstado", (JsonObject body) => Maquinas.CambiarEstado(plant, body, p => 2));
            app.MapPost("/XamarinMenuHMI/AchatarrarPieza", (JsonObject body) => Maquinas.Achatarrar(plant, body));
            app.MapPost("/XamarinMenuHMI/Add_imagen_operacion", (HttpRequest request) => XamarinApp.AddImagen(plant, request));
            app.MapGet("/XamarinMenuHMI/Get_ImagenesOperacion/{idHistoricoOperaciones:int}", (int idHistoricoOperaciones) => XamarinApp.Imagen(plant, idHistoricoOperaciones));
            app.MapGet("/XamarinMenuHMI/Eliminar_ImagenesOperacion/{idHistoricoOperaciones:int}", (int idHistoricoOperaciones) =>
                XamarinApp.EliminarImagenes(plant, i => (int)i["idHistoricoOperaciones"] == idHistoricoOperaciones));
            // HMI and installations: the parameters that the operators enter on a machine, and a new value of one.
            app.MapPost("/XamarinMenuHMI/Get_maquinas_parametrosMaquinaById", (JsonObject body) => Json(plant.Read(p =>
                new JsonArray(p.List("parametrosMaquina").Where(m => (int)m["idMaquina"] == int.Parse((string)body["idMaquina"])).Select(m => m.DeepClone()).ToArray()))));
            app.MapPost("/XamarinMenuHMI/insert_HMIparametros", (JsonObject body) =>
            {
                int guardados = 0;
                plant.Write(p =>
                {
                    foreach (var parametro in p.List("parametrosMaquina").Where(m => (int)m["id"] == (int)body["idMaquinas_parametros"]))
                    {
                        parametro["valor"] = (string)body["valor"];
                        parametro["ultimaFecha"] = Plant.Date(DateTime.Parse((string)body["fecha"]));
                        parametro["idOperario"] = (int)body["idOperario"];
                        guardados++;
                    }
                });
                return Json(guardados);
            });
            // Planning and operations
            app.MapPost("/XamarinMenuHMI/asignar_OF_a_operacion", (System.Text.Json.Nodes.JsonObject body) => Perdidas.Asignar(plant, body));
            // The next operation from a machine's menu: its run ends with its pieces, and the plant's operations to start.
            app.MapPost("/XamarinMenuHMI/finalizarAsignacion", (JsonObject body) => Perdidas.Imputar(plant, body, true));
            app.MapPost("/XamarinMenuHMI/cargarOFsAsignarOperacionesTodas", (JsonObject body) => Json(plant.Read(p => Perdidas.Planificadas(p, body, false))));
            // Documents, manuals, maintenance, notes, incidents, alarms, programs
            app.MapPost("/XamarinMenuHMI/Get_MantenimientosRecientes_Xamarin", (JsonObject body) => Documentos.Recientes(plant, body));
        }
    }
}
