using System;
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(NetPhysics))]

public class EggPhysics : Photon.MonoBehaviour 
{
	//----------- Public Variables -----------
	
	// Collision parameters
	public float sphereRadius;
    public float sphereOffset;

    public Transform eggBottom;
    
    // Motion parameters
    public float uprightAcc;
    public float drag;
    public float gravity;

    public Animation rollAnimation;
	
	//----------- Private Variables -----------

    // Reference to our transform, so we don't have to do the expensive get transform call every frame
    Transform myTrans;
	Vector3 prevPos;
	
	// Scalar angular velocity (we don't actually need vector rotation)
	float angularVel;

	// Makes sure we do our collision detection after the physics engine has run
	bool physUpdated; 

	// rigidbody version of our physics representation
    Rigidbody myRB;
	
	// Predicted {position,velocity} from network updates
    NetPhysics netPhysics;

    // Egg Animation Info
    string rollAnimClip;

    // Description of what the egg collides with
    int raycastLayermask;
    int onewayMask;
    int finalMask;

    public Transform visibleAspect;
    
    Vector3 prevVisiblePos;
    Quaternion prevVisibleRotation = Quaternion.identity;
    float timeSinceSerialize;

    //----------- Net Initialization -----------

    void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        // NetPhysics writes or reads its data first; rotation must follow in the same order on
        // both sides or the stream desyncs.
        netPhysics.SerializePhysicsData(stream, info);
        
