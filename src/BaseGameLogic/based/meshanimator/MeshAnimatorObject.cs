/*
 * Displays a pooled MeshAnimator chosen by resource name and replays stored playback, camera,
 * color and tiling settings onto it. Loading reads the settings into fields in _unSerializeImpl,
 * which can then call onCreated. When a resource name is set, onCreated calls setMesh, which swaps
 * the animator, and then applyConfig, which pushes the fields onto it. Before an animator goes
 * back to MeshAnimatorPool, setMesh and the destroy handler both reset its darken and color state.
 * serialize writes most settings only when they differ from the defaults that _unSerializeImpl
 * falls back to for missing keys.
 */
using System;
using App.Trees;
using Application;
using Database;
using EditorEvents;
using Game;
using Gameplay;
using ni.animation;
using ni.animation.mesh;
using ni.events;
using ni.game.logic;
using ni.game.tutorial;
using ni.serialization;
using ni.utils;
using ni.utils.math;
using ni.utils.str;
using UnityEngine;

namespace ni.game.based {
    public class MeshAnimatorObject : BaseObject {
        public MeshAnimator myMeshAnimator;
        public NamedStyle myAnimationObjectName;
        public MeshAnimatorRecord MeshAnimatorObjectApplier;

        /// <summary>
        /// Empty means no animator has been loaded from the pool yet. setMesh and the destroy
        /// handler check this before returning an animator to the pool.
        /// </summary>
        private Str myResName = Str.Empty;

        /// <summary>
        /// -1 means no index is stored. applyConfig uses sequenceName first and falls back to this
        /// index only when it is 0 or above.
        /// </summary>
        private int sequence = -1;
        private Str sequenceName = Str.Empty;
        private int frameIndex = 0;
        private int cameraIndex = 6;
        private bool playAnimation = false;
        private bool myIsHoverable = false;
        private bool myIsBlending = false;
        private int myFps = 0;

        private float tilingScaleX = 1;
        private float tilingScaleY = 1;
        private bool useTiling = false;

        /// <summary>
        /// Kept separately from the renderer and pushed onto it in applyConfig, so the values
        /// survive a mesh swap, which resets the renderer to defaults.
        /// </summary>
        private Vector4 myHSBA = RendererHolder.DefaultHSBA;
        private Vector4 myRGBT = RendererHolder.DefaultRGBT;

        /// <summary>
        /// The name is stored first so that onCreated takes its non-empty branch and loads the mesh
        /// and config.
        /// </summary>
        public void loadFromResource(Str resName) {
            myResName = resName;
            onCreated();
        }

        protected override void onCreated() {
            GameEntity entity = getEntity();
            entity.A(Game2.Tweener.B<MeshAnimatorComponent>());
            entity.A(Game2.Tweener.B<WorkStateComponent>());
            entity.A(Game2.Tweener.B<LabelComponent>());
            entity.a<NameComponent>(NameComponent.TypeId).SetNameKey(Str.create(name));
            if (!Str.isNullOrEmpty(myResName)) {
                setMesh(myResName);
                applyConfig();
            }

            MeshAnimatorObjectApplier = new MeshAnimatorRecord(this);

            // Before the animator goes back to the pool, this clears darkening and resets all four
            // color vectors, so the next user pops a neutral animator. It is skipped when nothing
            // was ever loaded.
            addDestroyHandler(new HookHandler(
                () => {
                    if (myMeshAnimator != null && myResName != Str.Empty) {
                        EntityUtils.removeDarken(getEntity());
                        myMeshAnimator.rendererHolder.setHSBA(RendererHolder.DefaultHSBA);
                        myMeshAnimator.rendererHolder.setRGBT(RendererHolder.DefaultRGBT);
                        myMeshAnimator.rendererHolder.setEffectHSBA(RendererHolder.DefaultHSBA);
                        myMeshAnimator.rendererHolder.setEffectRGBT(RendererHolder.DefaultRGBT);
                        myMeshAnimator.rendererHolder.updateShader();
                        MeshAnimatorPool.pushMeshAnimator(myResName, myMeshAnimator);
                    }
                }
            ));
        }

