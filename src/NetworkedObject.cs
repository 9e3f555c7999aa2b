using UnityEngine;

public class NetworkedObject : Photon.MonoBehaviour
{
	// A reference to the spirit's visual,
	// we only want to apply smooth interpolation on this
	// since the transform takes in a less smooth
	public Transform visibleAspect;

	private Transform myTrans;
	private Rigidbody myRB;
	private PhotonView myPV;
	
	// The position and velocity that the incoming
	// photon stream updates
	private Vector3 iPos;
	private Vector3 iVel;
	public float maxDT = 0.1f;

	private Vector3 constantAccel = Vector3.zero;
	
	/// <summary>
	/// The reading branch must take values in the same order and types the writing branch sends
	/// them: position, velocity, then a double timestamp.
	/// </summary>
	private void OnPhotonSerializeView( PhotonStream stream, PhotonMessageInfo info )
	{
		if( stream.isWriting )
		{
			stream.SendNext( myRB.position );
			stream.SendNext( myRB.velocity );
			stream.SendNext( PhotonNetwork.time );
		}
		else
		{
			iPos = (Vector3)stream.ReceiveNext();
			iVel = (Vector3)stream.ReceiveNext();
			
			double sentTime = (double)stream.ReceiveNext();
			// dt is how many seconds old this update is, by the shared network clock.
			float dt = (float)(PhotonNetwork.time - sentTime);
			
			
			Debug.Log(string.Format("pos:{0}\nvel:{1}\ntime:{2}\ndt:{3}",iPos,iVel,sentTime,dt));
			
			// Forward the transform for a little while
			// using our predictMovement function
			// until we are caught up with the server.
			while (dt > maxDT) {
					dt -= maxDT;
					predictMovement (maxDT);
			}

			// The loop extrapolates in steps of at most maxDT. For example, dt 0.25 with maxDT 0.1
			// runs two 0.1 steps in the loop, then the 0.05 remainder here.
			predictMovement( dt );
			
			myRB.position = iPos;
			myRB.velocity = iVel;		
		}		
	}

	// Does the "guessing" of where the character
	// is this frame given their network received position
	// velocity, and the constant accel of gravity.
	// Gets called repeatedly until the simulation is
	// caught up to the server simulation time
	private void predictMovement(float dt)
	{
		// constantAccel is private and only set at its declaration, so it stays zero and this
		// reduces to straight-line extrapolation.
		Vector3 nPos = iPos + (iVel * dt) + (0.5f * constantAccel * dt * dt);

		iPos = nPos;

		iVel += (constantAccel * dt);
	}

	// Use this for initialization
	void Awake ()
	{
		myTrans = transform;
		myRB = rigidbody;
		myPV = photonView;
	}
	
	void Start ()
	{
		
	}
	
	void FixedUpdate()
	{
		if( myPV.isMine )
		{
			int xMovement = ((Input.GetKey(KeyCode.RightArrow)) ? 1 : 0) - ((Input.GetKey(KeyCode.LeftArrow)) ? 1 : 0);
			myRB.AddForce( Vector3.right*xMovement, ForceMode.Acceleration );
		}
	}
	
	void Update ()
	{
		if(!myPV.isMine)
		{
			// Only remote copies are smoothed. The factor is a per-frame fraction, about 0.13 at
			// 60 fps, so the visual trails the body.
			visibleAspect.position = Vector3.Lerp( visibleAspect.position, myRB.position, Time.deltaTime * 7.8f);
		}
		else
		{
			int up = (Input.GetKeyDown( KeyCode.UpArrow ) ? 1 : 0) - (Input.GetKeyDown( KeyCode.DownArrow ) ? 1 : 0);
			myRB.AddForce( Vector3.up*up*3f, ForceMode.VelocityChange );
			visibleAspect.position = myRB.position;
		}
	}
}
