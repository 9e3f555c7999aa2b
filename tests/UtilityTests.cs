using System.Linq;
using UnityEngine;
using Xunit;

// J37: the movement code's vector helpers (UtilityFunctions): sorting, conversions, the hit filter, ray-line intersection.
public class UtilityTests : GameTest
{
    static Collider Box(string name, float x, float y, string layer)
    {
        GameObject go = new GameObject(name, typeof(BoxCollider));
        go.transform.position = new Vector3(x, y, 0);
        go.GetComponent<BoxCollider>().size = new Vector3(4, 1, 1);
        go.layer = LayerMask.NameToLayer(layer);
        return go.collider;
    }

    [Fact]
    public void ReduceToValidDropsInternalInsideLineAndOneWayFromBelowHits()
    {
        Collider self = Box("Self", 0, 0, "Default");
        Collider oneWayAbove = Box("OneWayAbove", 0, 3, "One-Way"), ceiling = Box("Ceiling", 0, 6, "Static Platform");
        Collider oneWayBelow = Box("OneWayBelow", 0, -3, "One-Way");
        // A chain of two line segments off to the side: a cast along it meets the second's end face and the joint.
        LineCollider a = new GameObject("a", typeof(LineCollider)).GetComponent<LineCollider>();
        LineCollider b = new GameObject("b", typeof(LineCollider)).GetComponent<LineCollider>();
        a.SetupCollider(new Vector2(20, 0), new Vector2(24, 0), 0.5f, 4);
        b.SetupCollider(new Vector2(24, 0), new Vector2(28, 0), 0.5f, 4);
        b.SetPrev(a);
        RaycastHit[] hits = Physics.SphereCastAll(Vector3.zero, 0.4f, Vector3.up, 10)
            .Concat(Physics.SphereCastAll(Vector3.zero, 0.4f, Vector3.down, 10))
            .Concat(Physics.SphereCastAll(new Vector3(21, 0.3f, 0), 0.1f, Vector3.right, 4)).ToArray();
        int oneWay = (1 << LayerMask.NameToLayer("One-Way")) | (1 << LayerMask.NameToLayer("Line Collider"));
        RaycastHit[] valid = hits.ReduceToValid(oneWay, new[] { self });
        Assert.Equal(new[] { ceiling, oneWayBelow }, valid.Select(h => h.collider).OrderBy(c => -c.transform.position.y));
    }

    [Fact]
    public void J37_HitsSortAndConvertAsTheMovementCodeUsesThem()
    {
        Collider near = Box("Near", 0, -2, "Static Platform"), far = Box("Far", 0, -5, "Static Platform");
        RaycastHit[] hits = Physics.SphereCastAll(new Vector3(1.9f, 0, 0), 0.5f, Vector3.down, 10);
        hits.OrderByDistance();
        Assert.Equal(new[] { near, far }, hits.Select(h => h.collider));
        Assert.Equal(1.0f, hits.MinDistance(), 2);
        // A sphere meeting the box's corner reports a slanted normal; the surface normal is the face's.
        RaycastHit corner = Physics.SphereCastAll(new Vector3(2.3f, 0, 0), 0.5f, Vector3.down, 10).First(h => h.collider == near);
        Assert.Equal(Vector3.up, corner.ConvertToSurfaceNormal(Vector3.down).normal);
        Vector3 slide = new Vector3(3, -4, 0).ConvertToTangentalVelocity(new Vector3(1, 1, 0).normalized);
        Assert.Equal(5, slide.magnitude, 3);
        Assert.Equal(0, Vector3.Dot(slide, new Vector3(1, 1, 0)), 3);
        Assert.Equal(25, UtilityFunctions.convertRange(5, 0, 10, 0, 50), 3);
    }

    // A ray from the origin along x against the line through (3, -1) with that direction.
    [Theory]
    [InlineData(1, 0, 1, true, 3)]     // crossing ahead
    [InlineData(1, 2, 0, false, 0)]    // parallel: no intersection
    public void RayToLineIntersectionMeetsTheLineOrReportsParallel(float dx, float ldx, float ldy, bool meets, float time)
    {
        bool got = UtilityFunctions.RayToLineIntersection(Vector2.zero, new Vector2(dx, 0), new Vector2(3, -1), new Vector2(ldx, ldy),
            out Vector2 point, out float t);
        Assert.Equal(meets, got);
        Assert.Equal(meets ? 3 : 0, point.x, 4);
        Assert.Equal(0, point.y, 4);
        Assert.Equal(time, t, 4);
    }
}
