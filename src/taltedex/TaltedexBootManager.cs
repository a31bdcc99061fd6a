using System;
using System.Collections.Generic;
using UnityEngine;
using Application;
using Behaviours;
using Callbacks;
using EditorEvents;
using Gameplay;
using ni.ai.b3;
using ni.core;
using ni.game.achievements;
using ni.game.based;
using ni.game.gameresources.events;
using ni.game.logic;
using ni.game.logic.actions;
using ni.game.logic.features;
using ni.game.units;
using ni.manuscript;
using ni.ui;
using ni.utils.calc;
using ni.utils.str;
using taltedex.logic;
using taltedex.logic.actions;
using taltedex.logic.features;
using taltedex.manuscript;
using taltedex.ui;
using taltedex.ui.extra;

namespace taltedex
{
    /// <summary>
    /// The Taltedex boot manager (sysConfig "bootManagerClass": "taltedex.TaltedexBootManager"; Launcher adds it).
    /// Registers the game's window fabrics, actions, feature and script function and its gameplay modes, starts
    /// the splash → start level flow once the loading jobs are done, and runs the game's navigation (GOTO_* button
    /// actions), the pause menu, the level HUD and the level completion (saves + win popup).
    /// </summary>
    public class TaltedexBootManager : BaseBootManager
    {
        private static readonly Str str_DataWindows_pause = Str.create("Data/Windows/pause");
        private static readonly Str str_DataWindows_authors = Str.create("Data/Windows/authors");
        private static readonly Str str_DataWindows_changePlayer = Str.create("Data/Windows/changePlayer");
        private static readonly Str str_DataWindows_levelWin = Str.create("Data/Windows/levelWin");
        private static readonly Str str_DataWindows_levelMainUI = Str.create("Data/Windows/levelMainUI");
        private static readonly Str str_DataWindows_achieveFound = Str.create("Data/Windows/achieveFound");
        private static readonly Str str_DataWindows_craftComplete = Str.create("Data/Windows/craftComplete");
        private static readonly Str str_fireworksPrefab = Str.create("Prefabs/buildingFirework");
        private static readonly Str str_DataWindows_extraBox = Str.create("Data/Windows/extraBox");
        private static readonly Str str_DataLevels_olympicVillage = Str.create("Data/Levels/olympicVillage");

        private static readonly Str str_character = Str.create("character");

        private const string LEVEL_COMPLETED = "levelCompleted";
        // a walking unit's speed in world units per 1/60 s (PathFollowSystem caps it at 0.25)
        private const float UNIT_RUN_SPEED = 0.04f;
        private const string ACHIEVE_SAVE_PREFIX = "achieve";
        // Levels above this number are extra levels (LogicHelper.isLevelWasCompletedFullNumber reads them so).
        private const int LAST_STANDARD_LEVEL = 50;

        /// <summary>The level HUD: made before the first level loads, parked, shown by TaltedexLevel.onLoaded.</summary>
        public static LevelMainUIWindow myLevelMainUIWindow;

        /// <summary>Names of the olympic village buildings that are upgraded with faith (levels 0..4).</summary>
        public static readonly HashSet<Str> myShopBuildingNames = new HashSet<Str>
        {
            Str.create("questbuilding1"), Str.create("questbuilding2"), Str.create("questbuilding3"), Str.create("questbuilding4"),
            Str.create("questbuilding5"), Str.create("questbuilding6"), Str.create("questbuilding7"), Str.create("questbuilding8")
        };

        private static TaltedexPauseWindow myPauseWindow;
        private static LevelWinPopup myLevelWinPopup;
        private static LevelMenuPopup myLevelMenuPopup;
        private static AchieveFoundWindow myAchieveFoundWindow;
        private static CraftCompleteWindow myCraftCompleteWindow;
        private static PrefabObject myFireworks;

        //================================================================================
        // BaseBootManager
        //--------------------------------------------------------------------------------

