/*
 * Turns the gestures and two button phases that TouchReceiver reports each frame into player
 * actions: altar entry and exit, tossing, line drawing, jumping and left or right movement. Each
 * gesture slot is classified while its type is still unknown, and that type then picks which
 * continue and end steps run on later frames. A one-finger drag drives movement by setting
 * leftButton and rightButton itself, and isMoving stops the reported button phases from
 * overwriting them. The player, draw and throw receivers arrive through the register methods.
 */
using UnityEngine;

public class TouchManager : MonoBehaviour
{

	/// <summary>
	/// Per-slot classification. A slot stays unknown until ReceiveGesture gives it a type, and it
	/// returns to unknown when its gesture ends.
	/// </summary>
	private enum GestureType
	{
		unknown,
		jump,
		draw,
		toss,
		waypoint,
		twoFingerJump,
		twoFingerMove,
		alterTap,
		unused
	}

	private TouchReceiver touchReceiver;
	/// <summary>
	/// Public movement state. It is set from TouchReceiver's phases or, during a drag, by
	/// continueTwoFingerMove, and endTwoFingerMove resets it to up.
	/// </summary>
	public TouchReceiver.ButtonPhase leftButton=TouchReceiver.ButtonPhase.up;
	public TouchReceiver.ButtonPhase rightButton=TouchReceiver.ButtonPhase.up;

	/// <summary>
	/// SwitchToThrow sets this and SwitchToDraw clears it. While it is set, a one-finger gesture
	/// that starts within playerRadius of the player becomes a toss.
	/// </summary>
	private bool isThrow;
	/// <summary>
	/// Limits UpdateOnce to one run per frame; LateUpdate clears it.
	/// </summary>
	private bool updated;

	/// <summary>
	/// Seconds an unclassified gesture may wait for more fingers before it is reported handled,
	/// which makes TouchReceiver lock it.
	/// </summary>
	private float maxTouchCollectionTime=.2f;
	private float maxTouchMovement=Screen.width*.05f;
	/// <summary>
	/// Screen distances taken as fractions of the screen width when the component is created. On a
	/// 1000-pixel-wide screen, playerRadius is 50, deadZoneRadius 100 and sidebarWidth 100.
	/// </summary>
	private float playerRadius=Screen.width*.05f;
	private float deadZoneRadius=Screen.width*.1f;
	private float sidebarWidth=Screen.width*.1f;

	/// <summary>
	/// Indexed by Gesture.id, which TouchReceiver keeps within its three slots.
	/// </summary>
	private GestureType[] activeGestures=new GestureType[3];

	private PlatformPhysics playerReceiver;
	private IDrawReceiver drawReceiver;
	private PlayerHands throwReceiver;
	/// <summary>
	/// Screen x thresholds for a drag: past leftBound the left button is held, past rightBound the
	/// right one. They start as the dead zone around the player and then trail the finger.
	/// </summary>
	private float rightBound;
	private float leftBound;

	/// <summary>
	/// True from the start to the end of a one-finger drag. It blocks ReceiveButton and turns any
	/// further one-finger gesture into a jump.
	/// </summary>
	private bool isMoving;

	private bool drawMode;//if this is true, one finger draws instead of moves

	private void Start ()
	{
		leftButton=TouchReceiver.ButtonPhase.up;
		rightButton=TouchReceiver.ButtonPhase.up;
		touchReceiver=GameObject.Find ("GUIHolder").GetComponent<TouchReceiver> ();
	}

	/// <summary>
	/// Any caller may start the input pass; repeat calls in the same frame return at once, so
	/// TouchReceiver is polled once per frame.
	/// </summary>
	public void UpdateOnce ()
	{
		if (updated)
			return;
		updated = true;
		touchReceiver.UpdateOnce ();
	}

	private void LateUpdate ()
	{
		updated=false;
	}

	/// <summary>
	/// TouchReceiver calls this for both buttons before it reports gestures, so during a drag the
	/// values written by continueTwoFingerMove are the ones that stand.
	/// </summary>
	public void ReceiveButton (int buttonIndex, TouchReceiver.ButtonPhase bp)
	{
		// The arrow keys set the buttons except while a drag is moving the player.
		if (!isMoving) {
			if (buttonIndex == 0)
				leftButton = bp;
			else
				rightButton = bp;
		}
	}

