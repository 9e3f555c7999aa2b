/*
 * Builds two strip meshes, one per player, from drawing input and keeps them in step over the
 * network. On the owning client, Draw gets points from the touch manager and sends a buffered RPC
 * each time the pointer moves past a minimum distance. On every client, lockSegment turns that RPC
 * into a segment with two edge vertices and a collider, and trims the oldest segments when a line
 * grows too long. Each frame, collapseMesh rebuilds both meshes from the per-player segment lists.
 */
using UnityEngine;
using System.Collections.Generic; //for LinkedList type
using System.Linq; //for count extension method

public class SplitPoolLines : IDrawReceiver {
	
	public MeshFilter[] meshFilters = new MeshFilter[2];
	private TouchManager touchInput;
	private Mesh[] meshes = new Mesh[2];
	
	private float lineThickness = 1f;

	// This represents the distance between when the mouse is registered as down and the first line segment
	private float minSegDistance = 1.5f;

	private float maxLineDistance = 18f;
	
	private Quaternion rightTurn;
	private PhotonView myPV;
	private Vector3 oldPos;

	/// <summary>
	/// One list per player, oldest first; the first segment of a stroke has no triangles, and each
	/// later segment's triangles join it to the two vertices before it.
	/// </summary>
	private LinkedList<lineSeg>[] curLines = new LinkedList<lineSeg>[2];
	
	/// <summary>
	/// Running sum of segment lengths per player, compared with maxLineDistance to decide trimming.
	/// </summary>
	private float[] currentLineLengths = new float[2];
	private bool newLine = true;

	private int localPlayer;
	private int[] lineLayers;

	//data saved per line segment
	private class lineSeg {
		public Vector3 centerPoint;
		/// <summary>
		/// Two vertices, one on each side of centerPoint, forming the strip's edge at that point.
		/// </summary>
		public Vector3[] vertices;
		public Vector2[] uvs;
		public int[] localTriangles;  //relative to the vertices in this SEGMENT, not total vertices of all segments
		
		public float length;
		
		public GameObject segCollider;
		
		public float spawnTime;

		public lineSeg(Vector3 center, float time){
			centerPoint = center;
			vertices = new Vector3[]{center, center};
			uvs = new Vector2[]{Vector2.zero, Vector2.zero};
			localTriangles = null;
			length = 0;
			segCollider = null;
			spawnTime = time;
		}
		public lineSeg(Vector3 center, GameObject collider, float time){
			centerPoint = center;
			vertices = new Vector3[]{center, center};
			uvs = new Vector2[]{Vector2.zero, Vector2.zero};
			localTriangles = null;
			length = 0;
			segCollider = collider;
			spawnTime = time;
		}
		public lineSeg(Vector3 center, int[] tris, float time){
			centerPoint = center;
			vertices = new Vector3[]{center, center};
			uvs = new Vector2[]{Vector2.zero, Vector2.zero};
			localTriangles = tris;
			length = 0;
			segCollider = null;
			spawnTime = time;
		}
		public lineSeg(Vector3 center, int[] tris, GameObject collider, float time){
			centerPoint = center;
			vertices = new Vector3[]{center, center};
			uvs = new Vector2[]{Vector2.zero, Vector2.zero};
			localTriangles = tris;
			length = 0;
			segCollider = collider;
			spawnTime = time;
		}
		public lineSeg(Vector3 c, Vector3[] verts, Vector2[] uvs, int[] tris, float time){
			centerPoint = c;
			vertices = verts;
			this.uvs = uvs;
			localTriangles = tris;
			length = 0;
			segCollider = null;
			spawnTime = time;
		}
		public lineSeg(Vector3 c, Vector3[] verts, Vector2[] uvs, int[] tris, GameObject collider, float time){
			centerPoint = c;
			vertices = verts;
			this.uvs = uvs;
			localTriangles = tris;
			length = 0;
			segCollider = collider;
			spawnTime = time;
		}
		