        protected override System.Type getLevelType()
        {
            return typeof(TaltedexLevel);
        }

        protected override DataModel createDataModel()
        {
            return new TaltedexGameDataModel();
        }

        protected override void onProcessDataModel(DataModel model)
        {
            // TaltedexGameDataModel.loadFromFiles does all the game's data work.
        }

        /// <summary>
        /// Loading job right after start(): gameplay modes, the game's fabrics/actions/feature/script function and
        /// the listeners of the navigation, main menu, level preload and level completion.
        /// </summary>
        protected override void onStartBeginProcess()
        {
            // index = Game2.GetCurrentModeIndex(); enabled = timed mode (time bar, stars by time)
            Game2.RegisterGameplayMode(0, TaltedexStrings.str_newbie, true, true);
            Game2.RegisterGameplayMode(1, TaltedexStrings.str_expert, true, true);
            Game2.RegisterGameplayMode(2, TaltedexStrings.str_relax, false, true);

            // the custom cursor (CursorManager.refresh on every scene load, the options' cursor checkbox)
            Game2.Cursors.readCursorTextures(new List<string> { "cursor" });

            registerWindowFabrics();
            // the olympic village's level file (the map's OlympicVillageButton) is an OlympicVillageLevel
            Game2.Levels.setLevelObjectType(str_DataLevels_olympicVillage, typeof(OlympicVillageLevel));
            registerActions();
            registerRoleTypeHandlers();
            FeatureFabric.registerFeatureFabric(SystemStrings.str_workCompleted, () => new WorkCompletedFeature());
            ManuscriptEngine.registerFunction(new OpenFaceTutorialBox());

            Game2.Events.registerListener<ActionEvent>(onActionEvent);

            Game2.Events.registerListener<LevelPreLoadEvent>(delegate (LevelPreLoadEvent evt)
            {
                if (myLevelMainUIWindow == null)
                {
                    myLevelMainUIWindow = Game2.Windows.createAsControl<LevelMainUIWindow>("LevelMainUIWindow");
                    myLevelMainUIWindow.loadFromFile(str_DataWindows_levelMainUI);
                    Game2.ParkObject(myLevelMainUIWindow);
                    myLevelMainUIWindow.showUI(false);
                    // the building menu (from the HUD's file) waits hidden for a FeaturesMenuEvent
                    myLevelMenuPopup = myLevelMainUIWindow.getChildByName<LevelMenuPopup>("LevelMenuPopup");
                    if (myLevelMenuPopup != null)
                    {
                        myLevelMenuPopup.hideNow();
                    }
                }
                // the in-level popups that show themselves on their events (an achievement reached, a craft done)
                if (myAchieveFoundWindow == null)
                {
                    // (the achievement window shows over the fog screen it opens)
                    myAchieveFoundWindow = openParkedWindow<AchieveFoundWindow>(str_DataWindows_achieveFound, WindowType.SystemTopNoModal);
                    myCraftCompleteWindow = openParkedWindow<CraftCompleteWindow>(str_DataWindows_craftComplete, WindowType.System);
                }
            });

            // an achievement's trigger (Config/Achievements: its parameter is the achievement's id) is reached: the
            // achievement is found, once
            Game2.Events.registerListener<TriggerCompletedEvent>(delegate (TriggerCompletedEvent evt)
            {
                Achieve achieve = evt.myParameter is int ? AchieveManager.getAchieve((int)evt.myParameter) : null;
                if (achieve != null && !achieve.getCompleted())
                {
                    AchieveManager.setAchieveCompleted((int)evt.myParameter, true);
                }
            });

            // a level's start values (LevelObject fires one per value of Config/LevelsStartData as it loads): the
            // game's variables take theirs; the other values (booster.* times) are the level's to read
            Game2.Events.registerListener<ResourceSetEvent>(delegate (ResourceSetEvent evt)
            {
                CalcVarBase variable = Game2.MainLogic.tryGetVariable(evt.RESOURCE_NAME);
                if (variable != null)
                {
                    variable.setValue(evt.AMOUNT);
                }
            });

            Game2.Events.registerListener<TriggerCompletedEvent>(delegate (TriggerCompletedEvent evt)
            {
                if (evt.TRIGGER_ACTION == LEVEL_COMPLETED)
                {
                    onLevelCompleted();
                }
            });
        }

