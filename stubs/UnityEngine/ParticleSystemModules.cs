// Stand-in for the UnityEngine.ParticleSystem modules: each module struct is a handle onto the system's own settings.
using UnityEngine.Rendering;

namespace UnityEngine
{
    public sealed partial class ParticleSystem
    {
        internal sealed class MainData
        {
            public float duration = 5f;
            public bool loop = true;
            public bool prewarm;
            public MinMaxCurve startDelay = new MinMaxCurve(0f);
            public MinMaxCurve startLifetime = new MinMaxCurve(5f);
            public MinMaxCurve startSpeed = new MinMaxCurve(5f);
            public bool startSize3D;
            public MinMaxCurve startSizeX = new MinMaxCurve(1f);
            public MinMaxCurve startSizeY = new MinMaxCurve(1f);
            public MinMaxCurve startSizeZ = new MinMaxCurve(1f);
            public bool startRotation3D;
            public MinMaxCurve startRotationX = new MinMaxCurve(0f);
            public MinMaxCurve startRotationY = new MinMaxCurve(0f);
            public MinMaxCurve startRotationZ = new MinMaxCurve(0f);
            public float flipRotation;
            public MinMaxGradient startColor = new MinMaxGradient(new Color(1f, 1f, 1f, 1f));
            public MinMaxCurve gravityModifier = new MinMaxCurve(0f);
            public ParticleSystemSimulationSpace simulationSpace = ParticleSystemSimulationSpace.Local;
            public float simulationSpeed = 1f;
            public bool useUnscaledTime;
            public ParticleSystemScalingMode scalingMode = ParticleSystemScalingMode.Local;
            public int maxParticles = 1000;
            public ParticleSystemStopAction stopAction = ParticleSystemStopAction.None;
            public ParticleSystemCullingMode cullingMode = ParticleSystemCullingMode.Automatic;
        }

        internal sealed class EmissionData
        {
            public bool enabled = true;
            public MinMaxCurve rateOverTime = new MinMaxCurve(10f);
            public MinMaxCurve rateOverDistance = new MinMaxCurve(0f);
            public int burstCount;
        }

        internal sealed class ShapeData
        {
            public bool enabled = true;
            public ParticleSystemShapeType shapeType = ParticleSystemShapeType.Cone;
            public float angle = 25f;
            public float radius = 1f;
            public float radiusThickness = 1f;
            public float length = 5f;
            public float arc = 360f;
            public float arcSpread;
            public MinMaxCurve arcSpeed = new MinMaxCurve(1f);
            public float radiusSpread;
            public MinMaxCurve radiusSpeed = new MinMaxCurve(1f);
            public float donutRadius = 0.2f;
            public float normalOffset;
            public bool alignToDirection;
            public float randomDirectionAmount;
            public float randomPositionAmount;
            public float sphericalDirectionAmount;
            public MinMaxCurve meshSpawnSpeed = new MinMaxCurve(1f);
            public Vector3 position;
            public Vector3 rotation;
            public Vector3 scale = new Vector3(1f, 1f, 1f);
            public Vector3 boxThickness;
        }

        internal sealed class VelocityOverLifetimeData
        {
            public bool enabled;
            public MinMaxCurve x = new MinMaxCurve(0f);
            public MinMaxCurve y = new MinMaxCurve(0f);
            public MinMaxCurve z = new MinMaxCurve(0f);
            public MinMaxCurve radial = new MinMaxCurve(0f);
            public MinMaxCurve orbitalX = new MinMaxCurve(0f);
            public MinMaxCurve orbitalY = new MinMaxCurve(0f);
            public MinMaxCurve orbitalZ = new MinMaxCurve(0f);
            public MinMaxCurve orbitalOffsetX = new MinMaxCurve(0f);
            public MinMaxCurve orbitalOffsetY = new MinMaxCurve(0f);
            public MinMaxCurve orbitalOffsetZ = new MinMaxCurve(0f);
            public MinMaxCurve speedModifier = new MinMaxCurve(1f);
        }

        internal sealed class NoiseData
        {
            public bool enabled;
            public bool separateAxes;
            public MinMaxCurve strengthX = new MinMaxCurve(1f);
            public MinMaxCurve strengthY = new MinMaxCurve(1f);
            public MinMaxCurve strengthZ = new MinMaxCurve(1f);
            public float frequency = 0.5f;
            public bool damping = true;
            public int octaveCount = 1;
            public float octaveMultiplier = 0.5f;
            public float octaveScale = 2f;
            public ParticleSystemNoiseQuality quality = ParticleSystemNoiseQuality.High;
            public MinMaxCurve scrollSpeed = new MinMaxCurve(0f);
            public bool remapEnabled;
            public MinMaxCurve remapX = new MinMaxCurve(1f);
            public MinMaxCurve remapY = new MinMaxCurve(1f);
            public MinMaxCurve remapZ = new MinMaxCurve(1f);
            public MinMaxCurve positionAmount = new MinMaxCurve(1f);
            public MinMaxCurve rotationAmount = new MinMaxCurve(0f);
            public MinMaxCurve sizeAmount = new MinMaxCurve(0f);
        }

