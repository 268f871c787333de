/*
 * Holds a track point plus a stored position and rotation; no behaviour.
 */
using UnityEngine;

public class OnTrackObject : MonoBehaviour 
{
	public float pinnedPoint;

	public Vector3 pinnedPosition;
	public Quaternion pinnedRotation;
}
