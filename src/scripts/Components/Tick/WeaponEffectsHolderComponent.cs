/*
 * Keeps particle objects by name alongside an IndexedList of them, creating both containers
 * lazily. SetParticle destroys any particle already found under the name before handing the new
 * one to both containers. A() destroys every particle that is still alive. GetParticle returns
 * null before anything has been set.
 */
using ni.game.based;
using ni.utils.str;
using App.Trees;
using EditorEvents;
using Game;

namespace Gameplay
{
	public class ParticlesCache : ComponentKey
	{
		public static readonly int ParticlesCacheTypeId = TypeRegistry.A(typeof(ParticlesCache)).A();

		private KeyValueMap<Str, ParticlesObject> particlesByName;

		private IndexedList<ParticlesObject> particles;

		public IndexedList<ParticlesObject> GetParticles()
		{
			// Both containers are created together, keyed off particles, so particlesByName is
			// non-null whenever particles is.
			if (particles == null)
			{
				particlesByName = new KeyValueMap<Str, ParticlesObject>();
				particles = new IndexedList<ParticlesObject>(8);
			}
			return particles;
		}

		/// <summary>
		/// Does nothing when the containers were never created; only particles that are still alive
		/// get destroy.
		/// </summary>
		public override void A()
		{
			if (particles != null)
			{
				for (int i = 0; i < particles.A(); i++)
				{
					ParticlesObject particle = particles.b(i);
					if (particle.isAlive())
					{
						particle.destroy();
					}
				}
				particles.b();
				particlesByName.A();
			}
		}

		public ParticlesObject GetParticle(Str name)
		{
			if (particlesByName != null)
			{
				return particlesByName.B(name);
			}
			return null;
		}

		public void SetParticle(Str name, ParticlesObject particle)
		{
			GetParticles();
			ParticlesObject previous = particlesByName.B(name);
			if (previous != null)
			{
				previous.destroy();
				particles.A(previous);
			}
			particlesByName.A(name, particle);
			particles.b(particle);
		}
	}
}
