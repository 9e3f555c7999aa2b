/*
 * Projectile that falls under its own gravity and dies on hitting level geometry, unless it is
 * stuck to a player. After each physics step it sweeps a sphere from the position recorded last
 * frame to the current one. Touching a player it may hit sends AddSpore to that player. After
 * Latch it follows the player at a fixed offset; its clingStrength regrows over time while Poke
 * lowers it, and it removes itself once the strength drops below zero.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class StickySporePhysics : Photon.MonoBehaviour {

	/// Private Variables
	
	PlatformPhysics grabbedPlayer;
	bool clinging;
	/// <summary>
	/// Applied in FixedUpdate as an acceleration; the launchers' arc previews use the same 45.
	/// </summary>
	float gravity = 45f;
	
	LayerMask layermask;
	Transform myTrans;
	Rigidbody myRB;
	PhotonView myPV;
	
	/// Public Variables
	
	public float clingStrength;
    public float radius;
	
	// Collision Checking
	bool physUpdated;
	/// <summary>
	/// Rigidbody position at the end of the last frame that had a physics step; the next sweep
	/// starts here.
	/// </summary>
	Vector3 prevPos;
	Vector3 clingOffset;
    /// <summary>
    /// Latch starts clingStrength here and Update caps it here while it rises by 1 per second.
    /// </summary>
    float maxClingStrength = 2.5f;

    bool hitsPlayers, hitsEnemies;

	void Awake()
	{
		myTrans = transform;
		myRB = rigidbody;
		myPV = GetComponent<PhotonView>();
		prevPos = myTrans.position;
		
		// The sweep mask gets one bit for each of the six named layers.
		layermask = 1 << LayerMask.NameToLayer("Static Platform");
		layermask |= 1 << LayerMask.NameToLayer("Line Collider");
        layermask |= 1 << LayerMask.NameToLayer("One-Way");
		layermask |= 1 << LayerMask.NameToLayer("Egg Through");
		layermask |= 1 << LayerMask.NameToLayer("Player 1 Line");
		layermask |= 1 << LayerMask.NameToLayer("Player 2 Line");
	}
	
	// Use this for initialization
	void Start () {
    }
	
	void FixedUpdate()
	{
        // FixedUpdate, Update and LateUpdate hand off through this flag, so the sweep in Update
        // and the prevPos update in LateUpdate happen only on frames that had a physics step.
        physUpdated = true;
		myRB.AddForce(Vector3.down * gravity, ForceMode.Acceleration);
	}
	
	// Update is called once per frame
	void Update () {
		if (physUpdated)
		{
			CheckMovement(prevPos, myRB.position);
		}
		
		if (clinging)
		{
			// Follows the grabbed player each frame at the offset taken in Latch.
			myTrans.transform.position = grabbedPlayer.rigidbody.position + clingOffset;
			// From full strength 2.5, three quick pokes reach -0.5 and remove the spore; the clamp
			// keeps the value from dropping below -1.
			clingStrength = Mathf.Clamp(clingStrength + Time.deltaTime, -1, maxClingStrength);
			if (clingStrength < 0)
			{
                Debug.Log("Destroying Rock");
                // Every client is told to remove this spore by its view ID before it is destroyed
                // here.
                grabbedPlayer.photonView.RPC("RemoveSpore", PhotonTargets.All, myPV.viewID.ID);
				DestroyRock();
			}
		}
	}
	
	void LateUpdate()
	{
		if(physUpdated) 
		{
			physUpdated = false;
			prevPos = myRB.position;
		}
	}

    void OnTriggerEnter(Collider col)
    {
        BasicEnemy bEn = col.GetComponent<BasicEnemy>();

        PlatformPhysics plat = col.GetComponent<PlatformPhysics>();
        PlayerHands hands = col.GetComponent<PlayerHands>();
        if (hitsEnemies && bEn) 
        {
            // Enemy hits are sent to all clients with the sender's network time.
            bEn.photonView.RPC("RockHit", PhotonTargets.All, PhotonNetwork.time);
        }
        // Only a player with both components counts, and only its owner sends, so each hit counts
        // once; a held item is thrown out when the spore hits.
        if (hitsPlayers && plat && hands && plat.photonView.isMine)
        {
            Debug.Log("attaching to player " + myPV.viewID.ID);
            plat.photonView.RPC("AddSpore", PhotonTargets.All, photonView.viewID.ID);
            if (!hands.isEmpty())
            {
                hands.photonView.RPC("ThrowEgg", PhotonTargets.All, new Vector3(2, 0, 0), 20f, PhotonNetwork.time);
            }
        }
    }
    public void Poke()
    {
        clingStrength--;
    }

    public void Latch(PlatformPhysics player)
    {
        grabbedPlayer = player;

        clinging = true;
        // The offset keeps the spore at the same spot on the player, and zeroing the velocity
        // drops its flight speed.
        clingOffset = myRB.transform.position - grabbedPlayer.transform.position;
        myRB.velocity = Vector3.zero;
        clingStrength = maxClingStrength;
    }


    public void SetTargets(bool canHitPlayers, bool canHitEnemies)
    {
        hitsPlayers = canHitPlayers;
        hitsEnemies = canHitEnemies;
    }

	void CheckMovement (Vector3 start, Vector3 end)
	{
		Vector3 dirToTravel;
		float travelDist;
		
		dirToTravel = end - start;
		travelDist = dirToTravel.magnitude;
		dirToTravel = dirToTravel.normalized2D();
		
		RaycastHit hitinfo;
        // The sweep covers the full distance moved since the last physics frame.
        if (Physics.SphereCast(start, radius, dirToTravel, out hitinfo, travelDist, layermask))
        {
            // While clinging, hits are ignored, since Update moves the spore along with the
            // player.
            if (!clinging)
            {
                // end at hitinfo position
                Vector3 end2d = start + dirToTravel * hitinfo.distance;
                // The body is moved to the contact point before it is destroyed.
                myRB.position = end2d;
                myTrans.position = end2d;

                DestroyRock();
            }
        }
    }

    void DestroyRock()
    {
        Destroy(gameObject);
    }

	
}
