// Stand-in for the game's server, which is not rebuilt here. All state is in memory and is lost
// when it stops. It serves the REST routes of RestClient, the hub of GITSignalRHub and the web
// socket relay of SocketClient.
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using Microsoft.AspNetCore.SignalR;

namespace GameServerStub;

public record Player(string Id, string NickName, string Picture);

public record NewRoomModel(string CreatorId, string GameName, string[] ItemsIds);

public class ItemState
{
    public string ItemId { get; set; }
    public List<string> SelectByPlayers { get; set; } = [];

    /// <summary>
    /// Adds or removes the player on the item's entry, making the entry when it is missing.
    /// </summary>
    public static void Mark(List<ItemState> states, string itemId, string playerId, bool check)
    {
        var state = states.FirstOrDefault(s => s.ItemId == itemId);
        if (state == null) { states.Add(state = new ItemState { ItemId = itemId }); }
        state.SelectByPlayers.Remove(playerId);
        if (check) { state.SelectByPlayers.Add(playerId); }
    }
}

public class Room
{
    public string RoomId { get; set; }
    public string RoomConnectNumber { get; set; }
    public string CreatorId { get; set; }
    public string GameName { get; set; }
    public string[] ItemsIds { get; set; } = [];
    public List<Player> Players { get; set; } = [];
    public List<ItemState> ItemsStates { get; set; } = [];

    /// <summary>Ids of the players that have joined the hub room at least once.</summary>
    [JsonIgnore] public HashSet<string> Joined { get; } = [];
}

/// <summary>
/// A room of the web socket protocol: the settings of its first "init", its item states, its
/// players' info as they sent it, and its open sockets.
/// </summary>
public class SocketRoom
{
    public string GameName;
    public string ItemsIds;
    public List<ItemState> ItemsState = [];
    public Dictionary<string, JsonNode> Players = [];
    public List<WebSocket> Sockets = [];
}

public class Store
{
    public Dictionary<string, Player> Players { get; } = [];
    public Dictionary<string, Room> Rooms { get; } = [];
    public Dictionary<string, SocketRoom> SocketRooms { get; } = [];

    public Player Player(string id) => Players.GetValueOrDefault(id) ?? new Player(id, null, null);

    public Room Room(string roomId)
    {
        if (!Rooms.TryGetValue(roomId, out var room)) { Rooms[roomId] = room = new Room { RoomId = roomId }; }
        return room;
    }

    public static void AddPlayer(Room room, Player player)
    {
        room.Players.RemoveAll(p => p.Id == player.Id);
        room.Players.Add(player);
    }
}

public class GameHub(Store store) : Hub
{
    private string PlayerId => (string)Context.Items["playerId"];

    public async Task JoinRoom(string roomId, string playerId)
    {
        Context.Items["playerId"] = playerId;
        Player player;
        bool before;
        lock (store)
        {
            var room = store.Room(roomId);
            player = store.Player(PlayerId);
            Store.AddPlayer(room, player);
            before = !room.Joined.Add(player.Id);
        }
        Context.Items["roomId"] = roomId;
        await Groups.AddToGroupAsync(Context.ConnectionId, roomId);
        await Clients.Group(roomId).SendAsync("PlayerConnected", player);
        if (before) { await Clients.Group(roomId).SendAsync("PlayerReconnected", player.Id); }
    }

    public async Task LeaveRoom(string roomId)
    {
        Context.Items.Remove("roomId");
        await Groups.RemoveFromGroupAsync(Context.ConnectionId, roomId);
        await Left(roomId);
    }

    public override async Task OnDisconnectedAsync(Exception exception)
    {
        if (Context.Items.TryGetValue("roomId", out var roomId)) { await Left((string)roomId); }
    }

    private Task Left(string roomId)
    {
        lock (store) { store.Room(roomId).Players.RemoveAll(p => p.Id == PlayerId); }
        return Clients.Group(roomId).SendAsync("PlayerDisconnected", PlayerId);
    }

    public Task CheckItem(string roomId, string playerId, string itemId) => Mark(roomId, playerId, itemId, true);

    public Task UncheckItem(string roomId, string playerId, string itemId) => Mark(roomId, playerId, itemId, false);

    // The change goes to everyone in the room, the sender too: clients apply it only on this echo.
    private Task Mark(string roomId, string playerId, string itemId, bool check)
    {
        lock (store) { ItemState.Mark(store.Room(roomId).ItemsStates, itemId, playerId, check); }
        return Clients.Group(roomId).SendAsync(check ? "CheckItem" : "UncheckItem", playerId, itemId);
    }
}

public static class Server
{
    private static readonly SemaphoreSlim sending = new(1);

