// Stand-in for Photon Unity Networking's PhotonNetwork (PUN classic): connection, rooms, Instantiate, RPCs and
// OnPhotonSerializeView, offline (local delivery, no socket) and online through the Photon server stand-in
// (stubs/PhotonServer, see PhotonLink.cs for the wire). Both take one code path; offline simply sends nothing.
// Port override, stand-in only: PhotonNetwork.portOverride, when not 0, replaces ServerPort of
// ProjectSettings/PhotonServerSettings.txt, so that a test or host can point clients at a server of its own
// (a setting of the host like that file: Host.Reset leaves it).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

public static class PhotonNetwork
{
    static readonly Dictionary<int, PhotonView> views = new Dictionary<int, PhotonView>();
    static readonly Dictionary<(Type, string), MethodInfo[]> methods = new Dictionary<(Type, string), MethodInfo[]>();
    static readonly Stopwatch watch = Stopwatch.StartNew();
    static bool offline, joining, haveClock;
    static PhotonLink link;
    static ConnectionState state;
    static PhotonPlayer local;
    static Room current;
    static RoomInfo[] rooms;
    static int sceneIds, lastId;
    static float nextSerialize;
    static double clockOffset;

    static PhotonNetwork()
    {
        Host.AfterUpdate += Pump;
        Host.Resetting += Reset;
        Host.LevelLoading += name =>
        {
            sceneIds = 0;
            foreach (int id in views.Keys.Where(k => !views[k]).ToList())
            {
                views.Remove(id);
            }
        };
        Reset();
    }

    static void Reset()
    {
        link?.Close();
        link = null;
        offline = joining = haveClock = false;
        state = ConnectionState.Disconnected;
        local = new PhotonPlayer(true, -1, "");
        current = null;
        rooms = new RoomInfo[0];
        sceneIds = lastId = 0;
        nextSerialize = 0;
        views.Clear();
        isMessageQueueRunning = true;
        sendRateOnSerialize = 10;
    }

    public static int portOverride { get; set; }

    public static bool offlineMode
    {
        get { return offline; }
        set
        {
            if (value == offline)
            {
                return;
            }
            if (value && link != null)
            {
                Debug.LogWarning("PhotonNetwork: can't switch to offline mode while connected to the server");
                return;
            }
            offline = value;
            current = null;
            joining = false;
            local.ID = value ? 1 : -1;
        }
    }

    public static ConnectionState connectionState => offline ? ConnectionState.Connected : state;

    public static bool connected => connectionState == ConnectionState.Connected;

    public static PhotonPlayer player => local;

    public static string playerName
    {
        get { return local.name; }
        set { local.name = value; }
    }

    public static bool isMasterClient => offline || current != null && current.masterId == local.ID;

    public static Room room => current;

    public static int sendRateOnSerialize { get; set; }

    // While false, incoming messages wait in the queue and nothing is serialized.
    public static bool isMessageQueueRunning { get; set; }

    // Offline: the frame clock. Online: the server's clock, from the least delayed of its stamps (the largest
    // server-minus-local difference seen).
    public static double time =>
        offline || link == null || !haveClock ? Time.time : (watch.Elapsed.TotalMilliseconds + clockOffset) / 1000.0;

    public static RoomInfo[] GetRoomList()
    {
        return offline ? new RoomInfo[0] : rooms;
    }

    /// <summary>
    /// gameVersion is ignored in this stub, unlike PUN, where players connected with different game
    /// versions are kept apart.
    /// </summary>
    public static void ConnectUsingSettings(string gameVersion)
    {
        if (offline || link != null)
        {
            Debug.LogWarning("PhotonNetwork.ConnectUsingSettings: already connected or offline");
            return;
        }
        string host = "localhost";
        int port = 5055;
        string file = Path.Combine(AppContext.BaseDirectory, "ProjectSettings", "PhotonServerSettings.txt");
        foreach (string line in File.Exists(file) ? File.ReadAllLines(file) : new string[0])
        {
            string[] kv = line.Split(':', 2);
            if (kv.Length == 2 && kv[0].Trim() == "ServerAddress")
            {
                host = kv[1].Trim();
            }
            else if (kv.Length == 2 && kv[0].Trim() == "ServerPort")
            {
                int.TryParse(kv[1].Trim(), out port);
            }
        }
        if (portOverride != 0)
        {
            port = portOverride;
        }
        state = ConnectionState.Connecting;
        link = new PhotonLink(host, port);
    }

