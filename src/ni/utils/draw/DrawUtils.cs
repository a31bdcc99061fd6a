using System;
using UnityEngine;

namespace ni.utils.draw
{
    /// <summary>Debug and editor drawing: line renderers in the scene and rectangles on the IMGUI layer.</summary>
    public static class DrawUtils
    {
        private const int CircleSegments = 64;

        /// <summary>A new object with a two-point LineRenderer from start to end (world space).</summary>
        public static LineRenderer createLine(Vector3 start, Vector3 end, float startWidth, float endWidth)
        {
            GameObject gameObject = new GameObject("line");
            LineRenderer line = gameObject.AddComponent<LineRenderer>();
            line.useWorldSpace = true;
            line.positionCount = 2;
            line.SetPosition(0, start);
            line.SetPosition(1, end);
            line.startWidth = startWidth;
            line.endWidth = endWidth;
            return line;
        }

        /// <summary>
        /// A new object with a closed LineRenderer circle around its own origin in the local XZ plane
        /// (local space, so it follows the object's parent and rotation).
        /// </summary>
        public static LineRenderer createCircle(float radius, float width)
        {
            GameObject gameObject = new GameObject("circle");
            LineRenderer line = gameObject.AddComponent<LineRenderer>();
            line.useWorldSpace = false;
            line.loop = true;
            line.startWidth = width;
            line.endWidth = width;
            line.positionCount = CircleSegments;
            for (int i = 0; i < CircleSegments; i++)
            {
                double angle = 2.0 * Math.PI * i / CircleSegments;
                line.SetPosition(i, new Vector3((float)(Math.Cos(angle) * radius), 0f, (float)(Math.Sin(angle) * radius)));
            }
            return line;
        }

        /// <summary>
        /// The IMGUI rectangle between two screen points (screen y grows upwards, GUI y downwards).
        /// </summary>
        public static Rect getScreenRect(Vector3 screenPosition1, Vector3 screenPosition2)
        {
            screenPosition1.y = Screen.height - screenPosition1.y;
            screenPosition2.y = Screen.height - screenPosition2.y;
            Vector3 topLeft = Vector3.Min(screenPosition1, screenPosition2);
            Vector3 bottomRight = Vector3.Max(screenPosition1, screenPosition2);
            return Rect.MinMaxRect(topLeft.x, topLeft.y, bottomRight.x, bottomRight.y);
        }

        /// <summary>Fills the rectangle with the colour (call from OnGUI).</summary>
        public static void drawScreenRect(Rect rect, Color color)
        {
            Color previous = GUI.color;
            GUI.color = color;
            GUI.DrawTexture(rect, Texture2D.whiteTexture);
            GUI.color = previous;
        }

        /// <summary>Draws the rectangle's outline, thickness pixels wide, inside the rectangle (call from OnGUI).</summary>
        public static void drawScreenRectBorder(Rect rect, float thickness, Color color)
        {
            drawScreenRect(new Rect(rect.xMin, rect.yMin, rect.width, thickness), color);
            drawScreenRect(new Rect(rect.xMin, rect.yMin, thickness, rect.height), color);
            drawScreenRect(new Rect(rect.xMax - thickness, rect.yMin, thickness, rect.height), color);
            drawScreenRect(new Rect(rect.xMin, rect.yMax - thickness, rect.width, thickness), color);
        }
    }
}
