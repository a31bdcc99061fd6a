// Stand-in for UnityEngine.Physics and RaycastHit: rays against the enabled colliders of active objects (layer "Ignore Raycast" skipped).
using System.Collections.Generic;

namespace UnityEngine
{
    public struct RaycastHit
    {
        private Vector3 m_Point;
        private Vector3 m_Normal;
        private float m_Distance;
        private Vector2 m_UV;
        private int m_FaceID;
        private Collider m_Collider;

        internal RaycastHit(Vector3 point, Vector3 normal, float distance, Collider collider, Vector2 uv, int faceID)
        {
            m_Point = point;
            m_Normal = normal;
            m_Distance = distance;
            m_Collider = collider;
            m_UV = uv;
            m_FaceID = faceID;
        }

        public Vector3 point
        {
            get { return m_Point; }
            set { m_Point = value; }
        }

        public float distance
        {
            get { return m_Distance; }
            set { m_Distance = value; }
        }

        // uv at the hit on a MeshCollider's mesh; zero for other colliders
        public Vector2 textureCoord
        {
            get { return m_UV; }
        }

        // the hit triangle of a MeshCollider; -1 for other colliders
        public int triangleIndex
        {
            get { return m_Collider is MeshCollider ? m_FaceID : -1; }
        }

        public Collider collider
        {
            get { return m_Collider; }
        }

        public Transform transform
        {
            // Always the collider's own transform, unlike Unity, which gives the transform of the
            // attached Rigidbody when there is one.
            get { return m_Collider == null ? null : m_Collider.transform; }
        }
    }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 4;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;

        // the nearest hit
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default(RaycastHit);
            bool found = false;
            foreach (RaycastHit hit in Cast(ray.origin, ray.direction, maxDistance))
            {
                if (!found || hit.distance < hitInfo.distance)
                {
                    hitInfo = hit;
                    found = true;
                }
            }
            return found;
        }

        // every hit, unsorted as in Unity (here in the order the colliders were made), up to results.Length
        public static int RaycastNonAlloc(Ray ray, RaycastHit[] results)
        {
            return RaycastNonAlloc(ray, results, float.PositiveInfinity);
        }

        public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance)
        {
            return Fill(Cast(ray.origin, ray.direction, maxDistance), results);
        }

        public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance)
        {
            return Fill(Cast(origin, direction, maxDistance), results);
        }

        private static int Fill(List<RaycastHit> hits, RaycastHit[] results)
        {
            int count = System.Math.Min(hits.Count, results.Length);
            for (int i = 0; i < count; i++)
            {
                results[i] = hits[i];
            }
            return count;
        }

        private static List<RaycastHit> Cast(Vector3 origin, Vector3 direction, float maxDistance)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            float length = (float)System.Math.Sqrt(direction.x * direction.x + direction.y * direction.y + direction.z * direction.z);
            if (length < 1e-12f || float.IsNaN(length) || maxDistance < 0f)
            {
                return hits;
            }
            Vector3 unit = direction / length;
            foreach (Collider collider in PlayerLoop.s_Colliders.ToArray())
            {
                // Every cast here filters with the default mask, so only the Ignore Raycast layer
                // is left out; this stub has no layerMask or trigger-query arguments, which
                // Unity's overloads take.
                if (!collider.Live || (DefaultRaycastLayers & (1 << collider.m_GameObject.layer)) == 0)
                {
                    continue;
                }
                RaycastHit hit;
                if (collider.Intersect(origin, unit, maxDistance, out hit))
                {
                    hits.Add(hit);
                }
            }
            return hits;
        }
    }
}
