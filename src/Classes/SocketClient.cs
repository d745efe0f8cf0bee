/*
 * Keeps a WebSocket link between this client and a room on the server. It sends player, settings,
 * action and disconnect messages as JSON, and turns the JSON it receives into events. InitAsync
 * connects and starts a receive loop that reads each whole text message, picks a branch by its
 * "type" field and raises the matching event on the loop's thread. The socket, room id and user id
 * set by InitAsync are shared by every send method, so InitAsync must finish first.
 * SendUserInfoToServerAsync must also run before SendActionToServerAsync, which reads the stored
 * player.
 */
using GameItemTracker.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Web;

namespace GameItemTracker.Classes
{
    public class SocketClient
    {

        /// <summary>
        /// Created anew by each InitAsync call and disposed by DisconnectAsync.
        /// </summary>
        private ClientWebSocket ws;
        private string _roomId;
        /// <summary>
        /// Checked only before each message, so clearing it does not interrupt a receive that is
        /// already waiting.
        /// </summary>
        private bool keepListening = true;

        private string _userId;
        private string _gameName;
        private string _itemsIds;
        /// <summary>
        /// Set by SendUserInfoToServerAsync; SendActionToServerAsync takes its Id as the player id
        /// of every action.
        /// </summary>
        private Player _player;

        public event EventHandler<ConnectionChangedEventArgs> ConnectionChangedEvent;
        public event EventHandler<SettingsRecievedEventArgs> SettingsRecievedEvent;
        public event EventHandler<ActionRecievedEventArgs> ActionRecievedEvent;
        public event EventHandler<PlayerInfoRecievedEventArgs> PlayerInfoRecievedEvent;
        public event EventHandler<PlayerDisconnectedEventArgs> PlayerDisconnectedEvent;




        public async Task InitAsync(string userId, string roomId)
        {
            ws = new ClientWebSocket();

            _roomId = roomId;
            _userId = userId;
            // The raw ids are stored before encoding; only the query string gets the encoded
            // forms.
            userId = HttpUtility.UrlEncode(userId);
            roomId = HttpUtility.UrlEncode(roomId);
            var address = Properties.Settings.Default.ServerAddress.Replace("http", "ws");
            await ws.ConnectAsync(new Uri($"{address}/ws?userId={userId}&roomId={roomId}"), CancellationToken.None);

            // StartNew with an async delegate gives a task that ends once the loop reaches its
            // first pending receive, so this await returns while the loop keeps running in the
            // background.
            await Task.Factory.StartNew(recieveTask, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default);
        }

        private async Task recieveTask()
        {
            // Each receive fills at most 12,288 bytes of this reused buffer before the bytes are
            // copied into the message stream.
            var buffer = new byte[1024 * 12];

            while (keepListening)
            {
                // A failure in one message is swallowed, including a subscriber's exception, and
                // the loop reads the next message while the socket is open.
                try
                {
                    // A message longer than the buffer comes in several receives; it is read to its
                    // end before it is parsed.
                    using var message = new MemoryStream();
                    WebSocketReceiveResult incoming;
                    do
                    {
                        incoming = await ws.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                        message.Write(buffer, 0, incoming.Count);
                    } while (!incoming.EndOfMessage);
                    // The check uses the last frame's type; a close frame carries no JSON, so the
                    // loop reports the change and stops before parsing.
                    if (incoming.MessageType == WebSocketMessageType.Close)
                    {
                        RaiseConnectionChanged();
                        break;
                    }

                    string incomingMessage = Encoding.UTF8.GetString(message.ToArray());
                    JObject jsonData = JObject.Parse(incomingMessage);
                    // A message without a type gives null, which matches no branch, so it is
                    // dropped and no event is raised.
                    string type = ((string)jsonData["type"]);

                    if (type == "init")
                    {
                        // An init message must hold a settings object with all five fields; a
                        // missing one throws, and the outer catch skips the message.
                        string roomId = jsonData["settings"]["roomId"].Value<string>();
                        string gameName = jsonData["settings"]["gameName"].Value<string>();
                        string itemsIds = jsonData["settings"]["itemsIds"].Value<string>();
                        
                        var itemStates = JsonConvert.DeserializeObject<List<ItemState>>(jsonData["settings"]["itemsState"].ToString());
                        var players = JsonConvert.DeserializeObject<List<Player>>(jsonData["settings"]["players"].ToString());
                        SettingsRecievedEvent?.Invoke(this, new SettingsRecievedEventArgs
                        {
                            RoomId = roomId,
                            GameName = gameName,
                            ItemsIds = itemsIds,
                            ItemStates = itemStates,
                            Players = players
                        });

                    }

                    if (type == "action")
                    {
                        string itemId = jsonData["itemId"].Value<string>();
                        int action = jsonData["action"].Value<int>();
                        string playerId = jsonData["playerId"].Value<string>();
                        ActionRecievedEvent?.Invoke(this, new ActionRecievedEventArgs
                        {
                            Action = action,
                            ItemId = itemId,
                            PlayerId = playerId,
                        });
                    }

                    if (type == "playerInfo")
                    {
                        // A failure to read the player or in a subscriber is caught here, so it
                        // never reaches the outer socket-state check.
                        try
                        {
                            var player = JsonConvert.DeserializeObject<Player>(jsonData["player"].ToString());
                            PlayerInfoRecievedEvent?.Invoke(this, new PlayerInfoRecievedEventArgs
                            {
                                Player = player
                            });

                        }
                        catch (Exception ex)
                        {
                            ex.ToString();
                        }
                    }

                    if (type == "disconnect")
                    {
                        // The departed player's id arrives under userId, the same field
                        // DisconnectAsync sends.
                        string playerId = jsonData["userId"].Value<string>();
                        PlayerDisconnectedEvent?.Invoke(this, new PlayerDisconnectedEventArgs
                        {
                            PlayerId = playerId,
                        });
                    }
                }
                catch (Exception ex)
                {
                    ex.ToString();
                    // A socket that is no longer open fails every receive at once, so the loop ends
                    // here and tells the caller, as on a close.
                    if (ws.State != WebSocketState.Open)
                    {
                        RaiseConnectionChanged();
                        break;
                    }
                }
            }
        }

