/*
 * Binds one renderer's colour, blending and tiling settings to editor controls and writes every
 * edit straight back to that renderer. onCreated loads the layout, looks up each child control by
 * name and wires it to a handler. LoadFromContext then takes a RendererHolder and a target object
 * from the entity's components and copies their current values into the controls. Each handler
 * combines the changed value with the other controls' current values, writes the result into the
 * shared rendererHolder and calls updateShader. Colour can be edited two ways, as
 * hue/saturation/lightness/alpha and as red/green/blue/alpha, and each set of spins feeds its own
 * setter on the holder.
 */
using Application;
using Game;
using ni.animation;
using ni.game.based;
using ni.game.based.ui;
using ni.ui;
using ni.utils.str;
using Gameplay;
using Behaviours;
using EditorEvents;
using UnityEngine;
namespace Editor.Panels {
    public class  RendererPanel : FoldablePanel {
        private static readonly Str layoutPath = Str.create("Data/Windows/EditorRendererComponentPanel");
        private NISpinControl hueSpin;
        private NISpinControl saturationSpin;
        private NISpinControl lightnessSpin;
        private NISpinControl alphaSpin;
        private NISpinControl redSpin;
        private NISpinControl greenSpin;
        private NISpinControl blueSpin;
        private NISpinControl rgbAlphaSpin;
        private NIButton colorPickerButton;
        private NICheckbox blendingCheckbox;
        private DropDownListMesh srcModeList;
        private DropDownListMesh dstModeList;
        private NICheckbox tilingCheckbox;
        private NISpinControl tilingScaleXSpin;
        private NISpinControl tilingScaleYSpin;
        /// <summary>
        /// Static, so one colour picker window is shared by every instance of this panel; reset
        /// destroys it and clears the reference.
        /// </summary>
        private static PrefabObject colorPicker;
        /// <summary>
        /// Set only by LoadFromContext, and used by onTilingChanged to refresh the collider.
        /// </summary>
        private BaseObject targetObject;
        /// <summary>
        /// Null until a successful LoadFromContext and again after reset. The spin handlers and
        /// GetWidth check it, while the picker, blending and mode handlers use it directly.
        /// </summary>
        private RendererHolder rendererHolder;
        protected override void onCreated () {
            componentName = "RendererComponent";
            // The window has to be created, loaded and attached before base.onCreated and before
            // any getChildByName lookup, because the controls come from the loaded layout.
            windowPanel = Game2.Windows.createAsControl <UIWindowBaseObject> (componentName);
            windowPanel.loadFromFile (layoutPath);
            addChild (windowPanel, Vector3.zero, false);
            base.onCreated ();
            hueSpin = getChildByName <NISpinControl> ("HueSpinControl");
            saturationSpin = getChildByName <NISpinControl> ("SaturationSpinControl");
            lightnessSpin = getChildByName <NISpinControl> ("LightnessSpinControl");
            alphaSpin = getChildByName <NISpinControl> ("AlphaSpinControl");
            redSpin = getChildByName <NISpinControl> ("RedSpinControl");
            greenSpin = getChildByName <NISpinControl> ("GreenSpinControl");
            blueSpin = getChildByName <NISpinControl> ("BlueSpinControl");
            rgbAlphaSpin = getChildByName <NISpinControl> ("RGBAlphaSpinControl");
            colorPickerButton = getChildByName <NIButton> ("ColorPickerButton");
            blendingCheckbox = getChildByName <NICheckbox> ("BlendingCheckbox");
            srcModeList = getChildByName <DropDownListMesh> ("SrcModeList");
            dstModeList = getChildByName <DropDownListMesh> ("DstModeList");
            tilingCheckbox = getChildByName <NICheckbox> ("EnableTilingCheckbox");
            tilingScaleXSpin = getChildByName <NISpinControl> ("TilingScaleXSpinControl");
            tilingScaleYSpin = getChildByName <NISpinControl> ("TilingScaleYSpinControl");
            hueSpin.setOnValueChangeDelegate (onHueChanged);
            saturationSpin.setOnValueChangeDelegate (onSaturationChanged);
            lightnessSpin.setOnValueChangeDelegate (onLightnessChanged);
            alphaSpin.setOnValueChangeDelegate (onAlphaChanged);
            redSpin.setOnValueChangeDelegate (onRedChanged);
            greenSpin.setOnValueChangeDelegate (onGreenChanged);
            blueSpin.setOnValueChangeDelegate (onBlueChanged);
            rgbAlphaSpin.setOnValueChangeDelegate (onRGBAlphaChanged);
            // Clearing first guarantees the picker button carries only this one listener.
            colorPickerButton.removeAllListeners ();
            colorPickerButton.addListener (onShowColorPickerWindow);
            blendingCheckbox.addListener (onBlendingPressed);
            srcModeList.setOnSelectItemDelegate (onSelectSrcMode);
            dstModeList.setOnSelectItemDelegate (onSelectDstMode);
            // Both lists are filled from the same BlendingFactors.Factors. A name chosen in either
            // list maps back to a factor index with getFactorIndex, and LoadFromContext maps
            // indices back to names with getFactorName.
            srcModeList.initialize (BlendingFactors.Factors);
            dstModeList.initialize (BlendingFactors.Factors);
            tilingCheckbox.addListener (onTilingChanged);
            tilingScaleXSpin.setOnValueChangeDelegate (onTilingScaleXChanged);
            tilingScaleYSpin.setOnValueChangeDelegate (onTilingScaleYChanged);
        }

