/*
 * Builds an extras window with four categories (level guides, concept art, music tracks and a
 * collectible list), shown one at a time inside a shared slide area. Each category button stores
 * its name in myActiveButtonName and calls setup. setup restores any saved background sound,
 * resets the button meshes and navigation, then rebuilds the slide area's grid for the chosen
 * category. Grid rows are filled through per-item callbacks that look up children by name, so the
 * item templates must contain those children. Music playback state (current track id, saved
 * position, timer job) lives in fields shared by the play, pause and timer callbacks, and
 * restoreMusic clears it on every category switch and on destroy. Art and music downloads write
 * files into a folder under the user's Documents and show a temporary info bar.
 */
using System;
using System.Collections.Generic;
using ni.animation.mesh;
using ni.game.based;
using ni.game.based.text;
using ni.game.based.ui;
using ni.game.logic;
using ni.utils.calc;
using ni.utils.str;
using UnityEngine;
using ni.core;
using ni.ui;
using ni.camera;
using ni.utils.math;
using Application;
using Callbacks;
using App.Events;

namespace taltedex.ui.extra
{
	public class ExtraBoxWindow : UIWindowBase
	{
		/// <summary>
		/// The start value is replaced in onCreated by a Documents-based path; both download
		/// handlers read the field at click time, so they use the replaced value.
		/// </summary>
		public static string EXTRA_CONTENT_SAVES_PATH = Game2.DataPath() + "/Extra Content";
		
		private static readonly Str str_DataWindows_ExtraBoxArtView = Str.create("Data/Windows/ExtraBoxArtView");
		
		/// <summary>
		/// updateButtonStates gives the active category button "btnextra1" and every other category
		/// button "btnextra0".
		/// </summary>
		private static readonly Str str_btnExtraChosen = Str.create("btnextra1");
		private static readonly Str str_btnExtraDefault = Str.create("btnextra0");
		
		private static readonly Str str_smextraguidelock = Str.create("smextraguidelock");
		private static readonly Str str_extrastar0 = Str.create("extrastar0");
		private static readonly Str str_extrastar1 = Str.create("extrastar1");
		private static readonly Str strKoLocalekey = Str.create("ko");
		
		//additional info text bar fields
		private NISlideAreaNew mySlider;
		private MeshAnimator myTextBar;//additional info text bar;
		private TextObjectTMP myTextBarInfoText;
		// /additional info text bar fields
		
		//Buttons
		private List<NIButtonMesh> myButtons = new List<NIButtonMesh>();
		/// <summary>
		/// Order matters: index 0 is the category opened first and the one the guides menu button
		/// returns to. The names must also match the strings compared in updateSelectedCategory and
		/// the child objects looked up in onCreated.
		/// </summary>
		private static List<Str> myButtonsNames = new List<Str>()
		{
			Str.create("GuideButton"), 
			Str.create("ConceptArtButton"), 
			Str.create("MusicButton"),
			Str.create("CollectionButton"),
			};
		//...Buttons

		private int myFirstNotPassedLevel;
		
		//fields for music category-----------------------------
		private string mySavedMusicPath;
		/// <summary>
		/// Name and folder of the sound playing when the music category opened, so restoreMusic can
		/// restart it; an empty name means there is nothing to restore.
		/// </summary>
		private Str mySavedMusicName;
		/// <summary>
		/// Arrays indexed by grid row id; resetMusicItem reads myExtraMusicTimes[id] for every row,
		/// so the times array must be at least as long as the file list.
		/// </summary>
		private Str[] myExtraMusicFileNames;
		private string[] myExtraMusicTimes;
		
		/// <summary>
		/// Grid id of the extra track currently playing or paused, -1 when none.
		/// </summary>
		private int myPlayedTrackID = -1;
		/// <summary>
		/// Last known playback fraction, -1 when none is saved; resetMusicItem uses it to draw the
		/// playing row while paused.
		/// </summary>
		private float mySavedPercentage = -1f;
		// ...fields for music category
		
		//fields for art category------
		private string[] myExtraArtFileNames;
		// fields for art category
		
		//jobs		
		private Job myCancelShowTextBarMultilineJob;
		/// <summary>
		/// Timer job that refreshes the playing row; each new play and restoreMusic pass the
		/// previous job to UpdateLoop.Enqueue before replacing or dropping it.
		/// </summary>
		private Job myUpdateMusicTimeJob;
		
		// /jobs
		
		private Str myActiveButtonName = Str.Empty;
		
		/// <summary>
		/// Paired by index with myExtraCollectionItemRes: entry i here gives the localization key
		/// base for the name and its "_desc" text, entry i there gives the mesh. The row count
		/// comes from this list, so both lists must keep the same length.
		/// </summary>
		private List<Str> myExtraCollectionItemNames = new List<Str>()
		{
			Str.create("caduceus"),
			Str.create("treasurefiv"),
			Str.create("eyecyclops"),
			Str.create("sirenamulet"),
			Str.create("brotherlystaff"),
			Str.create("goldfeather"),
			Str.create("knowledgepriests")
		};
		private List<Str> myExtraCollectionItemRes = new List<Str>()
		{
			Str.create("extracollection0"),
			Str.create("extracollection1"),
			Str.create("extracollection2"),
			Str.create("extracollection3"),
			Str.create("extracollection4"),
			Str.create("extracollection5"),
			Str.create("extracollection6")
		};

		//navigation buttons
		private NIButtonMesh myLeftButton;
		private NIButtonMesh myRightButton;
		private NIButtonMesh myMenuButton;
		//... navigation buttons
		
