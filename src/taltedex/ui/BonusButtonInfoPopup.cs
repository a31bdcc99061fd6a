/*
 * Info popup that sets its background texture before base initialization and draws its single
 * title line in a fixed font style.
 */
using V = ni.ui;
using b = UnityEngine;
using q = ni.game.based.ui;
using r = ni.utils.str;
using n = ni.game.based.ui;
using o = ni.ui;

namespace taltedex.ui
{
	public class BonusButtonInfoPopup : ni.ui.InfoPopupBase
	{
		private ni.utils.str.Str myBackTexture = ni.utils.str.Str.create("Textures/ui/level/messagebarbg2");
		private static readonly ni.utils.str.Str str_TitleTextStyle = ni.utils.str.Str.create("BrushtypeSemiboldBoldYellow31_OutlineDarkRed");

		protected override void createControls()
		{
			base.createControls();
			myTitleHolder.Text.setFontStyle(str_TitleTextStyle);
		}

		public override void initialize(int showTimeout, int hideTimeout, float showTweenDuration)
		{
			// The background must be set before base.initialize runs.
			initBackInfo(myBackTexture);
			base.initialize(showTimeout, hideTimeout, showTweenDuration);
		}

		public void setTexts(string text)
		{
			myTitleHolder.Text.setText(text);
		}
	}
}
