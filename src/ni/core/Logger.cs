/*
 * Supplies tween setters that write one animated value (a color or a float) into a material or
 * transform, a few field and method marker attributes, and the static Game2 hub that builds and
 * holds the game's shared managers, processors and settings. It also holds logging wrappers, a
 * mouse-driven vertex fader, and the JSON-backed config that lists suppressed log channels.
 * Game2's static constructor runs after its field initializers. It loads the suppression config
 * into NILogger, then registers the level-time and tutorial variables on MainLogic. Tick is the
 * per-frame driver that advances game time and pumps windows, update loops and the tweener in a
 * fixed order. Gameplay modes live in three parallel indexed lists that share one integer id.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using ni.events;
using ni.game.based;
using ni.game.logic;
using ni.serialization;
using ni.utils.log;
using ni.utils.log.ui;
using ni.utils.math;
using ni.utils.str;
using UnityEngine;

namespace Gameplay {
	using App.Trees;
	using Application;

	/// <summary>
	/// Animates a material's "_Color" from the color read at bind time toward targetColor.
	/// colorDelta caches targetColor minus startColor, so Apply only has to scale it by progress.
	/// </summary>
	public class MaterialColorTween : PropertyTween {
		Color startColor;
		/// <summary>
		/// Every path that changes startColor or targetColor (Bind, the constructors, unSerialize)
		/// recomputes this afterwards; a new setter must do the same or Apply will use a stale
		/// delta.
		/// </summary>
		Color colorDelta;
		Color targetColor;
		 public override void serialize (JsonSerializer p) {
			base.serialize (p);
			// targetColor is stored as the decimal text of the uint packed by
			// TransformUtils.ColorToUInt; unSerialize parses it back in base 10.
			p.add ( "targetColor" , TransformUtils.ColorToUInt(targetColor).ToString()  );
		}
		 public override void unSerialize (JsonSerializer p) {
			base.unSerialize (p);
			// startColor is not serialized, so the delta computed next uses whatever startColor an
			// earlier Bind left.
			targetColor = TransformUtils.UIntToColor(Convert.ToUInt32 ( p.getString ( "targetColor" ,"" )  ,10 ) ) ;
			colorDelta = targetColor-startColor;
		}
		 /// <summary>
		 /// A Material is used as is; GameObject, Transform and Renderer are resolved to the
		 /// renderer's sharedMaterial, so the color change shows on every renderer sharing that
		 /// material. For any other argument type, target keeps its previous value.
		 /// </summary>
		 public override PropertyTween Bind (object p) {
			if (p is Material){
				target = p;
			} else if (p is GameObject){
				target = (( GameObject )p).GetComponent<Renderer>().sharedMaterial;
			} else if (p is Transform){
				target = ((Transform)p).GetComponent<Renderer>().sharedMaterial;
			} else if (p is Renderer){
				target = ((Renderer)p).sharedMaterial;
			}
			
			// The start is the material's current color, so binding again restarts the tween from
			// wherever the color is now.
			startColor =  (target as Material).GetColor("_Color");
			colorDelta = targetColor-startColor;
			return this;
		}
		 public MaterialColorTween () {

		}
		 public MaterialColorTween (object p) {
		
			Bind(p);
			// With only a target given, targetColor equals startColor and the delta is zero. Apply
			// then leaves the color unchanged until a target color arrives, for example through
			// unSerialize.
			targetColor = startColor;
			colorDelta = targetColor-startColor;
		}
		 public MaterialColorTween (object p, Color color) {
		
			Bind(p);
			targetColor = color;
			colorDelta = targetColor-startColor;
		}
		 /// <summary>
		 /// p must be a boxed float, because unboxing a boxed double or int throws
		 /// InvalidCastException. Example: start (0,0,0,1), delta (1,0.5,0,0), p 0.5 gives
		 /// (0.5,0.25,0,1).
		 /// </summary>
		 public override void Apply (object p) {
			(target as Material).SetColor("_Color",  TweenHelpers.LerpColor ( startColor, colorDelta , (float) p));
		}
	}

	

	 /// <summary>
	 /// Forwards progress to TransformUtils.Move. This constructor accepts any object, so a
	 /// non-Transform target only fails at the cast inside Apply.
	 /// </summary>
	 public class TransformMoveTween:PropertyTween {
		 public TransformMoveTween () {  target = null; }
		 public TransformMoveTween (object p) { target = p; }
		 
		 public override void Apply (object p) { TransformUtils.Move( (Transform)this.target , (float)p ); }
	}
	 public class TransformShiftTween:PropertyTween {
		 public TransformShiftTween () {  target = null; }
		 public TransformShiftTween (Transform p) { target = p; }
		 
		 public override void Apply (object p) { TransformUtils.Shift( (Transform)this.target , (float)p ); }
	}
	 public class TransformWarpTween:PropertyTween {
		 public TransformWarpTween () {  target = null; }
		 public TransformWarpTween (Transform p) { target = p; }
		 
		 public override void Apply (object p) { TransformUtils.Warp( (Transform)this.target , (float)p ); }
	}
	 /// <summary>
	 /// Replaces only the local X euler angle with the progress value in degrees. Y and Z are read
	 /// back from the current rotation, so they come out in Unity's 0 to 360 range.
	 /// </summary>
	 public class RotateXTween:PropertyTween {
		 public RotateXTween () {  target = null; }
		 public RotateXTween (Transform p) { target = p; }
		 
		 public override void Apply (object p) { 
			Vector3 t = ((Transform)target).localRotation.eulerAngles;
			((Transform)target).localRotation = Quaternion.Euler ( (float) p , t.y , t.z  );
		}
	}
	 /// <summary>
	 /// Same pattern as RotateXTween, but only Y is replaced.
	 /// </summary>
	 public class RotateYTween:PropertyTween {
		 public RotateYTween () {  target = null; }
		 public RotateYTween (Transform p) { target = p; }
		 
		 public override void Apply (object p) { 
			Vector3 t = ((Transform)target).localRotation.eulerAngles;
			((Transform)target).localRotation = Quaternion.Euler ( t.x , (float) p , t.z  );
		}
	}
	 /// <summary>
	 /// Same pattern as RotateXTween, but only Z is replaced.
	 /// </summary>
	 public class RotateZTween:PropertyTween {
		 public RotateZTween () {  target = null; }
		 public RotateZTween (Transform p) { target = p; }
		 
		 public override void Apply (object p) { 
			Vector3 t = ((Transform)target).localRotation.eulerAngles;
			((Transform)target).localRotation = Quaternion.Euler ( t.x , t.y , (float) p  );
		}
	}
	 /// <summary>
	 /// Writes progress into localScale.x and rebuilds the vector with the current y and z.
	 /// </summary>
	 public class ScaleXTween:PropertyTween {
		 public ScaleXTween(Transform p) { target = p; }
		 
		 public override void Apply (object p) { 
			((Transform)target).localScale = new Vector3( (float) p , ((Transform)target).localScale.y , ((Transform)target).localScale.z  );
		}
		  /// <summary>
		  /// Wraps a fresh instance's Apply as a TweenValueHandler, so a caller can drive the scale
		  /// through the delegate alone. p is cast to Transform and throws if it is anything else.
		  /// </summary>
		  public static TweenValueHandler CreateSetter (object p) { return new TweenValueHandler( new ScaleXTween( (Transform) p ).Apply ); }
	}
	 public class ScaleYTween:PropertyTween {
		 public ScaleYTween(Transform p) { target = p; }
		 
		 public override void Apply (object p) { 
			((Transform)target).localScale = new Vector3( ((Transform)target).localScale.x ,(float) p , ((Transform)target).localScale.z  );
		}
		  public static TweenValueHandler CreateSetter (object p) { return new TweenValueHandler( new ScaleYTween( (Transform) p ).Apply ); }
	}
	 public class ScaleZTween:PropertyTween {
		 public ScaleZTween(Transform p) { target = p; }
		 
		 public override void Apply (object p) { 
			((Transform)target).localScale = new Vector3( ((Transform)target).localScale.x , ((Transform)target).localScale.y , (float) p  );
		}
		  public static TweenValueHandler CreateSetter (object p) { return new TweenValueHandler( new ScaleZTween( (Transform) p ).Apply ); }
	}
}namespace Application
{
	/// <summary>
	/// Data-free marker that may only be placed on methods.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method)]
	public class MethodMarkerAttribute : Attribute
	{
		public MethodMarkerAttribute()
		{
		}
	}
	
	/// <summary>
	/// Field label with a casing style. AllowMultiple lets one field carry several labels, and
	/// Style defaults to FirstUpper.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field,AllowMultiple=true)]
	public class CasedLabelAttribute : UnityEngine.PropertyAttribute
	{
		 public string Label;
		 public enum Casing { FirstUpper, FirstLower, SecondUpper, SecondLower }
		 public Casing Style;
		 public CasedLabelAttribute (string label, Casing style=Casing.FirstUpper) {
			this.Label = label;
			Style = style;
		 }
	}
	
	/// <summary>
	/// Field marker with AllowMultiple false, so at most one per field.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field,AllowMultiple=false)]
	public class UniqueAttribute : UnityEngine.PropertyAttribute
	{
		public UniqueAttribute()
		{
		}
	}
}


namespace Application
{
    
    /// <summary>
    /// Holds the registered tween setter types, namespace lookup of types, and the color step used
    /// by MaterialColorTween.
    /// </summary>
    public static class  TweenHelpers
    {
        static List<Type> FindTypesInNamespace (Str p)
        {
            // Only the executing assembly is scanned. The comparison is ordinal, so case must
            // match exactly, and types with no namespace have a null Namespace and never match.
            Type[] types = Assembly.GetExecutingAssembly().GetTypes();
            List<Type> res = new List<Type>();

            foreach (Type type in types) {
                if (String.Equals (type.Namespace , p.String , System.StringComparison.Ordinal )) {
                    res.Add(type);
                }
            }

            return res;
        }

        public static Type FindTypeByName ( string p ) {
            // Matches the simple Name, not the full name, and searches EaseNamespaceTypes rather
            // than EaseTypes. List.Find returns the first match, or null when none matches.
            return (EaseNamespaceTypes.Find ( u => u.Name.Equals ( p )) );
        }

        /// <summary>
        /// The second color is a delta, not an end color: each channel is p + p1*p2 with no
        /// clamping. p2 = 0 returns p, and p2 = 1 returns p + p1.
        /// </summary>
        public static Color LerpColor (Color p, Color p1, float p2) { return new Color ( p.r+p1.r*p2, p.g+p1.g*p2, p.b+p1.b*p2, p.a+p1.a*p2 ); }

        static List<Type> CreateEaseTypes ()
        {
            return new List<Type>() {
                
                typeof(Gameplay.TransformMoveTween), typeof(Gameplay.TransformShiftTween), typeof(Gameplay.TransformWarpTween), typeof(Gameplay.RotateXTween), 
                 typeof(Gameplay.RotateYTween), typeof(Gameplay.RotateZTween), typeof(Gameplay.ScaleXTween), typeof(Gameplay.ScaleYTween), 
                 typeof(Gameplay.ScaleZTween), 
            };
        }
        /// <summary>
        /// Static fields initialize in textual order, so this must stay above EaseNamespaceTypes,
        /// whose initializer reads it; moved below, FindTypesInNamespace would receive null.
        /// </summary>
        public static readonly Str EaseNamespace = Str.create("ni.tween.ease");
        public static List<Type> EaseTypes = CreateEaseTypes() ;
        public static readonly List<Type> EaseNamespaceTypes = FindTypesInNamespace (EaseNamespace);
        
    }
}namespace App.Trees
{
    /// <summary>
    /// Carries the mode name; SetGameplayMode fires it after a successful switch.
    /// </summary>
    public class GameplayModeChangedEvent:AbstractEvent {
	 public Str Mode;

	 public GameplayModeChangedEvent (Str p) :base() {
	    Mode = p;
	 }
	}
}namespace Application
{
    using App.Trees;
    using Behaviours;
    using Callbacks;
    using EditorEvents;
    using Gameplay;

	 /// <summary>
	 /// Process-wide singleton hub. Every field initializer runs once, on first access to Game2,
	 /// before the static constructor body.
	 /// </summary>
	 public static class Game2 {
		 static bool loggingEnabled = true;
		 static bool running = true;
		 static readonly ni.utils.calc.CalcVarBase levelTime;

		 public static Logger GetCoreLogger ( Str category = null) { return null; }
		 public static Logger GetDebugLogger ( Str category = null) { return null; }
		 public static Logger GetWindowLogger ( Str category = null) { return null; }
		 public static Logger GetErrorLogger ( Str category = null) { return null; }
		 public static Logger GetInfoLog ( Str category = null) { return GetDebugLogger(category); }
		 public static Logger GetErrorLog ( Str category = null) { return GetErrorLogger(category); }
	
		 /// <summary>
		 /// Read once during type initialization; see ReadBuildVersion for its fallback values.
		 /// </summary>
		 public static readonly string BuildVersion = ReadBuildVersion();
		 
		 public static bool DevMode = false;
		 static readonly HashSet<BaseObject> parkedObjects = new HashSet<BaseObject>();
	
		 /// <summary>
		 /// Maps a key to an ordered list of strings. Duplicates are kept, and callers only ever
		 /// receive copies.
		 /// </summary>
		 static readonly Dictionary<string, List<string>> listEntries = new Dictionary<string, List<string>>();
		 
		 public static bool IsTestMode = false;
		 public static string CompanyName = "COMPANY_NAME";
		 public static string ProductName = "PRODUCT_NAME";
		 static string dataPath;

		 /// <summary>
		 /// Declared before Tweener because CreateTweener registers a listener on Events. Moving
		 /// this below Tweener would make that call run against a null Events.
		 /// </summary>
		 public static readonly EventRouter Events = new EventRouter();
		 public static readonly Game.TweenSystem Tweener = CreateTweener();
		 /// <summary>
		 /// Both loops and both async processors send uncaught job exceptions to HandleException,
		 /// which reports them to Errors. The two JobProcessors differ only in their first flag.
		 /// </summary>
		 public static readonly JobProcessor UpdateLoop = new JobProcessor( false, new ExceptionHandler(HandleException) );
		 public static readonly JobProcessor LateUpdateLoop = new JobProcessor( true, new ExceptionHandler(HandleException) );
		 public static readonly AsyncProcessor Scheduler = new AsyncProcessor( new ExceptionHandler(HandleException) );
		 public static readonly AsyncProcessor BackgroundScheduler = new AsyncProcessor( new ExceptionHandler(HandleException) );
		 public static readonly DataStore GameRegistry = new DataStore();
		 public static readonly Game.ResourceManager Profile = new Game.ResourceManager();
		 public static readonly LevelManager Levels = new LevelManager();
		 /// <summary>
		 /// LocaleSource returns this same instance, so the two names never diverge.
		 /// </summary>
		 public static readonly Game.ISpotEvents Platform = CreateLocaleSource();
		 public static Game.ISpotEvents LocaleSource { get { return Platform; } }
		 public static readonly LogicManager MainLogic = new LogicManager();
		 public static readonly LogicManager GameplayLogic = new LogicManager();
		 public static readonly ni.ui.WindowManager Windows = new ni.ui.WindowManager();
		 public static readonly PersistentStorage Persistence = new PersistentStorage();
		 public static readonly ni.core.ErrorManager Errors = new ni.core.ErrorManager();
		 public static readonly ni.algo.cache.CustomizedPool Pool = new ni.algo.cache.CustomizedPool();
		 public static readonly Game.ScreenManager AudioController = new Game.ScreenManager();
		 public static readonly ni.ui.cursor.CursorManager Cursors = new ni.ui.cursor.CursorManager();
		 public static readonly ni.ui.shortcuts.ShortcutManager Shortcuts = new ni.ui.shortcuts.ShortcutManager();
		 public static readonly GameObjectDescriptorManager Descriptors = new GameObjectDescriptorManager();
		 static ni.core.BaseBootManager bootManager;
		 static Camera gameCamera;
		 static bool paused;

		 /// <summary>
		 /// modeNames, modeEnabled and modeVisible are parallel lists indexed by the same mode id,
		 /// each with an initial capacity of 8. RegisterGameplayMode fills all three at once.
		 /// </summary>
		 static readonly IndexedList<Str> modeNames = new IndexedList<Str>(8);
		 static readonly IndexedList<bool> modeEnabled = new IndexedList<bool>(8);
		 static readonly IndexedList<bool> modeVisible = new IndexedList<bool>(8);

		 /// <summary>
		 /// Loaded from "Config/fontStyles" during type initialization, with a fresh registry
		 /// passed as the default value.
		 /// </summary>
		 public static readonly FontStyleRegistry FontStyles = LoadFontStyles();
		 static BaseObject parkingPlace;
		 static Job logWritingJob = null;

		 /// <summary>
		 /// Runs after every static field initializer above, which is why MainLogic already exists
		 /// when levelTime is created.
		 /// </summary>
		 static Game2 () {
			try {
				Configuration.GetCheatMode();
				Configuration.GetCheatMode();
			} catch (Exception) {
			}
			// A missing resource is turned into FileNotFoundException so it takes the same logging
			// branch as a missing file. Any other exception escapes the static constructor, and
			// .NET then reports a TypeInitializationException on use of Game2.
			try {
				TextAsset asset = UnityEngine.Resources.Load<TextAsset>("Common/Config/loggerConfig");
				if (asset == null) throw new System.IO.FileNotFoundException();
				JsonSerializer json = new JsonSerializer();
				json.unSerialize(asset.text);
				SuppressionConfig config = new SuppressionConfig();
				config.unSerialize(json);
				NILogger.setConfig(config);
			} catch (System.IO.DirectoryNotFoundException) {
				// The null-conditional call skips logging whenever the getter returns no logger.
				GetDebugLogger(LogCategories.Core)?.Log("red", "Directory for configs not found: " + Game.ResourcePaths.LoggerConfigPath());
			} catch (System.IO.FileNotFoundException) {
				GetDebugLogger(LogCategories.Core)?.Log("red", "Logger config file not found: " + Game.ResourcePaths.LoggerConfigPath());
			}
			ni.animation.RendererHolder.clearCache();
			// levelTime is readonly and can only be assigned here. Tick, GetLevelTime and
			// ResetLevelTime all depend on it.
			levelTime = MainLogic.addVariableFloat(Str.create("levelTime"), Str.create("time"), 0f, "");
			MainLogic.addVariableInt(SystemStrings.str_IsTutorialActive, Str.create("tutorial"), 0, "");
		 }

		 /// <summary>
		 /// Looks up an HsbaEffect on the game camera and destroys it only if present. GameCamera()
		 /// sets the camera up on first use.
		 /// </summary>
		 public static void DestroyCameraComponent () {
			HsbaEffect effect = GameCamera().GetComponent<HsbaEffect>();
			if (effect != null) {
				BaseObject.destroy(effect, 0f);
			}
		 }
		 public static bool IsRunning () { return running; }

		 static string ReadBuildVersion () {
			var g = JsonSerializer.createFromTextFile( Str.create("Config/build.version"), false );
			// Two different fallbacks: "<no info>" when the file is valid but lacks the key, and
			// "no info" when the file is missing or fails validation.
			if ( g!=null && g.validate() ) { return g.getString("build.version","<no info>");
			} else { return "no info"; } 
		}

		 /// <summary>
		 /// Builds the path on first call from the ApplicationData folder, with backslashes turned
		 /// into forward slashes, plus a saves suffix chosen by edition. The result is cached. The
		 /// string overload replaces it, and passing null makes the next call derive it again.
		 /// </summary>
		 public static string DataPath () {
				if (dataPath == null) {
					dataPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData).Replace("\\", "/");
					dataPath = dataPath + (Configuration.GetCollectorsEdition() ? Configuration.GetSavesPathCEWindows() : Configuration.GetSavesPathSEWindows());
				}
				return dataPath;
		 }
		 public static void DataPath (string p) { dataPath = p; }

        /// <summary>
        /// Creates the tween system and registers an EntityChangedEvent listener that tears the
        /// entity down. The handler returns early at the first missing piece: not a GameEntity, no
        /// TransformComponent, or no target.
        /// </summary>
        static EntityTweenSystem CreateTweener ()
        {
            var tweener = new EntityTweenSystem(2048,4096);

            Events.registerListener<EntityChangedEvent> ((p) =>
            {
                var entity = p.Entity as GameEntity;
                if (entity == null) return;
                var transformComponent = entity.FindComponent<TransformComponent>( TransformComponent.TransformComponentTypeId );
                if (transformComponent == null) return;
                var target = transformComponent.Target;
                if (target==null) return;
                var callbacks = entity.FindComponent<FeatureCallbackRegistry>( FeatureCallbackRegistry.TypeId );
                if (callbacks != null) {
                    // Queued work on the entity is cancelled before the descriptor unbinds it.
                    ni.game.logic.workqueue.UnitWorkQueue.tryCancelWorkOnItem(entity);
                    callbacks.descriptor.unbind(entity);
                }
                var nameComponent = entity.FindComponent<NameComponent>( NameComponent.TypeId  );
                if (nameComponent != null) {
                    // The entity is removed from the name registry under its name key so lookups
                    // stop finding it.
                    NameComponent.UnregisterEntity(nameComponent.NameKey(), entity);
                }
                // The isAlive check keeps an already destroyed target from being destroyed again.
                if ( target.isAlive() ) transformComponent.Target.destroy(); 
            });

			return tweener;
        }

		 /// <summary>
		 /// Caches Camera.main and sets a solid background color on first use. Unity's overloaded
		 /// == treats a destroyed camera as null, so a destroyed cached camera is fetched and set
		 /// up again.
		 /// </summary>
		 public static Camera GameCamera () {
				if (gameCamera == null) {
					gameCamera = Camera.main;
					gameCamera.backgroundColor = StringUtils.fromHex("314D79");
					gameCamera.clearFlags = CameraClearFlags.SolidColor;
				}
				return gameCamera;
		 }

		 public static bool IsPaused () { return paused; }
		 /// <summary>
		 /// PauseChangedEvent is raised only when the value actually changes, so setting true twice
		 /// fires once.
		 /// </summary>
		 public static void IsPaused (bool value) {
				var tmp = paused;
				paused = value; if (value != tmp) { App.Events.PauseChangedEvent.Raise(); }
		 }

		 /// <summary>
		 /// Creates the list for a key on first use, then appends.
		 /// </summary>
		 public static void AddListEntry ( string p, string p1) {
		  List<string> h; listEntries.TryGetValue(p, out h);
		  if ((h == null) ) {
			h = new List<string>(); listEntries.Add(p, h);
		  }
		  h.Add(p1);
		 }
		 /// <summary>
		 /// Returns a copy so callers cannot change the stored list. An unknown key gets an empty
		 /// list registered and returned.
		 /// </summary>
		 public static List<string> GetListEntries (string p) {
		  List<string> h; listEntries.TryGetValue(p, out h);
		  if ((h == null) ) {
			h = new List<string>(); listEntries.Add(p, h);
		  }
		  return new List<string>(h);
		 }

		 static Game.ISpotEvents CreateLocaleSource () {
			return new App.Events.LocaleManager();
		 }

		 public static void SetBootManager ( ni.core.BaseBootManager p ) { bootManager = p; }
		 public static ni.core.BaseBootManager GetBootManager () { return bootManager; }

		 static FontStyleRegistry LoadFontStyles () {
			return JsonSerializer.unSerializeAsText<FontStyleRegistry>("Config/fontStyles", new FontStyleRegistry());
		 }

		 /// <summary>
		 /// Registers mode id p with name p1, enabled flag p2 and visible flag p3. Registering an
		 /// existing id overwrites all three.
		 /// </summary>
		 public static void RegisterGameplayMode (int p, Str p1, bool p2, bool p3) { modeNames.Set(p,p1); modeEnabled.Set(p,p2); modeVisible.Set(p,p3); }
		 public static Str GetGameplayName (int p) { return modeNames.Get(p); }
		 public static bool IsModeVisible (int p) { return modeVisible.GetOrDefault(p); }

		 public static int GetGameplayModeCount() { return modeNames.Count(); }

		 public static bool IsCurrentModeEnabled() {
			 return modeEnabled.GetOrDefault(GetCurrentModeIndex());
		 }

		 /// <summary>
		 /// The current mode is stored as a GameplayLogic variable, which SetGameplayMode writes.
		 /// </summary>
		 public static int GetCurrentModeIndex() {
			 return TypeConvert.asInt(GameplayLogic.getVariableValue( SystemStrings.str_gameplayModeIndex));
		 }

		 public static Str GetCurrentModeName() {
			 return GetGameplayName(GetCurrentModeIndex());
		 }

		 /// <summary>
		 /// For a known name, the coefficients are saved under the mode being left before the index
		 /// changes, since GetCurrentModeName reads that index. Example: leaving "easy" stores
		 /// "easyGameplayCoefficients". Then the index is switched, the name persisted, the event
		 /// fired and storage saved. An unknown name only logs and changes nothing.
		 /// </summary>
		 public static void SetGameplayMode (Str p, bool saveCoefficients = true) {
			 var id = modeNames.IndexOf(p);
			 if (id >= 0) {
				if (saveCoefficients) {
					Persistence.SetValue(GetCurrentModeName().String + "GameplayCoefficients", GameplayCoefficientsManager.serialize(null));
				}
				GameplayLogic.setVariableValue( SystemStrings.str_gameplayModeIndex, id );
				Persistence.SetValue("gameplayMode", p.String);
				Events.fireEvent(new GameplayModeChangedEvent(p));
				Persistence.Save(true);
				return;
			 }
			 GetWindowLogger(LogCategories.Debug)?.Log("red", "GameplayMode \"" + p + "\" is invalid");
		 }

		 public static bool IsCurrentModeVisible() { return IsModeVisible(GetCurrentModeIndex()); }
		 
		 static void HandleException ( Exception p ) {
			Errors.registerException ( p, "" );
		}
		 
		 /// <summary>
		 /// Reparents p under the parking place at zero offset and records it. Without a parking
		 /// place it only logs, and IsParked stays false for p.
		 /// </summary>
		 public static void ParkObject ( BaseObject p ) {
			if (parkingPlace != null) {
				parkingPlace.addChild ( p, Vector3.zero, false);
				parkedObjects.Add ( p );
				return;
			}
			GetWindowLogger(LogCategories.Core)?.Log("ParkingPlace is null, object " + p.name + " is not parked" );
		}
		 
		 public static bool IsParked ( BaseObject p ) {
			return parkedObjects.Contains ( p );
		}
		 
		 public static void SetParkingPlace ( BaseObject p ) {
			parkingPlace = p;
		}
		 public static BaseObject GetParkingPlace () { return parkingPlace; }
		 
		 /// <summary>
		 /// Seconds times 1e9, rounded to a long: 1.5 s becomes 1500000000.
		 /// </summary>
		 public static long GetTimeNanos () { 
			 return System.Convert.ToInt64(GameTime.SecondsSinceEpoch()*1e9);
		 }
		 
		 public static float GetLevelTime () { return TypeConvert.asFloat ( levelTime.getValue() ); }
		 public static void ResetLevelTime () { levelTime.setValue(0); }
		 
		 /// <summary>
		 /// Time advances first so every later step sees this frame's delta. levelTime then grows
		 /// by delta*1000, for example 16 for a delta of 0.016. After that come windows, update
		 /// jobs, late jobs, the tweener (which uses the raw delta) and the display check.
		 /// </summary>
		 public static void Tick () {
			GameTime.AdvanceTime(UnityEngine.Time.realtimeSinceStartup);
			levelTime.inc ( GameTime.GetDeltaTime ( true )*1000f);
		 		
			Windows.Tick();
			UpdateLoop.Process();
			LateUpdateLoop.Process();
		 	Tweener.update(GameTime.RawDeltaTime());
			AudioController.CheckDisplayChange();
		 }

		/// <summary>
		/// Passing false skips the animator registries; the other three registries always load.
		/// </summary>
		public static void LoadRegistries(bool p = true) {
			if (p) {
				ni.animation.AnimatorRegistry.loadRegistry();
				ni.animation.AnimatorRegistry.loadObjectsData();
			}

			DotManager.LoadAll();
			TransformComponent.LoadTransformData();
			ObjectSelector.loadRegistry();
		}

       /// <summary>
       /// Sets both the Unity logger flag and loggingEnabled. Enabling adds a NILoggerAppWindow to
       /// the boot manager's GameObject and schedules its async file write, so SetBootManager must
       /// have been called first. The null check allows only one write job at a time.
       /// </summary>
       public static void SetLoggingEnabled (bool p) {
			UnityEngine.Debug.unityLogger.logEnabled=p;
			loggingEnabled=p;
			if (p) {
				if (logWritingJob == null) {
					var window = GetBootManager().gameObject.AddComponent<NILoggerAppWindow>();
					logWritingJob = Scheduler.ScheduleJob(1000L, () => window.asyncWriteLogsToFile(), "logs writing", true, 0);
				}
			} else {
				// Disabling passes the job to Scheduler.Enqueue, drops the reference and destroys
				// the window component if one exists.
				if (logWritingJob != null) {
					Scheduler.Enqueue(logWritingJob);
					logWritingJob = null;
				}
				var window = GetBootManager().gameObject.GetComponent<NILoggerAppWindow>();
				if (window != null) {
					BaseObject.destroy(window, 0f);
				}
			}
       }

       /// <summary>
       /// Reports Unity's logger flag, not the loggingEnabled field.
       /// </summary>
       public static bool IsLoggingEnabled () { return UnityEngine.Debug.unityLogger.logEnabled; }
    }
}namespace Application
{
	/// <summary>
	/// Lowers vertex-color alpha near where the mouse ray hits. InitializeColors must run before
	/// FadeVerticesUnderMouse, because it fills the vertices and colors arrays.
	/// </summary>
	public class VertexFader:MonoBehaviour {
	
		Vector3[] vertices; Color[] colors;
		void InitializeColors () {
			// MeshFilter.mesh gives this renderer its own mesh instance, so the colors written
			// here do not touch a shared mesh asset.
			vertices = GetComponent<MeshFilter> ().mesh.vertices;
			colors = new Color[vertices.Length];
			for (int ff=0; ff<vertices.Length; ff++) { colors[ff]=Color.black;}
			GetComponent<MeshFilter> ().mesh.colors = colors;
		}
		
		 public void FadeVerticesUnderMouse () {
			// Fade radius in world units.
			float t = 1;
			RaycastHit hit;
			if (Physics.Raycast(Game2.GameCamera().ScreenPointToRay(ni.ui.WindowManager.getMousePoint()), out hit, Mathf.Infinity)) {
				for (int ht=0; ht<vertices.Length; ht++){
					// Vertices are local, so TransformPoint moves them to world space to compare
					// with the hit point. Squared distances avoid a square root. The raycast can
					// hit any collider, not only this object.
					float jf = Vector3.SqrMagnitude(transform.TransformPoint(vertices[ht])-hit.point);
					if ( jf<t*t ) {
						// Alpha becomes min(current, d²/t²), so it only ever drops. Example: a
						// vertex 0.5 from the hit gets 0.25, and a later hit 0.8 away (0.64)
						// leaves it at 0.25.
						float tt = Mathf.Min(colors[ht].a, jf/t/t);
						colors[ht].a=tt;
					}
				}
				GetComponent<MeshFilter> ().mesh.colors = colors;
			}
		}
	}
}
namespace Application
{
	 /// <summary>
	 /// Shared category keys passed to the logger getters.
	 /// </summary>
	 public static class LogCategories {
		 public static readonly Str Core = Str.create("core");
		 public static readonly Str Debug = Str.create("debug");
		 public static readonly Str Window = Str.create("window");
		 public static readonly Str Error = Str.create("error");
		 public static readonly Str Player = Str.create("player");
		 public static readonly Str Event = Str.create("event");
		 public static readonly Str Manuscript = Str.create("manuscript");
		 public static readonly Str Tutorial = Str.create("tutorial");
		 public static readonly Str LogicManager  = Str.create("logicManager");
		 public static readonly Str Audio = Str.create("audio");
		 public static readonly Str Database = Str.create("db");
	}
}namespace Application
{
	 /// <summary>
	 /// Binds a category and a severity; every overload and alias ends in NILogger.log. A null
	 /// category keeps Str.Empty.
	 /// </summary>
	 public class Logger {
		 readonly LogSeverity severity;
		 readonly Str category = Str.Empty;

		 public Logger( Str p, LogSeverity p1 ) {
			if ( p != null ) category = p;
			severity = p1;
		 }

		 [StackTraceIgnore]
		 public void Log ( string color, string message, Exception exception, params object[] args ) {
			NILogger.log ( color, category, null, severity, exception, args );
		 }
		 [StackTraceIgnore]
		 public void Log ( string color, string message, params object[] args ) {
			NILogger.log ( color, category, null, severity, message, new object[] { message, args } );
		 }
		 [StackTraceIgnore]
		 public void Log ( string message, params object[] args ) {
			NILogger.log ( null, category, null, severity, message, new object[] { message, args } );
		 }
		 [StackTraceIgnore]
		 public void A ( string color, string message, params object[] args ) { Log ( color, message, args ); }
		 [StackTraceIgnore]
		 public void append ( string color, string message ) { Log ( color, message ); }
		 [StackTraceIgnore]
		 public void p ( string message ) { Log ( message ); }
		 [StackTraceIgnore]
		 public void p ( string color, string message ) { Log ( color, message ); }
		 [StackTraceIgnore]
		 public void log ( string message ) { Log ( message ); }
		 [StackTraceIgnore]
		 public void log ( string color, string message ) { Log ( color, message ); }
		 [StackTraceIgnore]
		 public void print ( string color, string message ) { Log ( color, message ); }
		 [StackTraceIgnore]
		 public void self_it ( string color, string message ) { Log ( color, message ); }
		 [StackTraceIgnore]
		 public void logError ( string color, string message, params object[] args ) { Log ( color, message, args ); }
		 /// <summary>
		 /// Appends the call-site stack trace from Environment.StackTrace to the message.
		 /// </summary>
		 [StackTraceIgnore]
		 public void error_and_stacktrace ( string color, string message ) { Log ( color, message + "\n" + Environment.StackTrace ); }
	}

	 /// <summary>
	 /// Four loggers sharing one category, one per severity. enabled is only stored and read back.
	 /// </summary>
	 public class LoggerSet {
		 bool enabled;
		 readonly Logger messageLogger;
		 readonly Logger warningLogger;
		 readonly Logger errorLogger;
		 readonly Logger exceptionLogger;

		 public LoggerSet( Str p) {
			messageLogger = new Logger ( p, LogSeverity.Message );
			warningLogger = new Logger ( p, LogSeverity.Warning);
			errorLogger = new Logger ( p, LogSeverity.Error );
			exceptionLogger = new Logger ( p, LogSeverity.Exception );
		 }

		 public Logger MessageLogger { get { return messageLogger; } }
		 public Logger WarningLogger { get { return warningLogger; } }
		 public Logger ErrorLogger { get { return errorLogger; } }
		 public Logger ExceptionLogger { get { return exceptionLogger; } }
		 
		 public void SetEnabled ( bool p ) { enabled=p; }
		 public bool IsEnabled () { return enabled; }
		 
		 [LogUnityOnly] public static void LogToUnity ( object p) { UnityEngine.Debug.Log (p);}
	}
}namespace App.Trees
{
	 /// <summary>
	 /// One channel name, stored under the JSON key "channel".
	 /// </summary>
	 public class SuppressedChannel:ISerializable {
		 public string Channel;
		 
		 public SuppressedChannel(string p) {
			Channel = p;
		 }
		 public void serialize (JsonSerializer p) {
			p.add("channel",Channel);
		 }
		 public void unSerialize(JsonSerializer p) {
			Channel = p.getString("channel","");
		 }
	 }
}namespace App.Trees
{
	 /// <summary>
	 /// Reads and writes the channel list as the JSON array "suppress". The static constructor
	 /// feeds it to NILogger.
	 /// </summary>
	 public class SuppressionConfig:ISerializable {
		public void serialize(JsonSerializer p) {
			JsonSerializer.Array o = p.addArray ("suppress", null );
				foreach (SuppressedChannel jc in Suppressions) { jc.serialize( o.addItem() ); }
		}
		public void unSerialize(JsonSerializer p) {
			JsonSerializer.Array o = p.getArray ( "suppress" );
				// Appends entries without clearing the list, so unserializing twice into one
				// instance duplicates every channel.
				for ( int i=0; i<o.size(); i++) { JsonSerializer jc = o.getItem(i);  Suppressions.Add ( new SuppressedChannel( jc.getString("channel","") ) ); }
		}
		
		 public readonly List<SuppressedChannel> Suppressions = new List<SuppressedChannel>();
	}
}