	/// <summary>
	/// Returns true once the gesture has a type or has waited past maxTouchCollectionTime.
	/// TouchReceiver then locks the gesture, so no more fingers join it.
	/// </summary>
	public bool ReceiveGesture (TouchReceiver.Gesture gest)
	{
		bool isHandled = false;

		// The began phase comes only with a slot's first report, so a reused slot starts
		// unclassified.
		if (gest.curPhase == TouchReceiver.GesturePhase.began)
			activeGestures [gest.id] = GestureType.unknown;

		if (activeGestures [gest.id] == GestureType.unknown) {
			// A one-finger gesture is classified on its first report. Checks run in order: altar
			// tap, toss, draw, jump while already dragging, and otherwise a new drag.
			if (gest.numTouches == 1) {
				bool isJump = false;
				bool entering;
				// A true result marks an altar tap, and entering picks enterAltar or exitAltar.
				if (playerReceiver && playerReceiver.EnterExitAlter(getWorldPoint (gest.curPositions [0]),out entering)) {
					isJump = true;
					if(entering)
						enterAltar();
					else
						exitAltar();
				}

				if (isJump) {
					isHandled = true;
					// alterTap has no continue or end step, so the rest of that touch does
					// nothing.
					activeGestures [gest.id] = GestureType.alterTap;
				} else if (isThrow && Vector2.Distance (gest.startPositions [0], Camera.main.WorldToScreenPoint (playerReceiver.transform.position)) < playerRadius) {
					// While the egg is held, a gesture starting on the player is a toss.
					isHandled = true;
					activeGestures [gest.id] = GestureType.toss;
					startToss (gest);
				} else if (drawMode || !playerReceiver) {
					// In an altar, or as the commander (no avatar of its own), one finger draws.
					isHandled = true;
					activeGestures [gest.id] = GestureType.draw;
					startDraw (gest);
				} else if (isMoving) {
					isHandled = true;
					activeGestures [gest.id] = GestureType.twoFingerJump;
					startTwoFingerJump (gest);
				} else {
					isHandled = true;
					activeGestures [gest.id] = GestureType.twoFingerMove;
					startTwoFingerMove (gest);
				}
			} else if (gest.numTouches == 2 && !drawMode) {
				isHandled = true;
				activeGestures [gest.id] = GestureType.twoFingerJump;
				startTwoFingerJump (gest);
			} 
			// After 0.2 s an unclassified gesture is reported handled anyway. It is then locked
			// with no type and does nothing until it ends.
			if (!isHandled && Time.time - gest.startTime > maxTouchCollectionTime) {
				isHandled = true;
			}

		}

		// This also runs on the frame a gesture is classified, so a drag or a line gets its first
		// update at once.
		switch (activeGestures [gest.id]) {
		case GestureType.toss:
			continueToss (gest);
			break;
		
		case GestureType.draw:
			continueDraw (gest);
			break;
		
		case GestureType.twoFingerJump:
			continueTwoFingerJump (gest);
			break;
		
		case GestureType.twoFingerMove:
			continueTwoFingerMove (gest);
			break;
		}

		// End steps run after the same frame's continue step, and both see the final positions.
		if (gest.curPhase == TouchReceiver.GesturePhase.ended) {
			switch (activeGestures [gest.id]) {
			case GestureType.draw:
				endDraw (gest);
				break;
		
			case GestureType.toss:
				endToss (gest);
				break;
		
			case GestureType.jump:
				endJump (gest);
				break;
		
			case GestureType.waypoint:
				endWaypoint (gest);
				break;
			case GestureType.twoFingerJump:
				endTwoFingerJump (gest);
				break;
			case GestureType.twoFingerMove:
				endTwoFingerMove (gest);
				break;
			}
			// Clearing the type keeps it off the slot, which TouchReceiver frees and may reuse.
			activeGestures [gest.id] = GestureType.unknown;
		}

		return isHandled;
	}
	
	public void SwitchToThrow(){
		isThrow=true;
	}
	
	public void SwitchToDraw(){
		isThrow=false;
	}

	public void registerPlayerReceiver (PlatformPhysics pp)
	{
		playerReceiver = pp;
	}

	public void registerDrawReceiver (IDrawReceiver dr)
	{
		drawReceiver = dr;
	}
	
	public void registerThrowReceiver (PlayerHands ph)
	{
		throwReceiver = ph;
	}

