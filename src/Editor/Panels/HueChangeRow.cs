/*
 * Provides one editable hue change entry, with spin controls, a disable checkbox, two color
 * pickers, two screen pipettes and a delete button. Create loads the row layout and then calls
 * Init, which fills the controls from the entry using the control fields found in onCreated. Each
 * handler changes one field of the row's HueChange and hands the entry, with the row's Index, to
 * the owning HueChangePanel, which stores it and refreshes the renderer. A pipette runs a
 * repeating update job that samples the hue under the mouse until a left click sets the final
 * value.
 */
using ni.animation;
using ni.game.based;
using ni.game.based.ui;
using ni.ui;
using ni.utils.color;
using ni.utils.str;
using UnityEngine;
using Application;
using Callbacks;
namespace Editor.Panels
{
    public class HueChangeRow : UIWindowBaseObject
    {
        private static readonly Str componentPath = Str.create("Data/windows/EditorColoringComponent");
        private NISpinControl fromHueSpin, toHueSpin, rangeSpin, aaSpin, saturationSpin, brightnessSpin, alphaSpin;
        private NIButton fromColorPickerButton, toColorPickerButton, fromPipetteButton, toPipetteButton;

        private NIButtonMesh deleteButton;

        private NICheckbox disableCheckbox;

        private int index;

        /// <summary>
        /// One hit buffer shared by every row; RaycastNonAlloc fills at most 100 hits per pick.
        /// </summary>
        private static readonly RaycastHit[] raycastHits = new RaycastHit[100];
        /// <summary>
        /// The spins map to myHueRange as (from hue, range, aa) and to myHueRangeColors as (to hue,
        /// saturation, brightness, alpha), all in the panel's editor units.
        /// </summary>
        public HueChange hueChange;
        public HueChangePanel owner;

        /// <summary>
        /// Slot of this row in the owner's lists. RelayoutRows rewrites it after a removal so that
        /// edits and deletes address the right entry.
        /// </summary>
        public int Index
        {
            get { return index; }
            set { index = value; }
        }

        /// <summary>
        /// The layout is loaded before Init because Init writes to the spin controls and checkbox
        /// found in onCreated.
        /// </summary>
        public static HueChangeRow Create(HueChange change, int rowIndex, HueChangePanel panel)
        {
            var c = Game2.Windows.createAsControl<HueChangeRow>("ColoringComponent");
            c.loadFromFile(componentPath);
            c.Init(change, rowIndex, panel);
            return c;
        }

        private void Init(HueChange change, int rowIndex, HueChangePanel panel)
        {
            hueChange = change;
            index = rowIndex;
            owner = panel;

            fromHueSpin.setValue(change.myHueRange.x, false);
            rangeSpin.setValue(change.myHueRange.y, false);
            aaSpin.setValue(change.myHueRange.z, false);

            toHueSpin.setValue(change.myHueRangeColors.x, false);
            saturationSpin.setValue(change.myHueRangeColors.y, false);
            brightnessSpin.setValue(change.myHueRangeColors.z, false);
            alphaSpin.setValue(change.myHueRangeColors.w, false);

            // The checkbox is inverted: checked means the entry is inactive.
            disableCheckbox.setChecked(!change.myIsActive);
        }

        protected override void onCreated()
        {
            base.onCreated();
            fromHueSpin = getChildByName<NISpinControl>("FromHueSpinControl");
            toHueSpin = getChildByName<NISpinControl>("ToHueSpinControl");
            rangeSpin = getChildByName<NISpinControl>("RangeSpinControl");
            aaSpin = getChildByName<NISpinControl>("AASpinControl");

            saturationSpin = getChildByName<NISpinControl>("SaturationMultiplierSpinControl");
            brightnessSpin = getChildByName<NISpinControl>("BrightnessMultiplierSpinControl");
            alphaSpin = getChildByName<NISpinControl>("AlphaMultiplierSpinControl");

            fromColorPickerButton = getChildByName<NIButton>("FromColorPickerButton");
            toColorPickerButton = getChildByName<NIButton>("ToColorPickerButton");

            fromPipetteButton = getChildByName<NIButton>("FromPipetteButton");
            toPipetteButton = getChildByName<NIButton>("ToPipetteButton");

            deleteButton = getChildByName<NIButtonMesh>("DeleteButton");

            disableCheckbox = getChildByName<NICheckbox>("DisableColoringCheck");

            fromHueSpin.setOnValueChangeDelegate(new NISpinControl.OnValueChangeDelegate(OnFromHueChange));
            rangeSpin.setOnValueChangeDelegate(new NISpinControl.OnValueChangeDelegate(OnRangeHueChange));
            aaSpin.setOnValueChangeDelegate(new NISpinControl.OnValueChangeDelegate(OnAAHueChange));
            disableCheckbox.addListener(OnDisableCheck);

            toHueSpin.setOnValueChangeDelegate(new NISpinControl.OnValueChangeDelegate(OnToHueChange));
            saturationSpin.setOnValueChangeDelegate(new NISpinControl.OnValueChangeDelegate(OnSaturationChange));
            brightnessSpin.setOnValueChangeDelegate(new NISpinControl.OnValueChangeDelegate(OnBrightnessChange));
            alphaSpin.setOnValueChangeDelegate(new NISpinControl.OnValueChangeDelegate(OnAlphaChange));

            fromColorPickerButton.addListener(OnFromColorPickerClick);
            toColorPickerButton.addListener(OnToColorPickerClick);

            fromPipetteButton.addListener(OnFromPipetteClick);
            toPipetteButton.addListener(OnToPipetteClick);

            deleteButton.addListener(OnDeleteClick);
        }

