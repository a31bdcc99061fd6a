using System;
using App.Events;
using Application;
using ni.game.based;
using ni.game.based.ui;
using ni.utils.str;

namespace ni.ui
{
	public class AuthorsWindow : UIWindowBase
	{
		public AuthorsWindow()
		{
		}

		protected override void onCreated()
		{
			base.onCreated();
			this.mySlider = base.getChildByName<NISlideAreaNew>("NISlideAreaNew");
			this.myItemsCount = this.getItemsCount();
			this.setup();
		}

		public void setBackButtonAction(string action)
		{
			if (this.myBackButtonMesh != null)
			{
				this.myBackButtonMesh.BUTTON_ACTION = action;
			}
		}

		private uint getItemsCount()
		{
			uint num = 0U;
			// The loop stops at the first N whose localization returns the key unchanged; with
			// %credits_1% to %credits_3% translated the count is 3, so the numbering must be
			// contiguous from 1.
			while (Application.Game2.Platform.Localize(Str.create("%credits_" + (num + 1U) + "%")) != "%credits_" + (num + 1U) + "%")
			{
				num += 1U;
			}
			return num;
		}

		private void setup()
		{
			IGridLayout contentContainer = this.mySlider.getContentContainer();
			contentContainer.setGridItemTemplate("Data/Windows/AuthorsBoxLine");
			contentContainer.setParameters(1U, 0U, 0.1f, 0.1f);
			contentContainer.setup(Str.isNullOrEmpty(Application.Configuration.GetCopyrightLocalizationKey()) ? (this.myItemsCount + 5U) : (this.myItemsCount + 10U), delegate(int id, IWindowControl item)
			{
				if ((long)id < (long)((ulong)this.myItemsCount))
				{
					((BaseObject)item).setText("lineText", "%credits_" + (id + 1) + "%", "");
					return;
				}
				if ((long)id == (long)((ulong)this.myItemsCount))
				{
					((BaseObject)item).setText("lineText", Application.Configuration.GetCopyrightLocalizationKey().String, "");
					return;
				}
				((BaseObject)item).setText("lineText", string.Empty, "");
			});
			ITween tween = new TweenSequence(new FloatTween((float)this.myItemsCount * 1.2f, 0f, 1f, new EasingFunction(Easing.Linear), new TweenValueHandler(delegate(object value)
			{
				// The handler checks that the slider is still alive because the tween is driven by
				// TweenManager rather than by this window.
				if (this.mySlider != null && this.mySlider.isAlive())
				{
					this.mySlider.setContentPosition((float)value);
				}
			}), false), false).ContinueWith(true);
			TweenManager.Add(tween);
			this.addDestroyHandler(delegate
			{
				tween.destroy(false);
			}, null);
		}

		private NISlideAreaNew mySlider;

		private uint myItemsCount;
	}
}
