/*
 * Keeps a static pool of preconfigured ParticlesObject instances. getFromPool hands out a pooled
 * object or builds a new one, and pushToPool returns an object to the pool. createParticlesObject
 * sets the particle texture, emission, shape, inherited velocity, size and rotation, then parks
 * the object. process itself only runs the base step and completes.
 */
using System.Collections.Generic;
using Application;
using Callbacks;
using EditorEvents;
using ni.events;
using ni.game.based;
using ni.game.logic.actions;
using ni.game.logic.features;
using ni.utils.str;
using UnityEngine;
using event_actions = ni.game.logic.actions;

namespace taltedex.logic.actions
{
	public class CreateFaithInGodsEffectAction : event_actions.ActionBase
	{
		/// <summary>
		/// Static, so the pool is shared by every instance of the action.
		/// </summary>
		private static Stack<ParticlesObject> myParticlesObjectPool = new Stack<ParticlesObject>();
		private static List<ParticlesObject> myActiveParticlesObjects = new List<ParticlesObject>();
		private static List<ITween> myParticlesTweens = new List<ITween>();
		
		private static IListenerHolder levelUnloadListener;
		private static IListenerHolder pauseGameplayListener;
		
		public override ActionBase createInstance()
		{
			return new CreateFaithInGodsEffectAction();
		}

		public override void process(FeatureBase feature, GameEntity entity, Callback complete)
		{

			base.process(feature, entity, complete);
			complete();
		}

		public ParticlesObject getFromPool()
		{
			// An empty pool builds a fresh object; objects are reused only after they have been
			// passed to pushToPool.
			if (myParticlesObjectPool.Count == 0)
				return createParticlesObject();
			return myParticlesObjectPool.Pop();
		}
		public static void pushToPool(ParticlesObject particlesObject)
		{
			myParticlesObjectPool.Push(particlesObject);
		}

		public ParticlesObject createParticlesObject()
		{
			ParticlesObject particlesObject = BaseObject.createObject<ParticlesObject>(null, true);
			particlesObject.transform.localScale = new Vector3(0.8f, 0.8f, 1);
			particlesObject.setTextureFromMA(Str.create("faithingods"), Str.create("work0"), 0, 5, 10);
			// The system is stopped here, so a fresh object does not emit until it is started.
			particlesObject.stop();
			// Main module: a one-second looping system in world space, with short-lived small
			// particles, gravity modifier 8, slowed simulation and a cap of 300 particles.
			ParticleSystem.MainModule main = particlesObject.ParticleSystem.main;
			main.duration = 1;
			main.loop = true;
			main.startLifetime = 0.1f;
			main.startSpeed = -1;
			main.startSize = 0.2f;
			main.gravityModifier = 8;
			main.simulationSpace = ParticleSystemSimulationSpace.World;
			main.simulationSpeed = 0.15f;
			main.useUnscaledTime = false;
			main.scalingMode = ParticleSystemScalingMode.Hierarchy;
			main.maxParticles = 300;

			ParticleSystem.EmissionModule emissions = particlesObject.ParticleSystem.emission;
			emissions.enabled = true;
			// Emission is tied to distance travelled, at 30 particles per unit.
			emissions.rateOverDistance = 30;

			ParticleSystem.ShapeModule shape = particlesObject.ParticleSystem.shape;
			shape.enabled = true;
			shape.shapeType = ParticleSystemShapeType.Box;
			shape.scale = new Vector3(2.02f, 0.9f, 1);
			shape.randomDirectionAmount = 1;

			ParticleSystem.InheritVelocityModule velocityInheritance = particlesObject.ParticleSystem.inheritVelocity;
			velocityInheritance.enabled = true;
			// Particles take on the emitter's velocity at spawn, scaled by 1.3.
			velocityInheritance.mode = ParticleSystemInheritVelocityMode.Initial;
			velocityInheritance.curveMultiplier = 1.3f;

			ParticleSystem.SizeOverLifetimeModule sizeLifetime = particlesObject.ParticleSystem.sizeOverLifetime;
			sizeLifetime.enabled = true;
			// Size over lifetime uses a random constant between 0 and 3.
			sizeLifetime.size = new ParticleSystem.MinMaxCurve(0, 3);

			ParticleSystem.RotationOverLifetimeModule rotationLifetime = particlesObject.ParticleSystem.rotationOverLifetime;
			rotationLifetime.enabled = true;
			rotationLifetime.separateAxes = true;
			rotationLifetime.zMultiplier = 1;
			rotationLifetime.z = 17.453293f;
			
			Game2.ParkObject(particlesObject);
			return particlesObject;
		}
	}
}
