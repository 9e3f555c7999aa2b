/*
 * Moves the camera each frame so that one or both followed transforms, plus the level groups they
 * stand in, stay in view. Start gathers the tagged group objects once, and SetFollowTarget
 * supplies the targets. LateUpdate builds a padded rectangle around the targets. It then widens or
 * clamps each side using the groups that contain a target and the group whose average lies nearest
 * the targets' midpoint. Finally it pulls the camera back until that rectangle's height fills the
 * vertical field of view.
 */
using UnityEngine;
using System.Collections.Generic;

public class CameraMotion : MonoBehaviour {

	float Zbounds = -150;
	float intZ = -50;
	float aspectRatio = 1.33f;
	Transform mitsi;
	Transform halstein;
	public float edgeWidth;
	public float moveSpeed;
	bool transition;
	float tanFOV;
	List<GameObject> groups = new List<GameObject>();
	List<levelGroup> minGroups = new List<levelGroup>();
	int groupCounter;
	/// <summary>
	/// SmoothDamp reads and writes this velocity by reference, so it must live across frames or the
	/// easing would restart from rest each frame.
	/// </summary>
	Vector3 velocity = Vector3.zero;

	void Start() {

		minGroups = new List<levelGroup>();
					
		groups = new List<GameObject>();
		// Groups are collected only here, so objects tagged later are never considered.
		groups.AddRange(GameObject.FindGameObjectsWithTag("LevelMarkerGroup"));
		transition = false;
		aspectRatio = Camera.main.aspect;
		
		// Tangent of half the vertical field of view, cached once. A later field-of-view change is
		// not picked up.
		tanFOV = Mathf.Tan( Mathf.Deg2Rad * Camera.main.fov/2f );
		
	}

