/*
 * Fills and lays out a level info popup with four lines: title, times played, best time and hidden
 * items. The int overload reads persisted per-mode, per-level statistics and shows them only for
 * reached levels, or for any level when debug and cheat modes are both on. The string overload
 * sets free text and clears the hidden-items line. While the tutorial variable is positive,
 * showing is turned off.
 */
using Application;
using taltedex.logic;
using ni.core;
using ni.events;
using ni.game.based;
using ni.game.based.text;
using ni.game.logic;
using ni.ui;
using ni.ui.alignment;
using ni.utils.calc;
using ni.utils.math;
using ni.utils.str;
using UnityEngine;
using Object = UnityEngine.Object;

namespace taltedex.ui
{
	public class MapInfoPopup : InfoPopupBase
	{
		private readonly Str myBackTexture = Str.create("Textures/ui/level/messagebarbg2");

		private static readonly Str str_TitleTextStyle = Str.create("BrushtypeSemiboldBoldYellow31_OutlineDarkRed");
		private NITextContainer myPlayedTime;
		private NITextContainer myBestTime;
		private NITextContainer myHiddenItems;

		private static readonly Str str_TextStyle = Str.create("BrushtypeSemiboldBoldDarkBlue27");

		private static readonly Str LEVEL_NOT_AVAILABLE = Str.create("%level_not_available%");
		private static readonly Str LEVEL_PLAYED_TIMES = Str.create("%level_played_times%");
		private static readonly Str best_time_with_value = Str.create("%best_time_with_value%");

		/// <summary>
		/// Always sets the title and clears the three detail lines first, so a locked level shows
		/// the title alone.
		/// </summary>
		public void setTexts(int levelNumber) {
			var gameplayMode = Game2.GetCurrentModeName().String;

			myTitleHolder.Text.setText("%level_number%", EELevelObject.getLevelTitle(levelNumber).ToString());

			myPlayedTime.Text.setText(string.Empty, "");
			myBestTime.Text.setText(string.Empty, "");
			myHiddenItems.Text.setText(string.Empty, "");

			var levelNotAvailableText = Game2.Platform.getText(LEVEL_NOT_AVAILABLE);

			if (levelNumber <= LogicHelper.getFirstNotPassedLevel() || (Configuration.GetDebugMode() && Configuration.GetCheatMode())) {
				// Statistics are keyed by mode and level. For example, level 5 reads
				// "<mode>_PLAY_TIMES_LEVEL_5" and "<mode>_BEST_TIME_LEVEL_5".
				var timesPlayed = Game2.Persistence.getInt(gameplayMode + "_PLAY_TIMES_LEVEL_" + levelNumber);

				var playedTimesText = string.Format(Game2.Platform.getText(LEVEL_PLAYED_TIMES), StringUtils.formatInt(timesPlayed));
				myPlayedTime.Text.setText(playedTimesText, "");

				// The best time is stored in milliseconds and formatted as MM:SS. It is shown only
				// when the current mode is enabled.
				if (Game2.IsCurrentModeEnabled()) {
					var bestTextValue = string.Format(Game2.Platform.getText(best_time_with_value), 
						StringUtils.millisecondsToMMSSTimeString(Game2.Persistence.getInt(gameplayMode + "_BEST_TIME_LEVEL_" + levelNumber)));
					myBestTime.Text.setText(bestTextValue, "");
				}

				setupHiddenItems(levelNumber);
			}
		}

		/// <summary>
		/// Shows collected over maximum hidden items, such as "3/10". A level without the
		/// hidden-object variable gets a maximum of 0.
		/// </summary>
		private void setupHiddenItems(int levelNumber) {
			var levelData = Game2.GetBootManager().getGameDataModel().getLevelData(levelNumber);

			var maxHiddenObjectValue = 0;
			var maxObjectValue = levelData.getVariableValue(TaltedexStrings.str_hiddenObjectVar);

			if (maxObjectValue != null) {
				maxHiddenObjectValue = TypeConvert.asInt(maxObjectValue);
			}
			
			var maxCollectedObjectCount = TaltedexLogicHelper.getMaxCollectedEggsCount(levelNumber);

			myHiddenItems.Text.setText(Game2.Platform.getText(Str.create("%hidd_item_win%")) + " " + maxCollectedObjectCount + "/" + maxHiddenObjectValue, "");
		}