        /// <summary>
        /// Forgets the edited entity and closes any open colour picker. After this the spin
        /// handlers do nothing until LoadFromContext runs again.
        /// </summary>
        public override void reset () {
            base.reset ();
            targetObject = null;
            rendererHolder = null;
            if (colorPicker != null) {
                colorPicker.destroyPrefabInstance ();
                colorPicker = null;
            }
        }

        /// <summary>
        /// Returns false, leaving the previous target in place, when the entity lacks either
        /// component, the transform has no target, or the colour settings have no renderer. Target
        /// and renderer are stored before the fold check, so a folded panel still tracks the entity
        /// and returns true without refreshing any control.
        /// </summary>
        public bool LoadFromContext (EntityHandle entity) {
            RendererColorSettings colorSettings = entity.a <RendererColorSettings> (RendererColorSettings.dpi);
            TransformComponent transformComponent = entity.a <TransformComponent> (TransformComponent.TransformComponentTypeId);
            if (colorSettings == null || transformComponent == null || transformComponent.Target () == null || colorSettings.Renderer == null) {
                return false;
            }
            targetObject = transformComponent.Target ();
            rendererHolder = colorSettings.Renderer;
            if (UpdateFolded ()) {
                return true;
            }
            // The HSBA spins get their values through ColorValueConverter rather than plain
            // scaling; the matching From* calls in the handlers convert them back.
            Vector4 hsba = rendererHolder.getHSBA ();
            hueSpin.setValue (ColorValueConverter.ToHueInt (hsba.x), false);
            saturationSpin.setValue (ColorValueConverter.ToSaturationPercent (hsba.y), false);
            lightnessSpin.setValue (ColorValueConverter.ToLightnessPercent (hsba.z), false);
            alphaSpin.setValue (ColorValueConverter.ToAlphaPercent (hsba.w), false);
            // RGB channels are multiplied by 255 and alpha by 100 for display, so a stored red of
            // 0.5 shows as 127.5 and an alpha of 0.25 shows as 25.
            Vector4 rgbt = rendererHolder.getRGBT ();
            redSpin.setValue (rgbt.x * 255f, false);
            greenSpin.setValue (rgbt.y * 255f, false);
            blueSpin.setValue (rgbt.z * 255f, false);
            rgbAlphaSpin.setValue (rgbt.w * 100f, false);
            blendingCheckbox.setChecked (rendererHolder.IsBlending);
            srcModeList.setSelectedItem (BlendingFactors.getFactorName (rendererHolder.SrcMode));
            dstModeList.setSelectedItem (BlendingFactors.getFactorName (rendererHolder.DstMode));
            tilingCheckbox.setChecked (rendererHolder.isTiled ());
            tilingScaleXSpin.setValue (rendererHolder.getTilingScaleX (), false);
            tilingScaleYSpin.setValue (rendererHolder.getTilingScaleY (), false);
            return true;
        }

