// Stand-in for Spine.Unity.SpineAtlasAsset: an atlas text with its page textures and one material per page.
using UnityEngine;

namespace Spine.Unity
{
    public class SpineAtlasAsset : UnityEngine.Object
    {
        internal Material[] materials;

        // As in spine-unity: each texture gets a copy of materialPropertySource showing that texture.
        public static SpineAtlasAsset CreateRuntimeInstance(TextAsset atlasText, Texture2D[] textures, Material materialPropertySource, bool initialize)
        {
            SpineAtlasAsset atlasAsset = new SpineAtlasAsset();
            int count = textures == null ? 0 : textures.Length;
            atlasAsset.materials = new Material[materialPropertySource == null ? 0 : count];
            for (int i = 0; i < atlasAsset.materials.Length; i++)
            {
                Material material = new Material(materialPropertySource);
                if (textures[i] != null)
                {
                    material.mainTexture = textures[i];
                    material.name = materialPropertySource.name + " " + textures[i].name;
                }
                atlasAsset.materials[i] = material;
            }
            if (atlasText != null)
            {
                atlasAsset.name = atlasText.name;
            }
            if (initialize && atlasText == null)
            {
                Debug.LogError("Atlas file not set for atlas asset: " + atlasAsset.name);
            }
            return atlasAsset;
        }
    }
}
