/*
 * Keeps the game's 3D UI windows in eight stacked layers and turns each frame's mouse and keyboard
 * state into hover, click, wheel and key events for those windows. The constructor creates the
 * layers and key tables, _sys_setup builds the root containers, and initialize hooks screen
 * changes that resize the visible container. Tick must run once per frame: it raycasts from the
 * mouse, keeps the hovered-collider map and topmost hit that hasCollision and getCollision read,
 * and fires key transitions. Windows are opened through registered factories or by type, and can
 * be animated in over a blurred snapshot of the scene.
 */
using System;
using System.Collections.Generic;
using App.Events;
using App.Trees;
using Application;
using Callbacks;
using ni.events;
using ni.game.based;
using ni.serialization;
using ni.ui.alignment;
using ni.utils;
using ni.utils.material;
using ni.utils.mesh;
using ni.utils.str;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;
using Object = UnityEngine.Object;

namespace ni.ui {
	public class WindowManager {
		private static readonly EventRouter staticEventRouter = Game2.Events;

		/// <summary>
		/// Indexed by (int)WindowType, so the order must match both the enum and the layer order in
		/// the constructor. Later layers get smaller z, and Tick treats the hit with the smallest z
		/// as topmost, so a Popup at 300 wins over a Form at 400.
		/// </summary>
		private static readonly float[] LayerZBase = new float[]{
			900f, // Main
			500f, // HUD
			400f, // Form
			300f, // Popup
			200f, // Tooltip
			100f, // System
			50f,  // SystemTop
			10f   // SystemTopNoModal
		};

		private readonly List<WindowsLayer> myLayers = new List<WindowsLayer>();
		private int myRaycastHitsCount;
		/// <summary>
		/// Fixed buffer for Physics.RaycastNonAlloc, so at most 10 hits are looked at per frame and
		/// any further colliders along the ray are dropped.
		/// </summary>
		private readonly RaycastHit[] myRaycastHits = new RaycastHit[10];
		/// <summary>
		/// Rebuilt by every Tick from the registered, non-ignored colliders the mouse ray hit this
		/// frame.
		/// </summary>
		private readonly Dictionary<Collider, RaycastHit> myHoveredColliders = new Dictionary<Collider, RaycastHit>();
		private readonly HashSet<Collider> myIgnoredColliders = new HashSet<Collider>();
		/// <summary>
		/// Maps a collider to the BaseObject that owns it; Tick skips hits on colliders that are
		/// not in this map.
		/// </summary>
		private readonly KeyValueMap<Collider, BaseObject> myColliders = new KeyValueMap<Collider, BaseObject>();
		private readonly Dictionary<Str, IBaseObjectFabric> myWindowFactories = new Dictionary<Str, IBaseObjectFabric>();

		/// <summary>
		/// Chain from the topmost hovered object up through its parents, used as the dispatch path
		/// for wheel events.
		/// </summary>
		private IndexedList<BaseObject> myHoveredStack = new IndexedList<BaseObject>(8);

		private RaycastHit myTopRaycastHit;

		private BaseObject myTopBaseObject;
		/// <summary>
		/// Last window that was sent onWindowOnTopEvent, so afterRemoveWindow notifies only when
		/// the top window changes.
		/// </summary>
		private BaseObject myOnTopWindow;

		private static readonly RaycastHit EMPTY_HIT = new RaycastHit();

		private NIContainer myMainAppWindow;
		private NIContainer myMainMinimalAppWindow;
		private NIContainer myMainVisibleAppWindow;

		private float myScrollWheelInput;
		private const string str_MouseScrollWheel = "Mouse ScrollWheel";

		/// <summary>
		/// Both tables are static but filled by the constructor. myPressedKeys is indexed by the
		/// numeric KeyCode value, not by position in myAllKeyCodes.
		/// </summary>
		private static readonly IndexedList<bool> myPressedKeys = new IndexedList<bool>(101);
		private static readonly IndexedList<KeyCode> myAllKeyCodes = new IndexedList<KeyCode>(101);
		private bool myKeyBlock;

		private bool myLBPressed;
		private bool myMouseLockedByUI;

		private bool myRBPressed;
		private bool myLBClicked;
		private bool myRBClicked;
		private bool suppressColliders;

		private static long counter;