        /// <summary>
        /// Runs before BaseBootManager.Start queues its jobs: started() (splashes, then the start level) goes one frame
        /// after the last loading job, when all of them have run.
        /// </summary>
        protected override void onStartEndProcess()
        {
            addLoadingJob(delegate ()
            {
                Game2.UpdateLoop.addJobByTime(0, started, "started", false, 0);
            });
        }

        /// <summary>
        /// A player logs in: besides the gameplay mode and its coefficients, his achievements (their list from
        /// Config/Achievements, his counters and the ones he has, saved under the "achieve" prefix).
        /// </summary>
        protected override void onChangePlayerHandler(UserLoggedInEvent evt)
        {
            base.onChangePlayerHandler(evt);
            AchieveManager.loadConfig(ACHIEVE_SAVE_PREFIX);
            AchieveManager.reset(ACHIEVE_SAVE_PREFIX);
        }

        /// <summary>The level is left: its HUD goes away (TaltedexLevel.onLoaded shows it again for the next level).</summary>
        protected override void onLevelUnLoadedHandler(LevelUnLoadedEvent anEvent)
        {
            base.onLevelUnLoadedHandler(anEvent);
            showUI(false);
            // a building menu still open sits on the level's ground, which goes with the level: it is put away first
            if (myLevelMenuPopup != null && myLevelMenuPopup.isActive())
            {
                myLevelMenuPopup.hideNow();
            }
        }

        public override void toggleShowUI()
        {
            if (myLevelMainUIWindow != null)
            {
                myLevelMainUIWindow.toggleShowUI();
            }
        }

        public override void showUI(bool isShow)
        {
            if (myLevelMainUIWindow != null)
            {
                myLevelMainUIWindow.showUI(isShow);
            }
        }

        public override bool openPauseMenu()
        {
            LevelObject levelObject = LevelObject.getLevelObject();
            if (levelObject == null || levelObject.isCompleted())
            {
                return false;
            }

            if (myPauseWindow == null)
            {
                myPauseWindow = Game2.Windows.openWindow<TaltedexPauseWindow>(str_DataWindows_pause, WindowType.System, null, false);
                Game2.ParkObject(myPauseWindow);
                myPauseWindow.hideNow();
            }
            else if (myPauseWindow.isActive())
            {
                return false;
            }

            myPauseWindow.showNow();
            return true;
        }

        public override BaseDialogWindow createDialogWindow()
        {
            return Game2.Windows.openWindow<TaltedexDialogWindow>(str_DataWindows_DialogScreen, WindowType.Popup, new WindowManager.TweenFabricDelegate(Tweens.CreateForegroundScaleTween), false);
        }

        public override System.Type getTutorialWindowClass()
        {
            return typeof(TaltedexTutorialWindow);
        }

        public override LevelInfoPopup createLevelInfoPopup()
        {
            return BaseObject.createObject<TaltedexLevelInfoPopup>(null, true);
        }

        //================================================================================
        // Game services
        //--------------------------------------------------------------------------------

        /// <summary>Opens the credits window; the caller sets its back button action.</summary>
        public static AuthorsWindow openAuthorsWindow()
        {
            return Game2.Windows.openWindowWithFog<AuthorsWindow>(str_DataWindows_authors, WindowType.System, Tweens.CreateForegroundTween);
        }

        /// <summary>Hidden objects collected in the level being played (MainLogic variable "hiddenObjectsCount").</summary>
        public static int getCollectedEggsCount()
        {
            CalcVarBase collected = Game2.MainLogic.tryGetVariable(TaltedexStrings.str_hiddenObjectVar);
            return collected != null ? (int)collected.getValue() : 0;
        }

