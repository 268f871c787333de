// Stand-in for Unity's engine (not Unity): Camera; nothing is drawn, it keeps its settings.
namespace UnityEngine
{
    public enum CameraClearFlags
    {
        Skybox = 1,
        Color = 2,
    }

    public sealed class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public float farClipPlane { get; set; } = 1000f;
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; } = new Color(49f / 255f, 77f / 255f, 121f / 255f, 5f / 255f);
        public RenderTexture targetTexture { get; set; }

        /// <summary>
        /// The first enabled Camera on an active object tagged "MainCamera".
        /// </summary>
        public static Camera main
        {
            get
            {
                foreach (GameObject go in GameObject.FindGameObjectsWithTag("MainCamera"))
                {
                    Camera cam = go.GetComponent<Camera>();
                    if (cam != null && cam.isActiveAndEnabled)
                    {
                        return cam;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Width over height of the target texture, else of the screen.
        /// </summary>
        public float aspect
        {
            get
            {
                if (targetTexture != null)
                {
                    return (float)targetTexture.width / targetTexture.height;
                }
                return (float)Screen.width / Screen.height;
            }
        }

        /// <summary>
        /// Nothing is drawn here; the target texture keeps its values.
        /// </summary>
        public void Render()
        {
        }

        /// <summary>
        /// Perspective projection: (0,0) bottom left, (1,1) top right, z the distance in front of
        /// the camera in world units.
        /// </summary>
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 p = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float tanHalf = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            float x = 0.5f + 0.5f * p.x / (p.z * tanHalf * aspect);
            float y = 0.5f + 0.5f * p.y / (p.z * tanHalf);
            return new Vector3(x, y, p.z);
        }
    }
}
