using UnityEngine;

[RequireComponent(typeof(Rigidbody))]

public class DartPhysics : MonoBehaviour 
{
    //----------- Public Variables -----------
    public float radius;

    //-----------Private variables-------------

    //layermask to determine what the dart collides with
    LayerMask layermask;

    // Whether it collided with players or enemies.
    bool hitsPlayers;
    bool hitsEnemies;

    // Reference to our transform, so we don't have to do the expensive get transform call every frame
    Transform myTrans;
    Rigidbody myRB;

    // Makes sure we do our collision detection after the physics engine has run
    bool physUpdated; 
    Vector3 prevPos;


    //----------- Initialization -----------
    void Awake()
    {
        myTrans = transform;
        myRB = rigidbody;
        prevPos = myTrans.position;

        // Linecolliders, platforms, and players
        layermask = (1 << LayerMask.NameToLayer("Static Platform")) |
            (1 << LayerMask.NameToLayer("Line Collider")) |
            (1 << LayerMask.NameToLayer("One-Way")) |
            (1 << LayerMask.NameToLayer("Egg Through")) |
            (1 << LayerMask.NameToLayer("Player 1 Line")) |
            (1 << LayerMask.NameToLayer("Player 2 Line"));
        
    }

    void Start()
    {
        
		
	}
	
	//----------- Physics Update -----------
    void FixedUpdate()
    {
        physUpdated = true;
    }

    //----------- Movement Update -----------
	void Update () 
    {
        // Checks run only in frames that follow a physics step; otherwise start and end would be
        // equal and nothing would be cast.
        if (physUpdated)
        {
            CheckMovement(prevPos, myRB.position);
        }
	}

    /// <summary>
    /// Resetting here, after Update has used the segment, makes the next check span exactly one
    /// physics step.
    /// </summary>
    private void LateUpdate()
    {
        if (physUpdated)
        {
            physUpdated = false;
            prevPos = myRB.position;
        }
    }

    //----------- Collision/Movement Code -----------
    void CheckMovement(Vector3 start, Vector3 end)
    {
        Vector3 move = end - start; // How much the dart has moved along each axis since the last physics update
        float move_mag = move.magnitude; // How far the dart has moved, in total

        // Flattened to the XY plane so depth drift never steers the cast off the play plane.
        move = move.normalized2D();

        RaycastHit hit;

        // The cast starts at the previous position and spans only this step's distance, so a fast
        // dart cannot tunnel through a thin platform between frames.
        if (Physics.SphereCast(start, radius, move, out hit, move_mag, layermask))
        {
            //if sphere hit something
            Vector3 new_pos = start + (move * hit.distance);
            // Snapping both rigidbody and transform to the contact point keeps the dart from being
            // drawn past the surface in the frame it is destroyed.
            myRB.position = new_pos;

            myTrans.position = new_pos;

            DestroyDart();
        }
    }

    private void DestroyDart()
    {
        Destroy(gameObject);
    }
}