		/// <summary>
		/// Texture coordinates come from viewport space scaled by aspect, so on a 16:9 screen x
		/// runs from 0 to about 1.78.
		/// </summary>
		public void updateUV(){
			int i;
			
			for(i = 0; i < 2; i++){
				uvs[i] = Camera.main.WorldToViewportPoint(vertices[i]);
				uvs[i].x *= Camera.main.aspect;
			}
		}
	}
  
	void Awake(){
		// Index 0 is the player with ID 1 (see below), so each player's colliders go on the layer
		// named for the other player.
		lineLayers = new int[2]{LayerMask.NameToLayer("Player 2 Line"), LayerMask.NameToLayer("Player 1 Line")};
      meshes[0] = meshFilters[0].mesh;
		meshes[1] = meshFilters[1].mesh;
		curLines[0] = new LinkedList<lineSeg>();
		curLines[1] = new LinkedList<lineSeg>();
		myPV = photonView;
		// Player IDs 1 and 2 become indices 0 and 1; lockSegment ignores any other index.
		localPlayer = PhotonNetwork.player.ID - 1;
	}

	void Start(){
		rightTurn = Quaternion.AngleAxis(90, Vector3.forward);
		touchInput = GameObject.Find("TouchManager").GetComponent<TouchManager>();
		touchInput.registerDrawReceiver(this);
	}
	
	void Update() 
	{	   
		// Only the owner polls input and so sends segments, but every client rebuilds its meshes.
		if( myPV.isMine )
		{
			touchInput.UpdateOnce();
		}
      collapseMesh();
	}

	public override void ClearLine()
	{
	}
	public override void Draw(Vector3 position, bool startLine){ 
		if(startLine){
    		// A new stroke measures from the touch point, so its first segment is sent only after
    		// the pointer moves past minSegDistance.
    		oldPos = position;
			newLine = true;
		}
      
		float dist = Vector3.Distance(oldPos, position);
		if(dist > minSegDistance){
			// Buffered so later joiners replay every segment; the player index lets each client
			// put it in the right list.
			myPV.RPC("lockSegment", PhotonTargets.AllBuffered, oldPos, position, dist, newLine, localPlayer, PhotonNetwork.time);
			
			oldPos = position;
			newLine = false;
		}
    }

	public override void EndDraw()
	{
	}

	[RPC]
    private void lockSegment(Vector3 start, Vector3 end, float distance, bool firstSegment, int player, double timestamp){ 
		lineSeg prevSeg;
		lineSeg beginSeg;
		
		if(player < 0 || player >= curLines.Length || player >= lineLayers.Length){
			return;
		}
		// A continuation with no existing line has nothing to join onto, so it is dropped.
		if(!firstSegment && curLines[player].Last == null){
			return;
		}
		// The distance is recomputed from the endpoints rather than taken from the argument.
		distance = Vector3.Distance(start, end);
		
      if(firstSegment){
			// Start segment of a stroke: the direction and outputs are both reversed, so its
			// vertices keep the same sides as later segments, and it has no triangles, leaving
			// strokes in the same list unjoined.
			prevSeg = new lineSeg(start, (float)timestamp);
			//get the vertex points
			generateVerts(end, start, out prevSeg.vertices[1], out prevSeg.vertices[0]);
			prevSeg.updateUV();
			
			//add to the end of the list (and save a reference on the end)
			curLines[player].AddLast(prevSeg);
		}else{
			// get last one
			prevSeg = curLines[player].Last.Value;
		}
		
		//make a new gameobject, set up it's positions + add the LineCollider script
      GameObject newSeg = new GameObject("lineCollider", typeof(LineCollider));
      LineCollider newSegScript = newSeg.GetComponent<LineCollider>();
      // The collider's half-thickness matches the strip's half-width.
      newSegScript.SetupCollider(start, end, lineThickness * 0.5f, distance);
		newSegScript.SetLayer(lineLayers[player]);
      
      //save the references if point exists and the last one has a collider
      if(curLines[player].Last.Value.segCollider != null){
		  newSegScript.SetPrev(curLines[player].Last.Value.segCollider.GetComponent<LineCollider>());
		}
      
		//create the triangle segment
      lineSeg curSeg = new lineSeg(end, new int[6]{-1, -2, 0, -1, 0, 1}, newSeg, (float)timestamp);
		
		//get the positions and save the data
      generateVerts(start, end, out curSeg.vertices[0], out curSeg.vertices[1]);
		// Triangle offsets -2 and -1 reach the previous segment's vertices and 0, 1 this one's,
		// forming two triangles that span the step.
		curSeg.updateUV();
      
      curLines[player].AddLast(curSeg);
		
		// A segment's length is the step leading out of it, so trimming the head subtracts exactly
		// that step.
		prevSeg.length = distance;
		currentLineLengths[player] += distance;
		
		// With maxLineDistance 18 and 2-unit steps, the tenth step makes 20, one head is dropped
		// and the total falls to 18.
		while(currentLineLengths[player] > maxLineDistance && curLines[player].Count > 1){
			//remove the start points, destroy the object
			LinkedListNode<lineSeg> first = curLines[player].First;
			lineSeg firstValue = first.Value;
			
			currentLineLengths[player] -= firstValue.length;
			
			//this is in case the line is in the process of being erased already
			first.Next.Value.localTriangles = null;
			
         curLines[player].RemoveFirst();
         
         // The new head has lost its triangles, and its collider is destroyed because the step it
         // closed no longer has a start.
         Destroy(curLines[player].First.Value.segCollider);
		}
	}
	
