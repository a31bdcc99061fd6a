/*
 * Switches the game between levels and UI windows in Unity. On a transition it fades in a shared
 * shade window and fires unload and loading-start events. After a delay on the update loop it
 * tears down the current level objects, windows and scenes, creates a fresh empty scene, then
 * builds the level or window and fires the loaded events. Paths of loaded levels and windows go
 * into a fixed-size buffer. The shade window and its tint are built once and shared by both
 * shading tweens through one tween field, so starting one destroys the other.
 */
using System;
using System.Collections.Generic;
using ni.ui;
using ni.utils.calc;
using ni.utils.str;
using UnityEngine;
using ni.utils.math;
using ni.events;
using UnityEngine.SceneManagement;
using Application;
using Callbacks;
using App.Trees;
using App.Events;
using Behaviours;
using TweenManager = Application.TweenManager;
namespace ni.game.based
{
    public class LevelPreLoadEvent : AbstractEvent { }

    /// <summary>
    /// Fired by __system_loadLevel once the level object is added as the main window; its handler
    /// sets InLevel true after a delay.
    /// </summary>
    public class LevelLoadedEvent : AbstractEvent
   {
      public readonly LevelObject levelObject;
      public LevelLoadedEvent(LevelObject levelObject)
      {
         this.levelObject = levelObject;
      }
   }

   public class LevelSetActiveEvent : AbstractEvent
   {
      public LevelObject levelObject;
      public bool isActive;
      public LevelSetActiveEvent(LevelObject levelObject, bool isActive)
      {
         this.levelObject = levelObject;
         this.isActive = isActive;
      }
   }

   /// <summary>
   /// Fired at the start of every level or window transition, before teardown; its handler clears
   /// InLevel at once.
   /// </summary>
   public class LevelUnLoadedEvent : AbstractEvent
   {

   }

   public class LevelManager
   {
      /// <summary>
      /// Fallback level object type, used when myLevelTypes has no type registered for the
      /// requested path.
      /// </summary>
      private System.Type myLevelObjectType = typeof(LevelObject);
      /// <summary>
      /// Holds up to 100 paths of loaded levels and windows; getPreviousStatePath reads it back
      /// through lastElement.
      /// </summary>
      private readonly CircleBuffer<Str> myStates = new CircleBuffer<Str>(100);
      /// <summary>
      /// Scenes that unloadAllScenes will unload: those open at construction plus those added by
      /// createScene and loadScene.
      /// </summary>
      private readonly List<Scene> myScenes = new List<Scene>();
      private KeyValueMap<Str, System.Type> myLevelTypes = new KeyValueMap<Str, System.Type>();
      /// <summary>
      /// The start and finish instances are reused on every transition. Start fires before the
      /// delay, and finish fires after the new content is added.
      /// </summary>
      private readonly LoadSceneEvent startLoadingSceneEvent = new LoadSceneEvent(true);
      private readonly LoadSceneEvent finishLoadingSceneEvent = new LoadSceneEvent(false);
      private readonly SceneLoadedEvent sceneLoadedEvent = new SceneLoadedEvent();

      /// <summary>
      /// Records each scene already open, so the first unloadAllScenes also unloads scenes this
      /// manager did not create.
      /// </summary>
      public LevelManager()
      {
         Game2.GetCoreLogger(LogCategories.Core)?.log("blue", "LevelManager is up");

         for (int i = 0; i < SceneManager.sceneCount; ++i)
         {
            Scene scene = SceneManager.GetSceneAt(i);
            Game2.GetCoreLogger(LogCategories.Debug)?.log("blue", "Active scene: " + scene.name);
            myScenes.Add(scene);
         }

         Game2.Events.registerListener<LevelLoadedEvent>(onLevelLoadedHandler);
         Game2.Events.registerListener<LevelUnLoadedEvent>(onLevelUnLoadedHandler);
      }

      public void addState(Str newState)
      {
         this.myStates.add(newState);
      }

      public void clearStates()
      {
         this.myStates.clear();
      }

      void onLevelLoadedHandler(LevelLoadedEvent anEvent)
      {
         // InLevel becomes true only 500 ms after the loaded event, while an unload clears it
         // immediately.
         Game2.UpdateLoop.setTimeout(500, () =>
         {
            InLevel = true;
         }, "test", false, 0);
      }

