/*
 * Wraps a TextMeshPro TMP_InputField that is built at runtime on its own screen-space overlay
 * canvas parented under this object. onCreated assembles canvas, field with Image background,
 * masking viewport and text, sizes them, hooks end-edit and value-change callbacks and schedules
 * focus. Each update, onUpdateEvent maps the object's world position to canvas coordinates and
 * sets Game2.DevMode while the field is focused; ending the edit clears it. setFontStyle resolves
 * a named style to its SDF font asset, and outline, glow and underlay settings go into a material
 * copy owned by this instance. Serialization saves text, style, alignment, position, size and
 * optional extras.
 */
using TMPro;
using ni.serialization;
using UnityEngine;
using ni.utils.str;
using ni.game.based;
using System;
using ni.events;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Application;
using App.Events;
using App.Trees;
using Callbacks;
using EditorEvents;

namespace ni.game.based.ui {

	public class InputFieldObject : BaseObject {

		/// <summary>
		/// Read only by setFontStyle, so a changed alignment takes effect at the next setFontStyle
		/// call.
		/// </summary>
		public TextAlignmentOptions myAlignment = TextAlignmentOptions.TopLeft;
		public NamedStyle FontStyle = new NamedStyle("FontStyleEnum");

		private TMP_InputField myTMPInputField;
		private GameObject myTextViewport;
		private TextMeshProUGUI myTextComponent;

		private TMP_FontAsset myFontAsset;
		/// <summary>
		/// Name of the last style looked up; the style and font asset are fetched again only when
		/// the name differs.
		/// </summary>
		private string myOldFontStyle = string.Empty;

		/// <summary>
		/// Created by the first setOutline, setUnderlay or setGlow call as a copy of the font's
		/// shared material, so that effect settings change only this field's text.
		/// </summary>
		private Material myOwnMaterial;

		private GameObject myCanvas;
		/// <summary>
		/// Only stored and restored here; written out only when above zero.
		/// </summary>
		public int myFitToWidth;
		/// <summary>
		/// Used as the background Image alpha in onCreated; saved only when below 1.
		/// </summary>
		private float myBackAlpha = 1.0f;

		private FontStyleData myFontStyle;

		/// <summary>
		/// Layout values: onCreated reads them, _unSerializeImpl loads them and serialize refreshes
		/// them from the live transforms.
		/// </summary>
		private float myX;
		private float myY;
		private float myWidth = 160;
		private float myHeight = 30;

		private Callback myOnEndEditDelegate;
		private Callback myOnValueChangedDelegate;

		private GameObject inputFieldGO;
		protected override void onCreated() {
			// Required for onUpdateEvent to run and keep the field at the object's screen
			// position.
			registerForUpdates();

			// Create a canvas
			myCanvas = new GameObject("Canvas");
			myCanvas.transform.parent = transform;
			// An overlay canvas draws in screen space independently of the camera, which is why
			// onUpdateEvent maps the position manually every frame.
			myCanvas.AddComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;
			myCanvas.AddComponent<CanvasScaler>();
			myCanvas.AddComponent<GraphicRaycaster>();

			// Create the InputField GameObject.
			inputFieldGO = new GameObject("InputField", typeof(RectTransform));
			inputFieldGO.transform.SetParent(myCanvas.transform);
			myTMPInputField = inputFieldGO.AddComponent<TMP_InputField>();
			var image = inputFieldGO.AddComponent<Image>();
			var color = image.color;
			color.a = myBackAlpha;
			image.color = color;

			// Create the Text Viewport GameObject.
			myTextViewport = new GameObject("Viewport", typeof(RectTransform));
			myTextViewport.gameObject.transform.SetParent(myTMPInputField.transform);
			// Clips the text to the viewport rectangle.
			myTextViewport.AddComponent<RectMask2D>();
			myTMPInputField.textViewport = (RectTransform)myTextViewport.transform;

			// Create the Text GameObject.
			GameObject textGo = new GameObject("Text");
			textGo.transform.SetParent(myTextViewport.transform);
			myTextComponent = textGo.AddComponent<TextMeshProUGUI>();
			myTMPInputField.textComponent = myTextComponent;

			// Set text position
			RectTransform canvasTransform = (RectTransform) myCanvas.transform;
			transform.localPosition = new Vector3(myX, myY);
			// Initial placement from the window coordinates, with y negated and offset by half the
			// canvas size; onUpdateEvent overwrites it from the next update on.
			myTMPInputField.transform.position = new Vector2(getWindowX() + canvasTransform.sizeDelta.x/2, -1 * getWindowY() + canvasTransform.sizeDelta.y/2);

			// Set the size of the input field
			setSize(myWidth, myHeight);

			// Clears DevMode, which onUpdateEvent sets to true while the field is focused, and
			// then calls the optional callback.
			myTMPInputField.onEndEdit.AddListener(evt => {
				Game2.DevMode = false;
				if (myOnEndEditDelegate != null) {
					myOnEndEditDelegate();
				}
			});
			myTMPInputField.onValueChanged.AddListener(evt => {
				if (myOnValueChangedDelegate != null) {
					myOnValueChangedDelegate();
				}
			});

			setFocus();
		}

