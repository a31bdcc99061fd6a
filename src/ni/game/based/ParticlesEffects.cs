/*
 * Converts Unity ParticleSystem settings to and from JSON held in the project's JsonSerializer,
 * and builds ready-made particle effects. serialize walks a system's renderer, main module and
 * optional modules, and writes each optional module as a nested object only when that module is
 * enabled. unSerialize reads the same keys back, switching a module on only when its object is
 * present and off otherwise. MinMaxCurve and MinMaxGradient values go through paired helpers that
 * store a "mode" name plus only the fields that mode uses. The factory methods create a
 * ParticlesObject and stop it, then either load a file under "ParticleSystems/" through
 * unSerialize or set module values directly in code.
 */
using Application;
using ni.animation;
using ni.animation.mesh;
using ni.game.logic;
using ni.serialization;
using UnityEngine;
using ni.utils.material;
using ni.utils.str;

namespace ni.game.based {
	/// <summary>
	/// Stateless helpers: every method works on the object or serializer it is given, and nothing
	/// is kept between calls.
	/// </summary>
	public static class ParticlesEffects {
		/// <summary>
		/// Loads "ParticleSystems/&lt;name&gt;" as JSON and applies it with unSerialize. It then
		/// reads three top-level keys that unSerialize ignores: textureName, shaderName and
		/// tintColor. The object is returned stopped, so starting it is left to the caller.
		/// </summary>
		public static ParticlesObject createParticlesObject(string name)
		{
			JsonSerializer serializer = JsonSerializer.createFromTextFile(Str.create("ParticleSystems/" + name));
			ParticlesObject particlesObject = BaseObject.createObject<ParticlesObject>();
			// The stop has to come before unSerialize, because unSerialize assigns
			// mainModule.duration and Unity does not allow the duration to change while a system
			// is still playing.
			particlesObject.stop();

			unSerialize(particlesObject, serializer);

			// set texture and shader
			string textureName = serializer.getString("textureName", "");
			// A missing textureName reads as "" and skips texturing altogether, so the new object
			// keeps whatever texture it already had.
			if (!string.IsNullOrEmpty(textureName))
			{
				// The name is resolved under Animation/particleTextures/, so textureName "spark"
				// becomes the path "Animation/particleTextures/spark".
				Str pathToTexture = Str.create("Animation/particleTextures/" + textureName);
				if (!Str.isNullOrEmpty(pathToTexture))
				{
					particlesObject.setTexture(pathToTexture, 5, 10);
				}
			}

			string shaderName = serializer.getString("shaderName", "");
			// The tint is applied only inside this branch. A file that has tintColor but no
			// shaderName therefore keeps the object's current tint. serialize writes textureName
			// and tintColor but no shaderName key.
			if (!string.IsNullOrEmpty(shaderName))
			{
				// Shader.Find returns null when no shader of that name is available at run time,
				// and the result is handed to setShader without a check.
				Shader shader = Shader.Find(shaderName);
				particlesObject.setShader(shader);

				// "_TintColor" is the same material property that serialize reads, so a hex string
				// written by serialize comes back here as the same colour.
				Color tintColor = StringUtils.fromHex(serializer.getString("tintColor", ""));
				particlesObject.rendererHolder._sys_setColor("_TintColor", tintColor);
			}

			// Runs on every path, even when neither the texture key nor the shader key was
			// present, so the renderer holder is refreshed after unSerialize and the optional
			// steps above have changed the renderer.
			particlesObject.rendererHolder.updateShader();

			return particlesObject;
		}

