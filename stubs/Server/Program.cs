// The plant server's replacement (a stand-in for the plant's REST server, which can't be had here).
// Start: dotnet run --project stubs/Server -- --urls http://127.0.0.1:5080
FendaFen.Server.PlantServer.Create(args).Run();
