/*
 * Builds a flat grid mesh lying in the XZ plane at height zero, with xSize by zSize tiles that
 * each have four separate vertices. buildMesh computes the corners, indexes two triangles per
 * tile, and loads the arrays into a Mesh that is made once and then cleared and refilled on every
 * later build. Normals and UVs stay zero-filled, and getUV returns the UV array of the last build.
 */
using ni.utils.geometry;
using ni.utils.mesh;
using UnityEngine;

namespace ni.game.based.grid
{
    public class GridMeshWithHeights
    {
        private Mesh myMesh;
        public Mesh getMesh()
        {
            return myMesh;
        }

        private Vector2[] myUV;
        public Vector2[] getUV()
        {
            return myUV;
        }

        /// <summary>
        /// Coordinates are centred per axis (x - xSize/2), so a 2 by 2 grid of unit tiles spans -1
        /// to 1 on X and Z. A non-zero offset moves each corner by offset times the sum of its
        /// centred X and Z on both axes. Corners 1 and 3 reach that same sum through the ±offset
        /// terms, so corners shared by neighbouring tiles stay together; with offset 0.1, corner 0
        /// of tile (0,0) moves from (-1, 0, -1) to (-1.2, 0, -1.2).
        /// </summary>
        public void buildMesh(int xSize, int zSize, float tileSizeX, float tileSizeZ, float offset)
        {
            int tilesCount = xSize * zSize;
            int facesCount = tilesCount * 6;
            int verticesCount = tilesCount * 4;

            Vector3[] vertices = new Vector3[verticesCount];
            Vector3[] normals = new Vector3[verticesCount];
            Vector2[] uv = new Vector2[verticesCount];
            int[] f = new int[facesCount];

            int v = 0;

            for(int z = 0; z < zSize; z++)
            {
                for(int x = 0; x < xSize; x++)
                {
                    float ax = x - xSize / 2.0f;
                    float az = z - zSize / 2.0f;
                    float axz = ax + az;
                    float bx = x + 1 - xSize / 2.0f;
                    float bz = z + 1 - zSize / 2.0f;
                    float bxz = bx + bz;
                    float a = ax * tileSizeX + axz * offset;
                    float c = az * tileSizeZ + axz * offset;
                    float b = bx * tileSizeX + bxz * offset;
                    float d = bz * tileSizeZ + bxz * offset;
                    vertices[v] = new Vector3(a, 0, c);
                    vertices[v + 1] = new Vector3(b - offset, 0, c + offset);
                    vertices[v + 2] = new Vector3(b, 0, d);
                    vertices[v + 3] = new Vector3(a + offset, 0, d - offset);
                    v += 4;
                }
            }

            // Each tile's triangles are (v, v+2, v+1) and (v, v+3, v+2) over its four vertices;
            // the zero-initialised array makes += a plain store.
            int q = 0;
            v = 0;
            for(int i = 0; i < tilesCount; i++)
            {
                f[q] += v;
                f[q + 2] += v + 1;
                f[q + 1] += v + 2;
                f[q + 3] += v;
                f[q + 5] += v + 2;
                f[q + 4] += v + 3;
                v += 4;
                q += 6;
            }
            if(myMesh == null)
            {
                myMesh = MeshUtils.getMesh();
            }

            myMesh.name = "grid.mesh";
            // Cleared before assignment so that a smaller vertex array is not checked against the
            // previous, larger triangle list.
            myMesh.Clear();
            myMesh.vertices = vertices;
            myMesh.triangles = f;
            myMesh.normals = normals;
            myMesh.uv = uv;
            myUV = uv;
        }
    }
}
