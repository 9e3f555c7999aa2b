/*
 * Base for objects told by JumpedOn which object hit them.
 */
using UnityEngine;

public abstract class IJumpOnBehavior : MonoBehaviour {
	public abstract void JumpedOn(GameObject hitBy);
	
}
