/*
 * Gives one line segment a box collider plus a looser inside test, and chains segments into a
 * doubly linked list so a hit near a joint is checked against its neighbours as well.
 * SetupCollider must run before SetPrev or SetNext, which widen or narrow the stored bounds and
 * add or remove a joint sphere at the segment's end. OnDestroy unlinks both neighbours.
 */
using UnityEngine;

public class LineCollider : MonoBehaviour
{
	private LineCollider prev;
	private LineCollider next;
	GameObject sphereJoint;
	private Vector2 endPoint;
	private float jointRadius;
	/// <summary>
	/// Local-space rectangle for the inside test at 0.99 of half-length and radius; dist 2 and
	/// radius 0.5 give x (-0.99, 0.99) and y (-0.495, 0.495).
	/// </summary>
	private float[] xBounds;
	private float[] yBounds;
	private float insideThreshhold = 0.99f;
	BoxCollider mainCollider;
	
	void Awake(){
		gameObject.layer = LayerMask.NameToLayer("Line Collider");
	}

	public void SetLayer(int layer){
		gameObject.layer = layer;
	}

	public void SetupCollider (Vector2 start, Vector2 end, float radius, float dist)
	{
		endPoint = end;
		jointRadius = radius;
		xBounds = new float[2] {
			-dist / 2.0f * insideThreshhold,
			dist / 2.0f * insideThreshhold
		};
		yBounds = new float[2] {
			-radius * insideThreshhold,
			radius * insideThreshhold
		};
		transform.position = (start + end) / 2.0f;
		// Local x runs along the segment, so the box's dist-long side and xBounds follow the line
		// direction.
		transform.rotation = Quaternion.FromToRotation (Vector3.right, (end - start));
		mainCollider = gameObject.AddComponent<BoxCollider> ();
		mainCollider.center = Vector3.zero;
		mainCollider.size = new Vector3(dist, 2*radius, 1);
	}

	public void SetPrev (LineCollider lc)
	{
		prev = lc;
		if (prev != null) {
			// Dividing by 0.99 squared pushes the start bound just past the segment's end so it
			// overlaps the neighbour: -0.99 becomes about -1.0101, and multiplying undoes it.
			xBounds [0] = xBounds [0] / (insideThreshhold * insideThreshhold);
			prev.SetNext (this);
		} else {
			xBounds [0] = xBounds [0] * (insideThreshhold * insideThreshhold);
		}
	}

	public void SetNext (LineCollider lc)
	{
		next = lc;
		if (next != null) {
			//create sphere collider
			sphereJoint = new GameObject("jointSphere", typeof(SphereCollider));
			sphereJoint.layer = gameObject.layer;
			SphereCollider sctmp = sphereJoint.GetComponent<SphereCollider>();
			sctmp.radius = jointRadius;
			Transform sphereTrans = sphereJoint.transform;
			sphereTrans.parent = transform;
			sphereTrans.position = endPoint;
			xBounds [1] = xBounds [1] / (insideThreshhold * insideThreshhold);
		} else {
			//destroy sphere collider
			Destroy(sphereJoint);
			sphereJoint = null;
			xBounds [1] = xBounds [1] * (insideThreshhold * insideThreshhold);
		}
	}

	public bool InsideLine(RaycastHit hit){
		if (prev != null && prev.InsideLineSegment(hit)) {
			return true;
		}
		if (InsideLineSegment(hit)) {
			return true;
		}
		if (next != null && next.InsideLineSegment(hit)) {
			return true;
		}
		return false;
	}

	public bool InsideLineSegment (RaycastHit hit)
	{
		Vector2 localPoint = transform.InverseTransformPoint (hit.point);
		if (localPoint.x > xBounds [0] && localPoint.x < xBounds [1] && localPoint.y > yBounds [0] && localPoint.y < yBounds [1])
			return true;
		// The joint test is skipped when the ray hit a SphereCollider; its limit is the joint
		// radius divided by 0.99.
		if(sphereJoint != null && hit.collider.GetType () != typeof(SphereCollider)){
			Vector2 hitLocal = sphereJoint.transform.InverseTransformPoint(hit.point);
			if(hitLocal.sqrMagnitude <= jointRadius*jointRadius/(insideThreshhold*insideThreshhold)){
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Removes the previous segment's joint sphere and narrows both neighbours' bounds back.
	/// </summary>
	void OnDestroy(){
		if (prev != null) {
			prev.SetNext (null);
		}
		if(next != null){
			next.SetPrev(null);
		}
	}
}
