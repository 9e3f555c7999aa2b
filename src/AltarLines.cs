/*
 * Builds two networked freehand lines, one per player, as ribbon meshes with a collider per
 * segment. The owning client polls touch input each frame. Draw turns movement past a minimum step
 * into a buffered lockSegment RPC, so every client appends the same point to that player's linked
 * list and trims the oldest points once the summed length passes a cap. ClearLine starts a
 * coroutine on all clients that eats the line from its start at a fixed speed. Every frame,
 * collapseMesh rebuilds each player's mesh from its list, joining each point to the one before it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class AltarLines : IDrawReceiver
{
	
	//Audio Stuff
	public AudioSource startDraw;
	public AudioSource continueDraw;
	public AudioClip startDr;
	public AudioClip keepDr;
	
	private TouchManager touchInput;
	
	private Quaternion rightTurn;
	
	/// <summary>
	/// One mesh per player index. Awake takes each filter's mesh instance, which collapseMesh
	/// refills every frame.
	/// </summary>
	public MeshFilter[] meshFilters = new MeshFilter[2];
	private Mesh[] meshes = new Mesh[2];

	float lineThickness = 1.0f;
	
	/// <summary>
	/// A touch must move more than this from the last locked point before a segment is sent.
	/// </summary>
	float minSegDistance = 1.5f;
	
	/// <summary>
	/// Cap on each player's summed segment length; past it, points are dropped from the start of
	/// the line.
	/// </summary>
	float maxLineDistance = 18.0f;
	
	/// <summary>
	/// Per player, the line's points in drawing order, with several strokes in one list; indices 0
	/// and 1 are actors 1 and 2 (see localPlayer).
	/// </summary>
	LinkedList<lineSeg>[] curLines = new LinkedList<lineSeg>[2];
	/// <summary>
	/// Sum of the length fields of that player's points, kept in step by lockSegment and
	/// LineCleanup.
	/// </summary>
	float[] currentLineLengths = new float[2];
	/// <summary>
	/// Per-player counter that lockSegment bumps; a running LineCleanup compares it with the value
	/// it started with to learn that it was overtaken.
	/// </summary>
	int[] cleanupRuns = new int[2];

	PhotonView myPV;
	
	Vector3 oldPos;
	
	bool newLine = true;

	int localPlayer;
	int lineLayer;
	
	void Awake()
	{
		lineLayer = LayerMask.NameToLayer("Line Collider");
		
		meshes[0] = meshFilters[0].mesh;
		meshes[1] = meshFilters[1].mesh;
		
		curLines[0] = new LinkedList<lineSeg>();
		curLines[1] = new LinkedList<lineSeg>();

		myPV = this.photonView;
		// Actor IDs start at 1, so actor 1 draws into index 0 and actor 2 into index 1.
		localPlayer = PhotonNetwork.player.ID-1;
	}

	// Use this for initialization
	void Start () {
		rightTurn = Quaternion.AngleAxis(90, Vector3.forward);
		
		touchInput = GameObject.Find("TouchManager").GetComponent<TouchManager>();
		
		touchInput.registerDrawReceiver(this);
	}
	
	// Update is called once per frame
	void Update () {
		// Only the instance this client owns reads touch input and the others change only through
		// RPCs, yet every instance rebuilds its meshes.
		if(myPV.isMine)
		{
			touchInput.UpdateOnce();
		}
		collapseMesh();
	}
	
	//When the touch input has a valid position
	public override void Draw(Vector3 position, bool startLine)
	{
		if(startLine)
		{
			// A new stroke restarts measuring from the touch point, so this call sends nothing
			// (distance 0) and the first segment follows once the touch moves past minSegDistance.
			oldPos = position;
			
			newLine = true;
			
			if(!continueDraw.isPlaying)
			{
				continueDraw.PlayOneShot(startDr);
			}
		}
		
		float distance = Vector3.Distance(oldPos, position);
		
		if(distance > minSegDistance)
		{
			if(!continueDraw.isPlaying)
			{
				continueDraw.clip= keepDr;
				continueDraw.Play();
			}
			
			// AllBuffered also replays the segment to clients that join later; the sender's
			// network time becomes the points' spawn time.
			myPV.RPC("lockSegment", PhotonTargets.AllBuffered, oldPos, position, distance, newLine, localPlayer, PhotonNetwork.time);

			// The next segment starts where this one ended, not at the last raw touch position.
			oldPos = position;
			newLine = false;
		}
	}
	
	//When the touch is up
	public override void EndDraw()
	{
		continueDraw.Stop();
	}
	
	
	
	[RPC]
	void lockSegment(Vector3 start, Vector3 end, float distance, bool firstSegment, int player, double timestamp)
	{
		// Only players 1 and 2 have a line here; a later actor's segments are dropped.
		if (player < 0 || player >= curLines.Length)
			return;
		// New drawing cancels a running fade of this player's line, so a fresh line is not erased
		// while being drawn; the other player's fade goes on.
		cleanupRuns[player]++;
		// endA is the point the new segment starts from: a fresh head point for a new stroke,
		// otherwise the line's current last point.
		lineSeg endA;
		if(firstSegment)
		{
			endA = new lineSeg(start, (float)timestamp);
			// Arguments are reversed and outputs swapped so the head's vertices sit on the same
			// sides as endB's: for a segment along +x the normal is +y, so vertex 0 lands at start
			// + 0.5y, matching endB's vertex 0 at end + 0.5y.
			generateVerts(end, start, out endA.vertices[1], out endA.vertices[0]);
			endA.updateUV();

			curLines[player].AddLast(endA);
		}
		else
		{
			endA = curLines[player].Last.Value;
		}
		
		GameObject lineCol = new GameObject("lineCollider", typeof(LineCollider));
		LineCollider lContainer = lineCol.GetComponent<LineCollider>();
		lContainer.SetupCollider(start, end, lineThickness/2, distance);
        lContainer.SetLayer(lineLayer);
        // Links the new collider to the previous point's collider when there is one; a head point
        // has none, so a stroke's first collider gets no predecessor.
        if (curLines[player].Last.Value.segCollider != null)
        {
			lContainer.SetPrev(curLines[player].Last.Value.segCollider.GetComponent<LineCollider>());
		}
		
		// Triangle indices are relative to this point's first vertex: -2 and -1 are the previous
		// point's two vertices, so the two triangles form the quad between the points.
		lineSeg endB = new lineSeg(end, new int[] {-1, -2, 0, -1, 0, 1}, lineCol, (float)timestamp);
		generateVerts(start, end, out endB.vertices[0], out endB.vertices[1]);
		endB.updateUV();
		
		curLines[player].AddLast(endB);
		
		// Each point's length is the distance to the next point, so the last point holds 0 until
		// another segment follows it.
		endA.length = distance;
		this.currentLineLengths[player] += distance;
		// Example: at 17 units, a 2-unit segment makes 19; removing a head of length 2 brings the
		// total back to 17.
		while(this.currentLineLengths[player] > this.maxLineDistance)
		{
			LinkedListNode<lineSeg> delNode = curLines[player].First;
			lineSeg delSeg = delNode.Value;
			
			this.currentLineLengths[player] -= delSeg.length;
			
			// The point after the removed head becomes the new head, so it loses its triangles
			// (nothing before it to join) and, two lines on, its collider.
			delNode.Next.Value.localTriangles = null;
			
			curLines[player].RemoveFirst();
			
			Destroy(curLines[player].First.Value.segCollider);
		}
	}
	
	public override void ClearLine()
	{
		// Sent to all clients, not buffered; each client runs its own fade of this player's line.
		myPV.RPC("StartLineCleanup", PhotonTargets.All, localPlayer);
	}

	[RPC]
	public void StartLineCleanup(int player)
	{
		this.StartCoroutine("LineCleanup", player);
	}

	IEnumerator LineCleanup(int player)
	{
		// Token for this run; see cleanupRuns.
		int run = cleanupRuns[player];
		// Target length that shrinks by 30 units per second. Each frame, head points are removed
		// until the line is no longer than the target: an 18-unit line at 60 frames per second
		// loses about 0.5 units a frame and is gone in 0.6 seconds.
		float tempMaxLine = this.currentLineLengths[player];

		// Ends when the line is empty or its length reaches zero; the length is then reset to zero
		// in case a remainder was left over. A new segment of this player's line ends it early and
		// keeps the length.
		while(run == cleanupRuns[player] && this.currentLineLengths[player] > 0 && curLines[player].Count > 0)
		{
			while(this.currentLineLengths[player] > tempMaxLine && curLines[player].Count > 0)
			{
				LinkedListNode<lineSeg> firstNode = curLines[player].First;
				lineSeg first = firstNode.Value;
				
				currentLineLengths[player] -= first.length;
				
				if(firstNode.Next != null)
				{
					// Same head handover as in lockSegment; Next is checked here because the last
					// point may be removed.
					firstNode.Next.Value.localTriangles = null;
					Destroy(firstNode.Next.Value.segCollider);
				}
				curLines[player].RemoveFirst();
			}
			
			tempMaxLine -= Time.deltaTime * 30;
			if(tempMaxLine < 0)
				tempMaxLine = 0;
			
			yield return null;
		}
		
		if(run == cleanupRuns[player])
			this.currentLineLengths[player] = 0;
	}
	
	
	
	void collapseMesh()
	{
		
		// Runs for both players every frame, even when nothing changed.
		for(int player = 0; player < 2; player++ )
		{
			meshes[player].Clear();
			
			// Two vertices per point, and six indices per point that has triangles, which is every
			// point but the heads.
			int vertCount = curLines[player].Count * 2;
			int triCount = curLines[player].Count(ls => ls.localTriangles != null) * 6; 
			
			Vector3[] verts = new Vector3[vertCount];
			Vector2[] uvs = new Vector2[vertCount];
			Vector2[] uv2 = new Vector2[vertCount];
			int[] triangles = new int[triCount];
			
			int globalVertOffset = 0;
			int globaltriOffset = 0;
			// uv2.x runs from the total length at the first point down to 0 at the last, divided
			// by maxLineDistance: lengths 2, 3, 0 give 5/18, 3/18 and 0.
			float distFromStart = this.currentLineLengths[player];
			
			foreach (lineSeg seg in curLines[player])
			{
				for (int i = 0; i < seg.vertices.Length; i++)
				{
					verts[i+globalVertOffset] = seg.vertices[i];
					uvs[i+globalVertOffset] = seg.uvs[i];
					// uv2.y is 0 on each point's first vertex and 1 on its second, across the
					// ribbon.
					uv2[i+globalVertOffset] = new Vector2(distFromStart/maxLineDistance, (globalVertOffset+i)%2 == 0 ? 0 : 1);
				}
				if(seg.localTriangles != null)
				{
					for(int i = 0; i < seg.localTriangles.Length; i++)
					{
						// Adding this point's vertex offset makes the relative indices absolute,
						// so -2 and -1 land on the previous point's vertices.
						triangles[i+globaltriOffset] = seg.localTriangles[i] + globalVertOffset;
					}
					globaltriOffset += seg.localTriangles.Length;
				}
				
				globalVertOffset += seg.vertices.Length;
				distFromStart -= seg.length;
			}
			
			meshes[player].vertices = verts;
			meshes[player].uv = uvs;
			meshes[player].uv2 = uv2;
			meshes[player].triangles = triangles;
			meshes[player].RecalculateNormals();
		}

	}
	
	/// <summary>
	/// Places the two edge vertices at end, each half the thickness to one side of the begin-to-end
	/// direction rotated 90 degrees about z.
	/// </summary>
	private void generateVerts(Vector3 begin, Vector3 end, out Vector3 left, out Vector3 right)
	{
		Vector3 dir = end - begin;
		dir = Vector3.Normalize(dir);
		Vector3 lineNormal = rightTurn * dir;
		
		lineNormal = lineNormal * lineThickness * 0.5f;
		
		left = end + lineNormal;
		right = end - lineNormal;
	}
	
	//NEW CLASS THAT STORES A LINE SEGMENT
	
	private class lineSeg
	{
		/// <summary>
		/// Each lineSeg is one point of a line, holding the two edge vertices across it.
		/// </summary>
		public Vector3 centerPoint;
		public Vector3[] vertices;
		public Vector2[] uvs;
		/// <summary>
		/// Null on a head point; otherwise holds indices relative to this point's first vertex (see
		/// lockSegment).
		/// </summary>
		public int[] localTriangles;
		
		/// <summary>
		/// Distance from this point to the next one; 0 on the last point.
		/// </summary>
		public float length;
		
		public GameObject segCollider;
		
		public float spawnTime;
		
		public lineSeg(Vector3 center, float time)
		{
			centerPoint = center;
			vertices = new Vector3[] {center, center};
			uvs = new Vector2[] {Vector2.zero, Vector2.zero};
			localTriangles = null;
			length = 0;
			
			segCollider = null;
			spawnTime = time;
		}
		
		public lineSeg(Vector3 center, GameObject collider, float time)
		{
			centerPoint = center;
			vertices = new Vector3[] {center, center};
			uvs = new Vector2[] {Vector2.zero, Vector2.zero};
			localTriangles = null;
			length = 0;
			
			segCollider = collider;
			spawnTime = time;
		}
		
		public lineSeg(Vector3 center, int[] tris, float time)
		{
			centerPoint = center;
			vertices = new Vector3[] {center, center};
			uvs = new Vector2[] {Vector2.zero, Vector2.zero};
			localTriangles = tris;
			length = 0;
			
			segCollider = null;
			spawnTime = time;
		}
		public lineSeg(Vector3 center, int[] tris, GameObject collider, float time)
		{
			centerPoint = center;
			vertices = new Vector3[] {center, center};
			uvs = new Vector2[] {Vector2.zero, Vector2.zero};
			localTriangles = tris;
			length = 0;
			
			segCollider = collider;
			spawnTime = time;
		}
		
		public lineSeg(Vector3 c, Vector3[] verts, Vector2[] uvs, int[] tris, float time)
		{
			centerPoint = c;
			vertices = verts;
			this.uvs = uvs;
			localTriangles = tris;
			length = 0;
			
			segCollider = null;
			spawnTime = time;
		}
		
		public lineSeg(Vector3 c, Vector3[] verts, Vector2[] uvs, int[] tris, GameObject collider, float time)
		{
			centerPoint = c;
			vertices = verts;
			this.uvs = uvs;
			localTriangles = tris;
			length = 0;
			
			segCollider = collider;
			spawnTime = time;
		}

		public void updateUV()
		{
			for (int i = 0; i < 2; i++)
			{
				// Texture coordinates come from each vertex's position on the main camera's
				// viewport, with x scaled by the aspect ratio so both axes use the same unit; the
				// viewport z is dropped.
				uvs[i] = Camera.main.WorldToViewportPoint(vertices[i]);
				uvs[i].x = uvs[i].x * Camera.main.aspect;
			}
		}
	}
}
