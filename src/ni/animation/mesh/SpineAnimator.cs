/*
 * Loads a Spine skeleton at runtime from assets named after the serialized "atlas" value, builds a
 * child SkeletonAnimation that loops the animation named "animation", and registers a MeshRenderer
 * holder with the entity's color settings. onBaseObjectConstructed must run first to bind the
 * AnimationComponent that update checks. unSerialize must run before getCollider, hit testing or
 * bounds, because they use the skeleton object it creates. update only advances an internal clock,
 * by the gameplay delta while the component is suspended and by the frame delta otherwise.
 */
using App.Events;
using Application;
using EditorEvents;
using Game;
using Gameplay;
using ni.game.based;
using ni.game.logic;
using ni.serialization;
using ni.utils.str;
using Spine.Unity;
using UnityEngine;

namespace ni.animation.mesh {

public class SpineRendererHolder : RendererHolder {
    private readonly SpineAnimator mySpineAnimator;

    public SpineRendererHolder(MeshRenderer renderer, SpineAnimator spineAnimator)
        : base(renderer, spineAnimator.TransformDataComponent, () => true) {
        mySpineAnimator = spineAnimator;
    }

    /// <summary>
    /// Forwards to SpineAnimator.updateShader and then disables the animator's own MeshRenderer
    /// holder; the renderer on the skeleton child object is separate and is the one hit tests read.
    /// </summary>
    public override void updateShader() {
        mySpineAnimator.updateShader();
        mySpineAnimator.rendererHolder.Enabled = false;
    }
}

public class SpineAnimator : BaseObject, ISpotUpdater {
    private float myTotalTime;
    private float myCurrentTime;

    private AnimationComponent myDeltaTimeUpdaterComponent;
    public AnimationComponent DeltaTimeUpdaterComponent {
        get {
            return myDeltaTimeUpdaterComponent;
        }
    }
    public AnimationComponent Animation { get { return myDeltaTimeUpdaterComponent; } }

    private TextAsset skeletonJson;
    private TextAsset atlasText;
    private Texture2D[] textures;
    private Material materialPropertySource;
    private SkeletonAnimation runtimeSkeletonAnimation;

    public SpineAnimator() {
        myNeedInternalLayout = false;
    }

    protected override void onBaseObjectConstructed(GameEntity thisEntity) {
        // Registers this animator on the entity's SpineAnimatorComponent and binds the
        // AnimationComponent whose state gates update.
        thisEntity.GetComponent<SpineAnimatorComponent>(Game2.Tweener.GetComponentKey<SpineAnimatorComponent>()).Animator = this;
        myDeltaTimeUpdaterComponent = thisEntity.GetComponent<AnimationComponent>(Game2.Tweener.GetComponentKey<AnimationComponent>());
        myDeltaTimeUpdaterComponent.Initialize(this, true);
    }

    public override Str getAnimatorType() {
        return SystemStrings.str_spineAnimator;
    }

