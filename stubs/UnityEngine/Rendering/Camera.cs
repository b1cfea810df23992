// Stand-in for UnityEngine.Camera: orthographic maths only (the projection is orthographic whatever `orthographic` says); nothing is drawn.
namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        [SerializeField] bool m_Orthographic;
        [SerializeField] float m_OrthographicSize = 5f;
        [SerializeField] float m_Aspect;
        [SerializeField] RenderTexture m_TargetTexture;

        /// <summary>The first enabled camera in an active object tagged "MainCamera".</summary>
        public static Camera main
        {
            get
            {
                foreach (var go in GameObject.s_All)
                    if (go.activeInHierarchy)
                        foreach (var c in go.m_Components)
                        {
                            var cam = c as Camera;
                            if (cam != null && cam.enabled && go.tag == "MainCamera") return cam;
                        }
                return null;
            }
        }

        public bool orthographic { get { return m_Orthographic; } set { m_Orthographic = value; } }
        public float orthographicSize { get { return m_OrthographicSize; } set { m_OrthographicSize = value; } }
        public RenderTexture targetTexture { get { return m_TargetTexture; } set { m_TargetTexture = value; } }
        float pixelWidth { get { return m_TargetTexture != null ? m_TargetTexture.width : Screen.width; } }
        float pixelHeight { get { return m_TargetTexture != null ? m_TargetTexture.height : Screen.height; } }

        /// <summary>Width over height: the target's (texture or screen) until set.</summary>
        public float aspect { get { return m_Aspect > 0f ? m_Aspect : pixelWidth / pixelHeight; } set { m_Aspect = value; } }

        public void Render() { }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            return new Vector3(local.x / (2f * m_OrthographicSize * aspect) + 0.5f, local.y / (2f * m_OrthographicSize) + 0.5f, local.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            var local = new Vector3((position.x - 0.5f) * 2f * m_OrthographicSize * aspect, (position.y - 0.5f) * 2f * m_OrthographicSize, position.z);
            return transform.position + transform.rotation * local;
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            // The whole screen or texture counts as the view here, where Unity uses the camera's
            // pixel rect, so a camera with a smaller viewport rect maps points differently.
            return ViewportToWorldPoint(new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z));
        }
    }
}
