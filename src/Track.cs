/*
 * Holds a baked, evenly sampled curve in local space and returns world-space samples at a
 * normalized position; inversed reverses the travel direction.
 */
using UnityEngine;

public class Track : MonoBehaviour 
{

	public bool inversed;

	[SerializeField]
	public Data data;

	[System.Serializable]
	public class Data
	{
		public Vector3[] points;
		public Vector3[] forwards;
		public Vector3[] normals;
		public Vector3[] rights;
		public float length;
		public float cell;
	}

	/// <summary>
	/// Scaled by the x component of world scale only.
	/// </summary>
	public float length
	{
		get{
			return data.length * transform.lossyScale.x;
		}
	}

	public Vector3 firstPoint
	{
		get{
			Vector3 pt;
			if(inversed)
			{
				pt = data.points[data.points.Length - 1];
			}
			else
			{
				pt = data.points[0];
			}
			return transform.TransformPoint(pt);
		}
	}

	public Vector3 lastPoint
	{
		get{
			// Reuses firstPoint by flipping inversed for the duration of the call.
			bool _inversed = inversed;
			inversed = !inversed;
			Vector3 pt = firstPoint;
			inversed = _inversed;
			return pt;
		}
	}

	/// <summary>
	/// p runs 0..1 along the curve. With length 10 and cell 1, p 0.35 gives cells 3.5, so samples 3
	/// and 4 blend with f 0.5; blended directions are not renormalized.
	/// </summary>
	public void GetInterpolatedPoint(float p, out Vector3 pt, out Vector3 forward, out Vector3 normal, out Vector3 right)
	{
		if(inversed)
		{
			p = 1f - p;
		}

		float _length = data.length * p;
		float cells = _length / data.cell;
		// At the very end (p 1) the last two samples are used with f 1, so next stays in range.
		int last = Mathf.Min(Mathf.FloorToInt(cells), data.points.Length - 2);
		int next = last + 1;
		float f = cells - last;

		Vector3 _pt1 = data.points[last];
		Vector3 _pt2 = data.points[next];
		Vector3 nl1 = data.normals[last];
		Vector3 nl2 = data.normals[next];

		Vector3 _fd1 = data.forwards[last];
		Vector3 _fd2 = data.forwards[next];
		Vector3 _rt1 = data.rights[last];
		Vector3 _rt2 = data.rights[next];

		pt = transform.TransformPoint(_pt1 + (_pt2 - _pt1) * f);
		forward = transform.TransformDirection(_fd1 + (_fd2 - _fd1) * f);
		normal = transform.TransformDirection(nl1 + (nl2 - nl1) * f);
		right = transform.TransformDirection(_rt1 + (_rt2 - _rt1) * f);
		// Reversing travel flips forward and right but keeps the normal.
		if (inversed)
		{
			forward = -forward;
			right = -right;
		}
	}
}
