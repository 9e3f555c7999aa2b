// Stand-in for the Photon cloud that PUN connects to: rooms, the lobby room list, actor numbers, the master client,
// buffered events and forwarding, and a clock, on loopback only.
// Usage: PhotonServer [port]   (default ServerPort of ProjectSettings/PhotonServerSettings.txt; 0: any free port)
// It prints "PhotonServer listening on 127.0.0.1:<port>" once it accepts connections.
// Wire: one JSON object a line. Client ops: create {room, max, name}, join {room, name},
// ev {buf, own: the actor whose leaving drops it from the buffer, d: the event}.
// Server messages, each stamped "clock" (ms since start): welcome, rooms {l: [[name, players, max]]},
// joined {room, max, actor, master, players: [[actor, name]], created}, failed {op, msg}, enter {id, name},
// leave {id, master}, ev {d}.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;

static class Program
{
    sealed class Client
    {
        public TextWriter writer;
        public Room room;
        public int actor;
        public string name = "";
    }

    sealed class Room
    {
        public string name;
        public int max, lastActor;
        public readonly List<Client> players = new List<Client>();
        public readonly List<(int own, JsonObject ev)> buffer = new List<(int, JsonObject)>();
        public int Master => players.Min(p => p.actor);
    }

    static readonly object gate = new object();
    static readonly List<Client> clients = new List<Client>();
    static readonly Dictionary<string, Room> rooms = new Dictionary<string, Room>();
    static readonly Stopwatch clock = Stopwatch.StartNew();

    static void Main(string[] args)
    {
        int port = args.Length > 0 ? int.Parse(args[0]) : SettingsPort();
        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Console.WriteLine("PhotonServer listening on 127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
        while (true)
        {
            TcpClient tcp = listener.AcceptTcpClient();
            new Thread(() => Serve(tcp)) { IsBackground = true }.Start();
        }
    }

    static int SettingsPort()
    {
        string file = Path.Combine(AppContext.BaseDirectory, "ProjectSettings", "PhotonServerSettings.txt");
        foreach (string line in File.Exists(file) ? File.ReadAllLines(file) : new string[0])
        {
            string[] kv = line.Split(':', 2);
            if (kv.Length == 2 && kv[0].Trim() == "ServerPort")
            {
                return int.Parse(kv[1].Trim());
            }
        }
        return 5055;
    }

    static void Serve(TcpClient tcp)
    {
        tcp.NoDelay = true;
        NetworkStream stream = tcp.GetStream();
        var c = new Client { writer = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true, NewLine = "\n" } };
        var reader = new StreamReader(stream, Encoding.UTF8);
        lock (gate)
        {
            clients.Add(c);
            Send(c, new JsonObject { ["ev"] = "welcome" });
            Send(c, RoomList());
        }
        try
        {
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                JsonObject m = JsonNode.Parse(line).AsObject();
                lock (gate)
                {
                    Handle(c, m);
                }
            }
        }
        catch (Exception e) when (!(e is IOException))
        {
            Console.Error.WriteLine("PhotonServer: dropping a client: " + e.Message);
        }
        catch (IOException)
        {
        }
        lock (gate)
        {
            clients.Remove(c);
            Leave(c);
        }
        tcp.Close();
    }

    static void Send(Client c, JsonObject m)
    {
        m["clock"] = clock.ElapsedMilliseconds;
        try
        {
            c.writer.WriteLine(m.ToJsonString());
        }
        catch (Exception)
        {
            // a dead connection: its reader ends and removes it
        }
    }

    static void Handle(Client c, JsonObject m)
    {
        string op = (string)m["op"];
        if (op == "create" || op == "join")
        {
            string name = (string)m["room"] ?? "";
            rooms.TryGetValue(name, out Room room);
            string refusal = c.room != null ? "already in a room"
                : op == "create" ? (room != null ? "a room of that name exists" : null)
                : room == null ? "no such room"
                : room.max > 0 && room.players.Count >= room.max ? "the room is full" : null;
            if (refusal != null)
            {
                Send(c, new JsonObject { ["ev"] = "failed", ["op"] = op, ["msg"] = refusal });
                return;
            }
            if (op == "create")
            {
                room = rooms[name] = new Room
                {
                    name = name, max = (int?)m["max"] ?? 0
                };
            }
            c.name = (string)m["name"] ?? "";
            c.room = room;
            c.actor = ++room.lastActor;
            foreach (Client p in room.players)
            {
                Send(p, new JsonObject { ["ev"] = "enter", ["id"] = c.actor, ["name"] = c.name });
            }
            room.players.Add(c);
            var players = new JsonArray(room.players.Select(p => (JsonNode)new JsonArray(p.actor, p.name)).ToArray());
            Send(c, new JsonObject { ["ev"] = "joined", ["room"] = name, ["max"] = room.max, ["actor"] = c.actor,
                ["master"] = room.Master, ["players"] = players, ["created"] = op == "create" });
            foreach ((int own, JsonObject ev) b in room.buffer)
            {
                Send(c, b.ev);
            }
            Lobby();
        }
        else if (op == "ev" && c.room != null)
        {
            var ev = new JsonObject { ["ev"] = "ev", ["d"] = m["d"]?.DeepClone() };
            if ((bool?)m["buf"] == true)
            {
                c.room.buffer.Add(((int?)m["own"] ?? c.actor, ev));
            }
            foreach (Client p in c.room.players)
            {
                if (p != c)
                {
                    Send(p, ev);
                }
            }
        }
    }

    // A player leaves: the room forgets the objects it owned; the lowest actor left is the master; empty rooms close.
    static void Leave(Client c)
    {
        Room room = c.room;
        if (room == null)
        {
            return;
        }
        c.room = null;
        room.players.Remove(c);
        if (room.players.Count == 0)
        {
            rooms.Remove(room.name);
        }
        else
        {
            room.buffer.RemoveAll(b => b.own == c.actor);
            foreach (Client p in room.players)
            {
                Send(p, new JsonObject { ["ev"] = "leave", ["id"] = c.actor, ["master"] = room.Master });
            }
        }
        Lobby();
    }

    static JsonObject RoomList()
    {
        var list = rooms.Values.Select(r => (JsonNode)new JsonArray(r.name, r.players.Count, r.max)).ToArray();
        return new JsonObject { ["ev"] = "rooms", ["l"] = new JsonArray(list) };
    }

    // The room list goes to every client in the lobby (in no room) whenever rooms change.
    static void Lobby()
    {
        foreach (Client c in clients.Where(c => c.room == null))
        {
            Send(c, RoomList());
        }
    }
}