      void onLevelUnLoadedHandler(LevelUnLoadedEvent anEvent)
      {
         InLevel = false;
      }

      /// <summary>
      /// Static, so the flag is shared by every LevelManager instance.
      /// </summary>
      static bool myInLevel = false;
      public static bool InLevel { get { return myInLevel; } set { myInLevel = value; } }

      public Str getPreviousStatePath()
      {
         return this.myStates.lastElement();
      }

      public void setLevelObjectType(Type levelObjectType)
      {
         this.myLevelObjectType = levelObjectType;
      }

      public void setLevelObjectType(Str levelPath, Type levelObjectType)
      {
         myLevelTypes.put(levelPath, levelObjectType);
      }

      private UIWindowBaseObject myShadeWindow = null;
      private SecondTintEffect myTint = null;
      /// <summary>
      /// Stays false until fadingOn is called. While false, both shading tweens skip animation, and
      /// createShadingTween runs its callback at once.
      /// </summary>
      bool myFading = false;
      public void fadingOn()
      {
         myFading = true;
      }

      public UIWindowBaseObject getShadeWindow()
      {
         // Built lazily on first use: a 200x200 offscreen camera texture that renders every layer
         // (cullingMask -1), with a black tint at intensity 0.5. It is hidden and parked until a
         // shading tween shows it. myTint is assigned only here, so tint code must call this
         // first.
         if (myShadeWindow == null)
         {
            myShadeWindow = BaseObject.createObject<UIWindowBaseObject>(null, true);
            myShadeWindow.name = "ShadeWindow";
            OffscreenCameraTexture offscreenCameraTexture = BaseObject.createObject<OffscreenCameraTexture>(null, true);
            myShadeWindow.addChild(offscreenCameraTexture, new Vector3(), false);
            offscreenCameraTexture.myTextureSizeX = 200f;
            offscreenCameraTexture.myTextureSizeY = 200f;
            offscreenCameraTexture._onCreated();
            offscreenCameraTexture.getCamera().cullingMask = -1;
            myTint = offscreenCameraTexture.AddComponent<SecondTintEffect>();
            myTint.Tint = Color.black;
            myTint.Intensity = 0.5f;
            myTint.updateShader();
            myShadeWindow.setActive(false);
            Game2.ParkObject(myShadeWindow);
         }

         return myShadeWindow;
      }

      static void destroyObjects(LinkedList<BaseObject> baseObjects)
      {
         LinkedListNode<BaseObject> current;
         // Re-reads First on each pass and removes it after destroying, so the loop ends when the
         // list is empty.
         for (current = baseObjects.First; current != null; current = baseObjects.First)
         {
            BaseObject child = current.Value;
            child.Parent = null;
            child.destroy();
            baseObjects.RemoveFirst();
         }
      }

      /// <summary>
      /// Teardown order: the level's grid children, then all windows, timers, Unity resources and
      /// the LevelObjects root, then an async unload of each tracked scene, then profile cleanup.
      /// </summary>
      public void unloadAllScenes()
      {
         LevelObject levelObject = LevelObject.getLevelObject();
         if (levelObject != null)
         {
            destroyObjects(levelObject.GridgroundLayer.getChildren());
         }

         Game2.Windows.removeAllWindows();
         Game2.GameRegistry.removeAllTimers();
         Game2.GameRegistry.releaseUnity();
         GameObject WindowTree = GameObject.Find("LevelObjects");
         if (WindowTree != null)
         {
            // After the rename, a later GameObject.Find("LevelObjects") cannot match this object
            // even before its destruction completes.
            WindowTree.name = string.Empty;
            BaseObject.destroy(WindowTree, 0f);
         }

         foreach (Scene scene in myScenes)
         {
            Game2.GetCoreLogger(LogCategories.Debug)?.log("yellow", "Unload scene: " + scene.name);
            // The async unloads are not awaited, and the list is cleared right after they start.
            SceneManager.UnloadSceneAsync(scene);
         }

         myScenes.Clear();
         Game2.Profile.cleanUp();
      }

