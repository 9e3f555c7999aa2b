using UnityEngine;
using System.Collections;

public class NetAnimation : Photon.MonoBehaviour {

	public Animation myAnim;
	public float startTime = 1;

	void Start()
	{
		// The master schedules the start startTime seconds ahead on the shared network clock so every
		// client begins together; the others and later joiners get its buffered RPC.
		if (PhotonNetwork.isMasterClient)
			photonView.RPC("NetPlay", PhotonTargets.AllBuffered, PhotonNetwork.time + startTime);
	}

	[RPC]
	public void NetPlay(double startTime)
	{
		if(PhotonNetwork.time < startTime)
		{
			StartCoroutine(playAfter((float)(startTime - PhotonNetwork.time)));
		} else {
			myAnim.Play();
			// Clients receiving the buffered RPC late jump ahead by the elapsed time to stay in
			// step.
			myAnim[myAnim.clip.name].time = (float)(PhotonNetwork.time - startTime);
		}
	}

	IEnumerator playAfter(float time)
	{
		yield return new WaitForSeconds(time);
		myAnim.Play();
	}
}
