/*
 * Spawns the local player's avatar here. The client whose actor ID equals playerID creates the
 * spawn prefab over the network; offline, every spawn point except player 2's spawns.
 */
using UnityEngine;

public class SpawnByPlayer : Photon.MonoBehaviour {

    public int playerID;
    public GameObject spawn;
    public CameraMotion camera;
    public GameObject[] arrows;

    // Use this for initialization
	void Start () {
        PhotonNetwork.isMessageQueueRunning = true;
        if(PhotonNetwork.player.ID == playerID || (PhotonNetwork.offlineMode && playerID!=2))
        {
            PhotonNetwork.Instantiate(spawn.name, transform.position, Quaternion.identity, 0);
            arrows = GameObject.FindGameObjectsWithTag("ControlPoint");
            Debug.Log("Spawn by Player" + arrows);
        }
	}
    
    // Update is called once per frame
    void Update(){
	}
}
