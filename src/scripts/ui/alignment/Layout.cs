/*
 * Turns one Anchor placement between two BaseObjects into an object that can be run again and
 * saved. execute looks up both objects' AlignmentHolders and calls the matching Anchor method with
 * the stored offsets and basis. Each subclass writes its own "anchor" code before the base writes
 * "basis". create reads those keys back: _create picks the subclass from "anchor", then
 * unSerialize sets the basis. Offsets are neither written nor read, so a loaded layout has zero
 * offsets. LayoutDelegate instead runs an arbitrary callback and cannot be serialized.
 */
using ni.game.based;
using ni.serialization;
using Game;
using Callbacks;
using UnityEngine;

namespace ni.ui.alignment
{
    public abstract class Layout : ISerializable
    {
        /// <summary>
        /// The alignment holders are fetched from these objects on each execute, not stored.
        /// </summary>
        protected readonly BaseObject myWhat;
        protected readonly BaseObject myRelative;

        /// <summary>
        /// The checking constructor turns a null basis into TOP_LEFT; the parameterless one, used
        /// by LayoutDelegate, leaves this and both objects null, and LayoutDelegate never reads
        /// them.
        /// </summary>
        protected Anchor myBasis;

        protected Layout()
        {
        }

        /// <summary>
        /// Both objects are required because execute calls getAlignmentHolder on each.
        /// </summary>
        protected Layout(BaseObject what, BaseObject relative, Anchor basis, float offsetX = 0f, float offsetY = 0f)
        {
            if (what == null)
                throw new ValidationException("what must not be null");

            if (relative == null)
                throw new ValidationException("relative must not be null");

            myWhat = what;
            myRelative = relative;
            myBasis = basis;

            if (myBasis == null)
            {
                myBasis = Anchor.TOP_LEFT;
            }

            OffsetX = offsetX;
            OffsetY = offsetY;
        }

        public float OffsetX { get; set; }

        public float OffsetY { get; set; }

        /// <summary>
        /// Does nothing here; subclasses call it first and then do their own placement.
        /// </summary>
        public virtual void execute() { }

        /// <summary>
        /// The order matters: _create always passes a null basis, which becomes TOP_LEFT until
        /// unSerialize replaces it from the "basis" key.
        /// </summary>
        public static Layout create(BaseObject what, BaseObject relative, JsonSerializer serializer)
        {
            Layout layout = _create(what, relative, serializer);
            layout.unSerialize(serializer);
            return layout;
        }

        private static Layout _create(BaseObject what, BaseObject relative, JsonSerializer serializer)
        {
            // A missing or unknown code, including "lt", falls through to LeftTopLayout below.
            switch (serializer.getString("anchor", ""))
            {
                case "cc":
                    return new CenterCenterLayout(what, relative, null, 0f, 0f);

                case "lb":
                    return new LeftBottomLayout(what, relative, null, 0f, 0f);

                case "lc":
                    return new LeftCenterLayout(what, relative, null, 0f, 0f);

                case "rt":
                    return new RightTopLayout(what, relative, null, 0f, 0f);

                case "rb":
                    return new RightBottomLayout(what, relative, null, 0f, 0f);

                case "rc":
                    return new RightCenterLayout(what, relative, null, 0f, 0f);

                case "ct":
                    return new CenterTopLayout(what, relative, null, 0f, 0f);

                case "cb":
                    return new CenterBottomLayout(what, relative, null, 0f, 0f);

                case "sameSizeAs":
                    return new SameSizeAs(what, relative, null, 0f, 0f);
            }

            return new LeftTopLayout(what, relative, null, 0f, 0f);
        }

        /// <summary>
        /// Subclasses add their "anchor" code first and then call this.
        /// </summary>
        public virtual void serialize(JsonSerializer serializer)
        {
            serializer.add("basis", myBasis.ToString());
        }

