// Stand-in for Spine.Unity.SkeletonRenderer, SkeletonAnimation and MeshGenerator: a skeleton on a GameObject, animated per frame, not drawn.
using UnityEngine;

namespace Spine.Unity
{
    public class MeshGenerator
    {
    }

    [RequireComponent(typeof(MeshRenderer))]
    [RequireComponent(typeof(MeshFilter))]
    public class SkeletonRenderer : MonoBehaviour
    {
        internal SkeletonDataAsset skeletonDataAsset;
        internal bool valid;
        internal Skeleton skeleton;

        public Skeleton Skeleton
        {
            get
            {
                Initialize(false);
                return skeleton;
            }
        }

        // Builds the skeleton from the data asset; stays invalid (Skeleton null) when the data cannot be read.
        public virtual void Initialize(bool overwrite)
        {
            if (valid && !overwrite)
            {
                return;
            }
            valid = false;
            skeleton = null;
            if (skeletonDataAsset == null)
            {
                return;
            }
            SkeletonData skeletonData = skeletonDataAsset.GetSkeletonData(false);
            if (skeletonData == null)
            {
                return;
            }
            valid = true;
            skeleton = new Skeleton(skeletonData);
        }
    }

    public class SkeletonAnimation : SkeletonRenderer
    {
        private AnimationState m_State;

        public AnimationState AnimationState
        {
            get
            {
                Initialize(false);
                return m_State;
            }
        }

        // As in spine-unity: a new GameObject "New Spine GameObject" with this component, initialized from the data asset.
        public static SkeletonAnimation NewSkeletonAnimationGameObject(SkeletonDataAsset skeletonDataAsset)
        {
            GameObject gameObject = new GameObject("New Spine GameObject");
            SkeletonAnimation skeletonAnimation = gameObject.AddComponent<SkeletonAnimation>();
            if (skeletonDataAsset != null)
            {
                skeletonAnimation.skeletonDataAsset = skeletonDataAsset;
                skeletonAnimation.Initialize(false);
            }
            return skeletonAnimation;
        }

        public override void Initialize(bool overwrite)
        {
            if (valid && !overwrite)
            {
                return;
            }
            m_State = null;
            base.Initialize(overwrite);
            if (!valid)
            {
                return;
            }
            m_State = new AnimationState(skeletonDataAsset.GetAnimationStateData());
        }

        // Unity message: advances the animation time by the frame's delta time.
        protected virtual void Update()
        {
            if (!valid || m_State == null)
            {
                return;
            }
            m_State.Update(Time.deltaTime);
        }
    }
}
