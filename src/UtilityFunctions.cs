using UnityEngine;

/*Collection of utility functions that I could not find an easier 
 * way to implement as a simple vector 2 or 3 math function 
 * or a simple operator
 */

public static class UtilityFunctions {

	//Intersects a 2D ray with an infinite line; time is the distance along rayDir
	public static bool RayToLineIntersection(Vector2 rayOrigin, Vector2 rayDir, Vector2 lineOrigin, Vector2 lineDir, out Vector2 intersection, out float time)
	{
		// A zero cross product means the ray and line are parallel. The result is true even when
		// time is negative, behind the ray origin. Example: ray (0,0) dir (1,0), line (2,-1) dir
		// (0,1) gives denominator -1, time 2, intersection (2,0).
		float denominator = rayDir.y * lineDir.x - rayDir.x * lineDir.y;
		if(denominator == 0){
			intersection = Vector2.zero;
			time = 0;
			return false;
		}

		time = (lineDir.x * (lineOrigin.y - rayOrigin.y) + lineDir.y * (rayOrigin.x - lineOrigin.x)) / denominator;
		intersection = rayOrigin + rayDir * time;
		return true;
	}

	public static Vector2 rotateRight(this Vector2 v)
	{
		// Turns 90° clockwise: (1,0) becomes (0,-1).
		return new Vector2(v.y, -v.x);
	}

	public static Vector2 normalized2D(this Vector3 v)
	{
		// The implicit conversion drops z before normalizing.
		Vector2 flat = v;
		return flat.normalized;
	}

	public static bool ContainCollider(Collider[] colliders, Collider hitCol)
	{
		foreach(Collider col in colliders)
		{
			if(col == hitCol){
				return true;
			}
		}
		return false;
	}

	//Sorts the hits from nearest to farthest
	public static void OrderByDistance(this RaycastHit[] hits)
	{
		// In-place selection sort, O(n²) and not stable for equal distances.
		for(int i = 0; i < hits.Length - 1; i++)
		{
			RaycastHit current = hits[i];
			int nearest = i;
			for(int j = i + 1; j < hits.Length; j++)
			{
				if(hits[j].distance < hits[nearest].distance){
					nearest = j;
				}
			}
			hits[i] = hits[nearest];
			hits[nearest] = current;
		}
	}

	public static Vector2 AverageNormal(this RaycastHit[] hits)
	{
		Vector2 sum = Vector2.zero;
		foreach(RaycastHit hit in hits)
		{
			sum += hit.normal.normalized2D();
		}
		// The average is not renormalized, and opposing normals cancel toward zero. An empty array
		// gives NaN components.
		return sum / hits.Length;
	}

	public static float MinDistance(this RaycastHit[] hits)
	{
		// An empty array returns 0, the same as a hit at zero distance.
		if(hits.Length <= 0){
			return 0;
		}

		float min = hits[0].distance;
		for(int i = 1; i < hits.Length; i++)
		{
			min = min < hits[i].distance ? min : hits[i].distance;
		}
		return min;
	}

	public static void ConvertToSurfaceNormals(this RaycastHit[] hits, Vector3 direction)
	{
		for(int i = 0; i < hits.Length; i++)
		{
			hits[i] = hits[i].ConvertToSurfaceNormal(direction);
		}
	}

	//Casts again at the hit collider to get the normal of its surface
	public static RaycastHit ConvertToSurfaceNormal(this RaycastHit hit, Vector3 direction)
	{
		RaycastHit surfaceHit;
		// The ray starts 90% of the way from the collider's bounds centre to the hit point, backed
		// off one unit against direction, and reaches 2 units. On a miss the original normal is
		// kept. RaycastHit is a struct, so callers must store the returned value.
		Ray ray = new Ray(Vector3.Lerp(hit.collider.bounds.center, hit.point, 0.9f) - direction, direction);
		if(hit.collider.Raycast(ray, out surfaceHit, 2f)){
			hit.normal = surfaceHit.normal;
		}
		return hit;
	}

	//Drops hits on internal colliders, hits inside a line collider and
	//	one way platforms hit from below
	public static RaycastHit[] ReduceToValid(this RaycastHit[] hits, int oneWayLayermask, Collider[] internalColliders)
	{
		// Sized for the worst case where every hit is valid. The surviving hits keep their
		// original order.
		int[] validIndices = new int[hits.Length];
		int validCount = 0;

		for(int i = 0; i < hits.Length; i++)
		{
			RaycastHit hit = hits[i];
			if(ContainCollider(internalColliders, hit.collider)){
				continue;
			}

			LineCollider line = hit.transform.GetComponent<LineCollider>();
			if(!line && hit.transform.parent){
				line = hit.transform.parent.GetComponent<LineCollider>();
			}
			if(line && line.InsideLine(hit)){
				continue;
			}

			Vector2 hitNormal = hit.normal.normalized2D();
			// Hits on a one-way layer are dropped when the normal is within 80° of straight down,
			// that is, hit from below.
			if(((1 << hit.transform.gameObject.layer) & oneWayLayermask) > 0 && Vector2.Angle(-Vector2.up, hitNormal) < 80f){
				continue;
			}

			validIndices[validCount] = i;
			validCount++;
		}

		RaycastHit[] valid = new RaycastHit[validCount];
		for(int i = 0; i < validCount; i++)
		{
			valid[i] = hits[validIndices[i]];
		}
		return valid;
	}

	public static void SmoothFollow(Vector2 target, Transform obj)
	{
	}

	public static float convertRange(float rawInput, float inRangeMin, float inRangeMax, float outRangeMin, float outRangeMax)
	{
		//Putting my input on a scale between 0 and 1
		float rawInput01 = (rawInput - inRangeMin) / (inRangeMax - inRangeMin);
		//Using the Mathf.Lerp function to take my 0-1 input and convert it to the output range
		return Mathf.Lerp (outRangeMin, outRangeMax, rawInput01);
	}

	public static Vector3 randomVector()
	{
		// Both arguments are int, so the result is a whole number from 40 to 139. The next call
		// uses the float overload, since randomAngle is a float.
		float randomAngle = Random.Range (40, 140);
		float angInRad = Random.Range (1, randomAngle) * Mathf.Deg2Rad;
		// Random direction in the XY plane, with length sin(angle), between about 0.017 and 1.
		Vector2 point = (Random.insideUnitCircle.normalized) * Mathf.Sin(angInRad);

		Debug.Log ("point: " + point);

		return new Vector3 (point.x, point.y, 0);
	}

	//Rotates the given velocity onto the surface with respect to the surface normal,
	//	keeping its magnitude. Given velocity then becomes a velocity that is
	//	tangental (parralel) to the surface
	public static Vector3 ConvertToTangentalVelocity(this Vector3 vel, Vector3 normal)
	{
		Vector3 TanVel = vel - Vector3.Project(vel,normal);
		// Zero when vel is zero or parallel to normal.
		if(TanVel.sqrMagnitude == 0){
			return Vector3.zero;
		}

		Quaternion angleBetwen = Quaternion.FromToRotation(vel.normalized,TanVel.normalized);
		
		// Rotating instead of projecting keeps the speed. vel (1,-1,0) on normal up gives about
		// (1.41,0,0).
		return angleBetwen * vel;
	}
}
