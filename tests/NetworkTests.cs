using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading;
using UnityEngine;
using Xunit;

// J23–J25: what reaches the other players. The server stand-in runs as its own process on a free loopback port;
// remote copies are fed either by a second example instance (J23) or by a bare peer speaking the wire (J24, J25).
public class NetworkTests : GameTest
{
    // A program of the test output folder (PhotonServer.dll, example.dll) with its output collected.
    internal sealed class Proc : IDisposable
    {
        readonly Process p;
        readonly List<string> lines = new List<string>();

        public Proc(string dll, string args)
        {
            var si = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, dll) + "\" " + args)
            {
                UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true,
                RedirectStandardError = true, WorkingDirectory = AppContext.BaseDirectory
            };
            p = Process.Start(si);
            p.OutputDataReceived += (s, e) => Add(e.Data);
            p.ErrorDataReceived += (s, e) => Add(e.Data == null ? null : "! " + e.Data);
            p.BeginOutputReadLine();
            p.BeginErrorReadLine();
        }

        void Add(string line)
        {
            lock (lines)
            {
                lines.Add(line ?? "");
            }
        }

        public string Output()
        {
            lock (lines)
            {
                return string.Join("\n", lines);
            }
        }

        public void Input(params string[] input)
        {
            foreach (string l in input)
            {
                p.StandardInput.WriteLine(l);
            }
            p.StandardInput.Flush();
        }

        // Asks for `show` until a finished screen listing passes the check (bounded); returns it.
        public string Screen(Func<string, bool> ok, int ms = 20000)
        {
            var w = Stopwatch.StartNew();
            int old = Output().Split("-- frame ").Length;
            while (w.ElapsedMilliseconds < ms && !p.HasExited)
            {
                Input("show", "wait 6");
                Thread.Sleep(200);
                string[] blocks = Output().Split("-- frame ");
                string done = blocks.Take(blocks.Length - 1).Skip(old).LastOrDefault(ok);
                if (done != null)
                {
                    return done;
                }
            }
            throw new TimeoutException("no such screen; output:\n" + Output());
        }

        public void Dispose()
        {
            try
            {
                p.Kill(true);
                p.WaitForExit(5000);
            }
            catch (InvalidOperationException)
            {
            }
            p.Dispose();
        }
    }

    internal static Proc Server(out int port)
    {
        var server = new Proc("PhotonServer.dll", "0");
        var w = Stopwatch.StartNew();
        Match m;
        while (!(m = Regex.Match(server.Output(), @"listening on 127\.0\.0\.1:(\d+)")).Success && w.ElapsedMilliseconds < 10000)
        {
            Thread.Sleep(20);
        }
        Assert.True(m.Success, "server did not start: " + server.Output());
        port = int.Parse(m.Groups[1].Value);
        return server;
    }

    static float X(string screen, string name)
    {
        Match m = Regex.Match(screen, name + @" at \((-?[\d.]+), (-?[\d.]+)");
        Assert.True(m.Success, name + " not shown in:\n" + screen);
        return float.Parse(m.Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture);
    }

    // The lobby's menu objects on screen, from the Lobby scene built here as the example builds it.
    static string[] Click(string name)
    {
        Vector3 s = Pt(GameObject.Find(name).transform.position);
        string at = (int)s.x + " " + (int)s.y;
        return new[] { "mouse 0 down " + at, "wait 2", "mouse 0 up " + at, "wait 2" };
    }

    [Fact]
    public void J23_SecondInstanceSeesTheFirstPlayersAvatarFollow()
    {
        Host.LoadLevel("Lobby");
        using (Proc server = Server(out int port))
        using (Proc a = new Proc("example.dll", "--port " + port))
        using (Proc b = new Proc("example.dll", "--port " + port))
        {
            a.Input(Click("Splash"));
            a.Screen(s => s.Contains("NewGame at"));
            a.Input(Click("NewGame").Concat(Click("Level1Button")).ToArray());
            a.Screen(s => s.Contains("HalsteinBody"));
            b.Input(Click("Splash"));
            b.Screen(s => s.Contains("JoinGame at"));
            b.Input(Click("JoinGame").Concat(Click("Level1Button")).ToArray());
            string seen = b.Screen(s => s.Contains("HalsteinBody") && s.Contains("MitsiBody"));
            Assert.InRange(X(seen, "HalsteinBody"), -20.2f, -19.8f);
            a.Screen(s => s.Contains("MitsiBody"));
            a.Input("key RightArrow down", "wait 60", "key RightArrow up", "wait 60");
            float moved = X(a.Screen(s => X(s, "HalsteinBody") > -16f), "HalsteinBody");  // after the key and waits
            seen = b.Screen(s => Math.Abs(X(s, "HalsteinBody") - moved) < 0.2f);
            Assert.InRange(X(seen, "MitsiBody"), -17.2f, -16.8f);
        }
    }

    // A client of the server stand-in written here: it speaks the wire of stubs/Photon/PhotonLink.cs.
    internal sealed class Peer : IDisposable
    {
        readonly TcpClient tcp = new TcpClient();
        readonly StreamReader reader;
        readonly StreamWriter writer;

        public Peer(int port)
        {
            tcp.Connect(IPAddress.Loopback, port);
            NetworkStream s = tcp.GetStream();
            s.ReadTimeout = 10000;
            reader = new StreamReader(s);
            writer = new StreamWriter(s) { AutoFlush = true, NewLine = "\n" };
        }

        public void Send(JsonObject op)
        {
            writer.WriteLine(op.ToJsonString());
        }

        public JsonObject Expect(string ev)
        {
            while (true)
            {
                JsonObject m = JsonNode.Parse(reader.ReadLine()).AsObject();
                if ((string)m["ev"] == ev)
                {
                    return m;
                }
            }
        }

        // An event to the room's other players, as PhotonNetwork sends one: d {k, ...}.
        public void Event(bool buffered, JsonObject d)
        {
            Send(new JsonObject { ["op"] = "ev", ["buf"] = buffered, ["own"] = 0, ["d"] = d });
        }

        public void Dispose()
        {
            tcp.Dispose();
        }
    }

    // The first peer creates a room and so is its master (actor 1), the others join it; before this client joins it
    // as the last actor, `early` runs.
    internal static void JoinPeersRoom(int port, Action<double> early, params Peer[] peers)
    {
        peers[0].Send(new JsonObject { ["op"] = "create", ["room"] = "R", ["max"] = peers.Length + 1, ["name"] = "peer" });
        double clock = (double)peers[0].Expect("joined")["clock"] / 1000.0;
        foreach (Peer p in peers.Skip(1))
        {
            p.Send(new JsonObject { ["op"] = "join", ["room"] = "R", ["name"] = "peer" });
            p.Expect("joined");
        }
        early(clock);
        PhotonNetwork.portOverride = port;
        PhotonNetwork.ConnectUsingSettings("1.0");
        Assert.True(RunUntil(() => PhotonNetwork.GetRoomList().Length == 1));
        PhotonNetwork.JoinRoom(PhotonNetwork.GetRoomList()[0]);
        Assert.True(RunUntil(() => PhotonNetwork.room != null));
        Assert.False(PhotonNetwork.isMasterClient);
        peers[peers.Length - 1].Expect("enter");
    }

    internal static JsonObject V(Vector3 v)
    {
        return new JsonObject { ["v"] = new JsonArray(v.x, v.y, v.z) };
    }

    // A networked body as a level would hold it: its view, a rigidbody and the visible part that is smoothed.
    static NetworkedObject Spirit(out Transform visible)
    {
        GameObject go = new GameObject("Spirit");
        Rigidbody rb = go.AddComponent<Rigidbody>();
        rb.useGravity = false;
        visible = new GameObject("Visible").transform;
        go.AddComponent<PhotonView>();
        NetworkedObject no = go.AddComponent<NetworkedObject>();
        no.visibleAspect = visible;
        return no;
    }

    [Fact]
    public void J24_OwnersArrowKeysPushItsBody()
    {
        PhotonNetwork.offlineMode = true;
        Rigidbody rb = Spirit(out Transform visible).rigidbody;
        Run(1);
        Hold(KeyCode.RightArrow, 60);  // 1 u/s² for the 50 physics steps of a second
        Near(new Vector3(1f, 0f, 0f), rb.velocity);
        Near(new Vector3(0.51f, 0f, 0f), rb.position);
        Host.SetKey(KeyCode.UpArrow, true);
        Run(2);  // once per press
        Near(new Vector3(1f, 3f, 0f), rb.velocity);
        Host.SetKey(KeyCode.UpArrow, false);
        Host.SetKey(KeyCode.DownArrow, true);
        Run(2);
        Near(new Vector3(1f, 0f, 0f), rb.velocity);
        Assert.Equal(rb.position, visible.position);
    }

    // The remote branch: the peer, as the owner's client, streams position, velocity and send time to this client;
    // then this client owns one and streams it to the peer.
    [Fact]
    public void NetworkedObjectStreamFromOwnerToRemoteCopy()
    {
        Rigidbody rb = Spirit(out Transform visible).rigidbody;
        using (Proc server = Server(out int port))
        using (Peer peer = new Peer(port))
        {
            JoinPeersRoom(port, t => { }, peer);
            double sent = PhotonNetwork.time - 0.45;  // predicted in steps of maxDT 0.1, then the rest
            var values = new JsonArray(V(new Vector3(1f, 2f, 0f)), V(new Vector3(4f, 0f, 0f)), new JsonObject { ["d"] = sent });
            var view = new JsonObject { ["v"] = rb.GetComponent<PhotonView>().viewID.ID, ["a"] = new JsonObject { ["o"] = values } };
            peer.Event(false, new JsonObject { ["k"] = "ser", ["l"] = new JsonArray(view) });
            Assert.True(RunUntil(() => rb.position.y == 2f));
            double late = PhotonNetwork.time - sent;
            Assert.InRange(rb.position.x, 1f + 4f * 0.45f, 1f + 4f * (float)late);  // pos + vel · (now − sent)
            Near(new Vector3(4f, 0f, 0f), rb.velocity);
            Vector3 from = visible.position;
            Run(1);
            Near(Vector3.Lerp(from, rb.position, Dt * 7.8f), visible.position);
            Assert.True(visible.position.x < 0.2f * rb.position.x);
            Host.SetKey(KeyCode.RightArrow, true);  // not the owner: keys do nothing
            Host.SetKey(KeyCode.UpArrow, true);
            Run(3);
            Near(new Vector3(4f, 0f, 0f), rb.velocity);
            Host.SetKey(KeyCode.RightArrow, false);
            Host.SetKey(KeyCode.UpArrow, false);
            // The owner's side: a copy this client instantiates streams its body to the peer.
            Host.Prefab("Spirit", () => { NetworkedObject o = Spirit(out Transform v); v.parent = o.transform; return o.gameObject; });
            Rigidbody mine = PhotonNetwork.Instantiate("Spirit", new Vector3(5f, 1f, 0f), Quaternion.identity, 0).rigidbody;
            mine.velocity = new Vector3(0f, -2f, 0f);
            double t0 = PhotonNetwork.time;
            Run(10);
            JsonObject d;
            do
            {
                d = peer.Expect("ev")["d"].AsObject();
            }
            while ((string)d["k"] != "ser");
            Assert.Equal(mine.GetComponent<PhotonView>().viewID.ID, (int)d["l"][0]["v"]);
            JsonArray got = d["l"][0]["a"]["o"].AsArray();
            Assert.Equal(5f, (float)got[0]["v"][0]);
            Assert.InRange((float)got[0]["v"][1], 1f - 2f * 10 * Dt, 1f);
            Assert.Equal(-2f, (float)got[1]["v"][1]);
            Assert.InRange((double)got[2]["d"], t0, PhotonNetwork.time);
        }
    }

    static NetAnimation Animated(float startTime)
    {
        GameObject go = new GameObject("Animated");
        go.AddComponent<PhotonView>();
        Animation anim = go.AddComponent<Animation>();
        anim.clip = Scenes.Anim("Spin", 10f);
        NetAnimation na = go.AddComponent<NetAnimation>();
        na.myAnim = anim;
        na.startTime = startTime;
        return na;
    }

    [Fact]
    public void J25_AnimationStartsAtTheScheduledNetworkTime()
    {
        PhotonNetwork.offlineMode = true;
        Animation anim = Animated(1f).myAnim;
        Run(1);
        double due = PhotonNetwork.time + 1f;
        while (anim["Spin"].time == 0 && PhotonNetwork.time < due + 0.5)
        {
            Run(1);
        }
        // It started (now less its time) on the first frame at or after the due time.
        Assert.InRange(PhotonNetwork.time - anim["Spin"].time, due - 1e-4, due + Dt + 1e-4);
    }

    [Fact]
    public void LateJoinerJumpsTheAnimationAhead()
    {
        Animation anim = Animated(100f).myAnim;  // this client's own schedule lies far ahead
        using (Proc server = Server(out int port))
        using (Peer peer = new Peer(port))
        {
            double start = 0;
            JoinPeersRoom(port, now =>
            {
                start = now - 2;  // the first client started it 2 s ago: its buffered NetPlay
                var rpc = new JsonObject { ["k"] = "rpc", ["v"] = anim.GetComponent<PhotonView>().viewID.ID,
                    ["m"] = "NetPlay", ["a"] = new JsonObject { ["o"] = new JsonArray(new JsonObject { ["d"] = start }) } };
                peer.Event(true, rpc);
            }, peer);
            Assert.True(RunUntil(() => anim["Spin"].time > 0));
            Assert.InRange(anim["Spin"].time, 2f, (float)(PhotonNetwork.time - start) + 0.01f);
            // Not the master: this client's own copy waits for the master's schedule and sends none.
            Animation own = Animated(0.1f).myAnim;
            Run(30);
            Assert.Equal(0f, own["Spin"].time);
        }
    }
}
