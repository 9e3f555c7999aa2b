using UnityEngine;
using Xunit;

// J21 camera (CameraMotion, levelGroup) and J22 simulation culling (CullSimulation, SimulationGroup) on small scenes.
public class CameraTests : GameTest
{
    static readonly float tan30 = Mathf.Tan(30f * Mathf.Deg2Rad);

    // A level group: its root and two corner children.
    static levelGroup Group(Vector3 root, Vector3 min, Vector3 max, bool left, bool right, bool top, bool bottom)
    {
        GameObject g = Scenes.Obj("Group", root, null);
        g.tag = "LevelMarkerGroup";
        Scenes.Obj("Corner", min, g.transform);
        Scenes.Obj("Corner", max, g.transform);
        levelGroup lg = g.AddComponent<levelGroup>();
        lg.lockLeft = left;
        lg.lockRight = right;
        lg.lockTop = top;
        lg.lockBottom = bottom;
        return lg;
    }

    [Fact]
    public void J21_CameraFollowsBacksOffToFitAndClampsToLockedGroupEdges()
    {
        CameraMotion cm = Scenes.Cam(new Vector3(0f, 0f, -50f)).AddComponent<CameraMotion>();
        Group(new Vector3(200f, 0f, 0f), new Vector3(190f, -5f, 0f), new Vector3(210f, 5f, 0f), false, false, false, false);
        levelGroup locked = Group(Vector3.zero, new Vector3(-10f, -5f, 0f), new Vector3(16f, 5f, 0f), true, true, true, true);
        Transform halstein = Scenes.Obj("Halstein", new Vector3(120f, 0f, 0f), null).transform;
        Transform mitsi = Scenes.Obj("Mitsi", new Vector3(170f, 0f, 0f), null).transform;
        cm.SetFollowTarget(halstein, 1);
        Run(1);
        // The group's bounds and average include its root.
        Assert.Equal(new Vector3(2f, 0f, 0f), locked.average);
        Assert.Equal(-10f, locked.minX.x);
        Assert.Equal(16f, locked.maxX.x);
        Assert.Equal(-5f, locked.minY.y);
        Assert.Equal(5f, locked.maxY.y);
        // One avatar outside every group, the nearest unlocked: centred, 25 units of border each side.
        Run(900);
        Near(new Vector3(120f, 0f, -25f / tan30), cm.transform.position, 0.05f);
        // Both: centred between them, backed off until the width (100) fits the aspect.
        cm.SetFollowTarget(mitsi, 2);
        Run(900);
        Near(new Vector3(145f, 0f, -0.5f * 100f * 768f / 1024f / tan30), cm.transform.position, 0.05f);
        // Both inside the locked group: the view is its bounds, 26 by 10, fitted to the aspect.
        halstein.position = new Vector3(-4f, 0f, 0f);
        mitsi.position = new Vector3(4f, 1f, 0f);
        Run(900);
        Near(new Vector3(3f, 0f, -0.5f * 26f * 768f / 1024f / tan30), cm.transform.position, 0.05f);
    }

    // One avatar at the origin inside a group spanning x -10..30, y -30..5: a locked edge is the group's edge, an
    // unlocked one the wider of the avatar's 25-unit border and the group's edge.
    [Theory]
    [InlineData(false, false, 2.5f, -2.5f, 55f)]
    [InlineData(true, false, 10f, -2.5f, 55f)]
    [InlineData(false, true, 2.5f, -12.5f, 55f * 0.75f)]
    public void CameraEdgesFollowTheGroupLocks(bool lockLeft, bool lockTopBottom, float x, float y, float height)
    {
        CameraMotion cm = Scenes.Cam(new Vector3(0f, 0f, -50f)).AddComponent<CameraMotion>();
        Group(Vector3.zero, new Vector3(-10f, -30f, 0f), new Vector3(30f, 5f, 0f), lockLeft, false, lockTopBottom, lockTopBottom);
        cm.SetFollowTarget(Scenes.Obj("Mitsi", Vector3.zero, null).transform, 2);
        Run(900);
        Near(new Vector3(x, y, -0.5f * height / tan30), cm.transform.position, 0.05f);
    }

    // A culled object: its animation is the behaviour it pauses; a body moving right, held to its plane.
    static CullSimulation Culled(string name, Vector3 position, Transform parent)
    {
        GameObject go = Scenes.Obj(name, position, parent);
        Rigidbody rb = go.AddComponent<Rigidbody>();
        rb.useGravity = false;
        rb.velocity = Vector3.right;
        rb.constraints = RigidbodyConstraints.FreezePositionZ;
        CullSimulation cs = go.AddComponent<CullSimulation>();
        cs.behavioursToDisable = new Behaviour[] { go.AddComponent<Animation>() };
        return cs;
    }

    // Camera 10 units from the z = 0 plane: the view reaches 7.7 units sideways, plus 30 % of the width: 12.3.
    [Fact]
    public void J22_ObjectsPastTheWidenedViewPauseAndFreezeAGroupOnceAllAreOut()
    {
        CullSimulation solo = null, a = null, b = null;
        Host.RegisterScene("Cull", () =>
        {
            Scenes.Cam(new Vector3(0f, 0f, -10f));
            solo = Culled("Solo", new Vector3(0f, 2f, 0f), null);
            GameObject group = Scenes.Obj("Group", Vector3.zero, null);
            a = Culled("A", Vector3.zero, group.transform);
            b = Culled("B", new Vector3(1f, 0f, 0f), group.transform);
            group.AddComponent<SimulationGroup>();
        });
        Host.LoadLevel("Cull");
        Run(2);
        Assert.True(solo.GetComponent<Animation>().enabled);
        solo.transform.position = new Vector3(12.5f, 2f, 0f);
        Run(2);
        Vector3 at = solo.transform.position;
        Assert.False(solo.GetComponent<Animation>().enabled);
        Assert.Equal(RigidbodyConstraints.FreezeAll, solo.rigidbody.constraints);
        Run(30);
        Assert.Equal(at, solo.transform.position);
        solo.transform.position = new Vector3(12f, 2f, 0f);
        Run(2);
        Assert.True(solo.GetComponent<Animation>().enabled);
        Assert.Equal(RigidbodyConstraints.FreezePositionZ, solo.rigidbody.constraints);
        // The group: one member out changes nothing; all out pauses both; one back resumes both.
        a.transform.position = new Vector3(0f, -10f, 0f);
        Run(2);
        Assert.True(a.GetComponent<Animation>().enabled && b.GetComponent<Animation>().enabled);
        b.transform.position = new Vector3(0f, 10f, 0f);
        Run(2);
        Assert.False(a.GetComponent<Animation>().enabled || b.GetComponent<Animation>().enabled);
        Assert.Equal(RigidbodyConstraints.FreezeAll, a.rigidbody.constraints);
        a.transform.position = Vector3.zero;
        Run(2);
        Assert.True(a.GetComponent<Animation>().enabled && b.GetComponent<Animation>().enabled);
        Assert.Equal(RigidbodyConstraints.FreezePositionZ, b.rigidbody.constraints);
    }
}
