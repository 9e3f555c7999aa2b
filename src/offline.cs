using UnityEngine;
public class offline : Photon.MonoBehaviour
{
	// Use this for initialization
	void Awake ()
	{
		// Set in Awake so PUN calls made in Start run locally without a server.
		PhotonNetwork.offlineMode = true;
	}
	
	// Update is called once per frame
	void Update ()
	{
	
	}
}