        /// <summary>
        /// Spins are made read-only, while buttons and checkboxes are disabled, so the flag is
        /// passed to setEnabled inverted.
        /// </summary>
        public override void OnVisibilityChanged (bool readOnly) {
            base.OnVisibilityChanged (readOnly);
            hueSpin.setReadOnly (readOnly);
            saturationSpin.setReadOnly (readOnly);
            lightnessSpin.setReadOnly (readOnly);
            alphaSpin.setReadOnly (readOnly);
            redSpin.setReadOnly (readOnly);
            greenSpin.setReadOnly (readOnly);
            blueSpin.setReadOnly (readOnly);
            rgbAlphaSpin.setReadOnly (readOnly);
            colorPickerButton.setEnabled (!readOnly);
            blendingCheckbox.setEnabled (!readOnly);
            srcModeList.setReadOnly (readOnly);
            dstModeList.setReadOnly (readOnly);
            tilingCheckbox.setEnabled (!readOnly);
            tilingScaleXSpin.setReadOnly (readOnly);
            tilingScaleYSpin.setReadOnly (readOnly);
        }

        /// <summary>
        /// Each HSBA handler rebuilds the full vector from the changed value plus the three other
        /// spins, because setHSBA takes all four components at once. Values are truncated to int
        /// before conversion, so a spin reading 45.7 contributes 45. After the shader update an
        /// EditorSignalEvent is fired.
        /// </summary>
        private void onHueChanged (float value) {
            if (rendererHolder != null) {
                float hue = ColorValueConverter.FromHueInt ((int) value);
                float saturation = ColorValueConverter.FromSaturationPercent ((int) saturationSpin.getValue ());
                float lightness = ColorValueConverter.FromLightnessPercent ((int) lightnessSpin.getValue ());
                float alpha = ColorValueConverter.FromAlphaPercent ((int) alphaSpin.getValue ());
                rendererHolder.setHSBA (new Vector4 (hue, saturation, lightness, alpha));
                rendererHolder.updateShader ();
                Game2.Events.fireEvent <EditorSignalEvent> (new EditorSignalEvent ());
            }
        }

        /// <summary>
        /// Same pattern as onHueChanged, with the new value in the saturation slot.
        /// </summary>
        private void onSaturationChanged (float value) {
            if (rendererHolder != null) {
                float hue = ColorValueConverter.FromHueInt ((int) hueSpin.getValue ());
                float saturation = ColorValueConverter.FromSaturationPercent ((int) value);
                float lightness = ColorValueConverter.FromLightnessPercent ((int) lightnessSpin.getValue ());
                float alpha = ColorValueConverter.FromAlphaPercent ((int) alphaSpin.getValue ());
                rendererHolder.setHSBA (new Vector4 (hue, saturation, lightness, alpha));
                rendererHolder.updateShader ();
                Game2.Events.fireEvent <EditorSignalEvent> (new EditorSignalEvent ());
            }
        }

        private void onLightnessChanged (float value) {
            if (rendererHolder != null) {
                float hue = ColorValueConverter.FromHueInt ((int) hueSpin.getValue ());
                float saturation = ColorValueConverter.FromSaturationPercent ((int) saturationSpin.getValue ());
                float lightness = ColorValueConverter.FromLightnessPercent ((int) value);
                float alpha = ColorValueConverter.FromAlphaPercent ((int) alphaSpin.getValue ());
                rendererHolder.setHSBA (new Vector4 (hue, saturation, lightness, alpha));
                rendererHolder.updateShader ();
                Game2.Events.fireEvent <EditorSignalEvent> (new EditorSignalEvent ());
            }
        }

        private void onAlphaChanged (float value) {
            if (rendererHolder != null) {
                float hue = ColorValueConverter.FromHueInt ((int) hueSpin.getValue ());
                float saturation = ColorValueConverter.FromSaturationPercent ((int) saturationSpin.getValue ());
                float lightness = ColorValueConverter.FromLightnessPercent ((int) lightnessSpin.getValue ());
                float alpha = ColorValueConverter.FromAlphaPercent ((int) value);
                rendererHolder.setHSBA (new Vector4 (hue, saturation, lightness, alpha));
                rendererHolder.updateShader ();
                Game2.Events.fireEvent <EditorSignalEvent> (new EditorSignalEvent ());
            }
        }

        /// <summary>
        /// RGB handlers also rebuild the whole vector, dividing channels by 255 and alpha by 100.
        /// For example, red 255, green 128, blue 0 and alpha 50 give (1, 0.502, 0, 0.5).
        /// </summary>
        private void onRedChanged (float value) {
            if (rendererHolder != null) {
                float red = value / 255f;
                float green = greenSpin.getValue () / 255f;
                float blue = blueSpin.getValue () / 255f;
                float alpha = rgbAlphaSpin.getValue () / 100f;
                rendererHolder.setRGBT (new Vector4 (red, green, blue, alpha));
                rendererHolder.updateShader ();
            }
        }

