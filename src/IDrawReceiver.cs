/*
 * Draw target: Draw adds a point, with startLine set on a stroke's first point.
 */
using UnityEngine;

public abstract class IDrawReceiver : Photon.MonoBehaviour {
	public abstract void Draw(Vector3 position,bool startLine);
	public abstract void ClearLine();
	public abstract void EndDraw();
}