        public virtual void unSerialize(JsonSerializer serializer)
        {
            // The codes match the names of Anchor's static fields; a missing or unknown value,
            // including "TOP_LEFT", takes the default branch.
            switch (serializer.getString("basis", ""))
            {
                case "TOP":
                    myBasis = Anchor.TOP;
                    break;

                case "LEFT":
                    myBasis = Anchor.LEFT;
                    break;

                case "RIGHT":
                    myBasis = Anchor.RIGHT;
                    break;

                case "BOTTOM":
                    myBasis = Anchor.BOTTOM;
                    break;

                case "TOP_RIGHT":
                    myBasis = Anchor.TOP_RIGHT;
                    break;

                case "BOTTOM_LEFT":
                    myBasis = Anchor.BOTTOM_LEFT;
                    break;

                case "BOTTOM_RIGHT":
                    myBasis = Anchor.BOTTOM_RIGHT;
                    break;

                case "CENTER":
                    myBasis = Anchor.CENTER;
                    break;

                default:
                    myBasis = Anchor.TOP_LEFT;
                    break;
            }
        }
    }


    /// <summary>
    /// The one layout _create falls back to, so it also serves for unrecognised anchor codes.
    /// </summary>
    public class LeftTopLayout : Layout
    {
        public LeftTopLayout(BaseObject what, BaseObject relative, Anchor basis = null, float offsetX = 0f, float offsetY = 0f)
            : base(what, relative, basis, offsetX, offsetY)
        {
        }

        public override void execute()
        {
            base.execute();
            // Left edge and top edge of the relative object, corrected by the basis point of the
            // moved object.
            Anchor.PlaceLeftTop(myWhat.getAlignmentHolder(), myRelative.getAlignmentHolder(), OffsetX, OffsetY, myBasis);
        }

        public override void serialize(JsonSerializer serializer)
        {
            // "lt" has no case in _create but still loads as this class through its default
            // branch.
            serializer.add("anchor", "lt");
            base.serialize(serializer);
        }
    }

    public class LeftBottomLayout : Layout
    {
        public LeftBottomLayout(BaseObject what, BaseObject relative, Anchor basis, float offsetX = 0f, float offsetY = 0f)
            : base(what, relative, basis, offsetX, offsetY)
        {
        }

        public override void execute()
        {
            base.execute();
            // Left edge and bottom edge of the relative object.
            Anchor.PlaceLeftBottom(myWhat.getAlignmentHolder(), myRelative.getAlignmentHolder(), OffsetX, OffsetY, myBasis);
        }

        public override void serialize(JsonSerializer serializer)
        {
            serializer.add("anchor", "lb");
            base.serialize(serializer);
        }
    }

    public class LeftCenterLayout : Layout
    {
        public LeftCenterLayout(BaseObject what, BaseObject relative, Anchor basis, float offsetX = 0f, float offsetY = 0f)
            : base(what, relative, basis, offsetX, offsetY)
        {
        }

        public override void execute()
        {
            base.execute();
            // Left edge and vertical centre of the relative object.
            Anchor.PlaceLeftCenter(myWhat.getAlignmentHolder(), myRelative.getAlignmentHolder(), OffsetX, OffsetY, myBasis);
        }

        public override void serialize(JsonSerializer serializer)
        {
            serializer.add("anchor", "lc");
            base.serialize(serializer);
        }
    }

    public class RightTopLayout : Layout
    {
        public RightTopLayout(BaseObject what, BaseObject relative, Anchor basis, float offsetX = 0f, float offsetY = 0f)
            : base(what, relative, basis, offsetX, offsetY)
        {
        }

        public override void execute()
        {
            base.execute();
            // Right edge and top edge of the relative object.
            Anchor.PlaceRightTop(myWhat.getAlignmentHolder(), myRelative.getAlignmentHolder(), OffsetX, OffsetY, myBasis);
        }

        public override void serialize(JsonSerializer serializer)
        {
            serializer.add("anchor", "rt");
            base.serialize(serializer);
        }
    }

    public class RightBottomLayout : Layout
    {
        public RightBottomLayout(BaseObject what, BaseObject relative, Anchor basis = null, float offsetX = 0f, float offsetY = 0f)
            : base(what, relative, basis, offsetX, offsetY)
        {
        }

        public override void execute()
        {
            base.execute();
            // Right edge and bottom edge of the relative object.
            Anchor.PlaceRightBottom(myWhat.getAlignmentHolder(), myRelative.getAlignmentHolder(), OffsetX, OffsetY, myBasis);
        }

        public override void serialize(JsonSerializer serializer)
        {
            serializer.add("anchor", "rb");
            base.serialize(serializer);
        }
    }

