// Stand-in for UnityEngine.Collider, BoxCollider, MeshCollider and MeshColliderCookingOptions: shapes in the transform's space that Physics rays test.
using System;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;

        internal bool Live
        {
            get { return enabled && !m_Destroyed && m_GameObject != null && m_GameObject.activeInHierarchy; }
        }

        // the shape's box in the transform's own space
        internal virtual bool GetLocalBox(out Vector3 min, out Vector3 max)
        {
            min = new Vector3(0f, 0f, 0f);
            max = new Vector3(0f, 0f, 0f);
            return false;
        }

        // the world axis-aligned box around the shape
        public Bounds bounds
        {
            // Enabled and active state are not checked here; Unity reports an empty box for a
            // disabled collider or an inactive GameObject.
            get
            {
                Vector3 min;
                Vector3 max;
                if (!GetLocalBox(out min, out max))
                {
                    return new Bounds(transform.position, new Vector3(0f, 0f, 0f));
                }
                Matrix4x4 matrix = transform.localToWorldMatrix;
                Vector3 worldMin = new Vector3(float.PositiveInfinity, float.PositiveInfinity, float.PositiveInfinity);
                Vector3 worldMax = new Vector3(float.NegativeInfinity, float.NegativeInfinity, float.NegativeInfinity);
                for (int i = 0; i < 8; i++)
                {
                    Vector3 corner = new Vector3((i & 1) == 0 ? min.x : max.x, (i & 2) == 0 ? min.y : max.y, (i & 4) == 0 ? min.z : max.z);
                    Vector3 p = matrix.MultiplyPoint3x4(corner);
                    worldMin = new Vector3(Math.Min(worldMin.x, p.x), Math.Min(worldMin.y, p.y), Math.Min(worldMin.z, p.z));
                    worldMax = new Vector3(Math.Max(worldMax.x, p.x), Math.Max(worldMax.y, p.y), Math.Max(worldMax.z, p.z));
                }
                return new Bounds((worldMin + worldMax) * 0.5f, worldMax - worldMin);
            }
        }

        // the ray (origin, normalised direction) in world space; the hit's distance is along it
        internal virtual bool Intersect(Vector3 origin, Vector3 direction, float maxDistance, out RaycastHit hit)
        {
            hit = default(RaycastHit);
            return false;
        }

        // the transform's matrix with zero scales made tiny, so flat objects can still be inverted
        internal Matrix4x4 SafeLocalToWorld()
        {
            Matrix4x4 result = Matrix4x4.identity;
            for (Transform t = transform; t != null; t = t.m_Parent)
            {
                Vector3 s = t.m_LocalScale;
                Vector3 safe = new Vector3(Safe(s.x), Safe(s.y), Safe(s.z));
                result = Matrix4x4.TRS(t.m_LocalPosition, t.m_LocalRotation, safe) * result;
            }
            return result;
        }

        private static float Safe(float v)
        {
            return Math.Abs(v) < 1e-6f ? (v < 0f ? -1e-6f : 1e-6f) : v;
        }

        // slab test of a local ray against a box; tEnter < 0 means the origin is inside
        internal static bool RayBox(Vector3 o, Vector3 d, Vector3 min, Vector3 max, out float tEnter, out float tExit, out int enterAxis)
        {
            tEnter = float.NegativeInfinity;
            tExit = float.PositiveInfinity;
            enterAxis = -1;
            for (int axis = 0; axis < 3; axis++)
            {
                float oa = axis == 0 ? o.x : (axis == 1 ? o.y : o.z);
                float da = axis == 0 ? d.x : (axis == 1 ? d.y : d.z);
                float lo = axis == 0 ? min.x : (axis == 1 ? min.y : min.z);
                float hi = axis == 0 ? max.x : (axis == 1 ? max.y : max.z);
                if (Math.Abs(da) < 1e-12f)
                {
                    if (oa < lo || oa > hi)
                    {
                        return false;
                    }
                    continue;
                }
                float t1 = (lo - oa) / da;
                float t2 = (hi - oa) / da;
                if (t1 > t2)
                {
                    float swap = t1;
                    t1 = t2;
                    t2 = swap;
                }
                if (t1 > tEnter)
                {
                    tEnter = t1;
                    enterAxis = axis;
                }
                if (t2 < tExit)
                {
                    tExit = t2;
                }
                if (tEnter > tExit)
                {
                    return false;
                }
            }
            return tExit >= 0f;
        }
    }

    public class BoxCollider : Collider
    {
        // as in Unity: a box added to an object that has a mesh fits the mesh's bounds (a flat mesh gives a flat box)
        public BoxCollider()
        {
            MeshFilter filter = gameObject != null ? gameObject.GetComponent<MeshFilter>() : null;
            if (filter != null && filter.sharedMesh != null)
            {
                Bounds bounds = filter.sharedMesh.bounds;
                center = bounds.center;
                size = bounds.size;
            }
        }

        public Vector3 center { get; set; } = new Vector3(0f, 0f, 0f);

        public Vector3 size { get; set; } = new Vector3(1f, 1f, 1f);

        internal override bool GetLocalBox(out Vector3 min, out Vector3 max)
        {
            Vector3 c = center;
            Vector3 half = new Vector3(Math.Abs(size.x) * 0.5f, Math.Abs(size.y) * 0.5f, Math.Abs(size.z) * 0.5f);
            min = c - half;
            max = c + half;
            return true;
        }

        // like PhysX: no hit when the ray starts inside the box
        internal override bool Intersect(Vector3 origin, Vector3 direction, float maxDistance, out RaycastHit hit)
        {
            hit = default(RaycastHit);
            Vector3 min;
            Vector3 max;
            GetLocalBox(out min, out max);
            Matrix4x4 toWorld = SafeLocalToWorld();
            Matrix4x4 toLocal = toWorld.inverse;
            Vector3 o = toLocal.MultiplyPoint3x4(origin);
            Vector3 d = toLocal.MultiplyVector(direction);
            float tEnter;
            float tExit;
            int axis;
            if (!RayBox(o, d, min, max, out tEnter, out tExit, out axis) || tEnter < 0f || tEnter > maxDistance)
            {
                return false;
            }
            Vector3 localNormal = new Vector3(axis == 0 ? -Math.Sign(d.x) : 0f, axis == 1 ? -Math.Sign(d.y) : 0f, axis == 2 ? -Math.Sign(d.z) : 0f);
            hit = new RaycastHit(origin + direction * tEnter, (transform.rotation * localNormal).normalized, tEnter, this, new Vector2(0f, 0f), -1);
            return true;
        }
    }

    [Flags]
    public enum MeshColliderCookingOptions
    {
        None = 0,
        CookForFasterSimulation = 2,
        EnableMeshCleaning = 4,
        WeldColocatedVertices = 8,
        UseFastMidphase = 16
    }

    public class MeshCollider : Collider
    {
        private Mesh m_SharedMesh;
        // the mesh as it was when assigned ("cooked"), as Unity's collider keeps it
        private Vector3[] m_Vertices;
        private int[] m_Triangles;
        private Vector2[] m_UV;
        private Vector3 m_Min;
        private Vector3 m_Max;

        /// <summary>
        /// The flags are only stored: Cook copies vertices and triangles as they are, with no
        /// welding of colocated vertices and no mesh cleaning, whatever is set; Unity applies them
        /// when it cooks the mesh.
        /// </summary>
        public MeshColliderCookingOptions cookingOptions { get; set; } = MeshColliderCookingOptions.CookForFasterSimulation | MeshColliderCookingOptions.EnableMeshCleaning | MeshColliderCookingOptions.WeldColocatedVertices | MeshColliderCookingOptions.UseFastMidphase;

        public Mesh sharedMesh
        {
            get { return m_SharedMesh; }
            set
            {
                m_SharedMesh = value;
                Cook();
            }
        }

        // like Unity, a new mesh collider takes the MeshFilter's mesh
        internal override void OnAddedInternal()
        {
            MeshFilter filter = m_GameObject.GetComponent<MeshFilter>();
            if (filter != null && filter.sharedMesh != null)
            {
                sharedMesh = filter.sharedMesh;
            }
        }

        private void Cook()
        {
            m_Vertices = null;
            m_Triangles = null;
            m_UV = null;
            if (m_SharedMesh == null)
            {
                return;
            }
            m_Vertices = m_SharedMesh.vertices;
            m_Triangles = m_SharedMesh.triangles;
            m_UV = m_SharedMesh.uv;
            if (m_Vertices == null || m_Vertices.Length == 0)
            {
                m_Vertices = null;
                return;
            }
            Vector3 min = m_Vertices[0];
            Vector3 max = m_Vertices[0];
            foreach (Vector3 v in m_Vertices)
            {
                min = new Vector3(Math.Min(min.x, v.x), Math.Min(min.y, v.y), Math.Min(min.z, v.z));
                max = new Vector3(Math.Max(max.x, v.x), Math.Max(max.y, v.y), Math.Max(max.z, v.z));
            }
            m_Min = min;
            m_Max = max;
        }

        internal override bool GetLocalBox(out Vector3 min, out Vector3 max)
        {
            min = m_Min;
            max = m_Max;
            return m_Vertices != null;
        }

        // nearest triangle hit (both faces); textureCoord from the mesh's uv, triangleIndex its triangle
        internal override bool Intersect(Vector3 origin, Vector3 direction, float maxDistance, out RaycastHit hit)
        {
            hit = default(RaycastHit);
            if (m_Vertices == null || m_Triangles == null || m_Triangles.Length < 3)
            {
                return false;
            }
            Matrix4x4 toWorld = SafeLocalToWorld();
            Matrix4x4 toLocal = toWorld.inverse;
            Vector3 o = toLocal.MultiplyPoint3x4(origin);
            Vector3 d = toLocal.MultiplyVector(direction);
            float tEnter;
            float tExit;
            int axis;
            if (!RayBox(o, d, m_Min, m_Max, out tEnter, out tExit, out axis))
            {
                return false;
            }
            float best = float.PositiveInfinity;
            int bestTriangle = -1;
            float bestU = 0f;
            float bestV = 0f;
            for (int i = 0; i + 2 < m_Triangles.Length; i += 3)
            {
                int i0 = m_Triangles[i];
                int i1 = m_Triangles[i + 1];
                int i2 = m_Triangles[i + 2];
                if (i0 < 0 || i1 < 0 || i2 < 0 || i0 >= m_Vertices.Length || i1 >= m_Vertices.Length || i2 >= m_Vertices.Length)
                {
                    continue;
                }
                float t;
                float u;
                float v;
                if (RayTriangle(o, d, m_Vertices[i0], m_Vertices[i1], m_Vertices[i2], out t, out u, out v) && t < best)
                {
                    best = t;
                    bestTriangle = i / 3;
                    bestU = u;
                    bestV = v;
                }
            }
            if (bestTriangle < 0 || best > maxDistance)
            {
                return false;
            }
            int a = m_Triangles[bestTriangle * 3];
            int b = m_Triangles[bestTriangle * 3 + 1];
            int c = m_Triangles[bestTriangle * 3 + 2];
            Vector2 uv = new Vector2(0f, 0f);
            if (m_UV != null && m_UV.Length == m_Vertices.Length)
            {
                float w = 1f - bestU - bestV;
                uv = new Vector2(m_UV[a].x * w + m_UV[b].x * bestU + m_UV[c].x * bestV, m_UV[a].y * w + m_UV[b].y * bestU + m_UV[c].y * bestV);
            }
            Vector3 e1 = m_Vertices[b] - m_Vertices[a];
            Vector3 e2 = m_Vertices[c] - m_Vertices[a];
            Vector3 localNormal = Cross(e1, e2);
            Vector3 worldNormal = (transform.rotation * localNormal).normalized;
            if (worldNormal.x * direction.x + worldNormal.y * direction.y + worldNormal.z * direction.z > 0f)
            {
                worldNormal = -worldNormal;
            }
            hit = new RaycastHit(origin + direction * best, worldNormal, best, this, uv, bestTriangle);
            return true;
        }

        private static Vector3 Cross(Vector3 a, Vector3 b)
        {
            return new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        }

        private static float Dot(Vector3 a, Vector3 b)
        {
            return a.x * b.x + a.y * b.y + a.z * b.z;
        }

        // Moller-Trumbore, both faces; u, v are the barycentric weights of the second and third vertex
        private static bool RayTriangle(Vector3 o, Vector3 d, Vector3 v0, Vector3 v1, Vector3 v2, out float t, out float u, out float v)
        {
            t = 0f;
            u = 0f;
            v = 0f;
            Vector3 e1 = v1 - v0;
            Vector3 e2 = v2 - v0;
            Vector3 p = Cross(d, e2);
            float det = Dot(e1, p);
            if (Math.Abs(det) < 1e-12f)
            {
                return false;
            }
            float inv = 1f / det;
            Vector3 s = o - v0;
            u = Dot(s, p) * inv;
            if (u < 0f || u > 1f)
            {
                return false;
            }
            Vector3 q = Cross(s, e1);
            v = Dot(d, q) * inv;
            if (v < 0f || u + v > 1f)
            {
                return false;
            }
            t = Dot(e2, q) * inv;
            return t >= 0f;
        }
    }
}
