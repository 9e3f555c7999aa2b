/*
 * Projectiles, enemies and the bounce pad are checked in the Tutorial level, mostly offline with
 * one online case. Level, or the online test itself, must set the avatar field before Stunned or
 * RidesUntilPokedOff read it. Prefab registers projectile builders with Host and Launch copies
 * them with a starting velocity, while Enemy builds a standing enemy body. Each test advances
 * frames with Run and then asserts on velocities, positions, colliders and whether objects still
 * exist.
 */
using System;
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// J14–J19: the rock launcher, rocks and boulders, sticky spores, darts, enemies and the jump-on bounce.
public class ProjectileTests : GameTest
{
    /// <summary>
    /// Player 1's avatar physics for the current test; the spore and gummer checks read counts and
    /// speed from it.
    /// </summary>
    PlatformPhysics avatar;

    // The Tutorial level once player 1's avatar has landed at (-20, 1) on the ground (top at y = 0).
    void Level()
    {
        Solo("Tutorial");
        avatar = Avatar().GetComponent<PlatformPhysics>();
        // Sixty frames let the spawned avatar fall and settle, so hits and speeds are not measured
        // mid-fall.
        Run(60);
    }

    // A projectile prefab (SwitchTests too): a body on the z = 0 plane, a trigger sphere.
    internal static GameObject Prefab(string name, Type script)
    {
        // The builder runs under the name given, so several tests can register differently
        // scripted prefabs named by kind.
        return Host.Prefab(name, () =>
        {
            GameObject g = new GameObject(name, typeof(PhotonView), typeof(Rigidbody));
            // Gravity is off, so any fall comes from the projectile script: a rock's -9 after 0.2
            // s means 45 u/s².
            g.rigidbody.useGravity = false;
            g.rigidbody.constraints = RigidbodyConstraints.FreezePositionZ;
            SphereCollider c = g.AddComponent<SphereCollider>();
            c.radius = 0.5f;
            c.isTrigger = true;
            Component s = g.AddComponent(script);
            (s as StickySporePhysics)?.radius = 0.5f;
            // Any DartPhysics on the object gets 0.5 when the added script is a RockPhysics, else
            // 0.2; with none, nothing is set.
            g.GetComponent<DartPhysics>()?.radius = s is RockPhysics ? 0.5f : 0.2f;  // a rock's sweep is its dart's
            return g;
        });
    }

    static T Launch<T>(GameObject prefab, Vector3 at, Vector3 velocity) where T : Component
    {
        // The copy takes the velocity, not the prefab; the result is null if the copy has no T.
        GameObject g = (GameObject)Object.Instantiate(prefab, at, Quaternion.identity);
        g.rigidbody.velocity = velocity;
        return g.GetComponent<T>();
    }

    // An enemy standing at x (EggTests too): kinematic body, trigger box, walk clip playing, animator.
    internal static T Enemy<T>(float x) where T : BasicEnemy
    {
        GameObject g = new GameObject("Enemy", typeof(PhotonView), typeof(Rigidbody), typeof(Animator));
        // Centred at y = 1 with a 2-high box, the enemy spans 0 to 2 and so stands on the ground
        // top.
        g.transform.position = new Vector3(x, 1, 0);
        g.rigidbody.isKinematic = true;
        g.rigidbody.useGravity = false;
        BoxCollider box = g.AddComponent<BoxCollider>();
        box.size = new Vector3(1, 2, 1);
        box.isTrigger = true;
        Animation walk = g.AddComponent<Animation>();
        // A playing walk clip lets a test see it stop, as J18 checks its time returning to 0.
        walk.clip = Scenes.Anim("Walk", 1);
        walk.Play();
        T e = g.AddComponent<T>();
        e.eggHolder = g.transform;
        return e;
    }

    /// <summary>
    /// The two marks J20 shows on a hit; the bang is searched globally, so any DeathBang clone
    /// counts.
    /// </summary>
    static bool Stunned(PlatformPhysics p) => !p.collider.enabled && GameObject.Find("DeathBang(Clone)") != null;

