/*
 * Runs an online tracking session for one room. A shared SignalR hub on App sends check, uncheck,
 * player and connection events, and the handlers here apply them to the room's items and players
 * on the UI thread, with short sounds for some of them. Appearing attaches the hub handlers and
 * the main window's Navigating and Closing events, then initialises the room. StopTracking, a back
 * navigation or closing the main window detaches them all again and leaves the room hub. Clicking
 * an item only sends a request; an item's own checked flag changes only when a hub message for the
 * current player arrives.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using GameItemTracker.Classes;
using GameItemTracker.Models;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Windows;
using System.Windows.Media;

namespace GameItemTracker.ViewModels
{
    public partial class TrackingOnlineViewModel : MyBaseViewModel
    {
        /// <summary>
        /// Room supplies RoomId, CurrentPlayer, Items and Players to every handler and command, so
        /// it has to be set before Appearing runs.
        /// </summary>
        [ObservableProperty] private Room room;
        [ObservableProperty] private SocketClient socketClient;
        [ObservableProperty] private bool isChromoKey;
        /// <summary>
        /// Set to true by the Reconnecting and Disconnected handlers, and back to false by
        /// Reconnected or by a successful pass of the reconnect loop.
        /// </summary>
        [ObservableProperty] private bool isReconnecting;
        /// <summary>
        /// Only the PlayerConnected handler sets this, and only when the connected player is the
        /// app's own player.
        /// </summary>
        [ObservableProperty] private bool isConnected;
        /// <summary>
        /// Kept in step with extWindow: each path that closes the window also resets this flag.
        /// </summary>
        [ObservableProperty] private bool isExternalWindowOpened;
        [ObservableProperty] private ObservableCollection<Item> items = [];

        /// <summary>
        /// Null while no external window is open. Its Closed handler clears it, so a window the
        /// user closes by hand can be opened again.
        /// </summary>
        private ExtWindow extWindow;
        private readonly Uri goalSound = new(App.Location + "\\Sounds\\goal.wav", UriKind.Absolute);
        private readonly Uri connectedSound = new(App.Location + "\\Sounds\\connected.wav", UriKind.Absolute);
        private readonly Uri disconnectedSound = new(App.Location + "\\Sounds\\disconnected.wav", UriKind.Absolute);
        /// <summary>
        /// One player is shared by every sound. Each play calls Open with the needed file first, so
        /// a new sound replaces one that is still playing.
        /// </summary>
        private MediaPlayer dingPlayer;

        public TrackingOnlineViewModel()
        {
            dingPlayer = new MediaPlayer() { Volume = 0.8 };
            // When a sound finishes, the player is stopped, closed and rewound, so the next Open
            // and Play start from the beginning.
            dingPlayer.MediaEnded += (s, e) =>
            {
                dingPlayer.Stop();
                dingPlayer.Close();
                dingPlayer.Position = TimeSpan.Zero;
            };
            dingPlayer.Open(goalSound);
            dingPlayer.Volume = 0.8;
        }

        #region Commands

        [RelayCommand]
        private void CopyRoomId()
        {
            Clipboard.SetText(Room.RoomConnectNumber);
        }

        #endregion

        #region Event Handlers

        #region SignalR Event Handles

        #region Attach the handlers
        /// <summary>
        /// Called once from Appearing. Events are multicast, so a second call would run every
        /// handler twice for each hub message.
        /// </summary>
        private void AddSignalRHubEventHandlers()
        {
            App.SignalRHub.OnPlayerConnected += SignalRHub_OnPlayerConnected;
            App.SignalRHub.OnDisconnected += SignalRHub_OnDisconnected;
            App.SignalRHub.OnPlayerDisconnected += SignalRHub_OnPlayerDisconnected;
            App.SignalRHub.OnPlayerReconnected += SignalRHub_OnPlayerReconnected;
            App.SignalRHub.OnReconnecting += SignalRHub_OnReconnecting;
            App.SignalRHub.OnReconnected += SignalRHub_OnReconnected;
            App.SignalRHub.OnCheckItemRecieved += SignalRHub_OnCheckItemRecieved;
            App.SignalRHub.OnUncheckItemRecieved += SignalRHub_OnUncheckItemRecieved;
        }
        #endregion

        #region Deattach the handlers
        /// <summary>
        /// Mirrors AddSignalRHubEventHandlers one for one. It is used by every teardown path, so
        /// none of these handlers outlive the view.
        /// </summary>
        private void RemoveSignalRHubEventHandlers()
        {
            App.SignalRHub.OnPlayerConnected -= SignalRHub_OnPlayerConnected;
            App.SignalRHub.OnDisconnected -= SignalRHub_OnDisconnected;
            App.SignalRHub.OnPlayerDisconnected -= SignalRHub_OnPlayerDisconnected;
            App.SignalRHub.OnPlayerReconnected -= SignalRHub_OnPlayerReconnected;
            App.SignalRHub.OnReconnecting -= SignalRHub_OnReconnecting;
            App.SignalRHub.OnReconnected -= SignalRHub_OnReconnected;
            App.SignalRHub.OnCheckItemRecieved -= SignalRHub_OnCheckItemRecieved;
            App.SignalRHub.OnUncheckItemRecieved -= SignalRHub_OnUncheckItemRecieved;
        }
        #endregion

        #region Handlers Functions
        /// <summary>
        /// Uses synchronous Invoke because the handler changes UI-bound collections and players. A
        /// message for the current player clears that item's checked flag and plays the goal sound.
        /// A message for another player removes that player from the item's SelectByPlayers. An
        /// unknown item id or player id is ignored.
        /// </summary>
        private void SignalRHub_OnUncheckItemRecieved(object sender, GITSignalRHub.UncheckItemEventArgs e)
        {
            App.Current.Dispatcher.Invoke(() =>
            {
                // Example: if the current player's id is "A" and the message has PlayerId "B", the
                // else branch runs and only B's marker is removed from the item.
                if (e.PlayerId == Room.CurrentPlayer.Id)
                {
                    var item = Room.Items.FirstOrDefault(i => i.Id == e.ItemId);
                    if (item != null)
                    {
                        item.IsChecked = false;
                        dingPlayer.Open(goalSound);
                        dingPlayer.Volume = 0.8;
                        dingPlayer.Play();
                    }
                }
                else
                {
                    var targetItem = Room.Items.FirstOrDefault(i => i.Id == e.ItemId);
                    if (targetItem != null)
                    {
                        var player = Room.Players.FirstOrDefault(i => i.Id == e.PlayerId);
                        if (player != null)
                        {
                            targetItem.SelectByPlayers.Remove(player);
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Mirror of the uncheck handler. The current player's item becomes checked, with the goal
        /// sound, and any other known player is added to the item's SelectByPlayers.
        /// </summary>
        private void SignalRHub_OnCheckItemRecieved(object sender, GITSignalRHub.CheckItemEventArgs e)
        {
            App.Current.Dispatcher.Invoke(() =>
            {
                if (e.PlayerId == Room.CurrentPlayer.Id)
                {
                    var item = Room.Items.FirstOrDefault(i => i.Id == e.ItemId);
                    if (item != null)
                    {
                        item.IsChecked = true;
                        dingPlayer.Open(goalSound);
                        dingPlayer.Volume = 0.8;
                        dingPlayer.Play();
                    }
                }
                else
                {
                    var targetItem = Room.Items.FirstOrDefault(i => i.Id == e.ItemId);
                    if (targetItem != null)
                    {
                        var player = Room.Players.FirstOrDefault(i => i.Id == e.PlayerId);
                        if (player != null)
                        {
                            targetItem.SelectByPlayers.Add(player);
                        }
                    }
                }
            });
        }

        /// <summary>
        /// A player is added only if no player with the same id is listed, and is flagged when it
        /// matches the room's current player. The second check runs even for an already listed
        /// player, so a repeated connect of the app's own player still marks the room as connected.
        /// </summary>
        private async void SignalRHub_OnPlayerConnected(object sender, Player e)
        {
            await App.Current.Dispatcher.InvokeAsync(() =>
            {
                if (!Room.Players.Any(i => i.Id == e.Id))
                {
                    e.IsCurrentPlayer = e.Id == Room.CurrentPlayer.Id;
                    Room.Players.Add(e);
                }

                if (e.Id == App.CurrentPlayer.Id)
                {
                    Room.IsConnectedToServer = true;
                    IsConnected = true;
                }
            });
        }

        /// <summary>
        /// Sets the flag directly, without going through the dispatcher.
        /// </summary>
        private void SignalRHub_OnReconnected(object sender, string e)
        {
            IsReconnecting = false;
        }

        private void SignalRHub_OnReconnecting(object sender, string e)
        {
            IsReconnecting = true;
        }

        /// <summary>
        /// Only a listed player is removed, and the disconnect sound plays only in that case.
        /// </summary>
        private async void SignalRHub_OnPlayerDisconnected(object sender, string playerId)
        {
            await App.Current.Dispatcher.InvokeAsync(() =>
            {
                var player = Room.Players.FirstOrDefault(i => i.Id == playerId);

                if (player != null)
                {
                    Room.Players.Remove(player);
                    dingPlayer.Open(disconnectedSound);
                    dingPlayer.Volume = 0.8;
                    dingPlayer.Play();
                }
            });
        }

        /// <summary>
        /// Retries on a thread-pool task until the hub reports it is connected. Each failed
        /// ConnectAsync waits 3 seconds before the next attempt, so two failures followed by a
        /// success rejoin the room after about 6 seconds. StartNew with an async lambda returns a
        /// Task&lt;Task&gt;, so this await ends at the lambda's first await, not when the loop
        /// ends.
        /// </summary>
        private async void SignalRHub_OnDisconnected(object sender, string e)
        {
            IsReconnecting = true;

            var taskFactory = new TaskFactory();

            await taskFactory.StartNew(async () =>
            {
                while (!App.SignalRHub.IsHubConnected)
                {
                    await App.SignalRHub.ConnectAsync(App.CurrentPlayer.Id);
                    if (App.SignalRHub.IsHubConnected)
                    {
                        // The room hub is joined again only after the base connection succeeds,
                        // using the same RoomId as before the drop.
                        await App.SignalRHub.ConnectToRoomHub(Room.RoomId);
                        IsReconnecting = false;
                    }
                    else
                    {
                        IsReconnecting = true;
                        await Task.Delay(3000);
                    }
                }
            });
        }

        /// <summary>
        /// Plays the connected sound for any reconnecting player; the event argument is not used.
        /// </summary>
        private void SignalRHub_OnPlayerReconnected(object sender, string e)
        {
            App.Current.Dispatcher.Invoke(() =>
            {
                dingPlayer.Open(connectedSound);
                dingPlayer.Volume = 0.8;
                dingPlayer.Play();
            });
        }
        #endregion

        #endregion

        #region Window's events
        /// <summary>
        /// The hub handlers are attached before InitRoom is awaited, so hub events raised while the
        /// room is set up reach the handlers.
        /// </summary>
        [RelayCommand]
        private async Task Appearing()
        {
            (Application.Current.MainWindow as MainWindow).frame.Navigating += Frame_Navigating;
            (Application.Current.MainWindow as MainWindow).Closing += MainWindow_Closing;

            AddSignalRHubEventHandlers();
            await Room.InitRoom();
        }

        /// <summary>
        /// Closes the external window, detaches the hub handlers and leaves the room hub. It also
        /// removes the window subscriptions, so the later navigation home does not run
        /// Frame_Navigating's teardown a second time.
        /// </summary>
        [RelayCommand]
        private async Task StopTracking()
        {
            if (extWindow != null)
            {
                extWindow.Close();
                extWindow = null;
                IsExternalWindowOpened = false;
            }

            RemoveSignalRHubEventHandlers();
            await App.SignalRHub.DisconnectFromRoomHub(Room.RoomId);
            (Application.Current.MainWindow as MainWindow).frame.Navigating -= Frame_Navigating;
            (Application.Current.MainWindow as MainWindow).Closing -= MainWindow_Closing;

            MainWindow.NavigateToHome();
        }

        /// <summary>
        /// The current checked flag picks the request: an unchecked item sends a check, a checked
        /// one sends an uncheck. The local flag is not changed here.
        /// </summary>
        [RelayCommand]
        private async Task CheckUncheckItem(Item item)
        {
            if (!item.IsChecked)
            {
                await App.SignalRHub.CheckItemAsync(Room.RoomId, Room.CurrentPlayer.Id, item.Id);
            }
            else
            {
                await App.SignalRHub.UncheckItemAsync(Room.RoomId, Room.CurrentPlayer.Id, item.Id);
            }
        }

        /// <summary>
        /// Toggles the external window. It opens topmost and uses this view model as its
        /// DataContext, so it binds to the same room state as the main view.
        /// </summary>
        [RelayCommand]
        private void OpenExternalWindow()
        {
            if (!IsExternalWindowOpened)
            {
                IsExternalWindowOpened = true;
                extWindow = new ExtWindow();
                extWindow.Closed += (s, e) =>
                {
                    extWindow = null;
                    IsExternalWindowOpened = false;
                };
                extWindow.DataContext = this;
                extWindow.Topmost = true;
                extWindow.Show();
            }
            else
            {
                if (extWindow != null)
                {
                    extWindow.Close();
                    extWindow = null;
                    IsExternalWindowOpened = false;
                }
            }
        }

        /// <summary>
        /// Only a back navigation tears the session down; any other navigation leaves the handlers
        /// attached. The teardown matches StopTracking, without navigating home.
        /// </summary>
        private async void Frame_Navigating(object sender, System.Windows.Navigation.NavigatingCancelEventArgs e)
        {
            if (e.NavigationMode == System.Windows.Navigation.NavigationMode.Back)
            {
                if (extWindow != null)
                {
                    extWindow.Close();
                    extWindow = null;
                    IsExternalWindowOpened = false;
                }

                RemoveSignalRHubEventHandlers();
                await App.SignalRHub.DisconnectFromRoomHub(Room.RoomId);
                (Application.Current.MainWindow as MainWindow).frame.Navigating -= Frame_Navigating;
                (Application.Current.MainWindow as MainWindow).Closing -= MainWindow_Closing;
            }
        }

        /// <summary>
        /// The same teardown as a back navigation. The event is not cancelled, so the main window
        /// goes on closing.
        /// </summary>
        private async void MainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (extWindow != null)
            {
                extWindow.Close();
                extWindow = null;
                IsExternalWindowOpened = false;
            }

            RemoveSignalRHubEventHandlers();
            await App.SignalRHub.DisconnectFromRoomHub(Room.RoomId);
            (Application.Current.MainWindow as MainWindow).frame.Navigating -= Frame_Navigating;
            (Application.Current.MainWindow as MainWindow).Closing -= MainWindow_Closing;
        }
        #endregion
        #endregion
    }
}