    public override void unSerialize(JsonSerializer serializer) {
        setName(serializer.getStr("name"));

        // A non-empty "class" with a non-empty name means the settings come from the registry
        // entry of that name: it is unserialized in full, _unSerializeImpl then runs with this
        // serializer, and the loading below is skipped for this JSON.
        if (!Str.isNullOrEmpty(serializer.getStr("class"))
            && !Str.isNullOrEmpty(myName)) {

            JsonSerializer newSerializer = AnimatorRegistry.getJson(myName);
            if (newSerializer != null) {
                unSerialize(newSerializer);
                _unSerializeImpl(serializer, false);
                return;
            }
        }

        myTotalTime = serializer.getFloat("t", 0.0f);
        name = "SA: " + myName;

        // Four assets derive from one name; e.g. "hero" loads text "hero.atlas", material
        // "hero_Material", and "hero" itself both as a texture and as the skeleton JSON.
        Str atlas = serializer.getStr("atlas");

        ResourceHandle<TextAsset> atlasJsonOptional = Game2.Profile.Load<TextAsset>(Str.create(atlas.String + ".atlas"));
        atlasText = atlasJsonOptional.Asset();

        ResourceHandle<Material> materialOptional = Game2.Profile.Load<Material>(Str.create(atlas.String + "_Material"));
        materialPropertySource = materialOptional.Asset();

        ResourceHandle<Texture2D> textureOptional = Game2.Profile.Load<Texture2D>(atlas);
        textures = new Texture2D[] { textureOptional.Asset() };

        ResourceHandle<TextAsset> skeletonJsonOptional = Game2.Profile.Load<TextAsset>(atlas);
        skeletonJson = skeletonJsonOptional.Asset();

        SpineAtlasAsset spineAtlasAsset = SpineAtlasAsset.CreateRuntimeInstance(atlasText, textures, materialPropertySource, true);

        // Skeleton data is scaled by 0.01 and loaded eagerly through GetSkeletonData before the
        // SkeletonAnimation object is built from it.
        SkeletonDataAsset skeletonRuntimeAsset = SkeletonDataAsset.CreateRuntimeInstance(skeletonJson, spineAtlasAsset, true, 0.01f);
        skeletonRuntimeAsset.GetSkeletonData(false);

        runtimeSkeletonAnimation = SkeletonAnimation.NewSkeletonAnimationGameObject(skeletonRuntimeAsset);
        runtimeSkeletonAnimation.Initialize(false);
        runtimeSkeletonAnimation.Skeleton.SetSlotsToSetupPose();
        // Track 0, looping; the skeleton JSON must contain an animation with exactly this name.
        runtimeSkeletonAnimation.AnimationState.SetAnimation(0, "animation", true);
        // Parented under this object so the skeleton follows its transform.
        runtimeSkeletonAnimation.transform.SetParent(transform);

        rendererHolder = new SpineRendererHolder(TransformUtils.MyAddComponent<MeshRenderer>(this), this);

        getEntity().GetComponent<RendererColorSettings>(RendererColorSettings.TypeKey).Renderer = rendererHolder;
    }

    public override Collider getCollider() {
        if (myCollider == null) {
            // Created once and added to the skeleton object, not to this one;
            // runtimeSkeletonAnimation must already exist from unSerialize.
            myCollider = TransformUtils.MyAddComponent<MeshCollider>(runtimeSkeletonAnimation);
        }
        return myCollider;
    }

    public override bool testAlphaForHit(RaycastHit hit) {
        return testAlphaForHit(hit, runtimeSkeletonAnimation.transform.GetComponent<Renderer>());
    }

    public override void updateCollider() {
        if (getCollider() != null) {
            isComposite();
        }
    }

    /// <summary>
    /// Stores the collider bounds unchanged through setMaxAABB but returns a box with y negated and
    /// z flattened to 0; e.g. collider y from 1 to 3 yields y from -3 to -1.
    /// </summary>
    public override Bounds calculateMaxAABB() {
        Bounds bounds = getCollider().bounds;
        Bounds maxBounds;

        maxBounds = new Bounds();

        maxBounds.min = new Vector3(bounds.min.x, -bounds.max.y, 0);
        maxBounds.max = new Vector3(bounds.max.x, -bounds.min.y, 0);

        setMaxAABB(bounds);

        return maxBounds;
    }

    public void updateShader() {
    }

    public override void update(float deltaTime, float gameplayDeltaTime) {
        // Time stands still until the AnimationComponent is active and ready.
        if (!DeltaTimeUpdaterComponent.IsActiveAndReady()) {
            return;
        }
        if (DeltaTimeUpdaterComponent.IsSuspended()) {
            myCurrentTime += gameplayDeltaTime;
        } else {
            myCurrentTime += deltaTime;
        }
    }

    protected override void onDestroyEvent() {
        base.onDestroyEvent();
    }
}

}
