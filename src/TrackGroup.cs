/*
 * Chains several Tracks into one path. normalizedSeperators holds each track's cumulative end as a
 * fraction of the whole, and a position is mapped into the first track whose end it does not pass.
 */
using System.Collections.Generic;
using UnityEngine;

public class TrackGroup : MonoBehaviour 
{
	public float length;
	public float[] normalizedSeperators;
	public List<Track> tracks;

	public string trackName;

	public bool baked
	{
		get{
			return tracks != null && tracks.Count > 0;
		}
	}

	public Vector3 firstPoint
	{
		get{
			return tracks[0].firstPoint;
		}
	}

	public Vector3 lastPoint
	{
		get{
			return tracks[tracks.Count - 1].lastPoint;
		}
	}

	/// <summary>
	/// Converts a distance into a fraction of the group length.
	/// </summary>
	public bool GetInterpolatedPointByDist(float dist, out Vector3 pt, out Vector3 forward, out Vector3 normal, out Vector3 right)
	{
		return GetInterpolatedPoint (dist / length, out pt, out forward, out normal, out right);
	}

	public bool GetInterpolatedPoint(float p, 
		out Vector3 pt, 
		out Vector3 forward, 
		out Vector3 normal, 
		out Vector3 right)
	{
		for (int i = 0; i < normalizedSeperators.Length; ++i)
		{
			if (p <= normalizedSeperators [i]) {
				float pInTrack;
				if (i == 0) {
					pInTrack = p / normalizedSeperators [0];
				} else {
					// With separators 0.4 and 1, p 0.7 falls in the second track at (0.7 - 0.4) /
					// 0.6 = 0.5.
					pInTrack = (p - normalizedSeperators [i - 1]) / (normalizedSeperators [i] - normalizedSeperators [i - 1]);
				}
				tracks [i].GetInterpolatedPoint (pInTrack, 
					out pt, 
					out forward, 
					out normal, 
					out right);
				return true;
			}
		}

		pt = Vector3.zero;
		forward = Vector3.zero;
		normal = Vector3.zero;
		right = Vector3.zero;
		return false; // should never reach here
	}
}
