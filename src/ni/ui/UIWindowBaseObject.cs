/*
 * Defines window events and the base class for windows. A window rebuilds its children from
 * serialized data, reads its clickable size from the "window.size.x" and "window.size.y"
 * properties, and registers with the game's window manager under its WindowType when shown. show
 * and hide defer showNow and hideNow through a zero-delay call on the update loop. hideNow runs
 * the before-hide callbacks, deactivates and unregisters the window, then onHide runs the hide
 * callbacks.
 */
using ni.events;
using UnityEngine;
using ni.utils.str;
using ni.game.based;
using ni.serialization;
using ni.utils.math;
using Callbacks;

namespace ni.ui
{
	public class PauseWindowEvent : AbstractEvent
	{
		public bool isOpen;

		public PauseWindowEvent(bool isOpen)
		{
			this.isOpen = isOpen;
		}
	}
	
	public class UIWindowLoadedEvent : AbstractEvent
	{
		public readonly Str windowPath;
		public readonly UIWindowBaseObject windowObject;

		public UIWindowLoadedEvent(Str windowPath, UIWindowBaseObject windowObject)
		{
			this.windowPath = windowPath;
			this.windowObject = windowObject;
		}
	}
	
	public class UIWindowBaseObject : SceneBaseObject
	{
		/// <summary>
		/// Read by showNow, so setWindowType must be called before the window is shown for the type
		/// to take effect.
		/// </summary>
		private             WindowType myWindowType = WindowType.Popup;
		
	
		public void setWindowType(WindowType windowType = WindowType.Popup)
		{
			myWindowType = windowType;
		}
		
		public WindowType getWindowType()
		{
			return myWindowType;
		}

		protected virtual void onShow()
		{}
		
		public override Str getWindowName()
		{
			return myName;
		}

		/// <summary>
		/// Overrides must call the base to keep the hide callbacks firing.
		/// </summary>
		protected virtual void onHide()
		{
			if (myOnHideDelegate != null)
			{
				myOnHideDelegate();
			}
		}

		/// <summary>
		/// Multicast delegates: each add chains one more callback, and all of them run on a single
		/// invoke.
		/// </summary>
		private Callback myOnHideDelegate;
		private Callback myOnBeforeHideDelegate;
		private BoxCollider myBoxCollider;

		public void addOnBeforeHideDelegate(Callback onBeforeHideDelegate)
		{
			myOnBeforeHideDelegate += onBeforeHideDelegate;
		}
		
		public void addOnHideDelegate(Callback onHideDelegate)
		{
			myOnHideDelegate += onHideDelegate;
		}

		public void removeOnHideDelegate(Callback onHideDelegate)
		{
			myOnHideDelegate -= onHideDelegate;
		}
		
		public virtual void show()
		{
			// The zero-delay call moves showing out of the current call stack and into the update
			// loop.
			Application.Game2.UpdateLoop.addDeluxeDelayCall(0, () => { showNow(); }, "show window");
		}

		public virtual void showNow()
		{
			setActive(true);
			Application.Game2.Windows.addWindow(this, myWindowType);
			onShow();
		}

		public virtual void hideNow()
		{
			// Before-hide callbacks run while the window is still active and registered.
			if (myOnBeforeHideDelegate != null)
			{
				myOnBeforeHideDelegate();
			}
			
			setActive(false);
			Application.Game2.Windows.removeWindow(this);
			onHide();
		}
		
		public virtual void hide()
		{	
			Application.Game2.UpdateLoop.addDeluxeDelayCall(0, () => { hideNow(); }, "hide window");
		}

		protected override void _unSerializeImpl(ni.serialization.JsonSerializer serializer, bool callOnCreate)
		{
			// DestroyImmediate detaches each child at once, so the loop walks backwards to keep
			// the remaining indices valid.
			for (var i = transform.childCount - 1; i >= 0; i--)
			{
				GameObject.DestroyImmediate(transform.GetChild(i).gameObject);
			}
			// The gridground layer is rebuilt before the base loads content into it.
			prepareStructure();
			base._unSerializeImpl(serializer, false);
			// Overrides the z of -10 that prepareStructure gave the layer.
			GridgroundLayer.transform.localPosition = new Vector3(0, 0, -0.2f);
			
			float x = 0f;
			
			// A missing property leaves the size component at 0.
			if (getPropertyValue(str_window_size_x) != null)
			{
				NIMathUtils.TryParse(getPropertyValue(str_window_size_x).ToString(), out x);
			}

			float y = 0f;
			
			if (getPropertyValue(str_window_size_y) != null)
			{
				NIMathUtils.TryParse(getPropertyValue(str_window_size_y).ToString(), out y);
			}

			setWindowSize(new Vector2(x, y));
		
			if (callOnCreate)
			{
				onCreated();
			}
		}
		
		private Vector2 myWindowSize = Vector2.zero;
		
		// для окна надо указывать размер кликабельной области
		public void setWindowSize(Vector2 size)
		{
			myWindowSize = size;
			// A zero size registers no collider; otherwise e.g. (4, 3) gives a BoxCollider of (4,
			// 3, 0), registered for hover.
			if (myWindowSize != Vector2.zero)
			{
				myBoxCollider = Application.TransformUtils.GetComponent<BoxCollider>(this);
				myBoxCollider.size = new Vector3(getWindowSize().x, getWindowSize().y, 0);
				registerHoverCollider(myBoxCollider);
			}
		}

		protected override void onChangeScreenSize(App.Events.ScreenResolutionAppliedEvent evt)
		{
			base.onChangeScreenSize(evt);
			// The fourth mesh vertex is taken as the blur screen's extent; if the camera's max X
			// exceeds its x, X is scaled by the ratio, e.g. max X 12 over vertex x 10 gives 1.2,
			// otherwise 1, and both transform and TransformDataComponent get the value.
			BaseObject screen = getChildByName("createBlurScreen");
			if (screen != null)
			{
				Vector3 size = screen.GetComponent<MeshFilter>().mesh.vertices[2];
				float offsetX = ni.camera.CameraUtils.getMaxX();
				float needScaleX = offsetX > size.x ? offsetX/size.x : 1;
				screen.transform.localScale = new Vector3(needScaleX, 1, 1);
				screen.TransformDataComponent.setObjectScaleX(needScaleX);
			}
		}
		
		private void prepareStructure()
		{
			// Shared with prepareForEditor so editor and runtime windows get the same layer.
			GridgroundLayer = 		createObject<DisplayObject>();
			GridgroundLayer.name =	"gridground";
			addChild(GridgroundLayer, Vector3.zero, false);
			GridgroundLayer.transform.localPosition = new Vector3(0, 0, -10);
		}
	
		public override void prepareForEditor(int xSize, int ySize)
		{
			prepareStructure();
		}
		
		/// <summary>
		/// Property keys read during deserialization.
		/// </summary>
		private static readonly Str str_window_size_x = Str.create("window.size.x");
		private static readonly Str str_window_size_y = Str.create("window.size.y");
		
		public Vector2 getWindowSize()
		{
			return myWindowSize;
		}
	}
}
