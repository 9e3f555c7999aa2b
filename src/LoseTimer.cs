/*
 * Shows a ten-second countdown in the GUI text once startLoseTimer runs, and blanks it when time
 * is up or killTimer stops it.
 */
using UnityEngine;

public class LoseTimer : MonoBehaviour {
	public GUIText timer;
	
	private float startTime;
	private float restTime;
	private bool go;
	

	// Use this for initialization
	void Start () {
		go = false;
	}
	
	// Update is called once per frame
	void Update () {
		if (go == true)
		{
			float currTime = Time.time - startTime;
			restTime = 10 - currTime;
			// Rounding up shows 10 at the start and 1 for the last second, e.g. 0.3 seconds left
			// shows 1.
			int restTimeInt = Mathf.CeilToInt(restTime);
			
			if (restTime <= 0)
			{
				timer.text = string.Empty;
				startTime = 0;
			}
			
			else
				timer.text = restTimeInt.ToString();
		}
	}
	
	public void startLoseTimer()
	{
		startTime = Time.time;
		go = true;
	}
	
	public void killTimer()
	{
		timer.text = string.Empty;
		go = false;
	}
}
