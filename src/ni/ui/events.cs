/*
 * Holds the event payloads fired through the game's event router: mouse click side, key down and
 * up codes, window added, and WindowEvent. A WindowEvent can only be built by its static helpers,
 * which fire it at once on the shared router. It carries a target, a type, a Dispatcher callback
 * that listeners run through dispatch, and a through flag. WindowsLayer.dispatchEvent uses that
 * flag to hand the event only to its topmost window.
 */
using ni.events;
using ni.game.based;
using UnityEngine;

namespace ni.ui
{
	public class MouseClickEvent : AbstractEvent
	{
		public readonly bool isLeftButtonClick;

		public MouseClickEvent(bool isLeftBtnClick)
		{
			isLeftButtonClick = isLeftBtnClick;
		}
	}
	
	public class KeyDownEvent : AbstractEvent
	{
		public readonly KeyCode myKeyCode;

		public KeyDownEvent(KeyCode keyCode)
		{
			myKeyCode = keyCode;
		}
	}
	
	public class KeyUpEvent : AbstractEvent
	{
		public KeyCode myKeyCode;

		public KeyUpEvent(KeyCode keyCode)
		{
			this.myKeyCode = keyCode;
		}
	}
	
	public class WindowAddedEvent : AbstractEvent
	{
		public BaseObject myWindow;

		public WindowAddedEvent(BaseObject window)
		{
			this.myWindow = window;
		}
	}
	
	public class WindowEvent : AbstractEvent
	{
		public delegate void Dispatcher();
		/// <summary>
		/// Captured when the class is first initialized, so Application.Game2.Events must already
		/// exist by then.
		/// </summary>
		private static readonly EventRouter staticEventRouter = Application.Game2.Events;
		private readonly WindowEventType EventType;
		private readonly Dispatcher myDispatcher;
		public readonly object Target;
		public readonly bool myIsThrough;

		private WindowEvent(object target, WindowEventType eventType, Dispatcher dispatcher, bool isThrough = false)
		{
			Target = target;
			EventType = eventType;
			myDispatcher = dispatcher;
			myIsThrough = isThrough;
		}

		/// <summary>
		/// Runs the action supplied by whoever fired the event.
		/// </summary>
		public void dispatch()
		{
			myDispatcher();
		}
		
		public static void listen(EventCallback<WindowEvent> callback)
		{
			staticEventRouter.registerListener(callback);
		}
		
		/// <summary>
		/// Shorthand for a BTN_CLICK event that is not through.
		/// </summary>
		public static void btnClick(BaseObject target, Dispatcher dispatcher)
		{
			staticEventRouter.fireEvent(new WindowEvent(target, WindowEventType.BTN_CLICK, dispatcher));
		}
		
		public static void fireEvent(BaseObject target, WindowEventType eventType, ni.ui.WindowEvent.Dispatcher dispatcher, bool isThrough = false)
		{
			staticEventRouter.fireEvent(new WindowEvent(target, eventType, dispatcher, isThrough));
		}
		
		public override string ToString()
		{
			// Gives e.g. "<target> - BTN_CLICK"; a null Target adds nothing to the string.
			return string.Empty + Target + " - " + EventType;
		}
	}
}
