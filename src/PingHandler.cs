/*
 * Lets a player mark a spot by clicking: the press and release points are projected into the
 * world, and if they nearly match, an RPC makes every player spawn the ping effect there.
 */
using UnityEngine;

[RequireComponent(typeof(PhotonView))]
public class PingHandler : MonoBehaviour {
	public float maxMove = 0.05f;
	public GameObject pingEffect;

	private Vector3 oldPos;
	
	private PhotonView photonView;

	void Awake(){
		//cost of getcomponent only once
		photonView = GetComponent<PhotonView>();
	}
	
	void Update () {
		//ping the other player by clicking somewhere for a little while
		if(Input.GetMouseButtonDown(0)){
			oldPos = castPing(Input.mousePosition);
		}
		if(Input.GetMouseButtonUp(0)){
			Vector3 pingLoc = castPing(Input.mousePosition);
			
			if(Vector3.Distance(oldPos, pingLoc) < maxMove){
				photonView.RPC ("sendPing", PhotonTargets.All, pingLoc);
			}
		}
	}
	
	[RPC]
	public void sendPing(Vector3 pingLoc){
		Instantiate(pingEffect, pingLoc, Quaternion.identity);
	}

	private Vector3 castPing(Vector3 mousePos){
    // The world point is placed 10 units in front of the main camera.
    mousePos.z = 10;
    return Camera.main.ScreenToWorldPoint(mousePos);
	}
}