        /// <summary>Saved upgrade level (0..4) of an olympic village building in the current gameplay mode.</summary>
        public static int getShopBuildingLevel(Str building)
        {
            return Game2.Persistence.GetInt(getShopBuildingLevelKey(Game2.GetCurrentModeName(), building));
        }

        /// <summary>ShopManager item of the next upgrade of the building: "&lt;building&gt;_&lt;level + 1&gt;".</summary>
        public static Str getShopBuildingNextDealName(Str building)
        {
            return Str.create(building.String + "_" + (getShopBuildingLevel(building) + 1));
        }

        /// <summary>
        /// An upgrade of the building is done: the upgrade's shop item gives its modifiers to the gameplay coefficients
        /// (kept in the mode's profile), the building's level goes up by one and its pending upgrade time is cleared.
        /// </summary>
        public static void finishShopBuildingUpgrade(Str mode, Str building)
        {
            string levelKey = getShopBuildingLevelKey(mode, building);
            int level = Game2.Persistence.GetInt(levelKey) + 1;
            ShopItem deal = ShopManager.getShopItem(Str.create(building.String + "_" + level));
            if (deal != null)
            {
                deal.applyModifiers();
                Game2.Persistence.setObject(mode.String + "GameplayCoefficients", GameplayCoefficientsManager.serialize(null));
            }
            Game2.Persistence.SetValue(levelKey, level);
            Game2.Persistence.SetValue(mode.String + building.String + "_REMAINING_TIME", null);
        }

        /// <summary>The upgrades made in the olympic village: the sum of the building levels.</summary>
        public static int getSumOfBuildingLevels()
        {
            int sum = 0;
            foreach (Str building in myShopBuildingNames)
            {
                sum += getShopBuildingLevel(building);
            }
            return sum;
        }

        /// <summary>Shows the fireworks (prefab Prefabs/buildingFirework) in the middle of the screen.</summary>
        public static void startFireworks(bool loop)
        {
            stopAndHideFireworks();

            myFireworks = BaseObject.createObject<PrefabObject>(null, true);
            myFireworks.setFromResource(str_fireworksPrefab);
            Game2.ParkObject(myFireworks);
            myFireworks.transform.localPosition = new Vector3(0f, 0f, 510f);

            ParticleSystem particles = myFireworks.getPrefabInstance().GetComponent<ParticleSystem>();
            if (particles != null)
            {
                ParticleSystem.MainModule main = particles.main;
                main.loop = loop;
                particles.Play();
            }
        }

        public static void stopAndHideFireworks()
        {
            if (myFireworks != null)
            {
                if (myFireworks.isAlive())
                {
                    myFireworks.destroy();
                }
                myFireworks = null;
            }
        }

        //================================================================================
        // Private
        //--------------------------------------------------------------------------------

        private static void registerWindowFabrics()
        {
            Game2.Windows.registerWindowFabric(str_DataWindows_map, new TaltedexMapWindowFabric());
            Game2.Windows.registerWindowFabric(str_DataWindows_mapExtra, new TaltedexMapWindowFabric());

            Str mainMenu = Configuration.GetStartLevel();
            if (!Str.isNullOrEmpty(mainMenu))
            {
                Game2.Windows.registerWindowFabric(mainMenu, new MainMenuWindowFabric());
            }
            Str mainMenuCollectorsEdition = Configuration.GetStartLevelCollectorsEdition();
            if (!Str.isNullOrEmpty(mainMenuCollectorsEdition) && mainMenuCollectorsEdition != mainMenu)
            {
                Game2.Windows.registerWindowFabric(mainMenuCollectorsEdition, new MainMenuWindowFabric());
            }
        }

