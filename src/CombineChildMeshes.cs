/*
 * At Start, merges the meshes of this object and its children into one new mesh. Each piece keeps
 * its world placement through its localToWorldMatrix, and the source renderers are hidden so only
 * the combined mesh shows.
 */
using UnityEngine;

[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]

public class CombineChildMeshes : MonoBehaviour {

	// Use this for initialization
	void Start () {
		MeshFilter[] meshFilters = GetComponentsInChildren<MeshFilter>();
		CombineInstance[] combine = new CombineInstance[meshFilters.Length];
		
		int i = 0;
		while (i < meshFilters.Length) {
			combine[i].mesh = meshFilters[i].mesh;
			combine[i].transform = meshFilters[i].transform.localToWorldMatrix;
			meshFilters[i].renderer.enabled = false;
			
			i++;
		}
		transform.GetComponent<MeshFilter>().mesh = new Mesh();
		transform.GetComponent<MeshFilter>().mesh.CombineMeshes(combine);
		// Needed because the loop also disabled this object's own renderer.
		transform.renderer.enabled = true;
	}
}