        internal sealed class TrailData
        {
            public bool enabled;
            public ParticleSystemTrailMode mode = ParticleSystemTrailMode.PerParticle;
            public float ratio = 1f;
            public MinMaxCurve lifetime = new MinMaxCurve(1f);
            public float minVertexDistance = 0.2f;
            public ParticleSystemTrailTextureMode textureMode = ParticleSystemTrailTextureMode.Stretch;
            public bool worldSpace;
            public bool dieWithParticles = true;
            public bool sizeAffectsWidth = true;
            public bool sizeAffectsLifetime;
            public bool inheritParticleColor = true;
            public MinMaxGradient colorOverLifetime = new MinMaxGradient(new Color(1f, 1f, 1f, 1f));
            public MinMaxCurve widthOverTrail = new MinMaxCurve(1f);
            public MinMaxGradient colorOverTrail = new MinMaxGradient(new Color(1f, 1f, 1f, 1f));
            public bool generateLightingData;
            public int ribbonCount = 1;
            public float shadowBias = 0.5f;
            public bool splitSubEmitterRibbons;
            public bool attachRibbonsToTransform;
        }

        internal sealed class SizeOverLifetimeData
        {
            public bool enabled;
            public bool separateAxes;
            public MinMaxCurve x = new MinMaxCurve(1f);
            public MinMaxCurve y = new MinMaxCurve(1f);
            public MinMaxCurve z = new MinMaxCurve(1f);
        }

        internal sealed class ColorOverLifetimeData
        {
            public bool enabled;
            public MinMaxGradient color = new MinMaxGradient(new Color(1f, 1f, 1f, 1f));
        }

        internal sealed class RotationOverLifetimeData
        {
            public bool enabled;
            public bool separateAxes;
            public MinMaxCurve x = new MinMaxCurve(0f);
            public MinMaxCurve y = new MinMaxCurve(0f);
            public MinMaxCurve z = new MinMaxCurve(0.7853982f);
        }

        internal sealed class ForceOverLifetimeData
        {
            public bool enabled;
            public MinMaxCurve x = new MinMaxCurve(0f);
            public MinMaxCurve y = new MinMaxCurve(0f);
            public MinMaxCurve z = new MinMaxCurve(0f);
            public ParticleSystemSimulationSpace space = ParticleSystemSimulationSpace.Local;
            public bool randomized;
        }

        internal sealed class TextureSheetAnimationData
        {
            public bool enabled;
            public ParticleSystemAnimationMode mode = ParticleSystemAnimationMode.Grid;
            public ParticleSystemAnimationTimeMode timeMode = ParticleSystemAnimationTimeMode.Lifetime;
            public float fps = 30f;
            public int numTilesX = 1;
            public int numTilesY = 1;
            public ParticleSystemAnimationType animation = ParticleSystemAnimationType.WholeSheet;
            public int rowIndex;
            public float frameOverTimeMultiplier = 1f;
            public MinMaxCurve startFrame = new MinMaxCurve(0f);
            public int cycleCount = 1;
            public Vector2 speedRange = new Vector2(0f, 1f);
            public UVChannelFlags uvChannelMask = UVChannelFlags.UV0 | UVChannelFlags.UV1 | UVChannelFlags.UV2 | UVChannelFlags.UV3;
        }

        internal sealed class InheritVelocityData
        {
            public bool enabled;
            public ParticleSystemInheritVelocityMode mode = ParticleSystemInheritVelocityMode.Initial;
            /// <summary>
            /// Unity's InheritVelocityModule holds a MinMaxCurve named curve, with curveMultiplier
            /// as its multiplier. This stub keeps only the float, so there is no curve to read or
            /// set.
            /// </summary>
            public float curveMultiplier;
        }

        /// <summary>
        /// This class and the data classes after it keep only the enabled flag. The other settings
        /// Unity gives these modules are not provided, such as collision planes and bounce, light
        /// ratio, trigger actions and the sub-emitter list.
        /// </summary>
        internal sealed class CollisionData
        {
            public bool enabled;
        }

        internal sealed class LightsData
        {
            public bool enabled;
        }

        internal sealed class TriggerData
        {
            public bool enabled;
        }

        internal sealed class ExternalForcesData
        {
            public bool enabled;
        }

        internal sealed class SubEmittersData
        {
            public bool enabled;
        }

        internal sealed class ColorBySpeedData
        {
            public bool enabled;
        }

        internal sealed class RotationBySpeedData
        {
            public bool enabled;
        }

        internal sealed class SizeBySpeedData
        {
            public bool enabled;
        }

        internal sealed class LimitVelocityOverLifetimeData
        {
            public bool enabled;
        }

