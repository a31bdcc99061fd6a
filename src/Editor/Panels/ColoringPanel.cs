/*
 * Edits the list of hue changes on a selected object's renderer holder, with one row control per
 * entry. Selecting an object resets the panel, converts the renderer's hue change list into editor
 * units and builds a row for each entry, stacked downward. Rows report edits back by index through
 * updateHueChange, and adds and removes go through this panel. Each of these converts the whole
 * editor list back to shader units and pushes it to the renderer. The hueChanges and rows lists
 * must stay index-aligned, because each row's Index addresses both lists.
 */
using System.Collections.Generic;
using ni.animation;
using ni.game.based;
using ni.game.based.ui;
using ni.utils.str;
using UnityEngine;
using Application;
using Gameplay;
using Behaviours;
namespace Editor.Panels
{
    public class HueChangePanel : FoldablePanel
    {
        private static readonly Str panelPath = Str.create("Data/Windows/EditorColoringPanel");
        /// <summary>
        /// Rows stack downward from FirstRowOffset in RowSpacing steps: row 0 sits at y -1.05, row
        /// 1 at -3.15 and row 2 at -5.25.
        /// </summary>
        private const float RowSpacing = 2.1f;
        private const float FirstRowOffset = -1.05f;
        private float nextRowY = FirstRowOffset;
        private NIButtonMesh addButton;
        private DisplayObject rowContainer;
        private readonly List<HueChangeRow> rows = new List<HueChangeRow>();
        private BaseObject target;
        /// <summary>
        /// Editor-unit entries; updateShader sends the renderer a converted copy made by
        /// ToShaderHueChanges, not this list.
        /// </summary>
        private List<HueChange> hueChanges;
        /// <summary>
        /// The window layout is loaded and attached before base.onCreated, and the named button and
        /// container are looked up only after that.
        /// </summary>
        protected override void onCreated()
        {
            componentName = "ColoringPanel";
            windowPanel = Game2.Windows.createAsControl<ni.ui.UIWindowBaseObject>(componentName);
            windowPanel.loadFromFile(panelPath);
            addChild(windowPanel, new Vector3(), false);
            base.onCreated();
            addButton = getChildByName<NIButtonMesh>("AddColoringButton");
            rowContainer = getChildByName<DisplayObject>("ColoringContainer");
            addButton.addListener(new NIButtonBaseMesh.onButtonPressed(OnAddNewLayer));
        }
        /// <summary>
        /// Destroys every row and empties the editor list so the next load starts again at the
        /// first row slot. hueChanges is cleared in place rather than dropped, so once created it
        /// stays non-null.
        /// </summary>
        public override void reset()
        {
            base.reset();
            nextRowY = FirstRowOffset;
            target = null;

            for (var i = 0; i < rows.Count; i++)
                rows[i].destroy();

            rows.Clear();

            if (hueChanges != null)
                hueChanges.Clear();
        }
        /// <summary>
        /// Returns false when the entity has no TransformComponent; otherwise it returns
        /// LoadFromObject on its target, which resets the panel a second time.
        /// </summary>
        public bool HandleObjectSelected(global::Game.EntityHandle handle)
        {
            reset();

            var le = handle.GetBehaviour<Behaviours.TransformComponent>(Behaviours.TransformComponent.TransformComponentTypeId);
            return le != null && LoadFromObject(le.Target());
        }

        public bool LoadFromObject(BaseObject obj)
        {
            reset();

            target = obj;

            // When the base panel's UpdateFolded returns true, the load reports success without
            // reading the renderer or building any rows.
            if (UpdateFolded())
                return true;

            // With no target or no renderer holder the panel stays empty and returns false; a null
            // hue change list still counts as success.
            if (target != null && target.rendererHolder != null)
            {
                hueChanges = ToEditorHueChanges(target.rendererHolder.getHueChangeList());

                if (hueChanges != null)
                {
                    for (int z = 0; z < hueChanges.Count; z++)
                    {
                        var comp = HueChangeRow.Create(hueChanges[z], z, this);
                        rows.Add(comp);
                        rowContainer.addChild(comp, new Vector3(0f, nextRowY), false);
                        nextRowY -= RowSpacing;
                    }
                }
                return true;
            }
            return false;
        }

