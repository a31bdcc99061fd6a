/*
 * Displays text through a TextMeshPro component and sizes it to fit. setFontStyle loads a font
 * asset and a per-style material into static caches shared by every instance, then applies the
 * preset's color, size, outline, glow and underlay to that material. setText passes each line
 * through Game2.Platform.getString, optionally formats the result, and then fitToWidthAndHeight
 * sizes the rect transform. That size is either the fit value or the measured text bounds, and it
 * is pushed into the alignment holder's width and height variables. The object also serializes its
 * settings and greys out its colors on DarkenEvent.
 */
using System;
using App.Events;
using App.Trees;
using Application;
using Database;
using EditorEvents;
using ni.manuscript.expressions.functions;
using ni.serialization;
using ni.utils.color;
using ni.utils.math;
using ni.utils.str;
using TMPro;
using UnityEngine;

namespace ni.game.based.text
{
	public class TextObjectTMP:BaseObject
	{
		/// <summary>
		/// Built in onCreated with this object as its argument.
		/// </summary>
		public TextAlignmentRecord AlignmentApplier;

		public NamedStyle AlignmentList = new NamedStyle("TextAlignmentEnum");
		public NamedStyle FontStyle = new NamedStyle("FontStyleEnum");
		/// <summary>
		/// Preset loaded by setFontStyle; it is null until then, and _unSerializeImpl,
		/// onApplyModifications and darkenText read it only after setFontStyle has run.
		/// </summary>
		private FontStyleData myFontStyle;
		/// <summary>
		/// Static, so every instance shares it; keys are full asset names, including the " SDF"
		/// suffix that setFontStyle appends.
		/// </summary>
		private static readonly KeyValueMap<string, TMP_FontAsset> myFontAssets = new KeyValueMap<string, TMP_FontAsset>();
		/// <summary>
		/// Returns the cached asset, or else loads "Fonts/FontAssets/&lt;name&gt;" through the
		/// profile bundle and caches it. A null handle returns null and caches nothing, so the next
		/// call tries again.
		/// </summary>
		private static TMP_FontAsset getFontAssetByName(string fontName)
		{
			TMP_FontAsset fa = myFontAssets.get(fontName);
			if(fa == null)
			{
				Str path = Str.create("Fonts/FontAssets/" + fontName);
				ResourceHandle<TMP_FontAsset> handle = Game2.Profile.getBundle<TMP_FontAsset>(path);
				if(handle != null)
				{
					fa = handle.Asset();
					myFontAssets.add(fontName, fa);
					return fa;
				}
			}
			return fa;
		}

		private TextMeshPro myTextMesh;
		private TMP_FontAsset myFontAsset;
		/// <summary>
		/// Static and keyed by font style, so all objects with the same style share one Material,
		/// and outline, glow or underlay values set by any of them apply to the rest.
		/// </summary>
		private static readonly KeyValueMap<Str, Material> myMaterials = new KeyValueMap<Str, Material>();
		private Material myOwnMaterial;
		public int myFitToWidth;
		public int myFitToHeight;

		private Str myOldFontStyle = Str.Empty;
		private bool myIsDarkable = true;

		/// <summary>
		/// The first time a style is seen, copies whatever shared material the mesh holds at that
		/// moment and caches the copy. Returns true only when it created one; either way the mesh
		/// is pointed at the cached material.
		/// </summary>
		private bool createOwnMaterial(Str fontStyle)
		{
			myOwnMaterial = myMaterials.get(fontStyle);
			if(myOwnMaterial == null)
			{
				myOwnMaterial = new Material(getTextMesh().fontSharedMaterial);
				myMaterials.add(fontStyle, myOwnMaterial);
				getTextMesh().fontSharedMaterial = myOwnMaterial;
				return true;
			}
			getTextMesh().fontSharedMaterial = myOwnMaterial;
			return false;
		}