        private readonly MainData m_Main = new MainData();
        private readonly EmissionData m_Emission = new EmissionData();
        private readonly ShapeData m_Shape = new ShapeData();
        private readonly VelocityOverLifetimeData m_VelocityOverLifetime = new VelocityOverLifetimeData();
        private readonly NoiseData m_Noise = new NoiseData();
        private readonly TrailData m_Trails = new TrailData();
        private readonly SizeOverLifetimeData m_SizeOverLifetime = new SizeOverLifetimeData();
        private readonly ColorOverLifetimeData m_ColorOverLifetime = new ColorOverLifetimeData();
        private readonly RotationOverLifetimeData m_RotationOverLifetime = new RotationOverLifetimeData();
        private readonly ForceOverLifetimeData m_ForceOverLifetime = new ForceOverLifetimeData();
        private readonly TextureSheetAnimationData m_TextureSheetAnimation = new TextureSheetAnimationData();
        private readonly InheritVelocityData m_InheritVelocity = new InheritVelocityData();
        private readonly CollisionData m_Collision = new CollisionData();
        private readonly LightsData m_Lights = new LightsData();
        private readonly TriggerData m_Trigger = new TriggerData();
        private readonly ExternalForcesData m_ExternalForces = new ExternalForcesData();
        private readonly SubEmittersData m_SubEmitters = new SubEmittersData();
        private readonly ColorBySpeedData m_ColorBySpeed = new ColorBySpeedData();
        private readonly RotationBySpeedData m_RotationBySpeed = new RotationBySpeedData();
        private readonly SizeBySpeedData m_SizeBySpeed = new SizeBySpeedData();
        private readonly LimitVelocityOverLifetimeData m_LimitVelocityOverLifetime = new LimitVelocityOverLifetimeData();

        public MainModule main => new MainModule(m_Main);
        public EmissionModule emission => new EmissionModule(m_Emission);
        public ShapeModule shape => new ShapeModule(m_Shape);
        public VelocityOverLifetimeModule velocityOverLifetime => new VelocityOverLifetimeModule(m_VelocityOverLifetime);
        public NoiseModule noise => new NoiseModule(m_Noise);
        public TrailModule trails => new TrailModule(m_Trails);
        public SizeOverLifetimeModule sizeOverLifetime => new SizeOverLifetimeModule(m_SizeOverLifetime);
        public ColorOverLifetimeModule colorOverLifetime => new ColorOverLifetimeModule(m_ColorOverLifetime);
        public RotationOverLifetimeModule rotationOverLifetime => new RotationOverLifetimeModule(m_RotationOverLifetime);
        public ForceOverLifetimeModule forceOverLifetime => new ForceOverLifetimeModule(m_ForceOverLifetime);
        public TextureSheetAnimationModule textureSheetAnimation => new TextureSheetAnimationModule(m_TextureSheetAnimation);
        public InheritVelocityModule inheritVelocity => new InheritVelocityModule(m_InheritVelocity);
        public CollisionModule collision => new CollisionModule(m_Collision);
        public LightsModule lights => new LightsModule(m_Lights);
        public TriggerModule trigger => new TriggerModule(m_Trigger);
        public ExternalForcesModule externalForces => new ExternalForcesModule(m_ExternalForces);
        public SubEmittersModule subEmitters => new SubEmittersModule(m_SubEmitters);
        public ColorBySpeedModule colorBySpeed => new ColorBySpeedModule(m_ColorBySpeed);
        public RotationBySpeedModule rotationBySpeed => new RotationBySpeedModule(m_RotationBySpeed);
        public SizeBySpeedModule sizeBySpeed => new SizeBySpeedModule(m_SizeBySpeed);
        public LimitVelocityOverLifetimeModule limitVelocityOverLifetime => new LimitVelocityOverLifetimeModule(m_LimitVelocityOverLifetime);

        /// <summary>
        /// Unity's MainModule also has float shortcuts such as startDelayMultiplier,
        /// startLifetimeMultiplier, startSpeedMultiplier, startSizeMultiplier and
        /// gravityModifierMultiplier. This stub has none of them, so those values must be set
        /// through the MinMaxCurve properties.
        /// </summary>
        public struct MainModule
        {
            private readonly MainData m_Data;

            internal MainModule(MainData data)
            {
                m_Data = data;
            }

            /// <summary>
            /// Unity logs an error and leaves the duration unchanged when it is set while the
            /// system is playing. This stub stores the value whatever isPlaying says.
            /// </summary>
            public float duration { get => m_Data.duration; set => m_Data.duration = value; }

            public bool loop { get => m_Data.loop; set => m_Data.loop = value; }

            public bool prewarm { get => m_Data.prewarm; set => m_Data.prewarm = value; }

            public MinMaxCurve startDelay { get => m_Data.startDelay; set => m_Data.startDelay = value; }

            public MinMaxCurve startLifetime { get => m_Data.startLifetime; set => m_Data.startLifetime = value; }

            public MinMaxCurve startSpeed { get => m_Data.startSpeed; set => m_Data.startSpeed = value; }

            public bool startSize3D { get => m_Data.startSize3D; set => m_Data.startSize3D = value; }

            public MinMaxCurve startSizeX { get => m_Data.startSizeX; set => m_Data.startSizeX = value; }

            public MinMaxCurve startSizeY { get => m_Data.startSizeY; set => m_Data.startSizeY = value; }