		public void setFocus() {
			// Runs after a delay through the update loop. The null check covers a field that is
			// gone by then. Selecting the object and then sending a pointer click puts the field
			// into editing mode.
			Game2.UpdateLoop.CallDelayed(100, () => {
				if (myTMPInputField != null) {
					var currentEventSystem = EventSystem.current;
					currentEventSystem.SetSelectedGameObject(myTMPInputField.gameObject, null);
					myTMPInputField.OnPointerClick(new PointerEventData(currentEventSystem));
				}
			}, "SetFocus", false, 0);
		}

		/// <summary>
		/// Field, viewport and text share one size, so the mask and the text area always match the
		/// field's outline.
		/// </summary>
		public void setSize(float width, float height) {
			((RectTransform)myTMPInputField.transform).sizeDelta = new Vector2(width, height);
			((RectTransform)myTextViewport.transform).sizeDelta = new Vector2(width, height);
			((RectTransform)myTextComponent.transform).sizeDelta = new Vector2(width, height);
		}

		public void setPivot(Vector2 pivot) {
			((RectTransform)myTMPInputField.transform).pivot = pivot;
		}

		protected override void onUpdateEvent() {
			base.onUpdateEvent();

			// The world point of the screen's top-right corner, scaled by 100; the ratios
			// Screen.width / size.x and Screen.height / size.y below convert the object's
			// position, scaled the same way, into screen units.
			Vector3 size = Game2.GameCamera().ScreenToWorldPoint(new Vector3(Screen.width, Screen.height)) * 100;
			Vector2 volume = ((RectTransform)myCanvas.transform).sizeDelta;
			Vector3 pos = transform.position;
			myTMPInputField.transform.position = new Vector2(pos.x * 100 * (Screen.width / size.x)/2 + volume.x / 2, pos.y * 100 * (Screen.height / size.y)/2 + volume.y / 2);
			// DevMode is only ever set to true here; the onEndEdit listener is what turns it off.
			if (myTMPInputField.isFocused) {
				Game2.DevMode = myTMPInputField.isFocused;
			}
		}

		public bool Interactable {
			get { return myTMPInputField.interactable; } set { myTMPInputField.interactable = value; }
		}

		public override void serialize(JsonSerializer serializer) {
			base.serialize(serializer);

			serializer.add("text", myTMPInputField.text);
			serializer.add("fontStyle", FontStyle.String);
			serializer.add("alignment", myAlignment.ToString());
			RectTransform transformer = (RectTransform)myTMPInputField.transform;
			// Refreshes the cached layout from the live transforms, so a saved object reproduces
			// its current position and size rather than its initial ones.
			myX = transform.localPosition.x;
			myY = transform.localPosition.y;
			myWidth = transformer.sizeDelta.x;
			myHeight = transformer.sizeDelta.y;
			if (myBackAlpha < 1.0f) {
				serializer.add("backAlpha", myBackAlpha);
			}
			serializer.add("myX", myX);
			serializer.add("myY", myY);
			serializer.add("myWidth", myWidth);
			serializer.add("myHeight", myHeight);
			if (myFitToWidth > 0) {
				serializer.add("fitToWidth", myFitToWidth);
			}
		}

