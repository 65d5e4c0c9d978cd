// Stand-in for UnityEngine.Camera (engine camera component): projection settings, real screen/viewport rays and Camera.main; Render draws nothing.
namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        float m_FieldOfView = 60f;
        float m_NearClipPlane = 0.3f;
        bool m_Orthographic;
        float m_OrthographicSize = 5f;
        float m_Aspect;
        bool m_AspectSet;
        Rect m_Rect = new Rect(0f, 0f, 1f, 1f);
        int m_CullingMask = -1;
        bool m_AllowHDR = true;
        bool m_ForceIntoRenderTexture;
        RenderTexture m_TargetTexture;

        /// <summary>The first enabled camera on an active object tagged "MainCamera", or null.</summary>
        public static Camera main
        {
            get
            {
                foreach (GameObject go in GameObject.FindGameObjectsWithTag("MainCamera"))
                    foreach (Camera camera in go.GetComponents<Camera>())
                        if (camera.enabled) return camera;
                return null;
            }
        }

        public float fieldOfView { get { return m_FieldOfView; } set { m_FieldOfView = value; } }
        public float nearClipPlane { get { return m_NearClipPlane; } set { m_NearClipPlane = value; } }
        public bool orthographic { get { return m_Orthographic; } set { m_Orthographic = value; } }
        public float orthographicSize { get { return m_OrthographicSize; } set { m_OrthographicSize = value; } }
        public int cullingMask { get { return m_CullingMask; } set { m_CullingMask = value; } }
        public bool allowHDR { get { return m_AllowHDR; } set { m_AllowHDR = value; } }
        public bool forceIntoRenderTexture { get { return m_ForceIntoRenderTexture; } set { m_ForceIntoRenderTexture = value; } }
        public RenderTexture targetTexture { get { return m_TargetTexture; } set { m_TargetTexture = value; } }
        /// <summary>The part of the target the camera draws to, in 0..1 of its size.</summary>
        public Rect rect { get { return m_Rect; } set { m_Rect = value; } }

        /// <summary>The camera's area in pixels of its target: the target texture, or the screen.</summary>
        Rect PixelArea
        {
            get
            {
                float w = m_TargetTexture != null ? m_TargetTexture.width : Screen.width;
                float h = m_TargetTexture != null ? m_TargetTexture.height : Screen.height;
                return new Rect(m_Rect.x * w, m_Rect.y * h, m_Rect.width * w, m_Rect.height * h);
            }
        }

        /// <summary>Width over height; worked out from the camera's pixel area until the code sets it.</summary>
        public float aspect
        {
            get
            {
                if (m_AspectSet) return m_Aspect;
                Rect r = PixelArea;
                return r.height > 0f ? r.width / r.height : 1f;
            }
            set { m_Aspect = value; m_AspectSet = true; }
        }

        /// <summary>Renders the camera once in the engine; the stand-in draws nothing.</summary>
        public void Render() { }

        /// <summary>A world-space ray from the near plane through a pixel of the camera's target.</summary>
        public Ray ScreenPointToRay(Vector3 position) { return ViewportPointToRay(ScreenToViewport(position)); }

        /// <summary>A world-space ray from the near plane through a viewport point ((0,0) bottom left, (1,1) top right).</summary>
        public Ray ViewportPointToRay(Vector3 position)
        {
            Vector3 near = ViewportToCamera(new Vector3(position.x, position.y, m_NearClipPlane));
            Vector3 direction = m_Orthographic ? Vector3.forward : near;
            Quaternion rotation = transform.rotation;
            return new Ray(transform.position + rotation * near, rotation * direction);
        }

        /// <summary>The world point at a pixel of the camera's target, position.z world units in front of the camera.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 position) { return ViewportToWorldPoint(ScreenToViewport(position)); }

        /// <summary>The world point at a viewport point, position.z world units in front of the camera.</summary>
        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            return transform.position + transform.rotation * ViewportToCamera(position);
        }

        /// <summary>Where a world point lies in the viewport ((0,0) bottom left, (1,1) top right); z is its depth in front of the camera.</summary>
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float halfHeight = m_Orthographic ? m_OrthographicSize : local.z * TanHalfFov;
            float halfWidth = halfHeight * aspect;
            return new Vector3((local.x / halfWidth + 1f) * 0.5f, (local.y / halfHeight + 1f) * 0.5f, local.z);
        }

        float TanHalfFov { get { return (float)System.Math.Tan(m_FieldOfView * 0.5f * Mathf.Deg2Rad); } }

        Vector3 ScreenToViewport(Vector3 position)
        {
            Rect r = PixelArea;
            float vx = r.width != 0f ? (position.x - r.x) / r.width : 0f;
            float vy = r.height != 0f ? (position.y - r.y) / r.height : 0f;
            return new Vector3(vx, vy, position.z);
        }

        /// <summary>A viewport point (z: depth) in the camera's own space, where it looks along +z.</summary>
        Vector3 ViewportToCamera(Vector3 position)
        {
            float halfHeight = m_Orthographic ? m_OrthographicSize : position.z * TanHalfFov;
            float halfWidth = halfHeight * aspect;
            return new Vector3((position.x * 2f - 1f) * halfWidth, (position.y * 2f - 1f) * halfHeight, position.z);
        }
    }
}
