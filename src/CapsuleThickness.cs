using UnityEngine;

public class CapsuleThickness : MonoBehaviour {

	int contacts;

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	/// <summary>
	/// The renderer is shown only while touching something.
	/// </summary>
	void OnCollisionEnter(Collision collision){
		contacts++;
		renderer.enabled = true;
	}
	void OnCollisionExit(Collision collision){
		renderer.enabled = --contacts > 0;
	}
}
