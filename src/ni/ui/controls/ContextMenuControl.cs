/*
 * Builds a vertical menu of checkbox and button rows over a tinted background. Each add call
 * builds a row container holding a control and a text label, then chains it below the previous row
 * through the items list, so rows appear in the order they were added. The background is sized and
 * centred to the menu by tail layouts, and it is flagged IgnoredChildForResize.
 */
using ni.ui.alignment;
using ni.game.based.text;
using ni.utils.str;
using ni.animation;
using ni.game.based;
using Application;

namespace ni.ui.controls {
    public class ContextMenuControl : NIContainer {
        protected override void onCreated() {
            base.onCreated();

            registerForUpdates();
            DispatchChildren = true;
            registerHoverCollider(getCollider());

            // The background is added at z 0.1, while rows are added at -0.0001.
            var bg = AnimatorRegistry.createFromResource<ni.animation.mesh.MeshAnimator>(Str.create("syswhitepixel"));
            bg.rendererHolder.setRGBT(new UnityEngine.Vector4(0, 1, 0, 0.5f));
            bg.rendererHolder.updateShader();
            bg.setSequence(0, ni.animation.mesh.SequenceSwitchType.Normal);
            addChild(bg, new UnityEngine.Vector3(0, 0, 0.1f));
            bg.IgnoredChildForResize = true;
            addTailLayout(new SameSizeAs(bg, this, Anchor.TOP_LEFT));
            addTailLayout(new CenterCenterLayout(bg, this, Anchor.CENTER));
        }

        /// <summary>
        /// The listener is attached before initialize, and the initial checked state is set after
        /// it. The checkbox is returned so the caller can read or change it later.
        /// </summary>
        public CheckboxControl addCheckboxItem(string text, bool isChecked, ButtonBaseControl.onButtonPressed listener = null) {
            var c = createObject<NIContainer>();
            var b = AnimatorRegistry.createFromResource<CheckboxControl>(Str.create("rcheck1"));
            if (listener != null) {
                b.addListener(listener);
            }
            b.initialize();
            b.setChecked(isChecked);
            c.addChild(b);
            c.addLayout(new LeftTopLayout(b, c, Anchor.TOP_LEFT));
            // Only the row container's collider is disabled; the checkbox keeps its own.
            c.setColliderEnabled(false);

            var tmp = createObject<TextObjectTMP>();
            TransformUtils.A(tmp.getRectTransform(), 1);
            tmp.setAlignment("Left");
            tmp.setFontStyle(Str.create("MyriadProSemiboldNormalBlack24"));
            tmp.setText(text, "");

            c.addChild(tmp);
            // The label is placed to the right of the checkbox with a 0.1 offset.
            c.addLayout(new RightTopLayout(tmp, b, Anchor.TOP_LEFT, 0.1f));

            addChild(c, new UnityEngine.Vector3(0, 0, -0.0001f));
            // The first row is inset 0.1 from the menu's top-left, and each later row hangs 0.1
            // below the last entry of items. Because items is only appended to, its last entry is
            // always the anchor for the next row.
            if (items.Count == 0) {
                addLayout(new LeftTopLayout(c, this, Anchor.TOP_LEFT, 0.1f, -0.1f));
            } else {
                addLayout(new LeftBottomLayout(c, items[items.Count - 1], Anchor.TOP_LEFT, 0, -0.1f));
            }
            items.Add(c);
            return b;
        }

        /// <summary>
        /// Same row pattern as addCheckboxItem, but with a button set to width 2 and the label
        /// centred over it at z -0.001.
        /// </summary>
        public ButtonControl addButtonItem(string text, ButtonBaseControl.onButtonPressed listener = null) {
            var c = createObject<NIContainer>();
            var btn = AnimatorRegistry.createFromResource<ButtonControl>(Str.create("rbtn0"));
            if (listener != null) {
                btn.addListener(listener);
            }
            btn.initialize();
            btn.setWindowWidth(2f);
            c.addChild(btn);
            c.addLayout(new CenterCenterLayout(btn, c, Anchor.CENTER));
            c.setColliderEnabled(false);

            var tmp = createObject<TextObjectTMP>();
            TransformUtils.A(tmp.getRectTransform(), 1);
            tmp.setAlignment("Left");
            tmp.setFontStyle(Str.create("MyriadProSemiboldNormalBlack24"));
            tmp.setText(text, "");

            c.addChild(tmp, new UnityEngine.Vector3(0, 0, -0.001f));
            c.addLayout(new CenterCenterLayout(tmp, btn, Anchor.CENTER));

            addChild(c, new UnityEngine.Vector3(0, 0, -0.0001f));
            if (items.Count == 0) {
                addLayout(new LeftTopLayout(c, this, Anchor.TOP_LEFT, 0.1f, -0.1f));
            } else {
                addLayout(new LeftBottomLayout(c, items[items.Count - 1], Anchor.TOP_LEFT, 0, -0.1f));
            }
            items.Add(c);
            return btn;
        }

        private readonly System.Collections.Generic.List<NIContainer> items = new System.Collections.Generic.List<NIContainer>();
    }
}
