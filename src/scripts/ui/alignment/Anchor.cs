/*
 * Places and sizes one AlignmentHolder relative to another by writing its x, y, width or height
 * calc variables from the other holder's current values. Each public Place method combines one
 * horizontal step (left edge, right edge or centre of the relative holder) with one vertical step
 * (top, bottom or centre). The Anchor passed as basis chooses which point of the moved holder
 * lands on that spot by adding a width- or height-based correction. In these coordinates x grows
 * to the right and y grows upward with a holder's y at its top edge, since its bottom is y minus
 * height. Each placement is a one-off value computed at call time, and every helper rejects a
 * holder placed relative to itself.
 */
using ni.utils.calc;
using ni.utils.str;
using Game;

namespace ni.ui.alignment
{
    public sealed class Anchor
    {
        /// <summary>
        /// Each instance names the point of the moved holder that is put on the target point; a
        /// null corrector means no offset on that axis, so TOP_LEFT puts the holder's own x and y
        /// there unchanged.
        /// </summary>
        public static readonly Anchor TOP = new Anchor(correctByHalfWidth, null);
        public static readonly Anchor TOP_RIGHT = new Anchor(correctByWidth, null);
        public static readonly Anchor RIGHT = new Anchor(correctByWidth, correctByHalfHeight);
        public static readonly Anchor BOTTOM_RIGHT = new Anchor(correctByWidth, correctByHeight);
        public static readonly Anchor BOTTOM = new Anchor(correctByHalfWidth, correctByHeight);
        public static readonly Anchor BOTTOM_LEFT = new Anchor(null, correctByHeight);
        public static readonly Anchor LEFT = new Anchor(null, correctByHalfHeight);
        public static readonly Anchor TOP_LEFT = new Anchor(null, null);
        public static readonly Anchor CENTER = new Anchor(correctByHalfWidth, correctByHalfHeight);

        /// <summary>
        /// Computes an offset from the holder being moved, not from the relative one.
        /// </summary>
        private delegate float CorrectorDelegate(AlignmentHolder alignmentHolder);

        private readonly CorrectorDelegate xCorrector;
        private readonly CorrectorDelegate yCorrector;

        private Anchor(CorrectorDelegate xCorrector, CorrectorDelegate yCorrector)
        {
            this.xCorrector = xCorrector;
            this.yCorrector = yCorrector;
        }

        /// <summary>
        /// Zero when the basis has no horizontal corrector, as for LEFT, BOTTOM_LEFT and TOP_LEFT.
        /// </summary>
        private float getOffsetX(AlignmentHolder alignmentHolder)
        {
            return xCorrector == null ? (0) : xCorrector(alignmentHolder);
        }

        private float getOffsetY(AlignmentHolder alignmentHolder)
        {
            return yCorrector == null ? (0) : yCorrector(alignmentHolder);
        }

        /// <summary>
        /// Moving x left by the full width makes the holder's right edge land on the target point.
        /// </summary>
        private static float correctByWidth(AlignmentHolder alignmentHolder)
        {
            return -(alignmentHolder.getWidthCalcVar().asFloat());
        }

        /// <summary>
        /// Half the width to the left puts the holder's horizontal centre on the target point.
        /// </summary>
        private static float correctByHalfWidth(AlignmentHolder alignmentHolder)
        {
            return -(alignmentHolder.getWidthCalcVar().asFloat()) / 2f;
        }

        /// <summary>
        /// Positive because the bottom is y - height: raising y by the height puts the bottom edge
        /// on the target point.
        /// </summary>
        private static float correctByHeight(AlignmentHolder alignmentHolder)
        {
            return (alignmentHolder.getHeightCalcVar().asFloat());
        }


        /// <summary>
        /// Half the height upward puts the holder's vertical centre on the target point.
        /// </summary>
        private static float correctByHalfHeight(AlignmentHolder alignmentHolder)
        {
            return (alignmentHolder.getHeightCalcVar().asFloat()) / 2f;
        }

        /// <summary>
        /// Builds a rule for targetVar and registers it on both holders through addAlignmentRule.
        /// </summary>
        private static CalcRule _createRule(AlignmentHolder what, AlignmentHolder relative, Str name, CalcVarFloat targetVar)
        {
            if (what == relative)
                throw new ValidationException("what == relative");

            CalcRule rule = new CalcRule(name, targetVar);
            what.addAlignmentRule(relative, rule);
            return rule;
        }