        /// <summary>
        /// Creates the NamedStyle lazily on first use; _unSerializeImpl writes the loaded resource
        /// name into it so the style matches the current mesh.
        /// </summary>
        private NamedStyle getAnimationObjectNameDropDownList() {
            if (myAnimationObjectName == null) {
                myAnimationObjectName = new NamedStyle("MeshAnimatorsNameEnum");
            }

            return myAnimationObjectName;
        }

        /// <summary>
        /// Stores the index the animator resolves for the name but leaves sequenceName unchanged,
        /// so a later applyConfig with a non-empty sequenceName would switch back to that name.
        /// </summary>
        public void setSequence(Str sequence) {
            if (myMeshAnimator != null && !Str.isNullOrEmpty(sequence)) {
                this.sequence = myMeshAnimator.setSequence(sequence, SequenceSwitchType.Normal); // Normal Mode
            }
        }

        /// <summary>
        /// Both overloads do nothing, and keep the stored value, while no animator is loaded.
        /// </summary>
        public void setSequence(Int32 sequence) {
            if (myMeshAnimator != null) {
                myMeshAnimator.setSequence(sequence, SequenceSwitchType.Normal); // Normal Mode
                this.sequence = sequence;
            }
        }

        /// <summary>
        /// The frame is stored only when an animator exists, and the stored value is what serialize
        /// writes and applyConfig replays.
        /// </summary>
        public void setFrame(int frameIndex) {
            if (myMeshAnimator != null) {
                myMeshAnimator.setFrame(frameIndex);
                this.frameIndex = frameIndex;
            }
        }

        public int getFrame() {
            return frameIndex;
        }

        /// <summary>
        /// Loads the resource named by the NamedStyle and replays the config; an empty selection
        /// leaves the current mesh alone.
        /// </summary>
        public void applyMesh() {
            Str resName = Str.create(getAnimationObjectNameDropDownList().A);
            if (!Str.isNullOrEmpty(resName)) {
                setMesh(resName);
                applyConfig();
            }
        }

        /// <summary>
        /// Size is max minus min; for bounds from (-1,0,0) to (1,2,0) it gives (2,2,0). Needs a
        /// loaded animator, as does getBoundsSize.
        /// </summary>
        public Vector3 getAABBSize() {
            Bounds aabb = myMeshAnimator.calculateMaxAABB();
            return aabb.max - aabb.min;
        }

        public Vector3 getBoundsSize() {
            Bounds aabb = myMeshAnimator.calculateFrameAABB();
            return aabb.max - aabb.min;
        }

        public override void setAlpha(float value) {
            myMeshAnimator.setAlpha(value);
        }

        public override float getAlpha() {
            return myMeshAnimator.rendererHolder.getAlpha();
        }

        public void setDarken() {
            TutorialManager.setDarkenHSBA(getEntity());
        }


