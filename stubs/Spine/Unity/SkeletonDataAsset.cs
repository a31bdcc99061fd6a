// Stand-in for Spine.Unity.SkeletonDataAsset: a skeleton JSON with its atlas; reads the SkeletonData once and keeps it.
using System;
using UnityEngine;

namespace Spine.Unity
{
    public class SkeletonDataAsset : UnityEngine.Object
    {
        internal SpineAtlasAsset atlasAsset;
        internal TextAsset skeletonJSON;

        private SkeletonData m_SkeletonData;
        private AnimationStateData m_StateData;

        /// <summary>
        /// The scale argument is ignored in this stub, whereas Spine scales the skeleton data it
        /// reads by it.
        /// </summary>
        public static SkeletonDataAsset CreateRuntimeInstance(TextAsset skeletonDataFile, SpineAtlasAsset atlasAsset, bool initialize, float scale)
        {
            SkeletonDataAsset skeletonDataAsset = new SkeletonDataAsset();
            skeletonDataAsset.skeletonJSON = skeletonDataFile;
            skeletonDataAsset.atlasAsset = atlasAsset;
            if (skeletonDataFile != null)
            {
                skeletonDataAsset.name = skeletonDataFile.name + "_SkeletonData";
            }
            if (initialize)
            {
                skeletonDataAsset.GetSkeletonData(true);
            }
            return skeletonDataAsset;
        }

        // Null (with an error unless quiet) when the skeleton file or the atlas is missing or the file is not Spine JSON.
        public SkeletonData GetSkeletonData(bool quiet)
        {
            if (m_SkeletonData != null)
            {
                return m_SkeletonData;
            }
            if (skeletonJSON == null)
            {
                if (!quiet)
                {
                    Debug.LogError("Skeleton JSON file not set for SkeletonData asset: " + name);
                }
                return null;
            }
            if (atlasAsset == null)
            {
                if (!quiet)
                {
                    Debug.LogError("Atlas not set for SkeletonData asset: " + name);
                }
                return null;
            }
            try
            {
                // This stub reads only JSON text and uses neither the atlas nor a scale, whereas
                // Spine also reads binary skeleton files and resolves attachments against the
                // atlas.
                m_SkeletonData = SkeletonData.ReadJson(skeletonJSON.text);
            }
            catch (Exception e)
            {
                if (!quiet)
                {
                    Debug.LogError("Error reading skeleton JSON file for SkeletonData asset: " + name + "\n" + e.Message);
                }
                return null;
            }
            m_StateData = new AnimationStateData(m_SkeletonData);
            return m_SkeletonData;
        }

        internal AnimationStateData GetAnimationStateData()
        {
            if (m_StateData != null)
            {
                return m_StateData;
            }
            GetSkeletonData(false);
            return m_StateData;
        }
    }
}
