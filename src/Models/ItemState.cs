using System.Collections.Generic;

namespace GameItemTracker.Models;

/// <summary>
/// Pairs an item id with the ids of players who selected it.
/// </summary>
public class ItemState
{
    public string ItemId { get; set; }
    public List<string> SelectByPlayers { get; set; } = [];
}
