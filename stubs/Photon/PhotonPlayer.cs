// Stand-in for Photon Unity Networking's PhotonPlayer, RoomInfo and Room: a player of a room (actor number, name)
// and the rooms of the lobby list and the one joined.
using System.Collections.Generic;

public class PhotonPlayer
{
    public PhotonPlayer(bool isLocal, int actorID, string name)
    {
        ID = actorID;
        this.name = name;
    }

    public int ID { get; internal set; }

    public string name { get; set; }

    public override string ToString()
    {
        return "#" + ID + " '" + name + "'";
    }
}

public class RoomInfo
{
    internal RoomInfo(string name, int playerCount, int maxPlayers)
    {
        this.name = name;
        this.playerCount = playerCount;
        this.maxPlayers = maxPlayers;
    }

    public string name { get; }

    public int playerCount { get; internal set; }

    public int maxPlayers { get; }
}

public class Room : RoomInfo
{
    internal readonly Dictionary<int, PhotonPlayer> players = new Dictionary<int, PhotonPlayer>();
    internal int masterId;

    internal Room(string name, int maxPlayers) : base(name, 0, maxPlayers)
    {
    }

    internal void Add(PhotonPlayer p)
    {
        players[p.ID] = p;
        playerCount = players.Count;
    }

    internal void Remove(int actor)
    {
        players.Remove(actor);
        playerCount = players.Count;
    }
}
