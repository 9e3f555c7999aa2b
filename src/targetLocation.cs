/*
 * Moves this object through targetLocations in order, wrapping to the first entry, each time the
 * object named "Egg" comes within 1.925 units.
 */
using UnityEngine;

public class targetLocation : MonoBehaviour {

	GameObject egg;


	public Vector3[] targetLocations;
	private int curPosition;


	// Use this for initialization
	void Start () {
		egg = GameObject.Find ("Egg");
		transform.position = targetLocations [0];
		
		curPosition = 0;
	}
	
	// Update is called once per frame
	void Update () {


			if(Vector3.Distance(egg.transform.position, transform.position) < 1.925f)
			{		
				switchLocation(curPosition);
				curPosition = (curPosition + 1) % targetLocations.Length;
			}
	}

	[RPC]
	void switchLocation(int curLoc)
	{

		// Moves to the entry after curLoc; with three locations, curLoc 2 wraps to entry 0.
		if(curLoc + 1 >= targetLocations.Length)
		{
					transform.position = targetLocations[0];
		}
		
		else
		{		
					transform.position = targetLocations[curLoc + 1];
		}
	}
}
