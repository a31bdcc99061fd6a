/*
 * Draws a screen-edge frame from a named animator resource, stretched to the camera bounds. Each
 * host BorderTiled builds or reuses one hidden "real" BorderTiled per resource name, held in a
 * static map, and reparents it under itself. The real instance owns up to 13 MeshAnimator parts
 * and repositions them on show and on each ScreenResolutionAppliedEvent while it is active. A
 * resource either supplies a part0 sequence, used as two mirrored halves, or a set of part1..part9
 * sequences, where missing corners and edges are filled by mirroring another piece. hide parks the
 * real border under a shared holder and stops its resize listener.
 */
using System;
using ni.utils;
using ni.utils.str;
using UnityEngine;
using ni.events;
using ni.game.based;
using ni.camera;
using ni.serialization;
using ni.animation;
using ni.animation.mesh;
using ni.game.logic;
using ni.game.tutorial;
using Application;
using App.Events;
using App.Trees;
using Gameplay;

namespace ni.ui.borders {
    /// <summary>
    /// An instance plays one of two roles. A host keeps the resource names and a _myRealBorder
    /// reference. The real border (isRealBorder true) owns the parts and does the sizing. Two hosts
    /// given the same resource name share one real border, which ends up under whichever host last
    /// called initialize, show or updateBorderResources.
    /// </summary>
    public class BorderTiled : BaseObject {
        /// <summary>
        /// Uses the names restored by serialization or set earlier. With an empty or unknown
        /// resource name, initialize clears myResName and leaves _myRealBorder as it was.
        /// </summary>
        protected override void onCreated() {
            initialize(myResName, myTopUpResName, myBottomUpResName);
            show();
        }

        /// <summary>
        /// Re-attaches the shared real border when this host is enabled, since hide or another host
        /// may have moved it away.
        /// </summary>
        void OnEnable() {
            updateBorderResources();
        }

        public void updateBorderResources() {
            if (Str.isNullOrEmpty(myResName)) {
                return;
            }
            // Only hosts take this path.
            if (!isRealBorder) {
                // Builds and sizes the real border if this host has none yet, so an enabled host
                // gets a sized frame even before show is called.
                if (_myRealBorder == null) {
                    initialize(myResName, myTopUpResName, myBottomUpResName);
                    setSizeAndPosition();
                }
                if (_myRealBorder != null) {
                    addChild(_myRealBorder);
                }
            }
        }

