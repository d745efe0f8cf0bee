// Stand-in for the game's server, which is not rebuilt here: a plain in-memory server that lets
// GameItemTracker run. Start it with: dotnet run --project stubs/GameServerStub --urls http://localhost:5000
GameServerStub.Server.Create(args).Run();