	/// <summary>
	/// Setting z to minus the camera's z makes ScreenToWorldPoint place the point that far in front
	/// of the camera. With the camera at z = -10 the depth is 10, the z = 0 plane for an unrotated
	/// camera looking along +z.
	/// </summary>
	private Vector3 getWorldPoint (Vector2 touchPoint)
	{
		
		return Camera.main.ScreenToWorldPoint ((Vector3)touchPoint - Vector3.forward*Camera.main.transform.position.z);
	}

	private void enterAltar(){
		drawMode=true;
	}

	/// <summary>
	/// Leaving the altar also clears any drawn line.
	/// </summary>
	private void exitAltar(){
		drawMode=false;
		if(drawReceiver){
			drawReceiver.ClearLine();
		}
	}

	private void startToss (TouchReceiver.Gesture gest)
	{
		
	}

	/// <summary>
	/// Averages the start and current positions over all fingers and sends the world-space drag
	/// from start to now. With one finger moved from (100,100) to (160,100), the vector is the
	/// world offset of that 60-pixel move. It is sent with false each frame, and endToss sends the
	/// same vector with true.
	/// </summary>
	private void continueToss (TouchReceiver.Gesture gest)
	{
		if (throwReceiver) {
			Vector2 averageStart = Vector2.zero;
			Vector2 averageCur = Vector2.zero;
			for (int i=0; i<gest.numTouches; i++) {
				averageStart += gest.startPositions [i];
				averageCur += gest.curPositions [i];
			}
			averageStart /= gest.numTouches;
			averageCur /= gest.numTouches;
			
			Vector3 direction = getWorldPoint (averageCur) - getWorldPoint (averageStart);
			throwReceiver.ThrowGesture (direction, false);
		}
	}

	private void cancelToss (TouchReceiver.Gesture gest)
	{
	
	}

	private void endToss (TouchReceiver.Gesture gest)
	{
		if (throwReceiver) {
			Vector2 averageStart = Vector2.zero;
			Vector2 averageCur = Vector2.zero;
			for (int i=0; i<gest.numTouches; i++) {
				averageStart += gest.startPositions [i];
				averageCur += gest.curPositions [i];
			}
			averageStart /= gest.numTouches;
			averageCur /= gest.numTouches;
			
			Vector3 direction = getWorldPoint (averageCur) - getWorldPoint (averageStart);
			throwReceiver.ThrowGesture (direction, true);
		}
	}

	/// <summary>
	/// Starts a line at the first touch point; continueDraw extends it each frame after that.
	/// </summary>
	private void startDraw (TouchReceiver.Gesture gest)
	{
		if (drawReceiver) {
			Vector3 wp = getWorldPoint (gest.startPositions [0]);
			
			drawReceiver.Draw (wp, true);
		}
	}

	private void continueDraw (TouchReceiver.Gesture gest)
	{
		if (drawReceiver) {
			Vector3 wp = getWorldPoint (gest.curPositions [0]);
			
			drawReceiver.Draw (wp, false);
		}
	}

	private void cancelDraw (TouchReceiver.Gesture gest)
	{
		drawReceiver.EndDraw ();
	}

	private void endDraw (TouchReceiver.Gesture gest)
	{
		drawReceiver.EndDraw ();
	}

	/// <summary>
	/// A release within 3 world units of the player calls DislodgeEnemy; farther away, the player
	/// jumps instead.
	/// </summary>
	private void endJump (TouchReceiver.Gesture gest)
	{
		if (playerReceiver) {
			Vector3 wp = getWorldPoint (gest.curPositions [0]);

			if (Vector3.Distance (playerReceiver.transform.position, wp) < 3) {
				playerReceiver.DislodgeEnemy ();
			} else {
				playerReceiver.TriggerJump ();
			}
		}
	}

	/// <summary>
	/// Works like endJump without the jump. endTwoFingerMove calls it, so a drag released within 3
	/// units of the player calls DislodgeEnemy.
	/// </summary>
	private void endWaypoint (TouchReceiver.Gesture gest)
	{
		if (playerReceiver) {
			Vector3 wp = getWorldPoint (gest.curPositions [0]);
			
			if (Vector3.Distance (playerReceiver.transform.position, wp) < 3) {
				playerReceiver.DislodgeEnemy ();
			} 
		}
	}

