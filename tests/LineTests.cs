using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// J6–J10: the line renderers' meshes, colliders and caps; line colliders' chains.
public class LineTests : GameTest
{
    // A line renderer built into the Tutorial level with its mesh and view (the split ones two meshes).
    static T Lines<T>() where T : IDrawReceiver
    {
        T t = null;
        Tutorial(() =>
        {
            t = new GameObject("Lines", typeof(MeshFilter), typeof(PhotonView)).AddComponent<T>();
            MeshFilter[] two = { new GameObject("A", typeof(MeshFilter)).GetComponent<MeshFilter>(),
                new GameObject("B", typeof(MeshFilter)).GetComponent<MeshFilter>() };
            (t as SplitPoolLines)?.meshFilters = two;
            (t as SplitLineRenderer)?.meshFilters = two;
        });
        Run(1);
        return t;
    }

    // The local player's stroke as TouchManager hands it over: n steps of 2 units right from x = -20.
    static void Stroke(IDrawReceiver l, float y, int n)
    {
        for (int i = 0; i <= n; i++)
        {
            l.Draw(new Vector3(-20 + 2 * i, y, 0), i == 0);
        }
    }

    // Another player's stroke as its lockSegment RPCs arrive.
    static void Remote(IDrawReceiver l, float y, int n, int player)
    {
        for (int i = 0; i < n; i++)
        {
            Vector3 a = new Vector3(-20 + 2 * i, y, 0), b = a + new Vector3(2, 0, 0);
            l.photonView.RPC("lockSegment", PhotonTargets.All, a, b, 2f, i == 0, player, 0.0);
        }
    }

    static LineCollider[] Colliders(float y, string layer)
    {
        LineCollider[] all = Object.FindObjectsOfType(typeof(LineCollider)).Cast<LineCollider>()
            .Where(c => System.Math.Abs(c.transform.position.y - y) < 0.01f).ToArray();
        Assert.All(all, c => Assert.Equal(LayerMask.NameToLayer(layer), c.gameObject.layer));
        return all;
    }

    static int Segments(MeshFilter f) => f.mesh.triangles.Length / 6;

    [Fact]
    public void J6_SplitPoolLinesKeepEachPlayersLineInItsOwnMeshTrimmedPast18()
    {
        SplitPoolLines l = Lines<SplitPoolLines>();
        l.Draw(new Vector3(-20, 10, 0), true);
        l.Draw(new Vector3(-19, 10, 0), false);  // within 1.5 units: no segment
        Run(1);
        Assert.Equal(0, Segments(l.meshFilters[0]));
        Stroke(l, 10, 10);  // 20 units: the oldest 2 go
        Remote(l, 14, 8, 1);  // player 2's 16 units, under its own cap
        Run(1);
        Mesh a = l.meshFilters[0].mesh;
        Assert.Equal(20, a.vertices.Length);
        Assert.Equal(9, Segments(l.meshFilters[0]));
        Near(new Vector3(-18, 10.5f, 0), a.vertices[0]);
        Assert.Equal(8, Segments(l.meshFilters[1]));
        Assert.All(l.meshFilters[1].mesh.vertices, v => Assert.Equal(14, v.y, 0.5f));
        // Colliders on the other player's layer; the trimmed one gone.
        Assert.Equal(9, Colliders(10, "Player 2 Line").Length);
        Assert.Equal(8, Colliders(14, "Player 1 Line").Length);
    }

    [Fact]
    public void J7_SplitLineRendererSharesA27UnitBudgetTrimmingTheOlderLine()
    {
        SplitLineRenderer l = Lines<SplitLineRenderer>();
        Remote(l, 14, 8, 1);  // player 2 first: 16 units
        Run(1);
        Stroke(l, 10, 6);  // player 1 later: 28 in all, so player 2's older line loses 2
        Run(1);
        Assert.Equal(6, Segments(l.meshFilters[0]));
        Assert.Equal(7, Segments(l.meshFilters[1]));
        Assert.Equal(7, Colliders(14, "Player 1 Line").Length);
        Stroke(l, 10, 3);  // 6 more: player 2's line loses 6
        Run(1);
        Assert.Equal(9, Segments(l.meshFilters[0]));
        Assert.Equal(4, Segments(l.meshFilters[1]));
    }