    public static void CreateRoom(string roomName, bool isVisible, bool isOpen, int maxPlayers)
    {
        if (CanEnter("CreateRoom"))
        {
            // isVisible and isOpen are ignored in this stub: the room always shows in the room
            // list and can always be joined until it is full. In PUN, a room that is not visible
            // stays out of the lobby list, and a room that is not open cannot be joined.
            Enter(new JsonObject { ["op"] = "create", ["room"] = roomName, ["max"] = maxPlayers }, maxPlayers);
        }
    }

    public static void JoinRoom(RoomInfo roomInfo)
    {
        if (CanEnter("JoinRoom"))
        {
            Enter(new JsonObject { ["op"] = "join", ["room"] = roomInfo.name }, roomInfo.maxPlayers);
        }
    }

    static bool CanEnter(string what)
    {
        if (!connected)
        {
            Debug.LogWarning("PhotonNetwork." + what + ": not connected");
        }
        return connected && current == null && !joining;  // in or entering a room already: ignored
    }

    static void Enter(JsonObject op, int maxPlayers)
    {
        if (offline)
        {
            // The same answer the server gives, made here: a room with player 1 as its master.
            var me = new JsonArray(new JsonArray(1, local.name));
            Joined(new JsonObject { ["room"] = (string)op["room"], ["max"] = maxPlayers, ["actor"] = 1, ["master"] = 1,
                ["players"] = me, ["created"] = (string)op["op"] == "create" });
            return;
        }
        op["name"] = local.name;
        joining = true;
        link.Send(op);
    }

    static void Joined(JsonObject m)
    {
        joining = false;
        local.ID = (int)m["actor"];
        current = new Room((string)m["room"], (int)m["max"]) { masterId = (int)m["master"] };
        foreach (JsonNode p in m["players"].AsArray())
        {
            int id = (int)p[0];
            current.Add(id == local.ID ? local : new PhotonPlayer(false, id, (string)p[1]));
        }
        if ((bool)m["created"])
        {
            Broadcast("OnCreatedRoom", null);
        }
        Broadcast("OnJoinedRoom", null);
    }

    // SendMessage to every active object with scripts.
    static void Broadcast(string message, object arg)
    {
        var seen = new HashSet<GameObject>();
        foreach (Object o in Object.FindObjectsOfType(typeof(UnityEngine.MonoBehaviour)))
        {
            GameObject go = ((Component)o).gameObject;
            if (seen.Add(go))
            {
                go.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
            }
        }
    }