        /// <summary>
        /// Sets up the real border for name; topUpName and bottomUpName are optional overlay
        /// resources shown with their idle0 sequence. When the map already yields a live real
        /// border for name, it is reused as is and the overlay arguments are not applied, so the
        /// host that first built it decides the overlays. With a valid name the real border is
        /// reparented under this host at the end, whether built or reused.
        /// </summary>
        public void initialize(Str name, Str topUpName = null, Str bottomUpName = null) {
            if (Str.isNullOrEmpty(name)) {
                myResName = Str.Empty;
                return;
            }
            // An unknown resource is treated like an empty name, so later calls return early.
            if (!AnimatorRegistry.isObjectExists(name)) {
                myResName = Str.Empty;
                return;
            }
            myResName = name;
            _myRealBorder = myBordersMap.B(name);
            // A map entry whose object is no longer alive is replaced by a new instance passed to
            // A under the same name.
            if (_myRealBorder == null || !_myRealBorder.isAlive()) {
                _myRealBorder = createObject<BorderTiled>(null, false);
                _myRealBorder.name = name.String;
                // Marks the new instance so its own setSizeAndPosition, freeRealBorder and
                // listenScreenSizeEvent act on the parts instead of delegating.
                _myRealBorder.isRealBorder = true;
                myBordersMap.A(name, _myRealBorder);
                // Two-piece mode: slot 0 holds part0 as is and slot 10 holds the same sequence
                // mirrored on X.
                if (AnimatorRegistry.isObjectExists(name, str_part0)) {
                    createPart(0, myResName, str_part0);
                    createPart(10, myResName, str_part0, -1);
                } else {
                    // Nine-slice mode: slots 1 to 9 are the top, middle and bottom rows read left
                    // to right, matching the positions in setSizeAndPosition. Slot 5 has no
                    // fallback and is never positioned.
                    for (var i = 1; i <= 9; i++) {
                        var part = Str.create("part" + i);
                        if (AnimatorRegistry.isObjectExists(name, part)) {
                            createPart(i, myResName, part);
                        }
                    }
                    // Missing pieces are copied from a present one by mirroring: a scaleX of -1
                    // flips left/right, and a scaleY of -1 flips top/bottom. For example, a
                    // missing top-left corner takes part3 (top-right) flipped on X. The second
                    // candidate for a slot is tried only when the first left it empty.
                    if (_myRealBorder.myParts[1] == null) {
                        createPart(1, myResName, str_part3, -1);
                    }
                    if (_myRealBorder.myParts[1] == null) {
                        createPart(1, myResName, str_part7, 1, -1);
                    }
                    if (_myRealBorder.myParts[2] == null) {
                        createPart(2, myResName, str_part8, 1, -1);
                    }
                    if (_myRealBorder.myParts[3] == null) {
                        createPart(3, myResName, str_part1, -1);
                    }
                    if (_myRealBorder.myParts[3] == null) {
                        createPart(3, myResName, str_part9, 1, -1);
                    }
                    if (_myRealBorder.myParts[4] == null) {
                        createPart(4, myResName, str_part6, -1);
                    }
                    if (_myRealBorder.myParts[6] == null) {
                        createPart(6, myResName, str_part4, -1);
                    }
                    if (_myRealBorder.myParts[7] == null) {
                        createPart(7, myResName, str_part1, 1, -1);
                    }
                    if (_myRealBorder.myParts[7] == null) {
                        createPart(7, myResName, str_part9, -1);
                    }
                    if (_myRealBorder.myParts[8] == null) {
                        createPart(8, myResName, str_part2, 1, -1);
                    }
                    if (_myRealBorder.myParts[9] == null) {
                        createPart(9, myResName, str_part7, -1);
                    }
                    if (_myRealBorder.myParts[9] == null) {
                        createPart(9, myResName, str_part3, 1, -1);
                    }
                }
                // Overlays go in slots 11 and 12; their names are recorded only when the resource
                // exists.
                if (!Str.isNullOrEmpty(topUpName) && AnimatorRegistry.isObjectExists(topUpName)) {
                    createPart(11, topUpName, SystemStrings.str_idle0);
                    myTopUpResName = topUpName;
                }
                if (!Str.isNullOrEmpty(bottomUpName) && AnimatorRegistry.isObjectExists(bottomUpName)) {
                    createPart(12, bottomUpName, SystemStrings.str_idle0);
                    myBottomUpResName = bottomUpName;
                }
            }
            addChild(_myRealBorder);
        }

        /// <summary>
        /// Moves the real border under this host, sizes it to the current camera bounds, then
        /// activates it and its resize listener. Does nothing before a successful initialize.
        /// </summary>
        public void show() {
            if (_myRealBorder != null) {
                addChild(_myRealBorder);
                _myRealBorder.setSizeAndPosition();
                _myRealBorder.setActive(true);
                _myRealBorder.listenScreenSizeEvent(true);
            }
        }

        /// <summary>
        /// Returns the shared real border to the hidden holder; other hosts sharing it also lose it
        /// until one of them calls show again.
        /// </summary>
        public void hide() {
            if (_myRealBorder != null) {
                _myRealBorder.freeRealBorder();
            }
        }

        /// <summary>
        /// Creates one part from resName and stores it, with its frame size, in the arrays at
        /// partIndex, always writing to _myRealBorder rather than to this. The size is read from
        /// the frame AABB before the TransformDataComponent calls. scaleX and scaleY are also kept
        /// so setSizeAndPosition can preserve the mirroring when it rescales slots 0 and 10. A null
        /// animator leaves the slot empty, which lets the fallback chain in initialize try its next
        /// candidate.
        /// </summary>
        private void createPart(int partIndex, Str resName, Str sequenceName, float scaleX = 1, float scaleY = 1) {
            var part = AnimatorRegistry.createFromResource(resName, false, true, false) as MeshAnimator;
            if (part != null) {
                part.setSequence(sequenceName);
                part.name = "part" + partIndex;
                _myRealBorder.myParts[partIndex] = part;
                var bounds = part.calculateFrameAABB(false);
                _myRealBorder.myPartOriginalWidths[partIndex] = Math.Abs((bounds.max - bounds.min).x);
                _myRealBorder.myPartOriginalHeights[partIndex] = Math.Abs((bounds.max - bounds.min).y);
                _myRealBorder.addChild(part);
                part.TransformDataComponent.B(scaleX);
                part.TransformDataComponent.b(scaleY);
                part.TransformDataComponent.J();
                _myRealBorder.myPartScaleSignsX[partIndex] = scaleX;
                _myRealBorder.myPartScaleSignsY[partIndex] = scaleY;
                part.getEntity().a<RendererColorSettings>(RendererColorSettings.dpi).Renderer = part.rendererHolder;
            }
        }

