/*
 * Turns mouse, keyboard and touch input into public flags for movement buttons, jump, drawing and
 * an egg throw with its direction and speed. Start, and in the editor each Update, lays out the
 * left, right and dead-zone rectangles from the screen size, and OnGUI draws the two button
 * textures. The touch handlers share fingerIds so each finger keeps one role until it lifts. They
 * rely on Start having filled that array and found the object named Egg.
 */
using UnityEngine;

[ExecuteInEditMode]

public class GUIManager : MonoBehaviour {
    
    // Editor Controls
    public Texture leftTex;
    public Texture rightTex;
    
    public enum placement
    {
        lowEdge, center, highEdge
    }

    /// <summary>
    /// Describes one on-screen area in fractions of the screen. getPosition turns it into a pixel
    /// Rect whose y runs down from the top, as GUI drawing expects.
    /// </summary>
    [System.Serializable]
    public class guiPos
    {
        public float aspectRatio; // width/height
        public float heightProportion; // height of the display area/height of total window
        public float verticalPosition; // vertical position of display area relative to lowEdge of window
        public placement verticalPlace; // determines where the display area is relative to the position parameter
        public float horizontalPosition; // horizontal position of display area relative to the lowEdge of window
        public placement horizontalPlace;// determines where the display area is relative to the position parameter
    }

    [SerializeField]
    private guiPos leftPos;
    [SerializeField]
    private guiPos rightPos;
	[SerializeField]
	private guiPos deadPos;
    
    /*
     *  Gesture and Touch Variables
     */
    public bool touchJump;
    public bool eggThrow;
    public bool finalThrow;
    public bool canDraw;
    public bool isDrawing;
    public bool startDraw;
	public bool leftButton;
	public bool rightButton;

    Vector3 throwStartPos;
    Vector3 throwEndPos;

    GameObject egg;
    EggPhysics eggPhys;

	int numButtons;


    // Public Graphics
    public Vector3 drawTouchPos;
    public Vector3 throwDir;
    public float speed;
    public TouchPhase curPhase;

    Rect leftRect;
    Rect rightRect;
    Rect buttonCover;

    void Start()
    {
        leftRect = getPosition(leftPos);
        rightRect = getPosition(rightPos);
		buttonCover = getPosition(deadPos);

        egg = GameObject.Find("Egg");
        eggPhys = egg.GetComponent<EggPhysics>();

        // Initial button positions added
        
		canDraw = true;
		touchJump = false;
        isDrawing = false;
		startDraw = false;
		numButtons = 0;
		fingerIds = new int[] {-1, -1, -1, -1, -1};
    }

    void Update()
    {
        // Rebuilds the rectangles every frame while running in the editor, so Inspector edits and
        // window resizes show at once.
        if (Application.isEditor)
        {
            leftRect = getPosition(leftPos);
            rightRect = getPosition(rightPos);
            buttonCover = getPosition(deadPos);
        }

        // The mouse stands in for a drawing finger. startDraw stays true only for the frame the
        // button goes down, because the else branch clears it on the next Update.
        if (Input.GetMouseButtonDown(0) && canDraw)
        {
            startDraw = true;
            isDrawing = true;
            drawTouchPos = Input.mousePosition;
        }
        else if (startDraw)
        {
            startDraw = false;
        }

        if (Input.GetMouseButton(0) && isDrawing)
        {
            drawTouchPos = Input.mousePosition;
        }

        if (Input.GetMouseButtonUp(0) && isDrawing)
        {
            isDrawing = false;
            startDraw = false;
            canDraw = true;
        }

        // B triggers a throw without touch. finalThrow, like touchJump below, is cleared on the
        // next Update unless set again.
        if (Input.GetKeyDown(KeyCode.B))
        {
            finalThrow = true;
        }
        else if (finalThrow)
        {
            finalThrow = false;
        }

        if (Input.GetButtonDown("Jump"))
        {
            touchJump = true;
        }
        else if (touchJump)
        {
            touchJump = false;
        }

        // Only an axis value of exactly 1 or -1 counts. While keyboard smoothing ramps the axis
        // through values such as 0.5, both buttons read as released.
        if (Input.GetAxis("Horizontal") == 1f)
        {
            rightButton = true;
            leftButton = false;
        }
        else if (Input.GetAxis("Horizontal") == -1f)
        {
            leftButton = true;
            rightButton = false;
            Debug.Log("LEFT BUTTON DOWN");
        }
        else
        {
            leftButton = false;
            rightButton = false;
        }
    }
    
