/*
 * A display object backed by a Unity SpriteRenderer, with an optional BoxCollider sized to the
 * sprite for hover. The sprite comes from a Sprite or a profile path. The path, the hoverable flag
 * and the collider's enabled state are saved and restored, and onCreated, run once at the end of
 * loading, builds the hover collider from the loaded sprite. The enabled state is kept in
 * myIsColliderEnabled so it survives while no collider exists and is applied once one is attached.
 */
using Application;
using ni.serialization;
using ni.utils.debug;
using ni.utils.material;
using ni.utils.str;
using UnityEngine;

namespace ni.game.based
{
    public class SpriteObject : DisplayObject
    {
        protected SpriteObject()
        {
        }


        public Str myPath = null;

        private bool myIsHoverable;
        private Collider myBoxCollider;
        private bool myIsColliderEnabled;
        private bool myHasOwnMaterial = false;

        private SpriteRenderer myRenderer;

        public SpriteRenderer getRenderer()
        {
            if (myRenderer == null)
            {
                // The renderer is cached on first success. It stays null, and is looked up again
                // on the next call, when the Renderer is missing or is not a SpriteRenderer.
                myRenderer = base.GetComponent<Renderer>() as SpriteRenderer;
            }

            return myRenderer;
        }

        public override void serialize(JsonSerializer serializer)
        {
            base.serialize(serializer);

            if (myIsHoverable)
            {
                serializer.add("isHoverable", myIsHoverable);
            }

            serializer.add("isColliderEnabled", isColliderEnabled());

            if (myPath != null)
            {
                serializer.add("file", myPath);
            }
        }

        protected override void _unSerializeImpl(JsonSerializer serializer, bool callOnCreate)
        {
            // Base loading runs with callOnCreate false so that onCreated runs once, below, after
            // the sprite is set; setHoverable in onCreated sizes the collider from the sprite.
            base._unSerializeImpl(serializer, false);

            myIsHoverable = serializer.getBool("isHoverable", false);

            setColliderEnabled(serializer.getBool("isColliderEnabled", true));

            myPath = serializer.getStr("file");
            if (!Str.isNullOrEmpty(myPath))
            {
                setSprite(myPath);
            }

            if (callOnCreate)
            {
                onCreated();
            }
        }

        protected void setColliderEnabled(bool state)
        {
            myIsColliderEnabled = state;
            if (myBoxCollider != null)
            {
                myBoxCollider.enabled = state;
            }
        }

        protected bool isColliderEnabled()
        {
            // The live collider's enabled state wins over the stored flag.
            bool ret = myIsColliderEnabled;
            if (myBoxCollider != null)
            {
                ret = myBoxCollider.enabled;
            }

            return ret;
        }

        protected override void onCreated()
        {
            base.onCreated();
            setHoverable(myIsHoverable);
        }

        protected override void onDestroyEvent()
        {
            if (myHasOwnMaterial)
            {
                MaterialUtils.freeMaterial(getMaterial());
            }
        }

        public void removeSprite()
        {
            var renderer = getRenderer();

            if (renderer == null)
            {
                renderer = this.addComponent<SpriteRenderer>();
            }

            renderer.sprite = null;
        }

        public void setSprite(Sprite sprite)
        {
            Guard.NullArgument(sprite, "Sprite parameter is null");

            var renderer = getRenderer();

            if (renderer == null)
            {
                renderer = this.addComponent<SpriteRenderer>();
            }

            renderer.sprite = sprite;
        }

        public void setSprite(Str pathName, bool isCommon = false)
        {
            // The path is recorded even when the resource or its asset is missing, and in that
            // case the renderer keeps its previous sprite.
            myPath = pathName;

            var spriteRes = isCommon ? Game2.Profile.getCommon<Sprite>(pathName) : Game2.Profile.get<Sprite>(pathName); 
            
            if (spriteRes != null && spriteRes.Asset() != null)
                setSprite(spriteRes.Asset());
        }

        public Vector2 getSize()
        {
            // Needs a renderer with a sprite; the size is the sprite's bounds.
            return getRenderer().sprite.bounds.size;
        }

        public void setHoverable(bool isHoverable)
        {
            myIsHoverable = isHoverable;

            if (isHoverable)
            {
                myBoxCollider = TransformUtils.getOrAddComponent<BoxCollider>(this);
                setColliderSize(getSize().x, getSize().y);
                setColliderEnabled(myIsColliderEnabled);

                // Updates are registered only while the collider is enabled. Hover registration
                // below happens in both branches, with a null collider when not hoverable.
                if (isColliderEnabled())
                {
                    registerForUpdates();
                }
            }
            else
            {
                // Only the reference is dropped; the BoxCollider component itself is not removed
                // here.
                myBoxCollider = null;
            }

            registerHoverCollider(myBoxCollider, null);
        }

        public override Collider getCollider()
        {
            return myBoxCollider;
        }


        public void setCollider(Collider collider)
        {
            myBoxCollider = collider;
            setColliderEnabled(myIsColliderEnabled);
        }

        protected virtual void setColliderSize(float width, float height)
        {
            (myBoxCollider as BoxCollider).size = new Vector3(width, height, 0);
        }
    }
}
