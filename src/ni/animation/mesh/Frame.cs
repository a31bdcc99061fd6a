using UnityEngine;

namespace ni.animation.mesh
{
    /// <summary>
    /// One frame of an atlas animation: where the picture lies in the atlas and how its quad is placed.
    /// Sizes and pivots are in world units, uvs in atlas space (origin at the bottom left).
    /// The quad (vertices: bottom left, top left, top right, bottom right) and its uvs are what the
    /// mesh of the animator gets when the frame is shown.
    /// </summary>
    public class Frame
    {
        /// <summary>pivot: offset of the origin from the bottom left corner of the quad</summary>
        public Vector2 myPivot;

        /// <summary>size of the (trimmed) picture</summary>
        public Vector2 mySize;

        /// <summary>bottom left corner of the picture in the atlas</summary>
        public Vector2 myUV;

        /// <summary>size of the picture in the atlas</summary>
        public Vector2 myUVSize;

        /// <summary>size of the untrimmed source picture</summary>
        public Vector2 mySrcSize;

        /// <summary>position of the trimmed picture inside the source picture (from its top left corner)</summary>
        public Vector2 mySrcPos;

        /// <summary>the picture lies in the atlas turned by 90 degrees</summary>
        public bool myRotated;

        public Vector3[] vertices;

        public Vector2[] uv;

        public Frame()
        {
            vertices = new Vector3[4];
            uv = new Vector2[4];
        }
    }
}