            public MinMaxCurve startSizeZ { get => m_Data.startSizeZ; set => m_Data.startSizeZ = value; }

            public MinMaxCurve startSize { get => m_Data.startSizeX; set => m_Data.startSizeX = value; }

            public bool startRotation3D { get => m_Data.startRotation3D; set => m_Data.startRotation3D = value; }

            public MinMaxCurve startRotationX { get => m_Data.startRotationX; set => m_Data.startRotationX = value; }

            public MinMaxCurve startRotationY { get => m_Data.startRotationY; set => m_Data.startRotationY = value; }

            public MinMaxCurve startRotationZ { get => m_Data.startRotationZ; set => m_Data.startRotationZ = value; }

            public float flipRotation { get => m_Data.flipRotation; set => m_Data.flipRotation = value; }

            public MinMaxGradient startColor { get => m_Data.startColor; set => m_Data.startColor = value; }

            public MinMaxCurve gravityModifier { get => m_Data.gravityModifier; set => m_Data.gravityModifier = value; }

            /// <summary>
            /// Unity pairs the Custom space with a customSimulationSpace transform property. That
            /// property does not exist here, so Custom names no transform.
            /// </summary>
            public ParticleSystemSimulationSpace simulationSpace { get => m_Data.simulationSpace; set => m_Data.simulationSpace = value; }

            public float simulationSpeed { get => m_Data.simulationSpeed; set => m_Data.simulationSpeed = value; }

            public bool useUnscaledTime { get => m_Data.useUnscaledTime; set => m_Data.useUnscaledTime = value; }

            public ParticleSystemScalingMode scalingMode { get => m_Data.scalingMode; set => m_Data.scalingMode = value; }

            public int maxParticles { get => m_Data.maxParticles; set => m_Data.maxParticles = value; }

            public ParticleSystemStopAction stopAction { get => m_Data.stopAction; set => m_Data.stopAction = value; }

            public ParticleSystemCullingMode cullingMode { get => m_Data.cullingMode; set => m_Data.cullingMode = value; }
        }

        public struct EmissionModule
        {
            private readonly EmissionData m_Data;

            internal EmissionModule(EmissionData data)
            {
                m_Data = data;
            }

            public bool enabled { get => m_Data.enabled; set => m_Data.enabled = value; }

            public MinMaxCurve rateOverTime { get => m_Data.rateOverTime; set => m_Data.rateOverTime = value; }

            public float rateOverTimeMultiplier { get => m_Data.rateOverTime.multiplier; set => m_Data.rateOverTime = m_Data.rateOverTime.WithMultiplier(value); }

            public MinMaxCurve rateOverDistance { get => m_Data.rateOverDistance; set => m_Data.rateOverDistance = value; }

            public float rateOverDistanceMultiplier { get => m_Data.rateOverDistance.multiplier; set => m_Data.rateOverDistance = m_Data.rateOverDistance.WithMultiplier(value); }

            /// <summary>
            /// This is only a stored number. Unity's burstCount resizes the module's list of
            /// bursts, and Unity's SetBurst, GetBurst, SetBursts and GetBursts have no counterpart
            /// in this stub.
            /// </summary>
            public int burstCount { get => m_Data.burstCount; set => m_Data.burstCount = value; }
        }

        /// <summary>
        /// Unity's ShapeModule can also take a mesh, mesh renderer, skinned mesh renderer, sprite
        /// or texture as the emission source. This stub has no such properties, so the Mesh and
        /// renderer shape types have no source to point at.
        /// </summary>
        public struct ShapeModule
        {
            private readonly ShapeData m_Data;

            internal ShapeModule(ShapeData data)
            {
                m_Data = data;
            }

            public bool enabled { get => m_Data.enabled; set => m_Data.enabled = value; }

            public ParticleSystemShapeType shapeType { get => m_Data.shapeType; set => m_Data.shapeType = value; }

            public float angle { get => m_Data.angle; set => m_Data.angle = value; }

            public float radius { get => m_Data.radius; set => m_Data.radius = value; }

            public float radiusThickness { get => m_Data.radiusThickness; set => m_Data.radiusThickness = value; }

            public float length { get => m_Data.length; set => m_Data.length = value; }

            public float arc { get => m_Data.arc; set => m_Data.arc = value; }

            public float arcSpread { get => m_Data.arcSpread; set => m_Data.arcSpread = value; }

            public MinMaxCurve arcSpeed { get => m_Data.arcSpeed; set => m_Data.arcSpeed = value; }

            public float arcSpeedMultiplier { get => m_Data.arcSpeed.multiplier; set => m_Data.arcSpeed = m_Data.arcSpeed.WithMultiplier(value); }

            public float radiusSpread { get => m_Data.radiusSpread; set => m_Data.radiusSpread = value; }

            public MinMaxCurve radiusSpeed { get => m_Data.radiusSpeed; set => m_Data.radiusSpeed = value; }

            public float radiusSpeedMultiplier { get => m_Data.radiusSpeed.multiplier; set => m_Data.radiusSpeed = m_Data.radiusSpeed.WithMultiplier(value); }

