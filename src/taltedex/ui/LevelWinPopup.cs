/*
 * Fills and animates the popup shown after a level is won, from the last run's game variables and
 * the level's data. onCreated looks up every child object by name once and records where each star
 * normally sits. initialize relies on those fields. It stops animations left from an earlier
 * showing, writes the values, picks a layout with or without the time rows, starts the star
 * animations and rebinds the Next button to a destination. Star tweens and delayed start jobs are
 * kept in two lists so that onHide, or the next initialize, can stop them.
 */
using System;
using System.Collections.Generic;
using Application;
using App.Events;
using Callbacks;
using ni.game.based;
using ni.game.based.ui;
using ni.ui;
using ni.utils.math;
using ni.utils.str;

namespace taltedex.ui
{
	public class LevelWinPopup : UIWindowBase
	{
		private ni.game.based.text.TextObjectTMP myYourTimeLabel;
		private ni.game.based.text.TextObjectTMP myYourTimeValue;
		private ni.game.based.text.TextObjectTMP myBestTimeLabel;
		private ni.game.based.text.TextObjectTMP myBestTimeValue;
		private ni.game.based.text.TextObjectTMP myFaithInGodsLabel;
		private ni.game.based.text.TextObjectTMP myFaithInGodsValue;
		private ni.game.based.text.TextObjectTMP myHiddenItemsLabel;
		private ni.game.based.text.TextObjectTMP myHiddenItemsValue;
		
		private ni.game.based.ui.NIButtonMesh myNextButton;
		private ni.game.based.ui.NIButtonMesh myRestartButton;
		
		/// <summary>
		/// Exactly three stars, named Star0 to Star2; setupStars also loops a fixed 3 times, so
		/// these sizes must change together.
		/// </summary>
		private ni.game.based.MeshAnimatorObject[] myStars = new ni.game.based.MeshAnimatorObject[3];
		/// <summary>
		/// These are the rest positions captured in onCreated; every star animation starts from
		/// them and lands back on them, so a reused popup does not drift.
		/// </summary>
		private UnityEngine.Vector3[] myStarLocalPositions = new UnityEngine.Vector3[3];
		
		private List<ITween> myTweens = new List<ITween>();
		private List<Job> myJobs = new List<Job>();
		
		protected override void onCreated()
		{
			base.onCreated();
			
			myYourTimeLabel = getChildByName<ni.game.based.text.TextObjectTMP>("YourTimeLabel");
			myYourTimeValue = getChildByName<ni.game.based.text.TextObjectTMP>("YourTimeValue");
			myBestTimeLabel = getChildByName<ni.game.based.text.TextObjectTMP>("BestTimeLabel");
			myBestTimeValue = getChildByName<ni.game.based.text.TextObjectTMP>("BestTimeValue");
			myFaithInGodsLabel = getChildByName<ni.game.based.text.TextObjectTMP>("FaithInGodsLabel");
			myFaithInGodsValue = getChildByName<ni.game.based.text.TextObjectTMP>("FaithInGodsValue");
			myHiddenItemsLabel = getChildByName<ni.game.based.text.TextObjectTMP>("HiddenItemsLabel");
			myHiddenItemsValue = getChildByName<ni.game.based.text.TextObjectTMP>("HiddenItemsValue");
			
			
			for (int i = 0; i < myStars.Length; ++i)
			{
				myStars[i] = getChildByName<MeshAnimatorObject>("Star" + i);
				myStarLocalPositions[i] = myStars[i].transform.localPosition;
			}
			
			myRestartButton = getChildByName<NIButtonMesh>("RestartButton");
			// This listener only hides the popup.
			myRestartButton.addListener(delegate(NIButtonBaseMesh btn)
			{
				hideNow();
			});
			
			// The Next button's action and listener are not set here; initialize sets them on
			// every showing.
			myNextButton = getChildByName<NIButtonMesh>("NextButton");
		}
		
