// Stand-in for UnityEngine.LineRenderer: holds its points and widths; nothing is drawn.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Resizing positionCount keeps existing points and sets added ones to zero.
    /// </summary>
    public class LineRenderer : Renderer
    {
        private Vector3[] m_Positions = Array.Empty<Vector3>();

        public int positionCount
        {
            get => m_Positions.Length;
            set => Array.Resize(ref m_Positions, Math.Max(0, value));
        }

        public void SetPosition(int index, Vector3 position)
        {
            m_Positions[index] = position;
        }

        public float startWidth { get; set; } = 1f;

        public float endWidth { get; set; } = 1f;

        public bool useWorldSpace { get; set; } = true;

        public bool loop { get; set; }
    }
}