		/// <summary>
		/// Writes to myOwnMaterial, so createOwnMaterial must have run first. UpdateMeshPadding
		/// recomputes padding because outline values change the area drawn around each glyph.
		/// </summary>
		private void setOutline(Color color, float width, float softness = 0f, float thickness = 0f)
		{
			myOwnMaterial.SetColor(ShaderUtilities.ID_OutlineColor, color);
			myOwnMaterial.SetFloat(ShaderUtilities.ID_OutlineWidth, width);
			myOwnMaterial.SetFloat(ShaderUtilities.ID_OutlineSoftness, softness);
			myOwnMaterial.SetFloat("_OutlineThickness", thickness);
			getTextMesh().UpdateMeshPadding();
		}

		private void setFace(float dilate = 0, float softness = 0)
		{
			myOwnMaterial.SetFloat(ShaderUtilities.ID_FaceDilate, dilate);
			myOwnMaterial.SetFloat("_FaceSoftness", softness);
			getTextMesh().UpdateMeshPadding();
		}

		/// <summary>
		/// Only enables GLOW_ON; disabling is left to setFontStyle.
		/// </summary>
		private void setGlow(Color color, float offset, float inner, float outer, float power)
		{
			myOwnMaterial.EnableKeyword("GLOW_ON");
			myOwnMaterial.SetColor(ShaderUtilities.ID_GlowColor, color);
			myOwnMaterial.SetFloat(ShaderUtilities.ID_GlowOffset, offset);
			myOwnMaterial.SetFloat("_GlowInner", inner);
			myOwnMaterial.SetFloat(ShaderUtilities.ID_GlowOuter, outer);
			myOwnMaterial.SetFloat(ShaderUtilities.ID_GlowPower, power);
			getTextMesh().UpdateMeshPadding();
		}

		private void setUnderlay(Color color, float offsetX, float offsetY, float dilate, float softness)
		{
			myOwnMaterial.EnableKeyword("UNDERLAY_ON");
			myOwnMaterial.SetColor(ShaderUtilities.ID_UnderlayColor, color);
			myOwnMaterial.SetFloat(ShaderUtilities.ID_UnderlayOffsetX, offsetX);
			myOwnMaterial.SetFloat(ShaderUtilities.ID_UnderlayOffsetY, offsetY);
			myOwnMaterial.SetFloat(ShaderUtilities.ID_UnderlayDilate, dilate);
			myOwnMaterial.SetFloat(ShaderUtilities.ID_UnderlaySoftness, softness);
			getTextMesh().UpdateMeshPadding();
		}

		public float getTextWidth()
		{
			var bounds = getBounds();
			float width = bounds.max.x - bounds.min.x;
			return width;
		}

		public float getTextHeight()
		{
			var bounds = getBounds();
			float height = bounds.max.y - bounds.min.y;
			return height;
		}

		public RectTransform getRectTransform()
		{
			return getTextMesh().rectTransform;
		}

		/// <summary>
		/// Fallback for text with no lines: mesh bounds scaled per axis by localScale, e.g. min.x
		/// -1 at scale.x 2 gives -2.
		/// </summary>
		private Bounds _getBounds()
		{
			var aabb = getTextMesh().bounds;
			var lc = transform.localScale;
			float minX = aabb.min.x * lc.x;
			float maxX = aabb.max.x * lc.x;
			float minY = aabb.min.y * lc.y;
			float maxY = aabb.max.y * lc.y;
			float minZ = aabb.min.z * lc.z;
			float maxZ = aabb.max.z * lc.z;

			aabb.SetMinMax(new Vector3(minX, minY, minZ), new Vector3(maxX, maxY, maxZ));
			return aabb;
		}

