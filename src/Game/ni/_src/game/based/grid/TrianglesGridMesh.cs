/*
 * Builds a mesh of equilateral triangles in the XY plane, one triangle per tile, each with three
 * vertices of its own. Rows come in pairs: two rows with the same y / 2 form one horizontal strip
 * one triangle high. One row of the pair points down and the other points up and fills the gaps,
 * and alternate strips are shifted by half a side. Normals and UVs are zero-filled, and the Mesh
 * is created once and then cleared on each rebuild.
 */
using ni.utils.geometry;
using ni.utils.mesh;
using UnityEngine;

namespace ni.game.based.grid
{
	public class TrianglesGridMesh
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

		public void buildMesh(int numTilesX, int numTilesY, float triangleSideSize, float offset)
		{
			float height = TriangleGeometryUtil.calculateEquilateralTriangleHeight(triangleSideSize);
			float half = triangleSideSize / 2;
			int tilesCount = numTilesX * numTilesY;
			int trisCount = tilesCount * 3;
			int verticesCount = tilesCount * 3;

			Vector3[] vertices = new Vector3[verticesCount];
			Vector3[] normals = new Vector3[verticesCount];
			Vector2[] uv = new Vector2[verticesCount];
			int[] tris = new int[trisCount];

			int v = 0;

			for(int y = 0; y < numTilesY; y++)
			{
				for(int x = 0; x < numTilesX; x++)
				{
					int index = y / 2;
					float lx; float ly;

					// y % 4 picks the shape. Case 0 has a flat top starting at x*side with the
					// apex below; case 1 is an apex-up triangle shifted by half a side into the
					// gap. With side 2, row 0 at x 0 gives (0,0), (2,0), (1,-h) and row 1 gives
					// (2,0), (3,-h), (1,-h). Cases 2 and 3 repeat this one strip lower, with the
					// up and down roles swapped.
					switch(y % 4)
					{
						case 0:
							lx = x * triangleSideSize;
							ly = -index * height;
							vertices[v] = new Vector3(lx, ly);
							vertices[v + 1] = new Vector3(lx + triangleSideSize, ly);
							vertices[v + 2] = new Vector3(lx + half, ly - height);
							break;
						case 1:
							lx = x * triangleSideSize + half;
							ly = -index * height;
							vertices[v] = new Vector3(lx + half, ly);
							vertices[v + 1] = new Vector3(lx + triangleSideSize, ly - height);
							vertices[v + 2] = new Vector3(lx, ly - height);
							break;
						case 2:
							lx = x * triangleSideSize;
							ly = -index * height;
							vertices[v] = new Vector3(lx + half, ly);
							vertices[v + 1] = new Vector3(lx + triangleSideSize, ly - height);
							vertices[v + 2] = new Vector3(lx, ly - height);
							break;
						case 3:
							lx = x * triangleSideSize + half;
							ly = -index * height;
							vertices[v] = new Vector3(lx, ly);
							vertices[v + 1] = new Vector3(lx + triangleSideSize, ly);
							vertices[v + 2] = new Vector3(lx + half, ly - height);
							break;
					}
					// Vertices are written in order, so each triangle indexes its own three
					// vertices v, v+1 and v+2.
					tris[v] += v;
					tris[v + 1] += v + 1;
					tris[v + 2] += v + 2;
					v += 3;
				}
			}

			if(myMesh == null)
			{
				myMesh = MeshUtils.getMesh();
			}

			myMesh.name = "grid.mesh";
			myMesh.Clear();
			myMesh.vertices = vertices;
			myMesh.triangles = tris;
			myMesh.normals = normals;
			myMesh.uv = uv;
			myUV = uv;
		}
	}
}
