// The plant server's replacement: XamarinPuestoOffline/* (the offline stations).
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using static FendaFen.Server.PlantServer;

namespace FendaFen.Server
{
    public static class XamarinPuestoOffline
    {
        public static void Map(WebApplication app, Plant plant)
        {
            // A process of the station changes its kind (stopped 2, running again as it was): the open process ends
            // and one of that kind goes on with the same operation. The answer is the station's alarms (none).
            app.MapGet("/XamarinPuestoOffline/Update_Procesos_Tipo/{idMaquina:int}/{idProceso:int}/{tipo:int}", (int idMaquina, int idProceso, int tipo) =>
            {
                plant.Write(p =>
                {
                    var proceso = p.List("historicoProcesos").FirstOrDefault(h => (int)h["id"] == idProceso && (int)h["idMaquina"] == idMaquina && h["fin"] == null);
                    if (proceso == null || tipo <= 0) return;
                    var ahora = Plant.Date(System.DateTime.Now);
                    proceso["fin"] = ahora;
                    var procesos = p["historicoProcesos"].AsArray();
                    procesos.Add(new JsonObject
                    {
                        ["id"] = Plant.NextId(procesos), ["idMaquina"] = idMaquina, ["idHistoricoOperaciones"] = proceso["idHistoricoOperaciones"]?.DeepClone(),
                        ["idProcesos_Tipo"] = tipo, ["inicio"] = ahora, ["fin"] = null, ["justificado"] = tipo != 2,
                    });
                });
                return Json(new JsonArray());
            });
        }
    }
}
