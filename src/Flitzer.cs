/*
 * Knocks an enemy away when the RockHit RPC arrives. It disables the child collider, launches the
 * child rigidbody up and toward the camera with spin, stops the walk animation, sets the
 * Animator's Dead flag and destroys the object after 1.5 seconds. Once dead, FixedUpdate adds
 * extra downward acceleration.
 */
using UnityEngine;

public class Flitzer : Photon.MonoBehaviour 
{
    Rigidbody myRB;
    bool dead;

	// Use this for initialization
	void Start () 
    {
        myRB = GetComponentInChildren<Rigidbody>();
	}
	
	// Update is called once per frame
	void FixedUpdate () 
    {
        if (dead)
            myRB.AddForce(Vector3.down * 25f, ForceMode.Acceleration);
	}

    [RPC]
    public void RockHit(double timestamp)
    {
        dead = true;

        Collider boxCol = GetComponentInChildren<Collider>();
        boxCol.enabled = false;

        Vector3 launchVelocity = new Vector3(8.2f, 8.2f, -8.2f);
        Vector3 launchAngular = Vector3.forward * 450f;
        // The integer overload of Random.Range excludes 2, so left and right launches are equally
        // likely.
        if (Random.Range(0, 2) == 0)
        {
            launchVelocity.x *= -1;
            launchAngular.z *= -1;
        }

        myRB.isKinematic = false;
        myRB.velocity = launchVelocity;
        myRB.angularVelocity = launchAngular;

        Animation walkAnim = GetComponentInChildren<Animation>();
        walkAnim.Stop();

        Animator mecanimAnim = GetComponentInChildren<Animator>();
        mecanimAnim.SetBool("Dead", true);

        Destroy(gameObject, 1.5f);
    }
}
