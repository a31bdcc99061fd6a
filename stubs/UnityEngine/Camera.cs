// Stand-in for UnityEngine.Camera and CameraClearFlags: maps screen, viewport and world points (orthographic, or perspective when asked); nothing is rendered.
namespace UnityEngine
{
    public enum CameraClearFlags
    {
        Skybox = 1,
        Color = 2,
        SolidColor = 2,
        Depth = 3,
        Nothing = 4
    }

    public sealed class Camera : Behaviour
    {
        /// <summary>
        /// The view angle is fixed at 60 degrees vertically in this stub; Unity's fieldOfView also
        /// starts at 60 but can be changed.
        /// </summary>
        private const float FieldOfView = 60f;

        // the enabled, active camera tagged "MainCamera"; else the first enabled, active camera
        public static Camera main
        {
            // Unlike Unity, which gives null when no enabled camera is tagged MainCamera, this
            // falls back to the first active, enabled camera in PlayerLoop.s_Cameras order.
            get
            {
                Camera first = null;
                foreach (Camera camera in PlayerLoop.s_Cameras)
                {
                    if (!camera.isActiveAndEnabled)
                    {
                        continue;
                    }
                    if (camera.CompareTag("MainCamera"))
                    {
                        return camera;
                    }
                    if (first == null)
                    {
                        first = camera;
                    }
                }
                return first;
            }
        }

        // cameras here start orthographic (the game is 2D); set false for a perspective camera of 60 degrees
        public bool orthographic { get; set; } = true;

        public float orthographicSize { get; set; } = 5f;

        public int cullingMask { get; set; } = -1;

        public Color backgroundColor { get; set; } = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0f);

        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;

        public RenderTexture targetTexture { get; set; }

        public float nearClipPlane { get; set; } = 0.3f;

        public float farClipPlane { get; set; } = 1000f;

        public int pixelWidth
        {
            // The whole screen or target texture is used; Unity's pixelWidth and pixelHeight also
            // follow the camera's viewport rect, which this stub lacks.
            get { return targetTexture != null ? targetTexture.width : Screen.width; }
        }

        public int pixelHeight
        {
            get { return targetTexture != null ? targetTexture.height : Screen.height; }
        }

        public float aspect
        {
            get { return pixelHeight == 0 ? 1f : (float)pixelWidth / pixelHeight; }
        }

        // nothing is drawn
        public void Render()
        {
        }

        // half the view's width and height at distance z in front of the camera
        private void HalfExtents(float z, out float halfWidth, out float halfHeight)
        {
            halfHeight = orthographic ? orthographicSize : z * (float)System.Math.Tan(FieldOfView * 0.5 * System.Math.PI / 180.0);
            halfWidth = halfHeight * aspect;
        }

        private Vector3 ViewToWorld(float viewportX, float viewportY, float z)
        {
            float halfWidth;
            float halfHeight;
            HalfExtents(z, out halfWidth, out halfHeight);
            Vector3 local = new Vector3((viewportX * 2f - 1f) * halfWidth, (viewportY * 2f - 1f) * halfHeight, z);
            Transform t = transform;
            return t.position + t.rotation * local;
        }

        private Vector3 WorldToView(Vector3 position)
        {
            Transform t = transform;
            Vector3 local = Quaternion.Inverse(t.rotation) * (position - t.position);
            float halfWidth;
            float halfHeight;
            HalfExtents(local.z, out halfWidth, out halfHeight);
            float x = halfWidth == 0f ? 0.5f : (local.x / halfWidth + 1f) * 0.5f;
            float y = halfHeight == 0f ? 0.5f : (local.y / halfHeight + 1f) * 0.5f;
            return new Vector3(x, y, local.z);
        }

        // position.z is the distance in front of the camera
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return ViewToWorld(position.x / pixelWidth, position.y / pixelHeight, position.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 view = WorldToView(position);
            return new Vector3(view.x * pixelWidth, view.y * pixelHeight, view.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            return ViewToWorld(position.x, position.y, position.z);
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            return WorldToView(position);
        }

        // from the near plane, along the view
        public Ray ScreenPointToRay(Vector3 pos)
        {
            Vector3 origin = ScreenToWorldPoint(new Vector3(pos.x, pos.y, nearClipPlane));
            Vector3 direction = orthographic ? transform.forward : origin - transform.position;
            return new Ray(origin, direction);
        }
    }
}