		/// <summary>
		/// Empty myText gives zero-sized bounds. Otherwise takes the union of every line's extents
		/// and scales x and y by localScale, with z taken from the mesh bounds. Example: lines
		/// spanning x [-1, 0.5] and [-0.8, 1.2] give [-1, 1.2], and at scale.x 2 a width of 4.4.
		/// </summary>
		public Bounds getBounds()
		{
			if(string.IsNullOrEmpty(myText))
			{
				return new Bounds();
			}
			var aabb = getTextMesh().bounds;
			var ti = getTextMesh().GetTextInfo(myText);
			if(ti.lineCount == 0)
			{
				return _getBounds();
			}

			float minX = float.MaxValue;
			float minY = float.MaxValue;
			float maxX = float.MinValue;
			float maxY = float.MinValue;
			for(int i = 0; i < ti.lineCount; i++)
			{
				var li = ti.lineInfo[i];
				float lineMinX = li.lineExtents.min.x;
				float lineMaxX = li.lineExtents.max.x;
				float lineMinY = li.lineExtents.min.y;
				float lineMaxY = li.lineExtents.max.y;
				if(minX > lineMinX)
				{
					minX = lineMinX;
				}
				if(maxX < lineMaxX)
				{
					maxX = lineMaxX;
				}
				if(minY > lineMinY)
				{
					minY = lineMinY;
				}
				if(maxY < lineMaxY)
				{
					maxY = lineMaxY;
				}
			}
			var lc = transform.localScale;
			var atMinZ = aabb.min.z * lc.z;
			var atMaxZ = aabb.max.z * lc.z;
			aabb.SetMinMax(new Vector3(minX*lc.x, minY*lc.y, atMinZ), new Vector3(maxX*lc.x, maxY*lc.y, atMaxZ));
			return aabb;
		}

		/// <summary>
		/// Both bounds come from getBounds, so they are always equal.
		/// </summary>
		public override Bounds calculateMaxAABB()
		{
			return getBounds();
		}

		public override Bounds calculateFrameAABB()
		{
			return getBounds();
		}

		/// <summary>
		/// Each call registers another listener; _unSerializeImpl calls this only when callOnCreate
		/// is true.
		/// </summary>
		protected override void onCreated()
		{
			AlignmentApplier = new TextAlignmentRecord(this);
			Game2.Events.registerListener<DarkenEvent>((evt) =>
			{
				if(myIsDarkable && isAlive())
				{
					darkenText(evt.isDarken);
				}
			});
		}

		/// <summary>
		/// Writes myOldText, the raw text before lookup and formatting. Optional keys are written
		/// only when they differ from the defaults _unSerializeImpl falls back to: fit values above
		/// 0, isDarkable false, pivot not 0.5.
		/// </summary>
		public override void serialize(JsonSerializer serializer)
		{
			base.serialize(serializer);
			serializer.add("text", myOldText);
			serializer.add("fontStyle", getFontStyle().String);
			serializer.add("alignment", AlignmentList.Value);
			if(myFitToWidth > 0)
			{
				serializer.add("fitToWidth", myFitToWidth);
			}
			if(myFitToHeight > 0)
			{
				serializer.add("fitToHeight", myFitToHeight);
			}
			if(myIsDarkable == false)
			{
				serializer.add("isDarkable", false);
			}
			var piv = getRectTransform().pivot;
			if(NIMathUtils.equal(piv.x, .5f) == false)
			{
				serializer.add("rectTransform.pivot.x", piv.x);
			}
			if(NIMathUtils.equal(piv.y, .5f) == false)
			{
				serializer.add("rectTransform.pivot.y", piv.y);
			}
		}

		/// <summary>
		/// Passes false to the base so onCreated runs once, at the end. The font style must be
		/// applied before the spacings, because they read myFontStyle. Text is set only when
		/// non-empty.
		/// </summary>
		protected override void _unSerializeImpl(JsonSerializer serializer, bool callOnCreate)
		{
			base._unSerializeImpl(serializer, false);
			myText = serializer.getString("text", "");
			setRectTransformWidth(1);
			getRectTransform().pivot = new Vector2(serializer.getFloat("rectTransform.pivot.x", .5f), serializer.getFloat("rectTransform.pivot.y", .5f));
			setAlignment(serializer.getString("alignment", ""));
			FontStyle.Value = serializer.getStr("fontStyle").String;
			myFitToWidth = serializer.getInt("fitToWidth", 0);
			myFitToHeight = serializer.getInt("fitToHeight", 0);
			setFontStyle(Str.create(FontStyle.Value));
			setLineSpacing(myFontStyle.LineSpacing);
			setWordSpacing(myFontStyle.WordSpacing);
			setCharSpacing(myFontStyle.CharSpacing);
			myIsDarkable = serializer.getBool("isDarkable", true);
			if(string.IsNullOrEmpty(myText) == false)
			{
				setText(myText);
			}
			if(callOnCreate)
			{
				onCreated();
			}
		}