        private List<HueChange> ToEditorHueChanges(List<HueChange> list)
        {
            if (list == null) return null;

            List<HueChange> dl = new List<HueChange>();

            for (int i = 0; i < list.Count; i++)
            {
                dl.Add(new HueChange(ToEditorHueRange(list[i].myHueRange),
                                ToEditorHueColors(list[i].myHueRange, list[i].myHueRangeColors),
                                list[i].myIsActive));
            }
            return dl;
        }
        /// <summary>
        /// Converts editor entries into shader entries whose start and end hues are 0..1 fractions.
        /// x is the center hue in degrees, and y + z is the half width. For the default (0, 10, 5):
        /// center 0, half width 15 / 360 ≈ 0.0417, start -0.0417 wraps to 0.9583, end 0.0417, and z
        /// becomes 5 / 360.
        /// </summary>
        private static List<HueChange> ToShaderHueChanges(List<HueChange> list)
        {
            if (list == null) return null;

            List<HueChange> dl = new List<HueChange>();

            for (int i = 0; i < list.Count; i++)
            {
                var fromHue = list[i].myHueRange.x / 360f;
                var toHue = (list[i].myHueRange.y + list[i].myHueRange.z) / 360f;

                // The target hue is stored as an offset from the center, and offsets over 180 are
                // shifted negative: target 300 at center 0 becomes -60.
                var hueRangeColorsX = list[i].myHueRangeColors.x - list[i].myHueRange.x;
                var hueRangeColorsY = EditorToShaderMultiplier(list[i].myHueRangeColors.y);
                var hueRangeColorsZ = EditorToShaderMultiplier(list[i].myHueRangeColors.z);
                var hueRangeColorsW = list[i].myHueRangeColors.w / 100f;

                if (hueRangeColorsX > 180f)
                    hueRangeColorsX -= 360;

                var myHueRangeX = fromHue - toHue;
                var myHueRangeY = fromHue + toHue;

                // Wraps both ends back into 0..1, so a range that crosses 0 degrees ends up with
                // start greater than end.
                if (myHueRangeX < 0f) myHueRangeX++;
                if (myHueRangeY > 1f) myHueRangeY--;

                dl.Add(new HueChange(new Vector4(myHueRangeX, myHueRangeY, list[i].myHueRange.z / 360f),
                    new Vector4(hueRangeColorsX, hueRangeColorsY, hueRangeColorsZ, hueRangeColorsW),
                    list[i].myIsActive));
            }

            return dl;
        }
        /// <summary>
        /// Maps editor percentages to shader multipliers with a different slope on each side of 1:
        /// -100 gives 0, -50 gives 0.5, 0 gives 1, 25 gives 2 and 100 gives 5.
        /// ShaderToEditorMultiplier reverses it.
        /// </summary>
        private static float EditorToShaderMultiplier(float value)
        {
            if (value < 0f)
                return 1f + value / 100f;
            return 1f + value / 100f * 4f;
        }

        private static float ShaderToEditorMultiplier(float value)
        {
            if (value < 1f)
                return (value - 1f) * 100f;
            return (value - 1f) / 4f * 100f;
        }
        /// <summary>
        /// Reverses the range part of ToShaderHueChanges. When end is below start the range wraps,
        /// so end gains 1 before the midpoint is taken. Start 0.9583 and end 0.0417 become 0.9583
        /// and 1.0417; the center 1.0 × 360 = 360 folds to 0, and (0.0417 - 0.0139) × 360 gives
        /// back 10.
        /// </summary>
        private static Vector4 ToEditorHueRange(Vector4 range)
        {
            var r1 = range.x;
            var r2 = range.y;

            if (r2 < r1)
                r2++;

            var v1 = (r1 + r2) / 2f * 360f;
            var v2 = ((r2 - r1) / 2f - range.z) * 360f;

            if (v1 >= 360f) v1 -= 360f;

            return new Vector4(v1, v2, range.z * 360f);
        }

        private static Vector4 ToEditorHueColors(Vector4 range, Vector4 colors)
        {
            var r1 = range.x;
            var r2 = range.y;

            if (r2 < r1)
                r2++;

            // Target hue is the center in degrees plus the stored offset, brought back into
            // 0..360: center 0 with offset -60 gives 300.
            var hue = (r1 + r2) / 2f * 360f + colors.x;

            if (hue < 0f) hue += 360f;
            else if (hue >= 360f) hue -= 360f;

            var s = ShaderToEditorMultiplier(colors.y);
            var b = ShaderToEditorMultiplier(colors.z);
            var a = colors.w * 100f;

            return new Vector4(hue, s, b, a);
        }

        /// <summary>
        /// Stores the row's edited entry at its slot and pushes the whole list; index must be
        /// within hueChanges.
        /// </summary>
        public void updateHueChange(HueChange hueChange, int index)
        {
            hueChanges[index] = hueChange;
            updateShader();
        }

        /// <summary>
        /// Dereferences target and its renderer holder, so it needs a prior LoadFromObject that
        /// found both.
        /// </summary>
        public void updateShader()
        {
            target.rendererHolder.setHueChangeList(ToShaderHueChanges(hueChanges));
            target.rendererHolder.updateShader();
        }

        /// <summary>
        /// Removes the entry and destroys its row, then renumbers the remaining rows so later rows
        /// keep addressing the right slot, and pushes the shorter list.
        /// </summary>
        public void RemoveHueChange(int index)
        {
            hueChanges.RemoveAt(index);
            rows[index].destroy();
            rows.RemoveAt(index);
            RelayoutRows();
            updateShader();
        }

        private void RelayoutRows()
        {
            // Same start as FirstRowOffset; after the loop, nextRowY is the slot for the next
            // added row.
            nextRowY = -1.05f;
            for (var i = 0; i < rows.Count; i++)
            {
                rows[i].transform.localPosition = new Vector3(0f, nextRowY);
                rows[i].Index = i;
                nextRowY -= RowSpacing;
            }
        }

        private void OnAddNewLayer(NIButtonBaseMesh button)
        {
            // New entries start with center 0, range 10, aa 5, target hue 300, no saturation or
            // brightness change, alpha 100, and active.
            var hueChange = new HueChange(new Vector4(0f, 10f, 5f), new Vector4(300f, 0f, 0f, 100f), true);

            // The list can still be null here when the target's renderer returned no hue change
            // list.
            if (hueChanges == null) hueChanges = new List<HueChange>();
            hueChanges.Add(hueChange);

            var comp = HueChangeRow.Create(hueChange, hueChanges.Count - 1, this);
            rows.Add(comp);
            rowContainer.addChild(comp, new Vector3(0f, nextRowY), false);
            nextRowY -= RowSpacing;
            updateShader();
        }
    }
}