		/// <summary>
		/// The fields are read before onCreated because onCreated uses the position, size and
		/// alpha. Style and text are applied after it because they need the field. Enum.Parse
		/// throws if the stored alignment is not a TextAlignmentOptions name.
		/// </summary>
		protected override void _unSerializeImpl(JsonSerializer serializer, bool callOnCreate) {
			base._unSerializeImpl(serializer, false);
			FontStyle.String = serializer.getString("fontStyle", "");
			myAlignment = (TextAlignmentOptions) Enum.Parse(typeof(TextAlignmentOptions), serializer.getStr("alignment").String);
			myFitToWidth = serializer.getInt("fitToWidth", 0);
			myX = serializer.getFloat("myX", 0);
			myY = serializer.getFloat("myY", 0);
			myBackAlpha= serializer.getFloat("backAlpha", 1.0f);
			myWidth = serializer.getFloat("myWidth", 160);
			myHeight = serializer.getFloat("myHeight", 30);
			if (callOnCreate) {
				onCreated();
			}
			setFontStyle(FontStyle.String);
			setText(serializer.getString("text", ""));
		}

		// ===============================================================================
		// PUBLIC API
		// ===============================================================================
		/// <summary>
		/// Sets the text.
		/// </summary>
		/// <param name="text">Text.</param>
		public void setText(string text) {
			myTMPInputField.text = text;
		}

		/// <summary>
		/// Gets the text.
		/// </summary>
		/// <returns>The text.</returns>
		public string getText() {
			return myTMPInputField.text;
		}

	    /// <summary>
	    /// Set default text limit
	    /// </summary>
	    /// <param name="length0"></param>
	    public void setCharacterLimit(int length0) {
	        myTMPInputField.characterLimit = length0;
	    }

		/// <summary>
		/// Determines whether specified char exists in font
		/// </summary>
		/// <param name="c">Char</param>
		/// <returns>true if character exists or false if not</returns>
		public bool isCharExistsInFont(char c) {
			return myTMPInputField.textComponent.font.HasCharacter(c);
		}

		/// <summary>
		/// Gets the font asset by name.
		/// </summary>
		/// <returns>The font asset by name.</returns>
		/// <param name="fontName">Font name.</param>
		public static TMP_FontAsset getFontAssetByName(Str fontName) {
			TMP_FontAsset font = null;
			// Returns null when the profile has no handle for the path Fonts/FontAssets/ plus the
			// name.
			ResourceHandle<TMP_FontAsset> maybeFont = Game2.Profile.GetAsset<TMP_FontAsset>(Str.create("Fonts/FontAssets/" + fontName.String));
			if (maybeFont != null) {
				font =  maybeFont.Asset();
			}
			return font;
		}

		/// <summary>
		/// Sets the font style.
		/// </summary>
		/// <param name="fontStyle">Font style.</param>
		public void setFontStyle(string fontStyle, int fontSize = 0) {
			// A fontSize of 0 uses the style's size; any other value sets both the field's point
			// size and the text's font size. Outline is applied only when the style's width is
			// above 0 and is otherwise left as it was. Glow and underlay have their keyword
			// disabled when off. Auto-sizing and word wrapping are always turned off.
			FontStyle.String = fontStyle;
			if (fontStyle != myOldFontStyle) {
				myOldFontStyle = fontStyle;
				myFontStyle = Game2.FontStyles.GetFontStyleByName(Str.create(fontStyle));
				// The style's font asset name plus " SDF" names the TextMeshPro asset to load.
				myFontAsset = InputFieldObject.getFontAssetByName(Str.create(myFontStyle.FontAsset.name + " SDF"));
			}

			myTMPInputField.fontAsset = myFontAsset;
			myTMPInputField.textComponent.font = myFontAsset;
			myTMPInputField.textComponent.color = myFontStyle.TextColor;
			if (fontSize == 0) {
				myTMPInputField.pointSize = myFontStyle.FontSize;
			} else {
				myTMPInputField.pointSize = fontSize;
				myTextComponent.fontSize = fontSize;
			}
			transform.localScale = new Vector3(1, 1, 1);
			if (myFontStyle.OutlineWidth > 0) {
				setOutline(myFontStyle.OutlineColor, myFontStyle.OutlineWidth);
			}
			if (myFontStyle.GlowEnabled) {
				setGlow(myFontStyle.GlowColor, myFontStyle.GlowOffset, myFontStyle.GlowInner, myFontStyle.GlowOuter, myFontStyle.GlowPower);
			} else {
				// This disables the keyword on whichever material is shared: this instance's copy
				// if one exists, otherwise the font's shared material.
				myTMPInputField.textComponent.fontSharedMaterial.DisableKeyword("GLOW_ON");
			}
			if (myFontStyle.UnderlayEnabled) {
				setUnderlay(myFontStyle.UnderlayColor, myFontStyle.UnderlayOffsetX, myFontStyle.UnderlayOffsetY, myFontStyle.UnderlayDilate, myFontStyle.UnderlaySoftness);
			} else {
				myTMPInputField.textComponent.fontSharedMaterial.DisableKeyword("UNDERLAY_ON");
			}
			myTMPInputField.textComponent.alignment = myAlignment;
			myTMPInputField.textComponent.fontStyle = (TMPro.FontStyles)myFontStyle.FontStyle;
			myTMPInputField.textComponent.enableAutoSizing = false;
			myTMPInputField.textComponent.autoSizeTextContainer = false;
			myTMPInputField.textComponent.enableWordWrapping = false;
		}

