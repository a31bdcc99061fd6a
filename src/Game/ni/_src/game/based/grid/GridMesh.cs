/*
 * Builds a flat grid mesh in the XY plane where every tile is a separate quad with four vertices
 * of its own, so neighbouring tiles share no vertex indices. buildMesh computes the corner
 * positions, indexes two triangles per tile, and loads the arrays into one Mesh that is created on
 * the first call and cleared and refilled on later calls. Normals and UVs are zero-filled arrays
 * of the right length.
 */
using ni.utils.geometry;
using ni.utils.mesh;
using UnityEngine;

namespace ni.game.based.grid
{
    public class GridMesh
    {
        private Mesh myMesh;
        public Mesh getMesh()
        {
            return myMesh;
        }

        private Vector2[] myUV;
        /// <summary>
        /// Returns the UV array from the most recent buildMesh, or null before the first build.
        /// </summary>
        public Vector2[] getUV()
        {
            return myUV;
        }

        /// <summary>
        /// Tiles are centred on the origin: with xSize 4 and tileSizeX 1 the column left edges sit
        /// at -2, -1, 0 and 1. Every corner, the two mixed ones included, moves by offset times the
        /// sum of its own centred coordinates on both axes; corner 1 sits at centred (bx, ay),
        /// whose sum is axy + 1, and the ±offset terms turn axy and bxy into exactly that. With
        /// offset 0.1, corner 0 of tile (0,0) in a 2 by 2 grid moves from (-1,-1) to (-1.2,-1.2),
        /// and copies of a shared corner stay together.
        /// </summary>
        public void buildMesh(int xSize, int ySize, float tileSizeX, float tileSizeY, float offset)
        {
            int tilesCount = xSize * ySize;
            int facesCount = tilesCount * 6;
            int verticesCount = tilesCount * 4;

            Vector3[] vertices = new Vector3[verticesCount];
            Vector3[] normals = new Vector3[verticesCount];
            Vector2[] uv = new Vector2[verticesCount];
            int[] f = new int[facesCount];

            int v = 0;

            for(int y = 0; y < ySize; y++)
            {
                for(int x = 0; x < xSize; x++)
                {
                    float ax = x - xSize / 2.0f;
                    float ay = y - ySize / 2.0f;
                    float axy = ax + ay;
                    float bx = x + 1 - xSize / 2.0f;
                    float by = y + 1 - ySize / 2.0f;
                    float bxy = bx + by;
                    float a = ax * tileSizeX + axy * offset;
                    float c = ay * tileSizeY + axy * offset;
                    float b = bx * tileSizeX + bxy * offset;
                    float d = by * tileSizeY + bxy * offset;
                    vertices[v] = new Vector3(a, c, 0);
                    vertices[v + 1] = new Vector3(b - offset, c + offset, 0);
                    vertices[v + 2] = new Vector3(b, d, 0);
                    vertices[v + 3] = new Vector3(a + offset, d - offset, 0);
                    v += 4;
                }
            }

            // Each quad becomes triangles (v, v+2, v+1) and (v, v+3, v+2); the array starts at
            // zero, so += simply stores these indices.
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
            // Clearing first lets a smaller vertex array be assigned without the old triangle
            // indices pointing past its end.
            myMesh.Clear();
            myMesh.vertices = vertices;
            myMesh.triangles = f;
            myMesh.normals = normals;
            myMesh.uv = uv;
            myUV = uv;
        }
    }
}
