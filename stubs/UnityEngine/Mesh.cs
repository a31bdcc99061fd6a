// Stand-in for UnityEngine.Mesh and CombineInstance: vertex data kept in arrays, bounds, normals and combination computed for real.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Only positions, normals, one UV set, colours and submesh index lists are kept. Unity's Mesh
    /// also has tangents, further UV sets, bone weights, an index format, subMeshCount and
    /// SetTriangles, and none of these exist in this stub.
    /// </summary>
    public sealed class Mesh : Object
    {
        private Vector3[] m_Vertices = Array.Empty<Vector3>();
        private Vector3[] m_Normals = Array.Empty<Vector3>();
        private Vector2[] m_UV = Array.Empty<Vector2>();
        private Color[] m_Colors = Array.Empty<Color>();
        private readonly List<int[]> m_SubMeshes = new List<int[]>();
        private Bounds m_Bounds;

        public Mesh()
        {
            name = string.Empty;
        }

        // Like Unity, the array getters hand out copies and the setters copy what they are given.
        public Vector3[] vertices
        {
            get => (Vector3[])m_Vertices.Clone();
            set
            {
                Vector3[] v = value == null ? Array.Empty<Vector3>() : (Vector3[])value.Clone();
                if (v.Length != m_Vertices.Length)
                {
                    // The other channels follow the new vertex count.
                    if (m_Normals.Length > 0) { Array.Resize(ref m_Normals, v.Length); }
                    if (m_UV.Length > 0) { Array.Resize(ref m_UV, v.Length); }
                    if (m_Colors.Length > 0) { Array.Resize(ref m_Colors, v.Length); }
                }
                // Unity logs an error and keeps the old vertices when the new array is smaller
                // than the triangles reference. This stub takes any length and does not look at
                // the triangles.
                m_Vertices = v;
            }
        }

        public Vector3[] normals
        {
            get => (Vector3[])m_Normals.Clone();
            set => m_Normals = CheckChannel(value, "normals");
        }

        public Vector2[] uv
        {
            get => (Vector2[])m_UV.Clone();
            set => m_UV = CheckChannel(value, "uv");
        }

        public Color[] colors
        {
            get => (Color[])m_Colors.Clone();
            set => m_Colors = CheckChannel(value, "colors");
        }

        public Color32[] colors32
        {
            get
            {
                Color32[] result = new Color32[m_Colors.Length];
                for (int i = 0; i < result.Length; i++)
                {
                    result[i] = ToColor32(m_Colors[i]);
                }
                return result;
            }
            set
            {
                if (value == null || value.Length == 0)
                {
                    m_Colors = Array.Empty<Color>();
                    return;
                }
                Color[] result = new Color[value.Length];
                for (int i = 0; i < result.Length; i++)
                {
                    Color32 c = value[i];
                    result[i] = new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
                }
                m_Colors = CheckChannel(result, "colors32");
            }
        }

        // All the submeshes' triangles, one after another. Setting them makes a single submesh and recomputes the bounds.
        public int[] triangles
        {
            get
            {
                List<int> all = new List<int>();
                foreach (int[] sub in m_SubMeshes)
                {
                    all.AddRange(sub);
                }
                return all.ToArray();
            }
            set
            {
                int[] t = value == null ? Array.Empty<int>() : (int[])value.Clone();
                if (!CheckIndices(t))
                {
                    return;
                }
                m_SubMeshes.Clear();
                m_SubMeshes.Add(t);
                RecalculateBounds();
            }
        }

        public Bounds bounds
        {
            get => m_Bounds;
            set => m_Bounds = value;
        }

        /// <summary>
        /// keepVertexLayout is ignored here. In Unity it only decides whether the vertex format is
        /// kept, and the data is cleared either way, as it is in this stub.
        /// </summary>
        public void Clear(bool keepVertexLayout = true)
        {
            m_Vertices = Array.Empty<Vector3>();
            m_Normals = Array.Empty<Vector3>();
            m_UV = Array.Empty<Vector2>();
            m_Colors = Array.Empty<Color>();
            m_SubMeshes.Clear();
            m_Bounds = new Bounds(new Vector3(0f, 0f, 0f), new Vector3(0f, 0f, 0f));
        }

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0)
            {
                m_Bounds = new Bounds(new Vector3(0f, 0f, 0f), new Vector3(0f, 0f, 0f));
                return;
            }
            Vector3 min = m_Vertices[0];
            Vector3 max = m_Vertices[0];
            for (int i = 1; i < m_Vertices.Length; i++)
            {
                Vector3 v = m_Vertices[i];
                min = new Vector3(Math.Min(min.x, v.x), Math.Min(min.y, v.y), Math.Min(min.z, v.z));
                max = new Vector3(Math.Max(max.x, v.x), Math.Max(max.y, v.y), Math.Max(max.z, v.z));
            }
            m_Bounds = MakeBounds(min, max);
        }

        // Area-weighted face normals summed per vertex, then normalised.
        public void RecalculateNormals()
        {
            int count = m_Vertices.Length;
            double[] nx = new double[count], ny = new double[count], nz = new double[count];
            foreach (int[] sub in m_SubMeshes)
            {
                for (int i = 0; i + 2 < sub.Length; i += 3)
                {
                    int a = sub[i], b = sub[i + 1], c = sub[i + 2];
                    Vector3 pa = m_Vertices[a], pb = m_Vertices[b], pc = m_Vertices[c];
                    double e1x = pb.x - pa.x, e1y = pb.y - pa.y, e1z = pb.z - pa.z;
                    double e2x = pc.x - pa.x, e2y = pc.y - pa.y, e2z = pc.z - pa.z;
                    double fx = e1y * e2z - e1z * e2y;
                    double fy = e1z * e2x - e1x * e2z;
                    double fz = e1x * e2y - e1y * e2x;
                    nx[a] += fx; ny[a] += fy; nz[a] += fz;
                    nx[b] += fx; ny[b] += fy; nz[b] += fz;
                    nx[c] += fx; ny[c] += fy; nz[c] += fz;
                }
            }
            Vector3[] result = new Vector3[count];
            for (int i = 0; i < count; i++)
            {
                double len = Math.Sqrt(nx[i] * nx[i] + ny[i] * ny[i] + nz[i] * nz[i]);
                result[i] = len > 1e-12 ? new Vector3((float)(nx[i] / len), (float)(ny[i] / len), (float)(nz[i] / len)) : new Vector3(0f, 0f, 0f);
            }
            m_Normals = result;
        }

        // Replaces this mesh's data with the given meshes, each moved by its transform when useMatrices is set.
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes = true, bool useMatrices = true)
        {
            List<Vector3> verts = new List<Vector3>();
            List<Vector3> norms = new List<Vector3>();
            List<Vector2> uvs = new List<Vector2>();
            List<Color> cols = new List<Color>();
            List<int[]> subs = new List<int[]>();
            List<int> merged = new List<int>();
            bool anyNormals = false, anyUV = false, anyColors = false;
            foreach (CombineInstance ci in combine)
            {
                if (ci.mesh != null)
                {
                    anyNormals |= ci.mesh.m_Normals.Length > 0;
                    anyUV |= ci.mesh.m_UV.Length > 0;
                    anyColors |= ci.mesh.m_Colors.Length > 0;
                }
            }

            foreach (CombineInstance ci in combine)
            {
                Mesh source = ci.mesh;
                if (source == null)
                {
                    continue;
                }
                int baseIndex = verts.Count;
                Matrix4x4 m = ci.transform;
                float[] normalMatrix = useMatrices ? InverseTranspose3x3(m) : null;
                for (int i = 0; i < source.m_Vertices.Length; i++)
                {
                    Vector3 v = source.m_Vertices[i];
                    verts.Add(useMatrices ? TransformPoint(m, v) : v);
                    if (anyNormals)
                    {
                        Vector3 n = i < source.m_Normals.Length ? source.m_Normals[i] : new Vector3(0f, 0f, 0f);
                        norms.Add(useMatrices ? TransformNormal(normalMatrix, n) : n);
                    }
                    if (anyUV)
                    {
                        uvs.Add(i < source.m_UV.Length ? source.m_UV[i] : new Vector2(0f, 0f));
                    }
                    if (anyColors)
                    {
                        cols.Add(i < source.m_Colors.Length ? source.m_Colors[i] : new Color(1f, 1f, 1f, 1f));
                    }
                }

                int[] sourceTriangles = source.m_SubMeshes.Count == 0
                    ? Array.Empty<int>()
                    : source.m_SubMeshes[Math.Min(Math.Max(ci.subMeshIndex, 0), source.m_SubMeshes.Count - 1)];
                int[] shifted = new int[sourceTriangles.Length];
                for (int i = 0; i < shifted.Length; i++)
                {
                    shifted[i] = sourceTriangles[i] + baseIndex;
                }
                if (mergeSubMeshes)
                {
                    merged.AddRange(shifted);
                }
                else
                {
                    subs.Add(shifted);
                }
            }

            m_Vertices = verts.ToArray();
            m_Normals = norms.ToArray();
            m_UV = uvs.ToArray();
            m_Colors = cols.ToArray();
            m_SubMeshes.Clear();
            if (mergeSubMeshes)
            {
                m_SubMeshes.Add(merged.ToArray());
            }
            else
            {
                m_SubMeshes.AddRange(subs);
            }
            RecalculateBounds();
        }

        internal Mesh Duplicate(string newName)
        {
            Mesh copy = new Mesh();
            copy.name = newName;
            copy.m_Vertices = (Vector3[])m_Vertices.Clone();
            copy.m_Normals = (Vector3[])m_Normals.Clone();
            copy.m_UV = (Vector2[])m_UV.Clone();
            copy.m_Colors = (Color[])m_Colors.Clone();
            foreach (int[] sub in m_SubMeshes)
            {
                copy.m_SubMeshes.Add((int[])sub.Clone());
            }
            copy.m_Bounds = m_Bounds;
            return copy;
        }

        private T[] CheckChannel<T>(T[] value, string channel)
        {
            if (value == null || value.Length == 0)
            {
                return Array.Empty<T>();
            }
            if (value.Length != m_Vertices.Length)
            {
                Debug.LogError("Mesh." + channel + " is out of bounds. The supplied array needs to be the same size as the Mesh.vertices array.");
                return GetChannel<T>(channel);
            }
            return (T[])value.Clone();
        }

        private T[] GetChannel<T>(string channel)
        {
            switch (channel)
            {
                case "normals": return (T[])(object)m_Normals;
                case "uv": return (T[])(object)m_UV;
                default: return (T[])(object)m_Colors;
            }
        }

        private bool CheckIndices(int[] indices)
        {
            foreach (int index in indices)
            {
                if (index < 0 || index >= m_Vertices.Length)
                {
                    Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices.");
                    return false;
                }
            }
            return true;
        }

        internal static Bounds MakeBounds(Vector3 min, Vector3 max)
        {
            return new Bounds(
                new Vector3((min.x + max.x) * 0.5f, (min.y + max.y) * 0.5f, (min.z + max.z) * 0.5f),
                new Vector3(max.x - min.x, max.y - min.y, max.z - min.z));
        }

        internal static Vector3 TransformPoint(Matrix4x4 m, Vector3 v)
        {
            return new Vector3(
                m.m00 * v.x + m.m01 * v.y + m.m02 * v.z + m.m03,
                m.m10 * v.x + m.m11 * v.y + m.m12 * v.z + m.m13,
                m.m20 * v.x + m.m21 * v.y + m.m22 * v.z + m.m23);
        }

        private static float[] InverseTranspose3x3(Matrix4x4 m)
        {
            float a = m.m00, b = m.m01, c = m.m02;
            float d = m.m10, e = m.m11, f = m.m12;
            float g = m.m20, h = m.m21, i = m.m22;
            float ca = e * i - f * h, cb = -(d * i - f * g), cc = d * h - e * g;
            float cd = -(b * i - c * h), ce = a * i - c * g, cf = -(a * h - b * g);
            float cg = b * f - c * e, ch = -(a * f - c * d), ci = a * e - b * d;
            float det = a * ca + b * cb + c * cc;
            if (Math.Abs(det) < 1e-20f)
            {
                return new float[] { a, d, g, b, e, h, c, f, i };
            }
            // The inverse transpose is the cofactor matrix divided by the determinant (kept column by column).
            float inv = 1f / det;
            return new float[] { ca * inv, cd * inv, cg * inv, cb * inv, ce * inv, ch * inv, cc * inv, cf * inv, ci * inv };
        }

        private static Vector3 TransformNormal(float[] n, Vector3 v)
        {
            // n is a 3x3 matrix stored column by column.
            float x = n[0] * v.x + n[3] * v.y + n[6] * v.z;
            float y = n[1] * v.x + n[4] * v.y + n[7] * v.z;
            float z = n[2] * v.x + n[5] * v.y + n[8] * v.z;
            double len = Math.Sqrt(x * x + y * y + z * z);
            return len > 1e-12 ? new Vector3((float)(x / len), (float)(y / len), (float)(z / len)) : new Vector3(0f, 0f, 0f);
        }

        internal static Color32 ToColor32(Color c)
        {
            return new Color32(ToByte(c.r), ToByte(c.g), ToByte(c.b), ToByte(c.a));
        }

        private static byte ToByte(float f)
        {
            float v = f < 0f ? 0f : (f > 1f ? 1f : f);
            return (byte)Math.Round(v * 255f);
        }
    }

    public struct CombineInstance
    {
        public Mesh mesh { get; set; }
        public int subMeshIndex { get; set; }
        public Matrix4x4 transform { get; set; }
    }
}