		protected override void onCreated() {
			base.onCreated();
			
			// The save folder becomes Documents/My Games/<company>/<product>, with backslashes
			// turned into forward slashes and any ':' in the product name turned into '.', a
			// character Windows does not allow in folder names.
			EXTRA_CONTENT_SAVES_PATH = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments).Replace("\\", "/");
			EXTRA_CONTENT_SAVES_PATH = EXTRA_CONTENT_SAVES_PATH + "/My Games/" + Game2.CompanyName + "/" + Game2.ProductName.Replace(":", ".");
			
			//==============================
			//		additional infoTextBar
			//------------------------------
			
			myTextBar = getChildByName<MeshAnimator>("TextBar");
			// The text bar starts hidden; the info text is looked up only when the bar exists, and
			// setBottomPanelPositionAndSize needs both of them.
			if (myTextBar != null) {
				myTextBar.setActive(false);
				myTextBarInfoText = getChildByName<TextObjectTMP>("InfoText");
			}
			
			MeshAnimatorObject backgroundFill = getChildByName<MeshAnimatorObject>("backgroundFill");
			if(backgroundFill != null) {
				// Window background: a white pixel texture tinted with the same colour as even
				// rows in updateButtonBack, rotated 45 degrees around Z.
				backgroundFill.myMeshAnimator.transform.rotation = Quaternion.Euler(0f, 0f, 45f);
				ResourceHandle<Texture> whitePixelTexture = Game2.Profile.Load<Texture>(SystemStrings.str_whitePixelPath);
				backgroundFill.myMeshAnimator.rendererHolder.setTexture(whitePixelTexture.Asset());
				backgroundFill.myMeshAnimator.rendererHolder.setRGBT(new Vector4(0.2706f, 0.2627f, 0.4784f, 1f));
				backgroundFill.myMeshAnimator.rendererHolder.updateShader();
			}
			

			// Buttons missing from the window are skipped, so myButtons may hold fewer than four
			// entries. Each listener stores the clicked button's own name, which must equal one of
			// the strings in updateSelectedCategory for a category to be built.
			for (int i = 0; i < myButtonsNames.Count; i++) {
				NIButtonMesh categoryButton = getChildByName<NIButtonMesh>(myButtonsNames[i].String);
				if (categoryButton != null) {
					myButtons.Add(categoryButton);
					
					categoryButton.addListener((btn) => {
						myActiveButtonName = btn.getName();
						setup();
					});
				}
			}
			
			// The left, right and guides menu buttons start hidden; setupNavigationButtons shows
			// them only after a level guide is opened.
			myLeftButton = getChildByName<NIButtonMesh>("LeftButton");
			if (myLeftButton != null) {
				myLeftButton.setActive(false);
			}
			
			myRightButton = getChildByName<NIButtonMesh>("RightButton");
			if (myRightButton != null) {
				myRightButton.setActive(false);
			}
			
			myMenuButton = getChildByName<NIButtonMesh>("guidesMenuButton");
			if (myMenuButton != null) {
				myMenuButton.setActive(false);
				// Goes back from a single guide to the guide list by selecting index 0 again.
				myMenuButton.addListener((btn) => {
					myActiveButtonName = myButtonsNames[0];
					setup();
				});
			}
			
			myActiveButtonName = myButtonsNames[0];

			// mySlider must exist before setup runs, because setup and every category builder use
			// it without a null check.
			mySlider = getChildByName<NISlideAreaNew>("NISlideAreaNew");
			// Read once here; collection unlock status uses this cached value for the whole life
			// of the window.
			myFirstNotPassedLevel = LogicHelper.getFirstNotPassedExtraLevel();
			setup();
			
			// Restores any saved background sound and drops the music timer job when the window
			// closes.
			addDestroyHandler(() => {
				restoreMusic();
			}, null);
		}
		
		/// <summary>
		/// restoreMusic runs first so that leaving the music category clears playback state and
		/// restarts the saved sound. updateButtonStates also hides the navigation buttons, which
		/// only a guide click shows again.
		/// </summary>
		private void setup() {
			
			restoreMusic();
			updateButtonStates();
			updateSelectedCategory();
			mySlider.setWheelEnabled(true);
		}
		
		
		/// <summary>
		/// Sets the message, then places the bar through setBottomPanelPositionAndSize.
		/// </summary>
		private void setupHorizontalBar(string text) {
			if (myTextBarInfoText != null) {
				myTextBarInfoText.setText(text);
			}
			setBottomPanelPositionAndSize();
		}
		
		/// <summary>
		/// End result: the text sits at (width/2, -height/2) inside the bar, and the bar's local X
		/// is -width/2 + 0.5 with its Y one bar height above the camera's lowest visible Y.
		/// Example: width 10, height 2 and min Y -5 give the text (5, -1) and the bar (-4.5, -3).
		/// </summary>
		public void setBottomPanelPositionAndSize() {
			if (myTextBar != null && myTextBarInfoText != null) {
				float barWidth = myTextBar.getWindowWidth();
				float barHeight = myTextBar.getWindowHeight();
				
				myTextBar.transform.position = TransformUtils.offsetX(myTextBar.transform.position, -barWidth / 2);
				
				Vector3 textPos = myTextBarInfoText.transform.localPosition;
				myTextBarInfoText.transform.localPosition = new Vector3(barWidth / 2, -barHeight/2, textPos.z);  

				Vector3 barPos = myTextBar.transform.localPosition;
				myTextBar.transform.localPosition = new Vector3(-barWidth / 2 + 0.5f, CameraUtils.getMinY() + barHeight, barPos.z);
			}
		}
		