            public float donutRadius { get => m_Data.donutRadius; set => m_Data.donutRadius = value; }

            public float normalOffset { get => m_Data.normalOffset; set => m_Data.normalOffset = value; }

            public bool alignToDirection { get => m_Data.alignToDirection; set => m_Data.alignToDirection = value; }

            public float randomDirectionAmount { get => m_Data.randomDirectionAmount; set => m_Data.randomDirectionAmount = value; }

            public float randomPositionAmount { get => m_Data.randomPositionAmount; set => m_Data.randomPositionAmount = value; }

            public float sphericalDirectionAmount { get => m_Data.sphericalDirectionAmount; set => m_Data.sphericalDirectionAmount = value; }

            public MinMaxCurve meshSpawnSpeed { get => m_Data.meshSpawnSpeed; set => m_Data.meshSpawnSpeed = value; }

            public Vector3 position { get => m_Data.position; set => m_Data.position = value; }

            public Vector3 rotation { get => m_Data.rotation; set => m_Data.rotation = value; }

            public Vector3 scale { get => m_Data.scale; set => m_Data.scale = value; }

            public Vector3 boxThickness { get => m_Data.boxThickness; set => m_Data.boxThickness = value; }
        }

        /// <summary>
        /// Unity's module also has a space setting that chooses local or world axes for x, y and z.
        /// This stub has none.
        /// </summary>
        public struct VelocityOverLifetimeModule
        {
            private readonly VelocityOverLifetimeData m_Data;

            internal VelocityOverLifetimeModule(VelocityOverLifetimeData data)
            {
                m_Data = data;
            }

            public bool enabled { get => m_Data.enabled; set => m_Data.enabled = value; }

            public MinMaxCurve x { get => m_Data.x; set => m_Data.x = value; }

            public float xMultiplier { get => m_Data.x.multiplier; set => m_Data.x = m_Data.x.WithMultiplier(value); }

            public MinMaxCurve y { get => m_Data.y; set => m_Data.y = value; }

            public float yMultiplier { get => m_Data.y.multiplier; set => m_Data.y = m_Data.y.WithMultiplier(value); }

            public MinMaxCurve z { get => m_Data.z; set => m_Data.z = value; }

            public float zMultiplier { get => m_Data.z.multiplier; set => m_Data.z = m_Data.z.WithMultiplier(value); }

            public MinMaxCurve radial { get => m_Data.radial; set => m_Data.radial = value; }

            public float radialMultiplier { get => m_Data.radial.multiplier; set => m_Data.radial = m_Data.radial.WithMultiplier(value); }

            public MinMaxCurve orbitalX { get => m_Data.orbitalX; set => m_Data.orbitalX = value; }

            public float orbitalXMultiplier { get => m_Data.orbitalX.multiplier; set => m_Data.orbitalX = m_Data.orbitalX.WithMultiplier(value); }

            public MinMaxCurve orbitalY { get => m_Data.orbitalY; set => m_Data.orbitalY = value; }

            public float orbitalYMultiplier { get => m_Data.orbitalY.multiplier; set => m_Data.orbitalY = m_Data.orbitalY.WithMultiplier(value); }

            public MinMaxCurve orbitalZ { get => m_Data.orbitalZ; set => m_Data.orbitalZ = value; }

            public float orbitalZMultiplier { get => m_Data.orbitalZ.multiplier; set => m_Data.orbitalZ = m_Data.orbitalZ.WithMultiplier(value); }

            public MinMaxCurve orbitalOffsetX { get => m_Data.orbitalOffsetX; set => m_Data.orbitalOffsetX = value; }

            public float orbitalOffsetXMultiplier { get => m_Data.orbitalOffsetX.multiplier; set => m_Data.orbitalOffsetX = m_Data.orbitalOffsetX.WithMultiplier(value); }

            public MinMaxCurve orbitalOffsetY { get => m_Data.orbitalOffsetY; set => m_Data.orbitalOffsetY = value; }

            public float orbitalOffsetYMultiplier { get => m_Data.orbitalOffsetY.multiplier; set => m_Data.orbitalOffsetY = m_Data.orbitalOffsetY.WithMultiplier(value); }

            public MinMaxCurve orbitalOffsetZ { get => m_Data.orbitalOffsetZ; set => m_Data.orbitalOffsetZ = value; }

            public float orbitalOffsetZMultiplier { get => m_Data.orbitalOffsetZ.multiplier; set => m_Data.orbitalOffsetZ = m_Data.orbitalOffsetZ.WithMultiplier(value); }

            public MinMaxCurve speedModifier { get => m_Data.speedModifier; set => m_Data.speedModifier = value; }

            public float speedModifierMultiplier { get => m_Data.speedModifier.multiplier; set => m_Data.speedModifier = m_Data.speedModifier.WithMultiplier(value); }
        }

        public struct NoiseModule
        {
            private readonly NoiseData m_Data;

            internal NoiseModule(NoiseData data)
            {
                m_Data = data;
            }

            public bool enabled { get => m_Data.enabled; set => m_Data.enabled = value; }

