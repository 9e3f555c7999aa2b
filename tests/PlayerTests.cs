using UnityEngine;
using Xunit;

// J2 level start and spawn, J3 platforming, J20 stun and respawn: the example's levels, offline.
public class PlayerTests : GameTest
{
    // Two fingers down at once: one gesture of two touches, a jump.
    static void Jump()
    {
        Host.SetMouseButton(0, true);
        Host.SetMouseButton(1, true);
        Run(1);
        Host.SetMouseButton(0, false);
        Host.SetMouseButton(1, false);
    }

    [Fact]
    public void J2_OfflineLevelSpawnsPlayerOnesAvatarAtItsSpawner()
    {
        Host.LoadLevel("Tutorial");
        // Unlocked, the level's group lets the camera show whom it follows.
        levelGroup lg = Find<levelGroup>("LevelGroup");
        lg.lockLeft = lg.lockRight = lg.lockTop = lg.lockBottom = false;
        float camX = Camera.main.transform.position.x;
        Run(1);
        Assert.True(PhotonNetwork.offlineMode);
        Transform a = Avatar();
        Assert.Equal(new Vector3(-20f, 3f, 0f), a.position);
        Assert.True(a.GetComponent<PhotonView>().isMine);
        Assert.Equal(1, a.GetComponent<PhotonView>().owner.ID);
        Assert.Null(GameObject.Find("Mitsi(Clone)"));
        Assert.Single(Object.FindObjectsOfType(typeof(PlatformPhysics)));
        // Registered with the camera: it moves toward the avatar on the left.
        Run(60);
        Assert.True(Camera.main.transform.position.x < camX - 1f);
    }

    [Fact]
    public void J3_AvatarStandsRunsJumpsStopsAtWallAndLandsOnOneWay()
    {
        Solo("Level1");
        Transform a = Avatar();
        Rigidbody rb = a.rigidbody;
        // Spawned falling: a jump in the first fall is the double jump.
        Jump();
        Run(1);
        Assert.InRange(rb.velocity.y, 9f, 10f);
        Run(60);
        Assert.Equal(1f, a.position.y, 2);
        Assert.True(rb.velocity.magnitude < 0.01f);
        // Runs left into the wall and stops with its 0.5 radius against the wall's face.
        Hold(KeyCode.LeftArrow, 80);
        float x = a.position.x;
        Hold(KeyCode.LeftArrow, 10);
        Assert.Equal(-24f + 0.5f, x, 1);  // WallLeft: 1 wide at x = -24.5
        Assert.Equal(x, a.position.x);
        // Under the one-way ledge: jumps up through it and lands on it, feet 0.5 above its top.
        Vector3 ledge = GameObject.Find("Ledge").transform.position;  // 0.5 thick
        Host.SetKey(KeyCode.RightArrow, true);
        for (int i = 0; i < 600 && a.position.x < ledge.x - 1.5f; i++)
        {
            Run(1);
        }
        Host.SetKey(KeyCode.RightArrow, false);
        Assert.InRange(rb.velocity.x, 7.9f, 8.01f);
        Run(60);
        Assert.Equal(1f, a.position.y, 2);
        Jump();
        Run(90);
        Assert.Equal(ledge.y + 0.25f + 1f, a.position.y, 1);
        Assert.True(rb.velocity.magnitude < 0.01f);
    }

    [Fact]
    public void J20_HitAvatarIsKnockedStunnedThenRespawnsUpright()
    {
        Solo("Level1");
        Transform a = Avatar();
        Transform spawn = GameObject.Find("SpawnPoint").transform;
        spawn.position = new Vector3(-10f, 3f, 0f);
        Run(30);
        a.GetComponent<PhotonView>().RPC("GetHit", PhotonTargets.All, new Vector3(5f, 5f, 0f));
        Run(1);
        // The hit adds to the knock-out launch (8.2 up, back and away from the facing side), spinning.
        Assert.Equal(5f - 8.2f, a.rigidbody.velocity.x, 1);
        Assert.Equal(-8.2f, a.rigidbody.velocity.z, 1);
        Assert.False(a.collider.enabled);
        Assert.NotNull(GameObject.Find("DeathBang(Clone)"));
        Run(84);
        Assert.True(Vector3.Angle(Vector3.up, a.up) > 1f);
        Assert.True(Vector3.Distance(a.position, spawn.position) > 5f);
        Assert.False(a.collider.enabled);
        Run(10);
        Assert.True(a.collider.enabled);
        Assert.Equal(Quaternion.identity, a.rotation);
        Assert.Equal(-10f, a.position.x, 3);
        Assert.Equal(0f, a.position.z, 3);
        Assert.InRange(a.position.y, 2.5f, 3f);
        Run(30);
        Assert.Equal(1f, a.position.y, 2);
    }
}
