/*
 * Carries a creator id, game name and item ids for a new room.
 */
namespace GameItemTracker.Models;

public class NewRoomModel
{
    public string CreatorId { get; set; }
    public string GameName { get; set; }
    public string[] ItemsIds { get; set; }
}