            public bool separateAxes { get => m_Data.separateAxes; set => m_Data.separateAxes = value; }

            public MinMaxCurve strengthX { get => m_Data.strengthX; set => m_Data.strengthX = value; }

            public MinMaxCurve strengthY { get => m_Data.strengthY; set => m_Data.strengthY = value; }

            public MinMaxCurve strengthZ { get => m_Data.strengthZ; set => m_Data.strengthZ = value; }

            public MinMaxCurve strength { get => m_Data.strengthX; set => m_Data.strengthX = value; }

            public float strengthXMultiplier { get => m_Data.strengthX.multiplier; set => m_Data.strengthX = m_Data.strengthX.WithMultiplier(value); }

            public float strengthYMultiplier { get => m_Data.strengthY.multiplier; set => m_Data.strengthY = m_Data.strengthY.WithMultiplier(value); }

            public float strengthZMultiplier { get => m_Data.strengthZ.multiplier; set => m_Data.strengthZ = m_Data.strengthZ.WithMultiplier(value); }

            public float strengthMultiplier { get => m_Data.strengthX.multiplier; set => m_Data.strengthX = m_Data.strengthX.WithMultiplier(value); }

            public float frequency { get => m_Data.frequency; set => m_Data.frequency = value; }

            public bool damping { get => m_Data.damping; set => m_Data.damping = value; }

            public int octaveCount { get => m_Data.octaveCount; set => m_Data.octaveCount = value; }

            public float octaveMultiplier { get => m_Data.octaveMultiplier; set => m_Data.octaveMultiplier = value; }

            public float octaveScale { get => m_Data.octaveScale; set => m_Data.octaveScale = value; }

            public ParticleSystemNoiseQuality quality { get => m_Data.quality; set => m_Data.quality = value; }

            public MinMaxCurve scrollSpeed { get => m_Data.scrollSpeed; set => m_Data.scrollSpeed = value; }

            public float scrollSpeedMultiplier { get => m_Data.scrollSpeed.multiplier; set => m_Data.scrollSpeed = m_Data.scrollSpeed.WithMultiplier(value); }

            public bool remapEnabled { get => m_Data.remapEnabled; set => m_Data.remapEnabled = value; }

            public MinMaxCurve remapX { get => m_Data.remapX; set => m_Data.remapX = value; }

            public MinMaxCurve remapY { get => m_Data.remapY; set => m_Data.remapY = value; }

            public MinMaxCurve remapZ { get => m_Data.remapZ; set => m_Data.remapZ = value; }

            public MinMaxCurve remap { get => m_Data.remapX; set => m_Data.remapX = value; }

            public float remapXMultiplier { get => m_Data.remapX.multiplier; set => m_Data.remapX = m_Data.remapX.WithMultiplier(value); }

            public float remapYMultiplier { get => m_Data.remapY.multiplier; set => m_Data.remapY = m_Data.remapY.WithMultiplier(value); }

            public float remapZMultiplier { get => m_Data.remapZ.multiplier; set => m_Data.remapZ = m_Data.remapZ.WithMultiplier(value); }

            public float remapMultiplier { get => m_Data.remapX.multiplier; set => m_Data.remapX = m_Data.remapX.WithMultiplier(value); }

            public MinMaxCurve positionAmount { get => m_Data.positionAmount; set => m_Data.positionAmount = value; }

            public MinMaxCurve rotationAmount { get => m_Data.rotationAmount; set => m_Data.rotationAmount = value; }

            public MinMaxCurve sizeAmount { get => m_Data.sizeAmount; set => m_Data.sizeAmount = value; }
        }

        public struct TrailModule
        {
            private readonly TrailData m_Data;

            internal TrailModule(TrailData data)
            {
                m_Data = data;
            }

            public bool enabled { get => m_Data.enabled; set => m_Data.enabled = value; }

            public ParticleSystemTrailMode mode { get => m_Data.mode; set => m_Data.mode = value; }

            public float ratio { get => m_Data.ratio; set => m_Data.ratio = value; }

            public MinMaxCurve lifetime { get => m_Data.lifetime; set => m_Data.lifetime = value; }

            public float lifetimeMultiplier { get => m_Data.lifetime.multiplier; set => m_Data.lifetime = m_Data.lifetime.WithMultiplier(value); }

            public float minVertexDistance { get => m_Data.minVertexDistance; set => m_Data.minVertexDistance = value; }

            public ParticleSystemTrailTextureMode textureMode { get => m_Data.textureMode; set => m_Data.textureMode = value; }

            public bool worldSpace { get => m_Data.worldSpace; set => m_Data.worldSpace = value; }

            public bool dieWithParticles { get => m_Data.dieWithParticles; set => m_Data.dieWithParticles = value; }

            public bool sizeAffectsWidth { get => m_Data.sizeAffectsWidth; set => m_Data.sizeAffectsWidth = value; }

            public bool sizeAffectsLifetime { get => m_Data.sizeAffectsLifetime; set => m_Data.sizeAffectsLifetime = value; }

            public bool inheritParticleColor { get => m_Data.inheritParticleColor; set => m_Data.inheritParticleColor = value; }

