/*
 * Builds one networked ribbon line from pointer positions. Draw turns each move longer than
 * minSegDistance into a buffered lockSegment RPC. On every client, lockSegment appends a node to
 * curLine holding two edge vertices, quad indices and a LineCollider, then drops nodes from the
 * front while the summed length exceeds maxLineDistance. Update rebuilds the whole mesh from
 * curLine each frame, so the list is the only state the mesh depends on. Only the client whose
 * Photon player ID is 3 registers for touch input.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class CommanderLineRenderer : IDrawReceiver
{
	private float lineThickness = 1f;
	private float minSegDistance = 1.5f;
	/// <summary>
	/// Cap on currentLineLength, the sum of node lengths; lockSegment trims from the start of the
	/// line until the total is at or below it.
	/// </summary>
	private float maxLineDistance = 27f;
	private TouchManager touchInput;
	private Mesh mesh;
	/// <summary>
	/// Nodes, oldest first; each adds two vertices, and a node with triangles adds one quad joining
	/// it to the node before.
	/// </summary>
	private LinkedList<lineSeg> curLine;
	private float currentLineLength;
	private bool newLine = true;
	private Quaternion rightTurn;
	private PhotonView myPV;
	private Vector3 oldPos;
	private int localPlayer;

	private void Awake ()
	{
		this.curLine = new LinkedList<lineSeg> ();
		myPV = photonView;
	}

	void Start ()
	{
		mesh = GetComponent<MeshFilter> ().mesh;
		rightTurn = Quaternion.AngleAxis (90.0f, Vector3.forward); 
		
		if (PhotonNetwork.player.ID == 3) {
			touchInput = GameObject.Find ("TouchManager").GetComponent<TouchManager> ();
			touchInput.registerDrawReceiver (this);
		}
	}

	void Update ()
	{
		if (PhotonNetwork.player.ID == 3) {
			touchInput.UpdateOnce ();
		}
		collapseMesh ();
	}

	//unused
	public override void ClearLine ()
	{
	}

	/// <summary>
	/// Example with minSegDistance 1.5: a start at (0,0) sends nothing and a move to (1,0) sends
	/// nothing; a move to (2,0) sends segment (0,0)-(2,0) and makes (2,0) the next start.
	/// </summary>
	public override void Draw (Vector3 position, bool startLine)
	{
		if (startLine) {
			oldPos = position;
			newLine = true;
		}
		
		float distance = Vector3.Distance (oldPos, position);
		if (distance > minSegDistance) {
			// AllBuffered runs lockSegment on every client, this one included, and replays it to
			// clients that join later, so all copies build the same list.
			myPV.RPC ("lockSegment", PhotonTargets.AllBuffered, oldPos, position, distance, newLine, PhotonNetwork.time);
			oldPos = position;
			newLine = false;
		}
	}

	public override void EndDraw ()
	{
	}

	[RPC]
	void lockSegment (Vector3 start, Vector3 end, float distance, bool firstSegment, double timestamp)
	{
		// The received distance is replaced by one computed from the endpoints; a NaN or infinite
		// result drops the segment.
		distance = Vector3.Distance (start, end);
		if (float.IsNaN (distance) || float.IsInfinity (distance))
			return;
		if (!firstSegment && curLine.Count == 0)
			return;

		lineSeg prevLastSegment;
		// Passing end and start reversed and swapping the outputs gives the cap the same
		// left/right vertex order as nodes built from start to end.
		if (firstSegment) {
			prevLastSegment = new lineSeg (start, (float)timestamp);
			generateVerts (end, start, out prevLastSegment.vertices [1], out prevLastSegment.vertices [0]);
			
			//replacing prev last segment with one that's has correct length
			prevLastSegment.updateUV ();
			
			curLine.AddLast (prevLastSegment);
		} else {
			prevLastSegment = curLine.Last.Value;
		}
		
		GameObject newLineColliderHolder = new GameObject ("lineCollider", typeof(LineCollider));
		LineCollider newLineCollider = newLineColliderHolder.GetComponent<LineCollider> ();
		newLineCollider.SetupCollider (start, end, lineThickness / 2.0f, distance);
		
		if (curLine.Last.Value.segCollider != null)
			newLineCollider.SetPrev (curLine.Last.Value.segCollider.GetComponent<LineCollider> ());
			
		//add new segment to end of list, previously unconnected with mesh, with collider
		lineSeg newLastSegment = new lineSeg (end, new int[]{-1,-2,0,-1,0,1}, newLineColliderHolder, (float)timestamp);
		generateVerts (start, end, out newLastSegment.vertices [0], out newLastSegment.vertices [1]);
		newLastSegment.updateUV ();
		curLine.AddLast (newLastSegment);
		
		//update length of segment and total line
		prevLastSegment.length = distance;
		currentLineLength += distance;
		
		//loop to clean up longer lines that exceed max length
		while (currentLineLength > maxLineDistance) {
			LinkedListNode<lineSeg> first = curLine.First;
			lineSeg nextFirstSegment = first.Value;
			currentLineLength -= nextFirstSegment.length;
			first.Next.Value.localTriangles = null;	//destroy connection to undrawn portion of mesh
			curLine.RemoveFirst ();	//remove first item from line list
			Destroy (curLine.First.Value.segCollider);	//destroy next first item collider
		}
	}
	
	//Slow method to recalculate every vertex and triangle every update for the entire mesh
	void collapseMesh ()
	{
		mesh.Clear ();
		int totalVerts = curLine.Count * 2;//refers to all vertexes in line
		int totalTris = curLine.Count (ls => ls.localTriangles != null) * 6;//refers to vertexes with renderable triangles attached
		Vector3[] cur = new Vector3[totalVerts];
		Vector2[] uvs = new Vector2[totalVerts];
		int[] newTriangles = new int[totalTris];
		// Example: nodes [cap, a, b] take vertices 0-5; a at j=2 gives 1,0,2,1,2,3 and b at j=4
		// gives 3,2,4,3,4,5.
		int j = 0;	//mesh vert offset
		int k = 0;	//triangle offset
		
		foreach (lineSeg ls in curLine) {
			//merge vertices and uvs
			for (int i = 0; i < ls.vertices.Length; i++) {
				cur [i + j] = ls.vertices [i];
				uvs [i + j] = ls.uvs [i];
			}
			
			//adjust local triangles if this lineseg has any
			if (ls.localTriangles != null) {
				for (int i = 0; i < ls.localTriangles.Length; i++) {
					newTriangles [i + k] = ls.localTriangles [i] + j;
				}
				k += ls.localTriangles.Length;
			}
			
			j += ls.vertices.Length;
		}
	
		//assign new data to mesh
		mesh.vertices = cur;
		mesh.uv = uvs;
		mesh.triangles = newTriangles;
		mesh.RecalculateNormals ();
	}

	/// <summary>
	/// Both points sit at end, offset by half the thickness along the direction turned 90 degrees
	/// about Z: begin (0,0,0), end (2,0,0) and thickness 1 give left (2,0.5,0) and right
	/// (2,-0.5,0).
	/// </summary>
	void generateVerts (Vector3 begin, Vector3 end, out Vector3 left, out Vector3 right)
	{
		Vector3 lineVect = end - begin;
		lineVect = Vector3.Normalize (lineVect);
		
		Vector3 normVect = rightTurn * lineVect;
		normVect *= lineThickness * 0.5f;
		
		left = end + normVect;
		right = end - normVect;
	}

	private class lineSeg
	{
		public Vector3 centerPoint;
		public Vector3[] vertices;
		public Vector2[] uvs;
		public int[] localTriangles;
		public float length;
		public GameObject segCollider;
		public float spawnTime;
		
		public lineSeg (Vector3 center, float time)
		{
			this.centerPoint = center;
			this.vertices = new Vector3[2]{center, center};
			this.uvs = new Vector2[2]{Vector2.zero, Vector2.zero};
			this.localTriangles = null;
			this.length = 0.0f;
			this.segCollider = null;
			this.spawnTime = time;
		}
		public lineSeg (Vector3 center, GameObject collider, float time)
		{
			this.centerPoint = center;
			this.vertices = new Vector3[2]{center, center};
			this.uvs = new Vector2[2]{Vector2.zero, Vector2.zero};
			this.localTriangles = null;
			this.length = 0.0f;
			this.segCollider = collider;
			this.spawnTime = time;
		}

		public lineSeg (Vector3 center, int[] tris, float time)
		{
			this.centerPoint = center;
			this.vertices = new Vector3[2]{center, center};
			this.uvs = new Vector2[2]{Vector2.zero, Vector2.zero};
			this.localTriangles = tris;
			this.length = 0.0f;
			this.segCollider = null;
			this.spawnTime = time;
		}

		public lineSeg (Vector3 center, int[] tris, GameObject collider, float time)
		{
			this.centerPoint = center;
			this.vertices = new Vector3[2]{center, center};
			this.uvs = new Vector2[2]{Vector2.zero, Vector2.zero};
			this.localTriangles = tris;
			this.length = 0.0f;
			this.segCollider = collider;
			this.spawnTime = time;
		}

		public lineSeg (Vector3 c, Vector3[] verts, Vector2[] uvs, int[] tris, float time)
		{
			this.centerPoint = c;
			this.vertices = verts;
			this.uvs = uvs;
			this.localTriangles = tris;
			this.length = 0.0f;
			this.segCollider = null;
			this.spawnTime = time;
		}

		public lineSeg (Vector3 c, Vector3[] verts, Vector2[] uvs, int[] tris, GameObject collider, float time)
		{
			this.centerPoint = c;
			this.vertices = verts;
			this.uvs = uvs;
			this.localTriangles = tris;
			this.length = 0.0f;
			this.segCollider = collider;
			this.spawnTime = time;
		}

		/// <summary>
		/// Main-camera viewport coordinates with x scaled by the aspect ratio, so the texture stays
		/// fixed to the screen at equal scale on both axes.
		/// </summary>
		public void updateUV ()
		{
			for (int i = 0; i < 2; i++) {
				this.uvs [i] = Camera.main.WorldToViewportPoint (this.vertices [i]);
				this.uvs [i].x *= Camera.main.aspect;
			}
		}
	}
}
