/*
 * Lets the player choose which items of a game to track, then starts tracking either online or
 * offline. StartTracking takes the items marked IsTracking. Online, it asks the server to create a
 * room from the creator id, game name and item ids; on success it adds those items to the returned
 * room, clears navigation history and opens TrackingOnlinePage with that room. Offline, it
 * navigates the main frame to TrackingPage and passes the items once that page has loaded.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using System.Windows.Navigation;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using GameItemTracker.Classes;
using GameItemTracker.Models;
using GameItemTracker.Views;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Win32;
using Newtonsoft.Json;

namespace GameItemTracker.ViewModels;

public partial class SelectItemsViewModel : MyBaseViewModel
{
    [ObservableProperty] Game game;

    [ObservableProperty] bool isOnline = true;


    public SelectItemsViewModel()
    {
    }

    [RelayCommand]
    async Task Appearing()
    {
    }

    [RelayCommand]
    async Task StartTracking()
    {
        var itemsToTrack = Game.Items.Where(i => i.IsTracking).ToArray();

        if (IsOnline)
        {
            var response = await App.RestClient.CreateRoomAsync(new NewRoomModel()
                { CreatorId = App.CurrentPlayer.Id, GameName = Game.Name, ItemsIds = itemsToTrack.Select(i=>i.Id).ToArray() });
        
            // On a failed response nothing happens, and the page stays as it is.
            if(response.IsSuccess)
            {
                var room = response.Data;

                foreach (var item in itemsToTrack)
                {
                    // The server was sent only item ids; the item objects themselves are added
                    // here to the returned room.
                    room.Items.Add(item);
                }
                MainWindow.ClearHistory();
                MainWindow.NavigateTo(new TrackingOnlinePage() { DataContext = new TrackingOnlineViewModel() {Room = room } });
            }

        }
        else
        { var frame = ((App.Current.MainWindow as MainWindow).frame);
            frame.Source = new Uri("/Views/TrackingPage.xaml", UriKind.Relative);
            (App.Current.MainWindow as MainWindow).NeedClean = true;
            MainWindow.ClearHistory();
            frame.Source = new Uri("/Views/TrackingPage.xaml",UriKind.Relative);
            // Items are handed over in Navigated because the page's view model is reachable only
            // after TrackingPage has loaded; the handler then leaves the frame.
            NavigatedEventHandler loadItems = null;
            loadItems = (s, e) =>
            {
                // The handler detaches itself only when the frame's content is a TrackingPage, so
                // a navigation that lands elsewhere leaves it attached.
                if (frame.Content is TrackingPage page)
                {
                    frame.Navigated -= loadItems;
                    (page.DataContext as TrackingViewModel)?.LoadItems(itemsToTrack);
                }
            };
            frame.Navigated += loadItems;
        }
    }
}