    void collapseMesh(){
      int i;
		
      for(i = 0; i < 2; i++){
			meshes[i].Clear();
			
			// Every segment adds two vertices, but only segments with triangles add six indices.
			int vertCount = curLines[i].Count * 2;
			int triCount = curLines[i].Count(ls => ls.localTriangles != null) * 6; //see http://stackoverflow.com/questions/766250/count-with-predicate
			
			Vector3[] newVertices = new Vector3[vertCount];
			Vector2[] newUVs = new Vector2[vertCount];
			int[] newTriangles = new int[triCount];
			
			int curVert = 0;
			int curTri = 0;
			
			foreach(lineSeg iter in curLines[i]){
				int j;
				
				//add vertices and uvs
				for(j = 0; j < iter.vertices.Length; j++){
					newVertices[j + curVert] = iter.vertices[j];
					newUVs[j + curVert] = iter.uvs[j];
				}
				
				//add triangles
				if(iter.localTriangles != null){
					for(j = 0; j < iter.localTriangles.Length; j++){
						// Indices are shifted by the vertices already written, e.g. with curVert
						// 4, the offsets -2,-1,0,-1,0,1 become 2,3,4,3,4,5.
						newTriangles[j + curTri] = iter.localTriangles[j] + curVert;
					}

                  curTri += iter.localTriangles.Length;
              }
				
				curVert += iter.vertices.Length;
			}
			
			//update the mesh
         meshes[i].vertices = newVertices;
         meshes[i].uv = newUVs;
         // Vertices are assigned after Clear and before triangles so that every index falls inside
         // the vertex array.
         meshes[i].triangles = newTriangles;
         meshes[i].RecalculateNormals();
		}
    }

    /// <summary>
    /// Gives the points half a thickness either side of end, square to the direction in the XY
    /// plane. For example, begin (0,0,0), end (2,0,0) and thickness 1 give left (2,0.5,0) and right
    /// (2,-0.5,0). If the two points are equal, the direction is zero and both outputs equal end.
    /// </summary>
    void generateVerts(Vector3 begin, Vector3 end, out Vector3 left, out Vector3 right){
		Vector3 perp = end - begin;
		//normalize the direction vector
		perp = Vector3.Normalize(perp);
		
		//get the perpendicular vector
		perp = rightTurn * perp;
		perp *= lineThickness * 0.5f;
		
		left = end + perp;
		right = end - perp;
    }
}
