using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using GameItemTracker.Models;

namespace GameItemTracker.ViewModels;

/// <summary>
/// Offline tracking: the player marks the items found, with no server.
/// </summary>
public partial class TrackingViewModel : MyBaseViewModel
{
    [ObservableProperty] private ObservableCollection<Item> items = [];

    public void LoadItems(Item[] itemsToTrack)
    {
        Items = new ObservableCollection<Item>(itemsToTrack);
    }

    [RelayCommand]
    void CheckItem(Item item)
    {
        item.IsChecked = !item.IsChecked;
    }

    [RelayCommand]
    void GoHome()
    {
        MainWindow.NavigateToHome();
    }
}
