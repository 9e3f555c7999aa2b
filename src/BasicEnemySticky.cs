using UnityEngine;

/// <summary>
/// The gummer: latches onto a player it touches and rides along, slowing it, until pokes wear its
/// cling strength below zero as a spore's; then it lets go and is knocked off.
/// </summary>
public class BasicEnemySticky : BasicEnemy
{
    public float clingStrength;

    PlatformPhysics grabbedPlayer;
    bool clinging;
    Vector3 clingOffset;
    float maxClingStrength = 2.5f;
    Rigidbody myRB;

    void Awake()
    {
        myRB = GetComponentInChildren<Rigidbody>();
    }

    void Update()
    {
        if (clinging)
        {
            transform.position = grabbedPlayer.rigidbody.position + clingOffset;
            // Strength regrows one a second up to 2.5; each poke takes one.
            clingStrength = Mathf.Clamp(clingStrength + Time.deltaTime, -1, maxClingStrength);
            if (clingStrength < 0)
            {
                // RemoveGummers calls KnockOff on every client.
                grabbedPlayer.photonView.RPC("RemoveGummers", PhotonTargets.All, photonView.viewID.ID);
            }
        }
    }

    public override void PlayerEnter(PlatformPhysics player)
    {
        if (!clinging)
        {
            player.photonView.RPC("AddGummers", PhotonTargets.All, photonView.viewID.ID);
        }
    }

    public void Latch(PlatformPhysics player)
    {
        grabbedPlayer = player;
        clinging = true;
        // Keeps the gummer at the same spot on the player as it moves.
        clingOffset = transform.position - player.transform.position;
        clingStrength = maxClingStrength;
    }

    public void Poke()
    {
        clingStrength--;
    }

    public void KnockOff()
    {
        clinging = false;
        // Flies off its side of the player, up and toward the camera, and falls through the
        // platforms until it is gone.
        collider.enabled = false;
        myRB.isKinematic = false;
        myRB.useGravity = true;
        myRB.velocity = new Vector3(clingOffset.x < 0 ? -8.2f : 8.2f, 8.2f, -8.2f);
        Destroy(gameObject, 1.5f);
    }
}