      private int sceneCounter;
      /// <summary>
      /// Counter starts at zero, so the first call returns "scene1", the next "scene2", and so on;
      /// names do not repeat within one instance.
      /// </summary>
      public string sceneName()
      {
         ++sceneCounter;
         return "scene" + sceneCounter;
      }

      public void createScene(string sceneName)
      {
         Scene newScene = SceneManager.CreateScene(sceneName);
         // Making the new scene active means objects created afterwards go into it rather than
         // into a scene being unloaded.
         SceneManager.SetActiveScene(newScene);
         myScenes.Add(newScene);
         Game2.GetCoreLogger(LogCategories.Debug)?.log("blue", "Scene transfered to: " + sceneName);
      }

      public void loadScene(string sceneName)
      {
         // Single mode replaces all loaded scenes; the scene is still tracked so the next
         // unloadAllScenes covers it.
         SceneManager.LoadScene(sceneName, LoadSceneMode.Single);
         myScenes.Add(SceneManager.GetSceneByName(sceneName));
         Game2.GetCoreLogger(LogCategories.Debug)?.log("blue", "Scene loaded: " + sceneName);
      }

      public void loadSceneAsync(string sceneName, int timeoutInMilliSeconds)
      {
         // Despite the name, this only delays the work on the update loop; the unload and the load
         // themselves run synchronously.
         Game2.UpdateLoop.setTimeout(timeoutInMilliSeconds, delegate
         {
            Game2.Levels.unloadAllScenes();
            loadScene(sceneName);

         }, "Transfer Scene : " + sceneName, false, 0);
      }

      public static int getLevelNumFromPath(string path)
      {
         int levelNum;
         // Strips every non-digit and parses what remains. "levels/level12" gives "12" and so 12,
         // while "w3/level4" gives 34 because the digits are concatenated.
         NIMathUtils.TryParse(System.Text.RegularExpressions.Regex.Replace(path, "[^0-9]", string.Empty), out levelNum);
         return levelNum;
      }



      private FloatTween myShadingTween;
      /// <summary>
      /// The one tween field is shared by fade-in and fade-out, so this stops whichever is running.
      /// </summary>
      private void destroyTween()
      {
         if (myShadingTween != null)
         {
            myShadingTween.destroy(false);
            myShadingTween = null;
         }
      }

      /// <summary>
      /// Shows the shade at the origin and stops any running tween. Unless an unshade is running,
      /// it resets the tint to 0 and ramps it to 1 over 0.5 s with ease-in-quad, then runs
      /// tweenCompleted and clears the tween.
      /// </summary>
      public void createShadingTween(TweenCallback tweenCompleted = null)
      {
         getShadeWindow().setActive(true);
         getShadeWindow().transform.localPosition = Vector3.zero;
         destroyTween();
         if (!myFading)
         {
            if (tweenCompleted != null) { tweenCompleted(); }
            return;
         }
         if (!myShadingOut)
         {
            this.myTint.Intensity = 0f;
            this.myTint.updateShader();
         }


         this.myShadingTween = new FloatTween(0.5f, 0f, 1f, Easing.setEaseInQuad, (object value) =>
         {
            // While an unshade is flagged, the fade-in changes no tint but still completes and
            // runs tweenCompleted.
            if (myShadingOut) { return; }
            this.myTint.Intensity = (float)value;
            this.myTint.updateShader();
         }, false);


         this.myShadingTween.SetOnCompleted(delegate
         {
            if (tweenCompleted != null) { tweenCompleted(); }
            destroyTween();
         });
         TweenManager.startTween(this.myShadingTween);
      }

      bool myShadingOut = false; //Чтобы не запускалось по 100 раз эта параша
      /// <summary>
      /// Sets the tint to 1 and fades it linearly to 0 over shadingTime, then hides the shade and
      /// clears the flag. Calls made while the flag is set return without effect. getShadeWindow is
      /// called before myTint is touched because it is what creates myTint.
      /// </summary>
      public void createUnshadingTween(float shadingTime = 0.5f)
      {
         if (myShadingOut) { return; }
         myShadingOut = true;

         if (!myFading)
         {
            myShadingOut = false;
            return;
         }


         getShadeWindow().setActive(true);
         myTint.Intensity = 1f;
         myTint.updateShader();
         getShadeWindow().transform.localPosition = Vector3.zero;
         destroyTween();
         this.myShadingTween = new FloatTween(shadingTime, 1f, 0f, Ease.setLinear, (object value) =>
         {
            this.myTint.Intensity = (float)value;
            this.myTint.updateShader();
         }, false);


         this.myShadingTween.SetOnCompleted(delegate
         {
            destroyTween();
            getShadeWindow().setActive(false);
            myShadingOut = false;
         });
         TweenManager.startTween(this.myShadingTween);
      }