        /// <summary>
        /// The same name only resets the current animator and keeps it. A different name first
        /// returns the old animator to the pool under its old name with colors reset, then pops one
        /// for the new name.
        /// </summary>
        public virtual void setMesh(Str resName) {
            GameEntity entity = getEntity();
            if (myMeshAnimator != null && myResName != Str.Empty) {
                if (resName == myResName) {
                    myMeshAnimator.reset();
                    return;
                }

                EntityUtils.removeDarken(entity);
                myMeshAnimator.rendererHolder.setHSBA(RendererHolder.DefaultHSBA);
                myMeshAnimator.rendererHolder.setRGBT(RendererHolder.DefaultRGBT);
                myMeshAnimator.rendererHolder.setEffectHSBA(RendererHolder.DefaultHSBA);
                myMeshAnimator.rendererHolder.setEffectRGBT(RendererHolder.DefaultRGBT);
                myMeshAnimator.rendererHolder.updateShader();
                MeshAnimatorPool.pushMeshAnimator(myResName, myMeshAnimator);
            }

            myResName = resName;
            // A pooled animator may still hold its previous user's state, so it is reset and all
            // color values are set back to defaults before use.
            myMeshAnimator = MeshAnimatorPool.popMeshAnimator(resName);
            myMeshAnimator.reset();
            myMeshAnimator.rendererHolder.setDarken(false);
            myMeshAnimator.rendererHolder.setHSBA(RendererHolder.DefaultHSBA);
            myMeshAnimator.rendererHolder.setRGBT(RendererHolder.DefaultRGBT);
            myMeshAnimator.rendererHolder.setEffectHSBA(RendererHolder.DefaultHSBA);
            myMeshAnimator.rendererHolder.setEffectRGBT(RendererHolder.DefaultRGBT);
            myMeshAnimator.rendererHolder.updateShader();

            // Attaches at zero offset, then points the entity's animator and color-settings
            // components at the new animator and its renderer.
            addChild(myMeshAnimator, Vector3.zero, false);
            entity.a<MeshAnimatorComponent>(MeshAnimatorComponent.TypeId).MeshAnimator = myMeshAnimator;
            entity.a<RendererColorSettings>(RendererColorSettings.dpi).Renderer = myMeshAnimator.rendererHolder;
            myMeshAnimator.reset();
        }

        /// <summary>
        /// Dereferences the animator without a check, so it must follow setMesh, which is the order
        /// onCreated and applyMesh use.
        /// </summary>
        public void applyConfig() {
            if (myIsHoverable) {
                registerForUpdates();
                registerHoverCollider(getCollider());
            }

            // A non-empty sequence name wins over the numeric index, and with neither set the
            // animator keeps its current sequence.
            if (!Str.isNullOrEmpty(sequenceName)) {
                myMeshAnimator.setSequence(sequenceName, SequenceSwitchType.Normal); // Normal Mode
            } else if (sequence >= 0) {
                myMeshAnimator.setSequence(sequence, SequenceSwitchType.Normal);
            }

            myMeshAnimator.setFrame(frameIndex);
            myMeshAnimator.playAnimation(playAnimation, myFps);
            myMeshAnimator.setCameraIndex(cameraIndex);

            myMeshAnimator.rendererHolder.setHSBA(myHSBA);
            myMeshAnimator.rendererHolder.setRGBT(myRGBT);

            // Assigned only when true, so a false setting leaves the animator's current blending
            // value as it is.
            if (myIsBlending) {
                myMeshAnimator.rendererHolder.IsBlending = myIsBlending;
            }

            // With tiling on, the object's local X and Y scale go to the animator's transform data
            // along with the tiling factors.
            if (useTiling) {
                myMeshAnimator.TransformDataComponent.a(this.transform.localScale.x,
                    this.transform.localScale.y);
                myMeshAnimator.rendererHolder.tiling(tilingScaleX, tilingScaleY);
            }

            // Called once after all color and tiling changes, the same closing step setMesh uses.
            myMeshAnimator.rendererHolder.updateShader();
        }

        public Str getResName() {
            return myResName;
        }

        public override Collider getCollider() {
            return myMeshAnimator.getCollider();
        }


