/*
 * Lays out one line of mixed text and icon pieces left to right, reusing pooled containers. The
 * layout set up in the constructor places the first child at the line's left edge and each
 * following child to the right of the one before, both with a 0.08 offset. clear moves every child
 * into a shared hidden cache holder and pushes text and icon containers onto stacks. The add
 * methods pop from those stacks before creating new objects, detaching the reused container from
 * the cache.
 */
using ni.game.based;
using ni.game.based.text;
using ni.game.logic;
using ni.utils.calc;
using ni.utils.str;
using ni.animation;
using ni.animation.mesh;
using ni.ui.alignment;
using UnityEngine;
using Application;
using Gameplay;

namespace ni.ui.controls {
    public class FormattedLine : NIContainer {
        public FormattedLine() {
            // Walks the children in the order getChildren returns them, so each piece is placed
            // relative to the one before it in that order.
            addLayout(new LayoutDelegate(
                () => {
                    var children = getChildren();
                    BaseObject lastChild = null;
                    foreach (var child in children) {
                        if (lastChild == null) {
                            Anchor.PlaceLeftCenter(child.getAlignmentHolder(), getAlignmentHolder(), 0.08f, 0f, Anchor.LEFT);
                        } else {
                            Anchor.PlaceRightCenter(child.getAlignmentHolder(), lastChild.getAlignmentHolder(), 0.08f, 0f, Anchor.LEFT);
                        }
                        lastChild = child;
                    }
                }
                )
            );
        }

        public bool Horizontal {
            get {
                return myHorizontal;
            }
            set {
                myHorizontal = value;
            }
        }

        /// <summary>
        /// Reuses a pooled container when one exists: its scale is reset and it is taken out of the
        /// cache holder before being returned. Otherwise a new one is created.
        /// </summary>
        private NIIconContainer getNIIconContainer() {
            if (myIcons.Count == 0) {
                return createObject<NIIconContainer>();
            }
            var ic = myIcons.Pop();
            ic.transform.localScale = UnityEngine.Vector3.one;
            getCache().removeChild(ic);
            return ic;
        }

        private NITextContainer getNITextContainer() {
            if (myTexts.Count == 0) {
                return createObject<NITextContainer>();
            }
            var ic = myTexts.Pop();
            ic.transform.localScale = UnityEngine.Vector3.one;
            getCache().removeChild(ic);
            return ic;
        }

        /// <summary>
        /// Maps the variable's name to an icon name with LogicHelper and adds that icon.
        /// </summary>
        public void addIcon(CalcVarBase resVar) {
            addIcon(LogicHelper.getIconName(resVar.getName()));
        }

        /// <summary>
        /// Container and icon are reset to scale one, the icon also to no rotation and its default
        /// sequence, because pooled objects may still carry the transform of an earlier use. The
        /// icon's frame bounds are recalculated and its animation component is sent Finish before
        /// alignment. Only then is the container added to the line.
        /// </summary>
        public void addIcon(Str iconName) {
            var ic = getNIIconContainer();
            ic.transform.localScale = UnityEngine.Vector3.one;
            ic.TransformDataComponent.a(1, 1);
            ic.setCalcVars(this);
            var ani = ic.allocIcon(iconName);
            ic.setActive(true);
            ic.drawGizmos(Color.green);

            ani.setSequence(ani.getDefaultSequence());
            ani.transform.localScale = UnityEngine.Vector3.one;
            var sc = 1;
            ani.transform.localScale = new Vector3(sc, sc, 1);
            ani.transform.localRotation = Quaternion.identity;
            ani.TransformDataComponent.a(1, 1);
            ani.TransformDataComponent.A(0f);
            ani.TransformDataComponent.a(0f);
            ani.calculateFrameAABB();
            ani.getEntity().a<AnimationComponent>(AnimationComponent.TypeId).Finish(null, SequenceSwitchType.Normal);
            ic.applyAlignment();
            addChild(ic);
        }

        /// <summary>
        /// Text containers use a height step of 0.36; initSize runs after the font and text are
        /// set, so it measures the final text.
        /// </summary>
        public void addText(string text, Str fontStyle) {
            var t = getNITextContainer();
            t.setActive(true);
            t.name = "textContainer";
            t.HeightStep = 0.36f;
            t.drawGizmos(Color.magenta);

            var tmt = t.Text;
            tmt.setFontStyle(fontStyle);
            tmt.setTextAsIs(text);
            tmt.drawGizmos(Color.red);

            t.initSize();

            addChild(t);
        }

        /// <summary>
        /// Returns all pieces to the pools and empties the line. Icons are freed before pooling;
        /// children of any other type still go to the cache but are not pooled.
        /// </summary>
        public void clear() {
            var childs = getChildren();
            foreach (var child in childs) {
                var textObj = child as NITextContainer;
                if (textObj != null) {
                    myTexts.Push(textObj);
                }
                var iconObj = child as NIIconContainer;
                if (iconObj != null) {
                    iconObj.freeIcon();
                    myIcons.Push(iconObj);
                }
            }
            // Removal is a separate pass so the foreach above never iterates a list that is
            // changing. This loop ends only because removeChild drops the child from the same list
            // getChildren returned.
            while (childs.Count > 0) {
                var child = childs.First.Value;
                removeChild(child);
                getCache().addChild(child);
            }
            repack();
        }

        private readonly System.Collections.Generic.Stack<NIIconContainer> myIcons = new System.Collections.Generic.Stack<NIIconContainer>();
        private readonly System.Collections.Generic.Stack<NITextContainer> myTexts = new System.Collections.Generic.Stack<NITextContainer>();
        private bool myHorizontal = false;
        private static BaseObject cacheHolder;
        /// <summary>
        /// Created once and kept inactive so cached pieces stay hidden; it is parked only when a
        /// parking place exists.
        /// </summary>
        private static BaseObject getCache() {
            if (cacheHolder == null) {
                cacheHolder = createObject<BaseObject>();
                cacheHolder.name = "FormattedLine.cache";
                if (Game2.GetParkingPlace() != null) {
                    Game2.ParkObject(cacheHolder);
                }
                cacheHolder.setActive(false);
            }
            return cacheHolder;
        }
    }
}