    // The spore row runs as in the editor, where the launcher draws its arc.
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void J14_MasterLaunchesAfterInitDelayThenEverySpawnRate(bool sticky)
    {
        Solo("Tutorial");
        // Only the sticky row draws the arc, so the non-sticky row must find no arc lines.
        Host.isEditor = sticky;
        Type kind = sticky ? typeof(StickySporePhysics) : typeof(RockPhysics);
        GameObject go = new GameObject("Launcher", typeof(PhotonView));
        go.transform.position = new Vector3(10, 20, 0);
        RockLauncher l = go.AddComponent<RockLauncher>();
        l.projectile = Prefab("Projectile", kind);
        l.sticky = sticky;
        l.displayArc = true;
        l.initDelay = 0.5f;
        l.spawnRate = 2;
        l.powerHandle = new GameObject("Handle").transform;
        // Handle minus launcher is (1, 5), times powerMult 2, giving the launch speed (2, 10) in x
        // and y.
        l.powerHandle.position = new Vector3(11, 25, 3);
        l.powerMult = 2;
        // Start + 0.5 s: LaunchRock is sent; one second after its time the projectile leaves at (2, 10).
        Run(85);
        Assert.Empty(Object.FindObjectsOfType(kind));
        Run(10);
        Rigidbody p = ((Component)Object.FindObjectOfType(kind)).rigidbody;
        Assert.Equal(2f, p.velocity.x);
        Assert.InRange(p.velocity.y, 5f, 7.5f);
        Run(80);  // down on the ground: gone
        Assert.False(p);
        // 95 + 80 + 27 = 202 frames, short of the next launch near 210; ten more frames reach it.
        Run(27);  // every 2 s
        Assert.Empty(Object.FindObjectsOfType(kind));
        Run(10);
        Assert.Single(Object.FindObjectsOfType(kind));
        // 20 rays a frame, 0.1 s apart (the level group draws its bounds too); at t = 1: (10, 20) + (2, 10) - (0, 22.5),
        // along (2, 10 - 45).
        DebugLine[] arc = Host.DebugLines.Where(d => d.start.x >= 10 && d.start.x < 20).Skip(20).Take(20).ToArray();
        Assert.Equal(sticky ? 20 : 0, arc.Length);
        if (sticky)
        {
            Assert.Equal(new Vector3(10, 20, 0), arc[0].start);
            Assert.True((arc[10].start - new Vector3(12, 7.5f, 0)).magnitude < 1e-3f);
            Assert.True((arc[10].end - arc[10].start - new Vector3(2, -35, 0).normalized).magnitude < 1e-3f);
        }
    }

    [Theory]
    [InlineData(true, false)]
    [InlineData(false, true)]
    public void J15_RockFallsAt45AndHitsWhatItTargetsThenBreaksOnTheGround(bool players, bool enemies)
    {
        Level();
        GameObject prefab = Prefab("Rock", typeof(RockPhysics));
        // Both rocks fall from y = 8, one over the avatar at -20 and one over this enemy at -14.
        Flitzer enemy = Enemy<BasicEnemy>(-14).gameObject.AddComponent<Flitzer>();
        RockPhysics[] rocks = { Launch<RockPhysics>(prefab, new Vector3(-20, 8, 0), Vector3.zero),
            Launch<RockPhysics>(prefab, new Vector3(-14, 8, 0), Vector3.zero) };
        // Each row enables one kind of target, so the other kind must come through unharmed.
        Array.ForEach(rocks, r => r.SetTargets(players, enemies));
        Run(12);  // 10 steps of 0.02 s
        // Twelve frames at 1/60 s are 0.2 s, and 45 u/s² × 0.2 s = 9.
        Assert.Equal(-9f, rocks[0].rigidbody.velocity.y, 0.01f);
        Run(30);
        Assert.Equal(players, Stunned(avatar));
        Assert.Equal(enemies, !enemy.collider.enabled);
        // Whether or not it hit, every rock is gone 30 frames later.
        Assert.All(rocks, r => Assert.False(r));
    }

