using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class NetPhysics : Photon.MonoBehaviour {

   /// <summary>
   /// Make this transform match the position of our rigidbody if we are not the owner
   /// </summary>
   public Transform visibleAspect;

   /// <summary>
   /// This delegate's signature is one that takes in a start position and the direction
   /// of motion and returns a new end position and a new velocity. This is our testMovement
   /// function. This will commonly be the basic move function that is run according to FixedUpdate
   /// or Update.
   /// </summary>
   public delegate void testMovementDelegate(Vector3 startPos, ref Vector3 endPos, ref Vector3 velocity);

   private testMovementDelegate testMovement;

   /// <summary>
   /// A reference to our rigidbody
   /// </summary>
   private Rigidbody myRB;

   /// <summary>
   /// The maximum amount of time that will pass in between
   /// resyncing a drifted position
   /// </summary>
   private float maxDT = 0.2f;

   /// <summary>
   /// This variable is the spawn velocity from the last update
   /// </summary>
   private Vector3 constantAccel = Vector3.zero;

   /// <summary>
   /// When catching up with Photon network data, ignore all packets
   /// that were sent before this time
   /// </summary>
   private double waitForCatchUp = -81203980;

   /// <summary>
   /// All objects that use this script must call this function
   /// to provide us with the motion that our object will be executing
   /// </summary>
   /// <param name="tm">Tm.</param>
   public void SetTestMovement(testMovementDelegate tm)
   {
      testMovement = tm;
   }

   /// <summary>
   /// Constants the accel.
   /// </summary>
   public void SetConstantAccel(Vector3 newAccel)
   {
      constantAccel = newAccel;
   }

   /// <summary>
   /// Dirty way to reset our net physics, I don't want to mess with the observers
   /// </summary>
   /// <param name="time">Time.</param>
   public void SetCatchUp(double time)
   {
      // Ignore transmission in transit for 200 milliseconds
      waitForCatchUp = time + 200 / 1000.0;
   }

   // Don't call this on something that we don't own
   public void SmoothVisibleMovement()
   {
      // Detect the position difference, not needed really
      Vector3 ourPos_znoffsetVisible = myRB.position - visibleAspect.position;

      // lerping speed = v >= |d - v| 
      // See LINK(2) - this is the result of solving the tan(some angle) = position equation
      // between the function f(x) = (1-x)% which is our decrease factor, and f(x) = d/t
      // at t = 1, to keep movement always relative to the amount we need to travel, mainly because
      // small movements at the start are unacceptable.
      visibleAspect.position = Vector3.Lerp(visibleAspect.position, myRB.position, Time.deltaTime * 7.8f);
   }
	
   void Awake()
   {
      myRB = rigidbody;
      if (!photonView.isMine)
      {
         // This is so we can still see the real lines when these are unparented
         Vector3 originalPos = visibleAspect.position;
         // Detaching keeps the visible object from snapping with the corrected rigidbody, letting
         // SmoothVisibleMovement interpolate it.
         visibleAspect.parent = transform.parent;
         visibleAspect.position = originalPos;
      }
   }

	public void SerializePhysicsData(PhotonStream stream, PhotonMessageInfo info)
   {
      // Standard RPC structure
      if (stream.isWriting)
      {
         // We will take the time stamp AFTER this FixedUpdate(), so there will be time
         stream.SendNext(myRB.position);
         stream.SendNext(myRB.velocity);
         stream.SendNext(PhotonNetwork.time);
      } else
      {
         Vector3 recvPos = (Vector3)stream.ReceiveNext();
         Vector3 recvVel = (Vector3)stream.ReceiveNext();
         double recvTimestamp = (double)stream.ReceiveNext();

         if (recvTimestamp > waitForCatchUp)
         {
            // Manually update the NetPhysics values to synchronize with we have received
            PredictMovement(recvTimestamp, ref recvPos, ref recvVel); // Both byref
            myRB.position = recvPos;

            // We should always try to relatively alter the magnitude of our velocity rather
            // than hard-set it logically
            Vector3 changeInVelocity = recvVel - myRB.velocity;
            // VelocityChange applies the difference directly, ignoring mass, so the resulting
            // velocity equals recvVel.
            myRB.AddForce(changeInVelocity, ForceMode.VelocityChange);
         }
      }
   }

   // Precondition: this PhotonStream has received data
   public void PredictMovement(double timestamp, ref Vector3 pos, ref Vector3 vel)
   {
      // Calculate the distance needed to travel, given that constantAccel is the last set
      // acceleration and pos/vel are set at the last calc
      float tdelta = (float)(PhotonNetwork.time - timestamp);

      // Packets stamped at or after the local clock are applied as received.
      if (tdelta > 0)
      {
         // e.g. a 0.5 s delta runs steps of 0.2, 0.2, then about 0.1.
         while (tdelta > maxDT)
         {
            tdelta -= maxDT;
            predictMovementHelper(maxDT, ref pos, ref vel);
         }

         predictMovementHelper(tdelta, ref pos, ref vel);
      }
	}

   private void predictMovementHelper(float dt, ref Vector3 pos, ref Vector3 vel)
   {
      // We need motion from physics - we assume that the last set movement is the last thing that will
      // take place - we don't need a delta, simply a timespan
      Vector3 potentialEndPos =
         pos +
         vel * dt +
         0.5f * constantAccel * dt * dt; // by standard s = ut + 1/2 at^2;
		
      // This needs to be similar to the original calls to Move/SlowMove
      // Notice that this will also test boundary conditions
	 testMovement(pos, ref potentialEndPos, ref vel);

      pos = potentialEndPos;
      vel = vel + constantAccel * dt;
   }
}

// LINK(2)
/*
 * float f = 57.2957795131f * Mathf.Atan(Time.deltaTime);
 * and the decrease function is 
 * 
 *      <-
 *      |
 *      |
 *      |
 *      ---->
 *      
 * which starts at f(x) = 100% and decreases to 0% at x = 1
 * 
 * Also, note that this is the discrete Euler Forward ODE solution
 * see http://en.wikipedia.org/wiki/Euler_method for more information
*/
