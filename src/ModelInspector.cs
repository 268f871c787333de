/*
 * Renders prefabs into 256x256 RenderTextures with a camera that stays disabled and draws only
 * when DoInspector calls Render. A model is placed at the origin of pivot after the earlier
 * children are destroyed, so each render shows one model. DoInspectorVehicles runs this over
 * several resource paths, one per frame, hands each texture to RTManager, then Stop destroys the
 * inspector object.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[ExecuteInEditMode]
public class ModelInspector : MonoBehaviour
{
	public Transform trans;
	public Transform rot;

	public Transform pivot;

	Camera cam;

	public static ModelInspector current { get; private set; }
	void Awake()
	{
		current = this;

		cam = GetComponent<Camera>();
        cam.enabled = false;
	}
	void OnDestroy()
	{
		current = null;
	}

	public void RemoveAllInspectingChildren()
	{
		// Children are gathered before DetachChildren, since detaching empties pivot and the
		// indices could no longer reach them.
		List<GameObject> children = new List<GameObject>();

		for (int i = 0; i < pivot.childCount; i++)
		{
			children.Add(pivot.GetChild(i).gameObject);
		}

		pivot.DetachChildren();

		foreach (GameObject go in children) {
			DestroyImmediate(go);
		}
	}

	public void InspectorVehicles(string uris)
	{
		StartCoroutine(DoInspectorVehicles(uris));
	}

	public IEnumerator DoInspectorVehicles(string uris)
	{
		// Paths are separated by colons, so "A:B" inspects two models.
		string[] uriArray = uris.Split(':');
		
		// 获取所有需要显示模型 取消刚体 生成RenderTexture
		foreach (var uri in uriArray)
		{
			var go = Instantiate(ResMgr.LoadObject(uri) as GameObject);
			var rb = go.GetComponent<Rigidbody>();
			// Kinematic, so physics does not move the model while it is being shown.
			if (rb != null) rb.isKinematic = true;

			// 获取一张RenderTexture
			var rtImage = DoInspector(go, false);

			if (rtImage != null) {
				InstanceTemplate<RTManager>.instance.AddRenderTexture(rtImage);
			}

			yield return null;
		}
	
		Stop();
	}

	public RenderTexture DoInspector(GameObject objectToInspect, bool useTemporary = true)
	{
		if (objectToInspect != null) {
			RemoveAllInspectingChildren();

			objectToInspect.transform.SetParent(pivot, false);
			objectToInspect.transform.localPosition = Vector3.zero;
		}
		
		cam.clearFlags = CameraClearFlags.Color;
		cam.backgroundColor = Color.clear;
		// Temporary textures come from Unity's pool; the non-temporary kind is used for textures
		// that RTManager keeps.
		RenderTexture rt = useTemporary ?
			RenderTexture.GetTemporary(256, 256, 24, RenderTextureFormat.ARGB32) :
			new RenderTexture(256, 256, 24, RenderTextureFormat.ARGB32);
		cam.targetTexture = rt;

		cam.Render();
		// Cleared so that later renders by this camera do not draw over the returned texture.
		cam.targetTexture = null;

		return rt;
	}

	public void SetPosition(Vector3 pos)
	{
		trans.localPosition = pos;
	}

	public void SetRotation(Vector3 euler)
	{
		rot.localRotation = Quaternion.Euler(euler);
	}

	public void SetFov(float fov)
	{
		cam.fieldOfView = fov;
	}

	public void SetFarClipPlane(float far) {
		cam.farClipPlane = far;
	}

	public static void Create()
	{
		GameObject g = GameObject.FindGameObjectWithTag("ModelInspector");

		if (g != null)
			DestroyImmediate(g);

		g = Instantiate(ResMgr.LoadObject("Utils/P_ModelInspector") as GameObject);
	}

	public static void Stop()
	{
		GameObject g = GameObject.FindGameObjectWithTag("ModelInspector");

		if (g != null)
			DestroyImmediate(g);
	}
}
