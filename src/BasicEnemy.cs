using UnityEngine;

/// <summary>
/// An enemy that takes the egg: it grabs a free one it touches and steals a held one from the
/// player it touches, then carries it at eggHolder.
/// </summary>
public class BasicEnemy : IPlayerHitBehavior
{
    public Transform eggHolder;

    protected EggPhysics heldEgg;

    protected void LateUpdate()
    {
        if (heldEgg)
        {
            heldEgg.rigidbody.position = eggHolder.position;
            heldEgg.transform.position = eggHolder.position;
        }
    }

    public bool CanGrab()
    {
        return !heldEgg;
    }

    [RPC]
    public void GrabEgg(int eggViewID)
    {
        PhotonView eggPV = PhotonView.Find(eggViewID);
        if (eggPV)
        {
            heldEgg = eggPV.GetComponent<EggPhysics>();
            heldEgg.Grab();
        }
    }

    public override void PlayerEnter(PlatformPhysics player)
    {
        // StealEgg runs on every client, so each hands the egg over.
        if (!player.GetComponent<PlayerHands>().isEmpty())
        {
            player.photonView.RPC("StealEgg", PhotonTargets.All, photonView.viewID.ID);
        }
    }
}