    /// <summary>
    /// Tests in viewport space. WorldToViewportPoint gives the egg's camera distance as z, so the
    /// input's z is set to 50 and any other depth adds its gap to the distance. A radius of 0.05 is
    /// 40 by 30 pixels on an 800 by 600 screen.
    /// </summary>
    bool OnEgg(Vector3 position)
    {
        Vector3 eggPos = Camera.main.WorldToViewportPoint(egg.transform.position);


		// Change to 50 in order to match whatever z is for egg object
		position.z = 50.0f;
		
        if (Vector3.Distance(position, eggPos) < 0.05f)
            return true;

        return false;
    }

	public class Gesture
	{
		enum active {began, stationary, moved, ended};
		int numTouches;
		private Vector3 startPos;
		private Vector3 curPos;
		
		public Gesture()
		{
		}
	}

	/// <summary>
	/// Holds one finger id per role, or -1 when free: 0 left button, 1 right button, 2 drawing, 3 a
	/// leftover touch whose release clears touchJump, 4 the egg throw.
	/// </summary>
	int[] fingerIds;

	/// <summary>
	/// Returns true when the egg, a movement button or a jump takes the touch. The touch's y is
	/// flipped into GUI space so it can be tested against the rectangles.
	/// </summary>
	bool OnTouchBegan(int fingerId, Vector2 position)
	{
        Vector2 pos = new Vector2(position.x, (Screen.height - position.y));
		// Counts touches that must not count toward a jump: held left and right buttons, plus this
		// touch if it lands in the dead zone.
		numButtons = 0;

		if (fingerIds[0] != -1)
		{
			++numButtons;
		}
		if (fingerIds[1] != -1)
		{
			++numButtons;
		}
		if (buttonCover.Contains(pos))
		{
			++numButtons;
		}
		if(fingerIds[2] != -1)
        {
		    isDrawing = true;
        }
        
        // The egg is checked first, so a touch on it starts a throw and suspends drawing even
        // inside a button rectangle.
        if (OnEgg(Camera.main.ScreenToViewportPoint(position)))
        {
			fingerIds[4] = fingerId;
            throwStartPos = Camera.main.ScreenToViewportPoint(position);
            canDraw = false;
			isDrawing = false;
            eggThrow = true;
            
			return true;
        }

        if (leftRect.Contains(pos) && fingerIds[0] == -1) // [0][x == -1]
        {
			fingerIds[0] = fingerId;
            leftButton = true;

            return true;
        }
        else if (rightRect.Contains(pos) && fingerIds[1] == -1) // [1][x == -1]
        {
			fingerIds[1] = fingerId;
            rightButton = true;

            return true;
        }
        else if (!startDraw && canDraw && fingerIds[2] == -1 && !buttonCover.Contains(pos))
        {
            startDraw = true;
            isDrawing = true;			
			fingerIds[2] = fingerId;
            drawTouchPos = position;
        }
		// A jump needs at least two free touches. Example: left held plus two more fingers gives
		// touchCount 3 minus numButtons 1, which is 2, so touchJump is set. A drawing touch also
		// reaches this check.
		if (Input.touchCount - numButtons >= 2)
    	{
			if(!buttonCover.Contains(pos))
			{
				touchJump = true;
			}
			return true;
    	}
		else
    	{
			if (fingerIds[3] == -1)
				fingerIds[3] = fingerId;

        	return false;
    	}
	}

    void OnTouchMoved (int fingerId, Vector2 position) 
    {
        Vector2 pos = new Vector2(position.x, (Screen.height - position.y));
        
        if (eggThrow)
        {
            isDrawing = false;
            return;
        }

		if (leftRect.Contains(pos) && fingerIds[0] == -1)
        {
            leftButton = true;
			fingerIds[0] = fingerId;

			if (fingerIds[1] != -1)
			{
				rightButton = false;
				fingerIds[1] = -1;
			}
        }
        if (rightRect.Contains(pos) && fingerIds[1] == -1)
        {
            rightButton = true;
			fingerIds[1] = fingerId;

			if (fingerIds[0] != -1)
			{
				fingerIds[0] = -1;
				leftButton = false;
			}
        }

        if (isDrawing && fingerIds[2] == fingerId && !buttonCover.Contains(pos))
        {
            drawTouchPos = new Vector3(position.x, position.y, 50.0f);
            startDraw = false;
			Debug.Log("Keep Drawwing: Right Button- " + rightButton + " Left Button- " + leftButton);
        }
    }

