// Stand-in for Spine runtime types that src names only in signatures (Skin, Event, ExposedList, AtlasPage, attachments).
namespace Spine
{
    public class Skin
    {
    }

    public class Event
    {
    }

    public class ExposedList<T>
    {
    }

    public class AtlasPage
    {
    }

    public class RegionAttachment
    {
    }

    public class MeshAttachment
    {
    }

    public class BoundingBoxAttachment
    {
    }

    public class PathAttachment
    {
    }

    public class PointAttachment
    {
    }

    public class ClippingAttachment
    {
    }
}