		/// <summary>
		/// Fills one guide list row for levelNumber with its title, stars and times. The level
		/// button is live only if the previous level was completed (level 1 always counts as
		/// completed) or both debug and cheat mode are on; otherwise it shows the lock mesh and is
		/// disabled.
		/// </summary>
		private void setupGuideButton(int levelNumber, BaseObject item) {
			
			TextObjectTMP txt = item.getChildByName<TextObjectTMP>("level_txt");
			txt.setActive(true);
			txt.setTextAsIs(string.Format(Game2.Platform.GetTextByKey(Str.create("%level_number%")), EELevelObject.getLevelTitle(levelNumber)));

			//stars
			Str levelTypeStr = Game2.GetCurrentModeName();
			// The star count comes from the persisted key "<mode>_STARS_LEVEL_<n>", and star i is
			// lit when i is below it: a count of 2 lights star0 and star1 and leaves star2 dim.
			int levelPassedStarsNum = Game2.Persistence.GetInt(levelTypeStr + "_STARS_LEVEL_" + levelNumber);

			for (int i = 0; i < 3; i++) {
				MeshAnimatorObject star = item.getChildByName<MeshAnimatorObject>("star" + i);
				star.setMesh(i < levelPassedStarsNum? str_extrastar1 : str_extrastar0);
				correctStencilMask(star.myMeshAnimator);
			}
			
			setTimeValues(levelNumber, item);
			
			//was level passed
			bool levelWasCompleted = true;
			if (levelNumber > 1) {
				levelWasCompleted = LogicHelper.isLevelWasCompletedFullNumber(levelNumber - 1);	
			}
			
			//bind button to child
			NIButtonMesh levelButton = item.getChildByName<NIButtonMesh>("level_btn");
			
			if ((Configuration.GetDebugMode() && Configuration.GetCheatMode()) ||
				levelWasCompleted)
			{
				if (levelButton != null) {
					levelButton.setEnabled(true);
					levelButton.setMesh(Str.create("smextraguide" + levelNumber));
					correctStencilMask(levelButton.myMeshAnimator);
					
					// Old listeners are removed first, so the button never keeps a handler for
					// another level.
					levelButton.removeAllListeners();
					levelButton.addListener((btn) => {
						// Opening a guide replaces the list in the same slide area and shows the
						// navigation buttons for that level.
						showGuideForLevel(levelNumber, this, mySlider);
						setupNavigationButtons(levelNumber);
					});
				}
			} else {
				if (levelButton != null) {
					levelButton.setEnabled(false);
					levelButton.setMesh(str_smextraguidelock);
					correctStencilMask(levelButton.myMeshAnimator);
				}
			}
		}
		
		/// <summary>
		/// Public and static: it takes the parent holding a "subTitle" text and the slide area to
		/// refill, so it does not depend on this window's fields. It replaces the area's content
		/// with one ExtraPassingLevel item holding the guide text, level logo and resource values.
		/// </summary>
		public static void showGuideForLevel(int levelNumber, BaseObject parent, NISlideAreaNew slideArea) {
			parent.getChildByName<TextObjectTMP>("subTitle").setTextAsIs(Game2.Platform.GetText("%level_guide_label%").Replace("{}", EELevelObject.getLevelTitle(levelNumber).ToString()));
			
			slideArea.resetContent();
			
			IGridLayout gridLayout = slideArea.getContentContainer();
			gridLayout.setGridItemTemplate("Data/Windows/ExtraPassingLevel");
			gridLayout.setParameters(1, 0, 0.1f, 0.1f);
			
			// Item height grows with text length, faster for Korean: a 500-character text gives 4
			// + 10 = 14 under "ko" and 4 + 4 = 8 otherwise.
			string guideTextString = Game2.Platform.GetText("%level_" + levelNumber + "_guide%");
			if (Configuration.GetLocale() == strKoLocalekey) {
				gridLayout.setItemHeight(4f + guideTextString.Length * 0.02f);	
			} else {
				gridLayout.setItemHeight(4f + guideTextString.Length * 0.008f);
			}
			
			
			gridLayout.setup(1, (id, control) => {
				BaseObject item = (BaseObject)control;
				
				TextObjectTMP guideText = item.getChildByName<TextObjectTMP>("guide_txt");
				guideText.setText(guideTextString);
				
				
				MeshAnimatorObject levelLogo = item.getChildByName<MeshAnimatorObject>("LevelLogo");
				if (levelLogo != null) {
					levelLogo.setMesh(Str.create("extraguide" + levelNumber));
					correctStencilMask(levelLogo.myMeshAnimator);
				}
				
				LevelData levelData = Game2.GetBootManager().getGameDataModel().getLevelData(levelNumber);
				List<CalcVarBase> resourceVars = Game2.MainLogic.getVariables(SystemStrings.str_resource);
				// Each resource variable maps to an icon/text slot by its resource order. A
				// negative order, or a row without both children for that slot, is skipped, and a
				// level with no value for the resource shows 0.
				for (int j = 0; j < resourceVars.Count; j++) {
					Str resName = resourceVars[j].getName();

					int resOrder = Game2.GetBootManager().getGameDataModel().getResourceOrder(resName);

					if (resOrder >= 0) { 
						MeshAnimatorObject image = item.getChildByName<MeshAnimatorObject>("resourceIcon" + resOrder);
						TextObjectTMP text = item.getChildByName<TextObjectTMP>("resourceText" + resOrder);
						if (text != null && image != null) { 
							image.setMesh(LogicHelper.getIconName(resName));
							correctStencilMask(image.myMeshAnimator);
							int resValue = 0;
							object val = levelData.getVariableValue(resName);
							if (val != null) {
								resValue = TypeConvert.asInt(val);
							}
							text.setTextAsIs(StringUtils.formatInt(resValue));
						}
					}
				}
			});
			slideArea.setWheelEnabled(true);
		}
		