		/// <summary>
		/// Layers are added in WindowType order, so myLayers[(int)windowType] finds the right
		/// layer. The trailing numbers are those indices, which stopUpdatingWindows,
		/// startUpdatingWindows and resetUpdatingWindowsAfterSystemRemoved use directly.
		/// </summary>
		public WindowManager() {
			myLayers.Add(new WindowsLayer(this, getLayerZBase(WindowType.Main), false, true)); // 0
			myLayers.Add(new WindowsLayer(this, getLayerZBase(WindowType.HUD), false, false)); // 1
			myLayers.Add(new WindowsLayer(this, getLayerZBase(WindowType.Form), false, false)); // 2
			myLayers.Add(new WindowsLayer(this, getLayerZBase(WindowType.Popup), true, false)); // 3
			myLayers.Add(new WindowsLayer(this, getLayerZBase(WindowType.Tooltip), false, false)); // 4
			myLayers.Add(new WindowsLayer(this, getLayerZBase(WindowType.System), true, true)); // 5
			myLayers.Add(new WindowsLayer(this, getLayerZBase(WindowType.SystemTop), true, false)); // 6
			myLayers.Add(new WindowsLayer(this, getLayerZBase(WindowType.SystemTopNoModal), false, false)); // 7

			WindowEvent.listen(dispatchEvent);

			staticEventRouter.registerListener<FullScreenChangedEvent>(_ => { setFullscreen(Screen.fullScreen); });

			// Every KeyCode starts as released, so the first Tick sees a key that is already held
			// as a fresh press and fires KeyDownEvent.
			foreach (KeyCode enumValue in Enum.GetValues(typeof(KeyCode))) {
				myAllKeyCodes.push(enumValue);
				myPressedKeys.set((int) enumValue, false);
			}
		}

		/// <summary>
		/// These handlers use myMainVisibleAppWindow, so _sys_setup has to have run before any of
		/// these events fire.
		/// </summary>
		public void initialize() {
			Game2.Events.registerListener<ScreenResolutionAppliedEvent>(_ => { setupMainVisibleAppWindow(); });
			Game2.Events.registerListener<DisplaySizeChangedEvent>(_ => { setupMainVisibleAppWindow(); });
			Game2.Events.registerListener<FullScreenChangedEvent>(_ => { setupMainVisibleAppWindow(); });
		}

		public NIContainer MainAppWindow {
			get { return myMainAppWindow; }
		}

		public NIContainer MainMinimalAppWindow {
			get { return myMainMinimalAppWindow; }
		}

		public NIContainer MainVisibleAppWindow {
			get { return myMainVisibleAppWindow; }
		}

		/// <summary>
		/// The root container must exist before the minimal and visible containers, because both
		/// are added to it as children and anchored to its centre.
		/// </summary>
		public void _sys_setup() {
			myMainAppWindow = BaseObject.createObject<NIContainer>(null, true);
			myMainAppWindow.name = "mainAppWindow";

			myMainAppWindow.setWindowWidth(19.2f);
			myMainAppWindow.setWindowHeight(10.8f);
			myMainAppWindow.drawGizmos(Color.magenta);

			Game2.ParkObject(myMainAppWindow);

			Bounds bounds = myMainAppWindow.calculateMaxAABB();
			float width = bounds.max.x - bounds.min.x;
			float height = bounds.max.y - bounds.min.y;
			// Shifts the root left and down by half its measured size. For a 19.2 by 10.8 box the
			// position becomes (-9.6, -5.4, 0), so its middle sits on the world origin.
			myMainAppWindow.transform.localPosition = new Vector3(-width / 2, -height / 2, +0);

			createMainMinimalAppWindow();
			createMainVisibleAppWindow();
		}

		private void createMainMinimalAppWindow() {
			myMainMinimalAppWindow = BaseObject.createObject<NIContainer>(null, true);
			myMainMinimalAppWindow.name = "mainMinimalAppWindow";

			// 19.2 * 3 / 4 = 14.4 units wide at full 10.8 height, centred inside the root.
			myMainMinimalAppWindow.setWindowWidth(19.2f * 3 / 4f);
			myMainMinimalAppWindow.setWindowHeight(10.8f);
			myMainMinimalAppWindow.drawGizmos(Color.magenta);

			myMainAppWindow.addChild(myMainMinimalAppWindow);
			Anchor.PlaceCenterCenter(myMainMinimalAppWindow.getAlignmentHolder(), myMainAppWindow.getAlignmentHolder(), 0, 0,
				Anchor.CENTER);
		}

		private void createMainVisibleAppWindow() {
			myMainVisibleAppWindow = BaseObject.createObject<NIContainer>(null, true);
			myMainVisibleAppWindow.name = "mainVisibleAppWindow";

			// Starts at the screen size in pixels. setupMainVisibleAppWindow later replaces this
			// with world units when resolution, display size or fullscreen changes.
			myMainVisibleAppWindow.setWindowWidth(Screen.width);
			myMainVisibleAppWindow.setWindowHeight(Screen.height);
			myMainVisibleAppWindow.drawGizmos(Color.magenta);

			myMainAppWindow.addChild(myMainVisibleAppWindow);
			Anchor.PlaceCenterCenter(myMainVisibleAppWindow.getAlignmentHolder(), myMainAppWindow.getAlignmentHolder(), 0, 0,
				Anchor.CENTER);
		}

