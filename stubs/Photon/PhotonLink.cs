// Stand-in for the network peer inside Photon Unity Networking: the TCP connection to the Photon server stand-in
// (stubs/PhotonServer) and the encoding of RPC arguments and stream values.
// Wire: one JSON object a line each way. Client ops: create/join {room, name, ...}, ev {buf, own, d}.
// Server messages, each with "clock" (ms since the server started): welcome, rooms, joined, failed, enter, leave, ev.
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using UnityEngine;

sealed class PhotonLink
{
    // Filled by the reader thread, emptied on the main thread by PhotonNetwork's pump. "#fail" and "#down" are
    // this side's own notes: the connection could not be made / was lost.
    public readonly ConcurrentQueue<JsonObject> queue = new ConcurrentQueue<JsonObject>();
    readonly TcpClient tcp = new TcpClient();
    StreamWriter writer;
    int ended;

    public PhotonLink(string host, int port)
    {
        new Thread(() => Run(host, port)) { IsBackground = true, Name = "PhotonLink" }.Start();
    }

    void Run(string host, int port)
    {
        StreamReader reader;
        try
        {
            if (!tcp.ConnectAsync(host, port).Wait(3000))
            {
                throw new TimeoutException();
            }
            tcp.NoDelay = true;
            NetworkStream s = tcp.GetStream();
            writer = new StreamWriter(s, new UTF8Encoding(false)) { AutoFlush = true, NewLine = "\n" };
            reader = new StreamReader(s, Encoding.UTF8);
        }
        catch (Exception e)
        {
            DisconnectCause cause = e is TimeoutException ? DisconnectCause.TimeoutDisconnect : DisconnectCause.ExceptionOnConnect;
            End("#fail", (int)cause);
            return;
        }
        try
        {
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                queue.Enqueue(JsonNode.Parse(line).AsObject());
            }
        }
        catch (Exception)
        {
        }
        End("#down", (int)DisconnectCause.DisconnectByServer);
    }

    void End(string note, int cause)
    {
        if (Interlocked.Exchange(ref ended, 1) == 0)
        {
            queue.Enqueue(new JsonObject { ["ev"] = note, ["cause"] = cause });
            tcp.Dispose();
        }
    }

    public void Send(JsonObject message)
    {
        try
        {
            writer.WriteLine(message.ToJsonString());
        }
        catch (Exception)
        {
            End("#down", (int)DisconnectCause.InternalReceiveException);
        }
    }

    public void Close()
    {
        Interlocked.Exchange(ref ended, 1);
        tcp.Dispose();
    }

    // A value as a one-key object naming its type, so that it comes back as the same type.
    public static JsonNode Encode(object o)
    {
        switch (o)
        {
            case null: return null;
            case int i: return new JsonObject { ["i"] = i };
            case float f: return new JsonObject { ["f"] = Num(f) };
            case double d: return new JsonObject { ["d"] = Num(d) };
            case bool b: return new JsonObject { ["b"] = b };
            case Vector3 v: return new JsonObject { ["v"] = new JsonArray(Num(v.x), Num(v.y), Num(v.z)) };
            case Quaternion q: return new JsonObject { ["q"] = new JsonArray(Num(q.x), Num(q.y), Num(q.z), Num(q.w)) };
            case object[] a: return new JsonObject { ["o"] = new JsonArray(a.Select(Encode).ToArray()) };
        }
        throw new ArgumentException("Photon can't send a value of type " + o.GetType());
    }

    public static object Decode(JsonNode n)
    {
        if (n == null)
        {
            return null;
        }
        var (k, v) = n.AsObject().First();
        switch (k)
        {
            case "i": return (int)v;
            case "f": return Flt(v);
            case "d": return Dbl(v);
            case "b": return (bool)v;
            case "v": return new Vector3(F(v, 0), F(v, 1), F(v, 2));
            case "q": return new Quaternion(F(v, 0), F(v, 1), F(v, 2), F(v, 3));
            case "o": return v.AsArray().Select(Decode).ToArray();
        }
        throw new ArgumentException("Photon can't read a value of type " + k);
    }

    // JSON has no NaN or infinities: those travel as text.
    static JsonNode Num(double d)
    {
        return double.IsFinite(d) ? JsonValue.Create(d) : JsonValue.Create(d.ToString(CultureInfo.InvariantCulture));
    }

    static JsonNode Num(float f)
    {
        return float.IsFinite(f) ? JsonValue.Create(f) : JsonValue.Create(f.ToString(CultureInfo.InvariantCulture));
    }

    static double Dbl(JsonNode n)
    {
        return n.GetValueKind() == JsonValueKind.String ? double.Parse((string)n, CultureInfo.InvariantCulture) : (double)n;
    }

    static float Flt(JsonNode n)
    {
        return n.GetValueKind() == JsonValueKind.String ? float.Parse((string)n, CultureInfo.InvariantCulture) : (float)n;
    }

    static float F(JsonNode a, int i)
    {
        return Flt(a[i]);
    }
}
