/*
 * Moves a networked player character with a state machine whose states are ground, slide, jump,
 * double jump, two fall states, stun and altar. Each physics step runs the active state's forces,
 * and each frame runs its transition checks. FixedUpdate raises physUpdated; Update then sweeps
 * collisions and re-checks ground only after a physics step; LateUpdate clears the flag and stores
 * prevPos, which is the start of the next sweep. curForcedVelocity tracks the velocity the script
 * expects, so corrections are applied as velocity changes of the difference. Touch input drives
 * movement and jumps. Photon serialization and RPCs keep copies in step and attach gummers and
 * spores, which slow the player.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(NetPhysics))]
public class PlatformPhysics : Photon.MonoBehaviour {
    /// <summary>
    /// count is the number of real states and is passed to the FSM as its size; it is never
    /// registered as a state.
    /// </summary>
    private enum platformStates
    {
        ground,
        slide,
        jump,
        doublejump,
        firstfall,
        secondfall,
        stun,
        altar,
        count
    };

    #region public variables
    //velocity-changing values
    public float lowSpeed;
    public float maxSpeed;
    
    public float groundInitialAcc;
    public float groundSustainAcc;
    public float groundDragAcc;

    public float airInitialAcc;
    public float airSustainAcc;
    public float airDragAcc;

    //slow down while gummers or spores are attached
    private float gummersSlowdown = .6f;
    public float sporeSlowdown = .6f;
    #region player traction
    //allowable ground angle
    public float maxGroundAngle;
    public GameObject deathBang;
    public AudioClip drawOut;
    public AudioSource player;
    #endregion
    #region Climbing
    public CameraMotion camera;
    public int playerID;
    //count of attached items
    public int numGummers;
    public int numSpores;
    private List<BasicEnemySticky> attachedEnemies;
    private List<StickySporePhysics> attachedSpores;
    #endregion
    #region jump and gravity
    public float raiseGrav;
    public float fallGrav;
    public float slowfallGrav;
    public float initialJumpSpeed;
    public float doublejumpSpeed;
    #endregion
    #region collision
    public Transform topPole;
    public Transform bottomPole;
    public float poleRadius;
    public float poleOffset;
    public float minCollisionSpeed;

    public Transform leftFoot;
    public Transform rightFoot;
    public float footRadius;
    public float footHeight;
    public float footExtra;
    #endregion
    public GameObject waypointMarker;
    #endregion

    #region private variables
    //private internal values
    private Vector3 prevPos;

    //active raycast handling
    private bool onGround;
    private bool onSlope;
    //the surface ray-handling hit
    private RaycastHit groundHit;
    
    private bool movingRight = true;

    //gameObject references
    private Transform myTrans;
    private Rigidbody myRB;
    private PhotonView myPV;
    private Animator myAnim;
    private PlayerHands myHands;
    private NetPhysics netPhysics;

    /// <summary>
    /// finalMask is the mask used by the ground and movement casts; onewayLayer is handed to
    /// ReduceToValid to mark layers that only block one way.
    /// </summary>
    private int raycastLayermask;
    private int secondMask;
    private int finalMask;
    private int onewayLayer;

    /// <summary>
    /// True from a FixedUpdate until the following LateUpdate. Without it, frames with no physics
    /// step would sweep collisions over a movement that has not happened.
    /// </summary>
    private bool physUpdated;

    /// <summary>
    /// Velocity the script believes the body has: it is snapshotted after each physics step and
    /// updated by every correction. For example, if basicCollisions returns (3,0) while this holds
    /// (3,-5), only (0,5) is added.
    /// </summary>
    private Vector3 curForcedVelocity;

    /// <summary>
    /// Seconds of hover left in secondfall; each jump press there sets it back to 0.2.
    /// </summary>
    private float floatTime;

    public Transform visibleAspect;
    public Vector3 facingLeft;
    public Vector3 facingRight;
    /// <summary>
    /// -1 means not stunned; 0 and above counts seconds since the stun began. While it is counting,
    /// facing updates stop and altar entry is refused.
    /// </summary>
    private float curStunTime = -1f;
    private float stunTime = 1.5f;

    //active state
    FSM<platformStates> platformFSM;
    /// <summary>
    /// Set by TriggerJump and cleared at the end of every Update, so a press only acts on the state
    /// update of the same frame.
    /// </summary>
    bool jumpActive;
    Vector3 waypoint;

    bool inAltar;

    TouchManager touchInput;

    RespawnController respawn;
    #endregion

    #region temporary variables for touch movement
    /// <summary>
    /// Touch-driven direction: -1, 0 or 1, toggled by SetMovementDir.
    /// </summary>
    private int leftRight;
    #endregion

    #region PlatformPhysics Methods Unique to Player Implementation
    /// <summary>
    /// Writes NetPhysics data, then the state index and two animator floats; the read branch must
    /// take values in the same order. Clearing physUpdated on read skips the next frame's collision
    /// and ground checks. Resetting prevPos makes the next sweep start at the received position
    /// instead of spanning the network correction.
    /// </summary>
    void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        netPhysics.SerializePhysicsData(stream, info);
        if (stream.isWriting)
        {
            stream.SendNext(platformFSM.GetInternalStateValue());
            stream.SendNext(myAnim.GetFloat("Speed"));
            stream.SendNext(myAnim.GetFloat("Accel"));
        }
        else
        {
            physUpdated = false;
            prevPos = myRB.position;
            // The value arrives as object and is cast to int, so it must match the type
            // GetInternalStateValue wrote.
            platformFSM.ForceInternalStateChange((int)stream.ReceiveNext());
            myAnim.SetFloat("Speed", (float)stream.ReceiveNext());
            myAnim.SetFloat("Accel", (float)stream.ReceiveNext());
        }
    }

    void Awake()
    {
        touchInput = GameObject.Find("TouchManager").GetComponent<TouchManager>();
        respawn = FindObjectOfType(typeof(RespawnController)) as RespawnController;
        myTrans = transform;
        myRB = rigidbody;
        myPV = photonView;
        myAnim = GetComponentInChildren<Animator>();
        myHands = GetComponent<PlayerHands>();
        netPhysics = GetComponent<NetPhysics>();
        // NetPhysics gets testMovement as a callback, so it can run the same collision sweep.
        netPhysics.SetTestMovement(testMovement);

        // Each layer index becomes one bit. With Static Platform on layer 8 and Egg Through on 9,
        // this is 0x300.
        raycastLayermask = (1 << LayerMask.NameToLayer("Static Platform")) | (1 << LayerMask.NameToLayer("Egg Through"));
        secondMask = (1 << LayerMask.NameToLayer("One-Way"));
        finalMask = raycastLayermask | secondMask | (1 << LayerMask.NameToLayer("Line Collider"));
        onewayLayer = (1 << LayerMask.NameToLayer("One-Way")) | (1 << LayerMask.NameToLayer("Line Collider"));
        // The owner with ID 1 collides with the player 1 line and platform layers; any other owner
        // gets the player 2 layers. The & 0x1f keeps the shift count in 0..31, so a missing layer
        // name (-1) sets bit 31.
        if (myPV.owner.ID == 1)
        {
            finalMask |= (1 << (LayerMask.NameToLayer("Player 1 Line") & 0x1f)) | (1 << (LayerMask.NameToLayer("Player 1 Platform") & 0x1f));
            onewayLayer |= (1 << (LayerMask.NameToLayer("Player 1 Line") & 0x1f));
        }
        else {
            finalMask |= (1 << (LayerMask.NameToLayer("Player 2 Line") & 0x1f)) | (1 << (LayerMask.NameToLayer("Player 2 Platform") & 0x1f));
            onewayLayer |= (1 << (LayerMask.NameToLayer("Player 2 Line") & 0x1f));
        }

        prevPos = myRB.position;

        attachedEnemies = new List<BasicEnemySticky>();
        attachedSpores = new List<StickySporePhysics>();

        // firstfall is the second constructor argument. Each addState supplies enter,
        // fixed-update, update and exit handlers in that order. The altar state passes null for
        // both per-frame handlers, so it only acts on entry and exit.
        platformFSM = new FSM<platformStates>(platformStates.count, platformStates.firstfall);
        platformFSM.addState(platformStates.ground, groundEnter, groundFixedUpdate, groundUpdate, groundExit);
        platformFSM.addState(platformStates.slide, slideEnter, slideFixedUpdate, slideUpdate, slideExit);
        platformFSM.addState(platformStates.jump, jumpEnter, jumpFixedUpdate, jumpUpdate, jumpExit);
        platformFSM.addState(platformStates.doublejump, doublejumpEnter, doublejumpFixedUpdate, doublejumpUpdate, doublejumpExit);

        platformFSM.addState(platformStates.firstfall, firstfallEnter, firstfallFixedUpdate, firstfallUpdate, firstfallExit);
        platformFSM.addState(platformStates.secondfall, secondfallEnter, secondfallFixedUpdate, secondfallUpdate, secondfallExit);
        
        platformFSM.addState(platformStates.stun, stunEnter, stunFixedUpdate, stunUpdate, stunExit);

        platformFSM.addState(platformStates.altar, altarEnter, null, null, altarExit);

        // Only the owning client receives touches, so remote copies are not steered by local
        // input.
        if (myPV.isMine)
        {
            touchInput.registerPlayerReceiver(this);
        }

        // Needs a main camera carrying CameraMotion; playerID tells it which target slot this
        // player fills.
        camera = Camera.main.GetComponent<CameraMotion>();
        camera.SetFollowTarget(myTrans, playerID);
    }
    #endregion

    #region MonoBehavior
    // Use this for initialization
	void Start () {
        prevPos = myRB.position;
        curForcedVelocity = Vector3.zero;
	}
	
	/// <summary>
	/// Marks that a physics step has run since the last LateUpdate, then runs the active state's
	/// forces.
	/// </summary>
	void FixedUpdate () {
        physUpdated = true;
        platformFSM.fixedUpdate();
    }

    void Update()
    {
        // Snapshots the post-step velocity before the state update compares against it.
        if (physUpdated)
        {
            curForcedVelocity = myRB.velocity;
        }

        touchInput.UpdateOnce();

        platformFSM.update();
        // A ±2 dead zone keeps the last facing when nearly still. For example, vx = 1.5 leaves it
        // unchanged, while vx = 2.5 turns the model right.
        if (!inAltar && curStunTime < 0f)
        {
            if (myRB.velocity.x > 2f)
            {
                visibleAspect.transform.localEulerAngles = facingRight;
                movingRight = true;
            }
            else if (myRB.velocity.x < -2f)
            {
                visibleAspect.transform.localEulerAngles = facingLeft;
                movingRight = false;
            }
        }
        // Consumes any jump press, whether or not the state used it.
        jumpActive = false;
    }

    /// <summary>
    /// Remote copies smooth their displayed motion. Resetting prevPos here makes the next collision
    /// sweep cover exactly one frame of travel.
    /// </summary>
    void LateUpdate()
    {
        if (!photonView.isMine)
        {
            netPhysics.SmoothVisibleMovement();
        }
        physUpdated = false;
        prevPos = myRB.position;
    }

    void OnTriggerEnter(Collider col)
    {
        // Only the owner reacts, and only outside the altar, where the collider is disabled.
        if(myPV.isMine && !inAltar)
        {
            //ignore collisions while in the altar, because otherwise it breaks
            IPlayerHitBehavior enemy = col.gameObject.GetComponent<IPlayerHitBehavior>();
            if(enemy)
            {
                enemy.PlayerEnter(this);
            }
        }
    }
    #endregion

    #region API

    /// <summary>
    /// Returns true when the touch acted on an altar; enterExit is true only when the player went
    /// in. This needs an altar collider within poleRadius of the body and a touch within 5 units.
    /// Exiting tells every client and drops to secondfall. Entering is refused while another player
    /// is inside; otherwise it tells every client, snaps to the altar's CharacterPosition child and
    /// enters the altar state. Both fail while stunned.
    /// </summary>
    public bool EnterExitAlter(Vector3 touchPos, out bool enterExit)
    {
        if (curStunTime >= 0f)
        {
            enterExit = false;
            return false;
        }
        Collider[] hitColliders = Physics.OverlapSphere(myRB.position, poleRadius, (1 << LayerMask.NameToLayer("Draw Altar")));
        if (hitColliders.Length > 0 && Vector3.Distance(touchPos, myRB.position) < 5f)
        {
            if (inAltar) {
                enterExit = false;
                hitColliders[0].GetComponent<PhotonView>().RPC("PlayerExit", PhotonTargets.All);
                platformFSM.changeState(platformStates.secondfall);
            }
            else {
                AltarTexture at = hitColliders[0].GetComponent<AltarTexture>();
                if (at && at.playerInside)
                {
                    enterExit = false;
                    return false;
                }
                enterExit = true;
                hitColliders[0].GetComponent<PhotonView>().RPC("PlayerEnter", PhotonTargets.All, playerID);
                // The altar must have a child named CharacterPosition; FindChild returns null
                // otherwise and this line throws.
                myTrans.position = hitColliders[0].transform.FindChild("CharacterPosition").position;
                platformFSM.changeState(platformStates.altar);
            }
            return true;
        }
        enterExit = false;
        return false;
    }

    public void TriggerJump()
    {
        jumpActive = true;
    }

    /// <summary>
    /// Spawns a new marker on every call; the stored position is not read by the code here.
    /// </summary>
    public void SetWaypoint(Vector3 pos)
    {
        waypoint = pos;
        Instantiate(waypointMarker, pos, Quaternion.identity);
    }

    /// <summary>
    /// Pokes only the first attached gummer and the first spore; the counts guard the index.
    /// </summary>
    public void DislodgeEnemy()
    {
        if (numGummers > 0)
            attachedEnemies[0].Poke();
        if (numSpores > 0)
            attachedSpores[0].Poke();
    }

    //pos supplied is where the player touched, determines direction when touch movement is used
    public void SetMovementDir(Vector3 pos)
    {
        // A touch right of the player sets 1, or 0 if already 1, so tapping the same side twice
        // stops. From 1, a tap on the left gives -1.
        if (myTrans.position.x < pos.x)
        {
            if (leftRight == 1)
            {
                leftRight = 0;
            }
            else {
                leftRight = 1;
            }
        }else{
            if (leftRight == -1)
            {
                leftRight = 0;
            }
            else {
                leftRight = -1;
            }
        }
    }

    /// <summary>
    /// Cancels the tracked vertical velocity and adds additionalForce in one velocity change. For
    /// example, with tracked y = -4 and additionalForce (0,10,0), it adds (0,14,0), giving vy = 10
    /// when the real velocity matched. curForcedVelocity is then updated to match.
    /// </summary>
    public void ForceJump(Vector3 additionalForce)
    {
        //stop these for force jump for cohesion
        myRB.AddForce(additionalForce - (curForcedVelocity.y) * Vector3.up, ForceMode.VelocityChange);
        curForcedVelocity.y = 0;
        curForcedVelocity += additionalForce;
        //change our state to jump
        platformFSM.changeState(platformStates.jump);
    }

    public void Die()
    {
        platformFSM.changeState(platformStates.stun);
    }

    /// <summary>
    /// Sets both transform and rigidbody position and zeroes velocity. Resetting prevPos and
    /// physUpdated stops the next sweep from treating the jump as movement through walls.
    /// </summary>
    public void TeleportTo(Vector3 pos)
    {
        transform.position = pos;
        myRB.position = pos;
        myRB.velocity = Vector3.zero;
        physUpdated = false;
        prevPos = pos;
    }
    #endregion

    #region RPC calls

    /// <summary>
    /// Adds the hit as an instant velocity change, then enters stun.
    /// </summary>
    [RPC]
    public void GetHit(Vector3 hitVelocity)
    {
        myRB.AddForce(hitVelocity, ForceMode.VelocityChange);
        platformFSM.changeState(platformStates.stun);
    }

    /// <summary>
    /// Ignores unknown view IDs and views without the component; otherwise the list and count grow
    /// together and the spore latches on.
    /// </summary>
    [RPC]
    public void AddSpore(int photonID)
    {
        PhotonView sporePV = PhotonView.Find(photonID);
        if (sporePV)
        {
            StickySporePhysics activeSpore = sporePV.GetComponent<StickySporePhysics>();
            if (activeSpore)
            {
                attachedSpores.Add(activeSpore);
                ++numSpores;
                activeSpore.Latch(this);
            }
        }
    }

    /// <summary>
    /// The count drops only when the spore was actually in the list, so a repeated removal cannot
    /// push it below the list size. The StickySporePhysics component, not its GameObject, is
    /// destroyed after half a second.
    /// </summary>
    [RPC]
    public void RemoveSpore(int photonID)
    {
        PhotonView sporePV = PhotonView.Find(photonID);
        if (sporePV)
        {
            StickySporePhysics spore = sporePV.GetComponent<StickySporePhysics>();

            if (spore)
            {
                if (attachedSpores.Remove(spore))
                {
                    --numSpores;
                    Destroy(spore, 0.5f);
                }
            }
        }
    }

    [RPC]
    public void AddGummers(int photonID)
    {
        PhotonView gummerPV = PhotonView.Find(photonID);
        if (gummerPV)
        {
            BasicEnemySticky activeGummer = gummerPV.GetComponent<BasicEnemySticky>();
            if (activeGummer)
            {
                attachedEnemies.Add(activeGummer);
                ++numGummers;
                activeGummer.Latch(this);
            }
        }
    }

    /// <summary>
    /// Same guard as RemoveSpore: the count drops only on a successful list removal, then the
    /// gummer is knocked off.
    /// </summary>
    [RPC]
    public void RemoveGummers(int photonID)
    {
        PhotonView gummerPV = PhotonView.Find(photonID);
        if (gummerPV)
        {
            BasicEnemySticky gummer = gummerPV.GetComponent<BasicEnemySticky>();
            
            if (gummer)
            {
                if (attachedEnemies.Remove(gummer))
                {
                    --numGummers;
                    gummer.KnockOff();
                }
            }
        }
    }

    [RPC]
    public void AddObject(int photonID)
    {

    }

    /// <summary>
    /// Acts only when the view has a BasicEnemy and the hands hold something; the dropped egg is
    /// handed over by its view ID.
    /// </summary>
    [RPC]
    public void StealEgg(int photonID)
    {
        PhotonView basicPV = PhotonView.Find(photonID);
        if (basicPV)
        {
            BasicEnemy enemy = basicPV.GetComponent<BasicEnemy>();

            if (enemy && !myHands.isEmpty())
            {
                EggPhysics eggy = myHands.DropEgg();

                enemy.GrabEgg(eggy.photonView.viewID.ID);
            }
        }
    }
    #endregion

    #region states
    /// <summary>
    /// Re-checks ground when entered without a ground hit. It removes the velocity component along
    /// the ground normal from both the body and the tracking, keeping tangential speed. For
    /// example, landing on flat ground with (3,-6) leaves (3,0).
    /// </summary>
    void groundEnter()
    {
        resetAnimationValues();
        if (!onGround)
        {
            Debug.Log("entered ground when no ground was found, rechecking for ground");
            CheckGround();
        }
        myRB.AddForce(-Vector3.Project(curForcedVelocity, groundHit.normal.normalized2D()), ForceMode.VelocityChange);
        curForcedVelocity -= Vector3.Project(curForcedVelocity, groundHit.normal.normalized2D());
        netPhysics.SetConstantAccel(Vector3.zero);
    }

    /// <summary>
    /// Snaps the body onto the ground each step. A ray from the midpoint between the feet goes
    /// straight down to the line through the hit point along the surface, and the feet's height is
    /// subtracted along that slope. Movement forces are then applied along the surface tangent.
    /// </summary>
    void groundFixedUpdate()
    {
        float distance;
        Vector2 center, centerAim;
        center = (leftFoot.position + rightFoot.position) / 2f;
        centerAim = -Vector2.up;
        if (UtilityFunctions.RayToLineIntersection(center, centerAim, groundHit.point, groundHit.normal.normalized2D().rotateRight(), out center, out distance) &&
            distance > 0f)
        {
            // gamma is the angle between down and the normal, minus 90. On flat ground that is 180
            // - 90 = 90, sin 1, so footHeight is subtracted. On a 30° slope it is 60, sin ≈ .866,
            // so about 1.155 × footHeight is subtracted.
            float gamma = Vector2.Angle(-Vector2.up, groundHit.normal.normalized2D()) - 90f;
            float beta = Mathf.Sin(Mathf.Deg2Rad * gamma);
            // A normal at right angles to down gives sine 0; this branch avoids dividing by it.
            if (beta == 0)
            {
                distance -= footHeight;
            }
            else {
                distance -= footHeight / beta;
            }
        }
        else {
            // Falls back to the foot-adjusted cast distance; a negative value moves the body up.
            distance = groundHit.distance;
        }
        myRB.position += Vector3.down * distance;
        // Zeroed so later steps before the next CheckGround do not repeat the fallback snap.
        groundHit.distance = 0;

        addMovementForces(groundHit.normal.normalized2D().rotateRight(), lowSpeed, maxSpeed, groundInitialAcc, groundSustainAcc, groundDragAcc);
    }

    void groundUpdate()
    {
        // After a physics step it sweeps collisions and re-checks ground; the object underfoot is
        // told it is stood on every such frame.
        if (physUpdated)
        {
            basicCollisions();
            CheckGround();
            if (onGround)
            {
                IJumpOnBehavior jumpObject = groundHit.collider.GetComponent<IJumpOnBehavior>();
                if (jumpObject)
                {
                    jumpObject.JumpedOn(gameObject);
                }
            }
            else
            {
                // A steep surface leads to slide and no surface to firstfall. The return skips the
                // animation update and the jump check for this frame.
                if (onSlope)
                {
                    platformFSM.changeState(platformStates.slide);
                }
                else {
                    platformFSM.changeState(platformStates.firstfall);
                }
                return;
            }

            if (myPV.isMine)
            {
                Vector3 dir = myRB.velocity;
                float oldAnimSpeed = myAnim.GetFloat("Speed");
                // Speed is tangential speed over maxSpeed, so 4 along the surface with maxSpeed 8
                // gives 0.5. Accel moves 20% of the way toward the new estimate each time.
                float animSpeed = Vector3.Project(dir, groundHit.normal.normalized2D().rotateRight()).magnitude / maxSpeed;
                float curAnimAccel = myAnim.GetFloat("Accel");
                float animAccel = (animSpeed - oldAnimSpeed) / Time.fixedDeltaTime;
                myAnim.SetFloat("Speed", animSpeed);
                myAnim.SetFloat("Accel", Mathf.Lerp(curAnimAccel, animAccel, .2f));
            }
        }

        // Checked even on frames without a physics step, since the press is cleared at the end of
        // Update.
        if (jumpActive)
        {
            platformFSM.changeState(platformStates.jump);
        }
    }

    void groundExit()
    {
    }

    void slideEnter()
    {
        resetAnimationValues();
        if (onGround || !onSlope)
        {
            Debug.Log("entered slide when ground was found, or no ground at all");
        }
        // Reports the same downward acceleration that slideFixedUpdate applies to NetPhysics.
        netPhysics.SetConstantAccel(Vector3.down * fallGrav);
    }

    void slideFixedUpdate()
    {
        myRB.AddForce(Vector3.down * fallGrav, ForceMode.Acceleration);

        // Steers horizontally with ground accelerations while gravity pulls the body down the
        // slope.
        addMovementForces(Vector3.right, lowSpeed, maxSpeed, groundInitialAcc, groundSustainAcc, groundDragAcc);
    }

    void slideUpdate()
    {
        // Slide ends on walkable ground or when no surface is found at all.
        if (physUpdated)
        {
            basicCollisions();
            CheckGround();
            if (onGround)
            {
                platformFSM.changeState(platformStates.ground);
            }
            else if (!onSlope)
            {
                platformFSM.changeState(platformStates.firstfall);
            }
        }
    }

    void slideExit()
    {
    }

    void jumpEnter()
    {
        resetAnimationValues();
        myAnim.SetInteger("JumpSequence", 1);
        // Vertical velocity change of initialJumpSpeed, scaled by each slowdown that has at least
        // one attachment. For example, 10 with one gummer and one spore at .6 each gives 3.6.
        rigidbody.AddForce(Vector3.up * initialJumpSpeed *
                        Mathf.Pow(gummersSlowdown, (numGummers <= 0 ? 0 : 1)) *
                        Mathf.Pow(sporeSlowdown, (numSpores <= 0 ? 0 : 1)), ForceMode.VelocityChange);
        netPhysics.SetConstantAccel(Vector3.down * raiseGrav);
    }

    void jumpFixedUpdate()
    {
        myRB.AddForce(Vector3.down * raiseGrav, ForceMode.Acceleration);
        addMovementForces(Vector3.right, lowSpeed, maxSpeed, airInitialAcc, airSustainAcc, airDragAcc);
    }

    void jumpUpdate()
    {
        if (physUpdated)
        {
            basicCollisions();
            // The rising phase ends once vertical velocity is no longer positive; ground is not
            // checked while rising.
            if (myRB.velocity.y <= 0)
            {
                platformFSM.changeState(platformStates.secondfall);
            }
        }
    }

    void jumpExit()
    {
    }

    void doublejumpEnter()
    {
        resetAnimationValues();
        myAnim.SetInteger("JumpSequence", 4);
        // Targets doublejumpSpeed when falling. When rising, it targets sqrt(vy² + dj²): vy = 3
        // and dj = 4 give 5, so only 2 is added. The change is then scaled by the slowdowns, like
        // the first jump.
        float targetVel;
        Vector3 trueVelocity = curForcedVelocity;
        if (trueVelocity.y < 0)
        {
            targetVel = doublejumpSpeed;
        }
        else {
            targetVel = Mathf.Sqrt(trueVelocity.y * trueVelocity.y + doublejumpSpeed * doublejumpSpeed);
        }
        myRB.AddForce(Vector3.up * (targetVel - trueVelocity.y) *
                        Mathf.Pow(gummersSlowdown, (numGummers <= 0 ? 0 : 1)) *
                        Mathf.Pow(sporeSlowdown, (numSpores <= 0 ? 0 : 1)), ForceMode.VelocityChange);

        netPhysics.SetConstantAccel(Vector3.down * raiseGrav);
    }

    void doublejumpFixedUpdate()
    {
        myRB.AddForce(Vector3.down * raiseGrav, ForceMode.Acceleration);
        addMovementForces(Vector3.right, lowSpeed, maxSpeed, airInitialAcc, airSustainAcc, airDragAcc);
    }

    void doublejumpUpdate()
    {
        if (physUpdated)
        {
            basicCollisions();
            if (myRB.velocity.y <= 0)
            {
                platformFSM.changeState(platformStates.secondfall);
            }
        }
    }

    void doublejumpExit()
    {
    }

    /// <summary>
    /// Freezes all motion and disables the collider, so nothing triggers while inside; the model is
    /// turned to (0,180,0).
    /// </summary>
    void altarEnter()
    {
        inAltar = true;
        resetAnimationValues();
        myAnim.SetInteger("AltarSequence", 1);
        rigidbody.constraints = RigidbodyConstraints.FreezeAll;
        netPhysics.SetConstantAccel(Vector3.zero);
        visibleAspect.transform.localEulerAngles = new Vector3(0f, 180f, 0f);
        collider.enabled = false;
    }
    /// <summary>
    /// Restores only the Z freeze that normal movement uses and plays the draw-out clip.
    /// </summary>
    void altarExit()
    {
        inAltar = false;
        rigidbody.constraints = RigidbodyConstraints.FreezePositionZ;
        player.PlayOneShot(drawOut);
        collider.enabled = true;
    }

    /// <summary>
    /// Reached by leaving ground without jumping. A jump press here becomes a double jump, unlike
    /// secondfall, where it starts a hover.
    /// </summary>
    void firstfallEnter()
    {
        resetAnimationValues();
        myAnim.SetInteger("JumpSequence", 2);
        netPhysics.SetConstantAccel(Vector3.down * fallGrav);
    }

    void firstfallFixedUpdate()
    {
        myRB.AddForce(Vector3.down * fallGrav, ForceMode.Acceleration);
        addMovementForces(Vector3.right, lowSpeed, maxSpeed, airInitialAcc, airSustainAcc, airDragAcc);
    }

    void firstfallUpdate()
    {
        if (physUpdated)
        {
            basicCollisions();
            CheckGround();
            if (onGround)
            {
                platformFSM.changeState(platformStates.ground);
            }
            else if (onSlope)
            {
                platformFSM.changeState(platformStates.slide);
            }
        }
        if (jumpActive)
        {
            platformFSM.changeState(platformStates.doublejump);
        }
    }

    void firstfallExit()
    {
    }

    void secondfallEnter()
    {
        resetAnimationValues();
        myAnim.SetInteger("JumpSequence", 2);
        netPhysics.SetConstantAccel(Vector3.down * fallGrav);
    }

    void secondfallFixedUpdate()
    {
        myRB.AddForce(Vector3.down * fallGrav, ForceMode.Acceleration);
        addMovementForces(Vector3.right, lowSpeed, maxSpeed, airInitialAcc, airSustainAcc, airDragAcc);

        // Hover adds drag of 12 × velocity per second squared, so (2,-5) gets (-24,60). It counts
        // down in fixed steps, about ten steps for 0.2 s at a 0.02 step.
        if (floatTime > 0)
        {
            resetAnimationValues();
            myAnim.SetInteger("JumpSequence", 5);
            myRB.AddForce(-myRB.velocity * 12, ForceMode.Acceleration);
            floatTime -= Time.fixedDeltaTime;
        }
        else {
            resetAnimationValues();
            myAnim.SetInteger("JumpSequence", 2);
        }
    }

    void secondfallUpdate()
    {
        if (physUpdated)
        {
            basicCollisions();
            CheckGround();
            if (onGround)
            {
                platformFSM.changeState(platformStates.ground);
            }
            else if (onSlope)
            {
                platformFSM.changeState(platformStates.slide);
            }
        }
        if (jumpActive)
        {
            // Each press restarts the hover at 0.2 s rather than adding to what is left.
            floatTime = 0.2f;
        }
    }

    void secondfallExit()
    {
    }

    void stunEnter()
    {
        // Starting at 0 begins the stun timer and marks the player as stunned elsewhere.
        curStunTime = 0;
        Object tempExplosion = Instantiate(deathBang, transform.position, Quaternion.identity);
        Destroy(tempExplosion, 1f);
        resetAnimationValues();
        myAnim.SetInteger("DeathSequence", 1);
        netPhysics.SetConstantAccel(Vector3.down * fallGrav);
        myRB.constraints = RigidbodyConstraints.None;
        // Launches away from the facing and out of the play plane. Moving right gives (-1,1,-1) ×
        // 8.2 = (-8.2,8.2,-8.2) with a spin of 450 about forward. The disabled collider lets the
        // body fall through platforms.
        Vector3 deathVelocity = Vector3.back + Vector3.up;
        Vector3 deathSpin;
        if (movingRight)
        {
            deathVelocity += Vector3.left;
            deathSpin = Vector3.forward * 450f;
        }
        else {
            deathVelocity += Vector3.right;
            deathSpin = Vector3.forward * -450f;
        }
        deathVelocity *= 8.2f;
        myRB.velocity = deathVelocity;
        myRB.AddTorque(deathSpin, ForceMode.VelocityChange);
        collider.enabled = false;
    }
    void stunUpdate()
    {
        // After stunTime (1.5 s) the state returns to secondfall, and the exit handler respawns
        // the player.
        curStunTime += Time.deltaTime;
        if (curStunTime > stunTime) {
            platformFSM.changeState(platformStates.secondfall);
        }
    }
    void stunFixedUpdate()
    {
        myRB.AddForce(Vector3.down * fallGrav, ForceMode.Acceleration);
    }
    /// <summary>
    /// Undoes the stun's unfreeze, spin and collider change, then teleports to the spawn point
    /// given by RespawnController.
    /// </summary>
    void stunExit()
    {
        curStunTime = -1f;
        collider.enabled = true;
        myRB.constraints = RigidbodyConstraints.FreezePositionZ;
        myRB.angularVelocity = Vector3.zero;
        myRB.rotation = Quaternion.identity;
        TeleportTo(respawn.GetSpawnPoint().transform.position);
    }
    #endregion

    #region helper functions
    /// <summary>
    /// Zeroes every sequence parameter, so only the one set right after is active.
    /// </summary>
    void resetAnimationValues()
    {
        myAnim.SetInteger("JumpSequence", 0);
        myAnim.SetInteger("IdleSequence", 0);
        myAnim.SetInteger("EggSequence", 0);
        myAnim.SetInteger("BasicSequence", 0);
        myAnim.SetInteger("DeathSequence", 0);
        myAnim.SetInteger("AltarSequence", 0);
    }

    /// <summary>
    /// Owner only. Velocity is projected onto the move direction. The minSpeed and maxSpeed
    /// parameters shadow the fields, so only local copies are scaled. Slowdown lowers speeds and
    /// accelerations but divides drag, making it stronger: with factor .6, a drag of 5 becomes
    /// about 8.33.
    /// </summary>
    void addMovementForces(Vector3 right, float minSpeed, float maxSpeed, float initialAcc, float sustainAcc, float dragAcc)
    {
        if (!myPV.isMine)
            return;

        right = right.normalized2D();

        Vector3 curSpeed = Vector3.Project(myRB.velocity, right);

        float slowdownFactor = Mathf.Pow(gummersSlowdown, (numGummers <= 0 ? 0 : 1)) *
                                Mathf.Pow(sporeSlowdown, (numSpores <= 0 ? 0 : 1));
        minSpeed *= slowdownFactor;
        maxSpeed *= slowdownFactor;
        initialAcc *= slowdownFactor;
        sustainAcc *= slowdownFactor;
        dragAcc /= slowdownFactor;
        
        if (touchInput.leftButton == TouchReceiver.ButtonPhase.down || touchInput.leftButton == TouchReceiver.ButtonPhase.hold ||
            touchInput.rightButton == TouchReceiver.ButtonPhase.down || touchInput.rightButton == TouchReceiver.ButtonPhase.hold)
        {
            Vector3 moveDir = right;
            // If both buttons are held, left wins, because the direction flips whenever left is
            // down or held.
            if (touchInput.leftButton == TouchReceiver.ButtonPhase.down || touchInput.leftButton == TouchReceiver.ButtonPhase.hold)
            {
                moveDir *= -1;
            }
            // Moving against the input, for example (-3,0) while pressing right, pushes at a fixed
            // minSpeed × initialAcc. Below minSpeed, it steers toward maxSpeed with the initial
            // gain; otherwise it uses the sustain gain.
            if (Vector3.Angle(curSpeed, moveDir) > 90f)
            {
                rigidbody.AddForce(moveDir * minSpeed * initialAcc, ForceMode.Acceleration);
            }
            else if (curSpeed.sqrMagnitude < minSpeed * minSpeed)
            {
                rigidbody.AddForce((moveDir * maxSpeed - curSpeed) * initialAcc, ForceMode.Acceleration);
            }
            else {
                rigidbody.AddForce((moveDir * maxSpeed - curSpeed) * sustainAcc, ForceMode.Acceleration);
            }
        }
        else {
            // With no button, drag opposes along-direction speed; the default force mode makes its
            // effect depend on mass.
            rigidbody.AddForce(-curSpeed * dragAcc);
        }
    }

    void CheckGround()
    {
        // Sweeps a capsule spanning both feet down by footHeight plus footExtra. Surfaces tilted
        // less than maxGroundAngle from up count as ground, and steeper ones count as slope. With
        // a limit of 45, a 30° surface is ground and a 60° one is slope.
        if (Physics.CapsuleCast(leftFoot.position, rightFoot.position, footRadius, Vector3.down, out groundHit, footHeight + footExtra, finalMask))
        {
            groundHit.distance -= footHeight;
            if (Vector2.Angle(Vector2.up, groundHit.normal.normalized2D()) < maxGroundAngle)
            {
                onGround = true;
                onSlope = false;
            }
            else {
                onGround = false;
                onSlope = true;
            }
        }
        else {
            groundHit = new RaycastHit();
            onGround = false;
            onSlope = false;
        }
    }

    /// <summary>
    /// Runs the sweep over this frame's travel from prevPos. It writes back the corrected position,
    /// applies only the velocity difference from curForcedVelocity, and syncs the transform.
    /// </summary>
    void basicCollisions()
    {
        Vector3 collPos = myRB.position;
        Vector3 collVel = myRB.velocity;
        testMovement(prevPos, ref collPos, ref collVel);
        myRB.position = collPos;
        myRB.AddForce(collVel - curForcedVelocity, ForceMode.VelocityChange);
        curForcedVelocity = collVel;
        transform.position = myRB.position;
    }

    //velocity is in m/s
    void testMovement(Vector3 start, ref Vector3 end, ref Vector3 velocity)
    {
        // Sweeps the capsule between the top and bottom poles. At or below minCollisionSpeed of
        // travel in the frame, end and velocity are left unchanged.
        Vector3 curMovement = end - start;
        float distance = curMovement.magnitude;
        Vector3 curCollDir = curMovement.normalized2D();

        Vector3 collPos = start;
        Vector3 poleOff = topPole.position - myTrans.position;
        Vector3 poleOff2 = bottomPole.position - myTrans.position;

        Vector3 curPoint = start + poleOff;
        Vector3 curPoint2 = start + poleOff2;

        //only do wide collision detection if the speed is high enough for the grid to not work
        if (distance > minCollisionSpeed)
        {
            //cycle all objects which you would hit, and reverse if you hit planes
            RaycastHit[] hitObjects = Physics.CapsuleCastAll(curPoint2 - curCollDir * poleOffset, curPoint - curCollDir * poleOffset, poleRadius, curCollDir, distance + poleOffset, finalMask);

            if (hitObjects.Length == 0)
            {
                //if nothing input, then do nothing
                //physics doesn't need to change
                return;
            }

            //we are leaving a collider, push out if we are inside a collider and we are going in the direction of the normal
            Collider[] innerObj1 = Physics.OverlapSphere(curPoint - curCollDir * poleOffset, poleRadius);
            Collider[] innerObj2 = Physics.OverlapSphere(curPoint2 - curCollDir * poleOffset, poleRadius);
            // Combines what both pole spheres already overlap, so ReduceToValid can tell which
            // colliders the capsule starts inside.
            Collider[] innerObjs = new Collider[innerObj1.Length + innerObj2.Length];
            for (int i = 0; i < innerObj1.Length; ++i)
            {
                innerObjs[i] = innerObj1[i];
            }
            for (int i = 0; i < innerObj2.Length; ++i)
            {
                innerObjs[i + innerObj1.Length] = innerObj2[i];
            }

            // The hit list is replaced with what ReduceToValid keeps, given the one-way layers and
            // the overlapping colliders.
            hitObjects = hitObjects.ReduceToValid(onewayLayer, innerObjs);
            
            hitObjects.OrderByDistance();

            //reflect/translate movement for each plane along movement
            foreach (RaycastHit hitObj in hitObjects)
            {
                Vector2 hitNormal = hitObj.normal;
                hitNormal.Normalize();

                Vector2 localHit;
                // Floor-like normals, within 90° of up, are measured from the bottom pole. Others,
                // including an exactly sideways wall at 90, are measured from the top pole.
                if (Vector2.Angle(Vector2.up, hitNormal) < 90f)
                {
                    localHit = collPos + poleOff2;
                }
                else {
                    localHit = collPos + poleOff;
                }
                Vector2 rayStart;
                float dist;
                if (UtilityFunctions.RayToLineIntersection(localHit, curCollDir, hitObj.point, hitNormal.rotateRight(), out rayStart, out dist) && dist > 0f)
                {
                    // Subtracts poleRadius along the motion so the capsule's edge, not its centre,
                    // stops at the surface. Head-on (180°) removes the radius; at 135° it removes
                    // about 1.41 × the radius.
                    float gamma = Vector2.Angle(curCollDir, hitNormal) - 90f;
                    float beta = Mathf.Sin(Mathf.Deg2Rad * gamma);
                    if (beta == 0)
                    {
                        dist -= poleRadius;
                    }
                    else {
                        dist -= poleRadius / beta;
                    }
                    // Only surfaces reached within this frame's travel act. For example, with 1.0
                    // travel and contact at 0.4, the remaining 0.6 is kept and then projected onto
                    // the surface. The velocity component into the normal is removed.
                    if (dist < distance)
                    {
                        collPos += curCollDir * dist;
                        curMovement *= (distance - dist) / distance;
                        curMovement = Vector3.Project(curMovement, hitNormal.rotateRight());
                        distance = curMovement.magnitude;
                        curCollDir = curMovement.normalized;

                        velocity = velocity - Vector3.Project(velocity, hitNormal);
                    }
                }
            }

            // Applies whatever travel is left after all slides.
            collPos += curCollDir * distance;

            Vector3 newMove = collPos - start;
            // A second sweep along the total corrected displacement catches anything the slides
            // moved into.
            hitObjects = Physics.CapsuleCastAll(curPoint2 - newMove.normalized * poleOffset, curPoint - newMove.normalized * poleOffset, poleRadius - poleOffset, newMove, newMove.magnitude + poleOffset, finalMask);
            
            innerObj1 = Physics.OverlapSphere(curPoint - newMove.normalized * poleOffset, poleRadius);
            innerObj2 = Physics.OverlapSphere(curPoint2 - newMove.normalized * poleOffset, poleRadius);
            innerObjs = new Collider[innerObj1.Length + innerObj2.Length];
            for (int i = 0; i < innerObj1.Length; ++i)
            {
                innerObjs[i] = innerObj1[i];
            }
            for (int i = 0; i < innerObj2.Length; ++i)
            {
                innerObjs[i + innerObj1.Length] = innerObj2[i];
            }
            hitObjects = hitObjects.ReduceToValid(onewayLayer, innerObjs);

            hitObjects.OrderByDistance();

            bool found = false;
            // Takes only the first listed hit: end stops poleOffset short of it along the
            // movement, and the velocity into that surface is removed.
            foreach (RaycastHit indivHit in hitObjects)
            {
                Vector2 hitNormal = indivHit.normal.normalized2D();

                end = start + newMove.normalized * (indivHit.distance - poleOffset);
                velocity = velocity - Vector3.Project(velocity, hitNormal);
                found = true;
                break;
            }

            // With no hit on the second sweep, the slid position stands.
            if (!found)
            {
                end = collPos;
            }
        }
    }
    #endregion
}
