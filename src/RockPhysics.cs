using UnityEngine;

/// <summary>
/// A launcher's rock or a switch's boulder: falls under 45 units/s² (the launchers' arc preview),
/// hits the players or enemies it targets and is destroyed where its path meets a platform or line.
/// A boulder takes {lifetime, velocity} from its instantiation data.
/// </summary>
[RequireComponent(typeof(Rigidbody))]
public class RockPhysics : Photon.MonoBehaviour
{
    public float radius = 0.5f;
    public bool hitsPlayers;
    public bool hitsEnemies;

    float gravity = 45f;

    LayerMask layermask;
    Transform myTrans;
    Rigidbody myRB;

    bool physUpdated;
    Vector3 prevPos;

    void Awake()
    {
        myTrans = transform;
        myRB = rigidbody;
        prevPos = myTrans.position;

        // The same layers that stop a spore.
        layermask = 1 << LayerMask.NameToLayer("Static Platform");
        layermask |= 1 << LayerMask.NameToLayer("Line Collider");
        layermask |= 1 << LayerMask.NameToLayer("One-Way");
        layermask |= 1 << LayerMask.NameToLayer("Egg Through");
        layermask |= 1 << LayerMask.NameToLayer("Player 1 Line");
        layermask |= 1 << LayerMask.NameToLayer("Player 2 Line");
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
        physUpdated = true;
        myRB.AddForce(Vector3.down * gravity, ForceMode.Acceleration);
    }

    void Update()
    {
        if (physUpdated)
        {
            CheckMovement(prevPos, myRB.position);
        }
    }

    void LateUpdate()
    {
        if (physUpdated)
        {
            physUpdated = false;
            prevPos = myRB.position;
        }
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

    void CheckMovement(Vector3 start, Vector3 end)
    {
        Vector3 dirToTravel = end - start;
        float travelDist = dirToTravel.magnitude;
        dirToTravel = dirToTravel.normalized2D();

        RaycastHit hitinfo;
        if (Physics.SphereCast(start, radius, dirToTravel, out hitinfo, travelDist, layermask))
        {
            // Stops at the surface, then goes.
            Vector3 end2d = start + dirToTravel * hitinfo.distance;
            myRB.position = end2d;
            myTrans.position = end2d;
            Destroy(gameObject);
        }
    }
}
