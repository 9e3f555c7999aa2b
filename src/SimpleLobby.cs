/*
 * Runs the title and lobby menu. The first click or touch starts a fade and connects to Photon.
 * Once connected and the fade has finished, Update shows the new and join buttons and raycasts
 * clicks to pick a mode and then a level. Create mode makes a room named after the level. Join
 * mode enters the first non-full room for that level. Either room callback fades the screen and
 * starts MoveToGameScene, which loads the chosen scene.
 */
using UnityEngine;
using System.Collections;

public class SimpleLobby : MonoBehaviour
{
    public int maxPlayers = 2;
    public string roomKey = "DarkClutches";
    public string gameScene;
    private string roomName = "myRoom";

    private string onScreenWarning = string.Empty;
    private Vector2 scrollPos = Vector2.zero;

	public Texture splashScreenWithJoin;
	public Texture splashScreen;
	public Texture joinAvailable;

	public GameObject fade;
	public Texture lvl1Green;
	public Texture lvl1Blue;

	public Texture lvl2Green;
	public Texture lvl2Blue;
	public Texture tutGreen;
	public Texture tutBlue;


	public GameObject plane;
	public ParticleSystem particles;

	public GUIText message;
	public GUIText messageShadow;

	private bool mainTitle;
	public Texture primeSplash;
	private bool joinScreen;
	private bool noPress;
	private bool fadeFinished;
	private bool firstFade;
	private bool connectFailed;

	public AudioClip menuClick;

	public GameObject newGame;
	public GameObject joinGame;
	public GameObject tutorial;

	public GameObject lvl1;
	public GameObject lvl2;

	private bool create;
	private bool join;

	private string sceneStuff;


	private float alphaValue;

    void Awake()
    {
		fadeFinished = false;
		// This gives a name such as "DarkClutchesmyRoom1234". Created rooms prepend the scene, as
		// in "Level1DarkClutchesmyRoom1234", whose prefix "Level1DarkClutches" is what the join
		// branch searches for.
		roomName = roomKey + roomName + Random.Range(1, 9999);
		mainTitle = true;
		joinScreen = false;
		noPress = false;
		if (string.IsNullOrEmpty(PhotonNetwork.playerName))
        {
            PhotonNetwork.playerName = "Guest" + Random.Range(1, 9999);
        }
    }

    void Update()
    {
		Vector3 touchPosition = Vector3.zero;
		GameObject receiver = this.gameObject;

		if (mainTitle) 
		{
			if (Input.touchCount > 0 || Input.GetMouseButtonDown (0)) 
			{	
				// The coroutine is started by name so that StopCoroutine("fadeScreen") below can
				// stop it.
				StartCoroutine("fadeScreen");
					mainTitle = false;
					joinScreen = true;
					noPress = !noPress;

					PhotonNetwork.ConnectUsingSettings ("1.0");
				
					particles.Stop();

			}
		}

	    // While disconnected or connecting, Update returns early, so no menu input is handled.
	    // connectFailed is set only by OnFailedToConnectToPhoton, and once it is set offline mode
	    // is switched on.
	    if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
        {
	
			if (connectFailed) 
			{
				onScreenWarning = "Connection failed. Check setup and use Setup Wizard to fix configuration. Try again";
				PhotonNetwork.offlineMode = true;	
				onScreenWarning = "Attempting to switch to offline mode";
			}
            return;
        }

        if (PhotonNetwork.connectionState == ConnectionState.Connecting)
        {
            onScreenWarning = "Connecting...";
            return;
        }

		if (PhotonNetwork.connected) 
		{

			// fadeFinished latches once the fade quad is nearly opaque. Only then does the menu
			// appear and fade back in.
			if (!fadeFinished) 
				{
					if (fade.renderer.material.color.a >= .9f)
					{
						StopCoroutine("fadeScreen");
						fadeFinished = true;
					}
				}


				if(joinScreen && fadeFinished) 
				{
						StartCoroutine("fadeIn");

						if(fade.renderer.material.color.a <= .1f)
						{
							StopCoroutine("fadeIn");
						}
							
						plane.renderer.material.mainTexture = primeSplash;
				
						newGame.renderer.enabled = true;
						joinGame.renderer.enabled = true;

						// The joinAvailable texture marks that the room list holds at least one
						// room.
						if(PhotonNetwork.GetRoomList().Length > 0)
						{
							joinGame.renderer.material.mainTexture = joinAvailable;
						}

						if(Input.GetMouseButtonDown(0))
						{
							touchPosition = Input.mousePosition;
		
							if(audio.isPlaying == false)
							{
								audio.Play();
							}
						}


		 				// checkHit returns null when nothing was hit, which skips both selection
		 				// blocks below.
		 				receiver = checkHit(touchPosition);

						if (receiver) 
						{

						  if(receiver.Equals(newGame) || receiver.Equals(joinGame))
						   {
						    	tutorial.renderer.enabled = true;
						    	lvl1.renderer.enabled = true;
						   		lvl2.renderer.enabled = true;
						  }
		   
		   					if(receiver.Equals(newGame))
		  			   	   	{
								create = true;
								join = false;
		   	   		  	   	}

							// Selecting join clears create, and selecting new clears join, so at
							// most one mode is active at a time.
							if(receiver.Equals(joinGame) && joinGame.renderer.enabled)
							{
								join = true;
								create = false;
							}
						}

					// In create mode a level click creates a room for maxPlayers, named from the
					// level plus roomName.
					if (create)
					  {
						lvl1.renderer.material.mainTexture = lvl1Green;
						lvl2.renderer.material.mainTexture = lvl2Green;
						tutorial.renderer.material.mainTexture = tutGreen;
			
						if (receiver) 
						{
							if (receiver.Equals (tutorial)) 
								{
										gameScene = "Tutorial";
										PhotonNetwork.CreateRoom (gameScene + roomName, true, true, maxPlayers);

								}

								else if (receiver.Equals (lvl1))
								{
									gameScene = "Level1";
									PhotonNetwork.CreateRoom (gameScene + roomName, true, true, maxPlayers);
								
								}

								else if (receiver.Equals (lvl2)) 
								{
									gameScene = "Level2";
									PhotonNetwork.CreateRoom (gameScene + roomName, true, true, maxPlayers);
								
								}
							}
						}

					if(join)
					{
						RoomInfo[]  rooms = PhotonNetwork.GetRoomList();

						if(rooms.Length > 0)
						{
							lvl1.renderer.material.mainTexture = lvl1Blue;
							lvl2.renderer.material.mainTexture = lvl2Blue;
							tutorial.renderer.material.mainTexture = tutBlue;
						}

						bool didSomething = false;

						if(receiver)
						{
							if(receiver.Equals(tutorial))
							{
								gameScene = "Tutorial";
								didSomething = true;
							}
							else if(receiver.Equals(lvl1))
							{
								gameScene = "Level1";
								didSomething = true;
							}
							else if(receiver.Equals(lvl2))
							{
								gameScene = "Level2";
								didSomething = true;
							}
						}

						// The loop runs only after a level was clicked. It joins the first listed
						// room with a free slot whose name starts with the level plus roomKey,
						// then stops. If no room matches, nothing happens.
						for(int i = 0; i < rooms.Length && didSomething; i++)
						{
							if(rooms[i].playerCount < rooms[i].maxPlayers && rooms[i].name.StartsWith(gameScene + roomKey))
							{
								PhotonNetwork.JoinRoom(rooms[i]);
								break;
							}
						}
					}
			}

			onScreenWarning = "Tap left of screen to make a new game, Tap right of screen to join an existing game (if any).\n" +
							   "There are currently " + PhotonNetwork.GetRoomList().Length + " active rooms";
		}
	}

