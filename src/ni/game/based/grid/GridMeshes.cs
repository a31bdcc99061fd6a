/*
 * Builds a triangle grid mesh with heights. Points are laid out in rows spaced by an equilateral
 * triangle's height, with every odd row shifted by half a side. Each point's y comes from a
 * row-major elevation array scaled by 200. The Mesh object is created once and its data replaced
 * on each build.
 */
using UnityEngine;

using ni.utils.geometry;
using ni.utils.math;
using ni.utils.mesh;
using ni.utils.str;

namespace ni.game.based.grid {
	public class TrianglesGridMeshWithHeights {
		public Mesh getMesh() {
			return myMesh;
		}
		public Vector2[] getUV() {
			return myUV;
		}


		/// <summary>
		/// elevation is read as rows of width dim starting at (offsetX, offsetY), so (offsetY +
		/// pointsZ - 1) * dim + offsetX + pointsX - 1 must be a valid index.
		/// </summary>
		public void buildMesh(int pointsX, int pointsZ, float triangleSideSize, int offsetX, int offsetY, float[] elevation, int dim) {
			float height = TriangleGeometryUtil.calculateEquilateralTriangleHeight(triangleSideSize);
			float halfSideSize = triangleSideSize / 2f;
			
			int pointsCount = pointsX * pointsZ;
			
			// amount of triangles
			int trianglesX = pointsX - 1;
			// Each pair of adjacent point rows yields two triangle rows: pointsX = 3 and pointsZ =
			// 3 give 2 × 4 = 8 triangles and 24 indices.
			int trianglesZ = (pointsZ - 1) * 2;
			
			int trianglesCount = trianglesX * trianglesZ;
			
			Vector3[] vertices = new Vector3[pointsCount];
			Vector3[] normals = new Vector3[pointsCount];
			Vector2[] uv = new Vector2[pointsCount];
			
			int trianglesVerticesCount = trianglesCount * 3;
			int[] indices = new int[trianglesVerticesCount];
			
			int idx = 0;
			for (int z = 0; z < pointsZ; z ++) {
				// 0 => 0, 1 => 1, 2 => 0, 3 => 1, 4 => 0, 5 => 1 ...
				int isOddPoint = z % 2;
				for (int x = 0; x < pointsX; x ++) {
					float xx = x * triangleSideSize + isOddPoint * halfSideSize;
					float zz = z * height;
					int globalIdx = (offsetY + z)* dim + offsetX + x;
					vertices [idx] = new Vector3(xx, elevation[globalIdx] * 200f, zz);
					
					idx ++;
				}
			}
			
			int trisIdx = 0;
			for (int zOffset = 0; zOffset < trianglesZ; zOffset ++) {
				// Remainders 0 and 1 pair a row with the shifted row after it, and 2 and 3 pair a
				// shifted row with the unshifted one after it. For example, zOffset 2, xOffset 0
				// and pointsX 3 give indices 3, 6, 7.
				int remainder = zOffset % 4;
				
				for (int xOffset = 0; xOffset < trianglesX; xOffset++) {
					switch (remainder) {
						case 0: {
							int rowOffset = xOffset;
							int halfRowOffset = zOffset / 2;
							int row = halfRowOffset * pointsX + rowOffset;
							indices[trisIdx + 0] = row;
							indices[trisIdx + 2] = row + 1;
							indices[trisIdx + 1] = (halfRowOffset + 1) * pointsX + rowOffset;
						} break;
						
						case 1: {
							int rowOffset = xOffset;
							int halfRowOffset = (zOffset - 1) / 2 + 1;
							int row1 = halfRowOffset * pointsX + rowOffset;
							indices[trisIdx + 0] = (halfRowOffset - 1) * pointsX + rowOffset + 1;
							indices[trisIdx + 2] = row1 + 1;
							indices[trisIdx + 1] = row1;
						} break;

						case 2: {
							int rowOffset = xOffset;
							int halfRowOffset = zOffset / 2 + 1;
							int row1 = halfRowOffset * pointsX + rowOffset;
							indices[trisIdx + 0] = (halfRowOffset - 1) * pointsX + rowOffset;
							indices[trisIdx + 2] = row1 + 1;
							indices[trisIdx + 1] = row1;
						} break;

						case 3: {
							int rowOffset = xOffset;
							int halfRowOffset = (zOffset - 1) / 2;
							int row = halfRowOffset * pointsX + rowOffset;
							indices[trisIdx + 0] = row;
							indices[trisIdx + 2] = row + 1;
							indices[trisIdx + 1] = (halfRowOffset + 1) * pointsX + rowOffset + 1;
						} break;
					}	
					
					trisIdx += 3;
				}
			}
			
			if (myMesh == null) {
				myMesh = MeshUtils.getMesh();
			}
			
			myMesh.name = "grid.mesh";
			myMesh.Clear();
			myMesh.vertices = vertices;
			myMesh.triangles = indices;
			// normals and uv are never filled, so they stay zero; RecalculateNormals then replaces
			// the zero normals, while the zero uv is what getUV returns.
			myMesh.normals = normals;
			myMesh.uv = uv;
			
			myUV = uv;
			myMesh.RecalculateNormals();
		}

		private Mesh myMesh;
		private Vector2[] myUV;
	}
}