		public void setOnEndEditDelegate(Callback onEndEditDelegate) {
			myOnEndEditDelegate = onEndEditDelegate;
		}

		public void setOnValueChangedDelegate(Callback onValueChangedDelegate) {
			myOnValueChangedDelegate = onValueChangedDelegate;
		}

		/// <summary>
		/// Sets the outline.
		/// </summary>
		/// <param name="color">Color.</param>
		/// <param name="width">Width.</param>
		public void setOutline(Color color, float width) {
			// The copy is made once; later calls reuse it, so all effects accumulate on one
			// material.
			if (myOwnMaterial == null) {
				myOwnMaterial = new Material(myTMPInputField.textComponent.fontSharedMaterial);
				myTMPInputField.textComponent.fontSharedMaterial = myOwnMaterial;
			}
			myOwnMaterial.SetColor("_OutlineColor", color);
			myOwnMaterial.SetFloat("_OutlineWidth", width);
		}

		/// <summary>
		/// Sets the underlay.
		/// </summary>
		/// <param name="color">Color.</param>
		/// <param name="offsetX">Offset x.</param>
		/// <param name="offsetY">Offset y.</param>
		/// <param name="dilate">Dilate.</param>
		/// <param name="softness">Softness.</param>
		public void setUnderlay(Color color, float offsetX, float offsetY, float dilate, float softness) {
			if (myOwnMaterial == null) {
				myOwnMaterial = new Material(myTMPInputField.textComponent.fontSharedMaterial);
				myTMPInputField.textComponent.fontSharedMaterial = myOwnMaterial;
			}
			myOwnMaterial.EnableKeyword("UNDERLAY_ON");
			myOwnMaterial.SetColor("_UnderlayColor", color);
			myOwnMaterial.SetFloat("_UnderlayOffsetX", offsetX);
			myOwnMaterial.SetFloat("_UnderlayOffsetY", offsetY);
			myOwnMaterial.SetFloat("_UnderlayDilate", dilate);
			myOwnMaterial.SetFloat("_UnderlaySoftness", softness);
			// Recomputes the mesh padding so the underlay offset and dilation are not clipped.
			myTMPInputField.textComponent.UpdateMeshPadding();
		}

		/// <summary>
		/// Sets the glow.
		/// </summary>
		/// <param name="color">Color.</param>
		/// <param name="offset">Offset.</param>
		/// <param name="inner">Inner.</param>
		/// <param name="outer">Outer.</param>
		/// <param name="power">Power.</param>
		public void setGlow(Color color, float offset, float inner, float outer, float power) {
			if (myOwnMaterial == null) {
				myOwnMaterial = new Material(myTMPInputField.textComponent.fontSharedMaterial);
				myTMPInputField.textComponent.fontSharedMaterial = myOwnMaterial;
			}
			myOwnMaterial.EnableKeyword("GLOW_ON");
			myOwnMaterial.SetColor("_GlowColor", color);
			myOwnMaterial.SetFloat("_GlowOffset", offset);
			myOwnMaterial.SetFloat("_GlowInner", inner);
			myOwnMaterial.SetFloat("_GlowOuter", outer);
			myOwnMaterial.SetFloat("_GlowPower", power);
			// Padding is updated here as well, because the glow extends beyond the glyph outlines.
			myTMPInputField.textComponent.UpdateMeshPadding();
		}
	}
}