		public float getLineSpacing()
		{
			return getTextMesh().lineSpacing;
		}

		public void setLineSpacing(float lineSpacing)
		{
			getTextMesh().lineSpacing = lineSpacing;
		}

		public void setWordSpacing(float wordSpacing)
		{
			getTextMesh().wordSpacing = wordSpacing;
		}

		public void setCharSpacing(float charSpacing)
		{
			getTextMesh().characterSpacing = charSpacing;
		}

		/// <summary>
		/// Fetched lazily. The first call turns on word wrapping and sets height 0.1; the nested
		/// getTextMesh inside setRectTransformHeight returns at once because the field is already
		/// assigned.
		/// </summary>
		public TextMeshPro getTextMesh()
		{
			if(myTextMesh == null)
			{
				myTextMesh = TransformUtils.getComponent<TextMeshPro>(this);
				myTextMesh.enableWordWrapping = true;
				setRectTransformHeight(.1f);
			}
			return myTextMesh;
		}

		/// <summary>
		/// Changes only the alpha channel and keeps the RGB.
		/// </summary>
		public override void setAlpha(float value)
		{
			Color c = getTextMesh().color;
			c.a = value;
			getTextMesh().color = c;
		}

		public override float getAlpha()
		{
			return getTextMesh().color.a;
		}

		/// <summary>
		/// myText is the final displayed string; myOldText and myOldValue hold the last raw inputs,
		/// which setText uses to skip repeated calls.
		/// </summary>
		public string myText = string.Empty;
		public string myOldText = string.Empty;
		public string myOldValue = string.Empty;
		public string getText()
		{
			return getTextMesh().text;
		}

		public int getCharacterCount()
		{
			return getTextMesh().textInfo.characterCount;
		}

		public void setMaxVisibleCharacters(int count)
		{
			getTextMesh().maxVisibleCharacters = count;
		}

		/// <summary>
		/// Returns early when text and value both match the last call. A literal "\n" sequence
		/// splits lines: "A\\nB" looks up "A" and "B" separately and rejoins them with a newline. A
		/// non-empty value is inserted with string.Format, so the text's braces must be valid
		/// format syntax.
		/// </summary>
		public void setText(string text, string value = "")
		{
			if(text == myOldText && value == myOldValue)
			{
				return;
			}

			myOldText = text;
			myOldValue = value;
			myText = text.Replace("\\n", "\n");
			var lines = myText.Split('\n');
			myText = string.Empty;
			for(int i = 0; i < lines.Length; i++)
			{
				var line = lines[i];
				myText += Game2.Platform.getString(line);
				if(i < lines.Length - 1)
				{
					myText += "\n";
				}
			}

			if(string.IsNullOrEmpty(value) == false)
			{
				myText = string.Format(myText, value);
			}
			fitToWidthAndHeight();
		}

		/// <summary>
		/// Skips lookup and formatting. myOldText receives the converted text, so a later setText
		/// with that same text and the stored myOldValue returns early.
		/// </summary>
		public void setTextAsIs(string text)
		{
			myText = text.Replace("\\n", "\n");
			myOldText = myText;
			fitToWidthAndHeight();
		}

		/// <summary>
		/// Exceptions are logged through Game2.Errors instead of being thrown.
		/// </summary>
		private void setRectTransformWidth(float value)
		{
			try
			{
				TransformUtils.setSizeDeltaX(getTextMesh().rectTransform, value);
			}
			catch(Exception ex)
			{
				Game2.Errors.registerException(ex, "");
			}
		}

		private void setRectTransformHeight(float value)
		{
			try
			{
				TransformUtils.setSizeDeltaY(getTextMesh().rectTransform, value);
			}
			catch(Exception ex)
			{
				Game2.Errors.registerException(ex, "");
			}
		}

		/// <summary>
		/// Uses the field directly, so getTextMesh must have been called earlier.
		/// </summary>
		public void forceUpdatePatch()
		{
			myTextMesh.ForceMeshUpdate();
		}

