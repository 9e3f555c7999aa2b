using UnityEngine;

/// <summary>
/// A launcher's rock or a switch's boulder: falls under 45 units/s² (the launchers' arc preview)
/// and hits the players or enemies it targets; its DartPhysics stops it where its path meets a
/// platform or line and destroys it. A boulder takes {lifetime, velocity} from its instantiation
/// data.
/// </summary>
[RequireComponent(typeof(Rigidbody))]
[RequireComponent(typeof(DartPhysics))]
public class RockPhysics : Photon.MonoBehaviour
{
    public bool hitsPlayers;
    public bool hitsEnemies;

    float gravity = 45f;

    Rigidbody myRB;

    void Awake()
    {
        myRB = rigidbody;
    }

    void Start()
    {
        // A launcher's rock has no instantiation data; a boulder gets it from SwitchReceiver.
        PhotonView myPV = GetComponent<PhotonView>();
        if (myPV && myPV.instantiationData != null)
        {
            myRB.velocity = (Vector3)myPV.instantiationData[1];
            Destroy(gameObject, (float)myPV.instantiationData[0]);
        }
    }

    void FixedUpdate()
    {
        myRB.AddForce(Vector3.down * gravity, ForceMode.Acceleration);
    }

    void OnTriggerEnter(Collider col)
    {
        // The owner of the player or enemy hit sends the RPC, so each hit counts once.
        BasicEnemy bEn = col.GetComponent<BasicEnemy>();
        if (hitsEnemies && bEn && bEn.photonView.isMine)
        {
            bEn.photonView.RPC("RockHit", PhotonTargets.All, PhotonNetwork.time);
        }
        PlatformPhysics plat = col.GetComponent<PlatformPhysics>();
        if (hitsPlayers && plat && plat.photonView.isMine)
        {
            plat.photonView.RPC("GetHit", PhotonTargets.All, myRB.velocity);
        }
    }

    public void SetTargets(bool canHitPlayers, bool canHitEnemies)
    {
        hitsPlayers = canHitPlayers;
        hitsEnemies = canHitEnemies;
    }
}