        /// <summary>
        /// E.g. relative x 100, width 40, offsetX 5, basis CENTER and a moved width of 10 gives 100
        /// + 20 + 5 - 5 = 120, so the moved centre sits at 125, the relative centre plus the
        /// offset.
        /// </summary>
        private static float _cX(AlignmentHolder what, AlignmentHolder relative, float offsetX, Anchor basis)
        {
            if (what == relative)
                throw new ValidationException("what == relative");

            float halfRelativeWidth = relative.getWidthCalcVar().asFloat() / 2f;
            return relative.getAbsoluteX().asFloat() + halfRelativeWidth + offsetX + basis.getOffsetX(what);
        }

        private static float _cY(AlignmentHolder what, AlignmentHolder relative, float offsetY, Anchor basis)
        {
            if (what == relative)
                throw new ValidationException("what == relative");

            // Negative because the vertical centre lies below the top edge.
            float halfRelativeHeight = -relative.getHeightCalcVar().asFloat() / 2f;
            return relative.getAbsoluteY().asFloat() + halfRelativeHeight + offsetY + basis.getOffsetY(what);
        }

        private static float _left(AlignmentHolder what, AlignmentHolder relative, float offsetX, Anchor basis)
        {
            if (what == relative)
                throw new ValidationException("what == relative");

            return relative.getAbsoluteX().asFloat() + offsetX + basis.getOffsetX(what);
        }

        private static float _right(AlignmentHolder what, AlignmentHolder relative, float offsetX, Anchor basis)
        {
            if (what == relative)
                throw new ValidationException("what == relative");

            // The relative's right edge is x + width.
            return relative.getAbsoluteX().asFloat() + relative.getWidthCalcVar().asFloat() + offsetX + basis.getOffsetX(what);
        }

        private static float _top(AlignmentHolder what, AlignmentHolder relative, float offsetY, Anchor basis)
        {
            if (what == relative)
                throw new ValidationException("what == relative");

            return relative.getAbsoluteY().asFloat() + offsetY + basis.getOffsetY(what);
        }

        private static float _bottom(AlignmentHolder what, AlignmentHolder relative, float offsetY, Anchor basis)
        {
            if (what == relative)
                throw new ValidationException("what == relative");

            // The relative's bottom edge is y - height.
            return relative.getAbsoluteY().asFloat() - relative.getHeightCalcVar().asFloat() + offsetY + basis.getOffsetY(what);
        }

        /// <summary>
        /// The setters below write the computed value once; later changes to the relative holder
        /// are not followed.
        /// </summary>
        private static void cX(AlignmentHolder what, AlignmentHolder relative, float offsetX, Anchor basis)
        {
            if (what == relative)
                throw new ValidationException("what == relative");

            what.getAbsoluteX().setValue(_cX(what, relative, offsetX, basis));
        }

        private static void cY(AlignmentHolder what, AlignmentHolder relative, float offsetY, Anchor basis)
        {
            if (what == relative)
                throw new ValidationException("what == relative");

            what.getAbsoluteY().setValue(_cY(what, relative, offsetY, basis));
        }

        private static void left(AlignmentHolder what, AlignmentHolder relative, float offsetX, Anchor basis)
        {
            if (what == relative)
                throw new ValidationException("what == relative");

            what.getAbsoluteX().setValue(_left(what, relative, offsetX, basis));
        }

        private static void right(AlignmentHolder what, AlignmentHolder relative, float offsetX, Anchor basis)
        {
            if (what == relative)
                throw new ValidationException("what == relative");

            what.getAbsoluteX().setValue(_right(what, relative, offsetX, basis));
        }

        private static void top(AlignmentHolder what, AlignmentHolder relative, float offsetY, Anchor basis)
        {
            if (what == relative)
                throw new ValidationException("what == relative");

            what.getAbsoluteY().setValue(_top(what, relative, offsetY, basis));
        }

        private static void bottom(AlignmentHolder what, AlignmentHolder relative, float offsetY, Anchor basis)
        {
            if (what == relative)
                throw new ValidationException("what == relative");

            what.getAbsoluteY().setValue(_bottom(what, relative, offsetY, basis));
        }

        /// <summary>
        /// The two axes are independent, so x and y can be set in either order.
        /// </summary>
        public static void PlaceCenterCenter(AlignmentHolder what, AlignmentHolder relative, float offsetX, float offsetY, Anchor basis)
        {
            cX(what, relative, offsetX, basis);
            cY(what, relative, offsetY, basis);
        }