		/// <summary>
		/// Rebuilds the mesh, then publishes the measured width and height to the alignment holder;
		/// applyAABB does the same without the rebuild.
		/// </summary>
		public void forceUpdate()
		{
			try
			{
				getTextMesh().ForceMeshUpdate(true);
			}
			catch(Exception ex)
			{
				Game2.Errors.registerException(ex, "");
			}

			Bounds aabb = calculateMaxAABB();
			float width = aabb.max.x - aabb.min.x;
			float height = aabb.max.y - aabb.min.y;
			getAlignmentHolder().getWidthCalcVar().setValue(width);
			getAlignmentHolder().getHeightCalcVar().setValue(height);
		}

		public void applyAABB()
		{
			Bounds aabb = calculateMaxAABB();
			float width = aabb.max.x - aabb.min.x;
			float height = aabb.max.y - aabb.min.y;
			getAlignmentHolder().getWidthCalcVar().setValue(width);
			getAlignmentHolder().getHeightCalcVar().setValue(height);
		}

		/// <summary>
		/// Fit values are in hundredths: 250 becomes a width of 2.50 with wrapping on, while a fit
		/// height shows an ellipsis on overflow. Any axis without a fit value gets the measured
		/// bounds, rounded to 2 digits, after the text is assigned.
		/// </summary>
		private void fitToWidthAndHeight()
		{
			if(myFitToWidth > 0)
			{
				getTextMesh().enableWordWrapping = true;
				setRectTransformWidth(NIMathUtils.roundXdigits(myFitToWidth / 100f, 2));
			}
			if(myFitToHeight > 0)
			{
				getTextMesh().overflowMode = TextOverflowModes.Ellipsis;
				setRectTransformHeight(NIMathUtils.roundXdigits(myFitToHeight / 100f, 2));
			}
			else
			{
				getTextMesh().overflowMode = TextOverflowModes.Overflow;
			}
			// Repeats the newline conversion in case the public myText field was assigned
			// directly.
			myText = myText.Replace("\\n", "\n");
			getTextMesh().text = myText;
			var aabb = calculateMaxAABB();
			if(myFitToWidth <= 0)
			{
				setRectTransformWidth(NIMathUtils.roundXdigits(aabb.max.x - aabb.min.x, 2));
			}
			if(myFitToHeight <= 0)
			{
				setRectTransformHeight(NIMathUtils.roundXdigits(aabb.max.y - aabb.min.y, 2));
			}
			forceUpdate();
		}

		public Str getFontStyle()
		{
			return Str.create(FontStyle.Value);
		}

		public void setFontSize(float fontSize)
		{
			getTextMesh().fontSize = fontSize;
		}

		/// <summary>
		/// Skips the rest only when the very same Str instance is passed again; an equal but
		/// separate instance reapplies everything, although FontStyle.Value is updated either way.
		/// </summary>
		public void setFontStyle(Str fontStyle)
		{
			FontStyle.Value = fontStyle.String;
			if(ReferenceEquals(fontStyle, myOldFontStyle))
			{
				return;
			}

			myOldFontStyle = fontStyle;
			myFontStyle = Game2.FontStyles.getColorPreset(fontStyle);
			myFontAsset = getFontAssetByName(myFontStyle.FontAsset.name+" SDF");
			TextMeshPro tmp = getTextMesh();
			tmp.font = myFontAsset;
			setTextColor(myFontStyle.TextColor);
			// Preset sizes are in tenths, e.g. 36 gives 3.6.
			tmp.fontSize = myFontStyle.FontSize / 10f;
			transform.localScale = new Vector3(1, 1, 1);
			TransformDataComponent.setScale(1, 1);

			createOwnMaterial(fontStyle);
			// With a width of 0 the shared material keeps whatever outline values it already had.
			if(myFontStyle.OutlineWidth > 0)
			{
				setOutline(myFontStyle.OutlineColor, myFontStyle.OutlineWidth, myFontStyle.OutlineSoftness);
			}

			if(myFontStyle.GlowEnabled)
			{
				setGlow(myFontStyle.GlowColor, myFontStyle.GlowOffset, myFontStyle.GlowInner, myFontStyle.GlowOuter, myFontStyle.GlowPower);
			}
			else
			{
				tmp.fontSharedMaterial.DisableKeyword("GLOW_ON");
			}

			if(myFontStyle.UnderlayEnabled)
			{
				setUnderlay(myFontStyle.UnderlayColor, myFontStyle.UnderlayOffsetX, myFontStyle.UnderlayOffsetY, myFontStyle.UnderlayDilate, myFontStyle.UnderlaySoftness);
			}
			else
			{
				tmp.fontSharedMaterial.DisableKeyword("UNDERLAY_ON");
			}
			setFace(myFontStyle.FaceDilate);
			tmp.fontSharedMaterial.DisableKeyword("BEVEL_ON");
			tmp.fontStyle = (TMPro.FontStyles)myFontStyle.FontStyle;
			tmp.enableAutoSizing = false;
			tmp.autoSizeTextContainer = false;
			// Turns wrapping off; fitToWidthAndHeight turns it back on when a fit width is set.
			tmp.enableWordWrapping = false;

			// Renames objects still carrying the default name, using the current myText.
			if(name == "GameObject")
			{
				name = "TEXT: " + myText;
			}
		}

