/*
 * Keeps an arrow object near the screen edge, pointing from the screen centre toward this object
 * whenever the object leaves the camera view, and hides the arrow's child renderers while the
 * object is visible. Each frame Update projects the object to screen space and tests it with
 * onScreen. When it is off screen, Update clamps the arrow's screen position and converts it back
 * to world space.
 */
using UnityEngine;

public class ScreenArrow : MonoBehaviour {
	public GameObject arrow;

	private Vector3 arrowPosition;
	private Vector3 curPosition;

	public Transform character;

	private Vector3 charPos;

	private Quaternion rotation;

	// Use this for initialization
	void Start () 
	{
		foreach(Transform child in arrow.transform)
		{	
			child.renderer.enabled = false;
		}
	}
	
	// Update is called once per frame
	void Update () 
	{
		curPosition = Camera.main.WorldToScreenPoint (transform.position);

		Vector3 mirror = Camera.main.WorldToScreenPoint (arrow.transform.position);

		Quaternion rot = arrow.transform.rotation;
		arrowPosition = arrow.transform.position;

		charPos = character.transform.position;

		Vector3 screenCenterGame = Camera.main.ViewportToWorldPoint (new Vector3 (0.5f, 0.5f, 50));

		if (onScreen (curPosition)) 
		{
			foreach(Transform child in arrow.transform)
			{	
				child.renderer.enabled = false;
			}
		}

		else
		{
			foreach(Transform child in arrow.transform)
			{	
				child.renderer.enabled = true;
			}
		
			// Each axis is held 20 pixels inside the edge it crossed; for example, with a 1280
			// pixel wide screen and the object at x 1500, the arrow sits at x 1260.
			if(curPosition.x > Screen.width)
			{
				mirror.x = Screen.width - 20;
			}

			else if(curPosition.x < 0)
			{
				mirror.x = 20;			
			}

			else
			{
				mirror.x = curPosition.x  - 20;
			}
		
			if(curPosition.y > Screen.height)
			{
				mirror.y = Screen.height - 20;
			}
		
			else if(curPosition.y < 0)
			{
				mirror.y = 20;
			}

			else
			{
				mirror.y = curPosition.y - 20;
			}

			// mirror keeps the arrow's own screen depth as z, so the arrow stays at its current
			// distance from the camera.
			arrowPosition = Camera.main.ScreenToWorldPoint(mirror);
			rot = Quaternion.FromToRotation(Vector3.up,transform.position - screenCenterGame);
		}

		arrow.transform.rotation = rot;
		arrow.transform.position = arrowPosition;
	}

	private bool onScreen(Vector3 screenPos)
	{
		 float xScreen = screenPos.x;
		 float yScreen = screenPos.y;

		// Bounds are inclusive, so a point exactly on an edge counts as visible.
		return (xScreen <= Screen.width && xScreen >= 0) && (yScreen <= Screen.height && yScreen >= 0);
	}

	public void SetTarget(Transform t)
	{
		character = t;
	}
}
