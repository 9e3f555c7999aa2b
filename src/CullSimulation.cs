using UnityEngine;

public class CullSimulation : MonoBehaviour {
	public Behaviour[] behavioursToDisable;
	
	// My manager, if any, that will control me and/or my siblings.
	private SimulationGroup myGroup;
	
	private Camera mainCam;
	private Transform myTrans;
	private Rigidbody myRB;
	private RigidbodyConstraints myConstraints;
		
	private bool inSimZone = true;
	
	void Awake () {
		// If I have a Parent, see if it has a SimulationGroup attached. Save it if it does.
		if( transform.parent ){
			SimulationGroup mgr = transform.parent.GetComponent(typeof(SimulationGroup)) as SimulationGroup;
			if( mgr ){
				myGroup = mgr;
			}
		}
		
		// Next, cache some important things.
		mainCam = Camera.main;
		myTrans = transform;
		myRB = rigidbody; // If I don't have one, myRB = null. That's fine.
		if( myRB ){ myConstraints = myRB.constraints; }
	}

	void Update () {
		// Adding a "border" to the Viewport points makes it so we pause stuff
		// slightly outside the bounds of the camera.
		float distance = mainCam.transform.position.z;
		// Viewport margins of 0.3 past each edge pause objects a little outside the view, not at
		// the frame edge.
		var topLeft = mainCam.ViewportToWorldPoint( new Vector3(-0.3f,-0.3f, -distance) );
		var botRight = mainCam.ViewportToWorldPoint( new Vector3(1.3f,1.3f, -distance) );
		
		var position = myTrans.position;
		if( inSimZone )	{ 
			// Leave the zone when any coordinate falls outside the widened box.
			if( position.x < topLeft.x || position.x > botRight.x || position.y < topLeft.y || position.y > botRight.y ){
				enteredLeftZone(false);
			}
		} else {
			// Re-enter with strict inequalities, so a point exactly on the border changes nothing
			// either way.
			if( position.x > topLeft.x && position.x < botRight.x && position.y > topLeft.y && position.y < botRight.y ){
				enteredLeftZone(true);
			}
		}
	}
	
	public void playPauseSim( bool onOff ){
		// Enable or Disable an array of Behaviours, and don't forget the physics!
		for(int i = 0; i < behavioursToDisable.Length; i++) {behavioursToDisable[i].enabled = onOff;}
		// FreezeAll halts the body while paused; resuming gives back the constraints it had before.
		if( myRB ){ if( !onOff ){ myConstraints = myRB.constraints; } myRB.constraints = onOff ? myConstraints : RigidbodyConstraints.FreezeAll; }
	}
	
	// When we leave the zone, calm the children. When we enter, start the kids again.
	public void enteredLeftZone( bool inOut ){
		// Repeat calls with the same state do nothing, so the group manager sees each change only
		// once.
		if( inOut == inSimZone ){ return; } // Don't waste my time!
		inSimZone = inOut;
		if( myGroup ){
			myGroup.MemberEnteredLeftZone(inOut); // Send this to the manager so they handle it.
		} else { playPauseSim(inOut); }	// We don't have a parent manager, just do it here.
	}
}