    [Fact]
    public void J8_GoodLineRendererDrawsBothLinesInOneMeshTrimmedPastMaxLineDistance()
    {
        GoodLineRenderer l = Lines<GoodLineRenderer>();
        l.maxLineDistance = 10;
        Remote(l, 14, 2, 1);  // player 2: 4 units
        Run(1);
        Stroke(l, 10, 4);  // player 1: 8 units; player 2's older line loses 2
        Run(1);
        MeshFilter f = l.GetComponent<MeshFilter>();
        Assert.Equal((5 + 2) * 2, f.mesh.vertices.Length);
        Assert.Equal(4 + 1, Segments(f));
        Near(new Vector3(-18, 14.5f, 0), f.mesh.vertices[10]);
        Assert.Single(Colliders(14, "Line Collider"));
    }

    // Player 3 joins two bare peers' room online; in Level1 it has no avatar, so its drag draws the commander's line
    // (the altar's stays empty): 30 units cut to 26.
    [Fact]
    public void J9_CommanderLinesOnlyPlayer3Draws()
    {
        using (NetworkTests.Proc server = NetworkTests.Server(out int port))
        using (NetworkTests.Peer one = new NetworkTests.Peer(port), two = new NetworkTests.Peer(port))
        {
            NetworkTests.JoinPeersRoom(port, t => { }, one, two);
            Assert.Equal(3, PhotonNetwork.player.ID);
            Host.LoadLevel("Level1");
            Run(2);
            Drag(new Vector3(-20, 14, 0), new Vector3(2, 0, 0), 15);
            MeshFilter f = Find<MeshFilter>("CommanderLine");
            Assert.Equal(13, Segments(f));
            Near(new Vector3(-16, 14.5f, 0), f.mesh.vertices[0]);
            Assert.Equal(13, Colliders(14, "Line Collider").Length);
            Assert.Empty(Find<MeshFilter>("Player1Line").mesh.vertices);
        }
    }

    // Player 3, left as the master once players 1 and 2 have gone, in the Tutorial, which has no commander's line: its
    // drag reaches the altar's lines, which have no slot for it, and its segments are dropped.
    [Fact]
    public void AltarLinesDropAThirdPlayersSegments()
    {
        using (NetworkTests.Proc server = NetworkTests.Server(out int port))
        using (NetworkTests.Peer one = new NetworkTests.Peer(port), two = new NetworkTests.Peer(port))
        {
            NetworkTests.JoinPeersRoom(port, t => { }, one, two);
            Host.LoadLevel("Tutorial");
            one.Dispose();
            two.Dispose();
            Assert.True(RunUntil(() => PhotonNetwork.isMasterClient));
            TextWriter log = System.Console.Error;
            StringWriter err = new StringWriter();
            System.Console.SetError(err);
            try
            {
                Drag(new Vector3(-20, 14, 0), new Vector3(2, 0, 0), 5);
            }
            finally
            {
                System.Console.SetError(log);
            }
            Assert.DoesNotContain("Exception", err.ToString());
            Assert.Empty(Find<MeshFilter>("Player1Line").mesh.vertices);
            Assert.Empty(Find<MeshFilter>("Player2Line").mesh.vertices);
        }
    }

    [Fact]
    public void J10_LineCollidersChainWithAJointAndUnlinkWhenOneGoes()
    {
        Solo("Tutorial");
        LineCollider a = Segment(new Vector3(0, 10, 0), new Vector3(4, 10, 0)), b = Segment(new Vector3(4, 10, 0), new Vector3(8, 10, 0));
        b.SetPrev(a);
        Near(new Vector3(2, 10, 0), a.transform.position);
        Near(new Vector3(4, 0.8f, 1), a.GetComponent<BoxCollider>().size);
        Assert.Equal(LayerMask.NameToLayer("Line Collider"), a.gameObject.layer);
        SphereCollider joint = a.GetComponentInChildren<SphereCollider>();
        Assert.Equal(0.4f, joint.radius);
        Near(new Vector3(4, 10, 0), joint.transform.position);
        // A cast along a's top meets b's end face at the joint: inside the chain, not a surface.
        RaycastHit face = Physics.SphereCastAll(new Vector3(2, 10.3f, 0), 0.1f, Vector3.right, 4f).First(h => h.collider == b.collider);
        Assert.True(a.InsideLine(face));
        Object.Destroy(b.gameObject);
        Run(1);
        Assert.False(a.GetComponentInChildren<SphereCollider>());
        Assert.False(a.InsideLine(face));
    }

    static LineCollider Segment(Vector3 a, Vector3 b)
    {
        LineCollider l = new GameObject("lineCollider", typeof(LineCollider)).GetComponent<LineCollider>();
        l.SetupCollider(a, b, 0.4f, Vector3.Distance(a, b));
        return l;
    }
}
