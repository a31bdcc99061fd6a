// Stand-in for UnityEngine.MeshFilter: holds the mesh of a GameObject.
namespace UnityEngine
{
    public sealed class MeshFilter : Component
    {
        private Mesh m_Mesh;
        private bool m_OwnsMesh;

        public Mesh sharedMesh
        {
            get => m_Mesh;
            set
            {
                m_Mesh = value;
                m_OwnsMesh = false;
            }
        }

        // Like Unity: with no mesh a new one is made; a shared mesh is copied on first read and the copy kept.
        public Mesh mesh
        {
            get
            {
                if (m_Mesh == null)
                {
                    m_Mesh = new Mesh();
                    m_OwnsMesh = true;
                }
                else if (!m_OwnsMesh)
                {
                    m_Mesh = m_Mesh.Duplicate(m_Mesh.name + " Instance");
                    m_OwnsMesh = true;
                }
                return m_Mesh;
            }
            set
            {
                m_Mesh = value;
                m_OwnsMesh = true;
            }
        }
    }
}