        /// <summary>
        /// resName and frameIndex are always written. The rest is written only when it departs from
        /// its default: tiling 1, hue, saturation and lightness 0, alpha below 1, RGB tints not 1,
        /// alpha tint not 0. For example, tilingScaleX 1 is omitted and 2 is written.
        /// </summary>
        public override void serialize(JsonSerializer serializer) {
            base.serialize(serializer);

            serializeTransformData(serializer);

            serializer.add("resName", myResName);

            if (sequence >= 0) {
                serializer.add("sequence", sequence);
            }

            if (!Str.isNullOrEmpty(sequenceName)) {
                serializer.add("sequenceName", sequenceName);
            }

            if (useTiling) {
                serializer.add("useTiling", useTiling);
            }

            if (NIMathUtils.notEqual(tilingScaleX, 1)) {
                serializer.add("tilingScaleX", tilingScaleX);
            }

            if (NIMathUtils.notEqual(tilingScaleY, 1)) {
                serializer.add("tilingScaleY", tilingScaleY);
            }

            serializer.add("frameIndex", frameIndex);

            if (playAnimation) {
                serializer.add("playAnimation", playAnimation);
            }

            if (myIsHoverable) {
                serializer.add("isHoverable", myIsHoverable);
            }

            if (myIsBlending) {
                serializer.add("isBlending", myIsBlending);
            }

            if (myFps > 0) {
                serializer.add("fps", myFps);
            }

            // Written only when the animator has cameras and the index is non-zero.
            if (myMeshAnimator.getCamerasCount() > 0 && cameraIndex != 0) {
                serializer.add("camera", cameraIndex);
            }

            // Colors are stored as the integer or percent forms from ColorValueConverter, and
            // _unSerializeImpl turns them back with the matching From methods.
            if (myHSBA.x != 0) {
                serializer.add("hue", ColorValueConverter.ToHueInt(myHSBA.x));
            }

            if (myHSBA.y != 0) {
                serializer.add("saturation", ColorValueConverter.ToSaturationPercent(myHSBA.y));
            }

            if (myHSBA.z != 0) {
                serializer.add("lightness", ColorValueConverter.ToLightnessPercent(myHSBA.z));
            }

            if (myHSBA.w < 1) {
                serializer.add("alpha", ColorValueConverter.ToAlphaPercent(myHSBA.w));
            }

            if (myRGBT.x != 1) {
                serializer.add("redTint", myRGBT.x);
            }

            if (myRGBT.y != 1) {
                serializer.add("greenTint", myRGBT.y);
            }

            if (myRGBT.z != 1) {
                serializer.add("blueTint", myRGBT.z);
            }

            if (myRGBT.w != 0) {
                serializer.add("alphaTint", myRGBT.w);
            }
        }

        /// <summary>
        /// Passes false to the base so that onCreated runs at most once, at the end, after every
        /// field below has been read.
        /// </summary>
        protected override void _unSerializeImpl(JsonSerializer serializer, bool callOnCreate = false) {
            base._unSerializeImpl(serializer, false);

            unSerializeTransformData(serializer);
            myResName = serializer.getStr("resName");
            getAnimationObjectNameDropDownList().A = myResName.String;
            // An object without a name takes the resource name.
            if (string.IsNullOrEmpty(name)) {
                name = myResName.String;
            }

            sequenceName = serializer.getStr("sequenceName");
            // A missing key gives -1, meaning no index.
            sequence = serializer.getInt("sequence", -1);

            cameraIndex = serializer.getInt("camera");
            frameIndex = serializer.getInt("frameIndex");
            playAnimation = serializer.getBool("playAnimation", false);

            myIsHoverable = serializer.getBool("isHoverable", false);
            myIsBlending = serializer.getBool("isBlending", false);
            myFps = serializer.getInt("fps");

            float hue = ColorValueConverter.FromHueInt(serializer.getInt("hue", 0));
            float saturation = ColorValueConverter.FromSaturationPercent(serializer.getInt("saturation", 0));
            float lightness = ColorValueConverter.FromLightnessPercent(serializer.getInt("lightness", 0));
            // Missing keys fall back to alpha 100 percent, tints 1 and alpha tint 0, which are the
            // values serialize leaves out.
            float alpha = ColorValueConverter.FromAlphaPercent(serializer.getInt("alpha", 100));

            myHSBA = new Vector4(hue, saturation, lightness, alpha);

            float redTint = serializer.getFloat("redTint", 1);
            float greenTint = serializer.getFloat("greenTint", 1);
            float blueTint = serializer.getFloat("blueTint", 1);
            float alphaTint = serializer.getFloat("alphaTint", 0);

            myRGBT = new Vector4(redTint, greenTint, blueTint, alphaTint);

            useTiling = serializer.getBool("useTiling", false);
            tilingScaleX = serializer.getFloat("tilingScaleX", 1);
            tilingScaleY = serializer.getFloat("tilingScaleY", 1);

            // onCreated then loads the mesh and runs applyConfig with the values just read.
            if (callOnCreate) {
                onCreated();
            }
        }
    }
}