		/// <summary>
		/// Sets the stencil mask and compare values on the renderer and pushes them with
		/// updateShader; it is applied to each mesh the code reconfigures inside slide area rows.
		/// </summary>
		private static void correctStencilMask(MeshAnimator meshAnimator) {
			meshAnimator.rendererHolder.StencilMask = 255;
			meshAnimator.rendererHolder.StencilComp = 3;
			meshAnimator.rendererHolder.updateShader();
		}
		
		/// <summary>
		/// Called with each newly shown level; the arrow listeners are rebound so they always step
		/// from the current level.
		/// </summary>
		private void setupNavigationButtons(int levelNumber) {
			
			if(myLeftButton != null) {
				myLeftButton.setActive(true);
			}
			if (myRightButton != null) {
				myRightButton.setActive(true);
			}
			if (myMenuButton != null) {
				myMenuButton.setActive(true);
			}
			
			if (myLeftButton != null && myRightButton != null) {
				myLeftButton.removeAllListeners();
				myRightButton.removeAllListeners();
				
				// Left is usable above level 1. Right needs a level below the total of regular
				// plus extra levels and, unless debug and cheat are both on, below the first not
				// passed level. Example: with first not passed level 12, level 11 can step right
				// to 12 but level 12 cannot step further.
				myLeftButton.setEnabled(levelNumber > 1);
				myLeftButton.addListener((b) => {
					int toLevelNumber = levelNumber - 1;
					showGuideForLevel(toLevelNumber, this, mySlider);
					setupNavigationButtons(toLevelNumber);
				});
				
				myRightButton.setEnabled(levelNumber < Configuration.GetLevelsNumber() + Configuration.GetExtraLevelsNumber() && 
										(levelNumber < LogicHelper.getFirstNotPassedLevel() || 
											(Configuration.GetDebugMode() && Configuration.GetCheatMode())));
				myRightButton.addListener((b) => {
					int toLevelNumber = levelNumber + 1;
					showGuideForLevel(toLevelNumber, this, mySlider);
					setupNavigationButtons(toLevelNumber);
				});
			}
		}
		
		/// <summary>
		/// Shows the child named "PlayButton" and hides "PauseButton"; showPauseButton does the
		/// reverse.
		/// </summary>
		private void showPlayButton(BaseObject item) {
			NIButtonMesh playButton = item.getChildByName<NIButtonMesh>("PauseButton");
			if (playButton != null) {
				playButton.setActive(false);
			}
			NIButtonMesh pauseButton = item.getChildByName<NIButtonMesh>("PlayButton");
			if (pauseButton != null) {
				pauseButton.setActive(true);
			}
		}
		
		private void showPauseButton(BaseObject item) {
			NIButtonMesh playButton = item.getChildByName<NIButtonMesh>("PauseButton");
			if (playButton != null) {
				playButton.setActive(true);
			}
			NIButtonMesh pauseButton = item.getChildByName<NIButtonMesh>("PlayButton");
			if (pauseButton != null) {
				pauseButton.setActive(false);
			}
		}
		
		/// <summary>
		/// Redraws a music row for a grid id, and every row gets its stored duration text. Rows
		/// other than the playing one go back to a play button, zero position and a hidden drag
		/// handle. The playing row shows its live or saved position and a visible handle.
		/// </summary>
		private void resetMusicItem(int id, IWindowControl control) { 
			BaseObject item = (BaseObject)control;
			if (item != null) {
				TextObjectTMP musicTime = item.getChildByName<TextObjectTMP>("trackTime");
				if (musicTime != null) {
					musicTime.setTextAsIs(myExtraMusicTimes[id]);
				}
				
				NIScrollMesh scroll = item.getChildByName<NIScrollMesh>("TrackScroll");
				if (id != myPlayedTrackID) {
					
					showPlayButton(item);
					if (scroll != null) { 
						scroll.setPercentage(0);
						scroll.showControlButton(false);
						NIProgressbarMesh scrollProgress = item.getChildByName<NIProgressbarMesh>("scrollProgress");
						if (scrollProgress != null) {
							scrollProgress.setValue(0, false);
						}
					}
				} else {
					//existed playback stuff
					if (Game2.GameRegistry.isSEPaused()) {
						updatePlayingItemUI(item, mySavedPercentage);
						showPlayButton(item);
					} else {
						updatePlayingItemUI(item, -1);
						showPauseButton(item);
					}
					
					if (scroll != null) { 
						scroll.showControlButton(true);
					}
				}
			}
		}

		/// <summary>
		/// Position is the registry's playback fraction unless setPercentage is above 0, so 0
		/// counts as no override, and the result is stored in mySavedPercentage. The bar and
		/// progress are left alone while the user drags. Time text is length*1000*fraction ms: 180
		/// s at 0.25 gives 45000 ms.
		/// </summary>
		private void updatePlayingItemUI(BaseObject playingItem, float setPercentage = -1) {
			NIScrollMesh scroll = playingItem.getChildByName<NIScrollMesh>("TrackScroll");
			NIProgressbarMesh scrollProgress = playingItem.getChildByName<NIProgressbarMesh>("scrollProgress");
			TextObjectTMP trackTimeText = playingItem.getChildByName<TextObjectTMP>("trackTime");
		
			float scrollPercentage = Game2.GameRegistry.getSEPercentage();
			if (setPercentage > 0) {
				scrollPercentage = setPercentage;
			}
			mySavedPercentage = scrollPercentage;
			
			if (scroll != null && !scroll.isDragged()) {
				scroll.setPercentage(scrollPercentage);
			}
			
			if (scrollProgress != null && scroll != null && !scroll.isDragged()) {
				scrollProgress.setValue(scrollPercentage, false);	
			}
			
			if (trackTimeText != null) {
				trackTimeText.setTextAsIs(StringUtils.millisecondsToMMSSTimeString((int)(Game2.GameRegistry.getSELength()*1000*scrollPercentage)));
			} 
		}
		