      /// <summary>
      /// The events fire immediately. After the timeout the shade is hidden, everything is torn
      /// down, and a new uniquely named scene becomes active before the level is built into it.
      /// </summary>
      void _loadLevelAsync(Str levelPath, int timeoutInMilliSeconds, bool directFile)
      {
         Game2.Events.fireEvent(new LevelUnLoadedEvent());
         Game2.Events.fireEvent(startLoadingSceneEvent);

         Game2.UpdateLoop.setTimeout(timeoutInMilliSeconds, delegate
         {
            getShadeWindow().setActive(false);
            Game2.Levels.unloadAllScenes();
            createScene(sceneName());
            __system_loadLevel(levelPath, directFile);
         }, "Load level : " + levelPath, false, 0);

      }

      /// <summary>
      /// Gameplay tweens and late-update executors are removed first, so nothing from the old level
      /// runs during the fade. With shading, loading starts only when the fade-in completes, or at
      /// once when fading is off.
      /// </summary>
      public void loadLevelAsync(Str levelPath, int timeoutInMilliSeconds = 0, bool withShading = true, bool directFile = false)
      {
         Game2.Events.fireEvent(new BeforeLevelUnLoadedEvent());
         TweenManager.destroyGameplayTweens();
         Game2.LateUpdateLoop.removeGameplayExecutors();

         if (withShading)
         {
            createShadingTween(delegate
            {
            _loadLevelAsync(levelPath, timeoutInMilliSeconds, directFile);
            });
         }
         else
         {
            _loadLevelAsync(levelPath, timeoutInMilliSeconds, directFile);
         }
      }

      /// <summary>
      /// Follows the same sequence as level loading, but always with shading, and builds a window
      /// of type T instead of a level.
      /// </summary>
      public void loadWindowAsync<T>(Str windowPath, int timeoutInMilliSeconds, bool loadFromFile = true) where T : UIWindowBaseObject
      {
         Game2.Events.fireEvent(new BeforeLevelUnLoadedEvent());
         TweenManager.destroyGameplayTweens();
         Game2.LateUpdateLoop.removeGameplayExecutors();

         createShadingTween(delegate
         {
            Game2.Events.fireEvent(new LevelUnLoadedEvent());
            Game2.Events.fireEvent(startLoadingSceneEvent);

            Game2.UpdateLoop.setTimeout(timeoutInMilliSeconds, delegate
            {
               getShadeWindow().setActive(false);
               Game2.Levels.unloadAllScenes();
               createScene(sceneName());
               loadWindow<T>(windowPath, loadFromFile);
            }, "Load window : " + windowPath, false, 0);
         });
      }

      void loadWindow<T>(Str windowPath, bool loadFromFile = true) where T : UIWindowBaseObject
      {
         myStates.add(windowPath);
         UIWindowBaseObject levelObject = Game2.Windows.addWindowAsComponent(windowPath, typeof(T));
         // The LevelObjects name lets the next unloadAllScenes find and destroy this window's
         // root.
         levelObject.name = "LevelObjects";
         if (loadFromFile)
         {
            levelObject.loadFromFile(windowPath);
         }

         // Z is written both to the transform and to TransformDataComponent so the two stay in
         // agreement.
         TransformUtils.setZ(levelObject.transform, 900f);
         levelObject.TransformDataComponent.z = 900f;

         Game2.Windows.addWindow(levelObject, WindowType.Main);
         Game2.GetCoreLogger(LogCategories.Debug)?.log("blue", "Window loaded: " + windowPath);
         Game2.Events.fireEvent(new UIWindowLoadedEvent(windowPath, levelObject));
         Game2.Events.fireEvent(sceneLoadedEvent);
         Game2.Events.fireEvent(finishLoadingSceneEvent);
      }

