/*
 * Measures the group of transforms under this object: their average position and the transforms
 * lying furthest left, right, down and up. In the editor it recomputes these every frame from the
 * list gathered in Start. It then draws the bounding rectangle at z = 0, each edge red when its
 * lock flag is set and blue otherwise.
 */
using UnityEngine;
using System.Collections.Generic;

[ExecuteInEditMode]
public class levelGroup : MonoBehaviour 
{

	/// <summary>
	/// minX and the others hold the whole position of the extreme transform; only its x or y is
	/// used for the box.
	/// </summary>
	public Vector3 average, minX, maxX, minY, maxY;
	public List<Transform> children = new List<Transform>();

	public bool lockBottom, lockTop, lockLeft, lockRight;

	//calculate the borders, look at the children
	void Start () {
		// Start values that any real position beats, so the first transform sets all four.
		minX = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
		minY = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
		
		
		maxX = new Vector3(float.MinValue, float.MinValue, float.MinValue);
		maxY = new Vector3(float.MinValue, float.MinValue, float.MinValue);

		children = new List<Transform>();
		// GetComponentsInChildren also returns this object's own Transform, so the list is never
		// empty and the average includes the parent.
		children.AddRange(gameObject.GetComponentsInChildren<Transform>());

		average = Vector3.zero;
		foreach(Transform child in children)
		{
			average = average + child.position;
			
			if (child.position.x < minX.x)
				minX = child.position;
			
			if (child.position.y < minY.y)
				minY = child.position; 
			
			
			if (child.position.x > maxX.x)
				maxX = child.position;
			
			if (child.position.y > maxY.y)
				maxY = child.position;

		}
		// Sum over count gives the mean; positions (0,0,0) and (4,2,0) average to (2,1,0).
		average = average / children.Count;
	}
	
	// Update is called once per frame
	void Update () {
		// Application.isEditor is also true in Play mode inside the editor, so this runs then too.
		if(Application.isEditor)
		{
			minX = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
			minY = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
			
			
			maxX = new Vector3(float.MinValue, float.MinValue, float.MinValue);
			maxY = new Vector3(float.MinValue, float.MinValue, float.MinValue);
			
			average = Vector3.zero;
			// Uses the list gathered in Start, so transforms added under the group afterwards are
			// not measured.
			foreach(Transform child in children)
			{
				average = average + child.position;
				
				if (child.position.x < minX.x)
					minX = child.position;
				
				if (child.position.y < minY.y)
					minY = child.position; 
				
				
				if (child.position.x > maxX.x)
					maxX = child.position;
				
				if (child.position.y > maxY.y)
					maxY = child.position;
				
			}
			average = average / children.Count;

			// Edges run between the extreme x and y values: bottom and top are horizontal, left
			// and right are vertical.
			Debug.DrawLine(new Vector3(minX.x, minY.y, 0), new Vector3(maxX.x, minY.y, 0), lockBottom? Color.red : Color.blue);
			
			Debug.DrawLine(new Vector3(minX.x, maxY.y, 0), new Vector3(maxX.x, maxY.y, 0), lockTop? Color.red : Color.blue);
			
			
			Debug.DrawLine(new Vector3(minX.x, minY.y, 0), new Vector3(minX.x, maxY.y, 0), lockLeft? Color.red : Color.blue);
			
			
			Debug.DrawLine(new Vector3(maxX.x, minY.y, 0), new Vector3(maxX.x, maxY.y, 0), lockRight? Color.red : Color.blue);
		}
	}
}
