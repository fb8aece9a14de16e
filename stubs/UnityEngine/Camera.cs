// Stand-in for Unity's Camera (perspective projection onto the Screen size) and AudioListener.
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        [SerializeField] private float m_FieldOfView = 60f;
        [SerializeField] private float m_NearClipPlane = 0.3f;
        [SerializeField] private Color m_BackgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);

        public float fieldOfView { get => m_FieldOfView; set => m_FieldOfView = value; }
        public float nearClipPlane { get => m_NearClipPlane; set => m_NearClipPlane = value; }
        public Color backgroundColor { get => m_BackgroundColor; set => m_BackgroundColor = value; }

        // The first enabled camera on an active object tagged "MainCamera".
        public static Camera main
        {
            get
            {
                foreach (Object o in FindObjectsOfType(typeof(Camera)))
                {
                    var c = (Camera)o;
                    if (c.enabled && c.CompareTag("MainCamera")) return c;
                }
                return null;
            }
        }

        // The whole screen (no viewport rect is kept).
        public Rect pixelRect => new Rect(0, 0, Screen.width, Screen.height);

        /// <summary>
        /// Only perspective projection exists here: there is no orthographic mode and no viewport
        /// rect smaller than the full Screen.
        /// </summary>
        float FocalPixels => Screen.height * 0.5f / Mathf.Tan(m_FieldOfView * 0.5f * Mathf.Deg2Rad);

        // Pixels from the bottom-left; z is the distance in front of the camera.
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            if (Mathf.Abs(local.z) < 1e-6f) local.z = 1e-6f;
            float f = FocalPixels / local.z;
            return new Vector3(Screen.width * 0.5f + local.x * f, Screen.height * 0.5f + local.y * f, local.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float f = position.z / FocalPixels;
            var local = new Vector3((position.x - Screen.width * 0.5f) * f, (position.y - Screen.height * 0.5f) * f, position.z);
            return transform.position + transform.rotation * local;
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            var local = new Vector3(position.x - Screen.width * 0.5f, position.y - Screen.height * 0.5f, FocalPixels);
            return new Ray(transform.position, transform.rotation * local);
        }
    }

    public class AudioListener : Behaviour { }
}