        /// <summary>
        /// Lazily creates one static, parked holder shared by all real borders that are not
        /// currently shown.
        /// </summary>
        private static BaseObject getHolder() {
            if (myBordersHolder == null) {
                myBordersHolder = createObject<BaseObject>();
                myBordersHolder.name = "BordersHolder";
                Game2.ParkObject(myBordersHolder);
            }
            return myBordersHolder;
        }

        /// <summary>
        /// Only the real border parks itself; calling this on a host has no effect. Darkening is
        /// removed so it does not carry over to the next show.
        /// </summary>
        private void freeRealBorder() {
            if (isRealBorder) {
                getHolder().addChild(this);
                EntityUtils.removeDarken(getEntity());
                setActive(false);
                listenScreenSizeEvent(false);
            }
        }

        /// <summary>
        /// The listener is registered once and afterwards toggled with listen/unlisten, and each
        /// enable also registers for updates. Disabling is skipped until a listener exists, so
        /// update registration is only undone for a border that has listened before.
        /// </summary>
        private void listenScreenSizeEvent(bool isEnabled) {
            if (isRealBorder) {
                if (isEnabled) {
                    if (myScreenResizeListener == null) {
                        // Resizes only while the border is active in the hierarchy, so parked
                        // borders ignore resolution changes; show sizes them again when they
                        // return.
                        myScreenResizeListener = Game2.Events.registerListener<ScreenResolutionAppliedEvent>((evt) => {
                            if (isActiveDeeply()) {
                                setSizeAndPosition();
                            }
                        });
                    } else {
                        myScreenResizeListener.listen();
                    }
                    registerForUpdates();
                } else {
                    if (myScreenResizeListener != null) {
                        myScreenResizeListener.unlisten();
                        unRegisterForUpdates();
                    }
                }
            }
        }

