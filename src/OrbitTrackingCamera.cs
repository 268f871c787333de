/*
 * Camera that keeps its first view of a moving target while holding a fixed height. Start finds
 * where the camera's forward ray meets the horizontal plane through the target and stores that
 * look point relative to both the target and the camera. LateUpdate eases x and z toward the same
 * relative spot and turns to look at the shifted point.
 */
using UnityEngine;

public class OrbitTrackingCamera : MonoBehaviour
{
    public Transform target;
    public float rotSpeed = 5;

    public float speed = 10;
    public float speedY = 1;


    private Vector3 pinnedDelta;
    private Vector3 pinnedDir;

    private float savedY;

    void Start ()
    {
        Plane plane = new Plane(Vector3.up, target.position);

        float rayDistance;
        Ray ray = new Ray(this.transform.position, this.transform.forward);
        plane.Raycast(ray, out rayDistance);

        Vector3 worldPoint = ray.GetPoint(rayDistance);

        // Look point relative to the target, and the camera-to-look-point vector; both stay fixed
        // afterward.
        pinnedDelta = worldPoint - target.position;
        pinnedDir = worldPoint - this.transform.position;
        savedY = this.transform.position.y;
    }


    void LateUpdate ()
    {
        // The camera position that would see target + pinnedDelta the same way it did at Start.
        Vector3 targetPos = target.position + pinnedDelta - pinnedDir;
        Vector3 curPos = this.transform.position;
        float x = Mathf.Lerp(curPos.x, targetPos.x, speed * Time.deltaTime);
        // Height stays at its Start value; only x and z follow.
        float y = savedY;
        float z = Mathf.Lerp(curPos.z, targetPos.z, speed * Time.deltaTime);
        this.transform.position = new Vector3(x, y, z);

        Quaternion targetRot = Quaternion.LookRotation(target.position + pinnedDelta - this.transform.position);
        this.transform.rotation = Quaternion.Slerp(this.transform.rotation, targetRot, rotSpeed * Time.deltaTime);
    }
}
