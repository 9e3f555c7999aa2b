/*
 * Runs the game headless from scripted input: Main applies the command-line options, registers the
 * scenes, loads the Lobby and starts a background thread that queues each standard-input line. The
 * main loop then alternates between running queued commands and stepping the engine one frame of
 * Dt. It sleeps whenever simulated time runs ahead of the wall clock. The queue and the endOfInput
 * flag are the only state shared between the two threads. Show prints renderers and GUIText
 * contents for the current frame.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using UnityEngine;

// The host: builds the scenes, loads the Lobby and runs frames in real time, 60 a second, fed by input lines from
// standard input: key <KeyCode> down|up, mouse <0|1> down|up <x> <y>, mouse move <x> <y>, wait <frames>, show, quit.
// Options: --port N (the Photon server stand-in's port, instead of ProjectSettings'); --players N (the lobby's
// maxPlayers for the rooms it creates: 3 makes a room where the third player draws as the commander).
public static class Program
{
    /// <summary>
    /// One frame's length in seconds; frame n is due at n * Dt * 1000 milliseconds of wall time.
    /// </summary>
    const float Dt = 1f / 60f;
    const string Usage = "input: key <KeyCode> down|up, mouse <0|1> down|up <x> <y>, mouse move <x> <y>, wait <frames>, show, quit";
    static readonly ConcurrentQueue<string> lines = new ConcurrentQueue<string>();
    /// <summary>
    /// Volatile because the reader thread sets it and the main loop reads it.
    /// </summary>
    static volatile bool endOfInput;
    /// <summary>
    /// Frames still to run before further commands are taken; a wait sets it and each frame counts
    /// it down.
    /// </summary>
    static int waiting;
    static long frames;

    public static int Main(string[] args)
    {
        // The i + 1 bound keeps each option paired with a value; an option given last with no
        // value is ignored.
        for (int i = 0; i + 1 < args.Length; i++)
        {
            if (args[i] == "--port")
            {
                PhotonNetwork.portOverride = int.Parse(args[++i]);
            }
            else if (args[i] == "--players")
            {
                Scenes.players = int.Parse(args[++i]);
            }
        }
        Console.Error.WriteLine(Usage);
        Scenes.Register();
        Host.LoadLevel("Lobby");
        Thread reader = new Thread(Read);
        // A background thread does not keep the process alive while it is blocked in ReadLine
        // after Main returns.
        reader.IsBackground = true;
        reader.Start();
        Stopwatch clock = Stopwatch.StartNew();
        while (true)
        {
            string line;
            // Draining stops as soon as a wait is set. With "wait 3", waiting drops 3, 2, 1, 0
            // over three frames before the next line is read.
            while (waiting == 0 && lines.TryDequeue(out line))
            {
                if (!Command(line.Trim()))
                {
                    return 0;
                }
            }
            // endOfInput is set only after the last Enqueue, so once it reads true an empty queue
            // really means all input is done.
            if (waiting == 0 && endOfInput && lines.IsEmpty)
            {
                return 0;
            }
            Host.Frame(Dt);
            frames++;
            if (waiting > 0)
            {
                waiting--;
            }
            // Milliseconds the simulation is ahead of real time: frame 60 is due at 1000 ms, so
            // with 990 elapsed it sleeps 10. When it is behind, frames run back to back to catch
            // up.
            int ahead = (int)(frames * Dt * 1000 - clock.ElapsedMilliseconds);
            if (ahead > 0)
            {
                Thread.Sleep(ahead);
            }
        }
    }

    static void Read()
    {
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            lines.Enqueue(line);
        }
        endOfInput = true;
    }

    static bool Command(string line)
    {
        // A null separator splits on any whitespace, and RemoveEmptyEntries drops the gaps between
        // repeated spaces.
        string[] w = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        try
        {
            if (w.Length == 0 || w[0].StartsWith("#"))
            {
                return true;
            }
            switch (w[0])
            {
                case "quit":
                    return false;
                case "wait":
                    // A negative count becomes 0, so the wait has no effect.
                    waiting = Math.Max(0, int.Parse(w[1]));
                    return true;
                case "show":
                    Show();
                    return true;
                case "key":
                    // The key name is matched case-insensitively.
                    Host.SetKey((KeyCode)Enum.Parse(typeof(KeyCode), w[1], true), Down(w[2]));
                    return true;
                case "mouse":
                    if (w[1] == "move")
                    {
                        Host.SetMousePosition(new Vector3(Num(w[2]), Num(w[3]), 0f));
                    }
                    else
                    {
                        // The pointer moves before the button changes, so the press or release
                        // happens at the given point.
                        Host.SetMousePosition(new Vector3(Num(w[3]), Num(w[4]), 0f));
                        Host.SetMouseButton(int.Parse(w[1]), Down(w[2]));
                    }
                    return true;
            }
        }
        catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException)
        {
        }
        // Unknown commands end up here, and so do lines the catch absorbed: missing words, bad
        // numbers, or an unknown key. Either way the line is reported and the run goes on.
        Console.Error.WriteLine("? " + line + "   (" + Usage + ")");
        return true;
    }

    static bool Down(string s)
    {
        if (s == "down" || s == "up")
        {
            return s == "down";
        }
        // Any word other than down or up counts as a malformed line.
        throw new FormatException();
    }

    static float Num(string s)
    {
        // The invariant culture makes "1.5" parse the same under every locale.
        return float.Parse(s, CultureInfo.InvariantCulture);
    }

    // What the screen would show: each active object whose renderer is on, and each GUIText's text.
    static void Show()
    {
        Camera cam = Camera.main;
        Console.WriteLine("-- frame " + frames + ", " + Application.loadedLevelName);
        foreach (Renderer r in UnityEngine.Object.FindObjectsOfType(typeof(Renderer)))
        {
            if (!r.enabled)
            {
                continue;
            }
            Vector3 p = r.transform.position;
            string s = r.name + " at " + V(p.x, p.y, p.z);
            if (cam)
            {
                Vector3 sp = cam.WorldToScreenPoint(p);
                s += " screen " + V(sp.x, sp.y);
            }
            Material m = r.material;
            if (m.color.a < 1f)
            {
                // V with one value gives "(0.5)", and the trim leaves "0.5".
                s += " alpha " + V(m.color.a).Trim('(', ')');
            }
            if (m.mainTexture)
            {
                s += " texture " + m.mainTexture.name;
            }
            MeshFilter mf = r.GetComponent<MeshFilter>();
            int triangles = mf ? mf.mesh.triangles.Length / 3 : 0;
            if (triangles > 0)
            {
                // A drawn line: its triangles and where its points lie.
                Vector3[] vs = mf.mesh.vertices;
                Vector3 lo = vs[0], hi = vs[0];
                foreach (Vector3 v in vs)
                {
                    lo = Vector3.Min(lo, v);
                    hi = Vector3.Max(hi, v);
                }
                s += " mesh " + triangles + " triangles from " + V(lo.x, lo.y) + " to " + V(hi.x, hi.y);
            }
            Console.WriteLine(s);
        }
        foreach (GUIText t in UnityEngine.Object.FindObjectsOfType(typeof(GUIText)))
        {
            if (!string.IsNullOrEmpty(t.text))
            {
                Console.WriteLine(t.name + " text \"" + t.text + "\"");
            }
        }
        // Flushing makes each frame's report visible at once when the output is piped.
        Console.Out.Flush();
    }

    static string V(params float[] v)
    {
        // The "0.##" format keeps at most two decimals: 3.14159 prints as 3.14, and 2 prints as 2.
        return "(" + string.Join(", ", Array.ConvertAll(v, f => f.ToString("0.##", CultureInfo.InvariantCulture))) + ")";
    }
}
