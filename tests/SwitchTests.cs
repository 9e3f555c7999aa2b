/*
 * Tests switches and what their receivers do. Each test either builds objects in code, inside the
 * Tutorial setup callback or after Solo, or loads a level. It then moves avatars or the switch, or
 * fires RPCs or activateSwitch directly, and advances frames with Run. The checks cover block
 * visibility through Shown, audio, press animation, scene loading and boulder instantiation data.
 * The Switch and Block helpers give the first test a switch wired to two TemporaryBlocks that
 * start in opposite states.
 */
using UnityEngine;
using Xunit;

// J12, J13: switches pressed by avatars, and what their receivers do.
public class SwitchTests : GameTest
{
    // A one-player trigger switch where player 1's avatar lands in the Tutorial level (x = -20), for the level's build.
    static Switches Switch(bool multipleUse, params IActivateSwitch[] receivers)
    {
        // The PhotonView is what Send's photonView.RPC and the switch's networked calls go
        // through.
        GameObject go = new GameObject("TestSwitch", typeof(PhotonView));
        go.transform.position = new Vector3(-20, 0.5f, 0);
        BoxCollider box = go.AddComponent<BoxCollider>();
        // Centred at y 0.5, this 2 by 1 by 2 trigger spans y 0 to 1 and x -21 to -19, where the
        // avatar lands.
        box.size = new Vector3(2, 1, 2);
        box.isTrigger = true;
        // A clip of length 1 gives audio.isPlaying something to report once the switch plays its
        // sound.
        go.AddComponent<AudioSource>().clip = new AudioClip { length = 1 };
        Switches s = go.AddComponent<Switches>();
        s.onePlayer = true;
        s.multipleUse = multipleUse;
        // The switch forwards its press and release to every receiver given, here both blocks.
        s.switchReceivers = receivers;
        return s;
    }

    // A block away from the play area that the switch turns on (or off), for the level's build.
    static TemporaryBlock Block(bool switchTurnsOn)
    {
        GameObject go = new GameObject("Block", typeof(MeshRenderer), typeof(BoxCollider));
        go.transform.position = new Vector3(0, 30, 0);
        TemporaryBlock b = go.AddComponent<TemporaryBlock>();
        b.switchTurnsOn = switchTurnsOn;
        return b;
    }

    static bool Shown(Component c)
    {
        // Renderer and collider must agree, so a block left half shown fails the test instead of
        // counting as either state.
        Assert.Equal(c.renderer.enabled, c.collider.enabled);
        return c.renderer.enabled;
    }

    static void Send(Switches s, string rpc) => s.photonView.RPC(rpc, PhotonTargets.AllBuffered);

    [Theory]
    [InlineData(true, true)]
    [InlineData(false, false)]
    public void J12_OnePlayerSwitchPressesUnderAnAvatarAndReleasesUnlessSingleUse(bool multipleUse, bool gem)
    {
        TemporaryBlock appears = null, vanishes = null;
        Switches s = null;
        Tutorial(() =>
        {
            appears = Block(true);
            vanishes = Block(false);
            s = Switch(multipleUse, appears, vanishes);
        });
        // gem is set after the build, and the press must play audio exactly when it is true.
        s.gem = gem;
        Assert.False(Shown(appears));
        Assert.True(Shown(vanishes));
        Run(60);  // the avatar lands on it
        Assert.True(Shown(appears));
        Assert.False(Shown(vanishes));
        Assert.Equal(gem, s.audio.isPlaying);
        // Moving the switch, not the avatar, is enough to end the overlap with its trigger.
        s.transform.position = new Vector3(0, 20, 0);  // the avatar is off it
        Run(2);
        // With multipleUse true, release reverts both blocks (appears hidden, vanishes shown); a
        // single-use switch keeps them as pressed.
        Assert.Equal(!multipleUse, Shown(appears));
        Assert.Equal(multipleUse, Shown(vanishes));
    }

    [Fact]
    public void TwoPlayerSwitchStaysUpUnderOneAvatarAndPressesUnderTwo()
    {
        Solo("Level2");
        Transform mitsi = PhotonNetwork.Instantiate("Mitsi", new Vector3(-17, 3, 0), Quaternion.identity, 0).transform;
        TemporaryBlock block = Find<TemporaryBlock>("TwoPlayerBlock");
        Run(60);  // both avatars land beside the switch
        // At x -15 only one avatar overlaps the two-player switch, so the block must stay hidden.
        Avatar().position = new Vector3(-15, 1, 0);  // one avatar on it
        Run(2);
        Assert.False(Shown(block));
        mitsi.position = new Vector3(-14.5f, 1, 0);  // now both
        Run(2);
        Assert.True(Shown(block));
        // Back at x -17 Mitsi is off the switch, and losing either avatar hides the block again.
        mitsi.position = new Vector3(-17, 1, 0);  // one leaves
        Run(2);
        Assert.False(Shown(block));
    }

