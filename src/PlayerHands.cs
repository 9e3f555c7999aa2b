using UnityEngine;

/// <summary>
/// The avatar's hands: picks up the egg, carries it and throws it. The local player's hands take
/// the toss gestures and switch TouchManager to throw mode while the egg is held.
/// </summary>
public class PlayerHands : Photon.MonoBehaviour
{
    // Where the held egg is carried.
    public Transform hands;

    // A drag of minThrowDrag world units or less throws at minThrowSpeed, maxThrowDrag or more
    // at maxThrowSpeed.
    public float minThrowDrag = 1f;
    public float maxThrowDrag = 8f;
    public float minThrowSpeed = 10f;
    public float maxThrowSpeed = 35f;

    EggPhysics heldEgg;
    TouchManager touchInput;

    void Awake()
    {
        touchInput = GameObject.Find("TouchManager").GetComponent<TouchManager>();
        if (photonView.isMine)
        {
            touchInput.registerThrowReceiver(this);
        }
    }

    void LateUpdate()
    {
        // Carried after the avatar has moved this frame.
        if (heldEgg)
        {
            heldEgg.rigidbody.position = hands.position;
            heldEgg.transform.position = hands.position;
        }
    }

    public bool isEmpty()
    {
        return !heldEgg;
    }

    // Lets go of the egg without moving it and returns it.
    public EggPhysics DropEgg()
    {
        EggPhysics egg = heldEgg;
        heldEgg = null;
        if (photonView.isMine)
        {
            touchInput.SwitchToDraw();
        }
        return egg;
    }

    public void ThrowGesture(Vector3 direction, bool final)
    {
        if (final)
        {
            float speed = UtilityFunctions.convertRange(direction.magnitude, minThrowDrag, maxThrowDrag, minThrowSpeed, maxThrowSpeed);
            photonView.RPC("ThrowEgg", PhotonTargets.All, direction, speed, PhotonNetwork.time);
        }
    }

    [RPC]
    public void HoldEgg(int eggViewID)
    {
        PhotonView eggPV = PhotonView.Find(eggViewID);
        if (eggPV)
        {
            heldEgg = eggPV.GetComponent<EggPhysics>();
            heldEgg.Grab();
            if (photonView.isMine)
            {
                touchInput.SwitchToThrow();
            }
        }
    }

    [RPC]
    public void ThrowEgg(Vector3 dir, float speed, double timestamp)
    {
        // The egg may already have been stolen when the throw arrives.
        EggPhysics egg = DropEgg();
        if (egg)
        {
            egg.Throw(dir, speed, timestamp);
        }
    }
}
