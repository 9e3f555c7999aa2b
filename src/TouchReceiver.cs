/*
 * Builds simulated touches from the two mouse buttons, groups them into at most three gesture
 * slots, advances two button phases from touches and the arrow keys, and hands both to
 * TouchManager. UpdateOnce runs the whole pass once per frame, guarded by a flag that LateUpdate
 * clears, and TouchManager.UpdateOnce forwards to it. Each pass reports both button phases first
 * and then every live gesture. A handled gesture is locked against new fingers, and an ended
 * gesture is freed after it has been reported.
 */
using UnityEngine;

[ExecuteInEditMode]
public class TouchReceiver : MonoBehaviour
{
	/// <summary>
	/// Layout of one screen rectangle in screen fractions. Height is heightProportion of the screen
	/// height, and width is that height times aspectRatio. Each placement says whether its position
	/// marks the low edge, the center or the high edge.
	/// </summary>
	[System.Serializable]
	public class guiPos
	{
		public float aspectRatio;
		public float heightProportion;
		public float verticalPosition;
		public placement verticalPlace;
		public float horizontalPosition;
		public placement horizontalPlace;
	}

	public enum placement
	{
		lowEdge,
		center,
		highEdge
	}
	
	public Texture leftTex;
	public Texture rightTex;
	
	/// <summary>
	/// One group of fingers. The per-finger arrays hold 11 entries, and the first numTouches are
	/// live, in the order the fingers joined.
	/// </summary>
	public class Gesture
	{
		public int id;
		public float startTime;
		/// <summary>
		/// Set once TouchManager reports the gesture handled; after that, new fingers start their
		/// own gesture.
		/// </summary>
		public bool lockTouches;
		public int numTouches;
		public int[] fingerIds;
		public Vector2[] startPositions;
		public Vector2[] curPositions;
		public GesturePhase curPhase;
	}
	
	public enum GesturePhase
	{
		began,
		continued,
		ended
	}
	
	/// <summary>
	/// Advanced in UpdateOnce: a held button is pressed for one frame and then down, and a free
	/// button is released for one frame and then up.
	/// </summary>
	public enum ButtonPhase
	{
		pressed,
		down,
		hold,
		released,
		up
	}
	
	/// <summary>
	/// Gesture slots. A null entry is free, and a slot's index is its Gesture.id.
	/// </summary>
	Gesture[] currentGestures=new Gesture[3];
	
	[SerializeField]
	private guiPos leftPos;
	[SerializeField]
	private guiPos rightPos;
	[SerializeField]
	private guiPos deadPos;
	private Rect[] buttonRects;

	private Rect buttonCover;
	
	/// <summary>
	/// Maps a finger id to its gesture slot, or -1 when it has none. Finger ids are used as
	/// indexes, so they must be below 11.
	/// </summary>
	private int[] gestureIds=new int[]{-1,-1,-1,-1,-1,-1,-1,-1,-1,-1,-1};
	
	/// <summary>
	/// Marks fingers that began on the button cover; their later phases feed buttons instead of
	/// gestures.
	/// </summary>
	private bool[] touchButton=new bool[11];
	
	private ButtonPhase[] buttonPhases;
	
	/// <summary>
	/// The right mouse button acts as a second finger 15 pixels right of and above the cursor, so
	/// it does not sit on the first finger.
	/// </summary>
	private Vector2 simulatedTouchOffset=new Vector2(15,15);
	
	private TouchManager touchManager;
	
	private bool updated;

	private Vector2 mousePos1;
	private Vector2 mousePos2;