        private static void registerActions()
        {
            ActionFabric.registerAction(Str.create("addActorToBase"), new AddActorToBase());
            ActionFabric.registerAction(Str.create("birdOrientation"), new BirdOrientationAction());
            ActionFabric.registerAction(Str.create("checkCollectingAllHidden"), new CheckCollectingAllHidden());
            ActionFabric.registerAction(Str.create("checkCraft"), new CheckCraftAction());
            ActionFabric.registerAction(Str.create("checkNearest"), new CheckNearestAction());
            ActionFabric.registerAction(Str.create("circlesEffect"), new CirclesEffectAction());
            ActionFabric.registerAction(Str.create("createFaithInGodsEffect"), new CreateFaithInGodsEffectAction());
            ActionFabric.registerAction(Str.create("createIconsCarousel"), new CreateIconsCarouselAction());
            ActionFabric.registerAction(Str.create("changePart"), new ChangePartAction());
            ActionFabric.registerAction(Str.create("createBaseOfWorker"), new CreateBaseOfWorker());
            ActionFabric.registerAction(Str.create("insertBrain"), new InsertBrain());
            ActionFabric.registerAction(Str.create("limitedRotateToTarget"), new LimitedRotateToTargetAction());
            ActionFabric.registerAction(Str.create("repeater"), new RepeaterAction());
            ActionFabric.registerAction(Str.create("runAround"), new RunAroundAction());
            ActionFabric.registerAction(Str.create("saveDotPositionsToBlackBoard"), new SaveDotPositionsToBlackBoardAction());
            ActionFabric.registerAction(Str.create("sendWorker"), new SendWorkerAction());
            ActionFabric.registerAction(Str.create("throwObject"), new ThrowObject());
            ActionFabric.registerAction(Str.create("traderCounter"), new TraderCounterAction());
            ActionFabric.registerAction(Str.create("tryCancelWork"), new TryCancelWorkAction());
            ActionFabric.registerAction(Str.create("waitEvent"), new WaitEventAction());
        }

        /// <summary>
        /// Descriptors with "roleType" worker or character are walking units: a unit made for such a role (a worker
        /// of the base, a self-based one, an owner) gets a brain if its role's fabric gave it none (the pathFollowing
        /// tree), its walking speed (PathFollowSystem reads the CurveSampler) and its work queue slot (GetWorkNode,
        /// UnitWorkNode: ProgressCurve multiplies the work time). Speed and work time follow the gameplay coefficients
        /// of the role and the level's speed boosters while the unit lives.
        /// </summary>
        private static void registerRoleTypeHandlers()
        {
            Game2.Descriptors.registerRoleTypeHandler(SystemStrings.str_worker, delegate (GameEntity entity, Str role)
            {
                equipUnit(entity, role, () => EELevelObject.myWorkerRunSpeedCoeff, () => EELevelObject.myWorkerJobSpeedCoeff);
            });
            Game2.Descriptors.registerRoleTypeHandler(str_character, delegate (GameEntity entity, Str role)
            {
                equipUnit(entity, role, () => EELevelObject.myCharacterRunSpeedCoeff, () => EELevelObject.myCharacterJobSpeedCoeff);
            });
        }

        private static void equipUnit(GameEntity entity, Str role, FloatDelegate runSpeedBoost, FloatDelegate jobSpeedBoost)
        {
            // a unit its role's fabric did not give a brain walks where it is sent (PatrolFeature, SendCharacter...)
            if (entity.get<BlackboardComponent>(BlackboardComponent.BlackboardTypeId) == null)
            {
                UnitsManager.insertBrain(entity, AIEngine.getBTree(SystemStrings.str_pathFollowing));
            }
            CurveSampler speed = entity.get<CurveSampler>(Game2.Tweener.getComponentKey<CurveSampler>());
            speed.Curve = () => UNIT_RUN_SPEED * GameplayCoefficientsManager.getCharacterSpeedCoefficient(role) * runSpeedBoost();
            WorkQueueComponent work = entity.get<WorkQueueComponent>(Game2.Tweener.getComponentKey<WorkQueueComponent>());
            work.ProgressCurve = () => GameplayCoefficientsManager.getCharacterWorkTimeCoefficient(role) * jobSpeedBoost();
        }