      /// <summary>
      /// Records the path now but builds the level in a zero-delay timeout, so the log line below
      /// prints before the level exists.
      /// </summary>
      public void __system_loadLevel(Str levelPath, bool directFile)
      {
         myStates.add(levelPath);
         Game2.UpdateLoop.setTimeout(0, delegate
         {
            // Every logic variable is reset to its default before the new level object is created.
            List<CalcVarBase> values = Game2.MainLogic.getVariables();
            for (int i = 0; i < values.Count; ++i)
            {
               values[i].setDefaultValue();
            }
            Type levelType = myLevelTypes.get(levelPath);
            if (levelType == null) { levelType = myLevelObjectType; }
            LevelObject levelObject = LevelObject.createLevelObject(levelType);
            // Paths containing "tempLevel" reuse the last real level number. After
            // "levels/level7", myPrevLevelNum is 7, so a following tempLevel also gets 7. Numbers
            // of 0 or less are not applied.
            if (!levelPath.String.Contains("tempLevel"))
            {
               int levelNum = getLevelNumFromPath(levelPath.String);
               if (levelNum > 0)
               {
                  myPrevLevelNum = levelNum;
                  levelObject.setLevelNum(levelNum);
               }
            }
            else { levelObject.setLevelNum(myPrevLevelNum); }


            Game2.Events.fireEvent(new LevelPreLoadEvent());
            // Load failures are registered and swallowed, so onLoaded, window registration and the
            // loaded events still run for a partly loaded level.
            try
            {
               if (directFile) { levelObject.loadFromDirectFile(levelPath); }
               else { levelObject.loadFromFile(levelPath); }
            }
            catch (Exception e)
            {
               Game2.Errors.registerException(e, "");
            }

            TransformUtils.setZ(levelObject.transform, 900f);
            levelObject.TransformDataComponent.z = 900f;
            levelObject.setScaleForZ(150f);
            levelObject.onLoaded();

            // A second reset after onLoaded, limited to variables tagged clearAfterLevelLoading,
            // so any values these received during loading are discarded.
            List<CalcVarBase> variables = Game2.MainLogic.getVariables(Str.create("clearAfterLevelLoading"));
            for (int i = 0; i < variables.Count; ++i)
            {
               variables[i].setDefaultValue();
            }

            Game2.Windows.addWindow(levelObject, WindowType.Main);
            Game2.Events.fireEvent(new LevelLoadedEvent(levelObject));
            Game2.Events.fireEvent(sceneLoadedEvent);
            Game2.Events.fireEvent(finishLoadingSceneEvent);
         }, "__system_loadLevel", false, 0);
         Game2.GetCoreLogger(LogCategories.Debug)?.log("blue", "Level loaded: " + levelPath);
      }

      public void loadLevelOrWindow(Str startLevel, int timeout = 0)
      {
         // Ordinal, case-sensitive match. "ui/Windows/Main" loads as a window, and anything else
         // loads as a level with shading from a non-direct file.
         if (startLevel.String.IndexOf("Windows", StringComparison.Ordinal) != -1)
         {
            loadWindowAsync<UIWindowBaseObject>(startLevel, timeout);
         }
         else
         {
            loadLevelAsync(startLevel, timeout);
         }
      }

      /// <summary>
      /// Stays -1 until a path yields a positive level number, so a tempLevel loaded before any
      /// real level gets -1.
      /// </summary>
      int myPrevLevelNum = -1;
   }

   public class SceneLoadedEvent : AbstractEvent { }
    public class LoadSceneEvent : AbstractEvent
    {
       /// <summary>
       /// Distinguishes the shared start instance (true) from the finish instance (false).
       /// </summary>
       public readonly bool isStarted;
       public LoadSceneEvent(bool isStarted)
       {
          this.isStarted = isStarted;
       }
    }

    /// <summary>
    /// Fired first in every level and window transition, before gameplay tweens and executors are
    /// removed.
    /// </summary>
    public class BeforeLevelUnLoadedEvent : AbstractEvent
    {
    }
}
