using ni.serialization;
using UnityEngine;

namespace ni.camera.effects
{
    /// <summary>
    /// Base of the full-screen effects put on a camera (HSBA, tint, blur, water, ...): a component holding the
    /// shader of the effect (chosen by updateOnAwake) and a material made from it, into which updateShader
    /// writes the effect's values. The effect's values are saved and loaded with serialize/unSerialize
    /// ("enabled" + the keys of the effect).
    /// </summary>
    public abstract class BaseCameraEffect : MonoBehaviour
    {
        protected Shader shader;

        private Material myMaterial;

        /// <summary>the material of the effect, made from its shader on first use</summary>
        protected Material material
        {
            get
            {
                if (shader == null)
                {
                    updateOnAwake();
                }
                if (myMaterial == null || myMaterial.shader != shader)
                {
                    myMaterial = new Material(shader);
                    myMaterial.name = GetType().Name;
                }
                return myMaterial;
            }
        }

        /// <summary>chooses the shader of the effect</summary>
        public abstract void updateOnAwake();

        /// <summary>writes the effect's values into its material</summary>
        public abstract void updateShader();

        protected virtual void Awake()
        {
            updateOnAwake();
        }

        protected virtual void OnEnable()
        {
            updateShader();
        }

        /// <summary>after loading: the loaded values reach the material</summary>
        protected virtual void onCreated()
        {
            updateShader();
        }

        public virtual void serialize(JsonSerializer dataSerializer)
        {
            dataSerializer.add("class", GetType().ToString());
            if (!enabled)
            {
                dataSerializer.add("enabled", false);
            }
        }

        protected virtual void _unSerializeImpl(JsonSerializer dataSerializer, bool atConstuct)
        {
            enabled = dataSerializer.getBool("enabled", true);
            if (atConstuct)
            {
                onCreated();
            }
        }

        /// <summary>removes the effect from its camera</summary>
        public void destroy()
        {
            Object.Destroy(this);
        }

        protected virtual void OnDestroy()
        {
            if (myMaterial != null)
            {
                Object.Destroy(myMaterial);
                myMaterial = null;
            }
        }
    }
}