		/// <summary>
		/// The hidden-items line is always cleared, since this overload has no level to compute it
		/// from.
		/// </summary>
		public void setTexts(string titleText, string firstText = "", string secondText = "") {
			myTitleHolder.Text.setText(titleText, "");
			myPlayedTime.Text.setText(firstText, "");
			myBestTime.Text.setText(secondText, "");
			myHiddenItems.Text.setText(string.Empty, "");
		}

		protected override void createControls() {
			base.createControls();

			myTitleHolder.Text.setFontStyle(str_TitleTextStyle);

			// The three detail lines share the same style and line height; only their names
			// differ.
			myPlayedTime = createObject<NITextContainer>(null, true);
			myPlayedTime.name = "myDescriptorHolder";
			myPlayedTime.HeightStep = 0.36f;
			var playedTimesTmp = myPlayedTime.Text;
			playedTimesTmp.setAlignment(NITextAlignmentOptions.Center);
			playedTimesTmp.setFontStyle(str_TextStyle);	
			playedTimesTmp.setTextAsIs(string.Empty);
			playedTimesTmp.drawGizmos(Color.green);
			myPlayedTime.initSize();

			myBestTime = createObject<NITextContainer>(null, true);
			myBestTime.name = "myBestTime";
			myBestTime.HeightStep = 0.36f;
			var bestTimeTmp = myBestTime.Text;
			bestTimeTmp.setAlignment(NITextAlignmentOptions.Center);
			bestTimeTmp.setFontStyle(str_TextStyle);
			bestTimeTmp.setTextAsIs(string.Empty);
			bestTimeTmp.drawGizmos(Color.green);
			myBestTime.initSize();

			myHiddenItems = createObject<NITextContainer>(null, true);
			myHiddenItems.name = "myHiddenItems";
			myHiddenItems.HeightStep = 0.36f;
			var hiddenItemsTmp = myHiddenItems.Text;
			hiddenItemsTmp.setAlignment(NITextAlignmentOptions.Center);
			hiddenItemsTmp.setFontStyle(str_TextStyle);
			hiddenItemsTmp.setTextAsIs(string.Empty);
			hiddenItemsTmp.drawGizmos(Color.green);
			myHiddenItems.initSize();

			myContent.addChild(myPlayedTime, default(Vector3), false);
			myContent.addChild(myBestTime, default(Vector3), false);
			myContent.addChild(myHiddenItems, default(Vector3), false);
			// The lines are chained so each sits against the one before it: title, then played
			// time, then best time, then hidden items.
			myContent.addLayout(new CenterBottomLayout(myPlayedTime, myTitleHolder, Anchor.TOP, 0f, 0f));
			myContent.addLayout(new CenterBottomLayout(myBestTime, myPlayedTime, Anchor.TOP, 0f, 0f));
			myContent.addLayout(new CenterBottomLayout(myHiddenItems, myBestTime, Anchor.TOP, 0f, 0f));
		}

		protected override void onCreated() {
			var tutorialVar = Game2.MainLogic.getVariable(SystemStrings.str_IsTutorialActive);

			// Any positive tutorial value blocks showing the popup, and 0 or below allows it
			// again. The listener id is kept so the destroy handler can remove this exact
			// listener.
			var tutorialVarListenerId = tutorialVar.addValueListener(delegate (CalcVarBase calcVar, float oldValue, float newValue) {
				myIsShowEnabled = TypeConvert.asFloat(newValue) <= 0;
			});

			addDestroyHandler(delegate {
				tutorialVar.removeValueListener(tutorialVarListenerId);
				cleanUp();
			}, null);

			base.onCreated();
		}

		public override void initialize(int showTimeout, int hideTimeout, float showTweenDuration) {
			// The background texture is set before the base initialization runs.
			initBackInfo(myBackTexture);
			base.initialize(showTimeout, hideTimeout, showTweenDuration);
		}
	}
}
