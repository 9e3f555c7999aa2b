using System;
using System.Diagnostics;
using System.Threading;
using UnityEngine;
using Xunit;

// The engine stand-in's state is static: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test starts from a fresh engine with the example's scenes and prefabs registered.
public abstract class GameTest
{
    protected const float Dt = 1f / 60f;

    protected GameTest()
    {
        Host.Reset();
        PhotonNetwork.portOverride = 0;
        Scenes.Register();
    }

    protected static void Run(int frames)
    {
        for (int i = 0; i < frames; i++)
        {
            Host.Frame(Dt);
        }
    }

    // A level as a solo player reaches it: offline, in a room, the level built and its first frames run.
    protected static void Solo(string level)
    {
        PhotonNetwork.offlineMode = true;
        PhotonNetwork.CreateRoom(level + "myRoom1", true, true, 2);
        Host.LoadLevel(level);
        Run(2);
    }

    // The Tutorial as Solo reaches it, with the test's own objects built into it: their Awake waits for the build,
    // as a saved scene's does.
    protected static void Tutorial(Action build)
    {
        Host.RegisterScene("Tutorial", () =>
        {
            Scenes.Level("Tutorial", "Level1");
            build();
        });
        Solo("Tutorial");
    }

    // Runs frames (the network answers on its own thread) until done or the wall-clock limit.
    protected static bool RunUntil(Func<bool> done, int ms = 10000)
    {
        Stopwatch w = Stopwatch.StartNew();
        while (!done() && w.ElapsedMilliseconds < ms)
        {
            Host.Frame(Dt);
            Thread.Sleep(1);
        }
        return done();
    }

    // Holds a key down for that many frames.
    protected static void Hold(KeyCode key, int frames)
    {
        Host.SetKey(key, true);
        Run(frames);
        Host.SetKey(key, false);
    }

    protected static T Find<T>(string name) where T : Component
    {
        return GameObject.Find(name).GetComponent<T>();
    }

    // Player 1's avatar.
    protected static Transform Avatar()
    {
        return GameObject.Find("Halstein(Clone)").transform;
    }

    protected static void Near(Vector3 expected, Vector3 actual, float tolerance = 1e-3f)
    {
        Assert.True((expected - actual).magnitude < tolerance, "expected " + expected + ", got " + actual);
    }

    // The screen point of a world point.
    protected static Vector3 Pt(Vector3 world)
    {
        return Camera.main.WorldToScreenPoint(world);
    }

    protected static void Press(int button, Vector3 screen)
    {
        Host.SetMousePosition(screen);
        Host.SetMouseButton(button, true);
        Run(1);
    }

    protected static void Release(int button)
    {
        Host.SetMouseButton(button, false);
        Run(1);
    }

    protected static void Tap(Vector3 screen)
    {
        Press(0, screen);
        Release(0);
    }

    // Drags mouse 0 from world point `from` in n steps of `step`.
    protected static void Drag(Vector3 from, Vector3 step, int n)
    {
        Press(0, Pt(from));
        for (int i = 1; i <= n; i++)
        {
            Host.SetMousePosition(Pt(from + step * i));
            Run(1);
        }
        Release(0);
    }
}
