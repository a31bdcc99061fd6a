/*
 * Provides two container controls. NIContainer is a window object whose box collider covers its
 * window rectangle, and it saves and restores the collider size and enabled state. NIIconContainer
 * takes an icon mesh animator from a shared pool, preferring a name with an "icon" suffix. It
 * returns the icon to the pool under the same name it was taken with.
 */
using UnityEngine;
using ni.game;
using ni.game.based;
using ni.game.logic.workqueue;
using ni.utils.str;
using ni.utils.mesh;
using ni.utils;
using ni.animation;
using ni.serialization;
using ni.animation.mesh;
using ni.game.based.ui;
using ni.utils.math;

namespace ni.ui
{
    public class NIContainer : BaseObject
    { 
        public float myColliderWidth = 1.0f;
        public float myColliderHeight = 1.0f;
        private Collider myBoxCollider;

        protected override void onCreated()
        {
            base.onCreated();
            registerHoverCollider(getHoverCollider());
            registerForUpdates();
        }

        /// <summary>
        /// Sizes equal to the default of 1 are left out of the output; the enabled flag is always
        /// written.
        /// </summary>
        public override void serialize(JsonSerializer serializer)
        {
            serializeTransformData(serializer);
            base.serialize(serializer);
            if (!NIMathUtils.equal(myColliderWidth, 1.0f))
            {
                serializer.add("myColliderWidth", myColliderWidth);
            }            
            if (!NIMathUtils.equal(myColliderHeight, 1.0f))
            {
                serializer.add("myColliderHeight", myColliderHeight);
            }

            serializer.add("isColliderEnabled", isColliderEnabled());
		}

        protected override void _unSerializeImpl(JsonSerializer serializer, bool callOnCreate)
        {
            base._unSerializeImpl(serializer, false);

            // A myWindowWidth key takes precedence over myColliderWidth, and with neither the size
            // is 1; the same holds for height below.
            myColliderWidth = serializer.getFloat("myWindowWidth", serializer.getFloat("myColliderWidth", 1.0f));
            setWindowWidth(myColliderWidth);
            myColliderHeight = serializer.getFloat("myWindowHeight", serializer.getFloat("myColliderHeight", 1.0f));
            setWindowHeight(myColliderHeight);
            unSerializeTransformData(serializer);
            setColliderEnabled(serializer.getBool("isColliderEnabled", true));
            if (callOnCreate)
            {
                onCreated();
            }
        }

        protected bool isColliderEnabled()
        {
            return getCollider().enabled;
        }

        public void setColliderEnabled(bool state)
        {
            getCollider().enabled = state;
        }

        /// <summary>
        /// The box is centred at half width and negative half height, so it spans from the origin
        /// to the right and downward, with zero depth.
        /// </summary>
        protected override void onApplyModifications()
        {
            BoxCollider collider = getCollider() as BoxCollider;
            float width = getWindowWidth();
		    float height = getWindowHeight();
            collider.center = new Vector3(width / 2, -height / 2, 0);
		    collider.size = new Vector3(width, height, 0);
        }

        /// <summary>
        /// Fetched or added on first use and then cached, so the enabled accessors and
        /// onApplyModifications always get a collider.
        /// </summary>
        public override Collider getCollider()
        {
            if (myBoxCollider == null)
            {  
                myBoxCollider = global::Application.TransformUtils.getOrAddComponent<BoxCollider>(this);
            }
            return myBoxCollider;
        }

        public void _editor_initialize_NIContainer()
        {
            explicitOnCreated();
        }
    }

    public class NIIconContainer : NIMAContainer
    {
        private Str myIconName;
        private MeshAnimator myIcon;

        /// <summary>
        /// Tries the pool for name plus "icon" first and falls back to the plain name. The name
        /// actually used is remembered, so freeIcon pushes the icon back to the matching pool.
        /// </summary>
        public MeshAnimator allocIcon(Str name)
        {
            Str actionIconName = Str.create(name.String + "icon");
            MeshAnimator mesh = MeshAnimatorPool.popMeshAnimator(actionIconName, true);
            if (mesh == null)
            {
                actionIconName = name;
                mesh = MeshAnimatorPool.popMeshAnimator(actionIconName, false);
            }
            mesh.drawGizmos(Color.magenta);
            myIconName = actionIconName;
            myIcon = mesh;
            initSize(mesh);

            return mesh;
        }

        public void freeIcon()
        {
            removeChild(myIcon);
            MeshAnimatorPool.pushMeshAnimator(myIconName, myIcon);
            MeshAnimator = null;
        }

        /// <summary>
        /// Takes its calc vars from the parent before aligning.
        /// </summary>
        public override void layout()
        {
            setCalcVars(Parent);
            applyAlignment();
        }
    }
}