        /// <summary>
        /// Maps a 0..1 HSV saturation or brightness to the -100..100 multiplier scale: 0 gives
        /// -100, 0.5 gives 0 and 0.75 gives 50. MultiplierToColorValue reverses it, so -100 maps
        /// back to 0 and 100 to 1.
        /// </summary>
        private static float ColorValueToMultiplier(float value)
        {
            if (value < .5)
                return (.5f - value) * -200f;
            return (value - .5f) * 200f;
        }

        private static float MultiplierToColorValue(float value)
        {
            return value / 200f + .5f;
        }


        /// <summary>
        /// Returns the hue in degrees of the texel under the mouse on the chosen hit, or 0 when
        /// there is no hit, no renderer, no Texture2D, an unreadable texture or a fully transparent
        /// pixel.
        /// </summary>
        public static float PickHueFromScreen()
        {
            var camera = Game2.GameCamera();
            var ray = camera.ScreenPointToRay(WindowManager.getMousePoint());
            var count = Physics.RaycastNonAlloc(ray, raycastHits, float.PositiveInfinity);

            RaycastHit hit = new RaycastHit();
            if (count > 0)
            {
                hit = raycastHits[0];
                // Among all hits, keeps the one with the smallest world z value.
                var zIndex = float.PositiveInfinity;
                for (int i = 0; i < count; i++)
                {
                    var h = raycastHits[i];
                    if (zIndex > h.point.z)
                    {
                        hit = h;
                        zIndex = h.point.z;
                    }
                }
            }
            // With no hits, hit keeps its default value and its transform is null.
            if (hit.transform == null) return 0f;
            var renderer = hit.transform.GetComponent<Renderer>();
            if (renderer != null)
            {
                var texture = renderer.sharedMaterial.mainTexture as Texture2D;
                if (texture != null)
                {
                    // textureCoord runs 0..1, so scaling by the texture size gives a pixel: (0.5,
                    // 0.25) on a 256 by 128 texture reads pixel (128, 32).
                    var pixelUV = hit.textureCoord;
                    pixelUV.x *= texture.width;
                    pixelUV.y *= texture.height;

                    // GetPixel raises UnityException for textures not marked readable; that case
                    // falls through to 0.
                    try
                    {
                        var color = texture.GetPixel((int)pixelUV.x, (int)pixelUV.y);

                        if (color.a > 0f)
                            return ColorUtil.rgb2hsv(color).x * 360f;
                    }
                    catch (UnityException)
                    {
                    }
                }
            }
            return 0f;
        }
        /// <summary>
        /// Each spin handler writes one field of hueChange and hands the whole entry to the owner,
        /// which stores it at index and pushes the full list to the renderer.
        /// </summary>
        private void OnFromHueChange(float value)
        {
            hueChange.myHueRange.x = value;
            owner.updateHueChange(hueChange, index);
        }

        private void OnRangeHueChange(float value)
        {
            hueChange.myHueRange.y = value;
            owner.updateHueChange(hueChange, index);
        }
        private void OnAAHueChange(float value)
        {
            hueChange.myHueRange.z = value;
            owner.updateHueChange(hueChange, index);
        }
        /// <summary>
        /// Checked means disabled, so the active flag is the inverse of the checkbox state.
        /// </summary>
        private void OnDisableCheck(NIButtonBase button)
        {
            hueChange.myIsActive = !disableCheckbox.isChecked();
            owner.updateHueChange(hueChange, index);
        }
        private void OnToHueChange(float value)
        {
            hueChange.myHueRangeColors.x = value;
            owner.updateHueChange(hueChange, index);
        }
        private void OnSaturationChange(float value)
        {
            hueChange.myHueRangeColors.y = value;
            owner.updateHueChange(hueChange, index);
        }

        private void OnBrightnessChange(float value)
        {
            hueChange.myHueRangeColors.z = value;
            owner.updateHueChange(hueChange, index);
        }
        private void OnAlphaChange(float value)
        {
            hueChange.myHueRangeColors.w = value;
            owner.updateHueChange(hueChange, index);
        }

