/*
 * Builds a grid mesh in the XY plane whose tiles share vertices from a (xSize+1) by (ySize+1)
 * lattice. The lattice is stored row by row, with row 0 at the top and later rows going down, and
 * is centred on the origin. Each tile gets two triangles, every UV is (0,0) and the normals are
 * zero. A mesh given to setMesh is refilled instead of one from MeshUtils.
 */
using ni.utils.mesh;
using UnityEngine;

namespace ni.game.based.grid
{
	public class GridMeshOneTexture
	{
		private Mesh myMesh;
		public void setMesh(Mesh mesh)
		{
			myMesh = mesh;
		}
		public Mesh getMesh()
		{
			return myMesh;
		}

		private Vector2[] myUV;
		public Vector2[] getUV()
		{
			return myUV;
		}

		public void buildMesh(int xSize, int ySize, float tileSizeX, float tileSizeY, float offset)
		{
			int trisCount = xSize * ySize * 2;
			int lengthX = xSize + 1;
			int lengthY = ySize + 1;
			int verticesCount = lengthX * lengthY;
			float aX = xSize * tileSizeX / 2f;
			float aZ = ySize * tileSizeY / 2f;

			Vector3[] v = new Vector3[verticesCount];
			Vector3[] normals = new Vector3[verticesCount];
			Vector2[] uv = new Vector2[verticesCount];
			int[] tris = new int[trisCount * 3];

			for(int xz = 0; xz < ySize; xz++)
			{
				for(int x = 0; x < xSize; x++)
				{
					// For tile (x, row), i = row*lengthX + x is its top-left vertex, and the
					// triangles are (i, i+lengthX+1, i+lengthX) and (i, i+1, i+lengthX+1). With
					// xSize 2, tile 1 of row 0 gives (1, 5, 4) and (1, 2, 5).
					int index = (xz * xSize + x) * 6;
					tris[index + 0] = xz * lengthX + x;
					tris[index + 2] = xz * lengthX + x + lengthX;
					tris[index + 1] = xz * lengthX + x + lengthX + 1;
					tris[index + 3] = xz * lengthX + x;
					tris[index + 5] = xz * lengthX + x + lengthX + 1;
					tris[index + 4] = xz * lengthX + x + 1;
				}
			}

			for(int y = 0; y < lengthY; y++)
            {
				for(int x = 0; x < lengthX; x++)
				{
					int index = y * lengthX + x;
					// With xSize 2 and tileSizeX 1, aX is 1, so the three columns land at x = -1,
					// 0 and 1.
					v[index] = new Vector3(x * tileSizeX - aX, - y * tileSizeY + aZ, 0);
					uv[index] = new Vector2(0, 0);
				}
			}

			if(myMesh == null)
			{
				myMesh = MeshUtils.getMesh();
			}

            myMesh.name = "grid.mesh";
			myMesh.Clear();
			myMesh.vertices = v;
			myMesh.triangles = tris;
			myMesh.normals = normals;
			myMesh.uv = uv;
			myUV = uv;
		}
	}
}
