/*
 * Shows every achievement in a one-column scrollable grid, along with a "collected" count. setup
 * gives the grid the item template and the number of achievements. It fills each item through a
 * callback that writes the name and description and centres the two text blocks vertically. The
 * callback also shows the achievement's icon once it is completed and a placeholder icon before
 * that.
 */
using Application;
using V = ni.ui;
using Z = ni.game.based.ui;
using b = UnityEngine;
using r = ni.utils.str;
using n = ni.game.based.ui;
using o = ni.ui;

namespace taltedex.ui
{
	public class AchievesWindow : ni.ui.UIWindowBase
	{
		private const float lineSpacing = 0.5f;

		private ni.game.based.ui.NISlideAreaNew mySlider;
		private ni.game.based.text.TextObjectTMP myCollectedText;

		protected override void onCreated()
		{
			base.onCreated();
			mySlider = getChildByName<ni.game.based.ui.NISlideAreaNew>("NISlideAreaNew");
			myCollectedText = getChildByName<ni.game.based.text.TextObjectTMP>("CollectedText");

			setup();
		}

		void setup()
		{
			ni.game.based.ui.IGridLayout container = mySlider.getContentContainer();
			container.setGridItemTemplate("Data/Windows/AchievesBoxItem");
			container.setParameters(1, 0, 0.1f, 0f);
			// Called once for each grid item id; an id with no defined achievement gets a fallback
			// text.
			container.setup((uint)ni.game.achievements.AchieveManager.getAchievesCount(), delegate(int id, ni.ui.IWindowControl item)
			{
				ni.game.achievements.Achieve achieve = ni.game.achievements.AchieveManager.getAchieve(id);

				ni.game.based.BaseObject winControl = (ni.game.based.BaseObject)item;
				ni.game.based.MeshAnimatorObject achieveLogo = winControl.getChildByName<ni.game.based.MeshAnimatorObject>("achieveLogo");
				ni.game.based.text.TextObjectTMP achieveName = winControl.getChildByName<ni.game.based.text.TextObjectTMP>("achieveName");
				ni.game.based.text.TextObjectTMP achieveDesc = winControl.getChildByName<ni.game.based.text.TextObjectTMP>("achieveDesc");

				if (achieve != null)
				{
					achieveName.setText(achieve.getNameKey());
					achieveDesc.setText(achieve.getDescriptionKey());
					float nameTextHeight = achieveName.getTextHeight();
					float descTextHeight = achieveDesc.getTextHeight();
					// The name sits above the centre and the description below it. For example,
					// heights of 0.4 and 0.6 give fullHeight 1.5, name Y 0.35 and description Y
					// −0.15. Korean and German divide the description height by 1.4, which gives
					// about −0.32 instead.
					float fullHeight = nameTextHeight + descTextHeight + lineSpacing;

					if (Configuration.GetLocale() == strKoLocalekey || Configuration.GetLocale() == strDeLocalekey)
					{
						achieveName.transform.localPosition = TransformUtils.SetY(achieveName.transform.localPosition, fullHeight / 2f - nameTextHeight);
						achieveDesc.transform.localPosition = TransformUtils.SetY(achieveDesc.transform.localPosition, -fullHeight / 2f + descTextHeight / 1.4f);
						// The same Y is written to the Unity transform and to
						// TransformDataComponent so the two stay in agreement.
						achieveName.TransformDataComponent.PosY = fullHeight / 2f - nameTextHeight;
						achieveDesc.TransformDataComponent.PosY = -fullHeight / 2f + descTextHeight / 1.4f;
					}
					else
					{
						achieveName.transform.localPosition = TransformUtils.SetY(achieveName.transform.localPosition, fullHeight / 2f - nameTextHeight);
						achieveDesc.transform.localPosition = TransformUtils.SetY(achieveDesc.transform.localPosition, -fullHeight / 2f + descTextHeight);
						achieveName.TransformDataComponent.PosY = fullHeight / 2f - nameTextHeight;
						achieveDesc.TransformDataComponent.PosY = -fullHeight / 2f + descTextHeight;
					}

					if (achieveLogo != null)
					{
						// Incomplete achievements show the achievementsico0 mesh instead of their
						// own icon.
						achieveLogo.setMesh(achieve.getCompleted() ? achieve.getIcon() : str_achievementsico0);

						achieveLogo.myMeshAnimator.rendererHolder.StencilMask = 255;
						achieveLogo.myMeshAnimator.rendererHolder.StencilComp = 3;
						// updateShader makes the stencil values set just above take effect.
						achieveLogo.myMeshAnimator.rendererHolder.updateShader();
					}
				}
				else
				{
					achieveName.setTextAsIs("Achieve" + id + " is not defined");
					achieveDesc.setTextAsIs("Achieve" + id + " is not defined");
				}
			});

			// The text loaded for CollectedText is used as the format string, and
			// "completed/total" (for example "3/20") fills its placeholder.
			myCollectedText.setText(string.Format(myCollectedText.getText(), ni.game.achievements.AchieveManager.getCompletedAchievesCount() + "/" + ni.game.achievements.AchieveManager.getAchievesCount()));
			// Scrolls the list back to the top.
			mySlider.setContentPosition(0);
		}

		static readonly ni.utils.str.Str strKoLocalekey = ni.utils.str.Str.create("ko");
		static readonly ni.utils.str.Str strDeLocalekey = ni.utils.str.Str.create("de");
		static readonly ni.utils.str.Str str_achievementsico0 = ni.utils.str.Str.create("achievementsico0");

		protected override void setLogoPosition()
		{
			TaltedexUIHelper.setSmallLogoPosition(myLogo);
		}
	}
}