        private void onGreenChanged (float value) {
            if (rendererHolder != null) {
                float red = redSpin.getValue () / 255f;
                float green = value / 255f;
                float blue = blueSpin.getValue () / 255f;
                float alpha = rgbAlphaSpin.getValue () / 100f;
                rendererHolder.setRGBT (new Vector4 (red, green, blue, alpha));
                rendererHolder.updateShader ();
            }
        }

        private void onBlueChanged (float value) {
            if (rendererHolder != null) {
                float red = redSpin.getValue () / 255f;
                float green = greenSpin.getValue () / 255f;
                float blue = value / 255f;
                float alpha = rgbAlphaSpin.getValue () / 100f;
                rendererHolder.setRGBT (new Vector4 (red, green, blue, alpha));
                rendererHolder.updateShader ();
            }
        }

        private void onRGBAlphaChanged (float value) {
            if (rendererHolder != null) {
                float red = redSpin.getValue () / 255f;
                float green = greenSpin.getValue () / 255f;
                float blue = blueSpin.getValue () / 255f;
                float alpha = value / 100f;
                rendererHolder.setRGBT (new Vector4 (red, green, blue, alpha));
                rendererHolder.updateShader ();
            }
        }

        /// <summary>
        /// Opens the picker on the colour shown in the RGB spins, using the same divisors as the
        /// RGB handlers. The window is kept in the static field so reset can destroy it.
        /// </summary>
        private void onShowColorPickerWindow (NIButtonBase button) {
            colorPicker = ColorPickerWindow.create (new Color (redSpin.getValue () / 255f, greenSpin.getValue () / 255f, blueSpin.getValue () / 255f, rgbAlphaSpin.getValue () / 100f), onColorPicked);
        }

        /// <summary>
        /// Writes the picked colour to the renderer first, then mirrors it in the RGB spins,
        /// multiplying channels by 255 and alpha by 100.
        /// </summary>
        private void onColorPicked (Color color) {
            rendererHolder.setRGBT (new Vector4 (color.r, color.g, color.b, color.a));
            rendererHolder.updateShader ();
            redSpin.setValue (color.r * 255f, false);
            greenSpin.setValue (color.g * 255f, false);
            blueSpin.setValue (color.b * 255f, false);
            rgbAlphaSpin.setValue (color.a * 100f, false);
        }

        /// <summary>
        /// Copies the checkbox's state into the renderer's blending flag and rebuilds the shader.
        /// </summary>
        private void onBlendingPressed (NIButtonBase button) {
            rendererHolder.IsBlending = blendingCheckbox.isChecked ();
            rendererHolder.updateShader ();
        }

        /// <summary>
        /// Maps the selected name back to a factor index; onSelectDstMode does the same for the
        /// destination mode.
        /// </summary>
        private void onSelectSrcMode () {
            rendererHolder.SrcMode = BlendingFactors.getFactorIndex (srcModeList.getSelectedItem ());
            rendererHolder.updateShader ();
        }

        private void onSelectDstMode () {
            rendererHolder.DstMode = BlendingFactors.getFactorIndex (dstModeList.getSelectedItem ());
            rendererHolder.updateShader ();
        }

        /// <summary>
        /// Toggling tiling applies or removes it through GetWidth and then also has the target
        /// object update its collider; the scale handlers only call GetWidth.
        /// </summary>
        private void onTilingChanged (NIButtonBase button) {
            GetWidth ();
            if (targetObject != null) {
                targetObject.updateCollider ();
            }
        }

        private void onTilingScaleXChanged (float value) {
            GetWidth ();
        }

        private void onTilingScaleYChanged (float value) {
            GetWidth ();
        }

        /// <summary>
        /// Applies tiling with the two scale spin values, used as they are, when the tiling box is
        /// checked, and removes tiling otherwise. It then rebuilds the shader. Does nothing before
        /// a renderer is loaded.
        /// </summary>
        public void GetWidth () {
            if (rendererHolder != null) {
                if (tilingCheckbox.isChecked ()) {
                    rendererHolder.tiling (tilingScaleXSpin.getValue (), tilingScaleYSpin.getValue ());
                } else {
                    rendererHolder.resetTiling ();
                }
                rendererHolder.updateShader ();
            }
        }
    }
}