		/// <summary>
		/// Applies a JSON description to po's ParticleSystem in place. The renderer block and the
		/// optional modules are skipped or disabled when their nested object is absent. The
		/// main-module keys and every curve key read below are read without that check, so they
		/// must exist; unSerializeMinMaxCurve reads "mode" from its nested object without testing
		/// whether the object was found. Modules this method never names, such as collision, lights
		/// or sub-emitters, keep whatever state the object already had.
		/// </summary>
		public static void unSerialize(ParticlesObject po, JsonSerializer serializer)
		{
			ParticleSystem particleSystem = po.ParticleSystem;
			ParticleSystemRenderer renderer = particleSystem.GetComponent<ParticleSystemRenderer>();

			// renderer module
			var serializerRenderer = serializer.getObject("RendererModule");
			// Without a RendererModule object, the renderer keeps its current enabled state,
			// render mode and trail material.
			if(serializerRenderer != null)
			{
				renderer.enabled = serializerRenderer.getBool("enabled");
				// renderMode and the trail material are set only when the stored flag turns the
				// renderer on. A disabled renderer keeps its previous values for both.
				if(renderer.enabled)
				{
					renderer.renderMode = serializerRenderer.getEnum<ParticleSystemRenderMode>("renderMode");

					// A new Material is built on each load, using the additive legacy particle
					// shader, opaque white and the DefaultParticle texture. The "trailMaterial"
					// name that serialize records is not read back, so this material is used
					// whatever name was saved.
					Material material = new Material(Shader.Find("Legacy Shaders/Particles/Additive"));
					material.color = new Color(1f, 1f, 1f, 1f);
					material.mainTexture = Game2.Profile.getResource<Texture>(Str.create("Textures/utils/DefaultParticle")).Asset();
					renderer.trailMaterial = material;
				}
			}

			// main module
			ParticleSystem.MainModule mainModule = particleSystem.main;
			// startColor is optional on load, unlike the other main-module values.
			// unSerializeMinMaxGradient reads from the nested object without a null check, so the
			// key is tested first and the existing colour is kept when the key is absent.
			if(serializer.hasKey("startColor"))
				mainModule.startColor = unSerializeMinMaxGradient(serializer, "startColor");

			// Enum-valued keys such as cullingMode hold member names, because serialize writes
			// enums with ToString; getEnum turns those names back into values.
			mainModule.duration = serializer.getFloat("duration");
			mainModule.simulationSpeed = serializer.getFloat("simulationSpeed");
			mainModule.maxParticles = serializer.getInt("maxParticles");
			mainModule.prewarm = serializer.getBool("prewarm");
			mainModule.loop = serializer.getBool("loop");
			mainModule.cullingMode = serializer.getEnum<ParticleSystemCullingMode>("cullingMode");
			mainModule.scalingMode = serializer.getEnum<ParticleSystemScalingMode>("scalingMode");
			mainModule.simulationSpace = serializer.getEnum<ParticleSystemSimulationSpace>("simulationSpace");
			// Files written by serialize always contain Local for simulationSpace and Destroy for
			// stopAction. A system reloaded from such a file therefore simulates in local space
			// and removes its GameObject once it has stopped and its particles have died.
			mainModule.stopAction = serializer.getEnum<ParticleSystemStopAction>("stopAction");
			mainModule.startSize3D = serializer.getBool("startSize3D");
			mainModule.startRotation3D = serializer.getBool("startRotation3D");

			// Each of these keys is a nested curve object read by unSerializeMinMaxCurve. A
			// TwoCurves entry, or any mode that helper does not list, comes back as the constant
			// 0.
			mainModule.startSpeed = unSerializeMinMaxCurve(serializer, "startSpeed");
			mainModule.startLifetime = unSerializeMinMaxCurve(serializer, "startLifetime");
			mainModule.gravityModifier = unSerializeMinMaxCurve(serializer, "gravityModifier");
			mainModule.startSizeX = unSerializeMinMaxCurve(serializer, "startSizeX");
			mainModule.startSizeY = unSerializeMinMaxCurve(serializer, "startSizeY");
			mainModule.startSizeZ = unSerializeMinMaxCurve(serializer, "startSizeZ");
			mainModule.startRotationX = unSerializeMinMaxCurve(serializer, "startRotationX");
			mainModule.startRotationY = unSerializeMinMaxCurve(serializer, "startRotationY");
			mainModule.startRotationZ = unSerializeMinMaxCurve(serializer, "startRotationZ");

			// velocityOverLifetimeModule
			ParticleSystem.VelocityOverLifetimeModule velocityOverLifetimeModule = particleSystem.velocityOverLifetime;
			// Every optional module below follows the same pattern: switch it off, then switch it
			// on only if its nested object exists. This makes "object present" mean "module
			// enabled", which matches serialize, since serialize writes the object only for
			// enabled modules. It also turns off a module that was on before loading but is
			// missing from the file.
			velocityOverLifetimeModule.enabled = false;
			var serializerVelocityOverLifetimeModule = serializer.getObject("VelocityOverLifetimeModule");
			if (serializerVelocityOverLifetimeModule != null)
			{
				velocityOverLifetimeModule.enabled = true;

				velocityOverLifetimeModule.x = unSerializeMinMaxCurve(serializerVelocityOverLifetimeModule, "x");
				velocityOverLifetimeModule.y = unSerializeMinMaxCurve(serializerVelocityOverLifetimeModule, "y");
				velocityOverLifetimeModule.z = unSerializeMinMaxCurve(serializerVelocityOverLifetimeModule, "z");
				velocityOverLifetimeModule.radial = unSerializeMinMaxCurve(serializerVelocityOverLifetimeModule, "radial");
				velocityOverLifetimeModule.orbitalX = unSerializeMinMaxCurve(serializerVelocityOverLifetimeModule, "orbitalX");
				velocityOverLifetimeModule.orbitalY = unSerializeMinMaxCurve(serializerVelocityOverLifetimeModule, "orbitalY");
				velocityOverLifetimeModule.orbitalZ = unSerializeMinMaxCurve(serializerVelocityOverLifetimeModule, "orbitalZ");
				velocityOverLifetimeModule.speedModifier = unSerializeMinMaxCurve(serializerVelocityOverLifetimeModule, "speedModifier");
				velocityOverLifetimeModule.orbitalOffsetX = unSerializeMinMaxCurve(serializerVelocityOverLifetimeModule, "orbitalOffsetX");
				velocityOverLifetimeModule.orbitalOffsetY = unSerializeMinMaxCurve(serializerVelocityOverLifetimeModule, "orbitalOffsetY");
				velocityOverLifetimeModule.orbitalOffsetZ = unSerializeMinMaxCurve(serializerVelocityOverLifetimeModule, "orbitalOffsetZ");
				// The multipliers are assigned after the curves above. A curve-mode value arrives
				// from unSerializeMinMaxCurve with multiplier 1.0, so the stored multiplier,
				// written by serialize from the same module, is the scale the module is left with.
				velocityOverLifetimeModule.radialMultiplier = serializerVelocityOverLifetimeModule.getFloat("radialMultiplier");
				velocityOverLifetimeModule.xMultiplier = serializerVelocityOverLifetimeModule.getFloat("xMultiplier");
				velocityOverLifetimeModule.yMultiplier = serializerVelocityOverLifetimeModule.getFloat("yMultiplier");
				velocityOverLifetimeModule.zMultiplier = serializerVelocityOverLifetimeModule.getFloat("zMultiplier");
				velocityOverLifetimeModule.orbitalXMultiplier = serializerVelocityOverLifetimeModule.getFloat("orbitalXMultiplier");
				velocityOverLifetimeModule.orbitalYMultiplier = serializerVelocityOverLifetimeModule.getFloat("orbitalYMultiplier");
				velocityOverLifetimeModule.orbitalZMultiplier = serializerVelocityOverLifetimeModule.getFloat("orbitalZMultiplier");
				velocityOverLifetimeModule.speedModifierMultiplier = serializerVelocityOverLifetimeModule.getFloat("speedModifierMultiplier");
				velocityOverLifetimeModule.orbitalOffsetXMultiplier = serializerVelocityOverLifetimeModule.getFloat("orbitalOffsetXMultiplier");
				velocityOverLifetimeModule.orbitalOffsetYMultiplier = serializerVelocityOverLifetimeModule.getFloat("orbitalOffsetYMultiplier");
				velocityOverLifetimeModule.orbitalOffsetZMultiplier = serializerVelocityOverLifetimeModule.getFloat("orbitalOffsetZMultiplier");
			}

			// emissionModule
			ParticleSystem.EmissionModule emissionModule = particleSystem.emission;
			emissionModule.enabled = false;
			var serializerEmissionModule = serializer.getObject("EmissionModule");
			if(serializerEmissionModule != null)
			{
				emissionModule.enabled = true;

				// Only the number of burst slots is carried in the file. The time, count and cycle
				// settings of each burst are neither written by serialize nor read here.
				emissionModule.burstCount = serializerEmissionModule.getInt("burstCount");
				emissionModule.rateOverDistanceMultiplier = serializerEmissionModule.getFloat("rateOverDistanceMultiplier");
				emissionModule.rateOverTimeMultiplier = serializerEmissionModule.getFloat("rateOverTimeMultiplier");
				emissionModule.rateOverDistance = unSerializeMinMaxCurve(serializerEmissionModule, "rateOverDistance");
				emissionModule.rateOverTime = unSerializeMinMaxCurve(serializerEmissionModule, "rateOverTime");
			}

			// shapeModule
			ParticleSystem.ShapeModule shapeModule = particleSystem.shape;
			shapeModule.enabled = false;
			var serializerShapeModule = serializer.getObject("ShapeModule");
			if (serializerShapeModule != null)
			{
				shapeModule.enabled = true;

				// shapeType is neither written nor read, so these values apply to whatever shape
				// type the object already has. The factory methods rely on the object's default
				// type, except tail, which sets Circle itself.
				shapeModule.angle = serializerShapeModule.getFloat("angle");
				shapeModule.arc = serializerShapeModule.getFloat("arc");
				shapeModule.length = serializerShapeModule.getFloat("length");
				shapeModule.radius = serializerShapeModule.getFloat("radius");
				shapeModule.arcSpread = serializerShapeModule.getFloat("arcSpread");
				shapeModule.donutRadius = serializerShapeModule.getFloat("donutRadius");
				shapeModule.normalOffset = serializerShapeModule.getFloat("normalOffset");
				shapeModule.radiusSpread = serializerShapeModule.getFloat("radiusSpread");
				shapeModule.radiusThickness = serializerShapeModule.getFloat("radiusThickness");
				shapeModule.alignToDirection = serializerShapeModule.getBool("alignToDirection");
				shapeModule.arcSpeedMultiplier = serializerShapeModule.getFloat("arcSpeedMultiplier");
				shapeModule.radiusSpeedMultiplier = serializerShapeModule.getFloat("radiusSpeedMultiplier");
				shapeModule.randomDirectionAmount = serializerShapeModule.getFloat("randomDirectionAmount");
				shapeModule.randomPositionAmount = serializerShapeModule.getFloat("randomPositionAmount");
				shapeModule.sphericalDirectionAmount = serializerShapeModule.getFloat("sphericalDirectionAmount");

				shapeModule.arcSpeed = unSerializeMinMaxCurve(serializerShapeModule, "arcSpeed");
				shapeModule.radiusSpeed = unSerializeMinMaxCurve(serializerShapeModule, "radiusSpeed");
				shapeModule.meshSpawnSpeed = unSerializeMinMaxCurve(serializerShapeModule, "meshSpawnSpeed");

				// position and rotation are always parsed, so a missing key reaches
				// stringToVector3 as "". scale, by contrast, is assigned only when its string is
				// non-empty.
				shapeModule.position = StringUtils.stringToVector3(serializerShapeModule.getString("position", ""));
				shapeModule.rotation = StringUtils.stringToVector3(serializerShapeModule.getString("rotation", ""));
				var scale = serializerShapeModule.getString("scale", "");
				// An empty or missing scale string leaves the module's current scale unchanged.
				if (!string.IsNullOrEmpty(scale)) 
				{ shapeModule.scale = StringUtils.stringToVector3(scale); }
				shapeModule.boxThickness = StringUtils.stringToVector3(serializerShapeModule.getString("boxThickness", ""));
			}

			// noiseModule
			ParticleSystem.NoiseModule noiseModule = particleSystem.noise;
			noiseModule.enabled = false;
			var serializerNoiseModule = serializer.getObject("NoiseModule");
			if(serializerNoiseModule != null)
			{
				noiseModule.enabled = true;

				noiseModule.frequency = serializerNoiseModule.getFloat("frequency");
				noiseModule.damping = serializerNoiseModule.getBool("damping");
				noiseModule.remapEnabled = serializerNoiseModule.getBool("remapEnabled");
				noiseModule.separateAxes = serializerNoiseModule.getBool("separateAxes");
				noiseModule.remapMultiplier = serializerNoiseModule.getFloat("remapMultiplier");
				// octaveCount is stored as an integer, while the octave multiplier and scale are
				// floats.
				noiseModule.octaveCount = serializerNoiseModule.getInt("octaveCount");
				noiseModule.octaveMultiplier = serializerNoiseModule.getFloat("octaveMultiplier");
				noiseModule.octaveScale = serializerNoiseModule.getFloat("octaveScale");

				noiseModule.remap = unSerializeMinMaxCurve(serializerNoiseModule, "remap");
				noiseModule.positionAmount = unSerializeMinMaxCurve(serializerNoiseModule, "positionAmount");
				// quality is stored as the enum member name, like the other enum fields.
				noiseModule.quality = serializerNoiseModule.getEnum<ParticleSystemNoiseQuality>("quality");
				noiseModule.strength = unSerializeMinMaxCurve(serializerNoiseModule, "strength");
				noiseModule.remapX = unSerializeMinMaxCurve(serializerNoiseModule, "remapX");
				noiseModule.remapY = unSerializeMinMaxCurve(serializerNoiseModule, "remapY");
				noiseModule.remapZ = unSerializeMinMaxCurve(serializerNoiseModule, "remapZ");
				noiseModule.rotationAmount = unSerializeMinMaxCurve(serializerNoiseModule, "rotationAmount");
				noiseModule.scrollSpeed = unSerializeMinMaxCurve(serializerNoiseModule, "scrollSpeed");
				noiseModule.sizeAmount = unSerializeMinMaxCurve(serializerNoiseModule, "sizeAmount");
				noiseModule.strengthMultiplier = serializerNoiseModule.getFloat("strengthMultiplier");
				noiseModule.strengthX = unSerializeMinMaxCurve(serializerNoiseModule, "strengthX");
				noiseModule.strengthY = unSerializeMinMaxCurve(serializerNoiseModule, "strengthY");
				noiseModule.strengthZ = unSerializeMinMaxCurve(serializerNoiseModule, "strengthZ");
				noiseModule.remapXMultiplier = serializerNoiseModule.getFloat("remapXMultiplier");
				noiseModule.remapYMultiplier = serializerNoiseModule.getFloat("remapYMultiplier");
				noiseModule.remapZMultiplier = serializerNoiseModule.getFloat("remapZMultiplier");
				noiseModule.scrollSpeedMultiplier = serializerNoiseModule.getFloat("scrollSpeedMultiplier");
				noiseModule.strengthXMultiplier = serializerNoiseModule.getFloat("strengthXMultiplier");
				noiseModule.strengthYMultiplier = serializerNoiseModule.getFloat("strengthYMultiplier");
				noiseModule.strengthZMultiplier = serializerNoiseModule.getFloat("strengthZMultiplier");
			}

			// trailModule
			ParticleSystem.TrailModule trailModule = particleSystem.trails;
			trailModule.enabled = false;
			// Only the trail module's settings are read here. The material used to draw trails
			// comes from the renderer block above, or from a caller such as autoLightning.
			var serializerTralModule = serializer.getObject("TrailModule");
			if (serializerTralModule != null)
			{
				trailModule.enabled = true;

				// mode and textureMode are enum names written by serialize with ToString.
				trailModule.mode = serializerTralModule.getEnum<ParticleSystemTrailMode>("mode");
				trailModule.ratio = serializerTralModule.getFloat("ratio");
				trailModule.lifetimeMultiplier = serializerTralModule.getFloat("lifetimeMultiplier");
				trailModule.ribbonCount = serializerTralModule.getInt("ribbonCount");
				trailModule.shadowBias = serializerTralModule.getFloat("shadowBias");
				trailModule.textureMode = serializerTralModule.getEnum<ParticleSystemTrailTextureMode>("textureMode");
				trailModule.worldSpace = serializerTralModule.getBool("worldSpace");
				trailModule.dieWithParticles = serializerTralModule.getBool("dieWithParticles");
				trailModule.generateLightingData = serializerTralModule.getBool("generateLightingData");
				trailModule.inheritParticleColor = serializerTralModule.getBool("inheritParticleColor");
				trailModule.minVertexDistance = serializerTralModule.getFloat("minVertexDistance");
				trailModule.sizeAffectsLifetime = serializerTralModule.getBool("sizeAffectsLifetime");
				trailModule.sizeAffectsWidth = serializerTralModule.getBool("sizeAffectsWidth");
				trailModule.attachRibbonsToTransform = serializerTralModule.getBool("attachRibbonsToTransform");
				trailModule.splitSubEmitterRibbons = serializerTralModule.getBool("splitSubEmitterRibbons");
				trailModule.widthOverTrailMultiplier = serializerTralModule.getFloat("widthOverTrailMultiplier");

				trailModule.lifetime = unSerializeMinMaxCurve(serializerTralModule, "lifetime");
				trailModule.widthOverTrail = unSerializeMinMaxCurve(serializerTralModule, "widthOverTrail");
				// Once a TrailModule object exists, both gradient keys are required, because
				// unSerializeMinMaxGradient reads "mode" from each nested object without a null
				// check.
				trailModule.colorOverLifetime = unSerializeMinMaxGradient(serializerTralModule, "colorOverLifetime");
				trailModule.colorOverTrail = unSerializeMinMaxGradient(serializerTralModule, "colorOverTrail");
			}

			// sizeOverLifetimeModule
			ParticleSystem.SizeOverLifetimeModule sizeOverLifetimeModule = particleSystem.sizeOverLifetime;
			sizeOverLifetimeModule.enabled = false;
			var serializerSizeOverLifetimeModule = serializer.getObject("SizeOverLifetimeModule");
			if (serializerSizeOverLifetimeModule != null)
			{
				sizeOverLifetimeModule.enabled = true;

				// separateAxes decides whether Unity uses the single size curve or the x, y and z
				// curves. All four curves are loaded either way, so switching separateAxes later
				// finds loaded values on both sides.
				sizeOverLifetimeModule.separateAxes = serializerSizeOverLifetimeModule.getBool("separateAxes");
				sizeOverLifetimeModule.sizeMultiplier = serializerSizeOverLifetimeModule.getFloat("sizeMultiplier");
				sizeOverLifetimeModule.xMultiplier = serializerSizeOverLifetimeModule.getFloat("xMultiplier");
				sizeOverLifetimeModule.yMultiplier = serializerSizeOverLifetimeModule.getFloat("yMultiplier");
				sizeOverLifetimeModule.zMultiplier = serializerSizeOverLifetimeModule.getFloat("zMultiplier");

				sizeOverLifetimeModule.size = unSerializeMinMaxCurve(serializerSizeOverLifetimeModule, "size");
				sizeOverLifetimeModule.x = unSerializeMinMaxCurve(serializerSizeOverLifetimeModule, "x");
				sizeOverLifetimeModule.y = unSerializeMinMaxCurve(serializerSizeOverLifetimeModule, "y");
				sizeOverLifetimeModule.z = unSerializeMinMaxCurve(serializerSizeOverLifetimeModule, "z");
			}

			// colorOverLifetimeModule
			ParticleSystem.ColorOverLifetimeModule colorOverLifetimeModule = particleSystem.colorOverLifetime;
			colorOverLifetimeModule.enabled = false;
			var serializerColorOverLifetimeModule = serializer.getObject("ColorOverLifetimeModule");
			if (serializerColorOverLifetimeModule != null)
			{
				colorOverLifetimeModule.enabled = true;
				// The gradient is the only value stored for this module, so a
				// ColorOverLifetimeModule object without a "color" entry cannot be loaded.
				colorOverLifetimeModule.color = unSerializeMinMaxGradient(serializerColorOverLifetimeModule, "color");
			}

			// rotationOverLifetimeModule
			ParticleSystem.RotationOverLifetimeModule rotationOverLifetimeModule = particleSystem.rotationOverLifetime;
			rotationOverLifetimeModule.enabled = false;
			var serializerRotationOverLifetimeModule = serializer.getObject("RotationOverLifetimeModule");
			if (serializerRotationOverLifetimeModule != null)
			{
				rotationOverLifetimeModule.enabled = true;

				// As with size, separateAxes and all three axis curves are loaded together
				// regardless of the flag.
				rotationOverLifetimeModule.separateAxes = serializerRotationOverLifetimeModule.getBool("separateAxes");
				rotationOverLifetimeModule.xMultiplier = serializerRotationOverLifetimeModule.getFloat("xMultiplier");
				rotationOverLifetimeModule.yMultiplier = serializerRotationOverLifetimeModule.getFloat("yMultiplier");
				rotationOverLifetimeModule.zMultiplier = serializerRotationOverLifetimeModule.getFloat("zMultiplier");

				rotationOverLifetimeModule.x = unSerializeMinMaxCurve(serializerRotationOverLifetimeModule, "x");
				rotationOverLifetimeModule.y = unSerializeMinMaxCurve(serializerRotationOverLifetimeModule, "y");
				rotationOverLifetimeModule.z = unSerializeMinMaxCurve(serializerRotationOverLifetimeModule, "z");
			}

			// forceOverLifetime
			ParticleSystem.ForceOverLifetimeModule forceOverLifetimeModule = particleSystem.forceOverLifetime;
			forceOverLifetimeModule.enabled = false;
			var serializerForceOverLifetimeModule = serializer.getObject("ForceOverLifetimeModule");
			if (serializerForceOverLifetimeModule != null)
			{
				forceOverLifetimeModule.enabled = true;
				forceOverLifetimeModule.randomized = serializerForceOverLifetimeModule.getBool("randomized");
				// space is the enum member name. Unlike the main module's simulationSpace, it is
				// taken from the file as written, not forced by serialize.
				forceOverLifetimeModule.space = serializerForceOverLifetimeModule.getEnum<ParticleSystemSimulationSpace>("space");
				forceOverLifetimeModule.xMultiplier = serializerForceOverLifetimeModule.getFloat("xMultiplier");
				forceOverLifetimeModule.yMultiplier = serializerForceOverLifetimeModule.getFloat("yMultiplier");
				forceOverLifetimeModule.zMultiplier = serializerForceOverLifetimeModule.getFloat("zMultiplier");

				forceOverLifetimeModule.x = unSerializeMinMaxCurve(serializerForceOverLifetimeModule, "x");
				forceOverLifetimeModule.y = unSerializeMinMaxCurve(serializerForceOverLifetimeModule, "y");
				forceOverLifetimeModule.z = unSerializeMinMaxCurve(serializerForceOverLifetimeModule, "z");
			}

			// textureSheetAnimationModule
			ParticleSystem.TextureSheetAnimationModule textureSheetAnimationModule = particleSystem.textureSheetAnimation;
			textureSheetAnimationModule.enabled = false;
			var serializerTextureSheetAnimationModule = serializer.getObject("TextureSheetAnimationModule");
			if (serializerTextureSheetAnimationModule != null)
			{
				textureSheetAnimationModule.enabled = true;
				// mode, animation and timeMode are enum names; the tile counts, row index and
				// cycle count are integers.
				textureSheetAnimationModule.mode = serializerTextureSheetAnimationModule.getEnum<ParticleSystemAnimationMode>("mode");
				textureSheetAnimationModule.animation = serializerTextureSheetAnimationModule.getEnum<ParticleSystemAnimationType>("animation");
				textureSheetAnimationModule.fps = serializerTextureSheetAnimationModule.getFloat("fps");
				textureSheetAnimationModule.cycleCount = serializerTextureSheetAnimationModule.getInt("cycleCount");
				textureSheetAnimationModule.rowIndex = serializerTextureSheetAnimationModule.getInt("rowIndex");
				textureSheetAnimationModule.timeMode = serializerTextureSheetAnimationModule.getEnum<ParticleSystemAnimationTimeMode>("timeMode");
				textureSheetAnimationModule.numTilesX = serializerTextureSheetAnimationModule.getInt("numTilesX");
				textureSheetAnimationModule.numTilesY = serializerTextureSheetAnimationModule.getInt("numTilesY");
				textureSheetAnimationModule.startFrameMultiplier = serializerTextureSheetAnimationModule.getFloat("startFrameMultiplier");
				// uvChannelMask is stored as the flag enum's integer, so a combination survives as
				// one number. For example, UV0 plus UV1 is written as 1 | 2 = 3 and cast back to
				// the same pair here.
				textureSheetAnimationModule.uvChannelMask = (UnityEngine.Rendering.UVChannelFlags)serializerTextureSheetAnimationModule.getInt("uvChannelMask");
				textureSheetAnimationModule.frameOverTimeMultiplier = serializerTextureSheetAnimationModule.getFloat("frameOverTimeMultiplier");
				// speedRange is a Vector2 stored as two float keys, speedRangeX and speedRangeY,
				// the pair serialize writes.
				textureSheetAnimationModule.speedRange = new Vector2(
					serializerTextureSheetAnimationModule.getFloat("speedRangeX"), 
					serializerTextureSheetAnimationModule.getFloat("speedRangeY"));

				// startFrame is the last key read for this module and, like every curve key, must
				// be present.
				textureSheetAnimationModule.startFrame = unSerializeMinMaxCurve(serializerTextureSheetAnimationModule, "startFrame");
			}
		}