            public MinMaxGradient colorOverLifetime { get => m_Data.colorOverLifetime; set => m_Data.colorOverLifetime = value; }

            public MinMaxCurve widthOverTrail { get => m_Data.widthOverTrail; set => m_Data.widthOverTrail = value; }

            public float widthOverTrailMultiplier { get => m_Data.widthOverTrail.multiplier; set => m_Data.widthOverTrail = m_Data.widthOverTrail.WithMultiplier(value); }

            public MinMaxGradient colorOverTrail { get => m_Data.colorOverTrail; set => m_Data.colorOverTrail = value; }

            public bool generateLightingData { get => m_Data.generateLightingData; set => m_Data.generateLightingData = value; }

            public int ribbonCount { get => m_Data.ribbonCount; set => m_Data.ribbonCount = value; }

            public float shadowBias { get => m_Data.shadowBias; set => m_Data.shadowBias = value; }

            public bool splitSubEmitterRibbons { get => m_Data.splitSubEmitterRibbons; set => m_Data.splitSubEmitterRibbons = value; }

            public bool attachRibbonsToTransform { get => m_Data.attachRibbonsToTransform; set => m_Data.attachRibbonsToTransform = value; }
        }

        public struct SizeOverLifetimeModule
        {
            private readonly SizeOverLifetimeData m_Data;

            internal SizeOverLifetimeModule(SizeOverLifetimeData data)
            {
                m_Data = data;
            }

            public bool enabled { get => m_Data.enabled; set => m_Data.enabled = value; }

            public bool separateAxes { get => m_Data.separateAxes; set => m_Data.separateAxes = value; }

            public MinMaxCurve x { get => m_Data.x; set => m_Data.x = value; }

            public MinMaxCurve y { get => m_Data.y; set => m_Data.y = value; }

            public MinMaxCurve z { get => m_Data.z; set => m_Data.z = value; }

            public MinMaxCurve size { get => m_Data.x; set => m_Data.x = value; }

            public float xMultiplier { get => m_Data.x.multiplier; set => m_Data.x = m_Data.x.WithMultiplier(value); }

            public float yMultiplier { get => m_Data.y.multiplier; set => m_Data.y = m_Data.y.WithMultiplier(value); }

            public float zMultiplier { get => m_Data.z.multiplier; set => m_Data.z = m_Data.z.WithMultiplier(value); }

            public float sizeMultiplier { get => m_Data.x.multiplier; set => m_Data.x = m_Data.x.WithMultiplier(value); }
        }

        public struct ColorOverLifetimeModule
        {
            private readonly ColorOverLifetimeData m_Data;

            internal ColorOverLifetimeModule(ColorOverLifetimeData data)
            {
                m_Data = data;
            }

            public bool enabled { get => m_Data.enabled; set => m_Data.enabled = value; }

            public MinMaxGradient color { get => m_Data.color; set => m_Data.color = value; }
        }

        public struct RotationOverLifetimeModule
        {
            private readonly RotationOverLifetimeData m_Data;

            internal RotationOverLifetimeModule(RotationOverLifetimeData data)
            {
                m_Data = data;
            }

            public bool enabled { get => m_Data.enabled; set => m_Data.enabled = value; }

            public bool separateAxes { get => m_Data.separateAxes; set => m_Data.separateAxes = value; }

            public MinMaxCurve x { get => m_Data.x; set => m_Data.x = value; }

            public MinMaxCurve y { get => m_Data.y; set => m_Data.y = value; }

            public MinMaxCurve z { get => m_Data.z; set => m_Data.z = value; }

            public float xMultiplier { get => m_Data.x.multiplier; set => m_Data.x = m_Data.x.WithMultiplier(value); }

            public float yMultiplier { get => m_Data.y.multiplier; set => m_Data.y = m_Data.y.WithMultiplier(value); }

            public float zMultiplier { get => m_Data.z.multiplier; set => m_Data.z = m_Data.z.WithMultiplier(value); }
        }

        public struct ForceOverLifetimeModule
        {
            private readonly ForceOverLifetimeData m_Data;

            internal ForceOverLifetimeModule(ForceOverLifetimeData data)
            {
                m_Data = data;
            }

            public bool enabled { get => m_Data.enabled; set => m_Data.enabled = value; }

            public MinMaxCurve x { get => m_Data.x; set => m_Data.x = value; }

            public MinMaxCurve y { get => m_Data.y; set => m_Data.y = value; }

            public MinMaxCurve z { get => m_Data.z; set => m_Data.z = value; }

            public float xMultiplier { get => m_Data.x.multiplier; set => m_Data.x = m_Data.x.WithMultiplier(value); }

            public float yMultiplier { get => m_Data.y.multiplier; set => m_Data.y = m_Data.y.WithMultiplier(value); }

            public float zMultiplier { get => m_Data.z.multiplier; set => m_Data.z = m_Data.z.WithMultiplier(value); }

            public ParticleSystemSimulationSpace space { get => m_Data.space; set => m_Data.space = value; }

