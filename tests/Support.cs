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

    protected static T Find<T>(string name) where T : Component
    {
        return GameObject.Find(name).GetComponent<T>();
    }
}