    public static WebApplication Create(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.Services.AddSingleton<Store>();
        builder.Services.AddSignalR();
        var app = builder.Build();
        var store = app.Services.GetRequiredService<Store>();

        app.MapPost("/api/players", (Player player) =>
        {
            lock (store) { store.Players[player.Id] = player; }
            return player;
        });

        app.MapPost("/api/rooms", (NewRoomModel model) =>
        {
            lock (store)
            {
                string number;
                do { number = RandomNumberGenerator.GetInt32(0, 1000000).ToString("D6"); }
                while (store.Rooms.Values.Any(r => r.RoomConnectNumber == number));
                var room = store.Room(Guid.NewGuid().ToString());
                room.RoomConnectNumber = number;
                room.CreatorId = model.CreatorId;
                room.GameName = model.GameName;
                room.ItemsIds = model.ItemsIds ?? [];
                Store.AddPlayer(room, store.Player(model.CreatorId));
                return room;
            }
        });

        app.MapPost("/api/rooms/{number}/players/{playerId}", (string number, string playerId) =>
        {
            lock (store)
            {
                var room = store.Rooms.Values.FirstOrDefault(r => r.RoomConnectNumber == number);
                if (room == null) { return Results.NotFound(); }
                Store.AddPlayer(room, store.Player(playerId));
                return Results.Ok(room);
            }
        });

        app.MapHub<GameHub>("/hub");

        app.UseWebSockets();
        app.Map("/ws", async context =>
        {
            if (!context.WebSockets.IsWebSocketRequest) { context.Response.StatusCode = 400; return; }
            string roomId = context.Request.Query["roomId"];
            using var socket = await context.WebSockets.AcceptWebSocketAsync();
            SocketRoom room;
            lock (store)
            {
                if (!store.SocketRooms.TryGetValue(roomId, out room)) { store.SocketRooms[roomId] = room = new SocketRoom(); }
                room.Sockets.Add(socket);
            }
            if (room.GameName != null) { await Send(socket, Init(roomId, room)); }
            try
            {
                await Relay(socket, roomId, room, store);
            }
            catch (WebSocketException)
            {
            }
            finally
            {
                lock (store) { room.Sockets.Remove(socket); }
            }
        });

        return app;
    }

    private static async Task Relay(WebSocket socket, string roomId, SocketRoom room, Store store)
    {
        var buffer = new byte[8192];
        while (socket.State == WebSocketState.Open)
        {
            using var message = new MemoryStream();
            WebSocketReceiveResult result;
            do
            {
                result = await socket.ReceiveAsync(buffer, CancellationToken.None);
                message.Write(buffer, 0, result.Count);
            } while (!result.EndOfMessage);
            if (result.MessageType == WebSocketMessageType.Close)
            {
                await socket.CloseAsync(WebSocketCloseStatus.NormalClosure, "End", CancellationToken.None);
                return;
            }

            var json = JsonNode.Parse(message.ToArray());
            List<WebSocket> targets;
            lock (store)
            {
                targets = [.. room.Sockets];
                switch ((string)json["type"])
                {
                    case "init":
                        room.GameName ??= (string)json["settings"]["gameName"];
                        room.ItemsIds ??= (string)json["settings"]["itemsIds"];
                        json = Init(roomId, room);
                        targets = [socket];
                        break;
                    case "playerInfo":
                        room.Players[(string)json["player"]["Id"]] = json["player"].DeepClone();
                        break;
                    case "action":
                        ItemState.Mark(room.ItemsState, (string)json["itemId"], (string)json["playerId"], (int)json["action"] == 1);
                        break;
                    case "disconnect":
                        room.Players.Remove((string)json["userId"]);
                        targets.Remove(socket);
                        break;
                }
            }
            foreach (var target in targets) { await Send(target, json); }
        }
    }

    private static JsonObject Init(string roomId, SocketRoom room) => new()
    {
        ["type"] = "init",
        ["settings"] = new JsonObject
        {
            ["roomId"] = roomId,
            ["gameName"] = room.GameName,
            ["itemsIds"] = room.ItemsIds,
            ["itemsState"] = System.Text.Json.JsonSerializer.SerializeToNode(room.ItemsState),
            ["players"] = new JsonArray([.. room.Players.Values.Select(p => p.DeepClone())]),
        }
    };

    private static async Task Send(WebSocket socket, JsonNode json)
    {
        await sending.WaitAsync();
        try
        {
            await socket.SendAsync(Encoding.UTF8.GetBytes(json.ToJsonString()), WebSocketMessageType.Text, true, CancellationToken.None);
        }
        catch (WebSocketException)
        {
        }
        finally
        {
            sending.Release();
        }
    }
}
