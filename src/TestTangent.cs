using UnityEngine;

/// <summary>
/// Runs in the editor so the rays show in the Scene view without entering play mode.
/// </summary>
[ExecuteInEditMode]
public class TestTangent : MonoBehaviour {
	public Transform startPos;
	public Vector3 normal;
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		Vector3 vel = transform.position - startPos.position;
		Debug.DrawRay(startPos.position,vel,Color.red);
		Debug.DrawRay(transform.position,normal,Color.blue);
		// Yellow is red turned onto the surface, with the same length.
		Debug.DrawRay(transform.position,vel.ConvertToTangentalVelocity(normal),Color.yellow);
	}
}