        /// <summary>
        /// On a host this delegates to the real border, or returns when no resource name is set. On
        /// the real border it positions each part against the camera bounds: corners and overlays
        /// are only moved, while edges are moved and stretched. The real border's own scale is then
        /// reset to one.
        /// </summary>
        private void setSizeAndPosition() {
            if (!isRealBorder) {
                if (Str.isNullOrEmpty(myResName)) {
                    return;
                }
            }
            if (_myRealBorder != null) {
                _myRealBorder.setSizeAndPosition();
            } else if (isRealBorder) {
                var minX = CameraUtils.getMinX();
                var minY = CameraUtils.getMinY();
                var maxX = CameraUtils.getMaxX();
                var maxY = CameraUtils.getMaxY();

                var topui = myParts[0];
                var bottomui = myParts[10];
                if (topui != null && bottomui != null) {
                    // Two-piece mode: each half is stretched to maxX wide and placed at plus or
                    // minus maxX/2. For example, maxX 5 with an original width of 2 gives a scale
                    // of 2.5, making each half 5 wide, placed at -2.5 and 2.5. The X scale keeps
                    // the sign recorded by createPart so slot 10 stays mirrored; a zero width
                    // skips scaling.
                    var originalWidth = myPartOriginalWidths[0];
                    if (originalWidth > 0) {
                        var targetScale = maxX / originalWidth;
                        topui.transform.localScale = new UnityEngine.Vector3(myPartScaleSignsX[0] * targetScale, topui.transform.localScale.y, topui.transform.localScale.z);
                        topui.transform.localPosition = new UnityEngine.Vector3(-maxX * 0.5f, 0, 0);
                        topui.TransformDataComponent.dqu = false;
                        bottomui.transform.localScale = new UnityEngine.Vector3(myPartScaleSignsX[10] * targetScale, bottomui.transform.localScale.y, bottomui.transform.localScale.z);
                        bottomui.transform.localPosition = new UnityEngine.Vector3(maxX * 0.5f, 0, 0);
                        bottomui.TransformDataComponent.dqu = false;
                    }
                } else {
                    // Nine-slice mode: corners sit on the camera corners and keep their size.
                    var lt = myParts[1];
                    if (lt != null) {
                        lt.transform.localPosition = new UnityEngine.Vector3(minX, maxY, 0);
                        lt.TransformDataComponent.dqu = false;
                    }
                    var t = myParts[2];
                    if (t != null) {
                        t.transform.localPosition = new UnityEngine.Vector3(0, maxY, 0);
                        // The top edge fills the width left between the two top corners, taking
                        // twice maxX as the full width. For example, maxX 5 with corners 1 wide
                        // leaves 8, so a piece 2 wide is scaled by 4. An absent corner has width 0
                        // in the array, so the edge then covers that side too.
                        var w = CameraUtils.getMaxX() * 2 - myPartOriginalWidths[1] - myPartOriginalWidths[3];
                        fitToWidth(t, w / myPartOriginalWidths[2]);
                    }
                    var rt = myParts[3];
                    if (rt != null) {
                        rt.transform.localPosition = new UnityEngine.Vector3(maxX, maxY, 0);
                        rt.TransformDataComponent.dqu = false;
                    }
                    var l = myParts[4];
                    if (l != null) {
                        l.transform.localPosition = new UnityEngine.Vector3(minX, 0, 0);
                        // Side edges do the same vertically between the corners above and below
                        // them, using twice maxY as the full height.
                        var h = CameraUtils.getMaxY() * 2 - myPartOriginalHeights[1] - myPartOriginalHeights[7];
                        fitToHeight(l, h / myPartOriginalHeights[4]);
                    }
                    var r = myParts[6];
                    if (r != null) {
                        r.transform.localPosition = new UnityEngine.Vector3(maxX, 0, 0);
                        var h = CameraUtils.getMaxY() * 2 - myPartOriginalHeights[3] - myPartOriginalHeights[9];
                        fitToHeight(r, h / myPartOriginalHeights[6]);
                    }
                    var lb = myParts[7];
                    if (lb != null) {
                        lb.transform.localPosition = new UnityEngine.Vector3(minX, minY, 0);
                        lb.TransformDataComponent.dqu = false;
                    }
                    var b = myParts[8];
                    if (b != null) {
                        b.transform.localPosition = new UnityEngine.Vector3(0, minY, 0);
                        var w = CameraUtils.getMaxX() * 2 - myPartOriginalWidths[7] - myPartOriginalWidths[9];
                        fitToWidth(b, w / myPartOriginalWidths[8]);
                    }
                    var rb = myParts[9];
                    if (rb != null) {
                        rb.transform.localPosition = new UnityEngine.Vector3(maxX, minY, 0);
                        rb.TransformDataComponent.dqu = false;
                    }
                }

                // Overlays are centred horizontally on the top and bottom camera edges at z -0.01,
                // while the frame parts stay at z 0.
                var topUP = myParts[11];
                if (topUP != null) {
                    topUP.transform.localPosition = new UnityEngine.Vector3(0, maxY, -0.01f);
                    topUP.TransformDataComponent.dqu = false;
                }

                var bottomUP = myParts[12];
                if (bottomUP != null) {
                    bottomUP.transform.localPosition = new UnityEngine.Vector3(0, minY, -0.01f);
                    bottomUP.TransformDataComponent.dqu = false;
                }
                transform.localScale = UnityEngine.Vector3.one;
            }
        }

        /// <summary>
        /// Stretches an edge piece horizontally and sets its texture tiling to scaleX divided by
        /// its whole part. For example, a scale of 4.5 gives tiling 4.5 / 4 = 1.125, while a whole
        /// scale such as 4 gives 1. Tutorial darkening is reapplied while darken mode is on, and
        /// the collider is updated to the new size.
        /// </summary>
        private void fitToWidth(MeshAnimator meshAnimator, float scaleX) {
            meshAnimator.transform.localScale = new UnityEngine.Vector3(scaleX, meshAnimator.transform.localScale.y, meshAnimator.transform.localScale.z);
            meshAnimator.TransformDataComponent.B(scaleX);
            meshAnimator.TransformDataComponent.dqu = false;
            meshAnimator.rendererHolder.tiling(scaleX / Mathf.Floor(scaleX), 1);
            if (TutorialManager.isDarkenMode)
            {
                meshAnimator.rendererHolder.setDarken(true, false);
            }
            meshAnimator.updateCollider();
        }