		/// <summary>
		/// Writes the system's settings into serializer in the key layout that unSerialize reads.
		/// The renderer's sharedMaterial and its mainTexture must be non-null, because their values
		/// are read at once. Modules without a branch here are reported with Debug.LogError when
		/// enabled and are not written, so they do not survive a save and reload.
		/// </summary>
		public static void serialize(ParticleSystem particleSystem, JsonSerializer serializer)
		{
			ParticleSystemRenderer renderer = particleSystem.GetComponent<ParticleSystemRenderer>();

			// Only the texture asset's name is stored. createParticlesObject later looks it up
			// under Animation/particleTextures/.
			serializer.add("textureName", renderer.sharedMaterial.mainTexture.name);
			Color tintColor = renderer.sharedMaterial.GetColor("_TintColor");
			serializer.add("tintColor", StringUtils.toHex(tintColor));

			// renderer module
			var serializerRenderer = serializer.addObject("RendererModule");
			// The RendererModule object is written on every call, so for files produced here the
			// renderer block in unSerialize always runs.
			serializerRenderer.add("enabled", renderer.enabled);
			if(renderer.enabled)
			{
				serializerRenderer.add("renderMode", renderer.renderMode.ToString());
				// The trail material's name is recorded only when one is set. unSerialize does not
				// read it and builds its own additive material instead.
				if(renderer.trailMaterial != null)
				{
					serializerRenderer.add("trailMaterial", renderer.trailMaterial.name);
				}
			}

			// main module
			ParticleSystem.MainModule mainModule = particleSystem.main;
			// startColor is written on every call, even though unSerialize also accepts files
			// without it.
			serializeMinMaxGradient(serializer, "startColor", mainModule.startColor);
			serializer.add("duration", mainModule.duration);
			serializer.add("prewarm", mainModule.prewarm);
			serializer.add("loop", mainModule.loop);
			serializer.add("cullingMode", mainModule.cullingMode.ToString());
			// flipRotation is written but not read by unSerialize, so a loaded system keeps its
			// own flipRotation.
			serializer.add("flipRotation", mainModule.flipRotation);
			serializer.add("maxParticles", mainModule.maxParticles);
			serializer.add("scalingMode", mainModule.scalingMode.ToString());
			serializer.add("simulationSpeed", mainModule.simulationSpeed);
			serializeMinMaxCurve(serializer, "startLifetime", mainModule.startLifetime);
			serializeMinMaxCurve(serializer, "gravityModifier", mainModule.gravityModifier);
			serializeMinMaxCurve(serializer, "startSpeed", mainModule.startSpeed);
			// simulationSpace and stopAction are written as the fixed values Local and Destroy,
			// not read from mainModule, so these two keys look the same in every file this method
			// produces.
			serializer.add("simulationSpace", ParticleSystemSimulationSpace.Local.ToString());
			serializer.add("stopAction", ParticleSystemStopAction.Destroy.ToString());
			serializer.add("startSize3D", mainModule.startSize3D);
			serializeMinMaxCurve(serializer, "startSizeX", mainModule.startSizeX);
			serializeMinMaxCurve(serializer, "startSizeY", mainModule.startSizeY);
			serializeMinMaxCurve(serializer, "startSizeZ", mainModule.startSizeZ);
			serializer.add("startRotation3D", mainModule.startRotation3D);
			serializeMinMaxCurve(serializer, "startRotationX", mainModule.startRotationX);
			serializeMinMaxCurve(serializer, "startRotationY", mainModule.startRotationY);
			serializeMinMaxCurve(serializer, "startRotationZ", mainModule.startRotationZ);

			// velocityOverLifetimeModule
			ParticleSystem.VelocityOverLifetimeModule velocityOverLifetimeModule = particleSystem.velocityOverLifetime;
			// Each optional module is written only when enabled. The absence of its object is how
			// unSerialize knows to leave that module disabled.
			if (velocityOverLifetimeModule.enabled)
			{
				var serializerOverLifetimeModule = serializer.addObject("VelocityOverLifetimeModule");
				serializeMinMaxCurve(serializerOverLifetimeModule, "x", velocityOverLifetimeModule.x);
				serializeMinMaxCurve(serializerOverLifetimeModule, "y", velocityOverLifetimeModule.y);
				serializeMinMaxCurve(serializerOverLifetimeModule, "z", velocityOverLifetimeModule.z);
				serializeMinMaxCurve(serializerOverLifetimeModule, "radial", velocityOverLifetimeModule.radial);
				serializeMinMaxCurve(serializerOverLifetimeModule, "orbitalX", velocityOverLifetimeModule.orbitalX);
				serializeMinMaxCurve(serializerOverLifetimeModule, "orbitalY", velocityOverLifetimeModule.orbitalY);
				serializeMinMaxCurve(serializerOverLifetimeModule, "orbitalZ", velocityOverLifetimeModule.orbitalZ);
				serializeMinMaxCurve(serializerOverLifetimeModule, "speedModifier", velocityOverLifetimeModule.speedModifier);
				serializeMinMaxCurve(serializerOverLifetimeModule, "orbitalOffsetX", velocityOverLifetimeModule.orbitalOffsetX);
				serializeMinMaxCurve(serializerOverLifetimeModule, "orbitalOffsetY", velocityOverLifetimeModule.orbitalOffsetY);
				serializeMinMaxCurve(serializerOverLifetimeModule, "orbitalOffsetZ", velocityOverLifetimeModule.orbitalOffsetZ);
				serializerOverLifetimeModule.add("radialMultiplier", velocityOverLifetimeModule.radialMultiplier);
				serializerOverLifetimeModule.add("xMultiplier", velocityOverLifetimeModule.xMultiplier);
				serializerOverLifetimeModule.add("yMultiplier", velocityOverLifetimeModule.yMultiplier);
				serializerOverLifetimeModule.add("zMultiplier", velocityOverLifetimeModule.zMultiplier);
				serializerOverLifetimeModule.add("orbitalXMultiplier", velocityOverLifetimeModule.orbitalXMultiplier);
				serializerOverLifetimeModule.add("orbitalYMultiplier", velocityOverLifetimeModule.orbitalYMultiplier);
				serializerOverLifetimeModule.add("orbitalZMultiplier", velocityOverLifetimeModule.orbitalZMultiplier);
				serializerOverLifetimeModule.add("speedModifierMultiplier", velocityOverLifetimeModule.speedModifierMultiplier);
				serializerOverLifetimeModule.add("orbitalOffsetXMultiplier", velocityOverLifetimeModule.orbitalOffsetXMultiplier);
				serializerOverLifetimeModule.add("orbitalOffsetYMultiplier", velocityOverLifetimeModule.orbitalOffsetYMultiplier);
				serializerOverLifetimeModule.add("orbitalOffsetZMultiplier", velocityOverLifetimeModule.orbitalOffsetZMultiplier);
			}

			// emissionModule
			ParticleSystem.EmissionModule emissionModule = particleSystem.emission;
			// Only burstCount is saved for bursts, so the individual burst entries are lost on a
			// round trip.
			if (emissionModule.enabled)
			{
				var serializerEmissionModule = serializer.addObject("EmissionModule");
				serializerEmissionModule.add("burstCount", emissionModule.burstCount);
				serializerEmissionModule.add("rateOverDistanceMultiplier", emissionModule.rateOverDistanceMultiplier);
				serializerEmissionModule.add("rateOverTimeMultiplier", emissionModule.rateOverTimeMultiplier);
				serializeMinMaxCurve(serializerEmissionModule, "rateOverDistance", emissionModule.rateOverDistance);
				serializeMinMaxCurve(serializerEmissionModule, "rateOverTime", emissionModule.rateOverTime);
			}

			// shapeModule
			ParticleSystem.ShapeModule shapeModule = particleSystem.shape;
			if (shapeModule.enabled)
			{
				var serializerShapeModule = serializer.addObject("ShapeModule");
				serializerShapeModule.add("angle", shapeModule.angle);
				serializerShapeModule.add("arc", shapeModule.arc);
				serializerShapeModule.add("length", shapeModule.length);
				serializerShapeModule.add("radius", shapeModule.radius);
				serializerShapeModule.add("arcSpread", shapeModule.arcSpread);
				serializerShapeModule.add("donutRadius", shapeModule.donutRadius);
				serializerShapeModule.add("normalOffset", shapeModule.normalOffset);
				serializerShapeModule.add("radiusSpread", shapeModule.radiusSpread);
				serializerShapeModule.add("radiusThickness", shapeModule.radiusThickness);
				serializerShapeModule.add("alignToDirection", shapeModule.alignToDirection);
				serializerShapeModule.add("arcSpeedMultiplier", shapeModule.arcSpeedMultiplier);
				serializerShapeModule.add("radiusSpeedMultiplier", shapeModule.radiusSpeedMultiplier);
				serializerShapeModule.add("randomDirectionAmount", shapeModule.randomDirectionAmount);
				serializerShapeModule.add("randomPositionAmount", shapeModule.randomPositionAmount);
				serializerShapeModule.add("sphericalDirectionAmount", shapeModule.sphericalDirectionAmount);
				// Vectors are turned into strings by StringUtils.fromVector3, the counterpart of
				// the stringToVector3 calls on load. scale is always written here, so the
				// load-side empty check only matters for files written some other way.
				serializerShapeModule.add("position", StringUtils.fromVector3(shapeModule.position));
				serializerShapeModule.add("rotation", StringUtils.fromVector3(shapeModule.rotation));
				serializerShapeModule.add("scale", StringUtils.fromVector3(shapeModule.scale));
				serializerShapeModule.add("boxThickness", StringUtils.fromVector3(shapeModule.boxThickness));

				serializeMinMaxCurve(serializerShapeModule, "arcSpeed", shapeModule.arcSpeed);
				serializeMinMaxCurve(serializerShapeModule, "radiusSpeed", shapeModule.radiusSpeed);
				serializeMinMaxCurve(serializerShapeModule, "meshSpawnSpeed", shapeModule.meshSpawnSpeed);
			}

			// noiseModule
			ParticleSystem.NoiseModule noiseModule = particleSystem.noise;
			if (noiseModule.enabled)
			{
				var serializerNoiseModule = serializer.addObject("NoiseModule");
				serializerNoiseModule.add("frequency", noiseModule.frequency);
				serializerNoiseModule.add("damping", noiseModule.damping);
				serializerNoiseModule.add("remapEnabled", noiseModule.remapEnabled);
				serializerNoiseModule.add("separateAxes", noiseModule.separateAxes);
				serializerNoiseModule.add("remapMultiplier", noiseModule.remapMultiplier);
				serializerNoiseModule.add("octaveCount", noiseModule.octaveCount);
				serializerNoiseModule.add("octaveMultiplier", noiseModule.octaveMultiplier);
				serializerNoiseModule.add("octaveScale", noiseModule.octaveScale);

				serializeMinMaxCurve(serializerNoiseModule, "remap", noiseModule.remap);
				serializeMinMaxCurve(serializerNoiseModule, "positionAmount", noiseModule.positionAmount);
				// quality is written by name between the curve entries; unSerialize reads every
				// key by name, so the order inside the object does not matter.
				serializerNoiseModule.add("quality", noiseModule.quality.ToString());
				serializeMinMaxCurve(serializerNoiseModule, "strength", noiseModule.strength);
				serializeMinMaxCurve(serializerNoiseModule, "remapX", noiseModule.remapX);
				serializeMinMaxCurve(serializerNoiseModule, "remapY", noiseModule.remapY);
				serializeMinMaxCurve(serializerNoiseModule, "remapZ", noiseModule.remapZ);
				serializeMinMaxCurve(serializerNoiseModule, "rotationAmount", noiseModule.rotationAmount);
				serializeMinMaxCurve(serializerNoiseModule, "scrollSpeed", noiseModule.scrollSpeed);
				serializeMinMaxCurve(serializerNoiseModule, "sizeAmount", noiseModule.sizeAmount);
				serializerNoiseModule.add("strengthMultiplier", noiseModule.strengthMultiplier);
				serializeMinMaxCurve(serializerNoiseModule, "strengthX", noiseModule.strengthX);
				serializeMinMaxCurve(serializerNoiseModule, "strengthY", noiseModule.strengthY);
				serializeMinMaxCurve(serializerNoiseModule, "strengthZ", noiseModule.strengthZ);
				serializerNoiseModule.add("remapXMultiplier", noiseModule.remapXMultiplier);
				serializerNoiseModule.add("remapYMultiplier", noiseModule.remapYMultiplier);
				serializerNoiseModule.add("remapZMultiplier", noiseModule.remapZMultiplier);
				serializerNoiseModule.add("scrollSpeedMultiplier", noiseModule.scrollSpeedMultiplier);
				serializerNoiseModule.add("strengthXMultiplier", noiseModule.strengthXMultiplier);
				serializerNoiseModule.add("strengthYMultiplier", noiseModule.strengthYMultiplier);
				serializerNoiseModule.add("strengthZMultiplier", noiseModule.strengthZMultiplier);
			}

			// trailModule
			ParticleSystem.TrailModule trailModule = particleSystem.trails;
			if (trailModule.enabled)
			{
				// The trail object holds plain values first, then two curves and two gradients,
				// each nested under its own key.
				var serializerTralModule = serializer.addObject("TrailModule");
				serializerTralModule.add("mode", trailModule.mode.ToString());
				serializerTralModule.add("ratio", trailModule.ratio);
				serializerTralModule.add("lifetimeMultiplier", trailModule.lifetimeMultiplier);
				serializerTralModule.add("ribbonCount", trailModule.ribbonCount);
				serializerTralModule.add("shadowBias", trailModule.shadowBias);
				serializerTralModule.add("textureMode", trailModule.textureMode.ToString());
				serializerTralModule.add("worldSpace", trailModule.worldSpace);
				serializerTralModule.add("dieWithParticles", trailModule.dieWithParticles);
				serializerTralModule.add("generateLightingData", trailModule.generateLightingData);
				serializerTralModule.add("inheritParticleColor", trailModule.inheritParticleColor);
				serializerTralModule.add("minVertexDistance", trailModule.minVertexDistance);
				serializerTralModule.add("sizeAffectsLifetime", trailModule.sizeAffectsLifetime);
				serializerTralModule.add("sizeAffectsWidth", trailModule.sizeAffectsWidth);
				serializerTralModule.add("attachRibbonsToTransform", trailModule.attachRibbonsToTransform);
				serializerTralModule.add("splitSubEmitterRibbons", trailModule.splitSubEmitterRibbons);
				serializerTralModule.add("widthOverTrailMultiplier", trailModule.widthOverTrailMultiplier);
				serializeMinMaxCurve(serializerTralModule, "lifetime", trailModule.lifetime);
				serializeMinMaxCurve(serializerTralModule, "widthOverTrail", trailModule.widthOverTrail);
				serializeMinMaxGradient(serializerTralModule, "colorOverLifetime", trailModule.colorOverLifetime);
				serializeMinMaxGradient(serializerTralModule, "colorOverTrail", trailModule.colorOverTrail);
			}

			// sizeOverLifetimeModule
			ParticleSystem.SizeOverLifetimeModule sizeOverLifetimeModule = particleSystem.sizeOverLifetime;
			if (sizeOverLifetimeModule.enabled)
			{
				var serializerSizeOverLifetimeModule = serializer.addObject("SizeOverLifetimeModule");
				serializerSizeOverLifetimeModule.add("separateAxes", sizeOverLifetimeModule.separateAxes);
				serializerSizeOverLifetimeModule.add("sizeMultiplier", sizeOverLifetimeModule.sizeMultiplier);
				serializerSizeOverLifetimeModule.add("xMultiplier", sizeOverLifetimeModule.xMultiplier);
				serializerSizeOverLifetimeModule.add("yMultiplier", sizeOverLifetimeModule.yMultiplier);
				serializerSizeOverLifetimeModule.add("zMultiplier", sizeOverLifetimeModule.zMultiplier);
				serializeMinMaxCurve(serializerSizeOverLifetimeModule, "size", sizeOverLifetimeModule.size);
				serializeMinMaxCurve(serializerSizeOverLifetimeModule, "x", sizeOverLifetimeModule.x);
				serializeMinMaxCurve(serializerSizeOverLifetimeModule, "y", sizeOverLifetimeModule.y);
				serializeMinMaxCurve(serializerSizeOverLifetimeModule, "z", sizeOverLifetimeModule.z);
			}

			// colorOverLifetimeModule
			ParticleSystem.ColorOverLifetimeModule colorOverLifetimeModule = particleSystem.colorOverLifetime;
			if(colorOverLifetimeModule.enabled)
			{
				var serializerColorOverLifetimeModule = serializer.addObject("ColorOverLifetimeModule");
				serializeMinMaxGradient(serializerColorOverLifetimeModule, "color", colorOverLifetimeModule.color);
			}

			// rotationOverLifetimeModule
			ParticleSystem.RotationOverLifetimeModule rotationOverLifetimeModule = particleSystem.rotationOverLifetime;
			if (rotationOverLifetimeModule.enabled)
			{
				var serializerRotationOverLifetimeModule = serializer.addObject("RotationOverLifetimeModule");
				serializerRotationOverLifetimeModule.add("separateAxes", rotationOverLifetimeModule.separateAxes);
				serializerRotationOverLifetimeModule.add("xMultiplier", rotationOverLifetimeModule.xMultiplier);
				serializerRotationOverLifetimeModule.add("yMultiplier", rotationOverLifetimeModule.yMultiplier);
				serializerRotationOverLifetimeModule.add("zMultiplier", rotationOverLifetimeModule.zMultiplier);
				serializeMinMaxCurve(serializerRotationOverLifetimeModule, "x", rotationOverLifetimeModule.x);
				serializeMinMaxCurve(serializerRotationOverLifetimeModule, "y", rotationOverLifetimeModule.y);
				serializeMinMaxCurve(serializerRotationOverLifetimeModule, "z", rotationOverLifetimeModule.z);
			}

			// collisionModule
			ParticleSystem.CollisionModule collisionModule = particleSystem.collision;
			// From here on, each module without serialization support is only reported. When it is
			// enabled, an error is logged, nothing is added, and serialize carries on. unSerialize
			// does not touch these modules either.
			if (collisionModule.enabled)
				Debug.LogError("collisionModule not implemented yet");

			// LightsModule
			ParticleSystem.LightsModule lightsModule = particleSystem.lights;
			if (lightsModule.enabled)
				Debug.LogError("LightsModule not implemented yet");

			// TriggerModule
			ParticleSystem.TriggerModule triggerModule = particleSystem.trigger;
			if (triggerModule.enabled)
				Debug.LogError("TriggerModule not implemented yet");

			// ExternalForcesModule
			ParticleSystem.ExternalForcesModule externalForcesModule = particleSystem.externalForces;
			if (externalForcesModule.enabled)
				Debug.LogError("ExternalForcesModule not implemented yet");

			// InheritVelocityModule
			ParticleSystem.InheritVelocityModule inheritVelocityModule = particleSystem.inheritVelocity;
			if (inheritVelocityModule.enabled)
				Debug.LogError("InheritVelocityModule not implemented yet");

			// SubEmittersModule
			ParticleSystem.SubEmittersModule subEmittersModule = particleSystem.subEmitters;
			if (subEmittersModule.enabled)
				Debug.LogError("SubEmittersModule not implemented yet");

			// ColorBySpeedModule
			ParticleSystem.ColorBySpeedModule colorBySpeedModule = particleSystem.colorBySpeed;
			if (colorBySpeedModule.enabled)
				Debug.LogError("ColorBySpeedModule not implemented yet");

			// forceOverLifetime
			ParticleSystem.ForceOverLifetimeModule forceOverLifetimeModule = particleSystem.forceOverLifetime;
			// The force module is written in the middle of the unsupported checks. Its position
			// does not matter, because unSerialize looks modules up by key.
			if (forceOverLifetimeModule.enabled)
			{
				var serializerForceOverLifetimeModule = serializer.addObject("ForceOverLifetimeModule");
				serializerForceOverLifetimeModule.add("randomized", forceOverLifetimeModule.randomized);
				serializerForceOverLifetimeModule.add("space", forceOverLifetimeModule.space.ToString());
				serializerForceOverLifetimeModule.add("xMultiplier", forceOverLifetimeModule.xMultiplier);
				serializerForceOverLifetimeModule.add("yMultiplier", forceOverLifetimeModule.yMultiplier);
				serializerForceOverLifetimeModule.add("zMultiplier", forceOverLifetimeModule.zMultiplier);
				serializeMinMaxCurve(serializerForceOverLifetimeModule, "x", forceOverLifetimeModule.x);
				serializeMinMaxCurve(serializerForceOverLifetimeModule, "y", forceOverLifetimeModule.y);
				serializeMinMaxCurve(serializerForceOverLifetimeModule, "z", forceOverLifetimeModule.z);
			}

			// rotationBySpeedModule
			ParticleSystem.RotationBySpeedModule rotationBySpeedModule = particleSystem.rotationBySpeed;
			if (rotationBySpeedModule.enabled)
				Debug.LogError("RotationBySpeedModule not implemented yet");

			// sizeBySpeedModule
			ParticleSystem.SizeBySpeedModule sizeBySpeedModule = particleSystem.sizeBySpeed;
			if (sizeBySpeedModule.enabled)
				Debug.LogError("SizeBySpeedModule not implemented yet");

			// textureSheetAnimationModule
			ParticleSystem.TextureSheetAnimationModule textureSheetAnimationModule = particleSystem.textureSheetAnimation;
			if (textureSheetAnimationModule.enabled)
			{
				var serializerTextureSheetAnimationModule = serializer.addObject("TextureSheetAnimationModule");
				serializerTextureSheetAnimationModule.add("mode", textureSheetAnimationModule.mode.ToString());
				serializerTextureSheetAnimationModule.add("animation", textureSheetAnimationModule.animation.ToString());
				serializerTextureSheetAnimationModule.add("fps", textureSheetAnimationModule.fps);
				serializerTextureSheetAnimationModule.add("cycleCount", textureSheetAnimationModule.cycleCount);
				serializerTextureSheetAnimationModule.add("rowIndex", textureSheetAnimationModule.rowIndex);
				serializerTextureSheetAnimationModule.add("timeMode", textureSheetAnimationModule.timeMode.ToString());
				serializerTextureSheetAnimationModule.add("numTilesX", textureSheetAnimationModule.numTilesX);
				serializerTextureSheetAnimationModule.add("numTilesY", textureSheetAnimationModule.numTilesY);
				serializerTextureSheetAnimationModule.add("startFrameMultiplier", textureSheetAnimationModule.startFrameMultiplier);
				// Cast to int so that a combination of UV channel flags is stored as one number,
				// read back by the matching cast in unSerialize.
				serializerTextureSheetAnimationModule.add("uvChannelMask", (int)textureSheetAnimationModule.uvChannelMask);
				serializerTextureSheetAnimationModule.add("frameOverTimeMultiplier", textureSheetAnimationModule.frameOverTimeMultiplier);
				serializerTextureSheetAnimationModule.add("speedRangeX", textureSheetAnimationModule.speedRange.x);
				serializerTextureSheetAnimationModule.add("speedRangeY", textureSheetAnimationModule.speedRange.y);
				serializeMinMaxCurve(serializerTextureSheetAnimationModule, "startFrame", textureSheetAnimationModule.startFrame);
			}

			// limitVelocityOverLifetimeModule
			ParticleSystem.LimitVelocityOverLifetimeModule limitVelocityOverLifetimeModule = particleSystem.limitVelocityOverLifetime;
			// The last check; after this, serializer holds every supported module that was
			// enabled.
			if (limitVelocityOverLifetimeModule.enabled)
				Debug.LogError("LimitVelocityOverLifetimeModule not implemented yet");
		}

