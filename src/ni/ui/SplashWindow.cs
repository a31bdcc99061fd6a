/*
 * Shows a full-screen splash image read from a PNG on disk and rescales it on every resolution
 * change. A missing file or any load error leaves the renderer without a sprite, and resizing then
 * does nothing.
 */
using System.IO;
using App.Events;
using Game;
using ni.camera;
using ni.core;
using UnityEngine;

namespace ni.ui
{
	public class SplashWindow : UIWindowBaseObject
	{
		private SpriteRenderer mySpriteRenderer;
		public void showSplash(string splashName)
		{
			mySpriteRenderer = this.addComponent<SpriteRenderer>();
			try {
				string name = "Assets/Resources/Common/" + splashName + ".png";
				if (File.Exists(name)) {
					byte[] fileData = File.ReadAllBytes(name);
					// The 128×128 size is only initial; LoadImage resizes the texture to the
					// image.
					Texture2D texture = new Texture2D(128, 128, TextureFormat.ARGB32, false);
					texture.LoadImage(fileData);
					texture.name = PathUtils.enquote(name);
					Sprite sprite = Sprite.Create(texture,
						new Rect(0f, 0f, texture.width, texture.height),
						new Vector2(0.5f, 0.5f));
					texture = null;
					mySpriteRenderer.sprite = sprite;
				}
			}
			catch {
				// ignored
			}
			resizeSprite();
		}

		protected override void onChangeScreenSize(ScreenResolutionAppliedEvent evt)
		{
			resizeSprite();
		}

		private void resizeSprite()
		{
			if (mySpriteRenderer == null || mySpriteRenderer.sprite == null) {
				return;
			}
			Vector3 spriteSize = mySpriteRenderer.sprite.bounds.size;
			float scaleX = CameraUtils.getMaxX() * 2 / spriteSize.x;
			float scaleY = CameraUtils.getRightTopPoint().y * 2 / spriteSize.y;
			// Taking the larger ratio makes the sprite cover the view: e.g. ratios 2 and 1.5 give
			// scale 2, which overflows vertically.
			float scale = Mathf.Max(scaleX, scaleY);
			transform.localScale = new Vector3(scale, scale, 1f);
		}
	}
}
