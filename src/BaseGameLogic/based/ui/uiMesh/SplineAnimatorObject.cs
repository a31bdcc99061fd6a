/*
 * Hosts a SplineAnimator built from a resource name as a child object. initialize destroys any
 * previous animator, asks AnimatorRegistry for a new object, and only when that object is a
 * SplineAnimator attaches it at unit scale and connects its entity components. Loading stores the
 * name only, and onCreated builds the animator when the name is non-empty.
 */
using Application;
using Behaviours;
using EditorEvents;
using Gameplay;
using ni.animation;
using ni.animation.mesh;
using ni.game.logic;
using ni.serialization;
using ni.utils.str;
using UnityEngine;

namespace ni.game.based.uimesh {
    public class SplineAnimatorObject : BaseObject {
        public SplineAnimator mySplineAnimator;
        private Str myResName = Str.Empty;

        protected override void onCreated() {
            base.onCreated();
            if (!Str.isNullOrEmpty(myResName)) {
                initialize(myResName);
            }
        }

        /// <summary>
        /// Can be called again with another name; the old animator is destroyed first.
        /// </summary>
        public void initialize(Str resName) {
            if (mySplineAnimator != null) {
                mySplineAnimator.destroy();
            }

            myResName = resName;
            BaseObject animatorObject = AnimatorRegistry.createFromResource(myResName, false, false, false);
            mySplineAnimator = animatorObject as SplineAnimator;
            // A resource that does not produce a SplineAnimator leaves mySplineAnimator null and
            // attaches nothing.
            if (mySplineAnimator != null) {
                addChild(mySplineAnimator);
                // Resets the scale to one after parenting so the child keeps its own size inside
                // this object.
                mySplineAnimator.transform.localScale = Vector3.one;
                mySplineAnimator.calculateFrameAABB();
                GameEntity entity = mySplineAnimator.getEntity();
                entity.a<ObjectReferenceComponent>(ObjectReferenceComponent.ObjectReferenceTypeId).IsAttached = true;
                entity.A(Game2.Tweener.B<MeshAnimatorComponent>());
                entity.a<RendererColorSettings>(RendererColorSettings.dpi).Renderer =
                    mySplineAnimator.rendererHolder;
            }
        }

        public override void serialize(JsonSerializer serializer) {
            base.serialize(serializer);
            serializer.add("resName", myResName);
        }

        protected override void _unSerializeImpl(JsonSerializer serializer, bool callOnCreate = false) {
            // Passes false to the base so that onCreated runs only here, after resName has been
            // read.
            base._unSerializeImpl(serializer, false);
            myResName = serializer.getStr("resName");
            if (callOnCreate) {
                onCreated();
            }
        }
    }
}