	/// <summary>
	/// Returns the object of the first collider hit along the camera ray within the far clip plane,
	/// or null.
	/// </summary>
	private GameObject checkHit(Vector3 position)
	{
		GameObject receiver = this.gameObject;
		Ray allOfIt = Camera.main.ScreenPointToRay(position);
		RaycastHit hitInfo = new RaycastHit ();
		float distance = Camera.main.farClipPlane;
		
		if (Physics.Raycast (allOfIt, out hitInfo, distance)) 
		{
			receiver = hitInfo.collider.gameObject;
			return receiver;
		}

		else
		{
			return null;
		}
	}

    private RoomInfo FindAvailableRoom()
    {
        RoomInfo[] roomsInfos = PhotonNetwork.GetRoomList();

        for (int i = 0; i < roomsInfos.Length; i++)
        {
            if (roomsInfos[i].playerCount < roomsInfos[i].maxPlayers && roomsInfos[i].name.StartsWith(roomKey))
            {
                return roomsInfos[i];
            }
        }

        return null;
    }
	
	/// <summary>
	/// Both room callbacks leave the menu, fade out and start the scene switch.
	/// </summary>
	private void OnJoinedRoom()
	{
		joinScreen = false;
		StartCoroutine (fadeScreen ());
		StartCoroutine(MoveToGameScene());
	}
	
	private void OnCreatedRoom()
	{		  Debug.Log ("OnCreatedRoom");
		joinScreen = false;
		StartCoroutine (fadeScreen ());
		StartCoroutine(MoveToGameScene());
	}
	
	private void OnDisconnectedFromPhoton()
	{
		Debug.Log("Disconnected from Photon.");
	}

	private void OnFailedToConnectToPhoton(object parameters)
	{
		this.connectFailed = true;
		Debug.Log("OnFailedToConnectToPhoton. StatusCode: " + parameters);
	}

	IEnumerator fadeScreen()
	{
		Color cur = fade.renderer.material.color;
		float curA = fade.renderer.material.color.a;

  		// Each frame adds the frame time to alpha and keeps the rgb captured on the first frame,
  		// so from zero it takes about one second to pass 0.95.
  		while (curA <= .95f) 
		{	
				fade.renderer.material.color = new Color( cur.r, cur.g, cur.b, curA);
				
				curA += Mathf.Clamp01(Time.deltaTime);
    			yield return null;
		}
	}

	IEnumerator fadeIn()
	{
		Color cur = fade.renderer.material.color;
		float curA = fade.renderer.material.color.a;
		
   		// This mirrors fadeScreen, lowering alpha by the frame time until it drops below 0.05.
   		while (curA >= 0.05f) 
		{
				fade.renderer.material.color = new Color( cur.r, cur.g, cur.b, curA);

				curA -= Mathf.Clamp01(Time.deltaTime);
				
				yield return null;
		}
	}

	private IEnumerator MoveToGameScene()
    {

        // Stops PhotonNetwork from dispatching incoming messages from this point, across the level
        // load.
        PhotonNetwork.isMessageQueueRunning = false;

    	// Waits until a room is set and the fade is nearly opaque, so the level switch happens
    	// behind a covered screen.
    	while(PhotonNetwork.room == null)
        {
				yield return 0;
        }   

		while(fade.renderer.material.color.a <= .9f)
		{
				yield return 0;
		}

		StopCoroutine ("fadeScreen");
		
		Application.LoadLevel (gameScene);
        yield return 0;
	}

}