		/// <summary>
		/// Reads a MinMaxCurve stored by serializeMinMaxCurve under key, and the nested object must
		/// exist. Constant reads "value", TwoConstants reads "min" and "max", and Curve rebuilds
		/// the keyframes. TwoCurves logs an error and, like any mode not listed, falls through to
		/// the final return. For example, {"mode":"TwoConstants","min":1,"max":3} gives a curve
		/// that picks values between 1 and 3.
		/// </summary>
		private static ParticleSystem.MinMaxCurve unSerializeMinMaxCurve(JsonSerializer serializer, string key)
		{
			var serializerCurve = serializer.getObject(key);

			ParticleSystemCurveMode mode = serializerCurve.getEnum<ParticleSystemCurveMode>("mode");
			switch (mode)
			{
				case ParticleSystemCurveMode.Constant:
				{
					return new ParticleSystem.MinMaxCurve(serializerCurve.getFloat("value"));
				}
				case ParticleSystemCurveMode.TwoConstants:
				{
					return new ParticleSystem.MinMaxCurve(serializerCurve.getFloat("min"), serializerCurve.getFloat("max"));
				}
				case ParticleSystemCurveMode.Curve:
				{
					AnimationCurve curve = new AnimationCurve();

					// Wrap modes are enum names and control how the curve is evaluated before its
					// first key and after its last.
					curve.preWrapMode = serializerCurve.getEnum<WrapMode>("preWrapMode");
					curve.postWrapMode = serializerCurve.getEnum<WrapMode>("postWrapMode");

					JsonSerializer.Array array = serializerCurve.getArray("frames");

					// Frames are added in array order. AnimationCurve keeps its keys sorted by
					// time, so frames in the file need not be in time order.
					for (int i = 0; i < array.size(); i++)
					{
						JsonSerializer serializerKeyframe = array.getItem(i);
						// This six-argument Keyframe constructor takes time, value, both tangents
						// and both weights. weightedMode is not among its parameters, so it is set
						// on the next line.
						Keyframe keyframe = new Keyframe(
							serializerKeyframe.getFloat("time"),
							serializerKeyframe.getFloat("value"),
							serializerKeyframe.getFloat("inTangent"),
							serializerKeyframe.getFloat("outTangent"),
							serializerKeyframe.getFloat("inWeight"),
							serializerKeyframe.getFloat("outWeight"));
						
						keyframe.weightedMode = serializerKeyframe.getEnum<WeightedMode>("weightedMode");

						// Unity's AddKey does not add a key whose time equals an existing key's
						// time, so a later frame with a duplicate time is dropped.
						curve.AddKey(keyframe);
					}

					// The multiplier is fixed at 1.0 because serializeMinMaxCurve stores no curve
					// multiplier. Modules that load their own multiplier afterwards, such as
					// velocity and force, replace it.
					return new ParticleSystem.MinMaxCurve(1.0f, curve);
				}

				case ParticleSystemCurveMode.TwoCurves:
				{
					Debug.LogError("ParticleSystemCurveMode.TwoCurves - not implemented yet");
					// The break leaves the switch and reaches the return 0 below.
					break;
				}
			}

			// Relies on Unity's implicit conversion from float to MinMaxCurve, which gives a
			// Constant curve of 0. This is the result for TwoCurves and for any mode not listed
			// above.
			return 0;
		}