	/// <summary>
	/// A Rect's y is its bottom edge, matching the bottom-left origin of Input.mousePosition. On an
	/// 800 by 600 screen, heightProportion 0.2 and aspectRatio 1 give a 120 by 120 rect. highEdge
	/// at verticalPosition 1 puts its bottom at 480, and center at horizontalPosition 0.5 puts its
	/// left at 340.
	/// </summary>
	Rect getPosition (guiPos gp)
	{
		float h = Screen.height * gp.heightProportion;
		float w = h * gp.aspectRatio;
		float left = 0;
		float right=0;
		float bottom = 0;
		float top=0;
		switch (gp.verticalPlace) {
		case placement.lowEdge:
			bottom = Screen.height * gp.verticalPosition;
			top = bottom + h;
			break;
		case placement.center:
			bottom = Screen.height * gp.verticalPosition - .5f * h;
			top = bottom + h;
			break;
		case placement.highEdge:
			top = Screen.height * gp.verticalPosition;
			bottom = top - h;
			break;
		}

		switch (gp.horizontalPlace) {
		case placement.lowEdge:
			left = Screen.width * gp.horizontalPosition;
			right = left + w;
			break;
		case placement.center:
			left = Screen.width * gp.horizontalPosition - .5f * w;
			right = left + w;
			break;
		case placement.highEdge:
			right = Screen.width * gp.horizontalPosition;
			left = right - w;
			break;
		}
		return new Rect (left, bottom, w, h);
	}

	/// <summary>
	/// Finds TouchManager by object name and computes the three rects. Outside the editor, they
	/// stay fixed after this.
	/// </summary>
	private void Start ()
	{
		touchManager=GameObject.Find ("TouchManager").GetComponent<TouchManager> ();
		
		buttonRects=new Rect[2];
		buttonRects[0] = getPosition (leftPos);
		buttonRects[1] = getPosition (rightPos);
		buttonPhases=new ButtonPhase[2];
		buttonPhases[0]=ButtonPhase.up;
		buttonPhases[1]=ButtonPhase.up;
		buttonCover=getPosition (deadPos);
	}
	void OnGUI(){
	}

	private void Update ()
	{
		// Under ExecuteInEditMode this also runs in the editor, so layout edits show without
		// restarting.
		if (Application.isEditor) {
			buttonRects [0] = getPosition (leftPos);
			buttonRects [1] = getPosition (rightPos);
			buttonCover = getPosition (deadPos);
		}
	}

