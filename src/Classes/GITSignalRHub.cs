using GameItemTracker.Models;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Threading.Tasks;

namespace GameItemTracker.Classes
{
    /// <summary>
    /// The player's one connection to the server's SignalR hub. Models go over the wire with
    /// Newtonsoft.Json, so their JsonIgnore attributes are honoured.
    /// </summary>
    public class GITSignalRHub
    {
        public class CheckItemEventArgs : EventArgs
        {
            public string PlayerId { get; set; }
            public string ItemId { get; set; }
        }

        public class UncheckItemEventArgs : CheckItemEventArgs
        {
        }

        private readonly string _serverAddress;
        private HubConnection _connection;
        private string _roomId;
        private string _playerId;

        public event EventHandler<Player> OnPlayerConnected;
        public event EventHandler<string> OnPlayerDisconnected;
        public event EventHandler<string> OnPlayerReconnected;
        public event EventHandler<string> OnReconnecting;
        public event EventHandler<string> OnReconnected;
        public event EventHandler<string> OnDisconnected;
        public event EventHandler<CheckItemEventArgs> OnCheckItemRecieved;
        public event EventHandler<UncheckItemEventArgs> OnUncheckItemRecieved;

        public bool IsHubConnected => _connection?.State == HubConnectionState.Connected;

        public GITSignalRHub(string serverAddress)
        {
            _serverAddress = serverAddress;
        }

        /// <summary>
        /// Does nothing when already connected. A failed try is swallowed and leaves
        /// IsHubConnected false, so callers can retry.
        /// </summary>
        public async Task ConnectAsync(string playerId)
        {
            // The player joins rooms under the id of the latest call, even on a live connection.
            _playerId = playerId;
            if (IsHubConnected) { return; }
            if (_connection == null)
            {
                _connection = new HubConnectionBuilder()
                    .WithUrl($"{_serverAddress}/hub")
                    .AddNewtonsoftJsonProtocol()
                    .WithAutomaticReconnect()
                    .Build();

                _connection.On<Player>("PlayerConnected", p => OnPlayerConnected?.Invoke(this, p));
                _connection.On<string>("PlayerDisconnected", id => OnPlayerDisconnected?.Invoke(this, id));
                _connection.On<string>("PlayerReconnected", id => OnPlayerReconnected?.Invoke(this, id));
                _connection.On<string, string>("CheckItem", (playerId, itemId) =>
                    OnCheckItemRecieved?.Invoke(this, new CheckItemEventArgs { PlayerId = playerId, ItemId = itemId }));
                _connection.On<string, string>("UncheckItem", (playerId, itemId) =>
                    OnUncheckItemRecieved?.Invoke(this, new UncheckItemEventArgs { PlayerId = playerId, ItemId = itemId }));

                _connection.Reconnecting += e => { OnReconnecting?.Invoke(this, e?.Message); return Task.CompletedTask; };
                _connection.Reconnected += async id =>
                {
                    // A reconnected connection is in no group, so the room is joined again.
                    if (_roomId != null) { await ConnectToRoomHub(_roomId); }
                    OnReconnected?.Invoke(this, id);
                };
                _connection.Closed += e => { OnDisconnected?.Invoke(this, e?.Message); return Task.CompletedTask; };
            }

            try
            {
                await _connection.StartAsync();
            }
            catch (Exception)
            {
            }
        }

        public async Task ConnectToRoomHub(string roomId)
        {
            _roomId = roomId;
            await _connection.InvokeAsync("JoinRoom", roomId, _playerId);
        }

        public async Task DisconnectFromRoomHub(string roomId)
        {
            _roomId = null;
            await _connection.InvokeAsync("LeaveRoom", roomId);
        }

        public Task CheckItemAsync(string roomId, string playerId, string itemId) =>
            _connection.InvokeAsync("CheckItem", roomId, playerId, itemId);

        public Task UncheckItemAsync(string roomId, string playerId, string itemId) =>
            _connection.InvokeAsync("UncheckItem", roomId, playerId, itemId);
    }
}
