/*
 * Saves and loads the color settings of the attached RendererHolder as JSON: HSBA, RGB tint, hue
 * changes, blend modes and tiling. serialize writes a key only when its value differs from the
 * default that unSerialize falls back to when that key is missing. Both methods return without
 * doing anything while Renderer is null. unSerialize sets every setting, so a key missing from the
 * JSON resets that setting to its default. It then calls updateShader once, after all the setters.
 */
using System;
using System.Collections.Generic;
using ni.animation;
using UnityEngine;
using ni.serialization;
using EditorEvents;
using Game;

namespace Gameplay
{
	public class RendererColorSettings : ComponentKey
	{
		/// <summary>
		/// Computed once when the class is initialized; the four alias fields below copy this
		/// value, so all of them hold the same id.
		/// </summary>
		public static readonly int RendererColorSettingsTypeId = TypeRegistry.A(typeof(RendererColorSettings)).A();

		// The other names callers use for the type id.
		public static readonly int TypeId = RendererColorSettingsTypeId;
		public static readonly int TypeKey = RendererColorSettingsTypeId;
		public static readonly int ID = RendererColorSettingsTypeId;
		public static readonly int dpi = RendererColorSettingsTypeId;

		public RendererHolder Renderer;

		public override void A()
		{
			Renderer = null;
		}

		public override void serialize(JsonSerializer json)
		{
			base.serialize(json);
			if (Renderer == null)
			{
				return;
			}
			if (!Renderer.useAlphaWithCollider)
			{
				json.add("useAlphaWithCollider", false);
			}
			// Hue is stored as a rounded whole number; saturation, lightness and alpha are stored
			// as rounded percentages. For example, a saturation of 0.456 is written as 46 and
			// reads back as 0.46.
			Vector4 hsba = Renderer.getHSBA();
			if (hsba.x != 0f)
			{
				json.add("hue", ColorValueConverter.ToHueInt(hsba.x));
			}
			if (hsba.y != 0f)
			{
				json.add("saturation", ColorValueConverter.ToSaturationPercent(hsba.y));
			}
			if (hsba.z != 0f)
			{
				json.add("lightness", ColorValueConverter.ToLightnessPercent(hsba.z));
			}
			// Alpha defaults to 100 percent on load, so it is written only when it is below 1; an
			// alpha of 0.5 is written as 50.
			if (hsba.w < 1f)
			{
				json.add("alpha", ColorValueConverter.ToAlphaPercent(hsba.w));
			}
			// The tint defaults that serialize skips and unSerialize falls back to are 1, 1, 1 and
			// 0.
			Vector4 rgbt = Renderer.getRGBT();
			if (rgbt.x != 1f)
			{
				json.add("redTint", rgbt.x);
			}
			if (rgbt.y != 1f)
			{
				json.add("greenTint", rgbt.y);
			}
			if (rgbt.z != 1f)
			{
				json.add("blueTint", rgbt.z);
			}
			if (rgbt.w != 0f)
			{
				json.add("alphaTint", rgbt.w);
			}
			List<HueChange> hueChanges = Renderer.getHueChangeList();
			// A null list writes no key, but an empty list still writes an empty array.
			if (hueChanges != null)
			{
				JsonSerializer.Array array = json.addArray("hueChanges");
				for (int i = 0; i < hueChanges.Count; i++)
				{
					JsonSerializer item = array.addItem();
					hueChanges[i].serialize(item);
				}
			}
			if (Renderer.IsBlending)
			{
				json.add("isBlending", true);
			}
			// 5 and 1 are the same defaults that unSerialize uses for srcMode and dstMode.
			if (Renderer.SrcMode != 5)
			{
				json.add("srcMode", Renderer.SrcMode);
			}
			if (Renderer.DstMode != 1)
			{
				json.add("dstMode", Renderer.DstMode);
			}
			// The tiling scales are written only when tiling is on, and each one only when it is
			// not 1.
			if (Renderer.isTiled())
			{
				json.add("useTiling", true);
				float tilingScaleX = Renderer.getTilingScaleX();
				float tilingScaleY = Renderer.getTilingScaleY();
				if (tilingScaleX != 1f)
				{
					json.add("tilingScaleX", tilingScaleX);
				}
				if (tilingScaleY != 1f)
				{
					json.add("tilingScaleY", tilingScaleY);
				}
			}
		}

		public override void unSerialize(JsonSerializer json)
		{
			base.unSerialize(json);
			if (Renderer == null)
			{
				return;
			}
			// A missing key means true, because serialize writes this key only when the value is
			// false.
			bool useAlphaWithCollider = json.getBool("useAlphaWithCollider", true);
			Renderer.useAlphaWithCollider = useAlphaWithCollider;
			float hue = ColorValueConverter.FromHueInt(json.getInt("hue", 0));
			float saturation = ColorValueConverter.FromSaturationPercent(json.getInt("saturation", 0));
			float lightness = ColorValueConverter.FromLightnessPercent(json.getInt("lightness", 0));
			float alpha = ColorValueConverter.FromAlphaPercent(json.getInt("alpha", 100));
			Renderer.setHSBA(new Vector4(hue, saturation, lightness, alpha));
			float redTint = json.getFloat("redTint", 1f);
			float greenTint = json.getFloat("greenTint", 1f);
			float blueTint = json.getFloat("blueTint", 1f);
			float alphaTint = json.getFloat("alphaTint", 0f);
			Renderer.setRGBT(new Vector4(redTint, greenTint, blueTint, alphaTint));
			JsonSerializer.Array hueChanges = json.getArray("hueChanges");
			// The list is reset before it is rebuilt, so a missing or empty array leaves it null
			// and any earlier hue changes are dropped.
			Renderer.setHueChangeList(null);
			if (hueChanges != null && hueChanges.size() > 0)
			{
				for (int i = 0; i < hueChanges.size(); i++)
				{
					JsonSerializer item = hueChanges.getItem(i);
					HueChange change = new HueChange();
					change.unSerialize(item);
					Renderer.addHueChange(change);
				}
			}
			Renderer.IsBlending = json.getBool("isBlending", false);
			Renderer.SrcMode = json.getInt("srcMode", 5);
			Renderer.DstMode = json.getInt("dstMode", 1);
			// When useTiling is false or missing, tiling is not called, so whatever tiling the
			// renderer already had is left as it is.
			if (json.getBool("useTiling", false))
			{
				float tilingScaleX = json.getFloat("tilingScaleX", 1f);
				float tilingScaleY = json.getFloat("tilingScaleY", 1f);
				Renderer.tiling(tilingScaleX, tilingScaleY);
			}
			Renderer.updateShader();
		}
	}
}