        private static void onActionEvent(ActionEvent evt)
        {
            switch (evt.ACTION)
            {
                case "GOTO_MAP":
                    openMap(str_DataWindows_map);
                    break;
                case "GOTO_EXTRA_MAP":
                case "GOTO_EXTRA_MAP_FROM_LOBBY":
                    LogicHelper.setExtraMode(true);
                    openMap(str_DataWindows_mapExtra);
                    break;
                case "CHANGE_PLAYER":
                    // the main menu's change-player button
                    Game2.Windows.openWindowWithFog<ChangePlayerWindow>(str_DataWindows_changePlayer, WindowType.System, null);
                    break;
                case "GOTO_OLYMPIC_VILLAGE":
                    // the map's OlympicVillageButton (TaltedexMapWindow enables it)
                    Game2.Levels.loadLevelAsync(str_DataLevels_olympicVillage, 0, true, false);
                    break;
                case "OPEN_EXTRA_BOX":
                    // the collector's edition menu's extra content button: the guides, art and music
                    Game2.Windows.openWindowWithFog<ExtraBoxWindow>(str_DataWindows_extraBox, WindowType.System, Tweens.CreateForegroundTween);
                    break;
                case "OPEN_AUTHORS":
                    // the options window's AuthorsButton: the credits close back to the options
                    openAuthorsWindow().setBackButtonAction("CLOSE_WINDOW");
                    break;
                case "PLAY_LEVEL":
                    // a level button of the map (PlayLevelButtonN; MapWindow locks the map as it is clicked): level N
                    Game2.GetBootManager().playLevel(LevelManager.getLevelNumFromPath(evt.myTarget.name).ToString());
                    break;
                case "REPLAY_LEVEL":
                    // the level win popup's RestartButton: the completed level again
                    Game2.GetBootManager().replayLevel();
                    break;
                case "GOTO_MENU":
                    Game2.Levels.loadLevelOrWindow(Configuration.GetCollectorsEdition() ? Configuration.GetStartLevelCollectorsEdition() : Configuration.GetStartLevel(), 0);
                    break;
                case "mainMenuWindowCreated":
                    // The menu keeps its buttons off until UserLoggedInEvent, which it listens to after this event:
                    // log the last player in (or ask for a new one) on the next frame.
                    if (!Game2.Persistence.isLoggedIn())
                    {
                        Game2.UpdateLoop.addJobByTime(0, delegate ()
                        {
                            tryToChangePlayer(Math.Max(0, Game2.Persistence.GetCurrentPlayerIndex()));
                        }, "LogInPlayerJob", false, 0);
                    }
                    break;
            }
        }

        private static T openParkedWindow<T>(Str path, WindowType type) where T : UIWindowBaseObject
        {
            T window = Game2.Windows.openWindow<T>(path, type, null, false);
            Game2.ParkObject(window);
            window.hideNow();
            return window;
        }

        /// <summary>Goes to the map window and records it as the map the pause window's Map button returns to.</summary>
        private static void openMap(Str mapPath)
        {
            Game2.Persistence.SetValue(SystemStrings.str_lastMapEntered.String, mapPath);
            Game2.Levels.loadLevelOrWindow(mapPath, 0);
        }