            public bool randomized { get => m_Data.randomized; set => m_Data.randomized = value; }
        }

        public struct TextureSheetAnimationModule
        {
            private readonly TextureSheetAnimationData m_Data;

            internal TextureSheetAnimationModule(TextureSheetAnimationData data)
            {
                m_Data = data;
            }

            public bool enabled { get => m_Data.enabled; set => m_Data.enabled = value; }

            public ParticleSystemAnimationMode mode { get => m_Data.mode; set => m_Data.mode = value; }

            public ParticleSystemAnimationTimeMode timeMode { get => m_Data.timeMode; set => m_Data.timeMode = value; }

            public float fps { get => m_Data.fps; set => m_Data.fps = value; }

            public int numTilesX { get => m_Data.numTilesX; set => m_Data.numTilesX = value; }

            public int numTilesY { get => m_Data.numTilesY; set => m_Data.numTilesY = value; }

            public ParticleSystemAnimationType animation { get => m_Data.animation; set => m_Data.animation = value; }

            public int rowIndex { get => m_Data.rowIndex; set => m_Data.rowIndex = value; }

            /// <summary>
            /// Unity pairs this multiplier with a frameOverTime curve and offers sprite methods for
            /// Sprites mode. Here it is a plain stored float with no curve behind it.
            /// </summary>
            public float frameOverTimeMultiplier { get => m_Data.frameOverTimeMultiplier; set => m_Data.frameOverTimeMultiplier = value; }

            public MinMaxCurve startFrame { get => m_Data.startFrame; set => m_Data.startFrame = value; }

            public float startFrameMultiplier { get => m_Data.startFrame.multiplier; set => m_Data.startFrame = m_Data.startFrame.WithMultiplier(value); }

            public int cycleCount { get => m_Data.cycleCount; set => m_Data.cycleCount = value; }

            public Vector2 speedRange { get => m_Data.speedRange; set => m_Data.speedRange = value; }

            public UVChannelFlags uvChannelMask { get => m_Data.uvChannelMask; set => m_Data.uvChannelMask = value; }
        }

        public struct InheritVelocityModule
        {
            private readonly InheritVelocityData m_Data;

            internal InheritVelocityModule(InheritVelocityData data)
            {
                m_Data = data;
            }

            public bool enabled { get => m_Data.enabled; set => m_Data.enabled = value; }

            public ParticleSystemInheritVelocityMode mode { get => m_Data.mode; set => m_Data.mode = value; }

            public float curveMultiplier { get => m_Data.curveMultiplier; set => m_Data.curveMultiplier = value; }
        }

        public struct CollisionModule
        {
            private readonly CollisionData m_Data;

            internal CollisionModule(CollisionData data)
            {
                m_Data = data;
            }

            public bool enabled { get => m_Data.enabled; set => m_Data.enabled = value; }
        }

        public struct LightsModule
        {
            private readonly LightsData m_Data;

            internal LightsModule(LightsData data)
            {
                m_Data = data;
            }

            public bool enabled { get => m_Data.enabled; set => m_Data.enabled = value; }
        }

        public struct TriggerModule
        {
            private readonly TriggerData m_Data;

            internal TriggerModule(TriggerData data)
            {
                m_Data = data;
            }

            public bool enabled { get => m_Data.enabled; set => m_Data.enabled = value; }
        }

        public struct ExternalForcesModule
        {
            private readonly ExternalForcesData m_Data;

            internal ExternalForcesModule(ExternalForcesData data)
            {
                m_Data = data;
            }

            public bool enabled { get => m_Data.enabled; set => m_Data.enabled = value; }
        }

        public struct SubEmittersModule
        {
            private readonly SubEmittersData m_Data;

            internal SubEmittersModule(SubEmittersData data)
            {
                m_Data = data;
            }

            public bool enabled { get => m_Data.enabled; set => m_Data.enabled = value; }
        }

        public struct ColorBySpeedModule
        {
            private readonly ColorBySpeedData m_Data;

            internal ColorBySpeedModule(ColorBySpeedData data)
            {
                m_Data = data;
            }

            public bool enabled { get => m_Data.enabled; set => m_Data.enabled = value; }
        }

        public struct RotationBySpeedModule
        {
            private readonly RotationBySpeedData m_Data;

            internal RotationBySpeedModule(RotationBySpeedData data)
            {
                m_Data = data;
            }

            public bool enabled { get => m_Data.enabled; set => m_Data.enabled = value; }
        }

        public struct SizeBySpeedModule
        {
            private readonly SizeBySpeedData m_Data;

            internal SizeBySpeedModule(SizeBySpeedData data)
            {
                m_Data = data;
            }

            public bool enabled { get => m_Data.enabled; set => m_Data.enabled = value; }
        }

        public struct LimitVelocityOverLifetimeModule
        {
            private readonly LimitVelocityOverLifetimeData m_Data;

            internal LimitVelocityOverLifetimeModule(LimitVelocityOverLifetimeData data)
            {
                m_Data = data;
            }

            public bool enabled { get => m_Data.enabled; set => m_Data.enabled = value; }
        }
    }
}
