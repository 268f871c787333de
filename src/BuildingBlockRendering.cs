/*
 * Gives each of a block's three faces (FaceX, FaceY, FaceZ) its own material copy. Each frame, it
 * writes the face's world scale and a per-axis UV vector into that material. With
 * ExecuteInEditMode it also runs in the editor. If FaceX is missing, the component does nothing.
 */
using UnityEngine;

[ExecuteInEditMode]
public class BuildingBlockRendering : MonoBehaviour {

	private Transform faceX;
	private Transform faceY;
	private Transform faceZ;

	private Material materialX;
	private Material materialY;
	private Material materialZ;

	/// <summary>
	/// Written each frame to _UVScale on the matching face's material.
	/// </summary>
	public Vector4 UVScaleX = new Vector4(1,1,0,0);
	public Vector4 UVScaleY = new Vector4(1,1,0,0);
	public Vector4 UVScaleZ = new Vector4(1,1,0,0);

	void  Awake () {
		faceX = transform.Find("FaceX");
		if (faceX == null)
		{
			return;
		}

		MeshRenderer renderer = faceX.GetComponent<MeshRenderer>();
		// Copies the material so that per-block values don't change the shared asset other blocks
		// use.
		materialX = new Material(renderer.sharedMaterial);
		renderer.sharedMaterial = materialX;

		// Once FaceX is found, FaceY and FaceZ are expected to exist too.
		faceY = transform.Find("FaceY");
		renderer = faceY.GetComponent<MeshRenderer>();
		materialY = new Material(renderer.sharedMaterial);
		renderer.sharedMaterial = materialY;

		faceZ = transform.Find("FaceZ");
		renderer = faceZ.GetComponent<MeshRenderer>();
		materialZ = new Material(renderer.sharedMaterial);
		renderer.sharedMaterial = materialZ;
	}

	void  Update () {
		if (faceX == null)
		{
			return;
		}

		// lossyScale is the face's world scale, including parent scaling.
		materialX.SetVector("_Scale", faceX.lossyScale);
		materialX.SetVector("_UVScale", UVScaleX);

		materialY.SetVector("_Scale", faceY.lossyScale);
		materialY.SetVector("_UVScale", UVScaleY);

		materialZ.SetVector("_Scale", faceZ.lossyScale);
		materialZ.SetVector("_UVScale", UVScaleZ);
	}
}
