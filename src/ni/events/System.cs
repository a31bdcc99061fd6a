/*
 * Routes events by type. EventRouter keeps one EventChannel per event type, created on first
 * registration, and each channel holds callback holders in an ArrayList. Registering returns an
 * EventListener that can unregister by id or re-add the same holder. Firing copies the live
 * holders into a pooled list, dropping dead ones, and then invokes each copy, reporting exceptions
 * instead of letting them escape. Hook is a separate list of parameterless handlers, optionally
 * keyed, that run in insertion order.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using ni.algo.cache;
using ni.utils.debug;
using ni.utils.str;

namespace ni.events {
	public abstract class AbstractEvent {
	}

	public abstract class AbstractEventWithData<T> : AbstractEvent {
		public readonly T Data;

		protected AbstractEventWithData(T data) : base() {
			Data = data;
		}
	}

	public class EventRouter {
		public EventRouter() {
			myChannels = new Dictionary<Type, object>();
		}
		
		/// <summary>
		/// Channels are keyed by the static type T, so a listener for a base event type lives in a
		/// different channel from one for a derived type.
		/// </summary>
		public IListenerHolder registerListener<T>(EventCallback<T> value) where T : AbstractEvent {
			Type type = typeof(T);
			
			if (!myChannels.ContainsKey(type)) {
				myChannels.Add(type, new EventChannel<T>());
			}
			
			return ((EventChannel<T>)myChannels[type]).registerListener(value);
		}

		public void unregisterListener<T>(ulong id) where T : AbstractEvent {
			Type type = typeof(T);
			
			if (myChannels.ContainsKey(type)) {
				((EventChannel<T>) myChannels[type]).unregisterListener(id);
			}
		}

		/// <summary>
		/// Lookup uses the runtime type, so fireEvent&lt;AbstractEvent&gt;(new ActionEvent(...))
		/// finds the EventChannel&lt;ActionEvent&gt;. The as-cast to
		/// EventChannel&lt;AbstractEvent&gt; then yields null, and fireEvent is invoked by
		/// reflection. Listeners registered for a base type never receive derived events.
		/// </summary>
		public void fireEvent<T>(T anEvent) where T : AbstractEvent {
			Type type = anEvent.GetType();
			
			if (myChannels.ContainsKey(type)) {
				object channel = myChannels[type];
				EventChannel<T> typedChannel = channel as EventChannel<T>;
				if (typedChannel != null) {
					typedChannel.fireEvent(anEvent);
				} else {
					channel.GetType().GetMethod("fireEvent").Invoke(channel, new object[] { anEvent });
				}
			}
		}

		internal class EventListener<TL> : IListenerHolder where TL : AbstractEvent {
			public EventListener(ulong id, object callbackHolder, EventChannel<TL> channel) {
				__id = id;
				myCallbackHolder = callbackHolder;
				myChannel = channel;
			}

			public void unlisten() {
				myChannel.unregisterListener(__id);
			}

			/// <summary>
			/// Re-adds the same holder with its original id, so a later unlisten still matches it;
			/// calling listen twice adds the holder twice.
			/// </summary>
			public void listen() {
				myChannel.registerListener(myCallbackHolder);
			}

			private readonly ulong __id;
			private readonly object myCallbackHolder;
			private readonly EventChannel<TL> myChannel;
		}

		private readonly Dictionary<Type, object> myChannels;
	}

	internal class EventChannel<T> where T : AbstractEvent {
		public IListenerHolder registerListener(EventCallback<T> value) {
			// __id is static per closed generic type, so every channel for the same T, in any
			// router, draws from one counter.
			__id++;
			object
				callbackHolder = new StrongEventCallbackHolder<T>(value, __id);

			myListeners.Add(callbackHolder);
			return new EventRouter.EventListener<T>(__id, callbackHolder, this);
		}
		
		public void registerListener(object callbackHolder) {
			myListeners.Add(callbackHolder);
		}

		/// <summary>
		/// Scanning from the end keeps indices valid after RemoveAt. The scan stops at the first id
		/// match, removing dead holders it passes on the way; a duplicate added by listen needs
		/// another call.
		/// </summary>
		public void unregisterListener(ulong id) {
			for (int i = myListeners.Count - 1; i >= 0; i--) {
				IEventCallbackHolder<T> callbackHolder = (IEventCallbackHolder<T>) myListeners[i];

				if (callbackHolder.equals(id)) {
					myListeners.RemoveAt(i);
					return;
				}
				
				// remove listeners whose targets are no longer alive
				if (!callbackHolder.isAlive()) {
					myListeners.RemoveAt(i);
				}
			}
		}

		public void fireEvent(T anEvent) {
			// Working from a copy lets callbacks register or unregister during invoke without
			// disturbing this loop. Because the copy is filled backwards, the most recently
			// registered listener runs first.
			List<IEventCallbackHolder<T>> listenersWithValidRefs = (List<IEventCallbackHolder<T>>) myListPool.allocPooledObject();
			for (int i = myListeners.Count - 1; i >= 0; i--) {
				IEventCallbackHolder<T> callbackHolder = (IEventCallbackHolder<T>) myListeners[i];
				
				if (!callbackHolder.isAlive()) {
					myListeners.RemoveAt(i);
					continue;
				}
				
				listenersWithValidRefs.Add(callbackHolder);
			}

			for (int i = 0; i < listenersWithValidRefs.Count; i++) {
				IEventCallbackHolder<T> callbackHolder = listenersWithValidRefs[i];
				try {
					callbackHolder.invoke(anEvent);
				} catch (Exception e) {
					Application.Game2.Errors.registerException(e, string.Empty);
				}
			}

			// Returns the copy to the shared static pool, which exists once per event type T.
			myListPool.dispose(listenersWithValidRefs);
		}

		private readonly ArrayList myListeners = new ArrayList();

		#region POOLS
		private static readonly ListPoolManager manager = new ListPoolManager();
		private static readonly ObjectsPool myListPool = new ObjectsPool(4, manager, null, manager);

		private class ListPoolManager : ICreator, IDisposer {
			public object create(string allocator) {
				return new List<IEventCallbackHolder<T>>();
			}

			public object create() {
				return new List<IEventCallbackHolder<T>>();
			}

			public string getAllocatorName() {
				return string.Empty;
			}

			public void dispose(object obj) {
				((List<IEventCallbackHolder<T>>) obj).Clear();
			}
		}
		#endregion

		private static ulong __id = 0;
	}

	internal class StrongEventCallbackHolder<T> : IEventCallbackHolder<T> where T : AbstractEvent {
		public StrongEventCallbackHolder(EventCallback<T> target, ulong id) {
			myTarget = target;
			__id = id;
		}
	
		/// <summary>
		/// The delegate is held strongly, so this holder never counts as dead and leaves only
		/// through unregisterListener.
		/// </summary>
		public bool isAlive() {
			return true;
		}
	
		public void invoke(T evt) {
			myTarget(evt);
		}
	
		public bool equals(ulong id) {
			return __id == id;
		}
		
		private readonly EventCallback<T> myTarget;
		private readonly ulong __id;
	}
	
	/// <summary>
	/// Holds the delegate's target through a WeakReference and keeps only the MethodInfo, so an
	/// instance method is required: the Guard checks reject a delegate with no Target.
	/// </summary>
	internal class WeakEventCallbackHolder<T> : IEventCallbackHolder<T> where T : AbstractEvent {
		public WeakEventCallbackHolder(EventCallback<T> target, ulong id) {
			__id = id;
			Guard.NullLocalVariable(target.Method, "target.Method");
			Guard.NullLocalVariable(target.Target, "target.Target: Probably lambda is used for listening. Please, use member method");

			myMethod = target.Method;
			myReference = new WeakReference(target.Target);
		}

		public bool isAlive() {
			return myReference.IsAlive;
		}

		public void invoke(T evt) {
			// The delegate is rebuilt on every invoke from the stored method and the current weak
			// target, so the holder never keeps the target alive between events.
			EventCallback<T>
				del = (EventCallback<T>) Delegate.CreateDelegate(typeof(EventCallback<T>), myReference.Target, myMethod, true);
			del?.Invoke(evt);
		}

		public bool equals(ulong id) {
			return __id == id;
		}
		
		private readonly WeakReference myReference;
		private readonly System.Reflection.MethodInfo myMethod;
		private readonly ulong __id;
	}

	public class Hook {
		/// <summary>
		/// Every handler is appended to the run list; only keyed ones can be found again through
		/// getHandlerAndRemove.
		/// </summary>
		public void addHandler(HookHandler destroyHandler, Str key = null) {
			myDestroyHandlers.Add(destroyHandler);
			if (key != null) {
				myDestroyHandlersMap.a(key, destroyHandler);
			}
		}

		/// <summary>
		/// When the key maps to a handler, that handler leaves both the run list and the map; a
		/// null lookup result changes nothing and is returned.
		/// </summary>
		public HookHandler getHandlerAndRemove(Str key) {
			HookHandler destroyHandler = myDestroyHandlersMap.B(key);
			if (destroyHandler != null) {
				removeHandler(destroyHandler);
				myDestroyHandlersMap.b(key);
			}

			return destroyHandler;
		}

		/// <summary>
		/// List.Remove drops only the first matching occurrence and leaves any map entry for that
		/// handler in place.
		/// </summary>
		public void removeHandler(HookHandler destroyHandler) {
			myDestroyHandlers.Remove(destroyHandler);
		}

		public void processHandlers() {
			// Count is re-read on each pass, so a handler appended during processing also runs in
			// this pass.
			for (int i = 0; i < myDestroyHandlers.Count; i++) {
				myDestroyHandlers[i]();
			}
		}
		
		private List<HookHandler> myDestroyHandlers = new List<HookHandler>();
		private global::App.Trees.KeyValueMap<Str, HookHandler> myDestroyHandlersMap = new global::App.Trees.KeyValueMap<Str, HookHandler>();
	}
}