		/// <summary>
		/// Takes the world point of the viewport's top-right corner (1,1) and doubles it, which
		/// gives the full visible width and height for a camera centred on the origin. For example,
		/// a corner at (9.6, 5.4) gives 19.2 by 10.8.
		/// </summary>
		private void setupMainVisibleAppWindow() {
			Vector2 point = Vector2.one;
			Vector2 screenRightTopPoint = (Vector2) Game2.GameCamera().ViewportToWorldPoint(point);
			myMainVisibleAppWindow.setWindowWidth(screenRightTopPoint.x * 2);
			myMainVisibleAppWindow.setWindowHeight(screenRightTopPoint.y * 2);

			Anchor.PlaceCenterCenter(myMainVisibleAppWindow.getAlignmentHolder(), myMainAppWindow.getAlignmentHolder(), 0, 0,
				Anchor.CENTER);
		}

		/// <summary>
		/// The fog screen is an empty BaseObject placed in the given layer, SystemTop by default.
		/// createBlurScreen uses it as a temporary cover while the blur fades in.
		/// </summary>
		public BaseObject createFogScreen(WindowType windowType = WindowType.SystemTop) {
			BaseObject fogScreen = BaseObject.createObject<BaseObject>(null, true);
			fogScreen.name = "fogScreen";

			addWindow(fogScreen, windowType);

			return fogScreen;
		}

		public BaseObject getRegisteredCollider(Collider collider) {
			return myColliders.get(collider);
		}

		public void registerCollider(Collider collider, BaseObject baseObject) {
			myColliders.put(collider, baseObject);
		}

		public void unRegisterCollider(Collider collider) {
			myColliders.remove(collider);
		}

		/// <summary>
		/// Restores window updating first, then scans from the highest layer down. It stops at the
		/// first layer that has a top window and fires onWindowOnTopEvent only if that window
		/// differs from the one notified last time. If every layer is empty, myOnTopWindow stays
		/// unchanged.
		/// </summary>
		public void afterRemoveWindow() {
			resetUpdatingWindowsAfterSystemRemoved();

			for (int i = myLayers.Count - 1; i >= 0; i--) {
				WindowsLayer windowsLayer = myLayers[i];
				BaseObject windowOnTop = windowsLayer.getWindowOnTop();
				if (windowOnTop != null) {
					if (windowOnTop != myOnTopWindow) {
						myOnTopWindow = windowOnTop;
						myOnTopWindow.onWindowOnTopEvent();
					}
					return;
				}
			}
		}

		/// <summary>
		/// Same top-down scan as afterRemoveWindow but without notifying, so a System window beats
		/// any Popup or Form.
		/// </summary>
		public BaseObject getWindowOnTop() {
			for (int i = myLayers.Count - 1; i >= 0; i--) {
				WindowsLayer windowsLayer = myLayers[i];
				BaseObject windowOnTop = windowsLayer.getWindowOnTop();
				if (windowOnTop != null) {
					return windowOnTop;
				}
			}

			return null;
		}

		public float getLayerZBase(WindowType windowType) {
			return LayerZBase[(int) windowType];
		}

		/// <summary>
		/// Dictionary.Add throws if the same path is registered twice.
		/// </summary>
		public void registerWindowFabric(Str windowPath, IBaseObjectFabric windowFabric) {
			myWindowFactories.Add(windowPath, windowFabric);
		}

		/// <summary>
		/// Only UIWindowBaseObject instances are told their window type; other objects are still
		/// placed in the layer. WindowAddedEvent is fired after the layer insert.
		/// </summary>
		public void addWindow(BaseObject window, WindowType windowType = WindowType.Form) {
			UIWindowBaseObject uiwindowBaseObject = window as UIWindowBaseObject;
			if (uiwindowBaseObject != null) {
				uiwindowBaseObject.setWindowType(windowType);
			}

			myLayers[(int) windowType].addWindow(window);
			staticEventRouter.fireEvent(new WindowAddedEvent(window));
		}

		/// <summary>
		/// Asks every layer to remove the window, since the caller does not say which layer holds
		/// it.
		/// </summary>
		public void removeWindow(BaseObject window) {
			for (int i = myLayers.Count - 1; i >= 0; i--) {
				WindowsLayer windowsLayer = myLayers[i];
				windowsLayer.removeWindow(window);
			}
		}

		private JsonSerializer getFirstChildren(JsonSerializer serializer) {
			JsonSerializer.Array array = serializer.getArray("children");
			return array != null && array.size() > 0 ? array.getItem(0) : null;
		}

		/// <summary>
		/// Builds the window without adding it to any layer. A registered factory's instance is
		/// cast directly, so it must be a UIWindowBaseObject; otherwise the given type is created.
		/// </summary>
		public UIWindowBaseObject addWindowAsComponent(Str windowFile, Type type) {
			IBaseObjectFabric baseObjectFabric;
			myWindowFactories.TryGetValue(windowFile, out baseObjectFabric);
			return baseObjectFabric != null
				? (UIWindowBaseObject) baseObjectFabric.createInstance()
				: BaseObject.createObject<UIWindowBaseObject>(type, false);
		}