		/// <summary>
		/// Writes minMaxCurve as a nested object under key, starting with its mode name. The other
		/// fields depend on the mode and mirror what unSerializeMinMaxCurve reads back.
		/// </summary>
		private static void serializeMinMaxCurve(JsonSerializer serializer, string key, ParticleSystem.MinMaxCurve minMaxCurve)
		{
			var serializerKey = serializer.addObject(key);
			serializerKey.add("mode", minMaxCurve.mode.ToString());

			switch (minMaxCurve.mode)
			{
				case ParticleSystemCurveMode.Constant:
				{
					// Constant mode stores just the single constant, under "value".
					serializerKey.add("value", minMaxCurve.constant);
					break;
				}
				case ParticleSystemCurveMode.TwoConstants:
				{
					// TwoConstants stores both ends of the random range, which are read back as
					// the (min, max) constructor arguments.
					serializerKey.add("min", minMaxCurve.constantMin);
					serializerKey.add("max", minMaxCurve.constantMax);
					break;
				}
				case ParticleSystemCurveMode.Curve:
				{
					AnimationCurve curve = minMaxCurve.curve;

					// Wrap modes are stored as names so that getEnum can parse them back.
					serializerKey.add("preWrapMode", curve.preWrapMode.ToString());
					serializerKey.add("postWrapMode", curve.postWrapMode.ToString());

					JsonSerializer.Array array = serializerKey.addArray("frames");
					int length = curve.length;
					// Each keyframe becomes one array item holding value, time, both tangents,
					// both weights and weightedMode. Item fields are read by name on load, so
					// their order here does not matter.
					for (int i = 0; i < length; i++)
					{
						JsonSerializer serializerFrame = array.addItem();
						Keyframe keyframe = curve.keys[i];
						serializerFrame.add("value", keyframe.value);
						serializerFrame.add("time", keyframe.time);
						serializerFrame.add("inTangent", keyframe.inTangent);
						serializerFrame.add("outTangent", keyframe.outTangent);
						serializerFrame.add("inWeight", keyframe.inWeight);
						serializerFrame.add("outWeight", keyframe.outWeight);
						serializerFrame.add("weightedMode", keyframe.weightedMode.ToString());
					}
					break;
				}

				case ParticleSystemCurveMode.TwoCurves:
				{
					// For TwoCurves only the mode name has been written, so on load
					// unSerializeMinMaxCurve logs an error and returns the constant 0.
					Debug.LogError("ParticleSystemCurveMode.TwoCurves - not implemented yet");
					break;
				}
			}
		}

