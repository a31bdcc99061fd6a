// Stand-in for UnityEngine.Renderer and MeshRenderer: hold materials and draw state; nothing is drawn.
namespace UnityEngine
{
    public class Renderer : Component
    {
        private Material m_SharedMaterial;
        private bool m_OwnsMaterial;

        public bool enabled { get; set; } = true;

        public Material sharedMaterial
        {
            get => m_SharedMaterial;
            set
            {
                m_SharedMaterial = value;
                m_OwnsMaterial = false;
            }
        }

        // Like Unity: the first read makes a private copy of the shared material and uses it from then on.
        public Material material
        {
            get
            {
                if (m_SharedMaterial != null && !m_OwnsMaterial)
                {
                    m_SharedMaterial = new Material(m_SharedMaterial) { name = m_SharedMaterial.name + " (Instance)" };
                    m_OwnsMaterial = true;
                }
                return m_SharedMaterial;
            }
            set
            {
                m_SharedMaterial = value;
                m_OwnsMaterial = true;
            }
        }
    }

    public class MeshRenderer : Renderer
    {
    }
}
