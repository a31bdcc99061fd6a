/*
 * Converts color components between float form and the integers used in JSON. Hue rounds to a
 * whole number; saturation, lightness and alpha are scaled by 100 and rounded with
 * Mathf.RoundToInt, which sends halves to the even integer. For example, 0.456 becomes 46 and
 * reads back as 0.46.
 */
using UnityEngine;

namespace Game
{
	public static class ColorValueConverter
	{
		public static int ToHueInt(float hue)
		{
			return Mathf.RoundToInt(hue);
		}

		public static int ToSaturationPercent(float saturation)
		{
			return Mathf.RoundToInt(saturation * 100f);
		}

		public static int ToLightnessPercent(float lightness)
		{
			return Mathf.RoundToInt(lightness * 100f);
		}

		public static int ToAlphaPercent(float alpha)
		{
			return Mathf.RoundToInt(alpha * 100f);
		}

		public static float FromHueInt(int hue)
		{
			return hue;
		}

		public static float FromSaturationPercent(int saturation)
		{
			return saturation / 100f;
		}

		public static float FromLightnessPercent(int lightness)
		{
			return lightness / 100f;
		}

		public static float FromAlphaPercent(int alpha)
		{
			return alpha / 100f;
		}
	}
}