    [Fact]
    public void J16_SporeLatchesSlowsAndThrowsOutTheEggUntilPokedOff()
    {
        Level();
        EggPhysics egg = Find<EggPhysics>("Egg");
        // The avatar must hold the egg so the latch has something to throw out.
        avatar.photonView.RPC("HoldEgg", PhotonTargets.All, egg.photonView.viewID.ID);
        // Four units above the resting avatar, the spore drops onto it.
        StickySporePhysics spore = Launch<StickySporePhysics>(Prefab("Spore", typeof(StickySporePhysics)), new Vector3(-20, 5, 0), Vector3.zero);
        spore.SetTargets(true, false);
        Run(20);
        Assert.True(avatar.GetComponent<PlayerHands>().isEmpty());
        Assert.True(egg.rigidbody.velocity.x > 15);
        RidesUntilPokedOff(spore, () => avatar.numSpores);
        Assert.False(spore);
    }

    // Online, player 2's copy of a spore falls on player 1's avatar: player 1's client latches it, this one sends nothing.
    [Fact]
    public void SporeOnAnotherPlayersAvatarIsLeftToItsOwner()
    {
        // The prefab is registered before connecting, so the spore can be copied at any point of
        // the test.
        GameObject prefab = Prefab("Spore", typeof(StickySporePhysics));
        using (NetworkTests.Proc server = NetworkTests.Server(out int port))
        using (NetworkTests.Peer peer = new NetworkTests.Peer(port))
        {
            NetworkTests.JoinPeersRoom(port, t => { }, peer);
            Host.LoadLevel("Tutorial");
            Run(2);
            // o = 1 names the peer, the room's creator and so actor 1, as owner; the avatar here
            // is therefore not this client's.
            peer.Event(false, new JsonObject { ["k"] = "inst", ["p"] = "Halstein", ["pos"] = NetworkTests.V(new Vector3(-20, 1, 0)),
                ["rot"] = new JsonObject { ["q"] = new JsonArray(0f, 0f, 0f, 1f) }, ["ids"] = new JsonArray(1001), ["o"] = 1 });
            Assert.True(RunUntil(() => GameObject.Find("Halstein(Clone)")));
            // The peer's copy is the only Halstein clone, so Avatar() finds it.
            avatar = Avatar().GetComponent<PlatformPhysics>();
            StickySporePhysics spore = Launch<StickySporePhysics>(prefab, new Vector3(-20, 5, 0), Vector3.zero);
            spore.SetTargets(true, false);
            Run(40);
            Assert.Equal(0, avatar.numSpores);
            Assert.False(spore);  // on through the avatar to the ground
        }
    }

    // Latched: it rides along and the avatar runs at 0.6 of its speed. Taps 4 units off the avatar poke nothing;
    // on it, two quick taps don't shake it, a third does.
    void RidesUntilPokedOff(Component c, Func<int> count)
    {
        Assert.Equal(1, count());
        Vector3 offset = c.transform.position - avatar.transform.position;
        Host.SetKey(KeyCode.RightArrow, true);
        Run(150);
        // Held for 150 frames, the run speed of 8 seen in J3 drops to 4.8.
        Assert.Equal(8 * 0.6f, avatar.rigidbody.velocity.x, 0.2f);
        Assert.True((c.transform.position - avatar.transform.position - offset).magnitude < 0.2f);
        for (int i = 0; i < 3; i++)
        {
            Tap(Pt(avatar.transform.position + new Vector3(0, 4, 0)));
        }
        // Six frames of taps away from the avatar leave the count unchanged.
        Assert.Equal(1, count());
        for (int i = 0; i < 3; i++)
        {
            // Checked before each tap, so the count is proven still 1 after the first and second
            // taps.
            Assert.Equal(1, count());
            Tap(Pt(avatar.transform.position));
        }
        // The extra frame lets the third tap's effect settle before the count is read.
        Run(1);
        Assert.Equal(0, count());
    }

