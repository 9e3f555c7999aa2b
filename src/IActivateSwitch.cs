/*
 * Abstract switch whose deactivateSwitch and activateSwitch are marked as Photon RPCs.
 */
using UnityEngine;

public abstract class IActivateSwitch:Photon.MonoBehaviour{
	[RPC]
	public abstract void deactivateSwitch();
	[RPC]
	public abstract void activateSwitch();
}