	public void UpdateOnce ()
	{
		if (updated)
			return;
		updated = true;

		// Counts the mouse buttons held or released this frame. Each one becomes a simulated
		// finger, so length is 0 to 2 and sizes the arrays below.
		int length = 0;

		if (Input.GetMouseButton (0) || Input.GetMouseButtonUp (0))
			length++;
		if (Input.GetMouseButton (1) || Input.GetMouseButtonUp (1))
			length++;
		int[] fingerIDs = new int[length];
		Vector2[] fingerPositions = new Vector2[length];
		TouchPhase[] fingerPhases = new TouchPhase[length];

		int currentGUIIndex = 0;
		// The left button is finger 0: Began on press, Moved when the cursor changed since the
		// last frame, Stationary otherwise, and Ended on release. mousePos1 keeps the last
		// reported position for that comparison.
		if (Input.GetMouseButtonDown (0)) {
			mousePos1 = Input.mousePosition;
			fingerIDs[currentGUIIndex]=0;
			fingerPositions [currentGUIIndex] = Input.mousePosition;
			fingerPhases [currentGUIIndex] = TouchPhase.Began;
			currentGUIIndex++;
		} else if (Input.GetMouseButton (0)) {
			fingerIDs[currentGUIIndex]=0;
			if (mousePos1 != (Vector2)Input.mousePosition) {
				mousePos1 = Input.mousePosition;
				fingerPositions [currentGUIIndex] = Input.mousePosition;
				fingerPhases [currentGUIIndex] = TouchPhase.Moved;
			} else {
				fingerPositions [currentGUIIndex] = mousePos1;
				fingerPhases [currentGUIIndex] = TouchPhase.Stationary;
			}
			currentGUIIndex++;
		} else if (Input.GetMouseButtonUp (0)) {
			fingerIDs[currentGUIIndex]=0;
			fingerPositions [currentGUIIndex] = Input.mousePosition;
			fingerPhases [currentGUIIndex] = TouchPhase.Ended;
			currentGUIIndex++;
		}
		// The right button is finger 1, handled the same way but shifted by simulatedTouchOffset.
		if (Input.GetMouseButtonDown (1)) {
			mousePos2 = (Vector2)Input.mousePosition + simulatedTouchOffset;
			fingerIDs[currentGUIIndex]=1;
			fingerPositions [currentGUIIndex] = mousePos2;
			fingerPhases [currentGUIIndex] = TouchPhase.Began;
			currentGUIIndex++;
		} else if (Input.GetMouseButton (1)) {
			fingerIDs[currentGUIIndex]=1;
			if (mousePos2 != (Vector2)Input.mousePosition + simulatedTouchOffset) {
				mousePos2 = (Vector2)Input.mousePosition + simulatedTouchOffset;
				fingerPositions [currentGUIIndex] = mousePos2;
				fingerPhases [currentGUIIndex] = TouchPhase.Moved;
			} else {
				fingerPositions [currentGUIIndex] = mousePos2;
				fingerPhases [currentGUIIndex] = TouchPhase.Stationary;
			}
			currentGUIIndex++;
		} else if (Input.GetMouseButtonUp (1)) {
			fingerIDs[currentGUIIndex]=1;
			fingerPositions [currentGUIIndex] = (Vector2)Input.mousePosition + simulatedTouchOffset;
			fingerPhases [currentGUIIndex] = TouchPhase.Ended;
			currentGUIIndex++;
		}
		bool[] buttonValues = new bool[buttonRects.Length];
		for (int i=0; i<buttonValues.Length; i++)
			buttonValues [i] = false;

		// Fingers are processed in array order. When both buttons go down in the same frame,
		// finger 0 creates a gesture that finger 1 then joins.
		for (int i = 0; i < length; i++) {

			switch (fingerPhases [i]) {
			case TouchPhase.Began:
				if (inButton (buttonCover, fingerPositions [i])) {
					touchButton [fingerIDs[i]] = true;
					handleButtonTouch (fingerPositions [i], ref buttonValues);
				} else {

					bool isTouchable=false;
					// A new finger joins the first gesture not yet locked. TouchManager handles a
					// one-finger gesture on its first report, which locks it, so only fingers that
					// begin in the same frame share a gesture.
					for (int j=0; j<currentGestures.Length; j++) {
						if (currentGestures [j] != null && !currentGestures[j].lockTouches) {
							isTouchable = true;
							Gesture gest = currentGestures [j];
							gest.fingerIds [gest.numTouches] = fingerIDs[i];
							gest.startPositions [gest.numTouches] = fingerPositions [i];
							gest.curPositions [gest.numTouches] = fingerPositions [i];
							gest.numTouches++;
							gestureIds [fingerIDs[i]] = j;
							break;
						}
					}
					
					if (!isTouchable) {
						int newIndex = -1;
						for (int j=0; j<currentGestures.Length; j++) {
							if (currentGestures [j] == null) {
								newIndex = j;
								break;
							}
						}
						// With all three slots busy, the finger is dropped. This break leaves the
						// switch, the finger's gestureIds entry stays -1, and its later Moved and
						// Ended phases are ignored.
						if (newIndex < 0) {
							Debug.LogWarning ("Could not create another gesture, reached the max");
							break;
						}
						
						Gesture newG = new Gesture ();
						newG.id = newIndex;
						newG.numTouches = 1;
						newG.startTime = Time.time;
						newG.lockTouches = false;
						newG.fingerIds = new int[11];
						newG.fingerIds [0] = fingerIDs[i];
						newG.startPositions = new Vector2[11];
						newG.startPositions [0] = fingerPositions [i];
						newG.curPositions = new Vector2[11];
						newG.curPositions [0] = fingerPositions [i];
						newG.curPhase = GesturePhase.began;
						
						currentGestures [newIndex] = newG;
						gestureIds [fingerIDs[i]] = newIndex;
					}
				}
				break;
				
			case TouchPhase.Moved:
				// Only the finger's current position changes. The start position stays, so
				// TouchManager can measure the drag from its start.
				if (touchButton [fingerIDs[i]]) {
					handleButtonTouch (fingerPositions [i], ref buttonValues);
				} else if (gestureIds [fingerIDs[i]] >= 0 && currentGestures [gestureIds [fingerIDs[i]]] != null) {
					Gesture gest = currentGestures [gestureIds [fingerIDs[i]]];
					int index = -1;
					for (int j=0; j<gest.numTouches; j++) {
						if (gest.fingerIds [j] == fingerIDs[i]) {
							index = j;
							break;
						}
					}
					if (index < 0) {
						Debug.LogError ("Touch Gesture Mismatch! This should never ever ever happen, something is fucked");
						continue;
					}
					gest.curPositions [index] = fingerPositions [i];
					
				}
				break;
				
			case TouchPhase.Stationary:
				// Stationary fingers matter only for buttons, because a gesture already holds its
				// last position.
				if (touchButton [fingerIDs[i]]) {
					handleButtonTouch (fingerPositions [i], ref buttonValues);
				}
				break;
				
			case TouchPhase.Canceled:
			// Any one finger lifting ends its whole gesture. After dispatch the slot is freed and
			// every finger's mapping is cleared, so the gesture's other fingers are ignored until
			// they lift.
			case TouchPhase.Ended:
				if (touchButton [fingerIDs[i]]) {
					touchButton [fingerIDs[i]] = false;
				} else {
					if (gestureIds [fingerIDs[i]] >= 0 && currentGestures [gestureIds [fingerIDs[i]]] != null) {
						Gesture gest = currentGestures [gestureIds [fingerIDs[i]]];
						int index = -1;
						for (int j=0; j<gest.numTouches; j++) {
							if (gest.fingerIds [j] == fingerIDs[i]) {
								index = j;
								break;
							}
						}
						if (index < 0) {
							Debug.LogError ("Touch Gesture Mismatch! This should never ever ever happen, something is fucked");
							continue;
						}
						gest.curPositions [index] = fingerPositions [i];
				
						gest.curPhase = GesturePhase.ended;
					}
					gestureIds [fingerIDs[i]] = -1;
				}
				break;
			}
		}

		// The keys only set values, so either a key or a touch can hold a button.
		if (Input.GetKey (KeyCode.LeftArrow)) {
			buttonValues [0] = true;
		}
		if (Input.GetKey (KeyCode.RightArrow)) {
			buttonValues [1] = true;
		}

		// Example: a button held for three frames and then freed goes pressed, down, down,
		// released, then up.
		for (int i=0; i<buttonPhases.Length; i++) {
			if (buttonValues [i]) {
				switch (buttonPhases [i]) {
				case ButtonPhase.up:
				case ButtonPhase.released:
					buttonPhases [i] = ButtonPhase.pressed;
					break;
				case ButtonPhase.pressed:
					buttonPhases [i] = ButtonPhase.down;
					break;
				}
			} else {
				switch (buttonPhases [i]) {
				case ButtonPhase.down:
				case ButtonPhase.pressed:
					buttonPhases [i] = ButtonPhase.released;
					break;
				case ButtonPhase.released:
					buttonPhases [i] = ButtonPhase.up;
					break;
				}
			}
			touchManager.ReceiveButton (i, buttonPhases [i]);
		}
		for (int j=0; j<currentGestures.Length; j++) {
			if (currentGestures [j] != null) {
				if (touchManager.ReceiveGesture (currentGestures [j])) {
					currentGestures [j].lockTouches = true;
				}
				// A began gesture becomes continued after its first report, so TouchManager sees
				// began once. An ended gesture is reported once more with its final positions and
				// then freed.
				switch (currentGestures [j].curPhase) {
				case GesturePhase.began:
					currentGestures [j].curPhase = GesturePhase.continued;
					break;
				case GesturePhase.ended:
					Gesture gest=currentGestures[j];
					for(int k=0;k<gest.numTouches;k++){
						gestureIds[gest.fingerIds[k]]=-1;
					}
					currentGestures [j] = null;
					break;
				}
			}
		}
	}

	/// <summary>
	/// Reopens UpdateOnce for the next frame.
	/// </summary>
	private void LateUpdate ()
	{
		updated = false;
	}

	bool inButton (Rect rect, Vector2 pos)
	{
		return false;
	}

	/// <summary>
	/// Sets the flag of the first rect that inButton accepts. buttonValues starts all false each
	/// frame, so a button stays held only while such a finger is reported.
	/// </summary>
	private void handleButtonTouch (Vector2 position, ref bool[] buttonValues)
	{
		for (int i=0; i<buttonRects.Length; i++) {
			if (inButton (buttonRects [i], position)) {
				buttonValues [i] = true;
				return;
			}
		}
	}

}
