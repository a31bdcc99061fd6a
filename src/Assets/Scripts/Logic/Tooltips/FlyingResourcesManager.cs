/*
 * Shows floating "+N" or "-N" count windows where resources are gained or lost during a level.
 * initialize makes a parked holder object, pre-creates a pool of windows for each resource
 * variable and subscribes to level load and unload. On load it listens for resource added and
 * removed events and turns them into delayed fly-and-fade tweens. Windows move between
 * per-resource stacks and a busy set, and unload returns busy windows, drops the gameplay
 * listeners and removes the running tweens.
 */
using System.Collections.Generic;
using App.Events;
using App.Trees;
using Application;
using ni.events;
using ni.game.based;
using ni.game.gameresources;
using ni.game.logic.workqueue;
using ni.ui;
using ni.utils.calc;
using ni.utils.str;
using UnityEngine;

namespace ni.game.logic {
	public class FlyingResourcesManager {
		/// <summary>
		/// Windows pre-created per resource in initialize; getFlyingResourceWindow creates more
		/// when a stack runs dry.
		/// </summary>
		private const int PoolSize = 10;
		private BaseObject myFlyingResourcesHolder;
		/// <summary>
		/// Listeners and tweens that live only for one level, tracked so the unload handler can
		/// cancel them.
		/// </summary>
		private readonly List<IListenerHolder> myGameplayListeners = new();
		private readonly List<ITween> myGameplayTweens = new();
		private readonly KeyValueMap<Str, Stack<FlyingResourceCountWindow>> myFlyingResPool = new();
		/// <summary>
		/// Windows taken from a pool and not yet returned; unload uses it to hand them all back.
		/// </summary>
		private readonly HashSet<FlyingResourceCountWindow> myBusyFlyingResources = new();
		
		public void initialize() {
			myFlyingResourcesHolder = BaseObject.createObject<BaseObject>();
			myFlyingResourcesHolder.name = "FlyingResourcesHolder";
			Game2.ParkObject(myFlyingResourcesHolder);
			List<CalcVarBase> resources = Game2.MainLogic.getVariables(SystemStrings.str_resource);
			for (int i = 0; i < resources.Count; i++){
				var resource = resources[i];
				Stack<FlyingResourceCountWindow> pool = getFlyingResourcePool(resource.getName());
				for (int j = 0; j < PoolSize; j++) {
					FlyingResourceCountWindow window = createFlyingResourceWindow(resource);
					pool.Push(window);
				}
			}
			Game2.Events.registerListener<LevelLoadedEvent>(onLevelLoadedHandler);
			Game2.Events.registerListener<LevelUnLoadedEvent>(onLevelUnLoadedHandler);
		}

		/// <summary>
		/// Registered anew on each level load; the unload handler unlistens and clears them, so
		/// loads do not pile up duplicate listeners.
		/// </summary>
		private void onLevelLoadedHandler(LevelLoadedEvent e) {
			myGameplayListeners.Add(
				Game2.Events.registerListener<ResourcesAddedEvent>(evt => {
					createFlyingResources(evt.RESOURCES, evt.POSITION, "+");
				})
			);
			myGameplayListeners.Add(
				Game2.Events.registerListener<ResourcesRemovedEvent>(evt => {
					createFlyingResources(evt.RESOURCES, evt.POSITION, "-");
				})
			);
		}
		
		private void onLevelUnLoadedHandler(LevelUnLoadedEvent evt) {
			// Copies the set first because freeFlyingResourceWindow removes from
			// myBusyFlyingResources, which would break enumerating it directly.
			List<FlyingResourceCountWindow> arr = new List<FlyingResourceCountWindow>();
			IEnumerator<FlyingResourceCountWindow> enumerator = myBusyFlyingResources.GetEnumerator();
			while (enumerator.MoveNext()) {
				arr.Add(enumerator.Current);
			}
			for (int i = 0; i < arr.Count; i++) {
				FlyingResourceCountWindow window = arr[i];
				freeFlyingResourceWindow(window.getResourceName(), window);
			}
			myBusyFlyingResources.Clear();
			for (int i = 0; i < myGameplayListeners.Count; i++) {
				if (myGameplayListeners[i] != null) {
					myGameplayListeners[i].unlisten();
				}
			}
			myGameplayListeners.Clear();
			for (int i = 0; i < myGameplayTweens.Count; i++) {
				if (myGameplayTweens[i] != null) {
					TweenManager.removeTween(myGameplayTweens[i]);
				}
			}
			myGameplayTweens.Clear();
		}