		/// <summary>
		/// Fills one row per collection item; icon sequence 0 shows an unlocked item and 1 a locked
		/// one, as decided by getCollectionItemStatus.
		/// </summary>
		private void openCollectionCategory() {
			setTextAsIs("subTitle", Game2.Platform.GetText("%collection_btn%"));
			
			mySlider.resetContent();
			IGridLayout gridLayout = mySlider.getContentContainer();
			gridLayout.setGridItemTemplate("Data/Windows/ExtraBoxCollection");
			gridLayout.setParameters(1, 0, 0.1f, 0.3f);
			
			gridLayout.setup((uint)myExtraCollectionItemNames.Count, (id, control) => {
				Str itemResName = myExtraCollectionItemRes[id];
				string itemName = StringUtils.asLocalizationKey(myExtraCollectionItemNames[id].String);
				string itemDescName = StringUtils.asLocalizationKey(myExtraCollectionItemNames[id].String + "_desc");
				bool isOpened = getCollectionItemStatus(id);
				BaseObject item = (BaseObject)control;
				//icon
				MeshAnimatorObject icon = item.getChildByName<MeshAnimatorObject>("icon");
				if (icon != null) {
					icon.setMesh(itemResName);
					if(isOpened) {
						icon.setSequence(0);	
					} else {
						icon.setSequence(1);
					}
					correctStencilMask(icon.myMeshAnimator);
				} 
				
				//name
				TextObjectTMP name = item.getChildByName<TextObjectTMP>("item_name");
				if (name != null) {
					name.setText(itemName);
				}
					
				TextObjectTMP text = item.getChildByName<TextObjectTMP>("item_desc");
				if (text != null) {
					text.setText(StringUtils.asLocalizationKey(itemDescName));
				}
			});
		}
		
		/// <summary>
		/// Each id unlocks once myFirstNotPassedLevel is above its own threshold. A value of 60
		/// unlocks ids 1, 0 and 3 (above 52, 54 and 59) and nothing else. Ids outside 0 to 6 stay
		/// locked.
		/// </summary>
		private bool getCollectionItemStatus(int id) {
			switch(id) {
				case 0:
					return myFirstNotPassedLevel > 54;
				case 1:
					return myFirstNotPassedLevel > 52;
				case 2:
					return myFirstNotPassedLevel > 64;
				case 3:
					return myFirstNotPassedLevel > 59;
				case 4:
					return myFirstNotPassedLevel > 70;
				case 5:
					return myFirstNotPassedLevel > 67;
				case 6:
					return myFirstNotPassedLevel > 68;
				default:
					return false;
			}	
		}
		
		private void openConceptArtCategory() {
			setTextAsIs("subTitle", Game2.Platform.GetText("%concept_art_btn%"));
			
			// The file list is re-read on each opening. Thumbnails are named smextraart1,
			// smextraart2 and so on by row id + 1, while full-size images come from a folder per
			// locale.
			myExtraArtFileNames = ExtraArtFileNames.Get();
			string artBigPath = "Extra/Textures/ArtBig/" + Configuration.GetLocale();
			
			mySlider.resetContent();
			IGridLayout gridLayout = mySlider.getContentContainer();
			gridLayout.setGridItemTemplate("Data/Windows/ExtraBoxArt");
			gridLayout.setParameters(1, 0, 0.1f, 0.3f);
			
			gridLayout.setup((uint)myExtraArtFileNames.Length, (id, control) => {
				BaseObject item = (BaseObject)control;
				updateButtonBack(item, id);

				MeshAnimatorObject icon = item.getChildByName<MeshAnimatorObject>("icon");
				if (icon != null) {
					icon.setMesh(Str.create("smextraart" + (id + 1)));
					correctStencilMask(icon.myMeshAnimator);
				}
				
				NIButtonMesh downloadButton = item.getChildByName<NIButtonMesh>("DownloadButton");
				if (downloadButton != null) {
					downloadButton.removeAllListeners();
					downloadButton.addListener((btn) => {
						// Creates the save folder on demand. The file name is the localized
						// product name (':' turned into '.'), a space, the art name and ".jpg".
						if (!System.IO.Directory.Exists(EXTRA_CONTENT_SAVES_PATH)) {
							System.IO.Directory.CreateDirectory(EXTRA_CONTENT_SAVES_PATH);
						}	
						
						string destPath = 
							EXTRA_CONTENT_SAVES_PATH + "/" + 
							Game2.Platform.GetText("%ProductName%").Replace(":", ".") + " " +
							myExtraArtFileNames[id] + ".jpg";
							
						Game2.Profile.SaveAsJpg(Str.create(artBigPath + System.IO.Path.DirectorySeparatorChar + myExtraArtFileNames[id]), 
																						destPath); 
																						
						string infoMessage = Game2.Platform.GetText("%extra_art_saved_to%");
						infoMessage = StringUtils.replaceFirst(infoMessage, "{}", destPath);
						setupHorizontalBar(infoMessage);
						
						if(myTextBar != null) {
							// The previous hide timer goes to UpdateLoop.Enqueue before the bar is
							// shown, and a new timer of 5000 is then scheduled to hide it.
							Game2.UpdateLoop.Enqueue(myCancelShowTextBarMultilineJob);
							myTextBar.setActive(true);
						}
						myCancelShowTextBarMultilineJob = Game2.UpdateLoop.ScheduleJob(5000,
								() => {
							if(myTextBar != null) {
								myTextBar.setActive(false);
							}
						}, "ShowHorizontalBarJob", false, 0);
					});
				}
				
				NIButtonMesh fullscreenButton = item.getChildByName<NIButtonMesh>("FullscreenButton");
				if (fullscreenButton != null) {
					fullscreenButton.removeAllListeners();
					fullscreenButton.addListener((btn) => {
						// Opens the full-size image in a system window; when that window's run
						// callback fires, the button is set back to up.
						ArtViewWindow artWindow = Game2.Windows.openWindow<ArtViewWindow>(str_DataWindows_ExtraBoxArtView, WindowType.System, null, false);
						artWindow.setPicturePath(Str.create(artBigPath + System.IO.Path.DirectorySeparatorChar + myExtraArtFileNames[id]));
						artWindow.run(() => {
							if (fullscreenButton != null) {
								fullscreenButton.setState(NIButtonStates.up);
							}
						});
					});
				}
			});
		}
		
