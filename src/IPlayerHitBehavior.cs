/*
 * Photon behavior base whose PlayerEnter receives a player's PlatformPhysics.
 */
using UnityEngine;

public abstract class IPlayerHitBehavior : Photon.MonoBehaviour {
	public abstract void PlayerEnter(PlatformPhysics player);
}
