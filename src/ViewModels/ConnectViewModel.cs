using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using GameItemTracker.Models;
using GameItemTracker.Views;
using Newtonsoft.Json;

namespace GameItemTracker.ViewModels;

/// <summary>
/// Joins another player's room by its connect number.
/// </summary>
public partial class ConnectViewModel : MyBaseViewModel
{
    [ObservableProperty] private string connectNumber;

    [RelayCommand]
    async Task Connect()
    {
        HasValidationErrors = false;

        if (string.IsNullOrWhiteSpace(ConnectNumber))
        {
            HasValidationErrors = true;
            ValidationErrorMessage = "Please type the room number";
            return;
        }

        var response = await App.RestClient.JoinRoomAsync(ConnectNumber.Trim(), App.CurrentPlayer.Id);
        if (!response.IsSuccess)
        {
            HasValidationErrors = true;
            ValidationErrorMessage = "No room has this number";
            return;
        }

        var room = response.Data;
        var dir = Path.Combine(App.Location, "Games", room.GameName);
        var gameItems = JsonConvert.DeserializeObject<Item[]>(File.ReadAllText(Path.Combine(dir, "Items.json")));

        // The room's items, in the room's order, with the checks made before this player came.
        foreach (var item in room.ItemsIds.Select(id => gameItems.FirstOrDefault(i => i.Id == id)).Where(i => i != null))
        {
            item.SetImage(Path.Combine(dir, "Images", item.ImageName));
            item.SetImageEmpty(Path.Combine(dir, "Images", item.ImageNameEmpty));

            foreach (var playerId in room.ItemsStates.Where(s => s.ItemId == item.Id).SelectMany(s => s.SelectByPlayers))
            {
                if (playerId == App.CurrentPlayer.Id)
                {
                    item.IsChecked = true;
                }
                else if (room.Players.FirstOrDefault(p => p.Id == playerId) is Player player)
                {
                    item.SelectByPlayers.Add(player);
                }
            }
            room.Items.Add(item);
        }

        MainWindow.ClearHistory();
        MainWindow.NavigateTo(new TrackingOnlinePage() { DataContext = new TrackingOnlineViewModel() { Room = room } });
    }
}