		private void openMusicCategory() {
			setTextAsIs("subTitle", Game2.Platform.GetText("%music_btn%"));
			
			// Fetches the track list and durations, and saves the current sound's name and folder
			// so restoreMusic can restart it when this category is left.
			myExtraMusicFileNames = ExtraMusicFileNames.Get();
			myExtraMusicTimes = ExtraMusicTimes.Get();

			mySavedMusicName = Game2.GameRegistry.getSEPath();
			mySavedMusicPath =  Game2.GameRegistry.getSEFolder();
			 
			mySlider.resetContent();
			IGridLayout gridLayout = mySlider.getContentContainer();
			gridLayout.setGridItemTemplate("Data/Windows/ExtraBoxMusic");
			gridLayout.setParameters(1, 0, 0.1f, 0.1f);
			
			gridLayout.setup((uint)myExtraMusicFileNames.Length, (id, control) => {
				BaseObject item = (BaseObject)control;
				
				updateButtonBack(item, id);
				
				//download
				TextObjectTMP downloadText = item.getChildByName<TextObjectTMP>("composition_txt");
				if (downloadText != null) {
					downloadText.setText(StringUtils.asLocalizationKey("MUSIC_FILE_" + myExtraMusicFileNames[id]));
				} 
				
				
				NIButtonMesh downloadButton = item.getChildByName<NIButtonMesh>("DownloadButton");
				if (downloadButton != null) {
					downloadButton.removeAllListeners();
					downloadButton.addListener((btn) => {
					
						if (!System.IO.Directory.Exists(EXTRA_CONTENT_SAVES_PATH)) {
							System.IO.Directory.CreateDirectory(EXTRA_CONTENT_SAVES_PATH);
						}	
						
						// The saved file is named after the localized track title, not the raw
						// file name. Its bytes are exported from the copy under Extra/Audio/Bin,
						// not the Mp3 folder used for playback.
						string destPath = 
							EXTRA_CONTENT_SAVES_PATH + "/" + 
							Game2.Platform.GetText("%ProductName%").Replace(":", ".") + " " +
							Game2.Platform.GetText(StringUtils.asLocalizationKey("MUSIC_FILE_" + myExtraMusicFileNames[id])) + ".mp3";
						
																
						Game2.Profile.ExportTextAsset(Str.create("Extra/Audio/Bin/" + myExtraMusicFileNames[id]),
																																	destPath); 
																																	
						string infoMessage = Game2.Platform.GetText("%extra_music_saved_to%"); 
						infoMessage = StringUtils.replaceFirst(infoMessage, "{}", destPath);
						setupHorizontalBar(infoMessage);
					
						if (myTextBar != null) {
							Game2.UpdateLoop.Enqueue(myCancelShowTextBarMultilineJob);
							myTextBar.setActive(true);
						}
						myCancelShowTextBarMultilineJob = Game2.UpdateLoop.ScheduleJob(5000,
								() => {
							if(myTextBar != null) {
								myTextBar.setActive(false);
							}
						}, "ShowHorizontalBarJob", false, 0);
					});					
				}

				//stop track
				NIButtonMesh stopButton = item.getChildByName<NIButtonMesh>("PauseButton");
				if (stopButton != null) {
					stopButton.removeAllListeners();
					stopButton.addListener((btn) => {
						//save percentage
						mySavedPercentage = Game2.GameRegistry.getSEPercentage();
						
						Game2.GameRegistry.pauseSE(false);
						showPlayButton(item);
						if (myUpdateMusicTimeJob != null) {
							Game2.UpdateLoop.Enqueue(myUpdateMusicTimeJob);
						}
					});					
				}	
				
				//play track
				NIButtonMesh playButton = item.getChildByName<NIButtonMesh>("PlayButton");
				if (playButton != null) {
					playButton.removeAllListeners();
					playButton.addListener((btn) => {
						// Clicking the same id plays it again directly; a different id first sets
						// the volume percentage to 0. Both the old and new rows are redrawn so
						// only one shows the pause state.
						int oldPlayedTrackID = myPlayedTrackID;
						
						if (oldPlayedTrackID == id) {
							//continue play
							Game2.GameRegistry.playSE(myExtraMusicFileNames[id], false, "Extra/Audio/Mp3");
						} else {
							//start new play
							Game2.GameRegistry.setSEVolumePercentage(0);
							Game2.GameRegistry.playSE(myExtraMusicFileNames[id], false, "Extra/Audio/Mp3");
						}
						
						myPlayedTrackID = id;
						// The row view for the clicked id, fetched from the grid's visible items.
						BaseObject playingItem = (BaseObject)mySlider.getContentContainer().getVisibleItemView(myPlayedTrackID);
						resetMusicItem(myPlayedTrackID, playingItem);
						if (oldPlayedTrackID != -1) {
							resetMusicItem(oldPlayedTrackID, mySlider.getContentContainer().getVisibleItemView(oldPlayedTrackID));
						}
						
						NIScrollMesh trackScroll = playingItem.getChildByName<NIScrollMesh>("TrackScroll");
						NIProgressbarMesh scrollProgress = playingItem.getChildByName<NIProgressbarMesh>("scrollProgress");
						if (trackScroll != null) { 
							// Dragging moves only the progress bar; releasing the handle sends the
							// new fraction to setSEVolumePercentage.
							trackScroll.setChangeCompletedScrollDelegate(() => {
								Game2.GameRegistry.setSEVolumePercentage(trackScroll.getPercentage());	
							});
							
							trackScroll.setChangeScrollDelegate(() => { 
								if (scrollProgress != null) {
									scrollProgress.setValue(trackScroll.getPercentage(), false);	
								}
							});
						}
						
						//play timer
						if (myUpdateMusicTimeJob != null) {
							Game2.UpdateLoop.Enqueue(myUpdateMusicTimeJob);
						}
						// The timer callback acts only while the music category is active and a
						// track is set. It refreshes the visible playing row. Once the registry
						// reports the sound as paused, it clears the saved position and current
						// id, redraws that row as stopped and passes the job to Enqueue.
						myUpdateMusicTimeJob = Game2.UpdateLoop.ScheduleJob(200, 
								() => {
							if (myActiveButtonName.String == "MusicButton") {
								if (myPlayedTrackID != -1) {
									playingItem = (BaseObject)mySlider.getContentContainer().getVisibleItemView(myPlayedTrackID);
									
								    if (playingItem != null) {
										updatePlayingItemUI(playingItem);
									}
								    
									if (Game2.GameRegistry.isSEPaused()) {
										mySavedPercentage = -1;
										
										int stoppedTrackID = myPlayedTrackID;
										Game2.GameRegistry.pauseSE(false);
										myPlayedTrackID = -1;
										resetMusicItem(stoppedTrackID, mySlider.getContentContainer().getVisibleItemView(stoppedTrackID));
										if (myUpdateMusicTimeJob != null) {
											Game2.UpdateLoop.Enqueue(myUpdateMusicTimeJob);
										}
									}
								}
							}
						}, "UpdateMusicTimeJob", true, 0);
						
					});					
				}
				
				// Each row is drawn in its correct play or stop state as soon as the grid fills
				// it.
				resetMusicItem(id, item);
			}); 
		}
		
