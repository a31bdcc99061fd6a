/*
 * A comic viewer window driven by a Comics object assigned to currentComics from outside.
 * initialize shows the current frame's background and text, and enables Back only past the first
 * frame. Next and Back disable themselves on click and ask the comics to change frame, so they
 * stay off until initialize runs again; Next on the last frame completes the comics. Skip
 * completes at once on the last frame; otherwise it pauses the timer and asks for confirmation.
 */
using ni.game.based;
using ni.game.based.text;
using ni.game.based.ui;
using ni.game.briefings;
using ni.utils.str;
using UnityEngine;

namespace ni.ui
{
	public class ComicsWindow : UIWindowBaseObject
	{
		public ComicsWindow()
		{
		}

		protected override void onCreated()
		{
			base.onCreated();
			this.myBackScreen = base.getChildByName<MeshAnimatorObject>("BackScreen");
			this.myComicsText = base.getChildByName<TextObjectTMP>("ComicsText");
			this.myNextButton = base.getChildByName<NIButtonMesh>("NextComicsButton");
			this.myNextButton.addListener(delegate(NIButtonBaseMesh btn)
			{
				if (this.currentComics != null)
				{
					// Disabling keeps repeated clicks from requesting several frame changes at
					// once; initialize enables the button again.
					btn.setEnabled(false);
					// The index is zero-based: with 5 frames the last index is 4, so a click at
					// index 4 completes the comics instead of advancing.
					if (this.currentComics.getCurrentFrameIndex() >= this.currentComics.getFramesCount() - 1)
					{
						this.currentComics.complete();
						return;
					}
					this.currentComics.startNextFrame();
				}
			});
			this.myBackButton = base.getChildByName<NIButtonMesh>("BackComicsButton");
			this.myBackButton.addListener(delegate(NIButtonBaseMesh btn)
			{
				if (this.currentComics != null)
				{
					btn.setEnabled(false);
					this.currentComics.startPreviousFrame();
				}
			});
			this.mySkipButton = base.getChildByName<NIButtonMesh>("SkipComicsButton");
			this.mySkipButton.addListener(delegate(NIButtonBaseMesh btn)
			{
				if (this.currentComics != null)
				{
					this.currentComics.setTimerPause(true);
					if (this.currentComics.getCurrentFrameIndex() >= this.currentComics.getFramesCount() - 1)
					{
						this.currentComics.complete();
						return;
					}
				}
				// Reached when not on the last frame or when no comics is set; the timer stays
				// paused while the dialog is open.
				ConfirmationWindowMesh confirmationWindow = Application.Game2.Windows.openWindowWithFog<ConfirmationWindowMesh>(Application.Configuration.GetConfirmationWindowPath(), base.getWindowType(), null);
				confirmationWindow.setFirstText("%EXIT_COMICS?%");
				confirmationWindow.setActionButtonText("%YES_BTN%");
				confirmationWindow.setCancelButtonText("%NO_BTN%");
				// Yes closes the dialog and completes the comics, or destroys this window when
				// there is none; it calls destroy directly, so the closed delegate that unpauses
				// the timer doesn't run.
				confirmationWindow.setActionDelegate(delegate
				{
					if (confirmationWindow != null)
					{
						confirmationWindow.destroy();
					}
					if (this.currentComics != null)
					{
						this.currentComics.complete();
						return;
					}
					this.destroy();
				});
				// No goes through closeWindow, which resumes the timer.
				confirmationWindow.setClosedDelegate(delegate
				{
					if (this.currentComics != null)
					{
						this.currentComics.setTimerPause(false);
					}
				});
			});
		}

		public void initialize()
		{
			if (this.currentComics != null)
			{
				Str currentFrameBackgroundRes = this.currentComics.getCurrentFrameBackgroundRes();
				if (!Str.isNullOrEmpty(currentFrameBackgroundRes))
				{
					// An empty background resource keeps the previous frame's mesh.
					this.myBackScreen.setMesh(currentFrameBackgroundRes);
				}
				string currentFrameText = this.currentComics.getCurrentFrameText();
				this.myComicsText.setText((!string.IsNullOrEmpty(currentFrameText)) ? currentFrameText : string.Empty, "");
				this.myBackButton.setEnabled(this.currentComics.getCurrentFrameIndex() > 0);
				this.myNextButton.setEnabled(true);
			}
		}

		private MeshAnimatorObject myBackScreen;

		private TextObjectTMP myComicsText;

		private NIButtonMesh myNextButton;

		private NIButtonMesh myBackButton;

		private NIButtonMesh mySkipButton;

		public Comics currentComics;
	}
}