        /// <summary>
        /// Opens the picker on the current from hue at full saturation and half value; only the hue
        /// of the chosen color is kept.
        /// </summary>
        private void OnFromColorPickerClick(NIButtonBase button)
        {
            var color = ColorUtil.hsv2rgb(fromHueSpin.getValue() / 360f, 1f, .5f);
            ColorPickerWindow.create(color, OnFromColorReady);
        }

        private void OnFromColorReady(Color color)
        {
            // Unlike OnToColorReady, this writes nothing to hueChange and passes true to setValue.
            fromHueSpin.setValue(ColorUtil.rgb2hsv(color).x * 360f, true);
        }

        /// <summary>
        /// Builds the picker's start color from the to hue plus the saturation and brightness
        /// multipliers mapped back to 0..1.
        /// </summary>
        private void OnToColorPickerClick(NIButtonBase button)
        {
            var hue = toHueSpin.getValue() / 360f;
            var saturation = MultiplierToColorValue(saturationSpin.getValue());
            var brightness = MultiplierToColorValue(brightnessSpin.getValue());

            var color = ColorUtil.hsv2rgb(hue, saturation, brightness);

            ColorPickerWindow.create(color, OnToColorReady);
        }


        /// <summary>
        /// Writes hue, saturation, brightness and alpha of the picked color into the entry, sets
        /// all four spins with false, then sends the entry to the owner once.
        /// </summary>
        private void OnToColorReady(Color color)
        {
            var hsv = (Vector3)ColorUtil.rgb2hsv(color);

            hueChange.myHueRangeColors.x = hsv.x * 360f;
            hueChange.myHueRangeColors.y = ColorValueToMultiplier(hsv.y);
            hueChange.myHueRangeColors.z = ColorValueToMultiplier(hsv.z);
            hueChange.myHueRangeColors.w = color.a * 100f;

            toHueSpin.setValue(hueChange.myHueRangeColors.x, false);
            saturationSpin.setValue(hueChange.myHueRangeColors.y, false);
            brightnessSpin.setValue(hueChange.myHueRangeColors.z, false);
            alphaSpin.setValue(hueChange.myHueRangeColors.w, false);

            owner.updateHueChange(hueChange, index);
        }
        /// <summary>
        /// Both pipettes keep their job and click listener in these shared fields, so starting a
        /// second pipette replaces the first one's handles.
        /// </summary>
        private Job pipetteJob;
        /// <summary>
        /// Unfreezes entities, turns on the level editor's picking mode, adds a repeating job that
        /// previews the hue under the mouse, and listens for mouse clicks.
        /// </summary>
        void OnFromPipetteClick(NIButtonBase button)
        {
            global::Game.LayerManager.UnfreezeAllEntities();
            global::Game.DebugTools.GetLevelEditor().SetPickingMode(true);
            pipetteJob = Game2.UpdateLoop.AddJob(40, ReadPixelsFromFromPipette, "PipetteJob", true, 0);
            clickListener = Game2.Events.registerListener<MouseClickEvent>(OnFromPipetteMouseClick);
        }

        void ReadPixelsFromFromPipette()
        {
            // Preview sample, set with false and not written to hueChange.
            fromHueSpin.setValue(PickHueFromScreen(), false);
        }
        private ni.events.IListenerHolder clickListener;
        void OnFromPipetteMouseClick(MouseClickEvent clickEvent)
        {
            // Other clicks leave the job and listener running. A left click removes the job, sets
            // the final sample with true, reloads layer settings and stops listening.
            if (clickEvent.isLeftButtonClick)
            {
                Game2.UpdateLoop.RemoveJob(pipetteJob);
                fromHueSpin.setValue(PickHueFromScreen(), true);
                global::Game.LayerManager.LoadLayerSettings();
                clickListener.unlisten();
            }
        }
        /// <summary>
        /// Same sequence as the from pipette, aimed at the to hue spin.
        /// </summary>
        void OnToPipetteClick(NIButtonBase button)
        {
            global::Game.LayerManager.UnfreezeAllEntities();
            global::Game.DebugTools.GetLevelEditor().SetPickingMode(true);
            pipetteJob = Game2.UpdateLoop.AddJob(40, ReadPixelsFromToPipette, "PipetteJob", true, 0);
            clickListener = Game2.Events.registerListener<MouseClickEvent>(OnToPipetteMouseClick);
        }

        void ReadPixelsFromToPipette()
        {
            toHueSpin.setValue(PickHueFromScreen(), false);
        }
        void OnToPipetteMouseClick(MouseClickEvent clickEvent)
        {
            if (clickEvent.isLeftButtonClick)
            {
                Game2.UpdateLoop.RemoveJob(pipetteJob);
                toHueSpin.setValue(PickHueFromScreen(), true);

                global::Game.LayerManager.LoadLayerSettings();

                clickListener.unlisten();
            }
        }

        /// <summary>
        /// The owner removes the entry at this row's index and destroys the row.
        /// </summary>
        private void OnDeleteClick(NIButtonBaseMesh button)
        {
            owner.RemoveHueChange(index);
        }
    }
}