        /// <summary>
        /// Vertical counterpart of fitToWidth, tiling on Y by scaleY over its whole part.
        /// </summary>
        private void fitToHeight(MeshAnimator meshAnimator, float scaleY) {
            meshAnimator.transform.localScale = new UnityEngine.Vector3(meshAnimator.transform.localScale.x, scaleY, meshAnimator.transform.localScale.z);
            meshAnimator.TransformDataComponent.b(scaleY);
            meshAnimator.TransformDataComponent.dqu = false;
            meshAnimator.rendererHolder.tiling(1, scaleY / Mathf.Floor(scaleY));
            if (TutorialManager.isDarkenMode)
            {
                meshAnimator.rendererHolder.setDarken(true, false);
            }
            meshAnimator.updateCollider();
        }

        /// <summary>
        /// The base is told not to call onCreated, because onCreated runs initialize with the
        /// resource names, which are only read below. onCreated is called here afterwards when
        /// callOnCreate asks for it. Missing keys read as Str.Empty, which makes initialize leave
        /// the border empty.
        /// </summary>
        protected override void _unSerializeImpl(JsonSerializer serializer, bool callOnCreate) {
            base._unSerializeImpl(serializer, false);

            unSerializeTransformData(serializer);
            myResName = serializer.getStr("resName", Str.Empty);
            myTopUpResName = serializer.getStr("topUpResName", Str.Empty);
            myBottomUpResName = serializer.getStr("bottomUpResName", Str.Empty);
            if (callOnCreate) {
                onCreated();
            }
        }

        /// <summary>
        /// Writes the three names under the keys _unSerializeImpl reads; this method adds no part
        /// data, since the parts are rebuilt from the names by initialize.
        /// </summary>
        public override void serialize(JsonSerializer serializer) {
            serializeTransformData(serializer);
            base.serialize(serializer);
            serializer.add("resName", myResName);
            serializer.add("topUpResName", myTopUpResName);
            serializer.add("bottomUpResName", myBottomUpResName);
        }

        /// <summary>
        /// Slots: 0 and 10 are the two-piece halves, 1 to 9 the nine-slice grid, and 11 and 12 the
        /// top and bottom overlays. Only the real border's arrays are filled and read.
        /// </summary>
        private readonly MeshAnimator[] myParts = new MeshAnimator[13];
        /// <summary>
        /// Frame sizes measured before the part is scaled; an empty slot stays 0, which the edge
        /// formulas rely on.
        /// </summary>
        private readonly float[] myPartOriginalWidths = new float[13];
        private readonly float[] myPartOriginalHeights = new float[13];
        /// <summary>
        /// Mirroring signs (1 or -1) passed to createPart for each slot.
        /// </summary>
        private readonly float[] myPartScaleSignsX = new float[13];
        private readonly float[] myPartScaleSignsY = new float[13];
        /// <summary>
        /// On a host, the shared real border it shows; the real border's own positioning branch
        /// runs only while this is null.
        /// </summary>
        private BorderTiled _myRealBorder;
        private IListenerHolder myScreenResizeListener;
        private Str myResName;
        private Str myTopUpResName;
        private Str myBottomUpResName;
        private bool isRealBorder = false;
        /// <summary>
        /// Shared by all instances and keyed by resource name; initialize replaces an entry when it
        /// is no longer alive.
        /// </summary>
        private static readonly KeyValueMap<Str, BorderTiled> myBordersMap = new KeyValueMap<Str, BorderTiled>();
        private static BaseObject myBordersHolder;

        private static readonly Str str_part0 = Str.create("part0");
        private static readonly Str str_part1 = Str.create("part1");
        private static readonly Str str_part2 = Str.create("part2");
        private static readonly Str str_part3 = Str.create("part3");
        private static readonly Str str_part4 = Str.create("part4");
        private static readonly Str str_part6 = Str.create("part6");
        private static readonly Str str_part7 = Str.create("part7");
        private static readonly Str str_part8 = Str.create("part8");
        private static readonly Str str_part9 = Str.create("part9");
        private const int partsArraySize = 13;
    }
}
