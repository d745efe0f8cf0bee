using GameItemTracker.Models;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace GameItemTracker.Classes
{
    public class RestResponse<T>
    {
        public bool IsSuccess { get; set; }
        public T Data { get; set; }
    }

    /// <summary>
    /// Calls the server's REST routes. A failed call, whether refused or unreachable, answers
    /// IsSuccess false rather than throwing.
    /// </summary>
    public class RestClient
    {
        private readonly HttpClient _http;

        public RestClient(string serverAddress)
        {
            _http = new HttpClient { BaseAddress = new Uri(serverAddress) };
        }

        public Task<RestResponse<Player>> UpdateUserInfoAsync(Player player) =>
            PostAsync<Player>("api/players", player);

        public Task<RestResponse<Room>> CreateRoomAsync(NewRoomModel newRoom) =>
            PostAsync<Room>("api/rooms", newRoom);

        /// <summary>
        /// Joins the room with this connect number; the answered room lists the player in Players.
        /// </summary>
        public Task<RestResponse<Room>> JoinRoomAsync(string roomConnectNumber, string playerId) =>
            PostAsync<Room>($"api/rooms/{Uri.EscapeDataString(roomConnectNumber)}/players/{Uri.EscapeDataString(playerId)}", null);

        private async Task<RestResponse<T>> PostAsync<T>(string route, object body)
        {
            try
            {
                var content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
                var response = await _http.PostAsync(route, content);
                if (!response.IsSuccessStatusCode) { return new RestResponse<T>(); }
                var data = JsonConvert.DeserializeObject<T>(await response.Content.ReadAsStringAsync());
                return new RestResponse<T> { IsSuccess = true, Data = data };
            }
            catch (Exception)
            {
                return new RestResponse<T>();
            }
        }
    }
}
