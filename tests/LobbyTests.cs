using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

// J1: the lobby's menu clicked through with the mouse, with no server answering (offline fallback).
public class LobbyTests : GameTest
{
    static int FreePort()
    {
        TcpListener l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

    static void Click(string name)
    {
        Tap(Pt(GameObject.Find(name).transform.position));
    }

    // The title clicked with no server answering: offline once the failure comes back, then the menu faded in.
    static void ToMenu()
    {
        Host.LoadLevel("Lobby");
        Run(2);
        Click("Splash");
        Assert.True(RunUntil(() => PhotonNetwork.offlineMode && GameObject.Find("NewGame").renderer.enabled
            && GameObject.Find("Fade").renderer.material.color.a < 0.1f, 8000));
    }

    [Fact]
    public void J1_NoServerFallsBackOfflineCreatesRoomAndLoadsLevelAfterFade()
    {
        PhotonNetwork.portOverride = FreePort();
        ToMenu();
        Click("NewGame");
        Assert.True(GameObject.Find("Level1Button").renderer.enabled);
        Click("Level1Button");
        Assert.Matches(new Regex("^Level1DarkClutchesmyRoom[0-9]+$"), PhotonNetwork.room.name);
        Assert.Equal("Lobby", Application.loadedLevelName);
        // The fade out only darkens: the menu's fade in stopped with the room.
        Material fade = GameObject.Find("Fade").renderer.material;
        float alpha = fade.color.a;
        Assert.True(RunUntil(() =>
        {
            Assert.True(Application.loadedLevelName != "Lobby" || fade.color.a >= alpha);
            alpha = fade.color.a;
            return Application.loadedLevelName == "Level1";
        }, 20000));
    }

    // A level clicked before New or Join does nothing; offline there is no room to join.
    [Fact]
    public void LevelNeedsNewOrJoinAndJoinNeedsAnOpenRoom()
    {
        PhotonNetwork.portOverride = FreePort();
        ToMenu();
        Assert.False(GameObject.Find("Level1Button").renderer.enabled);
        Click("Level1Button");
        Assert.Null(PhotonNetwork.room);
        Click("JoinGame");
        Assert.True(GameObject.Find("Level1Button").renderer.enabled);
        Click("Level1Button");
        Run(120);
        Assert.Null(PhotonNetwork.room);
        Assert.Equal("Lobby", Application.loadedLevelName);
    }
}