    public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, int group)
    {
        // group is ignored in this stub, unlike PUN, where it sets the interest group of the
        // object's messages.
        return Spawn(prefabName, position, rotation, null, local.ID);
    }

    public static GameObject InstantiateSceneObject(string prefabName, Vector3 position, Quaternion rotation, int group, object[] data)
    {
        if (!isMasterClient)
        {
            Debug.LogError("PhotonNetwork.InstantiateSceneObject: only the master client can do this");
            return null;
        }
        // group is ignored in this stub as well.
        return Spawn(prefabName, position, rotation, data, 0);
    }

    static GameObject Spawn(string prefabName, Vector3 position, Quaternion rotation, object[] data, int owner)
    {
        if (!offline && current == null)
        {
            Debug.LogError("PhotonNetwork.Instantiate " + prefabName + ": not in a room");
            return null;
        }
        if (!(Resources.Load(prefabName) is GameObject prefab))
        {
            Debug.LogError("PhotonNetwork.Instantiate: no prefab named " + prefabName);
            return null;
        }
        return Host.Instantiate(prefab, position, rotation, root =>
        {
            var ids = new JsonArray();
            foreach (PhotonView v in root.GetComponentsInChildren<PhotonView>())
            {
                v.Setup(NextId(), owner, data);
                ids.Add(v.viewID.ID);
            }
            // Sent before Awake, so that whatever the new object sends comes after it everywhere.
            if (Online)
            {
                Send(new JsonObject { ["k"] = "inst", ["p"] = prefabName, ["pos"] = PhotonLink.Encode(position),
                    ["rot"] = PhotonLink.Encode(rotation), ["ids"] = ids, ["o"] = owner, ["d"] = PhotonLink.Encode(data) },
                    PhotonTargets.OthersBuffered, owner);
            }
        });
    }

    // Ids of the local player's objects: actor * 1000 + n, n from 1.
    static int NextId() => Math.Max(local.ID, 1) * 1000 + ++lastId;

    // Scene views in creation order from 1.
    internal static int NextSceneId() => ++sceneIds;

    internal static void Register(PhotonView v)
    {
        views[v.viewID.ID] = v;
    }

    internal static void Unregister(PhotonView v, int id)
    {
        if (views.TryGetValue(id, out PhotonView had) && ReferenceEquals(had, v))
        {
            views.Remove(id);
        }
    }

    internal static PhotonView Find(int id)
    {
        return views.TryGetValue(id, out PhotonView v) && v ? v : null;
    }

    internal static PhotonPlayer Player(int actor)
    {
        if (actor == local.ID)
        {
            return local;
        }
        return current != null && current.players.TryGetValue(actor, out PhotonPlayer p) ? p : new PhotonPlayer(false, actor, "");
    }

    internal static void RPC(PhotonView view, string method, PhotonTargets target, object[] args)
    {
        if (Online)
        {
            Send(new JsonObject { ["k"] = "rpc", ["v"] = view.viewID.ID, ["m"] = method, ["a"] = PhotonLink.Encode(args) },
                target, view.ownerActor);
        }
        // Only the target's buffering reaches the wire, so every target other than All and
        // AllBuffered goes to all other players in the room and is not run locally. In PUN,
        // PhotonTargets.MasterClient reaches the master client alone, including this client when
        // it is the master.
        if (target == PhotonTargets.All || target == PhotonTargets.AllBuffered)
        {
            Call(view, method, args);
        }
    }

    static bool Online => !offline && link != null && current != null;

    // Online in a room: to the others, buffered for later joiners when the target says so.
    static void Send(JsonObject ev, PhotonTargets target, int owner)
    {
        bool buffered = target == PhotonTargets.AllBuffered || target == PhotonTargets.OthersBuffered;
        link.Send(new JsonObject { ["op"] = "ev", ["buf"] = buffered, ["own"] = owner, ["d"] = ev });
    }

    static void Call(PhotonView view, string method, object[] args)
    {
        bool found = false;
        foreach (UnityEngine.MonoBehaviour mb in view.GetComponents<UnityEngine.MonoBehaviour>())
        {
            foreach (MethodInfo m in Methods(mb.GetType(), method).Where(m => m.GetParameters().Length == args.Length))
            {
                found = true;
                m.Invoke(mb, BindingFlags.DoNotWrapExceptions, null, args, null);
                break;
            }
        }
        if (!found)
        {
            Debug.LogError("PhotonView " + view.viewID.ID + " has no [RPC] method " + method + " taking " + args.Length + " arguments");
        }
    }

    // The methods of that name on a script type: [RPC] ones for RPCs, any for OnPhotonSerializeView; overrides once.
    static MethodInfo[] Methods(Type type, string name)
    {
        if (!methods.TryGetValue((type, name), out MethodInfo[] found))
        {
            var list = new List<MethodInfo>();
            const BindingFlags all = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = type; t != null && t != typeof(UnityEngine.MonoBehaviour); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(all))
                {
                    if (m.Name == name && !m.IsAbstract && (name == "OnPhotonSerializeView" || m.IsDefined(typeof(RPC), true))
                        && !list.Any(x => x.GetBaseDefinition() == m.GetBaseDefinition()))
                    {
                        list.Add(m);
                    }
                }
            }
            methods[(type, name)] = found = list.ToArray();
        }
        return found;
    }

    // A failing view is logged, as the engine logs a failing script, and the others go on.
    static void Serialize(PhotonView view, PhotonStream stream)
    {
        try
        {
            // Every script on the view's GameObject that has OnPhotonSerializeView is called here,
            // unlike PUN, where only the components the PhotonView observes are serialized.
            foreach (UnityEngine.MonoBehaviour mb in view.GetComponents<UnityEngine.MonoBehaviour>())
            {
                foreach (MethodInfo m in Methods(mb.GetType(), "OnPhotonSerializeView").Where(m => m.GetParameters().Length == 2))
                {
                    m.Invoke(mb, BindingFlags.DoNotWrapExceptions, null, new object[] { stream, new PhotonMessageInfo() }, null);
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    // Once a frame, after Update: incoming messages in order, then this client's views' streams.
    static void Pump()
    {
        while (link != null && isMessageQueueRunning && link.queue.TryDequeue(out JsonObject m))
        {
            try
            {
                if (Handle(m))
                {
                    break;  // just entered a room: let the game pause the queue before what the room sends
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
        if (Online && current.playerCount > 1 && isMessageQueueRunning && Time.time >= nextSerialize)
        {
            nextSerialize = Time.time + 1f / Math.Max(1, sendRateOnSerialize);
            var list = new JsonArray();
            foreach (PhotonView v in views.Values.ToList())
            {
                if (v && v.isMine)
                {
                    var values = new List<object>();
                    Serialize(v, new PhotonStream(true, values));
                    if (values.Count > 0)
                    {
                        list.Add(new JsonObject { ["v"] = v.viewID.ID, ["a"] = PhotonLink.Encode(values.ToArray()) });
                    }
                }
            }
            if (list.Count > 0)
            {
                Send(new JsonObject { ["k"] = "ser", ["l"] = list }, PhotonTargets.Others, 0);
            }
        }
    }

    static bool Handle(JsonObject m)
    {
        if (m["clock"] != null)
        {
            double offset = (double)m["clock"] - watch.Elapsed.TotalMilliseconds;
            if (!haveClock || offset > clockOffset)
            {
                clockOffset = offset;
                haveClock = true;
            }
        }
        switch ((string)m["ev"])
        {
            case "#fail":
            case "#down":
                bool wasUp = state == ConnectionState.Connected;
                link.Close();
                link = null;
                current = null;
                joining = false;
                state = ConnectionState.Disconnected;
                if (wasUp)
                {
                    Broadcast("OnDisconnectedFromPhoton", null);
                }
                else
                {
                    Broadcast("OnFailedToConnectToPhoton", (DisconnectCause)(int)m["cause"]);
                }
                break;
            case "welcome":
                // This stub calls no callback here, unlike PUN, which calls OnConnectedToPhoton
                // once the connection is made.
                state = ConnectionState.Connected;
                break;
            case "rooms":
                // The list is only stored in this stub, unlike PUN, which also calls
                // OnReceivedRoomListUpdate.
                rooms = m["l"].AsArray().Select(r => new RoomInfo((string)r[0], (int)r[1], (int)r[2])).ToArray();
                break;
            case "joined":
                Joined(m);
                return true;
            case "failed":
                joining = false;
                // A refusal is only logged in this stub, unlike PUN, which calls
                // OnPhotonCreateRoomFailed or OnPhotonJoinRoomFailed.
                Debug.LogWarning("PhotonNetwork: " + m["op"] + " failed: " + m["msg"]);
                break;
            case "enter":
                // A player entering is only recorded in this stub, unlike PUN, which also calls
                // OnPhotonPlayerConnected.
                current?.Add(new PhotonPlayer(false, (int)m["id"], (string)m["name"]));
                break;
            case "leave":
                int gone = (int)m["id"];
                if (current != null)
                {
                    current.Remove(gone);
                    // A new master is only recorded in this stub, unlike PUN, which calls
                    // OnPhotonPlayerDisconnected and, when the master changes,
                    // OnMasterClientSwitched.
                    current.masterId = (int)m["master"];
                }
                foreach (PhotonView v in views.Values.Where(v => v && v.ownerActor == gone).ToList())
                {
                    Object.Destroy(v.gameObject);
                }
                break;
            case "ev":
                Event(m["d"].AsObject());
                break;
        }
        return false;
    }

    static void Event(JsonObject d)
    {
        switch ((string)d["k"])
        {
            case "rpc":
                PhotonView view = Find((int)d["v"]);
                if (view == null)
                {
                    Debug.LogWarning("PhotonNetwork: RPC " + d["m"] + " for missing view " + d["v"]);
                    return;
                }
                Call(view, (string)d["m"], (object[])PhotonLink.Decode(d["a"]));
                break;
            case "inst":
                if (!(Resources.Load((string)d["p"]) is GameObject prefab))
                {
                    Debug.LogError("PhotonNetwork: no prefab named " + d["p"]);
                    return;
                }
                JsonArray ids = d["ids"].AsArray();
                var data = (object[])PhotonLink.Decode(d["d"]);
                Host.Instantiate(prefab, (Vector3)PhotonLink.Decode(d["pos"]), (Quaternion)PhotonLink.Decode(d["rot"]), root =>
                {
                    int i = 0;
                    foreach (PhotonView v in root.GetComponentsInChildren<PhotonView>().Take(ids.Count))
                    {
                        v.Setup((int)ids[i++], (int)d["o"], data);
                    }
                });
                break;
            case "ser":
                foreach (JsonNode e in d["l"].AsArray())
                {
                    PhotonView v = Find((int)e["v"]);
                    if (v != null && !v.isMine)
                    {
                        var values = ((object[])PhotonLink.Decode(e["a"])).ToList();
                        Serialize(v, new PhotonStream(false, values));
                    }
                }
                break;
        }
    }
}
