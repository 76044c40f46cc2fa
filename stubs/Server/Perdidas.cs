// The plant server's replacement: Perdidas/*.
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using static FendaFen.Server.PlantServer;

namespace FendaFen.Server
{
    public static class Perdidas
    {
        public static void Map(WebApplication app, Plant plant)
        {
            // A1 start, session and settings
            // A2 machines
            // A3 HMI and installations
            // A4 planning and operations
            // A5 losses and stops
            // A6 quality
            // A7 consumables and tools
            // A8 documents, manuals, maintenance, notes, incidents, alarms, programs
        }
    }
}