		public void initialize()
		{
			// Clears animations from a previous showing so stars are not animated twice.
			cancelJobsAndTweens();
			LevelObject levelObject = LevelObject.getLevelObject();
			
			// Without a current level object, nothing is filled in: the old texts, stars and Next
			// routing stay as they were.
			if (levelObject == null)
			{
				return;
			}

			myFaithInGodsValue.setText(Game2.MainLogic.getVariable(TaltedexStrings.str_deltafaithingods).getValue().ToString(), "");
			
			// Three stars is the default when timing mode is off; otherwise the count comes from
			// the last-level-stars variable.
			int stars = 3;
			if (!Game2.IsCurrentModeEnabled())
			{
				setupNoTime();
			}
			else
			{
				setupWithTime();
				
				myYourTimeLabel.setActive(true);
				stars = ni.utils.math.TypeConvert.asInt(Game2.MainLogic.getVariable(ni.game.logic.SystemStrings.str_lastLevelStars).getValue());
				// Both time variables are read as integer milliseconds and formatted by
				// millisecondsToMMSSTimeString.
				myYourTimeValue.setTextAsIs(ni.utils.str.StringUtils.millisecondsToMMSSTimeString(ni.utils.math.TypeConvert.asInt(Game2.MainLogic.getVariable(ni.game.logic.SystemStrings.str_lastLevelTime).getValue())));
				myBestTimeValue.setTextAsIs(StringUtils.millisecondsToMMSSTimeString(ni.utils.math.TypeConvert.asInt(Game2.MainLogic.getVariable(ni.game.logic.SystemStrings.str_lastLevelBestTime).getValue())));
			}
			
			myNextButton.setEnabled(true);
			myRestartButton.setEnabled(true);
			
			setupHiddenItems(levelObject.getLevelNum());
			setupStars(stars);

			// Drops the listener bound by an earlier initialize so that only the branch chosen
			// below responds.
			myNextButton.removeAllListeners();
			int currentLevel = levelObject.getLevelNum();
			
			// && binds tighter than ||, so this is the last-level test for each edition. With 20
			// base levels and 5 extra: a collector's edition ends at level 25, others end at level
			// 20, and both open the authors window.
			if (Configuration.GetCollectorsEdition() && currentLevel >= Configuration.GetLevelsNumber() + Configuration.GetExtraLevelsNumber() || !Configuration.GetCollectorsEdition() && currentLevel >= Configuration.GetLevelsNumber())
			{
				// With an empty action only the listener runs, closing the popup and opening the
				// authors window with its back button set to "GOTO_MENU".
				myNextButton.BUTTON_ACTION = string.Empty;
				myNextButton.addListener(delegate(NIButtonBaseMesh btn)
				{
					hideNow();
					global::taltedex.TaltedexBootManager.openAuthorsWindow().setBackButtonAction("GOTO_MENU");
				});
				return;
			}
			
			// Collector's edition only, finishing the last base level while the current mode's
			// "_EXTRA_UNLOCKING_SHOWN" flag is unset: Next returns to the menu. This popup never
			// sets that flag.
			if (Configuration.GetCollectorsEdition() && currentLevel == Configuration.GetLevelsNumber() && !Game2.Persistence.GetBool(Game2.GetCurrentModeName() + "_EXTRA_UNLOCKING_SHOWN"))
			{
				myNextButton.BUTTON_ACTION = "GOTO_MENU";
				myNextButton.addListener(delegate(NIButtonBaseMesh btn)
				{
					hideNow();
				});
				return;
			}
			
			
			// Only collector's edition reaches here with level >= base, since other editions
			// returned above. For example, with base 20, levels 21 to 24, or 20 once the flag is
			// set, go to the extra map.
			if (currentLevel >= Configuration.GetLevelsNumber())
			{
				myNextButton.BUTTON_ACTION = "GOTO_EXTRA_MAP";
				myNextButton.addListener(delegate(NIButtonBaseMesh btn)
				{
					hideNow();
				});
				return;
			}
			
			// Every remaining level, below the base count, returns to the map.
			myNextButton.BUTTON_ACTION = "GOTO_MAP";
			myNextButton.addListener(delegate(NIButtonBaseMesh btn)
			{
				hideNow();
			});
		}