		/// <summary>
		/// Reads the "gridground" object of the file, takes the first entry of its "children" array
		/// and builds the class named in its "class" field before unserializing into it. The file
		/// is expected to have at least one child.
		/// </summary>
		public TWindowControl loadWindowControl<TWindowControl>(string path) where TWindowControl : BaseObject {
			JsonSerializer jsonSerializer = JsonSerializer.createFromTextFile(Str.create(path), true).getObject("gridground");
			JsonSerializer firstChildren = getFirstChildren(jsonSerializer);
			TWindowControl windowControl =
				BaseObject.createObject<TWindowControl>(Type.GetType(firstChildren.getString("class", "")), false);
			windowControl.unSerialize(firstChildren);

			return windowControl;
		}

		public TWindow createAsControl<TWindow>(string name) where TWindow : UIWindowBaseObject {
			// Slashes become underscores, e.g. "ui/shop" becomes "ui_shop".
			string str = name.Replace('/', '_');

			TWindow window = BaseObject.createObject<TWindow>(null, false);
			window.name = str;

			return window;
		}

		/// <summary>
		/// Names the window after the type's full name; openWindow later renames it after the file
		/// path.
		/// </summary>
		public TWindow createWindow<TWindow>(WindowType windowType = WindowType.Form) where TWindow : UIWindowBaseObject {
			TWindow window = this.createAsControl<TWindow>(typeof(TWindow).FullName);
			addWindow(window, windowType);

			return window;
		}

		public void setFullscreen(bool isFullscreen) {
			Game2.AudioController.SetFullscreen(isFullscreen, false);
		}

		/// <summary>
		/// Count - 3 is 5 with eight layers, so this stops layers 0 to 5 (Main through System) and
		/// leaves SystemTop and SystemTopNoModal running.
		/// </summary>
		private void stopUpdatingWindows() {
			for (int i = myLayers.Count - 3; i >= 0; --i) {
				myLayers[i].stopUpdatingWindows();
			}
		}

		/// <summary>
		/// Count - 4 is 4, so only layers 0 to 4 (Main through Tooltip) are restarted.
		/// </summary>
		private void startUpdatingWindows() {
			for (int i = myLayers.Count - 4; i >= 0; --i) {
				myLayers[i].startUpdatingWindows();
			}
		}

		/// <summary>
		/// Layer 5 is the System layer. When its reset returns true, only the fullscreen state is
		/// re-applied; otherwise the lower layers are restarted.
		/// </summary>
		private void resetUpdatingWindowsAfterSystemRemoved() {
			if (myLayers[5].resetUpdatingWindowsAfterSystemRemoved()) {
				setFullscreen(Screen.fullScreen);
			} else {
				startUpdatingWindows();
			}
		}

		/// <summary>
		/// Captures the current camera view with a blur effect into a texture and puts it on a
		/// plane with a fade material. It also raises a fog screen that fades in over 0.5 s. When
		/// the fade ends, layers 0 to 5 stop updating, the given window is reactivated and the fog
		/// screen is destroyed.
		/// </summary>
		private BaseObject createBlurScreen(BaseObject window = null) {
			BaseObject fogScreen = createFogScreen();
			fogScreen.name = "fog: blurScreen";

			int width = Screen.width;
			int height = Screen.height;
			Camera main = Game2.GameCamera();

			RapidBlurEffect rapidBlurEffect = TransformUtils.GetOrAddComponent<RapidBlurEffect>(main.gameObject);
			rapidBlurEffect.DownSampleNum = 3;
			rapidBlurEffect.BlurSpreadSize = 0;
			rapidBlurEffect.BlurIterations = 4;
			rapidBlurEffect.enabled = true;

			// The camera renders one frame into this texture with the blur enabled. ReadPixels
			// then copies it from the active render texture, and both camera target and active
			// texture are reset before the render texture is destroyed.
			RenderTexture renderTexture = new RenderTexture(width, height, 24) {name = "createBlurScreen_rt"};
			main.targetTexture = renderTexture;
			Texture2D texture2D = new Texture2D(width, height, TextureFormat.RGB24, false);

			renderTexture.name = "createBlurScreen_screenShot";
			main.Render();
			RenderTexture.active = renderTexture;
			texture2D.ReadPixels(new Rect(0, 0, width, height), 0, 0);
			main.targetTexture = null;
			RenderTexture.active = null;
			BaseObject.destroy(renderTexture);

			// The pixels are encoded to PNG and loaded into a second texture. The plane owns that
			// texture and destroys it in its destroy handler.
			byte[] bytes = texture2D.EncodeToPNG();
			Texture2D texture = new Texture2D(width, height, TextureFormat.RGB24, false) {name = "createBlurScreen"};
			texture.LoadImage(bytes);

			BaseObject.destroy(texture2D);

			BaseObject plane = BaseObject.createObject<BaseObject>(null, true);
			// The plane is sized from the world position of the screen's top-right pixel.
			Vector3 pointFarRightTop = Game2.GameCamera().ScreenToWorldPoint(new Vector3(width, height));
			MeshUtils.createPlaneMesh(plane, pointFarRightTop.x, pointFarRightTop.y);

			MeshRenderer renderer = plane.GetComponent<MeshRenderer>();
			// Any material the plane already has is returned through MaterialUtils before a pooled
			// HSBA material replaces it, so allocations stay paired with frees.
			if (renderer.sharedMaterial != null) {
				MaterialUtils.freeMaterial(renderer.sharedMaterial);
			}

			renderer.sharedMaterial = MaterialUtils.allocMaterialHSBA("FogShaderMaterial");
			renderer.sharedMaterial.mainTexture = texture;

			// Blur is switched off again right after the capture, so normal rendering is not
			// blurred.
			rapidBlurEffect.enabled = false;
			
			renderer.sharedMaterial.SetVector("_HSLAAdjust", new Vector4(0f, 0f, 0f, 0f));
			renderer.sharedMaterial.SetInt("_StencilMask", 0);
			renderer.sharedMaterial.SetFloat("_StencilComp", (float) CompareFunction.Always);
			
			// Tweens the fourth component of _HSLAAdjust from 0 to 1 over 0.5 s. The lambda's
			// argument is the current float value.
			FloatTween floatTween = new FloatTween(0.5f, 0f, 1f, Ease.Linear, material => {
				float num = (float)material;
				renderer.sharedMaterial.SetVector("_HSLAAdjust", new Vector4(0f, 0f, 0f, num));
			}, false);
			floatTween.SetOnCompleted(() => {
				stopUpdatingWindows();
				if (window != null) {
					window.setActive(true);
				}

				fogScreen.destroy();
			});
			TweenManager.Add(floatTween);

			// The plane owns both its material and the captured texture and releases them when it
			// is destroyed.
			plane.addDestroyHandler(() => {
				MaterialUtils.freeMaterial(renderer.sharedMaterial);
				BaseObject.destroy(texture);
			});

			plane.name = "createBlurScreen";
			return plane;
		}