        private static void onLevelCompleted()
        {
            LevelObject levelObject = LevelObject.getLevelObject();
            if (levelObject == null || levelObject.isCompleted())
            {
                return;
            }

            levelObject.setCompleted(true);
            Game2.Events.fireEvent(new ActionEvent(LEVEL_COMPLETED));

            saveLevelResults(levelObject);

            // the level's afterword first (its "afterword" dialog, then its comics: Config/Dialogs, Config/Comics), if
            // it has one, then the win popup
            Game2.GetBootManager().processAfterword(levelObject.getWindowName(), delegate ()
            {
                if (myLevelWinPopup == null)
                {
                    myLevelWinPopup = Game2.Windows.openWindow<LevelWinPopup>(str_DataWindows_levelWin, WindowType.System, null, false);
                    Game2.ParkObject(myLevelWinPopup);
                    myLevelWinPopup.hideNow();
                }
                myLevelWinPopup.initialize();
                myLevelWinPopup.showNow();
            });
        }

        /// <summary>
        /// Saves the result of the completed level for the current gameplay mode and sets the variables that
        /// LevelWinPopup shows (lastLevelStars/Time/BestTime, deltafaithingods).
        /// </summary>
        private static void saveLevelResults(LevelObject levelObject)
        {
            string mode = Game2.GetCurrentModeName().String;
            int levelNum = levelObject.getLevelNum();
            int levelTime = (int)Game2.GetLevelTime();
            int stars = Game2.IsCurrentModeEnabled() ? TaltedexLogicHelper.getLevelStarsAmount(levelTime, levelObject) : 3;

            string starsKey = mode + "_STARS_LEVEL_" + levelNum;
            Game2.Persistence.SetValue(starsKey, Math.Max(stars, Game2.Persistence.GetInt(starsKey)));

            string bestTimeKey = mode + "_BEST_TIME_LEVEL_" + levelNum;
            int bestTime = Game2.Persistence.GetInt(bestTimeKey);
            if (bestTime <= 0 || levelTime < bestTime)
            {
                bestTime = levelTime;
                Game2.Persistence.SetValue(bestTimeKey, bestTime);
            }

            string playTimesKey = mode + "_PLAY_TIMES_LEVEL_" + levelNum;
            Game2.Persistence.SetValue(playTimesKey, Game2.Persistence.GetInt(playTimesKey) + 1);

            int eggs = getCollectedEggsCount();
            int maxEggs = TaltedexLogicHelper.getMaxCollectedEggsCount(levelNum);
            if (eggs > maxEggs)
            {
                Game2.Persistence.SetValue(mode + "_EGGS_COUNT_ON_LVL_" + levelNum, eggs);
                string totalEggsKey = mode + "_TOTAL_EGGS_COUNT_";
                Game2.Persistence.SetValue(totalEggsKey, Game2.Persistence.GetInt(totalEggsKey) + eggs - maxEggs);
            }

            int faith = (int)Game2.MainLogic.getVariable(TaltedexStrings.str_faithingods).getValue();
            Game2.MainLogic.getVariable(TaltedexStrings.str_deltafaithingods).setValue(faith);
            TaltedexLogicHelper.setFaithInGodsAmount(TaltedexLogicHelper.getFaithInGodsAmount() + faith);

            Game2.MainLogic.getVariable(SystemStrings.str_lastLevelStars).setValue(stars);
            Game2.MainLogic.getVariable(SystemStrings.str_lastLevelTime).setValue(levelTime);
            Game2.MainLogic.getVariable(SystemStrings.str_lastLevelBestTime).setValue(bestTime);

            Game2.Persistence.SetValue(mode + (levelNum > LAST_STANDARD_LEVEL ? "_COMPLETED_EXTRA_LEVEL_" : "_COMPLETED_LEVEL_") + levelNum, true);
            Game2.Persistence.SetValue(mode + (LogicHelper.isExtraMode() ? "_WAS_LAST_PLAYED_EXTRA_LEVEL_COMPLETED" : "_WAS_LAST_PLAYED_LEVEL_COMPLETED"), true);

            AchieveManager.save(ACHIEVE_SAVE_PREFIX);
            Game2.Persistence.Save(false);
        }

        private static string getShopBuildingLevelKey(Str mode, Str building)
        {
            return mode.String + building.String + "_LEVEL";
        }
    }
}