	void LateUpdate () {

		// Every target gets 25 units of margin on each side.
		float playerBorder = 25;
		
		Vector3 playerAverage = Vector3.zero;
                
		float minPlayerX = 0;
		float maxPlayerX = 0;
		float minPlayerY = 0;
		float maxPlayerY = 0;
		
		if( mitsi != null && halstein != null ){
			playerAverage = (mitsi.position + halstein.position)/2;
			minPlayerX = Mathf.Min(mitsi.position.x, halstein.position.x) - playerBorder;
			maxPlayerX = Mathf.Max(mitsi.position.x, halstein.position.x) + playerBorder;
			minPlayerY = Mathf.Min(mitsi.position.y, halstein.position.y) - playerBorder;
			maxPlayerY = Mathf.Max(mitsi.position.y, halstein.position.y) + playerBorder;
			minGroups = FindPlayerGroups(groups,mitsi.position,halstein.position);

		}
		else if( mitsi != null ){
			playerAverage = mitsi.position;
			minPlayerX = mitsi.position.x - playerBorder;
			maxPlayerX = mitsi.position.x + playerBorder;
			minPlayerY = mitsi.position.y - playerBorder;
			maxPlayerY = mitsi.position.y + playerBorder;
			minGroups = FindPlayerGroups(groups,mitsi.position);

		}
		else if( halstein != null ){
			playerAverage = halstein.position;
			minPlayerX = halstein.position.x - playerBorder;
			maxPlayerX = halstein.position.x + playerBorder;
			minPlayerY = halstein.position.y - playerBorder;
			maxPlayerY = halstein.position.y + playerBorder;
			minGroups = FindPlayerGroups(groups,halstein.position);

		}
		// The group nearest the targets' midpoint decides which sides are locked.
		GameObject nearestGroup = FindNearestPOIGroup( groups, playerAverage);
		levelGroup nearGroup = nearestGroup.GetComponent<levelGroup>();
		// Over an empty minGroups these give float.MaxValue and float.MinValue, so the Mathf.Min
		// and Mathf.Max merges below leave the player bounds unchanged.
		Vector3 groupMin = new Vector3(calculateMin(minGroups,true),calculateMin(minGroups,false),0);
		Vector3 groupMax = new Vector3(calculateMax(minGroups,true),calculateMax(minGroups,false),0);
		// A locked side snaps to the edge of the groups the targets are in, or to the nearest
		// group's edge if they are in none, ignoring the targets. An unlocked side only grows to
		// take in those groups.
		if(nearGroup.lockLeft){
			if( minGroups.Count > 0 ){
				minPlayerX = groupMin.x;
			}
			else {
				minPlayerX = nearGroup.minX.x;
			}
		}
		else {
			minPlayerX = Mathf.Min(minPlayerX, groupMin.x);
		}
		if(nearGroup.lockRight){
			if( minGroups.Count > 0 ){
				maxPlayerX = groupMax.x;
			}
			else {
				maxPlayerX = nearGroup.maxX.x;
			}
		}
		else {
			maxPlayerX = Mathf.Max(maxPlayerX, groupMax.x);
		}
		if(nearGroup.lockBottom){
			if( minGroups.Count > 0 ){
				minPlayerY = groupMin.y;
			}
			else {
				minPlayerY = nearGroup.minY.y;
			}
		}
		else {
			minPlayerY = Mathf.Min(minPlayerY, groupMin.y);
		}
		if(nearGroup.lockTop){
			if( minGroups.Count > 0 ){
				maxPlayerY = groupMax.y;
			}
			else {
				maxPlayerY = nearGroup.maxY.y;
			}
		}
		else {
			maxPlayerY = Mathf.Max(maxPlayerY, groupMax.y);
		}
		float playerBoundsX = maxPlayerX - minPlayerX;
		float playerBoundsY = maxPlayerY - minPlayerY;
		
		// A rectangle wider than the screen gets taller to match: 100 wide by 50 tall is ratio 2
		// against 1.33, so the height becomes 100 / 1.33, about 75.2.
		if( playerBoundsX/playerBoundsY > aspectRatio ){
			playerBoundsY = playerBoundsX/aspectRatio;
		}
		
		
		// adjust Z depth of camera based on aspect bounds of players;
		float frustumCircle = playerBoundsY/2f/tanFOV;
		
		// Depth is the distance at which half the height fills half the field of view: with height
		// 75.2 and a 60 degree field, 37.6 / 0.577 puts the camera near z = -65.
		Vector3 lookPos = new Vector3( (minPlayerX+maxPlayerX)/2, (minPlayerY+maxPlayerY)/2, -frustumCircle);
		// Eases toward the target point over about 1.23 seconds instead of snapping.
		transform.position = Vector3.SmoothDamp(transform.position, lookPos, ref velocity, 1.23f);
	}
	/// <summary>
	/// Returns the smallest minimum X or Y of the given level groups.
	/// </summary>
	/// <returns>
	/// The minimum.
	/// </returns>
	/// <param name='levelGroups'>
	/// Level groups.
	/// </param>
	float calculateMin(List<levelGroup> levelGroups, bool x){
		float min = float.MaxValue;
		foreach(levelGroup lG in levelGroups){
			if(x){
				if(lG.minX.x < min){
					min = lG.minX.x;
				}
			}
			else{
				if(lG.minY.y < min){
					min = lG.minY.y;
				}
			}	
		}
		return min;
	}
	/// <summary>
	/// Mirrors calculateMin over maxX.x or maxY.y.
	/// </summary>
	float calculateMax(List<levelGroup> levelGroups, bool x){
		float max = float.MinValue;
		foreach(levelGroup lG in levelGroups){
			if(x){
				if(max < lG.maxX.x){
					max = lG.maxX.x;
				}
			}
			else{
				if(max < lG.maxY.y){
					max = lG.maxY.y;
				}
			}	
		}
		return max;
	}
	/// <summary>
	/// A group holding both targets is still added only once, because the positions are tested
	/// together per group.
	/// </summary>
	List<levelGroup> FindPlayerGroups(List<GameObject> groups, Vector3 mitsiPos, Vector3 halPos){
		List <levelGroup> returnGroups = new List<levelGroup>();
		foreach(GameObject g in groups){
			levelGroup lG = g.GetComponent<levelGroup>();
			if(inGroup(mitsiPos,lG) || inGroup(halPos,lG)){
				returnGroups.Add(lG);
			}
			
		}
		return returnGroups;
	}
	List<levelGroup> FindPlayerGroups(List<GameObject> groups, Vector3 charPos){
		
		List <levelGroup> returnGroups = new List<levelGroup>();
		foreach(GameObject g in groups){
			levelGroup lG = g.GetComponent<levelGroup>();
			if(inGroup(charPos,lG)){
				returnGroups.Add(lG);
			}
		}
		return returnGroups;
	}
	/// <summary>
	/// Bounds are inclusive, and only the x of minX and maxX and the y of minY and maxY are
	/// compared.
	/// </summary>
	bool inGroup(Vector3 charPos, levelGroup lvlGroup){
		if(charPos.x >= lvlGroup.minX.x && charPos.x <= lvlGroup.maxX.x
			&& charPos.y >= lvlGroup.minY.y && charPos.y <= lvlGroup.maxY.y){
			return true;
		}
		return false;
	}
	List<Transform> FindNearestPOI(List<GameObject> groups, Vector3 position) {
		float nearestDist = float.MaxValue;
		GameObject nearestOfTheNearest = gameObject;
		List<Transform> posses = new List<Transform>();
		foreach(GameObject poss in groups){
			Vector3 avg = poss.GetComponent<levelGroup>().average;

			float distance = Vector3.Distance(position, avg);
			if(distance < nearestDist){
				nearestDist = distance;
				nearestOfTheNearest = poss;
			}	
		}
		if(nearestOfTheNearest != gameObject){
			foreach(Transform child in nearestOfTheNearest.GetComponent<levelGroup>().children){
				posses.Add(child);
			}
		}
		
		return posses;
	}
	/// <summary>
	/// Linear scan by distance to each group's average. With no groups it returns this camera's own
	/// GameObject.
	/// </summary>
	GameObject FindNearestPOIGroup(List<GameObject> groups, Vector3 position) {
		float nearestDist = float.MaxValue;
		GameObject nearestOfTheNearest = gameObject;
		foreach(GameObject poss in groups){
			Vector3 avg = poss.GetComponent<levelGroup>().average;

			float distance = Vector3.Distance(position, avg);
			if(distance < nearestDist){
				nearestDist = distance;
				nearestOfTheNearest = poss;
			}	
		}
		return nearestOfTheNearest;
	}
	/// <summary>
	/// charID 1 sets halstein and 2 sets mitsi; any other value does nothing.
	/// </summary>
	public void SetFollowTarget(Transform t, int charID){
		if( charID == 1){
			halstein = t;				
		}
		if( charID == 2 ){
			mitsi = t;
		}
	}
		
}