		/// <summary>
		/// The popup is deactivated while the snapshot is taken, so it does not appear in the
		/// blurred background.
		/// </summary>
		public void openWithFog<TWindow>(TWindow popupWindow, Callback completed = null, TweenFabricDelegate tweenCreator = null) where TWindow : UIWindowBaseObject {
			popupWindow.setActive(false);
			BaseObject blurScreen = createBlurScreen(popupWindow);
			// Removes a plane left from an earlier call; createBlurScreen always names its plane
			// "createBlurScreen".
			BaseObject childByName = popupWindow.getChildByName(blurScreen.name);
			if (childByName != null) {
				childByName.destroy();
			}

			// One unit further in z puts the blur just behind the popup, since smaller z is
			// treated as nearer.
			float blurZ = popupWindow.transform.localPosition.z + 1f;
			blurScreen.transform.position = new Vector3(0f, 0f, blurZ);
			blurScreen.TransformDataComponent.setPos(0f, 0f, blurZ);
			popupWindow.setActive(true);

			// The blur plane becomes the popup's child only after the show animation ends, and
			// then the caller's completed callback runs.
			TweenCallback attachBlurScreen = () => {
				popupWindow.addChild(blurScreen);
				if (completed != null) {
					completed();
				}
			};

			// A custom tween creator may return null, and then the blur is attached at once.
			if (tweenCreator != null) {
				ITween tween = tweenCreator(popupWindow);
				if (tween != null) {
					popupWindow.addDestroyHandler(() => { tween.destroy(false); });
					tween.SetOnCompleted(attachBlurScreen);
					TweenManager.Add(tween);
				} else {
					attachBlurScreen();
				}
			} else {
				ITween showTween;
				ITween moveTween = null;
				// The default animation is either a 0.75 fade, or a pop: scale 0.6 to 1.06 over
				// 0.5 s and then to 1 over 0.1 s, while y moves from -0.3 to 0 over 0.5 s.
				if (Tweens.UseSimpleForegroundPath) {
					showTween = Tweens.CreateChildAlphaFadeTween(popupWindow, false, 0.75f);
				} else {
					TransformUtils.SetLocalY(popupWindow.transform, -0.3f);
					popupWindow.TransformDataComponent.posY = -0.3f;

					TweenValueHandler applyScale = value => {
						float scale = (float) value;
						popupWindow.transform.localScale = new Vector3(scale, scale, 1f);
						popupWindow.TransformDataComponent.setScale(scale, scale);
					};
					ITween[] scaleSteps = {
						new FloatTween(0.5f, 0.6f, 1.06f, Ease.Linear, applyScale, false),
						new FloatTween(0.1f, 1.06f, 1f, Easing.EaseOut, applyScale, false)
					};
					showTween = new TweenSequence(scaleSteps, false);

					moveTween = new FloatTween(0.5f, -0.3f, 0f, null, value => {
						float y = (float) value;
						popupWindow.transform.localPosition = new Vector3(0f, y, popupWindow.transform.localPosition.z);
						popupWindow.TransformDataComponent.setPos(0f, y);
					}, false);
				}

				showTween.SetOnCompleted(attachBlurScreen);
				popupWindow.addDestroyHandler(() => {
					if (showTween != null) {
						showTween.Start(false);
						showTween.destroy(false);
					}

					if (moveTween != null) {
						moveTween.Start(false);
						moveTween.destroy(false);
					}
				});
				TweenManager.Add(showTween);
				TweenManager.Add(moveTween);
			}

			// The blur plane is destroyed along with the popup even if it was never attached.
			popupWindow.addDestroyHandler(() => {
				if (blurScreen != null) {
					blurScreen.destroy();
				}
			});
		}

