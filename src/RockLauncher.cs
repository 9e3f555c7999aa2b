/*
 * Launches projectiles on a timer, in sync across clients. Only the master client runs the timer,
 * which sends a LaunchRock RPC carrying its network time. Each client then spawns its own local
 * copy of the projectile one second after that time and gives it the same launch velocity. That
 * velocity is the XY offset from this object to powerHandle, times powerMult. In the editor,
 * displayArc redraws the predicted flight path every frame.
 */
using UnityEngine;
using System.Collections;


[RequireComponent(typeof(PhotonView))]
[ExecuteInEditMode]
public class RockLauncher : Photon.MonoBehaviour {
    public GameObject projectile;
    public Transform powerHandle;
    public float powerMult = 1;
    public bool sticky;
    public float initDelay;
    public float spawnRate;
    public bool displayArc;

    PhotonView myPV;

    Vector3 throwPower;

    // Use this for initialization
    void Start() {
        myPV = this.photonView;

        // Only the master starts the timer, so each interval produces one RPC for the room.
        if (PhotonNetwork.isMasterClient) {
            StartCoroutine(SpawnAtRate(this.initDelay, this.spawnRate));
        }

		throwPower = powerHandle.position - transform.position;
		throwPower.z = 0;
		throwPower = throwPower * powerMult;
    }

	// Update is called once per frame
	void Update () {
        
		if (displayArc && Application.isEditor)
        {
            
            throwPower = powerHandle.position - transform.position;
            throwPower.z = 0;
            throwPower = throwPower * powerMult;
			
            Vector3 prevPos, toEnd;
            for(float t = 0; t < 2; t += 0.1f)
            {
                prevPos = transform.position + (throwPower * t) + (0.5f * Vector3.down * 45f * t * t);
                // Position and velocity under a downward acceleration of 45, the same value
                // StickySporePhysics applies; samples 0.1 seconds apart over two seconds each draw
                // a unit-length ray along the velocity.
                toEnd = throwPower + Vector3.down * 45f * t;

                Debug.DrawRay(prevPos, toEnd.normalized, Color.red);
            }
        }
	}


    IEnumerator SpawnAtRate(float initialDelay, float time)
    {
        yield return new WaitForSeconds(initialDelay);
        while (true)
        {
            // A disabled launcher skips the shot but keeps the timer running.
            if (enabled)
            {
                myPV.RPC("LaunchRock", PhotonTargets.All, PhotonNetwork.time);
            }
            yield return new WaitForSeconds(time);
        }
    }

    [RPC]
    void LaunchRock(double timestamp)
    {
        // The launch is set one second past the sender's time; a client that gets the RPC later
        // than that spawns at once.
        StartCoroutine(launchRockAtTime(timestamp + 1));
    }

    IEnumerator launchRockAtTime(double timeToLaunch)
    {
        if (PhotonNetwork.time < timeToLaunch)
        {
            yield return new WaitForSeconds((float) (timeToLaunch - PhotonNetwork.time));
        }
        GameObject proj = (GameObject)Instantiate(projectile, transform.position, Quaternion.identity);
        if (sticky)
        {
            StickySporePhysics sporePhys = proj.GetComponent<StickySporePhysics>();
            sporePhys.SetTargets(true, false);
        }
        else
        {
            RockPhysics rockPhys = proj.GetComponent<RockPhysics>();
            rockPhys.SetTargets(true, false);
        }
        Rigidbody rockRB = proj.GetComponent<Rigidbody>();

        // VelocityChange adds throwPower straight to the new body's velocity, ignoring its mass.
        rockRB.AddForce(throwPower, ForceMode.VelocityChange);
    }



}
