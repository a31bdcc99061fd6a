// Stand-in for the UnityEngine ParticleSystem* enums, with Unity's member names (the game reads and writes them by name).
namespace UnityEngine
{
    public enum ParticleSystemRenderMode
    {
        Billboard = 0, Stretch = 1, HorizontalBillboard = 2, VerticalBillboard = 3, Mesh = 4, None = 5
    }

    public enum ParticleSystemCullingMode
    {
        Automatic, PauseAndCatchup, Pause, AlwaysSimulate
    }

    public enum ParticleSystemScalingMode
    {
        Hierarchy, Local, Shape
    }

    public enum ParticleSystemSimulationSpace
    {
        Local, World, Custom
    }

    public enum ParticleSystemStopAction
    {
        None, Disable, Destroy, Callback
    }

    public enum ParticleSystemStopBehavior
    {
        StopEmittingAndClear, StopEmitting
    }

    public enum ParticleSystemNoiseQuality
    {
        Low, Medium, High
    }

    public enum ParticleSystemTrailMode
    {
        PerParticle, Ribbon
    }

    public enum ParticleSystemTrailTextureMode
    {
        Stretch, Tile, DistributePerSegment, RepeatPerSegment
    }

    public enum ParticleSystemAnimationMode
    {
        Grid, Sprites
    }

    public enum ParticleSystemAnimationType
    {
        WholeSheet, SingleRow
    }

    public enum ParticleSystemAnimationTimeMode
    {
        Lifetime, Speed, FPS
    }

    /// <summary>
    /// Unity also defines obsolete shell and edge shapes at the skipped numbers. They are absent
    /// here, so code naming them does not compile against this stub.
    /// </summary>
    public enum ParticleSystemShapeType
    {
        Sphere = 0, Hemisphere = 2, Cone = 4, Box = 5, Mesh = 6, ConeVolume = 8, Circle = 10, SingleSidedEdge = 12,
        MeshRenderer = 13, SkinnedMeshRenderer = 14, BoxShell = 15, BoxEdge = 16, Donut = 17, Rectangle = 18, Sprite = 19,
        SpriteRenderer = 20
    }

    public enum ParticleSystemCurveMode
    {
        Constant, Curve, TwoCurves, TwoConstants
    }

    public enum ParticleSystemGradientMode
    {
        Color, Gradient, TwoColors, TwoGradients, RandomColor
    }

    public enum ParticleSystemInheritVelocityMode
    {
        Initial, Current
    }
}