		private void createFlyingResources(List<CalcVarBase> resources, Vector3 targetPosition, string textPrefix) {
			LevelObject lo = LevelObject.getLevelObject();
			for (int i = 0; i < resources.Count; i++) {
				CalcVarBase resource = resources[i];
				// Resources tagged as level-logic or invisible get no window, but they still count
				// in i and so still take a delay slot.
				if (Game2.MainLogic.isVariableTagged(resource.getName(), SystemStrings.str_levelLogicResource)) continue;
				if (Game2.MainLogic.isVariableTagged(resource.getName(), SystemStrings.str_levelLogicResourceInvisible)) continue;
				FlyingResourceCountWindow tooltip = getFlyingResourceWindow(resource);
				tooltip.setResourceCount(textPrefix + StringUtils.formatAsInt(resource.getValue()));
				// For a layer at z 0 and a window zIndex of 5 the window sits at z -95.
				tooltip.transform.position = new Vector3(targetPosition.x, targetPosition.y, lo.GridgroundLayer.transform.position.z - 90f - tooltip.zIndex);
				// Kept hidden until the delayed task runs; the task for item i waits 300 * i, so
				// the third resource (i = 2) waits 600.
				tooltip.setActive(false);
				Game2.LateUpdateLoop.addTask(300 * i, () => {
					tooltip.setActive(true);
					tooltip.setAlpha(1f);
					// The window flies, then fades its alpha from 1 to 0 over 0.25 before the
					// sequence completes.
					ITween tween = new TweenSequence(new ITween[] { Tweens.CreateFlyTween(tooltip.transform), new FloatTween(0.25f, 1f, 0f, Easing.Linear, (value) => {
						float floatValue = (float) value;
						tooltip.setAlpha(floatValue);
					}, false) }, true);
					// Completion returns the window to its pool; the tween itself stays in
					// myGameplayTweens until the level unloads.
					tween.SetOnCompleted(() => {
						freeFlyingResourceWindow(resource.getName(), tooltip);
					});
					myGameplayTweens.Add(tween);
					TweenManager.addTween(tween);
				}, "FlyingResourceCountJob", false, 0);
			}
		}

		private Stack<FlyingResourceCountWindow> getFlyingResourcePool(Str resName) {
			Stack<FlyingResourceCountWindow> pool = myFlyingResPool.get(resName);
			if (pool == null) {
				pool = new Stack<FlyingResourceCountWindow>();
				myFlyingResPool.add(resName, pool);
			}
			return pool;
		}
		
		/// <summary>
		/// The icon from getIcon2 is preferred, with getIcon used when it is empty; the window
		/// starts inactive under the holder.
		/// </summary>
		private FlyingResourceCountWindow createFlyingResourceWindow(CalcVarBase resource) {
			FlyingResourceCountWindow window = BaseObject.createObject<FlyingResourceCountWindow>();
			window.setResourceName(resource.getName());
			GameResource gameResource = Game2.GetBootManager().getGameDataModel().getResource(resource.getName());
			Str icon = gameResource.getIcon2();
			if (Str.isNullOrEmpty(icon)) {
				icon = gameResource.getIcon();
			}
			window.setResourceIcon(icon);
			window.setResourceCount("0");
			window.setActive(false);
			myFlyingResourcesHolder.addChild(window);
			return window;
		}
		
		/// <summary>
		/// Pops a pooled window, or creates one if the pool is empty, and marks it busy until
		/// freed.
		/// </summary>
		private FlyingResourceCountWindow getFlyingResourceWindow(CalcVarBase resource) {
			Stack<FlyingResourceCountWindow> pool = getFlyingResourcePool(resource.getName());
			FlyingResourceCountWindow window;
			if (pool.Count == 0) {
				window = createFlyingResourceWindow(resource);
			} else {
				window = pool.Pop();
			}
			myBusyFlyingResources.Add(window);
			return window;
		}
		
		/// <summary>
		/// Hides the window before pushing it back so a pooled window is never visible.
		/// </summary>
		private void freeFlyingResourceWindow(Str resourceName, FlyingResourceCountWindow window) {
			Stack<FlyingResourceCountWindow> pool = getFlyingResourcePool(resourceName);
			window.setActive(false);
			pool.Push(window);
			myBusyFlyingResources.Remove(window);
		}
	}
}
