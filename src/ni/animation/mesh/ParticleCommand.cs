/*
 * Starts a named particle effect on the part each time its key frame is reached, and writes itself
 * back as the "particle" command with that name.
 */
using ni.game.based;
using ni.serialization;
using UnityEngine;

namespace ni.animation.mesh
{
    /// <summary>
    /// key frame command: a particle system (ParticleSystems/&lt;particle&gt;) starts at the part.
    /// JSON: {"command":"particle","particle":"name"}.
    /// </summary>
    public class ParticleCommand : KeyFrameCommand
    {
        public const string Name = "particle";
        public const string ParticleKey = "particle";

        private readonly string myParticleName;

        public ParticleCommand(string particleName)
        {
            myParticleName = particleName;
        }

        public override void doCommand(MeshAnimator owner, BaseObject part)
        {
            // An empty name, which create gives when "particle" is missing, does nothing.
            if (string.IsNullOrEmpty(myParticleName))
            {
                return;
            }
            // A new particle object is created on every run, added as a child of the part at its
            // origin, then played.
            ParticlesObject particles = ParticlesEffects.createParticlesObject(myParticleName);
            part.addChild(particles, Vector3.zero, true);
            particles.play();
        }

        public override void serialize(JsonSerializer serializer)
        {
            serializer.add(CommandKey, Name);
            serializer.add(ParticleKey, myParticleName);
        }
    }
}
