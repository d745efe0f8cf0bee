/*
 * Builds the list of locally installed games and keeps the player's info current on the server.
 * Appearing scans each subfolder of Games under App.Location. It takes the folder name as the game
 * name, image.jpg as the game's picture and Items.json as its items, whose images come from the
 * Images subfolder. It then sends the player info, connects the SignalR hub with the player id,
 * and starts a 40-second timer that resends the info. GameSelected opens item selection for a
 * game, and ConnectToRoom opens the connect page.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using GameItemTracker.Models;
using GameItemTracker.Views;
using Newtonsoft.Json;

namespace GameItemTracker.ViewModels;

public partial class SelectGameViewModel : MyBaseViewModel
{
    [ObservableProperty] private ObservableCollection<Game> games = new ObservableCollection<Game>();
    [ObservableProperty] Player player;

    /// <summary>
    /// One timer re-sends the player info for every game list page; a new page stops the last one.
    /// </summary>
    static DispatcherTimer timer;

    public SelectGameViewModel()
    {

    }

    [RelayCommand]
    async Task Appearing()
    {
        MainWindow.ShowSettingsButton();
        
        var dirs = Directory.GetDirectories(Path.Combine(App.Location, "Games"));
        
        Player = App.CurrentPlayer;
        
        foreach (var dir in dirs)
        {
            // Strips the parent path and the separator, leaving only the last folder name; for
            // example, ".../Games/Chess" gives "Chess".
            var name = dir.Replace(Path.GetDirectoryName(dir) + Path.DirectorySeparatorChar, "");
            var game = new Game();
            game.Name = name;
            game.SetImage(Path.Combine(dir, "image.jpg"));
            
            // This read is outside the try block, so a game folder without Items.json throws here
            // and stops the scan.
            var obj = JsonConvert.DeserializeObject<ObservableCollection<Item>>(File.ReadAllText(Path.Combine(dir, "Items.json")));

            foreach (var item in obj)
            {
                item.SetImage(Path.Combine(dir, "Images", item.ImageName));
                item.SetImageEmpty(Path.Combine(dir, "Images", item.ImageNameEmpty));
            }

            game.Items = obj;
            Games.Add(game);
        }

        try
        {
            // If any of these calls throws, the rest, including the timer setup, is skipped and
            // the exception is dropped. ConnectToHub catches its own errors, so a failure inside
            // it doesn't stop this path.
            await App.RestClient.UpdateUserInfoAsync(App.CurrentPlayer);
            await ConnectToHub();
            await App.SignalRHub.ConnectAsync(App.CurrentPlayer.Id);
            
            timer?.Stop();
            timer = new DispatcherTimer()
            {
                Interval = TimeSpan.FromSeconds(40)
            };

            // The handler reads App.CurrentPlayer at each tick, so any change to the player is
            // sent on the next tick.
            timer.Tick += async (s, e) =>
            {
                await App.RestClient.UpdateUserInfoAsync(App.CurrentPlayer);
            };

            timer.Start();
        }
        catch (Exception exception)
        {
        }
    }

    [RelayCommand]
    void GameSelected(Game game)
    {
        SelectItemsViewModel viewmodel = new SelectItemsViewModel();
        viewmodel.Game = game;
        MainWindow.NavigateTo(new SelectItemsPage() { DataContext = viewmodel });
    }

    [RelayCommand]
    void ConnectToRoom()
    {
        MainWindow.NavigateTo(new ConnectPage());
    }

    /// <summary>
    /// Sends the player info and connects the hub by player id, ignoring any exception from either
    /// call.
    /// </summary>
    async Task ConnectToHub()
    {
        try
        {
            await App.RestClient.UpdateUserInfoAsync(App.CurrentPlayer);
            await App.SignalRHub.ConnectAsync(App.CurrentPlayer.Id);
        }
        catch (Exception exception)
        {
        }
    }
}
