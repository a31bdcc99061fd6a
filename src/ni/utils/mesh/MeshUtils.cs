using System;
using System.Collections.Generic;
using ni.game.based;
using ni.utils.material;
using UnityEngine;

namespace ni.utils.mesh
{
	/// <summary>
	/// Meshes of the engine objects: a pool of reusable meshes (getMesh / freeMesh) and builders of simple shapes
	/// (a plane for full-screen fog and list backgrounds, a filled circle for spots). Shapes lie in the XY plane
	/// around the object's origin, facing the camera (-Z).
	/// </summary>
	public static class MeshUtils
	{
		private static readonly Stack<Mesh> myFreeMeshes = new Stack<Mesh>();

		/// <summary>An empty mesh, from the pool when one was freed.</summary>
		public static Mesh getMesh()
		{
			while (myFreeMeshes.Count > 0)
			{
				Mesh mesh = myFreeMeshes.Pop();
				if (mesh != null)
				{
					return mesh;
				}
			}
			return new Mesh();
		}

		/// <summary>Empties the mesh and gives it back to the pool (the caller must no longer use it).</summary>
		public static void freeMesh(this Mesh mesh)
		{
			if (mesh == null)
			{
				return;
			}
			mesh.Clear();
			mesh.name = string.Empty;
			myFreeMeshes.Push(mesh);
		}

		/// <summary>
		/// Makes the object a rectangle from (-halfWidth, -halfHeight) to (halfWidth, halfHeight) with uv 0..1:
		/// a MeshFilter with a pooled mesh, a MeshRenderer (with an HSBA material when it has none) and a BoxCollider
		/// of the same size, so that the plane can be hit by the UI raycasts.
		/// </summary>
		public static void createPlaneMesh(BaseObject target, float halfWidth, float halfHeight)
		{
			GameObject gameObject = target.gameObject;

			MeshFilter filter = gameObject.GetComponent<MeshFilter>();
			if (filter == null)
			{
				filter = gameObject.AddComponent<MeshFilter>();
			}
			Mesh mesh = getMesh();
			mesh.name = "plane: " + target.name;
			mesh.vertices = new Vector3[]
			{
				new Vector3(-halfWidth, -halfHeight, 0f),
				new Vector3(-halfWidth, halfHeight, 0f),
				new Vector3(halfWidth, halfHeight, 0f),
				new Vector3(halfWidth, -halfHeight, 0f)
			};
			mesh.uv = new Vector2[]
			{
				new Vector2(0f, 0f),
				new Vector2(0f, 1f),
				new Vector2(1f, 1f),
				new Vector2(1f, 0f)
			};
			mesh.triangles = new int[] { 0, 1, 2, 0, 2, 3 };
			mesh.RecalculateBounds();
			filter.sharedMesh = mesh;

			MeshRenderer renderer = gameObject.GetComponent<MeshRenderer>();
			if (renderer == null)
			{
				renderer = gameObject.AddComponent<MeshRenderer>();
			}
			if (renderer.sharedMaterial == null)
			{
				renderer.sharedMaterial = MaterialUtils.allocMaterialHSBA("plane: " + target.name);
			}

			BoxCollider collider = gameObject.GetComponent<BoxCollider>();
			if (collider == null)
			{
				collider = gameObject.AddComponent<BoxCollider>();
			}
			collider.center = Vector3.zero;
			collider.size = new Vector3(halfWidth * 2f, halfHeight * 2f, 0f);
		}

		/// <summary>A filled circle (triangle fan around the centre) of the given radius, uv mapped onto 0..1.</summary>
		public static Mesh createCircleMesh(int segments, float radius)
		{
			if (segments < 3)
			{
				segments = 3;
			}

			Vector3[] vertices = new Vector3[segments + 1];
			Vector2[] uv = new Vector2[segments + 1];
			int[] triangles = new int[segments * 3];

			vertices[0] = Vector3.zero;
			uv[0] = new Vector2(0.5f, 0.5f);
			for (int i = 0; i < segments; i++)
			{
				double angle = 2.0 * Math.PI * i / segments;
				float cos = (float)Math.Cos(angle);
				float sin = (float)Math.Sin(angle);
				vertices[i + 1] = new Vector3(cos * radius, sin * radius, 0f);
				uv[i + 1] = new Vector2(0.5f + cos * 0.5f, 0.5f + sin * 0.5f);

				// clockwise seen from -Z (the camera side)
				triangles[i * 3] = 0;
				triangles[i * 3 + 1] = (i + 1) % segments + 1;
				triangles[i * 3 + 2] = i + 1;
			}

			Mesh mesh = getMesh();
			mesh.name = "circle";
			mesh.vertices = vertices;
			mesh.uv = uv;
			mesh.triangles = triangles;
			mesh.RecalculateBounds();
			return mesh;
		}
	}
}