    public class RightCenterLayout : Layout
    {
        public RightCenterLayout(BaseObject what, BaseObject relative, Anchor basis, float offsetX = 0f, float offsetY = 0f)
            : base(what, relative, basis, offsetX, offsetY)
        {
        }

        public override void execute()
        {
            base.execute();
            // Right edge and vertical centre of the relative object.
            Anchor.PlaceRightCenter(myWhat.getAlignmentHolder(), myRelative.getAlignmentHolder(), OffsetX, OffsetY, myBasis);
        }

        public override void serialize(JsonSerializer serializer)
        {
            serializer.add("anchor", "rc");
            base.serialize(serializer);
        }
    }

    public class CenterTopLayout : Layout
    {
        public CenterTopLayout(BaseObject what, BaseObject relative, Anchor basis = null, float offsetX = 0f, float offsetY = 0f)
            : base(what, relative, basis, offsetX, offsetY)
        {
        }

        public override void execute()
        {
            base.execute();
            // Horizontal centre and top edge of the relative object.
            Anchor.PlaceCenterTop(myWhat.getAlignmentHolder(), myRelative.getAlignmentHolder(), OffsetX, OffsetY, myBasis);
        }

        public override void serialize(JsonSerializer serializer)
        {
            serializer.add("anchor", "ct");
            base.serialize(serializer);
        }
    }

    public class CenterBottomLayout : Layout
    {
        public CenterBottomLayout(BaseObject what, BaseObject relative, Anchor basis = null, float offsetX = 0f, float offsetY = 0f)
            : base(what, relative, basis, offsetX, offsetY)
        {
        }

        public override void execute()
        {
            base.execute();
            // Horizontal centre and bottom edge of the relative object.
            Anchor.PlaceCenterBottom(myWhat.getAlignmentHolder(), myRelative.getAlignmentHolder(), OffsetX, OffsetY, myBasis);
        }

        public override void serialize(JsonSerializer serializer)
        {
            serializer.add("anchor", "cb");
            base.serialize(serializer);
        }
    }

    public class CenterCenterLayout : Layout
    {
        public CenterCenterLayout(BaseObject what, BaseObject relative, Anchor basis, float offsetX = 0f, float offsetY = 0f)
            : base(what, relative, basis, offsetX, offsetY)
        {
        }

        public override void execute()
        {
            base.execute();
            // Centres on both axes; with basis CENTER the two centres coincide, shifted by the
            // offsets.
            Anchor.PlaceCenterCenter(myWhat.getAlignmentHolder(), myRelative.getAlignmentHolder(), OffsetX, OffsetY, myBasis);
        }

        public override void serialize(JsonSerializer serializer)
        {
            serializer.add("anchor", "cc");
            base.serialize(serializer);
        }
    }


    /// <summary>
    /// Copies width and height only; the basis and offsets are kept but never used by execute.
    /// </summary>
    public class SameSizeAs : Layout
    {
        public SameSizeAs(BaseObject what, BaseObject relative, Anchor basis = null, float offsetX = 0f, float offsetY = 0f)
            : base(what, relative, basis, offsetX, offsetY)
        {
        }

        public override void execute()
        {
            base.execute();
            Anchor.sameSizeAs(myWhat.getAlignmentHolder(), myRelative.getAlignmentHolder());
        }

        public override void serialize(JsonSerializer serializer)
        {
            serializer.add("anchor", "sameSizeAs");
            base.serialize(serializer);
        }
    }

    /// <summary>
    /// Runs a caller-supplied callback as its layout step instead of an Anchor placement.
    /// </summary>
    public class LayoutDelegate : Layout
    {
        private readonly Callback myLayoutDelegate;

        public LayoutDelegate(Callback layoutDelegate)
        {
            if (layoutDelegate == null)
                throw new ValidationException("layoutDelegate must not be null");

            myLayoutDelegate = layoutDelegate;
        }

        public override void execute()
        {
            base.execute();

            // Runs on every execute with no objects passed to it, so the callback must capture
            // whatever it lays out.
            myLayoutDelegate();
        }

        public override void serialize(JsonSerializer serializer)
        {
            // Always throws, so a LayoutDelegate can never be saved or rebuilt by create.
            throw new StateException("Cannot be serialized");
        }
    }
}
