/*
 * Declares the skeletal-animation runtime's small contracts and enums. These cover the attachment
 * factory, texture loading, timelines, constraints, blend and mix modes, atlas texture settings
 * and path-constraint modes.
 */
namespace Spine {
    public interface AttachmentLoader {
        RegionAttachment NewRegionAttachment(Skin skin, string name, string path);
        MeshAttachment NewMeshAttachment(Skin skin, string name, string path);
        BoundingBoxAttachment NewBoundingBoxAttachment(Skin skin, string name);
        PathAttachment NewPathAttachment(Skin skin, string name);
        PointAttachment NewPointAttachment(Skin skin, string name);
        ClippingAttachment NewClippingAttachment(Skin skin, string name);
    }

    public enum AttachmentType {
        Region,
        Boundingbox,
        Mesh,
        Linkedmesh,
        Path,
        Point,
        Clipping
    }

    public enum BlendMode {
        Normal,
        Additive,
        Multiply,
        Screen
    }

    public enum Format {
        Alpha,
        Intensity,
        LuminanceAlpha,
        RGB565,
        RGBA4444,
        RGB888,
        RGBA8888
    }

    /// <summary>
    /// A timeline that targets a bone exposes that bone's index.
    /// </summary>
    public interface IBoneTimeline {
        int BoneIndex { get; }
    }

    /// <summary>
    /// A constraint is an IUpdatable that also exposes an Order.
    /// </summary>
    public interface IConstraint : IUpdatable {
        int Order { get; }
    }

    public interface IHasRendererObject {
        object RendererObject { get; set; }
    }

    public interface ISlotTimeline {
        int SlotIndex { get; }
    }

    public interface IUpdatable {
        void Update();
    }

    public enum MixBlend {
        Setup,
        First,
        Replace,
        Add
    }

    public enum MixDirection {
        In,
        Out
    }

    public enum PositionMode {
        Fixed,
        Percent
    }

    public enum RotateMode {
        Tangent,
        Chain,
        ChainScale
    }

    public enum SpacingMode {
        Length,
        Fixed,
        Percent
    }

    public enum TextureFilter {
        Nearest,
        Linear,
        MipMap,
        MipMapNearestNearest,
        MipMapLinearNearest,
        MipMapNearestLinear,
        MipMapLinearLinear
    }

    /// <summary>
    /// Load receives the atlas page and a path, and Unload takes the texture as a plain object.
    /// </summary>
    public interface TextureLoader {
        void Load(AtlasPage page, string path);
        void Unload(object texture);
    }

    public enum TextureWrap {
        MirroredRepeat,
        ClampToEdge,
        Repeat
    }

    public interface Timeline {
        void Apply(Skeleton skeleton, float lastTime, float time, ExposedList<Event> events, float alpha, MixBlend blend, MixDirection direction);
        int PropertyId { get; }
    }

    /// <summary>
    /// Rotate is set to 0 and the rest follow in order, so TwoColor is 14.
    /// </summary>
    internal enum TimelineType {
        Rotate = 0,
        Translate,
        Scale,
        Shear,
        Attachment,
        Color,
        Deform,
        Event,
        DrawOrder,
        IkConstraint,
        TransformConstraint,
        PathConstraintPosition,
        PathConstraintSpacing,
        PathConstraintMix,
        TwoColor
    }

    /// <summary>
    /// As flags, NoRotationOrReflection is 1, NoScale is 2 and NoScaleOrReflection is 6 (2 | 4).
    /// OnlyTranslation is 7, which contains every other non-zero member, so HasFlag(NoScale) is
    /// true for it. No member names bit 4 alone.
    /// </summary>
    [System.Flags]
    public enum TransformMode {
        Normal = 0,
        OnlyTranslation = 7,
        NoRotationOrReflection = 1,
        NoScale = 2,
        NoScaleOrReflection = 6
    }
}
