// Stand-in for UnityEngine.ParticleSystemRenderer: holds its render settings; nothing is drawn.
namespace UnityEngine
{
    public sealed class ParticleSystemRenderer : Renderer
    {
        public ParticleSystemRenderMode renderMode { get; set; } = ParticleSystemRenderMode.Billboard;

        public Material trailMaterial { get; set; }
    }
}