		public void applyAlignment()
		{
			getTextMesh().alignment = NITextAlignmentOptions.fromString(AlignmentList.Value).Value;
		}

		public void setAlignment(string alignment)
		{
			AlignmentList.Value = alignment;
			getTextMesh().alignment = NITextAlignmentOptions.fromString(alignment).Value;
		}

		public void setAlignment(NITextAlignmentOptions alignment)
		{
			AlignmentList.Value = alignment.ToString();
			getTextMesh().alignment = alignment.Value;
		}

		public TextAlignmentOptions getAlignment()
		{
			return getTextMesh().alignment;
		}

		public void setTextColor(Color color)
		{
			getTextMesh().color = color;
		}

		public Color getTextColor()
		{
			return getTextMesh().color;
		}

		/// <summary>
		/// Calls fitToWidthAndHeight explicitly because setText may return early when the text is
		/// unchanged.
		/// </summary>
		protected override void onApplyModifications()
		{
			setFontStyle(Str.create(FontStyle.Value));
			setLineSpacing(myFontStyle.LineSpacing);
			setWordSpacing(myFontStyle.WordSpacing);
			setCharSpacing(myFontStyle.CharSpacing);
			setText(myText);
			fitToWidthAndHeight();
		}

		/// <summary>
		/// Does nothing unless Configuration.GetAllowDarken() is true. Darkening divides the
		/// grayscale of the current color by 1.5, alpha included, so 0.6 becomes 0.4, and a second
		/// darken compounds it to about 0.27. Undarkening restores the preset's colors rather than
		/// the color held before darkening.
		/// </summary>
		public void darkenText(bool isDarken)
		{
			if(Configuration.GetAllowDarken() == false)
			{
				return;
			}
			if(isDarken)
			{
				setTextColor(ColorUtil.getGrayscaleColor(getTextColor()) / 1.5f);
				if(myFontStyle.UnderlayEnabled)
				{
					setUnderlay(ColorUtil.getGrayscaleColor(myFontStyle.UnderlayColor) / 1.5f, myFontStyle.UnderlayOffsetX, myFontStyle.UnderlayOffsetY, myFontStyle.UnderlayDilate, myFontStyle.UnderlaySoftness);
				}
				if(myFontStyle.OutlineWidth > 0)
				{
					setOutline(ColorUtil.getGrayscaleColor(myFontStyle.OutlineColor) / 1.5f, myFontStyle.OutlineWidth, myFontStyle.OutlineSoftness);
				}
			}
			else
			{
				setTextColor(myFontStyle.TextColor);
				if(myFontStyle.UnderlayEnabled)
				{
					setUnderlay(myFontStyle.UnderlayColor, myFontStyle.UnderlayOffsetX, myFontStyle.UnderlayOffsetY, myFontStyle.UnderlayDilate, myFontStyle.UnderlaySoftness);
				}
				if(myFontStyle.OutlineWidth > 0)
				{
					setOutline(myFontStyle.OutlineColor, myFontStyle.OutlineWidth, myFontStyle.OutlineSoftness);
				}
			}
		}

	}
}
