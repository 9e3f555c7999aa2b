using UnityEngine;
using Xunit;

// J11: the egg rolls, is picked up, tossed, and taken by enemies.
public class EggTests : GameTest
{
    Transform avatar;
    PlayerHands hands;
    EggPhysics egg;

    // The Tutorial level once player 1's avatar has landed at x = -20; the egg rests at x = -6, the gate's wall at 7.5.
    void Level()
    {
        Solo("Tutorial");
        avatar = Avatar();
        hands = avatar.GetComponent<PlayerHands>();
        egg = Find<EggPhysics>("Egg");
        Run(60);
    }

    static float Deg(float a) => (a % 360 + 360) % 360;

    // The egg's turn about z in degrees, from where its rotation takes the x axis.
    float Turn()
    {
        Vector3 r = egg.transform.rotation * Vector3.right;
        return (float)System.Math.Atan2(r.y, r.x) * Mathf.Rad2Deg;
    }

    [Fact]
    public void J11_AvatarPicksUpTheEggAndTossesItWithADragFromItself()
    {
        Level();
        Host.SetKey(KeyCode.RightArrow, true);
        for (int i = 0; i < 300 && hands.isEmpty(); i++)
        {
            Run(1);
        }
        Host.SetKey(KeyCode.RightArrow, false);
        Run(30);
        Assert.False(hands.isEmpty());
        Near(hands.hands.position, egg.transform.position, 0.01f);
        // A drag of (3, 3) from the avatar: 4.24 units throw at 10 + 3.24 / 7 * 25 = 21.6 u/s, 45° up.
        Vector3 from = avatar.position;
        Press(0, Pt(from));
        for (int i = 1; i <= 4; i++)
        {
            Host.SetMousePosition(Pt(from + new Vector3(3, 3, 0) * i / 4f));
            Run(1);
        }
        Assert.False(hands.isEmpty());
        Release(0);
        Assert.True(hands.isEmpty());
        Near(new Vector3(15.28f, 15.28f, 0), egg.rigidbody.velocity, 0.05f);
        Run(30);
        Assert.True(egg.transform.position.y > from.y + 4 && egg.transform.position.x > from.x + 6);
    }

    [Fact]
    public void EggRollsOnTheGroundTurningWithItsPathAndStopsAtAWall()
    {
        Level();
        egg.Throw(Vector3.right, 12, PhotonNetwork.time);
        Run(6);
        float x = egg.transform.position.x, z = Turn();
        Run(6);
        // Rolling right turns it clockwise by the distance over the circumference; the roll clip shows the turn.
        float moved = egg.transform.position.x - x, turned = Deg(z - Turn());
        Assert.True(moved > 0.5f);
        Assert.Equal(moved * 360 / Mathf.PI, turned, 1f);
        Assert.Equal(Deg(-Turn()) / 360, egg.rollAnimation["Roll"].normalizedTime, 0.01f);
        Assert.Equal(0.5f, egg.transform.position.y, 0.01f);
        float furthest = 0;
        for (int i = 0; i < 150; i++)
        {
            Run(1);
            furthest = Mathf.Max(furthest, egg.transform.position.x);
        }
        Assert.Equal(7f, furthest, 0.02f);
        Assert.True(egg.transform.position.x > 6.5f);
    }

    [Fact]
    public void EggCantBePickedUpAgainForGrabDelay()
    {
        Level();
        hands.photonView.RPC("HoldEgg", PhotonTargets.All, egg.photonView.viewID.ID);
        Run(1);
        Near(hands.hands.position, egg.transform.position, 0.01f);
        // Let go without speed: it drops through the avatar, still touching it.
        hands.photonView.RPC("ThrowEgg", PhotonTargets.All, Vector3.up, 0f, PhotonNetwork.time);
        Run(27);
        Assert.True(hands.isEmpty());
        Run(6);
        Assert.False(hands.isEmpty());
    }

    // An enemy takes a free egg it touches, and steals the egg from an avatar holding it; a throw arriving after the
    // steal leaves it there.
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void EnemyGrabsAFreeEggAndStealsAHeldOne(bool held)
    {
        Level();
        if (held)
        {
            hands.photonView.RPC("HoldEgg", PhotonTargets.All, egg.photonView.viewID.ID);
            Run(1);
        }
        BasicEnemy enemy = ProjectileTests.Enemy<BasicEnemy>(held ? -20 : -5);
        Assert.True(enemy.CanGrab());
        Run(10);
        Assert.False(enemy.CanGrab());
        Assert.True(hands.isEmpty());
        if (held)
        {
            hands.photonView.RPC("ThrowEgg", PhotonTargets.All, Vector3.up, 20f, PhotonNetwork.time);
            Run(1);
        }
        Near(enemy.transform.position, egg.transform.position, 0.01f);
        Near(Vector3.zero, egg.rigidbody.velocity, 0.01f);  // held: no fall
    }
}
