// The plant server's replacement: Instalaciones/* (the HMI page of an installation).
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using static FendaFen.Server.PlantServer;

namespace FendaFen.Server
{
    public static class Instalaciones
    {
        public static void Map(WebApplication app, Plant plant)
        {
            // The HMI page: one row per module of the installation, its value now and its last readings.
            app.MapGet("/Instalaciones/Get_instalaciones_temporal_byId_Xam/{id:int}", (int id) => Json(plant.Read(p => new JsonObject
            {
                ["data"] = new JsonArray(XamarinInstalaciones.Modulos(p, id).Select(m => (JsonNode)new JsonObject
                {
                    ["id"] = id, ["nombre"] = p.Maquina(id)["nombre"]?.DeepClone(), ["idReferencia"] = m["id"]?.DeepClone(), ["nombreCampo"] = m["nombre"]?.DeepClone(),
                    ["minimo"] = m["minimo"]?.DeepClone(), ["maximo"] = m["maximo"]?.DeepClone(), ["unidad"] = m["unidad"]?.DeepClone(), ["valor"] = m["valor"]?.DeepClone(),
                    ["valoresHistoricos"] = m["valoresHistoricos"]?.DeepClone(), ["fechas"] = m["fechas"]?.DeepClone(),
                }).ToArray()),
            })));
        }
    }
}
