using System.Collections.Generic;
using UnityEngine;

namespace ni.utils.material
{
	/// <summary>
	/// The engine's sprite/mesh shaders and the materials made with them. Materials are allocated per user
	/// (allocMaterial*) and given back with freeMaterial, which destroys them; clearCache destroys every material
	/// still allocated (RendererHolder.clearCache, at startup and after an animation import).
	/// Shaders are compared by reference by the renderers (RendererHolder), so each is looked up once.
	/// </summary>
	public static class MaterialUtils
	{
		/// <summary>Hue/saturation/brightness/alpha adjustable sprite shader (_HSLAAdjust), the default of every mesh.</summary>
		public static readonly Shader shaderHSBA = Shader.Find("VellaLio/Sprites/HSBA");

		/// <summary>The HSBA shader with texture tiling (tiled sprites and particles).</summary>
		public static readonly Shader shaderHSBAWithTiling = Shader.Find("VellaLio/Sprites/HSBAWithTiling");

		/// <summary>Sprite shader tinted by a colour (RGBT), used by spots and offscreen textures.</summary>
		public static readonly Shader shaderComplexTint = Shader.Find("VellaLio/Sprites/ComplexTint");

		/// <summary>Particle shader with animated UVs.</summary>
		public static readonly Shader shaderUVParticles = Shader.Find("VellaLio/Particles/UVParticles");

		public static readonly Shader shaderAdditiveSoft = Shader.Find("Legacy Shaders/Particles/Additive (Soft)");

		public static readonly Shader shaderAlphaBlended = Shader.Find("Legacy Shaders/Particles/Alpha Blended");

		private static readonly HashSet<Material> myAllocated = new HashSet<Material>();

		public static Material allocMaterialHSBA(string name)
		{
			return allocMaterial(name, shaderHSBA);
		}

		public static Material allocMaterialComplexTint(string name)
		{
			return allocMaterial(name, shaderComplexTint);
		}

		/// <summary>Destroys a material made here; other materials (assets, renderer instances) are left alone.</summary>
		public static void freeMaterial(Material material)
		{
			if (material != null && myAllocated.Remove(material))
			{
				Object.Destroy(material);
			}
		}

		/// <summary>Destroys every material allocated and not freed yet.</summary>
		public static void clearCache()
		{
			foreach (Material material in myAllocated)
			{
				if (material != null)
				{
					Object.Destroy(material);
				}
			}
			myAllocated.Clear();
		}

		private static Material allocMaterial(string name, Shader shader)
		{
			Material material = new Material(shader);
			material.name = name;
			myAllocated.Add(material);
			return material;
		}
	}
}