		/// <summary>
		/// For each of the first `stars` stars, four tweens are built and started together by one
		/// delayed job. Stars past the count are hidden. A count above 3 acts as 3, and 0 or less
		/// hides all.
		/// </summary>
		private void setupStars(int stars)
		{
			float delay = 2f;
			for (int i = 0; i < 3; ++i)
			{
				// Every star, shown or hidden, is first offset by 0.1 in z; only the X tween's
				// second half puts a shown star back at its rest z.
				myStars[i].transform.localPosition = TransformUtils.WithZ(myStarLocalPositions[i], myStarLocalPositions[i].z + 0.1f);
				
				if (i < stars)
				{
					ni.game.based.BaseObject star = myStars[i];
					star.setActive(true);
					
					UnityEngine.Vector3 pos0 = myStarLocalPositions[i];
					// A random side gives an absolute local x of -5 or +5, not an offset from the
					// rest position.
					float enemyX = UnityEngine.Random.Range(-1f, 1f) < 0f ? -5f : 5f;
					
					// X path: 1 s out to the random side at rest z + 0.1, then 1 s back to rest x
					// and z. Each step writes both the Unity transform and TransformDataComponent
					// so they agree.
					ITween starTweenX = new TweenSequence(new ITween[]
					{
						new FloatTween(1f, pos0.x, enemyX, new EasingFunction(Ease.easeOut), delegate(object value)
						{
							float x = (float)value;
							star.transform.localPosition = new UnityEngine.Vector3(x, star.transform.localPosition.y, pos0.z + 0.1f);
							star.TransformDataComponent.setLocalPosition(new UnityEngine.Vector3(x, star.TransformDataComponent.localY, pos0.z + 0.1f));
						}, false),
						new FloatTween(1f, enemyX, pos0.x, new EasingFunction(Ease.easeIn), delegate(object value)
						{
							float x = (float)value;
							star.transform.localPosition = new UnityEngine.Vector3(x, star.transform.localPosition.y, pos0.z);
							star.TransformDataComponent.setLocalPosition(new UnityEngine.Vector3(x, star.TransformDataComponent.localY, pos0.z));
						}, false),
					}, false);
					
					myTweens.Add(starTweenX);
					
					// Y path: jumps to rest y + 2, rises to +3 over 1 s, then falls to rest y over
					// 1 s, ending with the X path at 2 s.
					ITween starTweenY = new TweenSequence(new ITween[]
					{
						new FloatTween(1f, pos0.y + 2, pos0.y + 3, new EasingFunction(Ease.easeOut), delegate(object value)
						{
							float y = (float)value;
							star.transform.localPosition = new UnityEngine.Vector3(star.transform.localPosition.x, y, star.transform.localPosition.z);
							star.TransformDataComponent.setLocalPosition(new UnityEngine.Vector3(star.TransformDataComponent.localX, y, star.TransformDataComponent.localZ));
						}, false),
						new FloatTween(1f, pos0.y + 3, pos0.y, new EasingFunction(Ease.easeIn), delegate(object value)
						{
							float y = (float)value;
							star.transform.localPosition = new UnityEngine.Vector3(star.transform.localPosition.x, y, star.transform.localPosition.z);
							star.TransformDataComponent.setLocalPosition(new UnityEngine.Vector3(star.TransformDataComponent.localX, y, star.TransformDataComponent.localZ));
						}, false),
					}, false);
					
					// Copied per iteration so each star's callback plays its own sound,
					// "win_star_0" to "win_star_2", when its Y path lands.
					int local_i = i;
					starTweenY.SetOnCompleted(delegate
					{
						Game2.GameRegistry.playASound("win_star_" + local_i, false, 8, false);
					});
					
					myTweens.Add(starTweenY);
					
					// Scale shrinks 1.12 to 0.94 over 2 s, matching the flight, then pops to 1.64
					// and back to 1 over 0.3 s after landing.
					ITween scaleTween = new TweenSequence(new ITween[]
					{
						new FloatTween(2, 1.12f, 0.94f, new EasingFunction(Ease.easeOut), delegate(object value)
						{
							float s = (float)value;
							star.transform.localScale = new UnityEngine.Vector3(s, s, 1f);
							star.TransformDataComponent.setScale(s, s);
						}, false),
						new FloatTween(0.15f, 0.94f, 1.64f, new EasingFunction(Ease.easeOut), delegate(object value)
						{
							float s = (float)value;
							star.transform.localScale = new UnityEngine.Vector3(s, s, 1f);
							star.TransformDataComponent.setScale(s, s);
						}, false),
						new FloatTween(0.15f, 1.64f, 1f, new EasingFunction(Ease.easeIn), delegate(object value)
						{
							float s = (float)value;
							star.transform.localScale = new UnityEngine.Vector3(s, s, 1f);
							star.TransformDataComponent.setScale(s, s);
						}, false),
					}, false);
					
					myTweens.Add(scaleTween);
					
					// Listed with the others so that cancelJobsAndTweens stops this endless
					// rotation as well.
					FloatTween rotateTween = Tweens.rotateForever(star.transform, 1f, 2.3f);
					myTweens.Add(rotateTween);
					
					// Start delay is delay × i × 200: 0, 400 and 800 for stars 0, 1 and 2, in the
					// units ScheduleJob takes.
					myJobs.Add(Game2.UpdateLoop.ScheduleJob((int)(delay * i * 200f), new VoidCallback(delegate
					{
						TweenManager.Play(rotateTween);
						TweenManager.Play(starTweenX);
						TweenManager.Play(starTweenY);
						TweenManager.Play(scaleTween);
					}), "startStarTweenJob" + i, false, 0));
				}
				else
				{
					myStars[i].setActive(false);
				}
			}
		}
		