    [Fact]
    public void J17_DartStopsAtTheLineItMeetsAndIsDestroyed()
    {
        Level();
        new GameObject("lineCollider", typeof(LineCollider)).GetComponent<LineCollider>()
            .SetupCollider(new Vector2(-2, 10), new Vector2(2, 10), 0.5f, 4);
        DartPhysics dart = Launch<DartPhysics>(Prefab("Dart", typeof(DartPhysics)), new Vector3(0, 5, 0), new Vector3(0, 20, 0));
        // The Transform is kept so the stopping height can be read after the dart itself tests
        // false.
        Transform t = dart.transform;
        Run(30);
        Assert.False(dart);
        Assert.Equal(9.3f, t.position.y, 0.01f);
    }

    [Fact]
    public void J18_RockHitKnocksAFlitzerOff()
    {
        Level();
        Flitzer f = Enemy<BasicEnemy>(-10).gameObject.AddComponent<Flitzer>();
        Run(1);
        // Sent without running a frame: the asserts below show the hit takes effect at once.
        f.photonView.RPC("RockHit", PhotonTargets.All, PhotonNetwork.time);
        Assert.False(f.collider.enabled);
        Assert.Equal(8.2f, Math.Abs(f.rigidbody.velocity.x));
        // The spin about z shares the sign of the sideways knock, 450 in magnitude.
        Assert.Equal(450f * Math.Sign(f.rigidbody.velocity.x), f.rigidbody.angularVelocity.z);
        Assert.Equal(0f, f.GetComponent<Animation>()["Walk"].time);  // the walk stopped
        Run(30);
        // After 30 frames, 0.5 s: 8.2 − 12.5 = −4.3, a fall at 25 u/s².
        Assert.Equal(8.2f - 25 * 0.5f, f.rigidbody.velocity.y, 0.01f);
        Run(58);
        Assert.True(f);
        // Present 88 frames after the hit, gone by 90, so it is removed about 1.5 s after the hit.
        Run(2);
        Assert.False(f);
    }

    [Fact]
    public void J18_GummerLatchesSlowsTheAvatarAndIsPokedOff()
    {
        Level();
        avatar.photonView.RPC("AddGummers", PhotonTargets.All, avatar.photonView.viewID.ID);  // a view with no gummer
        Assert.Equal(0, avatar.numGummers);
        // Half a unit from the avatar at -20, it overlaps at once and latches within two frames.
        BasicEnemySticky g = Enemy<BasicEnemySticky>(-19.5f);
        Run(2);
        RidesUntilPokedOff(g, () => avatar.numGummers);
        Assert.False(g.collider.enabled);
        Assert.True(g.rigidbody.velocity.x > 0 && g.rigidbody.velocity.y > 0);
        Run(90);
        Assert.False(g);
    }

    [Fact]
    public void J19_JumpOnBounceSendsALandingAvatarUp()
    {
        Solo("Tutorial");
        // The Static Platform layer makes the pad a surface the avatar lands on; its top is at y =
        // 0.5 under the spawn.
        GameObject pad = new GameObject("Pad", typeof(JumpOnBounce)) { layer = LayerMask.NameToLayer("Static Platform") };
        pad.transform.position = new Vector3(-20, 0.25f, 0);
        pad.AddComponent<BoxCollider>().size = new Vector3(2, 0.5f, 2);
        Transform t = Avatar();
        float low = 9, high = 0;
        for (int i = 0; i < 90; i++)
        {
            Run(1);
            low = Mathf.Min(low, t.position.y);
            // High is tracked only once the avatar has come down to the pad; before that it resets
            // to 0, so the fall from the spawn height never counts.
            high = low < 1.6f ? Mathf.Max(high, t.position.y) : 0;
        }
        // The pad top 0.5 plus the avatar's standing height of 1 above a surface gives 1.5.
        Assert.Equal(1.5f, low, 0.05f);  // on the pad
        Assert.True(high > 3);
    }
}