		/// <summary>
		/// Writes a Gradient's alpha keys and colour keys as two arrays on serializerGradient.
		/// Gradient.mode is not written, so a reloaded gradient gets the default blend mode.
		/// </summary>
		private static void serializeGradient(JsonSerializer serializerGradient, Gradient gradient)
		{
			JsonSerializer.Array arrayAlphaKeys = serializerGradient.addArray("alphaKeys");
			GradientAlphaKey[] alphaKeys = gradient.alphaKeys;
			for (int i = 0; i < alphaKeys.Length; i++)
			{
				JsonSerializer serializerAlphaKey = arrayAlphaKeys.addItem();
				serializerAlphaKey.add("time", alphaKeys[i].time);
				serializerAlphaKey.add("alpha", alphaKeys[i].alpha);
			}

			JsonSerializer.Array arrayColorKeys = serializerGradient.addArray("colorKeys");
			GradientColorKey[] colorKeys = gradient.colorKeys;
			for (int i = 0; i < colorKeys.Length; i++)
			{
				JsonSerializer serializerColorKey = arrayColorKeys.addItem();
				serializerColorKey.add("time", colorKeys[i].time);
				// Colours are stored as hex strings from StringUtils.toHex, the counterpart of the
				// fromHex calls on load.
				serializerColorKey.add("color", StringUtils.toHex(colorKeys[i].color));
			}
		}

