/*
 * Drives an object along a TrackGroup each frame. Speed accelerates to a cap and advances a
 * distance that wraps at the group length, firing onTrackGroupFinished. Meanwhile a jump height
 * above the track rises and falls under gravity. The track sample at that distance sets position
 * and facing, and nothing happens until trackGroup is assigned.
 */
using UnityEngine;

public class OnTrackAgent : MonoBehaviour 
{
	public float speed;
	public float maxSpeed = 5f;
	public float accel = 1f;
	[System.NonSerialized]
	public float dist;

	public float rotSpeed = 0.8f;

	public float gravity = -9.8f;
	[System.NonSerialized]
	public float jumpSpeed;
	public float maxJumpSpeed = 5f;
	float distAlongNormal;

	[System.NonSerialized]
	public TrackGroup trackGroup;
	public System.Action<OnTrackAgent> onTrackGroupFinished;
	int layerMask;

	Quaternion targetRotation = Quaternion.identity;


	void Awake()
	{
		layerMask = LayerMask.GetMask(new string[]{"Track"});
	}

	void Update()
	{
		if (trackGroup != null) {
			if (Input.GetMouseButton (0)) {
				// A press only starts a jump while the height is within this band around the
				// surface, so holding the button in the air does nothing.
				if (distAlongNormal > -0.2f && distAlongNormal < 0.1f) {
					jumpSpeed = maxJumpSpeed;
				}
			}

			// calculate logic distance
			speed = Mathf.Min (speed + accel * Time.deltaTime, maxSpeed);
			dist = dist + speed * Time.deltaTime;
			// A single subtraction wraps distance back to the group start; the group is then finished.
			if (dist > trackGroup.length) {
				dist -= trackGroup.length;
				if(onTrackGroupFinished != null)
				{
					onTrackGroupFinished.Invoke(this);
				}
			}

			// calculate height
			jumpSpeed = Mathf.Min(jumpSpeed + gravity * Time.deltaTime, maxJumpSpeed);
			distAlongNormal = distAlongNormal + jumpSpeed * Time.deltaTime;

			// apply distance
			Vector3 onTrackPoint, onTrackForward, onTrackNormal, onTrackRight;

			trackGroup.GetInterpolatedPointByDist (dist, out onTrackPoint, out onTrackForward,
				out onTrackNormal, out onTrackRight);

			// collision detection
			Ray downRay = new Ray(transform.position + transform.up, -transform.up);
			if (Physics.Raycast(downRay, 1.1f, layerMask))
			{
				if (distAlongNormal < 0f)
				{
					// bounce
					distAlongNormal = 0f;
				}
			}


			transform.position = onTrackPoint + onTrackNormal * distAlongNormal;
			targetRotation = Quaternion.LookRotation(onTrackForward, onTrackNormal);
			transform.rotation = Quaternion.Slerp(transform.rotation, targetRotation, Time.deltaTime* rotSpeed);
		}
	}
}