	/// <summary>
	/// Jumps on the frame the gesture is classified.
	/// </summary>
	private void startTwoFingerJump (TouchReceiver.Gesture gest)
	{
		if (playerReceiver) {
			//compute the midpoint
			Vector2 averageStart = Vector2.zero;
		
			for (int i=0; i<gest.numTouches; i++) {
				averageStart += gest.startPositions [i];
			}
			averageStart /= gest.numTouches;

			playerReceiver.TriggerJump ();
		}
	}

	private void continueTwoFingerJump (TouchReceiver.Gesture gest)
	{
		
	}

	private void endTwoFingerJump (TouchReceiver.Gesture gest)
	{
		
	}

	/// <summary>
	/// Builds the dead zone around the player's screen x, clipped to keep sidebarWidth clear at
	/// both edges. On a 1000-pixel screen with the player at x = 500, the bounds are 400 and 600. A
	/// touch starting at x = 300 moves both bounds to 400, so continueTwoFingerMove presses left on
	/// that same frame.
	/// </summary>
	private void startTwoFingerMove (TouchReceiver.Gesture gest)
	{
		Vector2 averageStart = Vector2.zero;
		
		for (int i=0; i<gest.numTouches; i++) {
			averageStart += gest.startPositions [i];
		}
		averageStart /= gest.numTouches;
		isMoving = true;

		if (playerReceiver) {
			float sp = Camera.main.WorldToScreenPoint (playerReceiver.transform.position).x;
			leftBound = Mathf.Max (sp - deadZoneRadius, sidebarWidth);
			rightBound = Mathf.Min (sp + deadZoneRadius, Screen.width - sidebarWidth);
			
			if (averageStart.x < leftBound) {
				leftBound = averageStart.x + deadZoneRadius;
				rightBound = leftBound;
			} else if (averageStart.x > rightBound) {
				rightBound = averageStart.x - deadZoneRadius;
				leftBound = rightBound;
			}

		}
	}

	/// <summary>
	/// While left is held, the bound follows the finger only once it is more than deadZoneRadius
	/// past it. With the bound at 400 and a radius of 100, a finger at 320 leaves it alone, and a
	/// finger at 250 moves it to 350. Crossing to the other side swaps the buttons and puts both
	/// bounds one radius behind the finger, so turning back needs that much movement.
	/// </summary>
	private void continueTwoFingerMove (TouchReceiver.Gesture gest)
	{
		Vector2 averageStart = Vector2.zero;
		Vector2 averageCur = Vector2.zero;
		
		for (int i=0; i<gest.numTouches; i++) {
			averageStart += gest.startPositions [i];
			averageCur += gest.curPositions [i];
		}
		averageStart /= gest.numTouches;
		averageCur /= gest.numTouches;

		if (averageCur.x < leftBound) {
			if (leftButton == TouchReceiver.ButtonPhase.down) {
				if (leftBound - averageCur.x > deadZoneRadius) {
					leftBound = averageCur.x + deadZoneRadius;
					rightBound = leftBound;
				}
			} else {
				leftBound = averageCur.x + deadZoneRadius;
				rightBound = leftBound;
			}
			leftButton = TouchReceiver.ButtonPhase.down;
			rightButton = TouchReceiver.ButtonPhase.up;
		} else if (averageCur.x > rightBound) {
			if (rightButton == TouchReceiver.ButtonPhase.down) {
				if (averageCur.x - rightBound > deadZoneRadius) {
					rightBound = averageCur.x - deadZoneRadius;
					leftBound = rightBound;
				}
			} else {
				rightBound = averageCur.x - deadZoneRadius;
				leftBound = rightBound;
			}
			leftButton = TouchReceiver.ButtonPhase.up;
			rightButton = TouchReceiver.ButtonPhase.down;
		}


	}

	/// <summary>
	/// Releases both buttons and clears isMoving, so ReceiveButton takes over again.
	/// </summary>
	private void endTwoFingerMove (TouchReceiver.Gesture gest)
	{
		Vector2 averageStart = Vector2.zero;
		
		for (int i=0; i<gest.numTouches; i++) {
			averageStart += gest.startPositions [i];
		}
		averageStart /= gest.numTouches;
		isMoving = false;
		leftButton = TouchReceiver.ButtonPhase.up;
		rightButton = TouchReceiver.ButtonPhase.up;
		endWaypoint (gest);
	}
					
}