		/// <summary>
		/// Rebuilds a Gradient from the alphaKeys and colorKeys arrays, and both arrays must exist.
		/// GradientAlphaKey takes (alpha, time) and GradientColorKey takes (color, time), so each
		/// constructor call below lists the value before the time.
		/// </summary>
		private static Gradient unSerializeGradient(JsonSerializer serializerGradient)
		{
			JsonSerializer.Array arrayAlphaKeys = serializerGradient.getArray("alphaKeys");
			GradientAlphaKey[] alphaKeys = new GradientAlphaKey[arrayAlphaKeys.size()];
			for (int i = 0; i < arrayAlphaKeys.size(); i++)
			{
				JsonSerializer serializerAlphaKey = arrayAlphaKeys.getItem(i);
				alphaKeys[i] = new GradientAlphaKey(
					serializerAlphaKey.getFloat("alpha"),
					serializerAlphaKey.getFloat("time")
				);
			}

			JsonSerializer.Array arrayColorKeys = serializerGradient.getArray("colorKeys");
			GradientColorKey[] colorKeys = new GradientColorKey[arrayColorKeys.size()];
			// colorKeys.Length equals arrayColorKeys.size(), so this bound covers the same items
			// as the alpha loop's bound.
			for (int i = 0; i < colorKeys.Length; i++)
			{
				JsonSerializer serializerColorKey = arrayColorKeys.getItem(i);
				colorKeys[i] = new GradientColorKey(
					StringUtils.fromHex(serializerColorKey.getString("color", "")),
					serializerColorKey.getFloat("time")
				);
			}

			// Both key arrays are assigned to a new Gradient in one initializer, and its mode
			// stays at the default.
			return new Gradient()
			{
				alphaKeys = alphaKeys,
				colorKeys = colorKeys,
			};
		}

		/// <summary>
		/// Writes minMaxGradient under key as a mode name followed by that mode's fields, mirroring
		/// what unSerializeMinMaxGradient reads back.
		/// </summary>
		private static void serializeMinMaxGradient(JsonSerializer serializer, string key, ParticleSystem.MinMaxGradient minMaxGradient)
		{
			var serializerKey = serializer.addObject(key);
			serializerKey.add("mode", minMaxGradient.mode.ToString());

			switch (minMaxGradient.mode)
			{
				case ParticleSystemGradientMode.Color:
				{
					serializerKey.add("color", StringUtils.toHex(minMaxGradient.color));
					break;
				}
				case ParticleSystemGradientMode.Gradient:
				{
					// A single gradient is written straight into the mode object, so its key
					// arrays sit next to "mode".
					serializeGradient(serializerKey, minMaxGradient.gradient);
					break;
				}
				case ParticleSystemGradientMode.TwoColors:
				{
					serializerKey.add("colorMin", StringUtils.toHex(minMaxGradient.colorMin));
					serializerKey.add("colorMax", StringUtils.toHex(minMaxGradient.colorMax));
					break;
				}

				case ParticleSystemGradientMode.TwoGradients:
				{
					// TwoGradients writes two nested objects, "min" and "max", each in
					// serializeGradient's layout.
					JsonSerializer serializerGradientMin = serializerKey.addObject("min");
					serializeGradient(serializerGradientMin, minMaxGradient.gradientMin);
					JsonSerializer serializerGradientMax = serializerKey.addObject("max");
					serializeGradient(serializerGradientMax, minMaxGradient.gradientMax);
					break;
				}

				case ParticleSystemGradientMode.RandomColor:
				{
					// RandomColor stores nothing beyond its mode name.
					break;
				}
			}
		}


		/// <summary>
		/// Reads a MinMaxGradient written by serializeMinMaxGradient, and the nested object must
		/// exist. It starts from a default struct and fills only the fields the stored mode uses;
		/// the other fields keep their defaults.
		/// </summary>
		private static ParticleSystem.MinMaxGradient unSerializeMinMaxGradient(JsonSerializer serializer, string key)
		{
			var serializerKey = serializer.getObject(key);

			var result = new ParticleSystem.MinMaxGradient();
			// The mode is assigned explicitly because setting the colour or gradient fields does
			// not choose the mode by itself.
			result.mode = serializerKey.getEnum<ParticleSystemGradientMode>("mode");

			switch (result.mode)
			{
				case ParticleSystemGradientMode.Color:
				{
					result.color = StringUtils.fromHex(serializerKey.getString("color", ""));
					break;
				}
				case ParticleSystemGradientMode.Gradient:
				{
					// The gradient arrays are read from the mode object itself, matching how
					// serializeMinMaxGradient writes the Gradient case.
					result.gradient = unSerializeGradient(serializerKey);
					break;
				}
				case ParticleSystemGradientMode.TwoColors:
				{
					result.colorMin = StringUtils.fromHex(serializerKey.getString("colorMin", ""));
					result.colorMax = StringUtils.fromHex(serializerKey.getString("colorMax", ""));
					break;
				}

				case ParticleSystemGradientMode.TwoGradients:
				{
					JsonSerializer serializerGradientMin = serializerKey.getObject("min");
					result.gradientMin = unSerializeGradient(serializerGradientMin);
					JsonSerializer serializerGradientMax = serializerKey.getObject("max");
					result.gradientMax = unSerializeGradient(serializerGradientMax);
					break;
				}

				case ParticleSystemGradientMode.RandomColor:
				{
					// For RandomColor only the mode is restored; no gradient is read.
					break;
				}
			}

			return result;
		}

		/// <summary>
		/// Builds a short one-shot spray entirely in code. It uses the texture sequence named by
		/// the arguments, emits upward under light gravity, and removes itself when done. The
		/// object is returned stopped, so starting it is left to the caller.
		/// </summary>
		public static ParticlesObject upwardSpray(Str textureName, Str textureSequence)
		{
			ParticlesObject particle = BaseObject.createObject<ParticlesObject>();
			particle.stop();
			// Euler(-90, ...) turns the object's local +Z axis, the direction Unity's default cone
			// shape emits along, to point up.
			particle.transform.localRotation = Quaternion.Euler(-90, 90, 0);
			particle.setTextureFromMA(textureName, textureSequence, 0, 5, 10);
			ParticleSystem.MainModule main = particle.ParticleSystem.main;
			// A 0.1 s cycle at 100 particles per second gives about 100 × 0.1 = 10 particles, the
			// same as maxParticles.
			main.duration = 0.1f;
			main.gravityModifier = 0.4f;
			main.loop = false;
			// Particles live 1.1 s, much longer than the 0.1 s cycle, so they keep falling after
			// emission has ended.
			main.startLifetime = 1.1f;
			main.startSize = 0.1f;
			main.startSpeed = 2;
			main.maxParticles = 10;
			main.simulationSpace = ParticleSystemSimulationSpace.World;
			// With Destroy, Unity removes the GameObject once the system has stopped and its last
			// particle has died.
			main.stopAction = ParticleSystemStopAction.Destroy;
			ParticleSystem.EmissionModule emission = particle.ParticleSystem.emission;
			emission.rateOverTime = 100;
			ParticleSystem.ShapeModule shapeModule = particle.ParticleSystem.shape;
			// The tiny radius makes the emitter practically a point.
			shapeModule.radius = 0.0001f;
			ParticleSystem.SizeOverLifetimeModule sol = particle.ParticleSystem.sizeOverLifetime;
			sol.enabled = true;
			// Two floats give a TwoConstants curve, so each particle's size scale is picked
			// between 0.5 and 1.
			sol.size = new ParticleSystem.MinMaxCurve(0.5f, 1);
			ParticleSystem.ColorOverLifetimeModule col = particle.ParticleSystem.colorOverLifetime;
			col.enabled = true;
			Gradient gradient = new Gradient();
			// White throughout; alpha stays at 1 until halfway through a particle's life, then
			// fades to 0 at its end.
			gradient.SetKeys(
				new[] { new GradientColorKey(Color.white, 0), },
				new[] { new GradientAlphaKey(1, 0.0f), new GradientAlphaKey(1, 0.5f), new GradientAlphaKey(0.0f, 1.0f) }
			);
			col.color = gradient;
			return particle;
		}