        if (stream.isWriting)
        {
            stream.SendNext(myTrans.rotation);
        }
        else
        {
            // A received update replaces the position, so the next movement segment has to start
            // from it rather than from the stale one.
            physUpdated = false;
            prevPos = myRB.position;
            timeSinceSerialize = 0f;

            // Keeping the old rotation lets LateUpdate blend from it toward the received one over
            // one send interval.
            prevVisibleRotation = myTrans.rotation;
            myTrans.rotation = (Quaternion)stream.ReceiveNext();
        }
    }
    
	//----------- Physics Code -----------

    void Awake() 
    {
		myRB = rigidbody;
		myTrans = transform;
        netPhysics = GetComponent<NetPhysics>();

        // Net Physics hookup
        netPhysics.SetTestMovement(testMovement);
        
        raycastLayermask = (1 << LayerMask.NameToLayer("Static Platform"));
        onewayMask = (1 << LayerMask.NameToLayer("One-Way")) |
            (1 << LayerMask.NameToLayer("Line Collider")) | 
            (1 << LayerMask.NameToLayer("Player 1 Line")) |
            (1 << LayerMask.NameToLayer("Player 2 Line"));
        // Line Collider is already in onewayMask; OR-ing it again changes nothing.
        finalMask = raycastLayermask | onewayMask | (1 << LayerMask.NameToLayer("Line Collider"));

        rollAnimClip = rollAnimation.clip.name;
        // The clip is played at speed 0 so its pose is driven only through normalizedTime in
        // updateRotation.
        rollAnimation.Play();
        rollAnimation[rollAnimClip].speed = 0;

        // The count member sizes the state table, so it has to stay last in the enum.
        eggState = new FSM<eggStates>(eggStates.count, eggStates.rolling);
        eggState.addState(eggStates.rolling, rollEnter, applyGravity, collisionsAndRotation, null);
        eggState.addState(eggStates.settled, null, applyGravity, collisionsAndRotation, null);
        eggState.addState(eggStates.held, heldEnter, null, null, heldExit);

		prevPos = myRB.position;
	}

	void Start() 
	{
	}

    void FixedUpdate()
    {
        physUpdated = true;
        eggState.fixedUpdate();
    }

    void OnTriggerStay(Collider col)
    {
        PlayerHands hands = col.GetComponent<PlayerHands>();
        // Only the owning client issues the pickup RPC, so one contact produces a single grab
        // instead of one per client.
        if (photonView.isMine && canPickup && hands != null && hands.isEmpty())
        {
            hands.photonView.RPC("HoldEgg", PhotonTargets.All, photonView.viewID.ID);
        }

        BasicEnemy enemy = col.GetComponent<BasicEnemy>();
        if (photonView.isMine && canPickup && enemy != null && enemy.CanGrab())
        {
            enemy.photonView.RPC("GrabEgg", PhotonTargets.All, photonView.viewID.ID);
        }
    }
    
    void Update()
    {
        eggState.update();
    }
    
    void LateUpdate()
    {
        if (!photonView.isMine)
        {
            netPhysics.SmoothVisibleMovement();
            // Interpolation factor reaches 1 after one send interval; e.g. at 10 sends per second
            // it is 0.5 after 0.05 seconds.
            visibleAspect.rotation = Quaternion.Lerp(prevVisibleRotation, myTrans.rotation, timeSinceSerialize * PhotonNetwork.sendRateOnSerialize);

            timeSinceSerialize += Time.deltaTime;
        }

        // Runs every frame on every client so the next segment begins at the position left after
        // this frame.
        prevPos = myRB.position;
        physUpdated = false;
    }
    
    private FSM<eggStates> eggState;
	private enum eggStates
	{
        rolling,
        settled,
        held,

        count
    }
    
    // Can be thrown immediately, then waits. Then can be picked up again.
    bool canPickup = true;
    public float grabDelay = 0.5f;

    void rollEnter()
    {
        Vector3 newPos = myTrans.position;
        // Rolling keeps the egg on the z = 0 play plane.
        newPos.z = 0f;
        myTrans.position = newPos;
    }

    void heldEnter()
    {
        myRB.velocity = Vector3.zero;
        myRB.angularVelocity = Vector3.zero;
        netPhysics.SetConstantAccel(Vector3.zero);
        canPickup = false;

        // A release timer still running from before would otherwise re-enable pickup while the egg
        // is held.
        StopCoroutine("pickupDelay");
    }

    void heldExit()
    {
        // Restores the falling acceleration NetPhysics uses for prediction, which heldEnter had
        // set to zero.
        netPhysics.SetConstantAccel(gravity * Vector3.down);
        StartCoroutine("pickupDelay");
    }

    IEnumerator pickupDelay()
    {
        yield return new WaitForSeconds(grabDelay);
        canPickup = true;
    }

	public void Throw(Vector3 dir, float speed, double timestamp)
    {
        dir = dir.normalized2D();
        myRB.velocity += dir * speed;

        // The state change comes before prediction so heldExit has already restored gravity for
        // the forward simulation.
        eggState.changeState(eggStates.rolling);
        
        Vector3 pos = myRB.position;
        Vector3 vel = myRB.velocity;
        // Advances position and velocity from the throw timestamp to now, so every client places
        // the egg where it would be after network delay.
        netPhysics.PredictMovement(timestamp, ref pos, ref vel);
        myRB.position = pos;
        myRB.velocity = vel;
        
        if (!photonView.isMine)
        {
            netPhysics.SetCatchUp(timestamp);
        }
    }

	public void Grab()
	{
        eggState.changeState(eggStates.held);
    }
    
	void applyGravity()
	{
		myRB.AddForce(Vector3.down * gravity, ForceMode.Acceleration);
	}
    
	// Update the egg's rotation acceleration.
	void collisionsAndRotation() 
    {
        // Skipped in frames with no physics step, where the movement segment would be empty.
        if (physUpdated)
        {
            basicCollisions();
            updateRotation();	
        }
    }

    // Applies rolling rotation, animation, uprighting and drag after each physics update.
    void updateRotation()
    {
        /*****  RAYCASTING  *****/
        Vector3 moveDir = myRB.position - prevPos;
        // Perpendicular to the motion in the plane; surfaces are probed on both sides of the path.
        Vector3 dir = moveDir.normalized2D().rotateRight();
                
        RaycastHit[] wallHits = Physics.SphereCastAll(prevPos + 0.5f * moveDir, sphereRadius, dir, sphereOffset, finalMask);
        RaycastHit[] inverseWallHits = Physics.SphereCastAll(prevPos + 0.5f * moveDir, sphereRadius, -dir, sphereOffset, finalMask);
        
        // A surface on both sides or on neither gives no single ground normal, so the egg keeps
        // spinning at its last rate.
        if( (wallHits.Length > 0 && inverseWallHits.Length > 0)
         || (wallHits.Length==0 && inverseWallHits.Length==0) )
        {
            myTrans.Rotate(angularVel * Vector3.back);
            return;
        }

        Vector2 averageNormal;

        if(wallHits.Length > 0)
        {
            averageNormal = wallHits.AverageNormal();
        }
        else
        {
            averageNormal = inverseWallHits.AverageNormal();
        }

        Vector3 targetUp = averageNormal.rotateRight();

        /*****  ROLLING MOVEMENT  *****/
        Vector3 allMovement = myRB.position - prevPos;

        Vector3 moveAlongTargetUp = Vector3.Project(allMovement, targetUp);

        int rollSign;
        // Movement along the up direction rolls one way, movement against it the other.
        rollSign = (Vector3.Angle(moveAlongTargetUp, targetUp) < 90.0f) ?
            1 : -1; // The egg is moving away from its up vector. It will be rolling opposite its up vector.
        // Arc length to degrees; e.g. radius 0.5 and 0.785 travelled gives 360 × 0.785 / 3.14,
        // about 90 degrees.
        float rollAngle = rollSign * 360 * moveAlongTargetUp.magnitude / (2 * Mathf.PI * sphereRadius);

        angularVel = rollAngle;
        myTrans.Rotate(Vector3.back * angularVel);

        /*****  ANIMATION  *****/
        float desiredRotation = Vector3.Angle(averageNormal, myTrans.up); // Unsigned
        // Vector3.Angle is unsigned, so the side the up vector points to picks between angle and
        // 360 minus angle.
        if( Vector3.Angle(targetUp, myTrans.up) > 90f )
            desiredRotation = 360 - desiredRotation; // Get signed results


        float ratioRotation = desiredRotation / 360; // Convert from [0,360] to [0,1]

        rollAnimation[rollAnimClip].normalizedTime = ratioRotation;
        
        /*****  FAKE UPRIGHTING  *****/
        Vector3 uprightVector = Vector3.Project(eggBottom.position - myTrans.position, Vector3.right);
        // Pushes sideways toward the weighted bottom, scaled inversely with radius so the effect
        // is even across sizes.
        myRB.AddForce( uprightVector * (uprightAcc / sphereRadius), ForceMode.Acceleration);

        /*****  DRAG  *****/
        myRB.AddForce(-myRB.velocity * drag, ForceMode.Acceleration);
        
    }
	
	void basicCollisions()
	{
        Vector3 newPos = myRB.position;
        Vector3 newVel = myRB.velocity; // extra copy necessary because of 'ref' in initial call.
        testMovement(prevPos, ref newPos, ref newVel);

        myRB.position = newPos;
        myRB.velocity = newVel;

        transform.position = myRB.position;
    }

    void testMovement(Vector3 start, ref Vector3 end, ref Vector3 velocity)
    {
        Vector3 move = end - start; // How much the egg has moved along each axis since the last physics update
        float move_mag = move.magnitude; // How far the egg has moved, in total
        
        Vector3 dir = move;
        dir.z = 0;
        dir.Normalize();

        Vector3 newPos = start;

        if (move_mag > 0)
        {
            // ( start.pos , radius, direction of sphere, move.mag(distance))
            // starts "sphere" overlapping previous position to ensure detection of something missed last frame
            RaycastHit[] hits = Physics.SphereCastAll(start - (dir * sphereOffset), sphereRadius, dir, move_mag + sphereOffset, finalMask);

            if (hits.Length == 0)
                return; // If no collisions, we don't need much checking...
            
            // Nearest contacts are handled first so each slide starts from the right point.
            hits.OrderByDistance();
            
            foreach (RaycastHit hit in hits)
            {
                Vector2 hit_normal = hit.normal;
                hit_normal.Normalize();
                
                Vector2 intersectionPoint;
                float planarDistance; // Distance along the ball's line of motion

                if ( UtilityFunctions.RayToLineIntersection(newPos, dir, hit.point, hit_normal.rotateRight(),
                    out intersectionPoint, out planarDistance) == true &&
                    planarDistance > 0 )
                {
                    float angle = Vector2.Angle(dir, hit_normal) - 90.0f;
                    float denom = Mathf.Sin((Mathf.PI / 180.0f) * angle);
                    if (denom == 0) // orthogonal collision (ray parallel to collided object)
                        planarDistance -= sphereRadius;
                    else // has to account for non-circular cross section impacts.
                        planarDistance -= sphereRadius / denom;

                    if (planarDistance < move_mag)
                    {
                        newPos = newPos + (dir * planarDistance);
                        // Remaining distance is projected onto the surface so the egg slides along
                        // it instead of stopping.
                        move = move * (move_mag - planarDistance) / move_mag;

                        move = Vector3.Project(move, hit_normal.rotateRight());
                        move_mag = move.magnitude;
                        dir = move.normalized;
                        
                        // The velocity part into the surface is removed, so the egg does not
                        // bounce.
                        velocity = velocity - Vector3.Project(velocity, hit_normal);
                    }
                }
            }
            
            newPos = newPos + (dir * move_mag);
            Vector3 newMove = newPos - start;

            RaycastHit newMoveHit;
            // A narrower final sweep over the whole corrected move catches any surface the per-hit
            // slides went into.
            if (Physics.SphereCast(start, sphereRadius-sphereOffset, newMove, out newMoveHit, newMove.magnitude + sphereOffset, finalMask))
            {
                Vector2 newCollisionNormal = newMoveHit.normal.normalized2D();

                end = start + newMove.normalized * (newMoveHit.distance - sphereOffset);

                velocity = velocity - Vector3.Project(velocity, newCollisionNormal);
            }
            else
            {
                end = newPos;
            }
        }
    }
    
}