		/// <summary>
		/// With fog, the blur snapshot is taken before the shading tween starts. The callback then
		/// opens the window, places the blur one unit behind it as a child and starts the unshading
		/// tween at 0.5.
		/// </summary>
		public void openWindowWithShadingTween<TWindow>(Str windowFile, WindowType windowType = WindowType.Form, bool withFog = false) where TWindow : UIWindowBaseObject {
			if (withFog) {
				BaseObject blurScreen = createBlurScreen();
				Game2.Levels.createShadingTween(() => {
					UIWindowBaseObject baseObject = (UIWindowBaseObject) openWindow<TWindow>(windowFile, windowType);
					BaseObject childByName = baseObject.getChildByName(blurScreen.name);
					if (childByName != null) {
						childByName.destroy();
					}

					HookHandler destroyHandler = null;
					baseObject.addDestroyHandler(
						destroyHandler ?? (destroyHandler = () => {
							if (blurScreen != null) {
								blurScreen.destroy();
							}
						}));

					blurScreen.transform.position = new Vector3(0f, 0f, baseObject.transform.localPosition.z + 1f);
					blurScreen.TransformDataComponent.setPos(0f, 0f, baseObject.transform.localPosition.z + 1f);

					baseObject.addChild(blurScreen);
					Game2.Levels.createUnshadingTween(0.5f);
				});
			} else {
				Game2.Levels.createShadingTween(() => {
					openWindow<TWindow>(windowFile, windowType);
					Game2.Levels.createUnshadingTween(0.5f);
				});
			}
		}

		public TWindow openWindowWithFog<TWindow>(Str windowFile, WindowType windowType = WindowType.Form, TweenFabricDelegate tweenCreator = null) where TWindow : UIWindowBaseObject {
			return openWindow<TWindow>(windowFile, windowType, tweenCreator, true);
		}

		/// <summary>
		/// A registered factory builds the window, which is added to its layer before loading, and
		/// it loads from file only if the factory asks for it. Without a factory, createWindow adds
		/// a new TWindow and it always loads from file. The window is then renamed from the path,
		/// e.g. "windows/shop" becomes "windows_shop".
		/// </summary>
		public TWindow openWindow<TWindow>(Str windowFile, WindowType windowType = WindowType.Form,
			TweenFabricDelegate tweenCreator = null, bool withFog = false) where TWindow : UIWindowBaseObject {
			IBaseObjectFabric baseObjectFabric;
			myWindowFactories.TryGetValue(windowFile, out baseObjectFabric);
			TWindow window;
			if (baseObjectFabric != null) {
				window = baseObjectFabric.createInstance() as TWindow;
				addWindow(window, windowType);
				if (baseObjectFabric.needLoadFromFile()) {
					window.loadFromFile(windowFile);
				}
			} else {
				window = this.createWindow<TWindow>(windowType);
				window.loadFromFile(windowFile);
			}

			Str str = windowFile.replace("/", "_");
			window.name = str.String;

			// Fog takes precedence, and the tween creator is then passed on to openWithFog.
			// Otherwise any tween is destroyed along with the window.
			if (withFog) {
				openWithFog(window, null, tweenCreator);
			} else if (tweenCreator != null) {
				ITween tween = tweenCreator(window);
				if (tween != null) {
					HookHandler destroyHandler = null;
					window.addDestroyHandler(destroyHandler ?? (destroyHandler = () => { tween.destroy(false); }));
					TweenManager.Add(tween);
				}
			}

			return window;
		}

