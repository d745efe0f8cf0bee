/*
 * An observable room model holding room metadata, its items, its players and the per-item
 * selection states. Players must be filled and App.CurrentPlayer set before InitRoom runs.
 * InitRoom first resolves CurrentPlayer and flags the matching player, then joins the room hub
 * through App.SignalRHub by RoomId.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using GameItemTracker.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace GameItemTracker.Models;

public partial class Room : ObservableObject
{
    [ObservableProperty]
    private string roomId;
    [ObservableProperty]
    private string creatorId;
    [ObservableProperty]
    private string creatorName;
    [ObservableProperty]
    private string gameName;
    [ObservableProperty]
    private string[] itemsIds;
    [ObservableProperty]
    private string roomConnectNumber;
    [ObservableProperty]
    private Player currentPlayer;
    [ObservableProperty]
    private bool isConnectedToServer;
    public ObservableCollection<Item> Items { get; set; } = [];
    public ObservableCollection<Player> Players { get; set; } = [];
    public List<ItemState> ItemsStates { get; set; } = [];

    public async Task InitRoom()
    {
        // If no player's Id matches the app's current player, a blank Player is used, so its Id is
        // null.
        CurrentPlayer = Players.FirstOrDefault(i => i.Id == App.CurrentPlayer.Id) ?? new();
        foreach (var player in Players)
        {
            // Each player is re-flagged, so a flag left over from an earlier call is cleared.
            player.IsCurrentPlayer = player.Id == CurrentPlayer.Id;
        }
        await ConnectToRoomHubAsync();
    }

    public async Task ConnectToRoomHubAsync()
    {
        // RoomId must already be set, since it is the only value passed to the hub.
        await App.SignalRHub.ConnectToRoomHub(RoomId);
    }
}