		private void openGuideCategory() {
			setTextAsIs("subTitle", Game2.Platform.GetText("%level_guide_btn%"));
			
			
			mySlider.resetContent();
			IGridLayout gridLayout = mySlider.getContentContainer();
			gridLayout.setGridItemTemplate("Data/Windows/ExtraBoxGuideButton");
			gridLayout.setParameters(1, 0, 0.1f, 0f);
			
			// One row per regular and extra level plus a stub. With 50 regular and 20 extra levels
			// there are 71 rows: ids 0-49 show levels 1-50, id 50 is the stub text row, and ids
			// 51-70 show levels 51-70 unchanged.
			gridLayout.setup((uint)(Configuration.GetLevelsNumber() + Configuration.GetExtraLevelsNumber() + 1), (id, control) => {
				BaseObject item = (BaseObject)control;
				TextObjectTMP stubText = item.getChildByName<TextObjectTMP>("TextLabel");
				
				updateButtonBack(item, id);
				
				// The stub row hides every level control; every other row switches them all back
				// on explicitly.
				if(id == Configuration.GetLevelsNumber()) {
					stubText.setActive(true);
					item.getChildByName<MeshAnimatorObject>("star0").setActive(false);
					item.getChildByName<MeshAnimatorObject>("star1").setActive(false);
					item.getChildByName<MeshAnimatorObject>("star2").setActive(false);
					item.getChildByName<NIButtonMesh>("level_btn").setActive(false);
					item.getChildByName<TextObjectTMP>("level_txt").setActive(false);
					
					item.getChildByName<TextObjectTMP>("best_time_label").setActive(false);
					item.getChildByName<TextObjectTMP>("my_time_label").setActive(false);
					item.getChildByName<TextObjectTMP>("best_time_value").setActive(false);
					item.getChildByName<TextObjectTMP>("my_time_value").setActive(false);
				} else {
					stubText.setActive(false);
					item.getChildByName<MeshAnimatorObject>("star0").setActive(true);
					item.getChildByName<MeshAnimatorObject>("star1").setActive(true);
					item.getChildByName<MeshAnimatorObject>("star2").setActive(true);
					item.getChildByName<NIButtonMesh>("level_btn").setActive(true);
					item.getChildByName<TextObjectTMP>("level_txt").setActive(true);
					
					item.getChildByName<TextObjectTMP>("best_time_label").setActive(true);
					item.getChildByName<TextObjectTMP>("my_time_label").setActive(true);
					item.getChildByName<TextObjectTMP>("best_time_value").setActive(true);
					item.getChildByName<TextObjectTMP>("my_time_value").setActive(true);
					setupGuideButton(id < Configuration.GetLevelsNumber() ? id+1 : id, item);
				}
			});
		}

