/*
 * Boots the game as a Unity MonoBehaviour and then drives its per-frame loop. Start registers
 * debug shortcuts and hover listeners, collects an ordered list of loading jobs (engine systems,
 * registries, the data model, schedulers, level handlers and windows) and hands them all to the
 * update loop at its end, so subclasses can add jobs through addLoadingJob from onStartEndProcess
 * but not afterwards. When started runs, a chain of up to four timed splash screens advances from
 * Update and ends by loading the configured start level. Update also measures FPS, ticks the game,
 * tweens and scripts, and reacts to changes of the camera viewport. The remaining members
 * coordinate level flow (briefings, forewords and afterwords made of comics and dialogs), profile
 * switching, per-mode gameplay coefficients and the floating indicator placed above each bound
 * entity.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using ni.animation;
using ni.camera;
using ni.events;
using ni.game.achievements;
using ni.game.based;
using ni.game.based.text;
using ni.game.briefings;
using ni.game.logic;
using ni.game.logic.actions;
using ni.game.logic.features;
using ni.game.logic.workqueue;
using ni.game.spots;
using ni.manuscript;
using ni.serialization;
using ni.ui;
using ni.utils;
using ni.utils.debug;
using ni.utils.log.ui;
using ni.utils.math;
using ni.utils.str;
using Application;
using App.Events;
using App.Trees;
using EditorEvents;
using Gameplay;
using Game;
using Callbacks;
using Behaviours;

namespace ni.core
{
    /// <summary>
    /// BaseBootManager class
    /// </summary>
    public abstract class BaseBootManager : MonoBehaviour
    {
        /// <summary>
        /// Static, so the single-instance check runs once per process even if another boot manager
        /// starts later; it is set to true even when the check is skipped in debug mode.
        /// </summary>
        private static bool myMutexWasTested = false;

        /// <summary>
        /// Owned by this manager and initialized in the last loading job queued by Start, right
        /// after the window manager.
        /// </summary>
        private readonly FlyingResourcesManager myFlyingResourcesManager = new FlyingResourcesManager();

        /// <summary>
        /// Default Data Windows Directory
        /// </summary>

        public static readonly Str str_DataWindows_debugMap = Str.create("Data/Windows/debugMap");
        public static readonly Str str_DataWindows_map = Str.create("Data/Windows/map");
        public static readonly Str str_DataWindows_mapExtra = Str.create("Data/Windows/mapExtra");
        public static readonly Str str_DataWindows_options = Str.create("Data/Windows/options");

        /// <summary>
        /// Prefix that getFilePathForLevel joins with a zero-padded level number.
        /// </summary>
        public static readonly string levelsFolder = "Data/Levels/level";

        /// <summary>
        /// Startup work collected by Start and addLoadingJob, then handed to the update loop in
        /// list order at the end of Start; 100 is only the initial capacity.
        /// </summary>
        private readonly List<VoidCallback> myLoadingJobs = new List<VoidCallback>(100);
        private bool myCheckSplashes = true;

        /// <summary>
        /// Localized key used as a string.Format pattern, with the player name as its argument,
        /// when a profile cannot be selected.
        /// </summary>
        private static readonly Str PROFILE_ERROR = Str.create("%PROFILE_ERROR%");

        private Vector3 myRightTopPoint;
        private Vector3 myLeftBottomPoint;
        /// <summary>
        /// Remaining display time of splash 1 in milliseconds, counted down in Update; the splash
        /// chain relies on at most one of the four timers being positive, since each initSplash
        /// step zeroes the previous timer.
        /// </summary>
        private float splashTimer = 0;
        private float splashTimer2 = 0;
        private float splashTimer3 = 0;
        private float splashTimer4 = 0;
        /// <summary>
        /// Time left at which a click may start to skip the current splash (90% of the timeout);
        /// shared by all four splashes and overwritten by each one.
        /// </summary>
        private float splashTimerMin = 0;
        private Dialog myCurrentDialog;
        private Comics myCurrentComics;
        /// <summary>
        /// Kept in a field so the named mutex created in start stays referenced for the life of
        /// this manager.
        /// </summary>
        private Mutex myMutex = null;

        /// <summary>
        /// FPS
        /// </summary>
        public static float Fps;
        /// <summary>
        /// Frame count and interval marks for the FPS average computed in Update; Fps is refreshed
        /// about once per UpdateInterval seconds of real time.
        /// </summary>
        public static int Frames = 0;
        private static float UpdateInterval = 1.0f;
        private static float LastInterval;
        public static float FutureInterval;
        public static bool LowFPSDetected = false;

        private static DebugStats myDebugStats = null;
        private static BuildVersionStats myBuildVersionStats;

        private static readonly Str str_AppFPS = Str.create("app.fps");

        private static readonly Str strShortcutAppCameraFilter = Str.create("app.camera.filter");
        private static readonly Str str_logsShowInExplorer = Str.create("logs.show.in.explorer");

        /// <summary>
        /// State of the camera filter shortcut; starts on, and each press of the shortcut flips it.
        /// </summary>
        private static bool myCameraFilterOn = true;

        /// <summary>
        /// Object created in Start that hosts the hover and entity event listeners and becomes the
        /// game's parking place in the first loading job.
        /// </summary>
        private BaseObject myLandingPlace;

        /// <summary>
        /// Static, so the loading text is created once and reused by every later showPreloader
        /// call.
        /// </summary>
        private static TextObjectTMP myLoadingText;
        private static bool showText = true;

        //================================================================================
        // DllImport
        //--------------------------------------------------------------------------------

        /// <summary>
        /// SetWindowText
        /// </summary>
        /// <param name="hwnd">hwnd</param>
        /// <param name="lpString">lpString</param>
        /// <returns>Result</returns>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern bool SetWindowText(System.IntPtr hwnd, string lpString);

        /// <summary>
        /// FindWindow
        /// </summary>
        /// <param name="className">className</param>
        /// <param name="windowName">windowName</param>
        /// <returns>Result</returns>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern System.IntPtr FindWindow(string className, string windowName);

        /// <summary>
        /// Opens the pause menu
        /// </summary>
        /// <returns>Result</returns>
        public abstract bool openPauseMenu();

        /// <summary>
        /// Add Loading Job
        /// </summary>
        /// <param name="jobDelegate">jobDelegate</param>
        public void addLoadingJob(VoidCallback jobDelegate)
        {
            // Appends to the list that Start schedules at its end; a job added after Start has
            // finished its final loop is never scheduled by this class.
            myLoadingJobs.Add(jobDelegate);
        }

        /// <summary>
        /// Awake
        /// </summary>
        private void start()
        {
            // Runs as the second loading job of Start: sets up the work queue, cached camera
            // corners, the single-instance check, the UI event system and global listeners, then
            // logs system info.
            Game2.DestroyCameraComponent();

            UnitWorkQueue.init();

            // Seeds the cached viewport corners that Update compares against every frame to detect
            // a viewport change.
            myRightTopPoint = CameraUtils.getRightTopPoint();
            myLeftBottomPoint = CameraUtils.getLeftBottomPoint();

            // Проверка мьютекса
            if (!myMutexWasTested && !Configuration.GetDebugMode())
            {
                bool createdNew;
                // Outside debug mode, creates an initially owned mutex named from the source
                // folder plus the user name; if createdNew is false another process already owns
                // that name, so this instance quits. In the editor quit does nothing, and the
                // early return then only skips the rest of this setup.
                myMutex = new Mutex(true, Configuration.GetSourceFolder() + System.Environment.UserName, out createdNew);
                if (!createdNew)
                {
                    quit();
                    return;
                }
            }
            // Set after the check so any later boot manager in the same process skips it.
            myMutexWasTested = true;

            // Report startup
            Game2.GetCoreLogger(LogCategories.Core)?.log("blue", "BaseBootManager.Awake");

            // System
            {
                // Builds an EventSystem with a standalone input module under this object, which
                // Unity UI needs to deliver pointer and keyboard events.
                GameObject eventSystem = new GameObject("EventSystem");
                eventSystem.transform.parent = transform;
                eventSystem.AddComponent<EventSystem>();
                eventSystem.AddComponent<StandaloneInputModule>();
                eventSystem.AddComponent<BaseInput>();
            }

            // Create BootManager object
            GameObject BootManager = new GameObject("BootManager");
            BootManager.transform.SetParent(transform);

            {
                // Report platform type
                if (System.Type.GetType("ni.utils.log.ui.NILoggerAppWindow") == null)
                {
                    // Only logs when the logger window type cannot be resolved by name; startup
                    // continues either way.
                    Game2.GetWindowLogger(LogCategories.Core)?.log("red", "Console class cannot be found");
                }
            }

            // The names are read now when a platform exists and read again on every language load,
            // so they follow the current locale.
            if (Game2.Platform != null)
            {
                Game2.CompanyName = Game2.Platform.localize(SystemStrings.str_companyNameKey);
                Game2.ProductName = Game2.Platform.localize(SystemStrings.str_productNameKey);
            }

            GameLangLoadedEvent.registerListener(delegate (GameLangLoadedEvent evt)
            {
                Game2.CompanyName = Game2.Platform.localize(SystemStrings.str_companyNameKey);
                Game2.ProductName = Game2.Platform.localize(SystemStrings.str_productNameKey);
            });

            Game2.Events.registerListener<LevelUnLoadedEvent>(delegate (LevelUnLoadedEvent evt)
            {
                // On every level unload, saves achievements under the achieve key and the
                // persistence state, clears running scripts and gameplay tweens, and cancels and
                // finishes any current dialog before clearing the field.
                AchieveManager.save("achieve");

                Game2.Persistence.save(false);
                ManuscriptEngine.removeAll();

                Application.TweenManager.destroyGameplayTweens();

                if (myCurrentDialog != null)
                {
                    myCurrentDialog.cancelJob();
                    myCurrentDialog.finish();
                    myCurrentDialog = null;
                }
            });

            Game2.Events.registerListener<SceneLoadedEvent>(delegate (SceneLoadedEvent evt)
            {
                // Refreshes the cursors each time a scene finishes loading.
                Game2.Cursors.refresh();
            });

            // Report system info
            reportSystemInfo();
        }

        /// <summary>
        /// Process Enter Hover
        /// </summary>
        /// <param name="entity">entity</param>
        private void processEnterHover(GameEntity entity)
        {
            // The hover selector is added only for entities that are neither marked in the work
            // queue nor under construction; for those, hovering shows nothing.
            if (UnitWorkQueue.isEntityMarked(entity))
            {
                return;
            }

            if (EntityUtils.isUnderConstruction(entity))
            {
                return;
            }

            ObjectSelector.addObjectSelector(SystemStrings.str_ObjectSelectorHover, entity, null);
        }

        /// <summary>
        /// Process Leave Hover
        /// </summary>
        /// <param name="entity">entity</param>
        private void processLeaveHover(GameEntity entity)
        {
            // Hover leave, entity change, hiding and check mark events all route here, so each of
            // them clears the hover selector.
            removeHoverSelector(entity);
        }

        /// <summary>
        /// Remove Hover Selector
        /// </summary>
        /// <param name="entity">entity</param>
        public void removeHoverSelector(GameEntity entity)
        {
            ObjectSelector.removeObjectSelector(SystemStrings.str_ObjectSelectorHover, entity);
        }


        /// <summary>
        /// Report System Info
        /// </summary>
        public static void reportSystemInfo()
        {
            // Writes the build version and hardware details to the core logger; each line is
            // skipped when that logger is null.
            Game2.GetCoreLogger(LogCategories.Core)?.log("blue", "************************");
            Game2.GetCoreLogger(LogCategories.Core)?.log("blue", "build.version: " + Game2.BuildVersion);
            Game2.GetCoreLogger(LogCategories.Core)?.log("blue", "************************");

            Game2.GetCoreLogger(LogCategories.Core)?.log("blue", "System Info");
            Game2.GetCoreLogger(LogCategories.Core)?.log("blue", "deviceUniqueIdentifier = " + SystemInfo.deviceUniqueIdentifier);
            Game2.GetCoreLogger(LogCategories.Core)?.log("blue", "deviceName = " + SystemInfo.deviceName);
            Game2.GetCoreLogger(LogCategories.Core)?.log("blue", "deviceModel = " + SystemInfo.deviceModel);
            Game2.GetCoreLogger(LogCategories.Core)?.log("blue", "deviceType = " + SystemInfo.deviceType);
            Game2.GetCoreLogger(LogCategories.Core)?.log("blue", "graphicsDeviceVendor = " + SystemInfo.graphicsDeviceVendor);
            Game2.GetCoreLogger(LogCategories.Core)?.log("blue", "graphicsDeviceName = " + SystemInfo.graphicsDeviceName);
            Game2.GetCoreLogger(LogCategories.Core)?.log("blue", "graphicsDeviceType = " + SystemInfo.graphicsDeviceType);
            Game2.GetCoreLogger(LogCategories.Core)?.log("blue", "graphicsDeviceVersion = " + SystemInfo.graphicsDeviceVersion);
            Game2.GetCoreLogger(LogCategories.Core)?.log("blue", "graphicsMemorySize = " + SystemInfo.graphicsMemorySize);
            Game2.GetCoreLogger(LogCategories.Core)?.log("blue", "graphicsShaderLevel = " + SystemInfo.graphicsShaderLevel);
            Game2.GetCoreLogger(LogCategories.Core)?.log("blue", "graphicsMultiThreaded = " + SystemInfo.graphicsMultiThreaded.ToString());
            Game2.GetCoreLogger(LogCategories.Core)?.log("blue", "maxTextureSize = " + SystemInfo.maxTextureSize);
            Game2.GetCoreLogger(LogCategories.Core)?.log("blue", "operatingSystemFamily = " + SystemInfo.operatingSystemFamily);
            Game2.GetCoreLogger(LogCategories.Core)?.log("blue", "operatingSystem = " + SystemInfo.operatingSystem);
            Game2.GetCoreLogger(LogCategories.Core)?.log("blue", "processorType = " + SystemInfo.processorType);
            Game2.GetCoreLogger(LogCategories.Core)?.log("blue", "processorCount = " + SystemInfo.processorCount);
            Game2.GetCoreLogger(LogCategories.Core)?.log("blue", "processorFrequency = " + SystemInfo.processorFrequency);
            Game2.GetCoreLogger(LogCategories.Core)?.log("blue", "systemMemorySize = " + SystemInfo.systemMemorySize);
            Game2.GetCoreLogger(LogCategories.Core)?.log("blue", "************************");
        }


        /// <summary>
        /// tryToChangePlayer
        /// </summary>
        /// <param name="playerIndex">playerIndex</param>
        /// <param name="complete">complete</param>
        public static void tryToChangePlayer(int playerIndex, Callback complete = null)
        {
            // With no profiles at all, the create-player window is opened from a delayed job and
            // complete is never called.
            if (Game2.Persistence.getProfilesCount() == 0)
            {
                Game2.UpdateLoop.addJobByTime(100,
                    delegate ()
                    {
                        Game2.Windows.openWindowWithFog<CreatePlayerWindow>(Configuration.GetCreatePlayerWindowPath0(), WindowType.System, null);
                    },
                    "OpenCreatePlayerWindowJob", false, 0);
            }
            else
            {
                try
                {
                    // Selecting the profile may throw StateException; complete runs only when the
                    // selection succeeds.
                    Game2.Persistence.setProfileIndex(playerIndex);
                    if (complete != null)
                    {
                        complete();
                    }
                }
                catch (StateException)
                {
                    Game2.UpdateLoop.addJobByTime(0,
                        delegate ()
                        {
                            InfoWindow window = Game2.Windows.openWindowWithFog<InfoWindow>(Configuration.GetInfoWindowPath(), WindowType.System, null);
                            // The player name is read before removeProfile so the error message
                            // can still show it.
                            window.setInfoText(string.Format(Game2.Platform.localize(PROFILE_ERROR), Game2.Persistence.getPlayerName(playerIndex)));

                            Game2.Persistence.removeProfile(playerIndex);

                            window.setClosedDelegate(delegate ()
                            {
                                // Once the error window closes, retries with profile 0 and no
                                // callback; this repeats for each failing profile until one loads
                                // or none are left, at which point the create-player window opens.
                                tryToChangePlayer(0);
                            });
                        },
                        "OpenCreatePlayerWindowJob", false, 0);
                }
            }
        }

        /// <summary>
        /// Quits
        /// </summary>
        public static void quit()
        {
            if (!UnityEngine.Application.isEditor)
            {
                // Outside the editor, kills the process at once without the normal shutdown path;
                // inside the editor this method does nothing.
                System.Diagnostics.Process.GetCurrentProcess().Kill();
            }
        }

        /// <summary>
        /// Setup Enumerations
        /// </summary>
        public virtual void onSetupEnumerations()
        {
        }

        /// <summary>
        /// Sets the window title
        /// </summary>
        /// <param name="oldTitle">oldTitle</param>
        /// <param name="newTitle">newTitle</param>
        public static void setWindowTitle(string oldTitle, string newTitle)
        {
            // Only acts in the Windows player: finds the top-level window whose title equals
            // oldTitle exactly and renames it to newTitle.
            if (UnityEngine.Application.platform != RuntimePlatform.WindowsPlayer) { return; }
            SetWindowText(FindWindow(null, oldTitle), newTitle);
        }

        //================================================================================
        // Protected
        //--------------------------------------------------------------------------------

        /// <summary>
        /// On Start Begin
        /// </summary>
        protected virtual void onStartBeginProcess()
        {
        }

        /// <summary>
        /// On Start End
        /// </summary>
        protected virtual void onStartEndProcess()
        {
        }

        /// <summary>
        /// addGlobalResource
        /// </summary>
        public virtual void addGlobalResource()
        {
        }

        /// <summary>
        /// GetTutorialWindowClass
        /// </summary>
        /// <returns>Result</returns>
        public virtual System.Type getTutorialWindowClass()
        {
            // Subclasses must override this; the base version always throws.
            throw new StateException("Please, override this method to provide right type.");
        }
        //================================================================================
        // Events
        //--------------------------------------------------------------------------------

        /// <summary>
        /// Start
        /// </summary>
        private void Start()
        {
            {
                // Camera filter shortcut: switching on reapplies the configured saturation,
                // switching off removes the HsbaEffect from the game camera while the game is
                // running. The condition delegates of these shortcuts all return true, so they are
                // always enabled.
                Game2.Shortcuts.registerShortcutAction(strShortcutAppCameraFilter, delegate () { myCameraFilterOn = !myCameraFilterOn; if (myCameraFilterOn) { CameraUtils.setMainCameraSaturation(Configuration.GetMainCameraSaturation()); } else { if (Game2.IsRunning()) {
                HsbaEffect hsbaEffect = Game2.GameCamera().GetComponent<HsbaEffect>();
                if (hsbaEffect != null) { BaseObject.destroy(hsbaEffect, 0f); } } } },
                delegate () { return true; }, false);
                Game2.Shortcuts.registerShortcutAction(str_AppFPS, delegate () { 
                // FPS shortcut toggles an FpsStats component on the game camera: adds it when
                // missing, destroys it otherwise.
                FpsStats fpsStats = Game2.GameCamera().GetComponent<FpsStats>();
                if (fpsStats == null) { TransformUtils.getOrAddComponent<FpsStats>(Game2.GameCamera()); } else { BaseObject.destroy(fpsStats, 0f); }
                },

                delegate () { return true; }, false);
                Game2.Shortcuts.registerShortcutAction(str_logsShowInExplorer, delegate () { 
                // Opens the logs folder only in debug mode.
                if (Configuration.GetDebugMode()) { PathUtils.showInExplorer(NILoggerAppWindow.getOrCreateLogsDir()); } },
                delegate () { return true; }, false);
            }

            // The locale is set before the loading jobs are even scheduled, so localized strings
            // read by those jobs use it.
            Game2.Platform.setLocale(Configuration.GetLocale());

            // Forces a solid, fully opaque black camera background; the color read on this line is
            // overwritten right away.
            Color backgroundColor = Game2.GameCamera().backgroundColor;
            backgroundColor = Color.black;
            backgroundColor.a = 1.0f;
            Game2.GameCamera().backgroundColor = backgroundColor;

            // Every listener below except hover enter only removes the hover selector, and the
            // show/hide listener does so only when the entity is hidden.
            myLandingPlace = BaseObject.createObject<BaseObject>(null, true);
            myLandingPlace.listenEvents<EntityHoverEnterEvent>(delegate (EntityHoverEnterEvent evt)
            {
                processEnterHover(evt.entity);
            });

            myLandingPlace.listenEvents<EntityHoverLeaveEvent>(delegate (EntityHoverLeaveEvent evt)
            {
                processLeaveHover(evt.entity);
            });

            myLandingPlace.listenEvents<EntityChangedEvent>(delegate (EntityChangedEvent evt)
            {
                processLeaveHover(evt.entity);
            });

            myLandingPlace.listenEvents<EntityShowHideEvent>(delegate (EntityShowHideEvent evt)
            {
                if (!evt.myIsShow)
                {
                    processLeaveHover(evt.myEntity.getEntity());
                }
            });

            myLandingPlace.listenEvents<CheckMarkEvent>(delegate (CheckMarkEvent evt)
            {
                processLeaveHover(evt.targetEntity);
            });

            addLoadingJob(delegate ()
            {
                // First job: the parking place must exist before showPreloader runs, because it
                // parks the loading text there.
                Game2.SetParkingPlace(myLandingPlace);

                showPreloader();
            });

            // Sets the current thread culture to en-US so number formatting and parsing on this
            // thread use a dot as decimal separator whatever the system settings are.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-us");

            addLoadingJob(delegate ()
            {
                // Second job runs start, after the loading text is visible.
                start();
            });

            // Subclass hook run as the third job, before any tweener systems are added.
            addLoadingJob( onStartBeginProcess );

            addLoadingJob(delegate ()
            {
                // Registers camera, position, movement, path and blackboard systems with the
                // tweener; view update and render systems are added in a later job.
                Game2.Tweener.addSystem(new CameraSwitchSystem());
                Game2.Tweener.addSystem(new PositionUpdateSystem());
                Game2.Tweener.addSystem(new MovementSystem());
                Game2.Tweener.addSystem(new PathFollowSystem());
                Game2.Tweener.addSystem(new BlackboardSystem());
            });

            addLoadingJob(delegate ()
            {
                TransformComponent.LoadTransformData();
            });

           
            addLoadingJob(delegate ()
            {
                ObjectSelector.loadRegistry();
            });

            addLoadingJob(delegate ()
            {
                DotManager.LoadAll();
            });

            addLoadingJob(delegate ()
            {
                     ShopManager.loadShopData();
            });

            addLoadingJob(delegate ()
            {
                // Finishes core setup: adds the view and render systems, starts the first FPS
                // interval from now, registers this manager with Game2, and in debug mode applies
                // the FPS and logging settings from config.
                Game2.Tweener.addSystem(new ViewUpdateSystem());
                Game2.Tweener.addSystem(new RenderSystem());
                // Example: if realtimeSinceStartup is 4.2, LastInterval becomes 4.2 and
                // FutureInterval 5.2, so the first Fps value appears one second later.
                Frames = 0;
                LastInterval = Time.realtimeSinceStartup;
                FutureInterval = LastInterval + UpdateInterval;

                Game2.SetBootManager(this);

                Game2.GetCoreLogger(LogCategories.Core)?.log("green", "BootManager Start");
                if (Configuration.GetDebugMode())
                {
                    showDebugStats(Configuration.GetShowFps());
                    Game2.SetLoggingEnabled(DebugConfig.getBool("EnableLogs", false));
                }

                Game2.AudioController.updateScreenMode(Screen.fullScreen, false);
                CameraUtils.setMainCameraSaturation(Configuration.GetMainCameraSaturation());
            });

            addLoadingJob(delegate ()
            {
                // Renames the window from the Unity product name to the localized product name,
                // using the collector's edition key when that edition is configured, then unloads
                // every scene.
                if (Configuration.GetCollectorsEdition())
                {
                    setWindowTitle(UnityEngine.Application.productName, Game2.Platform.localize(SystemStrings.str_productNameCEKey));
                }
                else
                {
                    setWindowTitle(UnityEngine.Application.productName, Game2.Platform.localize(SystemStrings.str_productNameKey));
                }
                Game2.Levels.unloadAllScenes();
            });

            addLoadingJob(ManuscriptEngine.loadEngineScripts);
            addLoadingJob(delegate ()
            {
                // Creates the MySplash scene after the previous job unloaded all scenes.
                Game2.Levels.createScene("MySplash");
            });

            addLoadingJob(delegate ()
            {
                // Forces the data model to be built now through its lazy getter.
                getGameDataModel();
            });
            
            addLoadingJob(delegate ()
            {
                // Initializes both schedulers and the window system, then subscribes to gameplay
                // mode changes and user logins.
                Game2.Scheduler.initialize();
                Game2.BackgroundScheduler.initialize();
                Game2.Windows._sys_setup();

                Game2.Events.registerListener<GameplayModeChangedEvent>(onSetGameplayModeHandler);
                Game2.Events.registerListener<UserLoggedInEvent>(onChangePlayerHandler);
            });

            addLoadingJob(() => AnimatorRegistry.loadRegistry());
            addLoadingJob(() => AnimatorRegistry.loadObjectsData());

            addLoadingJob(delegate ()
            {
                // Tells the level manager which type to create for levels, as given by the
                // subclass, and registers the level load and unload handlers.
                Game2.Levels.setLevelObjectType(getLevelType());

                Game2.Events.registerListener<LevelLoadedEvent>(onLevelLoadedHandler);
                Game2.Events.registerListener<LevelUnLoadedEvent>(onLevelUnLoadedHandler);
            });
            
             addLoadingJob(delegate ()
             {
                  Game2.GameRegistry.resumeCheckFeatures();
              });
            
            // Called directly rather than queued, before the final loop, so jobs a subclass adds
            // here are still scheduled, placed ahead of the window initialization job added below.
            onStartEndProcess();

            // Shows the loading text when a scene load starts and hides it when the load ends.
            Game2.Events.registerListener<LoadSceneEvent>(delegate (LoadSceneEvent evt)
            {
                if (evt.isStarted)
                {
                    showPreloader();
                }
                else
                {
                    hidePreloader();
                }
            });

            Game2.Events.registerListener<SaveApplicationProfileEvent>(delegate (SaveApplicationProfileEvent evt)
            {
                // Saves the coefficients under the current mode name plus GameplayCoefficients,
                // e.g. mode easy gives the key easyGameplayCoefficients; nothing is saved when
                // there is no mode name. applyGameplayCoefficients reads the same key.
                Str profileName = Game2.GetCurrentModeName();
                if (profileName != null)
                {
                    JsonSerializer serializer = GameplayCoefficientsManager.serialize(null);
                    Game2.Persistence.setObject(profileName.String + "GameplayCoefficients", serializer);
                }
            });


            addLoadingJob(delegate ()
            {
                // Last job added in Start: initializes the windows first, then the flying
                // resources manager.
                Game2.Windows.initialize();
                myFlyingResourcesManager.initialize();
            });

            DebugTools.RegisterShortcuts();

            // Schedules every collected job with zero delay, in list order, under the name
            // loading.
            for (int i = 0; i < myLoadingJobs.Count; i++)
            {
                Game2.UpdateLoop.addJobByTime(0, myLoadingJobs[i], "loading", false, 0);
            }
        }

        /// <summary>
        /// Show Preloader
        /// </summary>
        protected virtual void showPreloader()
        {
            // showText is set true and checked just below, so the text is always activated here;
            // the object itself is created only on the first call.
            showText = true;

            if (myLoadingText == null)
            {
                myLoadingText = BaseObject.createObject<TextObjectTMP>(null, true);
                myLoadingText.name = "LoadingText";
                // Created inactive and parked, then placed at local position (0, -2.6, 0).
                TransformUtils.setTotalHeight(myLoadingText.getRectTransform(), 1f);

                myLoadingText.setAlignment("Center");
                myLoadingText.setFontStyle(Str.create("BrushtypeSemiboldNormalBlue38_OutlineDarkBlue"));
                myLoadingText.setText("%loading%", "");
                myLoadingText.setActive(false);

                Game2.ParkObject(myLoadingText);
                myLoadingText.transform.localPosition = new Vector3(0, -2.6f, 0);
            }

            if (showText)
            {
                myLoadingText.setActive(true);
            }
        }

        /// <summary>
        /// Hide Preloader
        /// </summary>
        private void hidePreloader()
        {
            // Requires showPreloader to have created the text first.
            myLoadingText.setActive(false);
            showText = false;
        }

        /// <summary>
        /// On Level Loaded Handler
        /// </summary>
        /// <param name="anEvent">anEvent</param>
        protected virtual void onLevelLoadedHandler(LevelLoadedEvent anEvent)
        {
            // Resets the level timer on each level load.
            Game2.ResetLevelTime();

            // Tutorial scripts are removed when the hint checkbox preference is off or, outside
            // debug mode, when this level number was already completed; otherwise tutorial
            // permissions are set once those scripts complete.
            if ((!Configuration.GetDebugMode() && LogicHelper.isLevelWasCompletedFullNumber(anEvent.levelObject.getLevelNum()))
                || !Game2.Persistence.getBool("CURRENT_HINT_CHECKBOX_STATE", true))
            {
                ManuscriptEngine.removeScriptsByType(SystemStrings.str_tutorial);
            }
            else
            {
                ManuscriptEngine.addCompletedDelegateForScriptsByType(SystemStrings.str_tutorial, delegate ()
                {
                    LogicHelper.setTutorialsPermissions();
                });
            }

            // Places the progress bar holder at the X and Y of the level's grid layer.
            ProgressBarControl.setProgressBarControlsHolderPosition(anEvent.levelObject.GridgroundLayer.TransformDataComponent.PosX, anEvent.levelObject.GridgroundLayer.TransformDataComponent.PosY);
        }

        /// <summary>
        /// On Level UnLoaded Handler
        /// </summary>
        /// <param name="anEvent">anEvent</param>
        protected virtual void onLevelUnLoadedHandler(LevelUnLoadedEvent anEvent)
        {
            // Clears all descriptor roles on each unload; the unload listener registered in start
            // also runs for the same event.
            Game2.Descriptors.removeAllRoles();
        }

        /// <summary>
        /// On Set Gameplay Mode Handler
        /// </summary>
        /// <param name="evt">evt</param>
        protected virtual void onSetGameplayModeHandler(GameplayModeChangedEvent evt)
        {
            // Every gameplay mode change reloads the coefficients saved for the new mode.
            applyGameplayCoefficients();
        }

        /// <summary>
        /// On Change Player Handler
        /// </summary>
        /// <param name="evt">evt</param>
        protected virtual void onChangePlayerHandler(UserLoggedInEvent evt)
        {
            LogicHelper.setTutorialsPermissions();

            // On login, restores the stored gameplay mode or falls back to the first gameplay name
            // when none is stored, then reloads the coefficients for it.
            Str profileName = Game2.Persistence.getProperty(SystemStrings.str_gameplayMode.String);
            if (!Str.isNullOrEmpty(profileName))
            {
                Game2.SetGameplayMode(profileName, false);
            }
            else
            {
                Game2.SetGameplayMode(Game2.GetGameplayName(0), false);
            }

            applyGameplayCoefficients();
        }

        /// <summary>
        /// Apply Game play Coefficients
        /// </summary>
        private void applyGameplayCoefficients()
        {
            // Only with a stored preference: coefficients are reset first and then overwritten
            // only when an object is saved under this mode's key.
            if (Game2.Persistence.containsPreference())
            {
                GameplayCoefficientsManager.reset();
                JsonSerializer unserializer = Game2.Persistence.getObject(Game2.GetCurrentModeName().String + "GameplayCoefficients");
                if (unserializer != null)
                {
                    GameplayCoefficientsManager.unserialize(unserializer);
                }
            }
        }

        /// <summary>
        /// Show Debug Stats
        /// </summary>
        /// <param name="isVisible">isVisible</param>
        public void showDebugStats(bool isVisible)
        {
            if (isVisible)
            {
                // Showing reuses an existing DebugStats on this object or adds one; hiding
                // destroys it. The static field is what isDebugStatsShown and Update check.
                myDebugStats = TransformUtils.getOrAddComponent<DebugStats>(gameObject);
            }
            else
            {
                if (myDebugStats != null)
                {
                    BaseObject.destroy(myDebugStats, 0f);
                }
            }
        }

        /// <summary>
        /// Is Debug Stats Shown
        /// </summary>
        /// <returns></returns>
        public bool isDebugStatsShown()
        {
            return myDebugStats != null;
        }

        /// <summary>
        /// Toggle Show Build Version Stats
        /// </summary>
        public void toggleShowBuildVersionStats()
        {
            // Destroys the component when the field is set, otherwise gets or adds it on this
            // object.
            if (myBuildVersionStats != null)
            {
                BaseObject.destroy(myBuildVersionStats, 0f);
            }
            else
            {
                myBuildVersionStats = TransformUtils.getOrAddComponent<BuildVersionStats>(gameObject);
            }
        }

        /// <summary>
        /// Started
        /// </summary>
        protected virtual void started()
        {
            // Ends the boot phase: hides the loading text and starts the splash chain, which
            // finishes by loading the start level.
            hidePreloader();

            initSplash1();
        }

        /// <summary>
        /// Replay Level
        /// </summary>
        public void replayLevel()
        {
            // Reloads the current level by number through playLevel, so its briefing can show
            // again; nothing happens when no level is loaded.
            LevelObject levelObject = LevelObject.getLevelObject();
            if (levelObject != null)
            {
                int levelNum = levelObject.getLevelNum();
                playLevel(levelNum.ToString());
            }
        }

        /// <summary>
        /// Play Next Level
        /// </summary>
        public void playNextLevel()
        {
            LevelObject levelObject = LevelObject.getLevelObject();
            if (levelObject != null)
            {
                int levelNum = levelObject.getLevelNum();
                // Example: from level 7 this asks playLevel for "8".
                levelNum++;
                playLevel(levelNum.ToString());
            }
        }

        /// <summary>
        /// Get File Path For Level
        /// </summary>
        /// <param name="levelNum">levelNum</param>
        /// <returns>Result</returns>
        public static Str getFilePathForLevel(string levelNum)
        {
            // Pads to three digits: "7" gives Data/Levels/level007, "12" gives level012, "123" or
            // any longer string is used as is, and an empty string gives only the prefix.
            Str path;
            if (levelNum.Length == 2)
            {
                path = Str.create(levelsFolder + "0" + levelNum);
            }
            else if (levelNum.Length == 1)
            {
                path = Str.create(levelsFolder + "00" + levelNum);
            }
            else
            {
                path = Str.create(levelsFolder + levelNum);
            }
            return path;
        }

        /// <summary>
        /// Play Level
        /// </summary>
        /// <param name="levelNum">levelNum</param>
        public void playLevel(string levelNum)
        {
            // In debug mode with ShowComicsAndDialogs off, skips the briefing and starts loading
            // the level right away.
            if (Configuration.GetDebugMode() && !DebugConfig.getBool("ShowComicsAndDialogs", true))
            {
                Game2.Levels.loadLevelAsync(getFilePathForLevel(levelNum), 0, true, false);
                return;
            }

            // The briefing name uses the unpadded number, e.g. briefing7, while the level path is
            // padded.
            loadAndRunBriefing(Str.create(levelNum), delegate ()
            {
                Game2.Levels.loadLevelAsync(getFilePathForLevel(levelNum), 0, true, false);
            });
        }

        /// <summary>
        /// Returns the callback stored by loadAndRunBriefing or the setter, or null if none was
        /// set.
        /// </summary>
        public VoidCallback getBriefingCompletedDelegate()
        {
            return myBriefingCompletedDelegate;
        }

        public void setBriefingCompletedDelegate(VoidCallback briefingCompletedDelegate)
        {
            myBriefingCompletedDelegate = briefingCompletedDelegate;
        }
        /// <summary>
        /// Holds the callback kept for the briefing flow by loadAndRunBriefing and reachable
        /// through the getter and setter above.
        /// </summary>
        protected VoidCallback myBriefingCompletedDelegate;

        /// <summary>
        /// Load Window Briefing
        /// </summary>
        /// <param name="windowName">windowName</param>
        /// <param name="completed">completed</param>
        protected void loadAndRunBriefing(Str windowName, VoidCallback completed)
        {
            // Runs a briefing only when foreword comics exist for briefing plus the name: the
            // callback is stored and the briefing window is loaded from a zero-delay job;
            // otherwise completed runs at once.
            Str briefingName = Str.create("briefing" + windowName);
            if (Comics.getForewordComics(briefingName) != null)
            {
                myBriefingCompletedDelegate = completed;
                Game2.UpdateLoop.addJobByTime(0,
                    delegate ()
                    {
                        UIWindowBriefing.setBriefingName(briefingName);
                        Game2.Levels.loadWindowAsync<UIWindowBriefing>(briefingName, 0, false);
                    }, "Load briefing : " + briefingName, false, 0);
            }
            else
            {
                completed();
            }
        }

        /// <summary>
        /// Toggle Show UI
        /// </summary>
        public virtual void toggleShowUI()
        {
        }

        /// <summary>
        /// Show UI
        /// </summary>
        /// <param name="isShow">isShow</param>
        public virtual void showUI(bool isShow)
        {
        }

        /// <summary>
        /// Init Splash 1
        /// </summary>
        private void initSplash1()
        {
            // The splash steps form a chain from 1 to 4 and then the start level; each step shows
            // its splash only when enabled in config and a png or jpg with that name exists at the
            // path relative to the working directory, otherwise it falls straight through to the
            // next step.
            if (Configuration.GetShowSplash1())
            {
                if (System.IO.File.Exists("Assets/Resources/Common/splash1.png") || System.IO.File.Exists("Assets/Resources/Common/splash1.jpg"))
                {
                    SplashWindow splashWindow = BaseObject.createObject<SplashWindow>(null, true);
                    Game2.Windows.addWindow(splashWindow, WindowType.Form);
                    splashWindow.showSplash("splash1");
                    // The timeout is in milliseconds, since Update subtracts deltaTime times 1000.
                    // Example: 3000 gives a minimum of 2700, so a click can skip only after the
                    // first 300 ms.
                    splashTimer = Configuration.GetSplashTimeout();
                    splashTimerMin = splashTimer * 0.9f;
                }
                else
                {
                    initSplash2();
                }
            }
            else
            {
                initSplash2();
            }
        }

        /// <summary>
        /// Init Splash 2
        /// </summary>
        private void initSplash2()
        {
            // Zeroes the previous timer so the else-if chain in Update moves on to the next one.
            splashTimer = 0;
            if (Configuration.GetShowSplash2())
            {
                if (System.IO.File.Exists("Assets/Resources/Common/splash2.png") || System.IO.File.Exists("Assets/Resources/Common/splash2.jpg"))
                {
                    SplashWindow splashWindow = BaseObject.createObject<SplashWindow>(null, true);
                    Game2.Windows.addWindow(splashWindow, WindowType.Form);
                    splashWindow.showSplash("splash2");
                    splashTimer2 = Configuration.GetSplashTimeout();
                    splashTimerMin = splashTimer2 * 0.9f;
                }
                else
                {
                    initSplash3();
                }
            }
            else
            {
                initSplash3();
            }
        }

        /// <summary>
        /// Init Splash 3
        /// </summary>
        private void initSplash3()
        {
            splashTimer2 = 0;
            if (Configuration.GetShowSplash3())
            {
                if (System.IO.File.Exists("Assets/Resources/Common/splash3.png") || System.IO.File.Exists("Assets/Resources/Common/splash3.jpg"))
                {
                    SplashWindow splashWindow = BaseObject.createObject<SplashWindow>(null, true);
                    Game2.Windows.addWindow(splashWindow, WindowType.Form);
                    splashWindow.showSplash("splash3");
                    splashTimer3 = Configuration.GetSplashTimeout();
                    splashTimerMin = splashTimer3 * 0.9f;
                }
                else
                {
                    initSplash4();
                }
            }
            else
            {
                initSplash4();
            }
        }

        /// <summary>
        /// Init Splash 4
        /// </summary>
        private void initSplash4()
        {
            splashTimer3 = 0;
            if (Configuration.GetShowSplash4())
            {
                if (System.IO.File.Exists("Assets/Resources/Common/splash4.png") || System.IO.File.Exists("Assets/Resources/Common/splash4.jpg"))
                {
                    SplashWindow splashWindow = BaseObject.createObject<SplashWindow>(null, true);
                    Game2.Windows.addWindow(splashWindow, WindowType.Form);
                    splashWindow.showSplash("splash4");
                    splashTimer4 = Configuration.GetSplashTimeout();
                    splashTimerMin = splashTimer4 * 0.9f;
                }
                else
                {
                    initStartLevel();
                }
            }
            else
            {
                initStartLevel();
            }
        }

        /// <summary>
        /// Init Start Level
        /// </summary>
        private void initStartLevel()
        {
            splashTimer4 = 0;
            // Checks the configured start level through Guard, with a message naming the config
            // file where it is set.
            Guard.NullLocalVariable(Configuration.GetStartLevel(), "Please, setup startLevel scene in Assets/Resources/Common/Config/dataModel.txt file");

            loadStartLevel();
        }

        /// <summary>
        /// Load Start Level
        /// </summary>
        private void loadStartLevel()
        {
            // The collector's edition loads its own start level with 1 as the second argument; the
            // standard edition passes 0.
            if (Configuration.GetCollectorsEdition())
            {
                Game2.Levels.loadLevelOrWindow(Configuration.GetStartLevelCollectorsEdition(), 1);
            }
            else
            {
                Game2.Levels.loadLevelOrWindow(Configuration.GetStartLevel(), 0);
            }
        }

        /// <summary>
        /// Update
        /// </summary>
        public virtual void Update()
        {
            // FPS is an average over the interval: e.g. 61 frames in 1.02 s of real time gives
            // about 59.8. Real time is used, so the game's time scale does not affect it.
            Frames++;

            if (Time.realtimeSinceStartup > FutureInterval)
            {
                Fps = Frames / (Time.realtimeSinceStartup - LastInterval);
                Frames = 0;
                LastInterval = Time.realtimeSinceStartup;
                FutureInterval = Time.realtimeSinceStartup + UpdateInterval;

                if (myDebugStats != null)
                {
                    myDebugStats.onFutureIntervalUpdated();
                }
            }

            // Per-frame order is FPS, trigger sync, splash timers, game tick, entity context,
            // tweens, scripts, then the viewport check.
            Trigger.syncCheckTriggers();

            // Splashes
            if (myCheckSplashes)
            {
                // Only the first positive timer advances each frame; it ends at zero or, once
                // below splashTimerMin, on any window click, and either way starts the next step.
                if (splashTimer > 0)
                {
                    splashTimer -= Time.deltaTime * 1000;
                    if ((splashTimer <= 0) || ((splashTimer < splashTimerMin) && Game2.Windows.isAnyClicked()))
                    {
                        initSplash2();
                    }
                }
                else if (splashTimer2 > 0)
                {
                    splashTimer2 -= Time.deltaTime * 1000;
                    if ((splashTimer2 <= 0) || ((splashTimer2 < splashTimerMin) && Game2.Windows.isAnyClicked()))
                    {
                        initSplash3();
                    }
                }
                else if (splashTimer3 > 0)
                {
                    splashTimer3 -= Time.deltaTime * 1000;
                    if ((splashTimer3 <= 0) || ((splashTimer3 < splashTimerMin) && Game2.Windows.isAnyClicked()))
                    {
                        initSplash4();
                    }
                }
                else if (splashTimer4 > 0)
                {
                    splashTimer4 -= Time.deltaTime * 1000;
                    if ((splashTimer4 <= 0) || ((splashTimer4 < splashTimerMin) && Game2.Windows.isAnyClicked()))
                    {
                        initStartLevel();
                    }
                }
            }

            Game2.Tick();
            EntityContext.update();

            Application.TweenManager.update();

            ManuscriptEngine.update();

            // World corners of the screen through the game camera; when either differs from the
            // cached value (Unity compares Vector3 approximately), the cache is updated and the
            // screen mode is sent to the audio controller with true as second argument.
            Vector3 rightTopPoint = Game2.GameCamera().ScreenToWorldPoint(new Vector3(Screen.width, Screen.height));
            Vector3 leftBottomPoint = Game2.GameCamera().ScreenToWorldPoint(Vector3.zero);
            if (rightTopPoint != myRightTopPoint || leftBottomPoint != myLeftBottomPoint)
            {
                myRightTopPoint = rightTopPoint;
                myLeftBottomPoint = leftBottomPoint;

                Game2.AudioController.updateScreenMode(Screen.fullScreen, true);
            }
        }

        /// <summary>
        /// Handle Exception
        /// </summary>
        /// <param name="condition"></param>
        /// <param name="stackTrace"></param>
        /// <param name="type"></param>
        public void HandleException(string condition, string stackTrace, LogType type)
        {
        }

        private void OnApplicationPause(bool pause)
        {
            // Application pause and loss of focus set separate pause flags in GameTime; losing
            // focus also pauses the game registry.
            GameTime.SetPausedByApplicationPause(pause);
        }

        private void OnApplicationFocus(bool hasFocus)
        {
            GameTime.SetPausedByApplicationFocus(!hasFocus);
            Game2.GameRegistry.setPaused(!hasFocus);
        }

        private DataModel myDataModel;

        /// <summary>
        /// Builds the model lazily on first access; loadFromFiles runs only once unless
        /// prepareGameResourcesInformation is called again.
        /// </summary>
        public DataModel getGameDataModel()
        {
            if (myDataModel == null)
            {
                prepareGameResourcesInformation();
            }
            return myDataModel;
        }

        public void prepareGameResourcesInformation()
        {
            // Order matters: the subclass creates the model, the model loads its files, then the
            // subclass processes it.
            myDataModel = createDataModel();
            myDataModel.loadFromFiles();

            onProcessDataModel(myDataModel);
        }

        /// <summary>
        /// Level type passed to the level manager in a loading job.
        /// </summary>
        protected abstract System.Type getLevelType();

        protected abstract DataModel createDataModel();
        protected abstract void onProcessDataModel(DataModel model);

        /// <summary>
        /// Plays the comics and then runs completed; with isFinal the frame popup is destroyed
        /// before completed. A null comics, or comics turned off in debug mode, runs completed at
        /// once. The field is read again when the comics finish.
        /// </summary>
        protected void processComics(Comics comics, bool isFinal, VoidCallback completed)
        {
            myCurrentComics = comics;
            // The condition reduces to: not in debug mode, or ShowComicsAndDialogs is on.
            if (!Configuration.GetDebugMode() || (Configuration.GetDebugMode() && DebugConfig.getBool("ShowComicsAndDialogs", true)) )
            {
                if (myCurrentComics != null)
                {
                    myCurrentComics.onComplete(
                        delegate ()
                        {
                            if (isFinal)
                            {
                                myCurrentComics.destroyFramePopup();
                            }
                            completed();
                        }
                        );
                    myCurrentComics.start();
                }
                else
                {
                    completed();
                }
            }
            else
            {
                completed();
            }
        }

        /// <summary>
        /// Only one dialog runs at a time: an unfinished current dialog is cancelled and finished
        /// before the new one takes its place.
        /// </summary>
        public void processDialog(Dialog dialog, VoidCallback completed)
        {
            if (myCurrentDialog != null)
            {
                if (!myCurrentDialog.myIsFinished)
                {
                    myCurrentDialog.cancelJob();
                    myCurrentDialog.finish();
                    myCurrentDialog = null;
                }
            }

            myCurrentDialog = dialog;

            if (myCurrentDialog != null)
            {
                // completed is registered as a finish delegate of the new dialog rather than
                // called here.
                myCurrentDialog.addFinishDelegate(
                    delegate ()
                    {
                        completed();
                    }
                 );

                if (!Configuration.GetDebugMode() || (Configuration.GetDebugMode() && DebugConfig.getBool("ShowComicsAndDialogs", true)) )
                {
                    myCurrentDialog.resetCurrentFrame();
                    myCurrentDialog.start();
                }
                else
                {
                    // With comics and dialogs off in debug mode, the dialog is finished without
                    // being started and the field is cleared.
                    myCurrentDialog.finish();
                    myCurrentDialog = null;
                }
            }
            else
            {
                // A null dialog runs completed directly.
                completed();
            }
        }

        /// <summary>
        /// While the game is paused, completed runs at once; otherwise the comics are played as
        /// final.
        /// </summary>
        public void processComics(Comics comics, VoidCallback completed)
        {
            if (Game2.IsPaused())
            {
                completed();
                return;
            }

            processComics(comics, true, completed);
        }

        public void processForeword(Str levelName, VoidCallback completed)
        {
            if (Game2.IsPaused())
            {
                completed();
                return;
            }

            // Foreword order: comics first (not final, so the frame popup is kept), then the
            // dialog, then completed. While paused, completed runs at once.
            Comics forewordComics = Comics.getForewordComics(levelName);
            Dialog forewordDialog = Dialog.getForewordDialog(levelName);

            processComics(forewordComics, false,
                delegate ()
                {
                    processDialog(forewordDialog,
                        delegate ()
                        {
                            completed();
                        }
                        );
                }
                );
        }

        public void processAfterword(Str levelName, VoidCallback completed)
        {
            if (Game2.IsPaused())
            {
                completed();
                return;
            }

            // The afterword runs in reverse order: dialog first, then comics as final, then
            // completed.
            Comics afterwordComics = Comics.getAfterwordComics(levelName);
            Dialog afterwordDialog = Dialog.getAfterwordDialog(levelName);
            processDialog(afterwordDialog,
                        delegate ()
                        {
                            processComics(afterwordComics, true,
                                delegate ()
                                {
                                    completed();
                                }
                            );
                        }
                        );
        }


        /// <summary>
        /// Source constants have no base values: each of these getters throws until a subclass
        /// overrides it.
        /// </summary>
        public virtual int getIntSourceConstant(string key)
        {
            throw new System.NotImplementedException("Please, override method");
        }

        public virtual float getFloatSourceConstant(string key)
        {
            throw new System.NotImplementedException("Please, override method");
        }

        public virtual bool getBoolSourceConstant(string key)
        {
            throw new System.NotImplementedException("Please, override method");
        }

        public virtual Str getStrSourceConstant(string key)
        {
            throw new System.NotImplementedException("Please, override method");
        }

        /// <summary>
        /// Default work time multiplier of 1 for every entity; subclasses can return per-entity
        /// values.
        /// </summary>
        public virtual float getWorkTimeCoeff(GameEntity targetEntity)
        {
            return 1.0f;
        }

        /// <summary>
        /// Defaults for the work-completed particle: texture winstar with the idle0 sequence.
        /// </summary>
        public virtual Str particleTexture
        {
            get { return StrWorkCompletedParticleName; }
        }
        public virtual Str particleSequence
        {
            get { return SystemStrings.str_idle0; }
        }

        /// <summary>
        /// Default limit of 5 worker icons.
        /// </summary>
        public virtual int maxWorkerIconsToShow
        {
            get { return 5; }
        }
        private static readonly Str StrWorkCompletedParticleName = Str.create("winstar");

        public virtual BaseDialogWindow createDialogWindow()
        {
            // Opens the dialog screen window as a popup with a foreground scale tween.
            return Game2.Windows.openWindow<BaseDialogWindow>(str_DataWindows_DialogScreen, WindowType.Popup, new WindowManager.TweenFabricDelegate(Tweens.CreateForegroundScaleTween), false);
        }

        public static void loadCameraFilterIfNecessary()
        {
            // Only while the game runs and only for a non-zero saturation saved in the current
            // profile (default 0): ensures an HsbaEffect on the game camera, sets its HSLA adjust
            // to (0, saturation, 0, 1), enables it and updates its shader. Example: saturation 0.5
            // gives (0, 0.5, 0, 1).
            if (Game2.IsRunning())
            {
                float saturation = Game2.Persistence.getFloat(Game2.Persistence.getProfile(), "HSBA.saturation", 0f);
                if (NIMathUtils.notZero(saturation))
                {
                    HsbaEffect filter = TransformUtils.getOrAddComponent<HsbaEffect>(Game2.GameCamera().gameObject);
                    filter.HslaAdjust = new UnityEngine.Vector4(0, saturation, 0, 1);
                    filter.enabled = true;
                    filter.updateShader();
                }
            }
        }

        protected static readonly Str str_DataWindows_DialogScreen = Str.create("Data/Windows/DialogScreen");

        /// <summary>
        /// Bind Handler
        /// </summary>
        /// <param name="entity">entity</param>
        public static void bindHandler(GameEntity entity)
        {
            // Binding only places the entity's indicator.
            arrangeIndicators(entity);
        }

        /// <summary>
        /// Unbind Handler
        /// </summary>
        /// <param name="entity">entity</param>
        public static void unbindHandler(GameEntity entity)
        {
            // Unbinding removes all selectors, clears the left-button click listener, drops the
            // description text modificator when there is a work state, then removes the indicator.
            ObjectSelector.removeAllSelectsForEntity(entity);
            entity.getComponent<TransformComponent>(TransformComponent.TransformComponentTypeId).Target().setLBClickListener(null);

            WorkStateComponent workState = entity.getComponent<WorkStateComponent>(WorkStateComponent.TypeId);
            if (workState != null)
            {
                workState.Vars.removeModificator(SystemStrings.str_descriptionText);
            }

            removeIndicators(entity);
        }

        /// <summary>
        /// Positions the indicator part from the entity's scaled frame bounds or its indicator dot,
        /// cancels the entity's scale and rotation on it, then hands over to arrangeIndicator.
        /// </summary>
        private static void arrangeIndicators(GameEntity entity)
        {
            FeatureCallbackRegistry model = entity.getComponent<FeatureCallbackRegistry>(FeatureCallbackRegistry.TypeId);
            TransformComponent transformComponent = entity.getComponent<TransformComponent>(TransformComponent.TransformComponentTypeId);
            BaseObject entityGameObject = transformComponent.Target();
            Bounds aabb = entityGameObject.calculateFrameAABB();

            float targetFromX;
            float targetToX;
            // Keeps targetFromX at or below targetToX by swapping the bounds when scale X is
            // negative. Example: bounds -1..3 with scale X -2 give from -6 and to 2.
            if (transformComponent.GetScaleX() > 0)
            {
                targetFromX = aabb.min.x * transformComponent.GetScaleX();
                targetToX = aabb.max.x * transformComponent.GetScaleX();
            }
            else
            {
                targetFromX = aabb.max.x * transformComponent.GetScaleX();
                targetToX = aabb.min.x * transformComponent.GetScaleX();
            }

            // The bounds are computed first; an entity without an indicator part returns here.
            BaseObject indicator = entityGameObject.getPart(SystemStrings.str_indicator);
            if (indicator == null)
            {
                return;
            }

            Vector3 indicatorsPosition;
            // flipX and flipY are true when the corresponding scale is positive.
            bool flipX = transformComponent.GetScaleX() > 0;
            bool flipY = transformComponent.GetScaleY() > 0;

            // With an indicator dot, the position is the dot scaled by the entity scale; otherwise
            // X is the middle of the scaled span and Y the absolute scaled top. Example: from -6
            // and to 2 give X = 2 - 4 = -2. Z is -90 either way.
            Dot dot = DotManager.GetDotByData(entity, SystemStrings.str_indicator);
            if (dot != null)
            {
                indicatorsPosition = new Vector3(
                       transformComponent.GetScaleX() * dot.myPosition.x,
                       transformComponent.GetScaleY() * dot.myPosition.y,
                       -90f);
            }
            else
            {
                indicatorsPosition = new Vector3(targetToX - (targetToX - targetFromX) / 2,
                       Mathf.Abs(aabb.max.y * transformComponent.GetScaleY()),
                       -90f);
            }

            // Every branch sets the indicator scale to the inverse of the entity scale, e.g. scale
            // X -2 gives -0.5, which cancels the parent's scale; the Z rotation is the negated
            // entity angle when both flags match and the plain angle when they differ.
            if (flipX && flipY)
            {
                indicator.transform.localScale = new Vector3(1f / transformComponent.GetScaleX(), 1f / transformComponent.GetScaleY(), 1);
                indicator.transform.localEulerAngles = Quaternion.Euler(0.0f, 0.0f, -transformComponent.GetAngle()).eulerAngles;
            }
            else if (!flipX && flipY)
            {
                indicator.transform.localScale = new Vector3(1f / transformComponent.GetScaleX(), 1f / transformComponent.GetScaleY(), 1);
                indicator.transform.localEulerAngles = Quaternion.Euler(0.0f, 0.0f, transformComponent.GetAngle()).eulerAngles;
            }
            else if (flipX && !flipY)
            {
                indicator.transform.localScale = new Vector3(1f / transformComponent.GetScaleX(), 1f / transformComponent.GetScaleY(), 1);
                indicator.transform.localEulerAngles = Quaternion.Euler(0.0f, 0.0f, transformComponent.GetAngle()).eulerAngles;
            }
            else // !flipX && !flipY
            {
                indicator.transform.localScale = new Vector3(1f / transformComponent.GetScaleX(), 1f / transformComponent.GetScaleY(), 1);
                indicator.transform.localEulerAngles = Quaternion.Euler(0.0f, 0.0f, -transformComponent.GetAngle()).eulerAngles;
            }

            // The indicator bounds are taken after its scale and rotation are set; their min Y is
            // subtracted in arrangeIndicator.
            Bounds indicatorAABB = indicator.calculateFrameAABB();
            bool isMoving = true;
            FeatureBase movingFeature = model.descriptor.getFeature(SystemStrings.str_actorWork);
            if (movingFeature != null)
            {
                // The indicator bobs unless the actorWork feature reports the decor indicator
                // type; the (object) cast makes this a reference comparison, so only the same Str
                // instance matches.
                isMoving = ((object)movingFeature.getIndicatorType() != SystemStrings.str_decor);
            }

            arrangeIndicator(entity, indicator, indicatorsPosition, 0, indicatorAABB.min.y, isMoving);
        }

        private static void removeIndicators(GameEntity entity)
        {
            // Finds the part through the mesh animator component's object and, only when it exists
            // and is alive, removes it from that object and destroys it.
            BaseObject entityGameObject = entity.getComponent<MeshAnimatorComponent>(MeshAnimatorComponent.TypeId).MeshAnimator();
            BaseObject indicator = entityGameObject.getPart(SystemStrings.str_indicator);
            if (indicator != null && indicator.isAlive())
            {
                entityGameObject.removePart(indicator);
                indicator.destroy();
            }
        }

        private static void arrangeIndicator(GameEntity entity, BaseObject indicator, Vector3 indicatorsPosition, float xCorrector, float yCorrector, bool isMoving)
        {
            TransformComponent entityTransform = entity.getComponent<TransformComponent>(TransformComponent.TransformComponentTypeId);
            LevelObject levelObject = LevelObject.getLevelObject();

            // Offsets pass through roundXdigits with 2 digits; yCorrector is the indicator's
            // bounds min Y and is subtracted from the offset.
            float indicatorPositionX = NIMathUtils.roundXdigits(indicatorsPosition.x + xCorrector, 2);
            float indicatorPositionY = NIMathUtils.roundXdigits(indicatorsPosition.y - yCorrector, 2);

            // World position is the entity position plus the offset, with Z set to the grid
            // layer's Z minus 95; this needs a loaded level object.
            indicator.transform.position = new Vector3(
                entityTransform.Target().transform.position.x + indicatorPositionX,
                entityTransform.Target().transform.position.y + indicatorPositionY,
                levelObject.GridgroundLayer.transform.position.z - 95);

            if (isMoving)
            {
                Vector2 from = new Vector2(indicatorPositionX, indicatorPositionY);
                Vector2 to = new Vector2(indicatorPositionX, indicatorPositionY + 0.16f);
                // Duration is 1.35 scaled by one plus a tenth of randomBinomial, so it varies
                // between indicators.
                float time = 1.35f * (1.0f + NIMathUtils.randomBinomial() * 0.1f);
                ITween tFrom = Tweens.CreateMoveTween(indicator.transform, entityTransform.Target().transform, from, to, true, time, new EasingFunction(EaseKind.EaseInOutQuad));
                ITween tTo = Tweens.CreateMoveTween(indicator.transform, entityTransform.Target().transform, to, from, true, time, new EasingFunction(EaseKind.EaseInOutQuad));
                ITween wait = new Delay(time * 1.1f, 0f, null, null, true);
                // Sequence: move up by 0.16, wait 1.1 times the duration, move back, wait again;
                // the same Delay object appears twice in the array.
                TweenSequence operation = new TweenSequence(
                    new ITween[] { tFrom, wait, tTo, wait }, true
                    );
                operation.ContinueWith(true);
                // The sequence is added to the global tween manager unless debug mode turns
                // EnableMovingIndicators off; it is built and stored on the entity either way.
                if (!Configuration.GetDebugMode() || Configuration.GetDebugMode() && DebugConfig.getBool("EnableMovingIndicators", true))
                {
                    Application.TweenManager.add(operation);
                }

                // Destroying the indicator destroys the tween stored under the indicator key in
                // the entity's tween manager, when the entity has one.
                indicator.addDestroyHandler(
                    delegate ()
                    {
                        Behaviours.TweenManager tweenManager = entity.getComponent<Behaviours.TweenManager>(Behaviours.TweenManager.TweenManagerTypeId);
                        if (tweenManager != null)
                        {
                            tweenManager.destroyTween(SystemStrings.str_indicator);
                        }
                    }, null
                );

                // Stores the sequence under the indicator key in the entity's tween manager, when
                // that component exists.
                if (entity.getComponent<Behaviours.TweenManager>(Behaviours.TweenManager.TweenManagerTypeId) != null)
                {
                    entity.getComponent<Behaviours.TweenManager>(Behaviours.TweenManager.TweenManagerTypeId).AddTween(SystemStrings.str_indicator, operation);
                }
            }
        }

        public virtual LevelInfoPopup createLevelInfoPopup()
        {
            // Default level info popup; subclasses can override this to create a different one.
            return BaseObject.createObject<LevelInfoPopup>(null, true);
        }
    }
}
