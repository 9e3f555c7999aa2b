/*
 * Builds a small scene for each test from the game's components, drives it through Host frames and
 * input, and checks what the components leave behind: positions, renderer flags, text, audio
 * settings, mesh data and recorded debug lines. The helpers place shapes and send a press and
 * release, or collect the debug lines drawn in one frame, check one line, and build a level group
 * or a launcher and receiver pair. Expected values come from a 1024 by 768 screen, a 60° field of
 * view and a camera 10 units in front of the z = 0 plane.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// J26–J32, J34, J35: the small scripts, each on a scene built here from the game's classes, driven by the loop.
public class MiscJobTests : GameTest
{
    // Pixels a world unit at depth 10 for the default camera (fov 60, 768 high).
    static readonly float PxPerUnit = 384f / (10f * Mathf.Tan(30f * Mathf.Deg2Rad));

    // The host's placeholder shape, under parent.
    static GameObject Shape(string name, Vector3 position, Transform parent)
    {
        GameObject go = Scenes.Shape(name, position, Color.white, null);
        // Unity's parent setter keeps the world position, so position stays in world space under
        // the parent.
        go.transform.parent = parent;
        return go;
    }

    /// <summary>
    /// Presses at down, moves the pointer to up and releases, with no frame run in between; equal
    /// points make a click, different ones a drag.
    /// </summary>
    static void Mouse(Vector3 down, Vector3 up)
    {
        Press(0, down);
        Host.SetMousePosition(up);
        Release(0);
    }

    [Fact]
    public void J26_AClickWithoutDragPingsAtTheClickedPoint()
    {
        PhotonNetwork.offlineMode = true;
        Scenes.Cam(new Vector3(0f, 0f, -10f));
        // Unity names an instantiated copy of the Ping prefab "Ping(Clone)", which is what the
        // assertions look for.
        new GameObject("Pinger").AddComponent<PingHandler>().pingEffect = (GameObject)Resources.Load("Ping");
        Mouse(new Vector3(100f, 100f, 0f), new Vector3(300f, 300f, 0f));  // a drag: no ping
        Assert.Null(GameObject.Find("Ping(Clone)"));
        Mouse(new Vector3(600f, 400f, 0f), new Vector3(600f, 400f, 0f));
        // The click at (600, 400) is (88, 16) px from the screen centre (512, 384); dividing by
        // about 66.51 px per unit gives about (1.32, 0.24) on the plane.
        Near(new Vector3(88f, 16f, 0f) / PxPerUnit, GameObject.Find("Ping(Clone)").transform.position);
    }

    // The target leaves the screen past an edge: the arrow shows 20 px inside it, pointing from the screen centre
    // (at depth 50) to the target; back on screen it hides.
    [Theory]
    [InlineData(100f, 2f, 1004f, 384f + 2f * 66.5108f - 20f)]
    [InlineData(-100f, -100f, 20f, 20f)]
    [InlineData(3f, 100f, 512f + 3f * 66.5108f - 20f, 748f)]
    public void J27_ArrowPointsToAnOffScreenTargetFromTheEdge(float x, float y, float screenX, float screenY)
    {
        Camera cam = Scenes.Cam(new Vector3(0f, 0f, -10f)).GetComponent<Camera>();
        // The arrow sits at z = 2, 12 units from the camera, which is the depth expected for its
        // screen point.
        GameObject arrow = Scenes.Obj("Arrow", new Vector3(0f, 0f, 2f), null);
        GameObject tip = Shape("Tip", new Vector3(0f, 0f, 2f), arrow.transform);
        // At (1, 1) the target is about 67 px from the centre, so it starts on screen and the tip
        // stays hidden.
        GameObject target = Scenes.Obj("Target", new Vector3(1f, 1f, 0f), null);
        ScreenArrow sa = target.AddComponent<ScreenArrow>();
        sa.arrow = arrow;
        sa.SetTarget(target.transform);
        Run(1);
        Assert.False(tip.renderer.enabled);
        Near(new Vector3(0f, 0f, 2f), arrow.transform.position);
        target.transform.position = new Vector3(x, y, 0f);
        Run(1);
        Assert.True(tip.renderer.enabled);
        Near(new Vector3(screenX, screenY, 12f), cam.WorldToScreenPoint(arrow.transform.position), 0.01f);
        // The screen centre at depth 50 lies at z = 40, so the direction from it to the target at
        // z = 0 is (x, y, -40).
        Near((new Vector3(x, y, -40f)).normalized, arrow.transform.up);
        // At depth 10, (-2, 3) is about 133 px left of and 200 px above the centre, inside the
        // screen, so the tip hides again.
        target.transform.position = new Vector3(-2f, 3f, 0f);
        Run(1);
        Assert.False(tip.renderer.enabled);
    }

    [Fact]
    public void J28_CountsTenDownThenClears()
    {
        GUIText text = new GameObject("Timer").AddComponent<GUIText>();
        LoseTimer timer = text.gameObject.AddComponent<LoseTimer>();
        timer.timer = text;
        Run(1);
        timer.startLoseTimer();
        var shown = new List<string>();
        for (int i = 0; i < 160; i++)
        {
            // 160 frames of 0.07 s make 11.2 s, and only changes of text are recorded, so shown
            // holds each distinct display once, in order.
            Host.Frame(0.07f);  // 11.2 s in steps that never meet 0 exactly
            if (shown.Count == 0 || shown[shown.Count - 1] != text.text)
            {
                shown.Add(text.text);
            }
        }
        Assert.Equal(new[] { "10", "9", "8", "7", "6", "5", "4", "3", "2", "1", "" }, shown);
        // Restarting begins the count again from ten; after 90 frames it shows 9.
        timer.startLoseTimer();
        Run(90);
        Assert.Equal("9", text.text);
        // killTimer clears the text at once, and the run that follows shows the count does not
        // resume.
        timer.killTimer();
        Assert.Equal("", text.text);
        Run(60);
        Assert.Equal("", text.text);
    }

    [Fact]
    public void J29_TargetCyclesThroughItsLocationsWhenTheEggComes()
    {
        GameObject egg = Scenes.Obj("Egg", new Vector3(50f, 0f, 0f), null);
        targetLocation target = new GameObject("Target").AddComponent<targetLocation>();
        Vector3[] at = { new Vector3(0f, 0f, 0f), new Vector3(10f, 0f, 0f), new Vector3(10f, 5f, 0f) };
        target.targetLocations = at;
        Run(2);
        Near(at[0], target.transform.position);
        for (int i = 1; i <= 7; i++)
        {
            // An egg 1.9 units to the right is close enough to move the target on; i % 3 wraps
            // past the last location, so the seventh move ends on at[1].
            egg.transform.position = target.transform.position + new Vector3(1.9f, 0f, 0f);
            Run(2);
            Near(at[i % 3], target.transform.position);
        }
        // At 1.95 units the egg is too far, so the target stays on at[1]; the reach lies between
        // those two distances.
        egg.transform.position = target.transform.position + new Vector3(1.95f, 0f, 0f);  // just out of reach
        Run(2);
        Near(at[1], target.transform.position);
    }

    [Fact]
    public void J30_SoundMessagesPlayTheChosenClipWithItsVolumeAndLoop()
    {
        GameObject go = new GameObject("Sound");
        SoundTriggerTest st = go.AddComponent<SoundTriggerTest>();
        AudioSource src = st.source = go.AddComponent<AudioSource>();
        AudioClip a = Scenes.Clip("a", 5f), b = Scenes.Clip("b", 5f), c = Scenes.Clip("c", 5f);
        // playClip plays soundBytes[index] with its own volume and loop; a keeps the defaults,
        // which are volume 1 and no loop.
        st.soundBytes = new[] { new SoundTriggerTest.Clip(a), new SoundTriggerTest.Clip(b) { loop = true, volume = 0.4f } };
        st.sounds = new[]
        {
            new SoundTriggerTest.soundFXList(new[] { new SoundTriggerTest.Clip(a, 0f), new SoundTriggerTest.Clip(c, 1f) { volume = 0.7f } }),
            new SoundTriggerTest.soundFXList(new[] { new SoundTriggerTest.Clip(a), new SoundTriggerTest.Clip(b) { loop = true } })
        };
        go.SendMessage("playClip", 1);
        Assert.True(src.clip == b && src.volume == 0.4f && src.loop && src.isPlaying);
        src.Stop();
        go.SendMessage("playClip", 0);
        Assert.True(src.clip == a && src.volume == 1f && !src.loop && src.isPlaying);
        for (int i = 0; i < 20; i++)
        {
            src.clip = null;
            // With weights 0 and 1, the first clip is never picked, so all 20 draws must give c at
            // volume 0.7.
            go.SendMessage("playRandomClip", 0);  // weights 0 and 1: always the second
            Assert.True(src.clip == c && src.volume == 0.7f && !src.loop);
        }
        var picked = new HashSet<string>();
        for (int i = 0; i < 40; i++)
        {
            // With two equal weights, the chance that 40 draws miss one entry is 2 × 0.5^40, so
            // both name and loop pairs are expected.
            go.SendMessage("playRandomClipEqWeight", 1);
            picked.Add(src.clip.name + src.loop);
        }
        Assert.Equal(new[] { "aFalse", "bTrue" }, picked.OrderBy(s => s));
    }

    [Fact]
    public void J31_ChildMeshesMergeIntoTheParentAndHide()
    {
        GameObject root = new GameObject("Root");
        Mesh tri = new Mesh();
        tri.vertices = new[] { Vector3.zero, Vector3.right, Vector3.up };
        tri.triangles = new[] { 0, 1, 2 };
        GameObject a = Shape("A", new Vector3(2f, 0f, 0f), root.transform);
        GameObject b = Shape("B", new Vector3(0f, 3f, 1f), root.transform);
        // Turning 90° about z takes (1, 0, 0) to (0, 1, 0) and (0, 1, 0) to (-1, 0, 0), which puts
        // B's vertices at (0, 3, 1), (0, 4, 1) and (-1, 3, 1).
        b.transform.rotation = Quaternion.Euler(0f, 0f, 90f);
        a.GetComponent<MeshFilter>().mesh = tri;
        b.GetComponent<MeshFilter>().mesh = tri;
        root.AddComponent<CombineChildMeshes>();
        // Starting hidden lets the last assertion show that merging turns the parent's renderer
        // on.
        root.renderer.enabled = false;
        Run(1);
        Mesh m = root.GetComponent<MeshFilter>().mesh;
        Vector3[] expected = { new Vector3(2f, 0f, 0f), new Vector3(3f, 0f, 0f), new Vector3(2f, 1f, 0f),
            new Vector3(0f, 3f, 1f), new Vector3(0f, 4f, 1f), new Vector3(-1f, 3f, 1f) };
        Assert.Equal(expected.Length, m.vertices.Length);
        for (int i = 0; i < expected.Length; i++)
        {
            Near(expected[i], m.vertices[i]);
        }
        // B's indices 0, 1, 2 are offset by A's three vertices, which gives 3, 4, 5.
        Assert.Equal(new[] { 0, 1, 2, 3, 4, 5 }, m.triangles);
        Assert.False(a.renderer.enabled || b.renderer.enabled);
        Assert.True(root.renderer.enabled);
    }

    [Fact]
    public void J32_CapsuleShowsWhileTouching()
    {
        new GameObject("Wall").AddComponent<BoxCollider>().size = new Vector3(2f, 2f, 2f);
        GameObject cap = Shape("Capsule", new Vector3(5f, 0f, 0f), null);
        cap.AddComponent<CapsuleCollider>();
        cap.AddComponent<Rigidbody>().useGravity = false;
        cap.AddComponent<CapsuleThickness>();
        cap.renderer.enabled = false;
        // The capsule at x = 5 is clear of the 2-unit wall around the origin, so it stays hidden.
        Run(3);
        Assert.False(cap.renderer.enabled);
        cap.transform.position = new Vector3(1.2f, 0f, 0f);
        Run(3);
        Assert.True(cap.renderer.enabled);
        cap.transform.position = new Vector3(5f, 0f, 0f);
        Run(3);
        Assert.False(cap.renderer.enabled);
    }

    class Demo : DemoPlayer
    {
        public Demo() : base("Ann", 3, true)
        {
        }
    }

    [Fact]
    public void J34_DemoPlayerTextHasBothGridCoordinates()
    {
        // The expected text is a PhotonPlayer built from the same name, number and flag, followed
        // by both grid coordinates at zero.
        Assert.Equal(new PhotonPlayer(true, 3, "Ann") + " pos: 0, 0", new Demo().ToString());
    }

    /// <summary>
    /// Clears the recorded lines and runs one frame; ToList copies them so a later clear leaves the
    /// result unchanged.
    /// </summary>
    static List<DebugLine> Drawn()
    {
        Host.DebugLines.Clear();
        Run(1);
        return Host.DebugLines.ToList();
    }

    static void Line(DebugLine l, Vector3 start, Vector3 end, Color color)
    {
        Near(start, l.start);
        Near(end, l.end);
        Assert.Equal(color, l.color);
    }

    static GameObject Group()
    {
        GameObject g = Scenes.Obj("Group", Vector3.zero, null);
        Scenes.Obj("C1", new Vector3(-3f, 1f, 0f), g.transform);
        Scenes.Obj("C2", new Vector3(4f, -2f, 0f), g.transform);
        // Only the bottom edge is locked; the children put the bounds at x -3 to 4 and y -2 to 1.
        g.AddComponent<levelGroup>().lockBottom = true;
        return g;
    }

    // The launcher's and the receiver's arcs: power handle (1, 2, 3) times 2 gives (2, 4, 0), under 45 u/s².
    static void Launchers(bool arc)
    {
        RockLauncher rl = Scenes.Obj("Launcher", Vector3.zero, null).AddComponent<RockLauncher>();
        rl.powerHandle = Scenes.Obj("Handle", new Vector3(1f, 2f, 3f), rl.transform).transform;
        rl.powerMult = 2f;
        rl.displayArc = arc;
        SwitchReceiver sr = Scenes.Obj("Receiver", Vector3.zero, null).AddComponent<SwitchReceiver>();
        sr.powerHandle = rl.powerHandle;
        sr.powerMult = 2f;
        sr.boulder = true;
        sr.displayArc = arc;
    }

    [Fact]
    public void J35_EditorViewsDrawFromTheCurrentValues()
    {
        // Lets the editor-only drawing run; the theory at the end shows it is skipped without this
        // flag.
        Host.isEditor = true;
        TestTangent tt = Scenes.Obj("Tangent", new Vector3(2f, 1f, 0f), null).AddComponent<TestTangent>();
        tt.startPos = Scenes.Obj("Start", Vector3.zero, null).transform;
        tt.normal = Vector3.up;
        List<DebugLine> lines = Drawn();
        Assert.Equal(3, lines.Count);
        // Red runs from the start to the object, blue along the unit normal, and yellow along x
        // for the start-to-object distance √5.
        Line(lines[0], Vector3.zero, new Vector3(2f, 1f, 0f), Color.red);
        Line(lines[1], new Vector3(2f, 1f, 0f), new Vector3(2f, 2f, 0f), Color.blue);
        Line(lines[2], new Vector3(2f, 1f, 0f), new Vector3(2f + Mathf.Sqrt(5f), 1f, 0f), Color.yellow);
        // Disabling each script after its check keeps its lines out of the counts that follow.
        tt.enabled = false;

        GameObject g = Group();
        Run(1);
        // Moving C2 after a frame has passed shows that the bounds are taken again, now reaching x
        // = 6.
        g.transform.FindChild("C2").position = new Vector3(6f, -2f, 0f);
        lines = Drawn();
        Assert.Equal(4, lines.Count);
        // The bottom edge, the only locked one, is expected red and the other three blue.
        Line(lines[0], new Vector3(-3f, -2f, 0f), new Vector3(6f, -2f, 0f), Color.red);
        Line(lines[1], new Vector3(-3f, 1f, 0f), new Vector3(6f, 1f, 0f), Color.blue);
        Line(lines[2], new Vector3(-3f, -2f, 0f), new Vector3(-3f, 1f, 0f), Color.blue);
        Line(lines[3], new Vector3(6f, -2f, 0f), new Vector3(6f, 1f, 0f), Color.blue);
        g.GetComponent<levelGroup>().enabled = false;

        Launchers(true);
        lines = Drawn();
        // Two arcs of 20 segments each, one for the launcher and one for the receiver.
        Assert.Equal(40, lines.Count);
        foreach (int i in new[] { 10, 30 })  // t = 1 for each
        {
            Vector3 dir = new Vector3(2f, 4f - 45f, 0f).normalized;
            // At t = 1 with v = (2, 4) and g = -45, y = 4 - 22.5 = -18.5; each segment runs from
            // that point along the unit velocity (2, 4 - 45).
            Line(lines[i], new Vector3(2f, 4f - 22.5f, 0f), new Vector3(2f, -18.5f, 0f) + dir, Color.red);
        }
        GameObject.Find("Handle").transform.position = new Vector3(2f, 2f, 0f);
        // With the handle at (2, 2), v = (4, 4); the second segment is at t = 0.1, where y = 0.4 -
        // 22.5 × 0.01 = 0.175 and the velocity is (4, 4 - 4.5).
        Line(Drawn()[1], new Vector3(0.4f, 0.4f - 0.225f, 0f), new Vector3(0.4f, 0.175f, 0f)
            + new Vector3(4f, 4f - 4.5f, 0f).normalized, Color.red);
    }

    [Theory]
    [InlineData(false, true)]
    [InlineData(true, false)]
    public void EditorViewsNeedTheEditorAndTheArcFlag(bool editor, bool arc)
    {
        Host.isEditor = editor;
        Group();
        Launchers(arc);
        Run(1);
        // The group's four bounds need only the editor, while the arcs need both the editor and
        // their flag, so neither case draws an arc.
        Assert.Equal(editor ? 4 : 0, Drawn().Count);  // the group's bounds only in the editor, no arcs
    }
}