        /// <summary>
        /// Copies width, then height.
        /// </summary>
        public static void sameSizeAs(AlignmentHolder what, AlignmentHolder relative)
        {
            sameWidthAs(what, relative);
            sameHeightAs(what, relative);
        }

        public static void sameWidthAs(AlignmentHolder what, AlignmentHolder relative)
        {
            if (what == relative)
                throw new ValidationException("what == relative");


            what.getWidthCalcVar().setValue(relative.getWidthCalcVar().asFloat());
        }

        public static void sameHeightAs(AlignmentHolder what, AlignmentHolder relative)
        {
            if (what == relative)
                throw new ValidationException("what == relative");


            what.getHeightCalcVar().setValue(relative.getHeightCalcVar().asFloat());
        }

        /// <summary>
        /// Copies the corner x and y directly, with no basis correction or offset.
        /// </summary>
        public static void samePosAs(AlignmentHolder what, AlignmentHolder relative)
        {
            if (what == relative)
                throw new ValidationException("what == relative");


            what.getAbsoluteX().setValue(relative.getAbsoluteX().asFloat());
            what.getAbsoluteY().setValue(relative.getAbsoluteY().asFloat());
        }

        /// <summary>
        /// E.g. a relative at (0, 0) and a moved holder 20 wide and 10 high with basis BOTTOM_RIGHT
        /// and zero offsets gives x = -20 and y = 10, putting the moved holder's bottom-right
        /// corner on the relative's top-left corner.
        /// </summary>
        public static void PlaceLeftTop(AlignmentHolder what, AlignmentHolder relative, float offsetX, float offsetY, Anchor basis)
        {
            left(what, relative, offsetX, basis);
            top(what, relative, offsetY, basis);
        }

        /// <summary>
        /// Horizontal target is the relative's right edge, vertical target its top edge.
        /// </summary>
        public static void PlaceRightTop(AlignmentHolder what, AlignmentHolder relative, float offsetX, float offsetY, Anchor basis)
        {
            right(what, relative, offsetX, basis);
            top(what, relative, offsetY, basis);
        }

        /// <summary>
        /// Horizontal target is the relative's left edge, vertical target its bottom edge.
        /// </summary>
        public static void PlaceLeftBottom(AlignmentHolder what, AlignmentHolder relative, float offsetX, float offsetY, Anchor basis)
        {
            left(what, relative, offsetX, basis);
            bottom(what, relative, offsetY, basis);
        }

        /// <summary>
        /// Horizontal target is the relative's right edge, vertical target its bottom edge.
        /// </summary>
        public static void PlaceRightBottom(AlignmentHolder what, AlignmentHolder relative, float offsetX, float offsetY, Anchor basis)
        {
            right(what, relative, offsetX, basis);
            bottom(what, relative, offsetY, basis);
        }

        /// <summary>
        /// Horizontal target is the relative's horizontal centre, vertical target its top edge.
        /// </summary>
        public static void PlaceCenterTop(AlignmentHolder what, AlignmentHolder relative, float offsetX, float offsetY, Anchor basis)
        {
            cX(what, relative, offsetX, basis);
            top(what, relative, offsetY, basis);
        }

        /// <summary>
        /// Horizontal target is the relative's horizontal centre, vertical target its bottom edge.
        /// </summary>
        public static void PlaceCenterBottom(AlignmentHolder what, AlignmentHolder relative, float offsetX, float offsetY, Anchor basis)
        {
            cX(what, relative, offsetX, basis);
            bottom(what, relative, offsetY, basis);
        }


        /// <summary>
        /// Horizontal target is the relative's left edge, vertical target its vertical centre.
        /// </summary>
        public static void PlaceLeftCenter(AlignmentHolder what, AlignmentHolder relative, float offsetX, float offsetY, Anchor basis)
        {
            left(what, relative, offsetX, basis);
            cY(what, relative, offsetY, basis);
        }

        /// <summary>
        /// Horizontal target is the relative's right edge, vertical target its vertical centre.
        /// </summary>
        public static void PlaceRightCenter(AlignmentHolder what, AlignmentHolder relative, float offsetX, float offsetY, Anchor basis)
        {
            right(what, relative, offsetX, basis);
            cY(what, relative, offsetY, basis);
        }
    }

}