        private void RaiseConnectionChanged()
        {
            // Reports the socket's state and close status as they stand at the moment the loop
            // ends.
            ConnectionChangedEvent?.Invoke(this, new ConnectionChangedEventArgs
            {
                State = ws.State,
                CloseStatus = ws.CloseStatus
            });
        }

        public async Task SendUserInfoToServerAsync(Player player)
        {
            _player = player;
            string jsonString = @"{}";
            var obj = JObject.Parse(jsonString);
            // The player is serialized, the exact text of an Image pair naming the bitmap type is
            // cut out, and the rest is parsed back into an object.
            var playerObj = JObject.Parse(JsonConvert.SerializeObject(player).Replace(",\"Image\":\"System.Windows.Media.Imaging.BitmapImage\"", ""));

            obj["type"] = "playerInfo";
            obj["player"] = playerObj;

            byte[] bytes = Encoding.UTF8.GetBytes(obj.ToString());
            await ws.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Text, true, CancellationToken.None);
        }

        public async Task SendSettingsToServerAsync(string gameName, string itemsIds)
        {
            _gameName = gameName;
            _itemsIds = itemsIds;

            string jsonString = @"{}";
            var obj = JObject.Parse(jsonString);
            // The room id is not part of this message; it went to the server in the connection's
            // query string.
            obj["type"] = "init";
            jsonString = @"{}";
            var settingsObj = JObject.Parse(jsonString);
            settingsObj["gameName"] = _gameName;
            settingsObj["itemsIds"] = _itemsIds;
            obj["settings"] = settingsObj;
            byte[] bytes = Encoding.UTF8.GetBytes(obj.ToString());
            await ws.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Text, true, CancellationToken.None);
        }

        public async Task SendActionToServerAsync(string itemid, int action)
        {
            string jsonString = @"{}";
            var obj = JObject.Parse(jsonString);

            obj["type"] = "action";
            obj["roomId"] = _roomId;
            // Throws if SendUserInfoToServerAsync has not stored a player yet.
            obj["playerId"] = _player.Id;
            obj["itemId"] = itemid;
            obj["action"] = action;
            // The time is UTC in a 24-hour year-month-day hour:minute:second form, with no
            // fractional seconds.
            obj["time"] = DateTime.Now.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss");

            byte[] bytes = Encoding.UTF8.GetBytes(obj.ToString());
            await ws.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Text, true, CancellationToken.None);
        }


        public async Task DisconnectAsync()
        {
            // Any failure in send or close is swallowed; the socket is disposed either way.
            try
            {
                // Cleared before sending, so the loop stops at its next check instead of reading
                // again.
                keepListening = false;
                string jsonString = @"{}";
                var obj = JObject.Parse(jsonString);
                obj["type"] = "disconnect";
                obj["userId"] = _userId;

                byte[] bytes = Encoding.UTF8.GetBytes(obj.ToString());
                await ws.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Text, true, CancellationToken.None);
                // Waits one second after the disconnect message before starting the close
                // handshake.
                await Task.Delay(1000);
                await ws.CloseAsync(WebSocketCloseStatus.NormalClosure, "End", CancellationToken.None);
            }
            catch (Exception ex) { }
            finally { ws.Dispose(); }
        }
        /// <summary>
        /// Draws from the cryptographic generator in the range 0 to 999999 and pads to six digits,
        /// so 42 becomes 000042.
        /// </summary>
        public string GenerateRoomId()
        {
            return RandomNumberGenerator.GetInt32(0, 1000000).ToString("D6");
        }
    }
}