		/// <summary>
		/// Alternating tint by index: even rows get the same colour as the window background and
		/// odd rows a darker one, so rows 0 and 2 match while row 1 differs.
		/// </summary>
		private void updateButtonBack(BaseObject item, int index) {
			MeshAnimatorObject back = item.getChildByName<MeshAnimatorObject>("backgroundFill");
			if (back != null) {
				back.myMeshAnimator.transform.rotation = Quaternion.Euler(0f, 0f, 45f);
				ResourceHandle<Texture> whitePixelTexture = Game2.Profile.Load<Texture>(SystemStrings.str_whitePixelPath);
				back.myMeshAnimator.rendererHolder.setTexture(whitePixelTexture.Asset());
				back.myMeshAnimator.transform.rotation = Quaternion.Euler(0f, 0f, 45f);
                if (index%2 == 0) {
					back.myMeshAnimator.rendererHolder.setRGBT(new Vector4(0.2706f, 0.2627f, 0.4784f, 1f));
				} else {
					back.myMeshAnimator.rendererHolder.setRGBT(new Vector4(0.2392f, 0.2196f, 0.4471f, 1f));
				}
				correctStencilMask(back.myMeshAnimator);
			}
		}
		
		/// <summary>
		/// Names not listed here leave the slide area unchanged.
		/// </summary>
		private void updateSelectedCategory() {
			string activeName = myActiveButtonName.String;
			if (activeName == "GuideButton") {
				openGuideCategory();
			} else if (activeName == "MusicButton") {
				openMusicCategory();
			} else if (activeName == "CollectionButton") {
				openCollectionCategory();
			} else if (activeName == "ConceptArtButton") {
				openConceptArtCategory();
			} 
		}
		
		/// <summary>
		/// Highlights the button whose name equals myActiveButtonName and hides all three
		/// navigation buttons, because a category switch leaves any single guide view.
		/// </summary>
		private void updateButtonStates() {
			for (int i = 0; i < myButtons.Count; i++) {
				if (myButtons[i].getName() == myActiveButtonName) {
					myButtons[i].setMesh(str_btnExtraChosen);
				} else {
					myButtons[i].setMesh(str_btnExtraDefault);
				}
			}
			
			if(myLeftButton != null) {
				myLeftButton.setActive(false);
			}
			if (myRightButton != null) {
				myRightButton.setActive(false);
			}
			if (myMenuButton != null) {
				myMenuButton.setActive(false);
			}
		}
		
		
		/// <summary>
		/// When the current mode is enabled, the three-star time (treated as seconds and multiplied
		/// by 1000) and the persisted best time (already in milliseconds) are shown as MM:SS, with
		/// missing level data shown as 0. Otherwise all four time widgets are hidden.
		/// </summary>
		private void setTimeValues(int levelNumber, BaseObject item) {
			Str levelTypeStr = Game2.GetCurrentModeName();
			
			if (Game2.IsCurrentModeEnabled()) {
				LevelData levelData = Game2.GetBootManager().getGameDataModel().getLevelData(levelNumber);
				int bestResult = 0;
				if (levelData != null) {
					bestResult = levelData.ThreeStarsLevelTime;
				}
				TextObjectTMP bestTimeValue = item.getChildByName<TextObjectTMP>("best_time_value");
				if (bestTimeValue != null) {
					bestTimeValue.setTextAsIs(StringUtils.millisecondsToMMSSTimeString(bestResult*1000));
				}
				int timePassed = Game2.Persistence.GetInt(levelTypeStr + "_BEST_TIME_LEVEL_" + levelNumber); 
				
				TextObjectTMP myTimeText = item.getChildByName<TextObjectTMP>("my_time_value");
				if (myTimeText != null) {
					myTimeText.setTextAsIs(StringUtils.millisecondsToMMSSTimeString(timePassed));
				}
			} else {
				TextObjectTMP bestTimeText = item.getChildByName<TextObjectTMP>("best_time_label");
				if (bestTimeText != null) {
					bestTimeText.setActive(false);
				}
				
				TextObjectTMP bestTimeValue = item.getChildByName<TextObjectTMP>("best_time_value");
				if (bestTimeValue != null) {
					bestTimeValue.setActive(false);
				}
				
				TextObjectTMP myTimeLabel = item.getChildByName<TextObjectTMP>("my_time_label");
				if (myTimeLabel != null) {
					myTimeLabel.setActive(false);
				}
				
				TextObjectTMP myTimeValue = item.getChildByName<TextObjectTMP>("my_time_value");
				if (myTimeValue != null) {
					myTimeValue.setActive(false);
				} 
			}
		}
		
		/// <summary>
		/// Restarts the saved sound once, then clears it so later calls skip that step. It always
		/// resets the played id and drops the timer job after handing it to Enqueue.
		/// </summary>
		private void restoreMusic() {
			if (!Str.isNullOrEmpty(mySavedMusicName)) {
				Game2.GameRegistry.playSE(mySavedMusicName, true, mySavedMusicPath);
				mySavedMusicName = Str.Empty;
				mySavedMusicPath = "";
			} 
			myPlayedTrackID = -1;
			if (myUpdateMusicTimeJob != null) {
				Game2.UpdateLoop.Enqueue(myUpdateMusicTimeJob);
				myUpdateMusicTimeJob = null;
			}
		}
	}
}
