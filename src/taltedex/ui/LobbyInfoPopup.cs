/*
 * Lobby info popup with a fixed background and indents, a centred title limited to a width of 200,
 * and a 6-degree tilt. Layout is done without the tilt, and setPosition clamps the popup to the
 * given X range and the camera's Y range.
 */
using V = ni.ui;
using b = UnityEngine;
using q = ni.game.based.ui;
using r = ni.utils.str;
using n = ni.game.based.ui;
using o = ni.ui;

namespace taltedex.ui
{
	public class LobbyInfoPopup : ni.ui.InfoPopupBase
	{
		private ni.utils.str.Str myBackTexture = ni.utils.str.Str.create("Textures/ui/lobby/tip3");

		private static readonly ni.utils.str.Str str_TitleTextStyle = ni.utils.str.Str.create("BrushtypeSemiboldNormalDarkRed32");

		protected override void createControls()
		{
			base.createControls();
			myTitleHolder.Text.setFontStyle(str_TitleTextStyle);
		}

		public override void initialize(int showTimeout, int hideTimeout, float showTweenDuration)
		{
			initBackInfo(myBackTexture);
			setHorizontalIndent(0.36f);
			setVerticalIndent(0.4f);
			base.initialize(showTimeout, hideTimeout, showTweenDuration);
		}

		public void setTexts(string text)
		{
			// The width limit and alignment are set before the text, and layout runs afterwards so
			// the popup's size follows the new text.
			myTitleHolder.Text.myFitToWidth = 200;
			myTitleHolder.Text.setText(text);
			myTitleHolder.Text.setAlignment(ni.game.based.text.NITextAlignmentOptions.Center);
			myTitleHolder.applyAlignment();

			layout();
		}

		public override void layout()
		{
			// Layout is computed with no rotation, and the 6-degree Z tilt is applied afterwards
			// so it does not affect the sizes.
			transform.localRotation = b.Quaternion.Euler(0, 0, 0);
			base.layout();
			transform.localRotation = b.Quaternion.Euler(0, 0, 6);
		}

		public override void setPosition(b.Vector3 position, float minX, float maxX)
		{
			// X is clamped between minX and maxX using the back's width, and Y using its height;
			// the result is stored both in the transform and in TransformDataComponent as a world
			// position.
			float x = ni.camera.CameraUtils.getClampedX(position.x, myMultilineBack.getWindowWidth(), minX, maxX);
			float y = ni.camera.CameraUtils.getClampedY(position.y, myMultilineBack.getWindowHeight());
			b.Vector3 realPosition = new b.Vector3(x, y, position.z);
			transform.position = realPosition;

			TransformDataComponent.UseLocalPosition = false;
			TransformDataComponent.SetPositionXYZ(realPosition.x, realPosition.y, realPosition.z);
		}
	}
}
