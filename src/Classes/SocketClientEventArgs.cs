using GameItemTracker.Models;
using System;
using System.Collections.Generic;
using System.Net.WebSockets;

namespace GameItemTracker.Classes
{
    public class ConnectionChangedEventArgs : EventArgs
    {
        public WebSocketState State { get; set; }
        public WebSocketCloseStatus? CloseStatus { get; set; }
    }

    public class SettingsRecievedEventArgs : EventArgs
    {
        public string RoomId { get; set; }
        public string GameName { get; set; }
        public string ItemsIds { get; set; }
        public List<ItemState> ItemStates { get; set; }
        public List<Player> Players { get; set; }
    }

    public class ActionRecievedEventArgs : EventArgs
    {
        public int Action { get; set; }
        public string ItemId { get; set; }
        public string PlayerId { get; set; }
    }

    public class PlayerInfoRecievedEventArgs : EventArgs
    {
        public Player Player { get; set; }
    }

    public class PlayerDisconnectedEventArgs : EventArgs
    {
        public string PlayerId { get; set; }
    }
}