    [Fact]
    public void J13_IndicatorAndBlockFollowTheSwitchAndTheLevelEndLoadsTheNextScene()
    {
        Solo("Tutorial");
        Switches s = Find<Switches>("Switch");
        SwitchIndicator ind = s.GetComponent<SwitchIndicator>();
        GameObject gate = GameObject.Find("Gate");
        Send(s, "activate");
        Assert.Same(ind.onMat, ind.switchRenderer.material);
        Assert.True(ind.switchGlow.enabled);
        Assert.Equal(1, ind.switchAnimation["SwitchPress"].speed);
        Assert.True(ind.audio.isPlaying);
        Assert.False(Shown(gate.transform));
        Run(30);
        // With speed 1 the clip time stops at its length, 0.25.
        Assert.Equal(0.25f, ind.switchAnimation["SwitchPress"].time);  // the press played to its end
        Send(s, "deactivate");
        Assert.Same(ind.offMat, ind.switchRenderer.material);
        Assert.False(ind.switchGlow.enabled);
        // Speed -1 plays the same press clip backwards.
        Assert.Equal(-1, ind.switchAnimation["SwitchPress"].speed);
        Assert.True(Shown(gate.transform));
        // Activating LevelEnd loads Level1 within one frame, and finding Ledge confirms the new
        // scene's objects exist.
        Send(Find<Switches>("LevelEnd"), "activate");
        Run(1);
        Assert.Equal("Level1", Application.loadedLevelName);
        Assert.NotNull(GameObject.Find("Ledge"));
    }

    // SwitchReceiver: shows its item, spawns a boulder (the master) with {lifetime, velocity}, or else removes itself.
    [Theory]
    [InlineData("item")]
    [InlineData("boulder")]
    [InlineData("remove")]
    public void SwitchReceiverShowsItsItemSpawnsABoulderOrRemovesItself(string mode)
    {
        // The Boulder prefab must be registered before Solo so the receiver can instantiate it by
        // prefabName.
        ProjectileTests.Prefab("Boulder", typeof(RockPhysics));
        Solo("Tutorial");
        GameObject item = new GameObject("Item", typeof(MeshRenderer), typeof(BoxCollider));
        item.renderer.enabled = item.collider.enabled = false;
        GameObject go = new GameObject("Receiver");
        go.transform.position = new Vector3(0, 40, 0);
        SwitchReceiver r = go.AddComponent<SwitchReceiver>();
        r.item = item;
        r.itemSwitch = mode == "item";
        // Only boulder mode sets both boulder flags, so item and remove modes spawn nothing.
        r.boulder = r.boulderSwitch = mode == "boulder";
        r.prefabName = "Boulder";
        r.boulderLifetime = 1;
        r.powerHandle = new GameObject("Handle").transform;
        // The handle sits (3, 4, 5) from the receiver, and with powerMult 2 the asserted velocity
        // (6, 8, 0) is that x and y offset doubled, with z left at 0.
        r.powerHandle.position = new Vector3(3, 44, 5);
        r.powerMult = 2;
        Run(1);
        r.activateSwitch();
        Run(1);
        Assert.Equal(mode == "item", Shown(item.transform));
        // A destroyed GameObject converts to false, which is how remove mode is detected.
        Assert.Equal(mode != "remove", (bool)go);
        GameObject boulder = GameObject.Find("Boulder(Clone)");
        Assert.Equal(mode == "boulder", boulder != null);
        if (boulder)
        {
            // A scene object carrying {lifetime, velocity}, which its RockPhysics takes.
            Assert.Equal(new object[] { 1f, new Vector3(6, 8, 0) }, boulder.GetComponent<PhotonView>().instantiationData);
            // A null owner marks the boulder as a scene object, not one owned by this player.
            Assert.Null(boulder.GetComponent<PhotonView>().owner);
            Assert.Equal(6f, boulder.rigidbody.velocity.x);
            // A boulderLifetime of 1 places its removal between these two checks.
            Run(54);
            Assert.True(boulder);
            Run(10);
            Assert.False(boulder);
        }
    }

    // Level2's boulder switch fires after the first master has left: the new master's boulder has its velocity.
    [Fact]
    public void BoulderSpawnedByALaterMasterKeepsItsVelocity()
    {
        using (NetworkTests.Proc server = NetworkTests.Server(out int port))
        using (NetworkTests.Peer peer = new NetworkTests.Peer(port))
        {
            NetworkTests.JoinPeersRoom(port, t => { }, peer);
            Host.LoadLevel("Level2");
            Run(2);
            // Disposing the peer makes the first master leave, and the loop below waits until this
            // client takes over.
            peer.Dispose();
            Assert.True(RunUntil(() => PhotonNetwork.isMasterClient));
            Find<Switches>("BoulderSwitch").photonView.RPC("activate", PhotonTargets.All);
            // The later master's boulder must still carry the switch's launch velocity in its
            // instantiation data.
            Near(new Vector3(10, 11, 0), (Vector3)GameObject.Find("Boulder(Clone)").GetComponent<PhotonView>().instantiationData[1]);
        }
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void MultiSwitchReceiverFiresAfterNAndSingleUseStaysFired(bool singleUse)
    {
        TemporaryBlock block = null;
        Tutorial(() => block = Block(true));
        GameObject go = new GameObject("Multi");
        MultiSwitchReceiver m = go.AddComponent<MultiSwitchReceiver>();
        m.receivers = new IActivateSwitch[] { block };
        // singleUse decides whether a later deactivation can hide the block again.
        m.singleUse = singleUse;
        // Two switches' activations, then one released and pressed again.
        m.activateSwitch();
        Assert.False(Shown(block));
        // The second activation reaches the count needed, so only now does the block show.
        m.activateSwitch();
        Assert.True(Shown(block));
        m.deactivateSwitch();
        Assert.Equal(singleUse, Shown(block));
        m.activateSwitch();
        Assert.True(Shown(block));
    }
}