		/// <summary>
		/// Shows "collected/total", for example "2/5"; the total is 0 when the level has no
		/// hidden-object variable.
		/// </summary>
		private void setupHiddenItems(int levelNumber)
		{
			ni.core.LevelData levelData = Game2.GetBootManager().getGameDataModel().getLevelData(levelNumber);
			int eggsNum = 0;
			System.IComparable eggsValue = levelData.getVariableValue(TaltedexStrings.str_hiddenObjectVar);
			if (eggsValue != null)
			{
				eggsNum = ni.utils.math.TypeConvert.asInt(eggsValue);
			}
			
			int collectedEggCount = global::taltedex.logic.TaltedexLogicHelper.getMaxCollectedEggsCount(levelNumber);
			
			myHiddenItemsValue.setText(collectedEggCount + "/" + eggsNum, "");
		}
		
		/// <summary>
		/// Hides the four time texts and lifts the faith and hidden-item rows by 0.45, to -1.6 and
		/// -2.0.
		/// </summary>
		private void setupNoTime()
		{
			myYourTimeLabel.setActive(false);
			myYourTimeValue.setActive(false);
			myBestTimeLabel.setActive(false);
			myBestTimeValue.setActive(false);
			
			myFaithInGodsLabel.transform.localPosition = TransformUtils.WithY(myFaithInGodsLabel.transform.localPosition, -2.05f + 0.45f);
			myFaithInGodsValue.transform.localPosition = TransformUtils.WithY(myFaithInGodsValue.transform.localPosition, -2.05f + 0.45f);
			myHiddenItemsLabel.transform.localPosition = TransformUtils.WithY(myHiddenItemsLabel.transform.localPosition, -2.45f + 0.45f);
			myHiddenItemsValue.transform.localPosition = TransformUtils.WithY(myHiddenItemsValue.transform.localPosition, -2.45f + 0.45f);
		}
		
		/// <summary>
		/// Sets the same rows back to absolute Y values, so switching layouts on a reused popup
		/// never adds up offsets.
		/// </summary>
		private void setupWithTime()
		{
			myYourTimeLabel.setActive(true);
			myYourTimeValue.setActive(true);
			myBestTimeLabel.setActive(true);
			myBestTimeValue.setActive(true);
			
			myFaithInGodsLabel.transform.localPosition = TransformUtils.WithY(myFaithInGodsLabel.transform.localPosition, -2.05f);
			myFaithInGodsValue.transform.localPosition = TransformUtils.WithY(myFaithInGodsValue.transform.localPosition, -2.05f);
			myHiddenItemsLabel.transform.localPosition = TransformUtils.WithY(myHiddenItemsLabel.transform.localPosition, -2.45f);
			myHiddenItemsValue.transform.localPosition = TransformUtils.WithY(myHiddenItemsValue.transform.localPosition, -2.45f);
		}

		public override void showNow()
		{	
			Game2.Windows.openWithFog(this, () =>
			{
				// The window is registered as a System window inside openWithFog's callback.
				Game2.Windows.addWindow(this, WindowType.System);
			}, null);
		}

		protected override void onHide()
		{
			cancelJobsAndTweens();
		}
		
		/// <summary>
		/// Jobs are cancelled before tweens are destroyed, so no pending job can start a tween that
		/// is already gone. Null entries are skipped and both lists end empty.
		/// </summary>
		private void cancelJobsAndTweens()
		{
			for (int i = 0; i < myJobs.Count; ++i)
			{
				Job job = myJobs[i];
				Game2.UpdateLoop.CancelJob(job);
			}
			myJobs.Clear();
			
			for (int i = 0; i < myTweens.Count; ++i)
			{
				ITween tween = myTweens[i];
				if (tween != null)
				{
					tween.Start(false);
					tween.destroy(false);
				}
			}
			myTweens.Clear();
		}
	}
}
