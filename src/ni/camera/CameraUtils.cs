using Application;
using Behaviours;
using UnityEngine;

namespace ni.camera
{
    /// <summary>
    /// Static helpers about the game camera (Game2.GameCamera()): the world rectangle it shows, clamping
    /// of popups to it, its culling layers, its aspect fitting and its saturation filter.
    /// </summary>
    public static class CameraUtils
    {
        public const float ASPECT_4_BY_3 = 4f / 3f;

        private const float ASPECT_16_BY_9 = 16f / 9f;

        private const float ASPECT_21_BY_9 = 21f / 9f;

        // ---- visible world rectangle (corners of the screen in world space)

        public static Vector3 getRightTopPoint()
        {
            return Game2.GameCamera().ScreenToWorldPoint(new Vector3(Screen.width, Screen.height, 0f));
        }

        public static Vector3 getLeftTopPoint()
        {
            return Game2.GameCamera().ScreenToWorldPoint(new Vector3(0f, Screen.height, 0f));
        }

        public static Vector3 getLeftBottomPoint()
        {
            return Game2.GameCamera().ScreenToWorldPoint(Vector3.zero);
        }

        public static float getMinX()
        {
            return getLeftBottomPoint().x;
        }

        public static float getMaxX()
        {
            return getRightTopPoint().x;
        }

        public static float getMinY()
        {
            return getLeftBottomPoint().y;
        }

        public static float getMaxY()
        {
            return getRightTopPoint().y;
        }

        /// <summary>
        /// Left edge of the visible area, limited to the central 16:9 part on wider screens.
        /// </summary>
        public static float getMinX16x9()
        {
            float centerX = (getMinX() + getMaxX()) / 2f;
            float halfWidth16x9 = (getMaxY() - getMinY()) / 2f * ASPECT_16_BY_9;
            return Mathf.Max(getMinX(), centerX - halfWidth16x9);
        }

        /// <summary>
        /// Right edge of the visible area, limited to the central 16:9 part on wider screens.
        /// </summary>
        public static float getMaxX16x9()
        {
            float centerX = (getMinX() + getMaxX()) / 2f;
            float halfWidth16x9 = (getMaxY() - getMinY()) / 2f * ASPECT_16_BY_9;
            return Mathf.Min(getMaxX(), centerX + halfWidth16x9);
        }

        public static float getAspect()
        {
            return Game2.GameCamera().aspect;
        }

        // ---- keeping a box of the given size on screen

        /// <summary>
        /// The centre x of a box of that width, moved so that the box stays between minX and maxX.
        /// </summary>
        public static float getClampedX(float x, float width, float minX, float maxX)
        {
            return clamp(x, minX + width / 2f, maxX - width / 2f);
        }

        /// <summary>
        /// The centre y of a box of that height, moved so that the box stays on screen.
        /// </summary>
        public static float getClampedY(float y, float height)
        {
            return clamp(y, getMinY() + height / 2f, getMaxY() - height / 2f);
        }

        private static float clamp(float value, float min, float max)
        {
            if (min > max)
            {
                return (min + max) / 2f;
            }
            return Mathf.Clamp(value, min, max);
        }

        /// <summary>
        /// The viewport-space box between two screen points, spanning the camera depth (near to far plane),
        /// to test WorldToViewportPoint results against (rubber-band selection).
        /// </summary>
        public static Bounds getViewportBounds(Camera camera, Vector3 screenPosition1, Vector3 screenPosition2)
        {
            Vector3 v1 = new Vector3(screenPosition1.x / camera.pixelWidth, screenPosition1.y / camera.pixelHeight, 0f);
            Vector3 v2 = new Vector3(screenPosition2.x / camera.pixelWidth, screenPosition2.y / camera.pixelHeight, 0f);
            Vector3 min = Vector3.Min(v1, v2);
            Vector3 max = Vector3.Max(v1, v2);
            min.z = camera.nearClipPlane;
            max.z = camera.farClipPlane;
            Bounds bounds = new Bounds();
            bounds.SetMinMax(min, max);
            return bounds;
        }

        // ---- camera settings

        public static void includeLayer(Camera camera, string layerName)
        {
            int layer = LayerMask.NameToLayer(layerName);
            if (layer >= 0)
            {
                camera.cullingMask |= 1 << layer;
            }
        }

        /// <summary>
        /// Fits the orthographic size so that the visible width stays between the width the base size
        /// gives at 4:3 and at 21:9: narrower screens see more height, wider ones less; in between the
        /// base size is kept.
        /// </summary>
        public static void adjustBetween_21x9_And_4x3(Camera camera, float baseOrthographicSize)
        {
            float aspect = camera.aspect;
            if (aspect <= 0f)
            {
                return;
            }
            float fittedAspect = Mathf.Clamp(aspect, ASPECT_4_BY_3, ASPECT_21_BY_9);
            camera.orthographicSize = baseOrthographicSize * fittedAspect / aspect;
        }

        /// <summary>
        /// Saturation filter of the game camera: the HsbaEffect on it (added when missing) gets the saturation.
        /// </summary>
        public static void setMainCameraSaturation(float saturation)
        {
            if (!Game2.IsRunning())
            {
                return;
            }
            HsbaEffect filter = TransformUtils.getOrAddComponent<HsbaEffect>(Game2.GameCamera().gameObject);
            Vector4 adjust = filter.HslaAdjust;
            filter.HslaAdjust = new Vector4(adjust.x, saturation, adjust.z, adjust.w);
            filter.enabled = true;
            filter.updateShader();
        }
    }
}