    void OnTouchEnded(int fingerId, Vector2 position)
    {
        Vector2 pos = new Vector2(position.x, (Screen.height - position.y));

        // A throw completes only when the finger that began on the egg lifts. throwDir is the drag
        // in viewport units.
        if (eggThrow && fingerIds[4] == fingerId)
        {
            eggThrow = false;

            throwEndPos = Camera.main.ScreenToViewportPoint(position);
			canDraw = true;

            throwDir = throwEndPos - throwStartPos;
            finalThrow = true;
            
            // The drag length and the ranges 0.1 to 0.3 and 10 to 35 go to convertRange to produce
            // the throw speed.
            speed = UtilityFunctions.convertRange(throwDir.magnitude, 0.1f, 0.3f, 10.0f, 35.0f);

            
            Debug.Log("throwing this shit skyhigh at : ");
        }

		// Each slot this finger holds is freed and its flag reset, so lifting one finger does not
		// clear another finger's role.
		if(fingerIds[0] == fingerId)
		{
			fingerIds[0] = -1;
			leftButton = false;
		}

        if (fingerIds[1] == fingerId)
		{
			fingerIds[1] = -1;
			rightButton = false;
		}

		if (fingerIds[2] == fingerId)
        {
			fingerIds[2] = -1;
            isDrawing = false;
			startDraw = false;
			canDraw = true;
        }

		if(fingerIds[3] == fingerId)
		{
			fingerIds[3] = -1;
			touchJump = false;
		}
    }

	/// <summary>
	/// Unlike OnTouchMoved, takes the button slot without checking that it is free, which reasserts
	/// the press while the finger rests on it.
	/// </summary>
	void OnTouchStationary (int fingerId, Vector2 position) 
	{
		Vector2 pos = new Vector2(position.x, (Screen.height - position.y));

		if(leftRect.Contains(pos))
        {
            leftButton = true;
			fingerIds[0] = fingerId;
        }
		if (rightRect.Contains(pos))
        {
            rightButton = true;
			fingerIds[1] = fingerId;
        }
	}

    void OnGUI()
    {
        GUI.DrawTexture(leftRect, leftTex, ScaleMode.ScaleToFit, true);
        GUI.DrawTexture(rightRect, rightTex, ScaleMode.ScaleToFit, true);
    }

    private GUIElement FindGUIElement(Camera camera, Vector3 mousePosition)
    {
        Rect cameraRect = camera.pixelRect;
        if (!cameraRect.Contains(mousePosition))
            return null;

        GUILayer layer = (GUILayer)camera.GetComponent(typeof(GUILayer));
        if (!layer)
            return null;

        return layer.HitTest(mousePosition);
    }

    /// <summary>
    /// Example: on an 800 by 600 screen, heightProportion 0.2 and aspectRatio 1.5 give 120 by 180.
    /// center at verticalPosition 0.5 gives y = 300 - 60 = 240. highEdge at horizontalPosition 1
    /// gives x = 800 - 180 = 620.
    /// </summary>
    private Rect getPosition(guiPos gp)
    {
        float height = Screen.height * gp.heightProportion;
        float width = height * gp.aspectRatio;
        float xPos = 0.0f;
        float xPosEdge;
        float yPos = 0.0f;
        float yPosEdge;
       
        switch (gp.verticalPlace)
        {
            case placement.lowEdge:
                yPos = Screen.height * (gp.verticalPosition);
                yPosEdge = yPos + height;
                break;

            case placement.center:
                yPos = Screen.height * (gp.verticalPosition) - 0.5f * height;

                yPosEdge = yPos + height;
                break;

            case placement.highEdge:
                yPosEdge = Screen.height * (gp.verticalPosition);

                yPos = yPosEdge - height;
                break;
        }
        
        switch (gp.horizontalPlace)
        {
            case placement.lowEdge:
                xPos = Screen.width * gp.horizontalPosition;

                xPosEdge = xPos + width;
                break;

            case placement.center:
                xPos = Screen.width * gp.horizontalPosition - 0.5f * width;

                xPosEdge = xPos + width;
                break;

            case placement.highEdge:
                xPosEdge = Screen.width * gp.horizontalPosition;

                xPos = xPosEdge - width;
                break;
        }

        return new Rect(xPos, yPos, width, height);
    }
}