		/// <summary>
		/// Builds a looping trail effect in code. Particles are emitted both over time and over
		/// distance moved and stay where they are emitted in world space, so moving the object
		/// leaves a fading track behind it. The object is returned stopped.
		/// </summary>
		public static ParticlesObject tail(Str textureName, Str textureSequence)
		{
			ParticlesObject particle = BaseObject.createObject<ParticlesObject>();
			particle.stop();

			particle.transform.localRotation = Quaternion.Euler(-90, 0, 0);
			particle.setTextureFromMA(textureName, textureSequence, 0, 5, 10);
			ParticleSystem.MainModule main = particle.ParticleSystem.main;
			main.duration = 0.1f;
			main.loop = true;
			main.startDelay = 0.0f;
			main.startLifetime = 0.5f;
			// Zero start speed combined with world simulation space keeps each particle where it
			// was spawned as the object moves on.
			main.startSpeed = 0.0f;
			main.startSize = 0.4f;
			main.gravityModifier = 0;
			main.simulationSpace = ParticleSystemSimulationSpace.World;
			main.maxParticles = 1000;
			// None means the object is not destroyed when emission stops; the effect stays until
			// something else removes it.
			main.stopAction = ParticleSystemStopAction.None;
			ParticleSystem.EmissionModule emission = particle.ParticleSystem.emission;
			// At rest, 25 per second with a 0.5 s lifetime keeps about 12 particles alive. Moving
			// 2 units adds 2 × 5 = 10 more from the distance rate.
			emission.rateOverTime = 25.0f;
			emission.rateOverDistance = 5.0f;
			ParticleSystem.ShapeModule shapeModule = particle.ParticleSystem.shape;
			// A circle of radius 0.2 spreads spawn points around the object; arcSpread 1.0 sets
			// how far apart, along the arc, spawn points may be placed.
			shapeModule.shapeType = ParticleSystemShapeType.Circle;
			shapeModule.radius = 0.2f;
			shapeModule.arcSpread = 1.0f;
			ParticleSystem.SizeOverLifetimeModule sol = particle.ParticleSystem.sizeOverLifetime;
			sol.enabled = true;
			// The pair gives a TwoConstants range, so each particle's size scale is picked between
			// 1 and 3.
			sol.size = new ParticleSystem.MinMaxCurve(3, 1);
			ParticleSystem.ColorOverLifetimeModule col = particle.ParticleSystem.colorOverLifetime;
			col.enabled = true;
			Gradient gradient = new Gradient();
			// Alpha starts at 0, peaks at 1 at mid-life and returns to 0, so particles fade in and
			// then out.
			gradient.SetKeys(
				new[] { new GradientColorKey(Color.white, 0), },
				new[] { new GradientAlphaKey(0.0f, 0.0f), new GradientAlphaKey(1.0f, 0.5f), new GradientAlphaKey(0.0f, 1.0f) }
			);
			col.color = gradient;
			return particle;
		}

		/// <summary>
		/// Loads "ParticleSystems/ps_rain" through unSerialize, swaps in the given texture
		/// sequence, overrides speed, size, rotation and emission rate from the arguments, and
		/// starts the system. The file must satisfy unSerialize's required keys.
		/// </summary>
		public static ParticlesObject rain(Str textureName, Str textureSequence, float startSizeX, float startSizeY, float startRotationZ, float intensity, float startSpeed)
		{
			ParticlesObject particle = BaseObject.createObject<ParticlesObject>();
			particle.stop();
			JsonSerializer serializer = JsonSerializer.createFromTextFile(Str.create("ParticleSystems/ps_rain"));
			unSerialize(particle, serializer);
			// The texture is set after unSerialize so that the caller's sequence replaces anything
			// the renderer block put in place.
			particle.setTextureFromMA(textureName, textureSequence, 0, 5, 10);
			ParticleSystem.MainModule main = particle.ParticleSystem.main;

			main.startSpeed = startSpeed;
			main.startSizeX = startSizeX;
			main.startSizeY = startSizeY;
			// Unity takes start rotation in radians, so the degree argument is converted: 90
			// becomes about 1.5708.
			main.startRotationZ = startRotationZ * Mathf.Deg2Rad;

			ParticleSystem.EmissionModule emission = particle.ParticleSystem.emission;
			// intensity is the number of particles emitted per second.
			emission.rateOverTime = intensity;

			// Unlike createParticlesObject and the code-built effects, this one is started before
			// it is returned.
			particle.play();
			return particle;
		}

		/// <summary>
		/// Loads "ParticleSystems/ps_snow" through unSerialize, swaps in the given texture
		/// sequence, overrides speed, size and rotation from the arguments, and starts the system.
		/// </summary>
		public static ParticlesObject snow(Str textureName, Str textureSequence, float startSizeX, float startSizeY, float startRotationZ, float intensity, float startSpeed)
		{
			ParticlesObject particle = BaseObject.createObject<ParticlesObject>();
			particle.stop();
			JsonSerializer serializer = JsonSerializer.createFromTextFile(Str.create("ParticleSystems/ps_snow"));
			unSerialize(particle, serializer);
			particle.setTextureFromMA(textureName, textureSequence, 0, 5, 10);
			ParticleSystem.MainModule main = particle.ParticleSystem.main;
			
			main.startSpeed = startSpeed;
			// Each axis gets a TwoConstants range between the given size and half of it;
			// startSizeX 0.2 picks per particle between 0.1 and 0.2.
			main.startSizeX = new ParticleSystem.MinMaxCurve(startSizeX, startSizeX / 2);
			main.startSizeY = new ParticleSystem.MinMaxCurve(startSizeY, startSizeY / 2);
			// Degrees are converted to radians, as in rain.
			main.startRotationZ = startRotationZ * Mathf.Deg2Rad;

			particle.play();
			return particle;
		}

		/// <summary>
		/// Loads "ParticleSystems/ps_lightning", turns off drawing of the particles themselves, and
		/// gives the trails a material that shows one atlas frame. The frame is the first frame of
		/// the given sequence, read through AnimatorRegistry. The object is returned stopped.
		/// </summary>
		public static ParticlesObject autoLightning(Str textureName, Str textureSequence)
		{
			ParticlesObject particle = BaseObject.createObject<ParticlesObject>();
			particle.stop();
			JsonSerializer serializer = JsonSerializer.createFromTextFile(Str.create("ParticleSystems/ps_lightning"));
			unSerialize(particle, serializer);
			particle.setTextureFromMA(textureName, textureSequence, 0, 5, 1);
			ParticleSystemRenderer renderer = particle.ParticleSystem.GetComponent<ParticleSystemRenderer>();
			// Render mode None skips drawing the particle quads, so what shows on screen is drawn
			// with the trail material.
			renderer.renderMode = ParticleSystemRenderMode.None;
			// This replaces the additive material that unSerialize's renderer block may have set
			// as the trail material.
			Material material = MaterialUtils.allocMaterialHSBA("trailMaterial");
			material.shader = MaterialUtils.shaderUVParticles;
			renderer.trailMaterial = material;

			// The animation's JSON names the atlas texture under "atlas", and that texture becomes
			// the material's main texture.
			JsonSerializer serializerAnimation = AnimatorRegistry.getJson(textureName);
			Str uiAtlasName = serializerAnimation.getStr("atlas");
			var texture = Game2.Profile.getResource<Texture>(uiAtlasName);
			material.mainTexture = texture.Asset();

			// Index 0 selects the first frame of the sequence's "frames" array; its UV rectangle
			// is passed to the shader below.
			Frame frame = AnimatorRegistry.readFrame(AnimatorRegistry.getSequenceSerializer(serializerAnimation, textureSequence).getArray("frames"), 0);
			// The frame's UV rectangle is sent as two corners. For uv (0.25, 0.5) and size (0.25,
			// 0.125): X0 0.25, Y0 0.5, X1 0.5, Y1 0.625.
			material.SetFloat("_UVX0", frame.myUV.x);
			material.SetFloat("_UVY0", frame.myUV.y);
			material.SetFloat("_UVX1", frame.myUV.x + frame.myUVSize.x);
			material.SetFloat("_UVY1", frame.myUV.y + frame.myUVSize.y);
			// The BlendMode value is cast to int because it is set through SetInt.
			material.SetInt("MyDstMode", (int)UnityEngine.Rendering.BlendMode.One);
			material.SetVector("_HSLAAdjust", new Vector4(0, 0, 100, 1));

			return particle;
		}

		/// <summary>
		/// Builds a short non-looping spray in code, like upwardSpray. It uses the boot manager's
		/// particle texture with the str_idle0 sequence and sets no colour fade or stop action of
		/// its own. A 0.3 s cycle at 50 per second gives about 0.3 × 50 = 15 particles, well under
		/// the 1000 cap. The object is returned stopped.
		/// </summary>
		public static ParticlesObject trailParticleSystem()
		{
			ParticlesObject particle = BaseObject.createObject<ParticlesObject>();
			particle.stop();
			particle.transform.localRotation = Quaternion.Euler(-90, 90, 0);
			particle.setTextureFromMA(Game2.GetBootManager().particleTexture, SystemStrings.str_idle0, 0, 5, 10);
			ParticleSystem.MainModule main = particle.ParticleSystem.main;
			main.duration = 0.3f;
			main.gravityModifier = 0.2f;
			main.loop = false;
			main.startLifetime = 1.1f;
			main.startSize = 0.1f;
			main.startSpeed = 1;
			main.maxParticles = 1000;

			// World space leaves already emitted particles in place if the object moves during the
			// 0.3 s cycle.
			main.simulationSpace = ParticleSystemSimulationSpace.World;

			ParticleSystem.EmissionModule emission = particle.ParticleSystem.emission;
			emission.rateOverTime = 50;

			ParticleSystem.ShapeModule shapeModule = particle.ParticleSystem.shape;
			shapeModule.radius = 0.0001f;
			ParticleSystem.SizeOverLifetimeModule sol = particle.ParticleSystem.sizeOverLifetime;

			sol.enabled = true;
			// As in upwardSpray, each particle's size scale is picked between 0.5 and 1.
			sol.size = new ParticleSystem.MinMaxCurve(0.5f, 1);

			return particle;
		}
	}
}