		/// <summary>
		/// Every layer must allow the object; the first layer that refuses makes the result false.
		/// </summary>
		public bool isWindowAccessibleForEvents(BaseObject obj) {
			for (int i = myLayers.Count - 1; i >= 0; i--) {
				WindowsLayer windowsLayer = myLayers[i];
				if (!windowsLayer.isWindowAccessibleForEvents(obj)) {
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Offers the event to the top layer first and stops at the first layer that returns true.
		/// </summary>
		public void dispatchEvent(WindowEvent _event) {
			for (int i = myLayers.Count - 1; i >= 0; i--) {
				WindowsLayer windowsLayer = myLayers[i];
				if (windowsLayer.dispatchEvent(_event)) {
					break;
				}
			}
		}

		public void removeAllWindows() {
			for (int i = myLayers.Count - 1; i >= 0; i--) {
				WindowsLayer windowsLayer = myLayers[i];
				windowsLayer.removeAllWindows();
			}
		}

		public void removeWindowsByName(string name) {
			for (int i = myLayers.Count - 1; i >= 0; i--) {
				WindowsLayer windowsLayer = myLayers[i];
				windowsLayer.removeWindowsByName(name);
			}
		}

		/// <summary>
		/// Returns false with an empty hit while colliders are suppressed or for a null collider.
		/// Otherwise it reports whether Tick found this collider under the mouse this frame.
		/// </summary>
		public bool hasCollision(Collider collider, out RaycastHit hit) {
			if (suppressColliders) {
				hit = EMPTY_HIT;
				return false;
			}
			
			if (collider == null) {
				hit = EMPTY_HIT;
				return false;
			}

			return myHoveredColliders.TryGetValue(collider, out hit);
		}

		public RaycastHit getTopCollision() {
			return myTopRaycastHit;
		}

		/// <summary>
		/// Returns a default RaycastHit for colliders not hovered this frame. It has no null or
		/// suppression check.
		/// </summary>
		public RaycastHit getCollision(Collider collider) {
			RaycastHit raycastHit;
			myHoveredColliders.TryGetValue(collider, out raycastHit);
			return raycastHit;
		}

		public bool isMouseLockedByUI() {
			return myMouseLockedByUI;
		}

		public bool isLBPressed() {
			return myLBPressed;
		}

		public bool isRBPressed() {
			return myRBPressed;
		}

		public bool isAnyPressed() {
			return isLBPressed() || isRBPressed();
		}

		public bool isLBClicked() {
			return myLBClicked;
		}

		public bool isRBClicked() {
			return myRBClicked;
		}

		public bool isAnyClicked() {
			return isLBClicked() || isRBClicked();
		}

		public static Vector3 getMousePoint() {
			return Input.mousePosition;
		}

		public void addColliderToIgnoreList(Collider collider) {
			myIgnoredColliders.Add(collider);
		}

		public void removeColliderFromIgnoreList(Collider collider) {
			myIgnoredColliders.Remove(collider);
		}

		public bool isColliderInIgnoreList(Collider collider) {
			return myIgnoredColliders.Contains(collider);
		}

		public bool isRaycastHitsEmpty() {
			return myRaycastHitsCount == 0;
		}

		public bool isHoveredCollidersEmpty() {
			return myHoveredColliders.Count == 0;
		}

		public float getScrollWheelInput() {
			return myScrollWheelInput;
		}

		public bool SuppressColliders {
			get => suppressColliders;
			set => suppressColliders = value;
		}

		/// <summary>
		/// When the pointer is over an EventSystem UI object, a held button locks the mouse to the
		/// UI. Clicks and hover state are cleared, released keys get KeyUp, and the method returns
		/// before raycasting or firing any KeyDown.
		/// </summary>
		public void Tick() {
			myScrollWheelInput = Input.GetAxis(str_MouseScrollWheel);
			
			bool mouseButton0 = Input.GetMouseButton(0);
			bool mouseButton1 = Input.GetMouseButton(1);

			if (EventSystem.current != null && EventSystem.current.IsPointerOverGameObject()) {
				if (mouseButton0 || mouseButton1) {
					myMouseLockedByUI = true;
				}

				myLBClicked = false;
				myRBClicked = false;
				myHoveredColliders.Clear();
				myHoveredStack.clear();
				myTopRaycastHit = new RaycastHit();
				myTopBaseObject = null;
				releaseKeys();
				
				return;
			}
			
			// The UI lock lasts until both buttons are up.
			if (myMouseLockedByUI && !mouseButton0 && !mouseButton1) {
				myMouseLockedByUI = false;
			}

			// Releasing a button that was held last frame lifts SuppressColliders, so suppression
			// set during a press ends on release.
			if ((myLBPressed && !mouseButton0) || (myRBPressed && !mouseButton1)) {
				SuppressColliders = false;
			}
			
			myLBPressed = mouseButton0;
			myRBPressed = mouseButton1;

			myLBClicked = Input.GetMouseButtonDown(0);
			myRBClicked = Input.GetMouseButtonDown(1);
			myHoveredColliders.Clear();

			Ray ray = Game2.GameCamera().ScreenPointToRay(getMousePoint());
			myRaycastHitsCount = Physics.RaycastNonAlloc(ray, myRaycastHits);
			if (myRaycastHitsCount > 0) {
				float num = float.PositiveInfinity;
				for (int i = 0; i < myRaycastHitsCount; ++i) {
					RaycastHit hit = myRaycastHits[i];

					if (!myIgnoredColliders.Contains(hit.collider)) {
						// A hit counts only if its collider is registered, and it must pass
						// testAlphaForHit when the object's renderer holder uses alpha with its
						// collider.
						BaseObject baseObject = myColliders.get(hit.collider);
						if (baseObject == null || baseObject.rendererHolder == null ||
						    !baseObject.rendererHolder.useAlphaWithCollider || baseObject.testAlphaForHit(hit)) {
							if (baseObject != null) {
								myHoveredColliders.Add(hit.collider, hit);

								// RaycastNonAlloc does not sort its hits, so the topmost hit is
								// found by keeping the smallest hit.point.z.
								if (num > hit.point.z) {
									myTopRaycastHit = hit;
									myTopBaseObject = baseObject;
									num = hit.point.z;
								}
							}
						}
					}
				}
			}

			myHoveredStack.clear();
			if (myHoveredColliders.Count == 0) {
				myTopRaycastHit = new RaycastHit();
				myTopBaseObject = null;
			} else {
				// Walks from the topmost object up through its parents, so the wheel event reaches
				// the hovered object first and then its ancestors.
				for (BaseObject baseObject = myTopBaseObject; baseObject != null; baseObject = baseObject.Parent) {
					myHoveredStack.push(baseObject);
				}

				if (myScrollWheelInput != 0.0) {
					EventDispatcher.dispatch(myHoveredStack, EventDispatcher.wheelEvent(myScrollWheelInput));
				}
			}

			// Click events are scheduled on the update loop instead of fired here. If both buttons
			// go down in the same frame, only the left click is reported.
			if (myLBClicked) {
				Game2.UpdateLoop.Schedule(0, new VoidCallback(() => {
					staticEventRouter.fireEvent(new MouseClickEvent(true));
				}), "FireMouseClickEvent", false, 0);
			} else if (myRBClicked) {
				Game2.UpdateLoop.Schedule(0, new VoidCallback(() => {
					staticEventRouter.fireEvent(new MouseClickEvent(false));
				}), "FireMouseClickEvent", false, 0);
			}

			// Compares each key with its state from the last Tick and fires an event only on a
			// change, so holding a key gives one KeyDown and one KeyUp.
			for (int i = 0; i < myAllKeyCodes.size(); i++) {
				KeyCode keyCode = myAllKeyCodes.get(i);
				int id = (int) keyCode;

				bool wasKeyDown = myPressedKeys.get(id);
				bool currentKeyDown = Input.GetKey(keyCode);
				
				
				if (wasKeyDown && !currentKeyDown) {
					myPressedKeys.set(id, false);
					staticEventRouter.fireEvent(new KeyUpEvent(keyCode));
				} else if (!wasKeyDown && currentKeyDown) {
					myPressedKeys.set(id, true);
					staticEventRouter.fireEvent(new KeyDownEvent(keyCode));
				}
			}

			counter++;
		}

		/// <summary>
		/// Only releases keys; keys pressed while the pointer is over UI get no KeyDown until the
		/// pointer leaves.
		/// </summary>
		private void releaseKeys() {
			for (int i = 0; i < myAllKeyCodes.size(); i++) {
				KeyCode keyCode = myAllKeyCodes.get(i);
				int id = (int) keyCode;
				if (myPressedKeys.get(id) && !Input.GetKey(keyCode)) {
					myPressedKeys.set(id, false);
					staticEventRouter.fireEvent(new KeyUpEvent(keyCode));
				}
			}
		}

		public void blockKeyPressed(bool block) {
			myKeyBlock = block;
		}

		/// <summary>
		/// While input is blocked and the game is not paused, every key reads as up. Shift keys
		/// that are not tracked as down fall back to a live Input.GetKey check.
		/// </summary>
		public bool isKeyPressed(KeyCode keyCode) {
			if (myKeyBlock && !Game2.IsPaused()) {
				return false;
			}
			
			if (!myPressedKeys.get((int) keyCode)) {
				return keyCode == KeyCode.LeftShift 
					? Input.GetKey(KeyCode.LeftShift) 
					: keyCode == KeyCode.RightShift 
						? Input.GetKey(KeyCode.RightShift) 
						: false;
			}

			return true;
		}

		public bool isAnyShiftPressed() {
			return isKeyPressed(KeyCode.LeftShift) || isKeyPressed(KeyCode.RightShift);
		}

		public bool isAnyAltPressed() {
			return isKeyPressed(KeyCode.LeftAlt) || isKeyPressed(KeyCode.RightAlt);
		}

		public bool isAnyControlPressed() {
			return isKeyPressed(KeyCode.LeftControl) || isKeyPressed(KeyCode.RightControl);
		}

		/// <summary>
		/// Builds an opening tween for a window. Callers accept null to mean no animation.
		/// </summary>
		public delegate ITween TweenFabricDelegate(BaseObject baseObject);
	}
}
