/*
 * Runs the in-level HUD window: it outlines entities under the pointer with a hover selector,
 * keeps one worker-icons tooltip per actor role above that role's base showing how many workers
 * are there, and adds or removes itself from the window manager as a HUD. Listeners and tweens
 * that belong to one level are collected in two lists, so the level-unloaded handler can release
 * them together. initialize() adds to the listener list, so it must run after onCreated, which
 * creates that list. Hover listeners are attached only when the game is not paused at creation.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using ni.game.based;
using ni.game.logic.workqueue;
using ni.utils.str;
using ni.utils.math;
using ni.utils;
using ni.game.logic;
using Application;
using Game;
using Behaviours;
using App.Trees;
using EditorEvents;

namespace ni.ui
{
    public partial class LevelUIBase : UIWindowBase
    {
        /// <summary>
        /// Holders of listeners registered for the current level only; each is unlistened and the
        /// list cleared when the level unloads.
        /// </summary>
        protected List<events.IListenerHolder> myGameplayListeners;
        /// <summary>
        /// Tweens tied to the current level; the unload handler removes each non-null one from the
        /// TweenManager and clears the list.
        /// </summary>
        private List<ITween> myGameplayTweens;
        private bool myIsBorderEnabled;

		/// <summary>
		/// Per-resource-name stacks of reusable flying resource count windows, created lazily by
		/// getFlyingResourcePool.
		/// </summary>
		private readonly KeyValueMap<Str, Stack<FlyingResourceCountWindow>> myFlyingResPool = new KeyValueMap<Str, Stack<FlyingResourceCountWindow>> ();
        /// <summary>
        /// One tooltip per actor role, created on its first update and kept across levels; unload
        /// resets only its position and visibility.
        /// </summary>
        private readonly KeyValueMap<Str, WorkerIconsTooltip> myActorHeadTooltipsMap = new KeyValueMap<Str, WorkerIconsTooltip>();

        protected override void onCreated()
        {
            base.onCreated();
            myGameplayListeners = new List<events.IListenerHolder>();
            myGameplayTweens = new List<ITween>();
            // Hover listeners are attached here only when the game is not paused at creation.
            if (!Game2.IsPaused())
            {
                initListeners();
            }
            // The unload listener is attached whatever the pause state, so listeners added by
            // initialize() are always released.
            listenEvents<LevelUnLoadedEvent>((evt) =>
            {
                listenLevelUnLoadedEvent();
            });
            ProgressBarControl.growPool(10, SystemStrings.str_unitWorkProgressBarControl);
        }

        /// <summary>
        /// The level is gone: drops what initialize() set up for it (its listeners and tweens) and hides the
        /// worker heads at the bases, which are placed again at the next level's bases.
        /// </summary>
        private void listenLevelUnLoadedEvent()
        {
            for (int i = 0; i < myGameplayListeners.Count; i++)
            {
                if (myGameplayListeners[i] != null)
                {
                    myGameplayListeners[i].unlisten();
                }
            }
            myGameplayListeners.Clear();
            for (int i = 0; i < myGameplayTweens.Count; i++)
            {
                if (myGameplayTweens[i] != null)
                {
                    Application.TweenManager.removeTween(myGameplayTweens[i]);
                }
            }
            myGameplayTweens.Clear();
            // Zeroes the position that updateActorsAtBaseInfo compares with zero before looking up
            // the base again; the tooltip stays hidden until that update.
            foreach (var pair in myActorHeadTooltipsMap)
            {
                pair.Value.transform.localPosition = Vector3.zero;
                pair.Value.setActive(false);
            }
        }

        /// <summary>
        /// Registers the per-level worker count listener and stores its holder in
        /// myGameplayListeners, so the unload handler releases it. Does nothing when
        /// myShowWorkerHeadsAtBase is false.
        /// </summary>
        public virtual void initialize()
        {
            if (myShowWorkerHeadsAtBase)
            {
                myGameplayListeners.Add(Game2.Events.registerListener<WorkersAmountAtBaseChangedEvent>((evt) =>
                {
                    // Only roles in actorHeadsRoles get a tooltip; by default that is just the
                    // worker role.
                    if (actorHeadsRoles.Contains(evt.ROLE))
                    {
                        updateActorsAtBaseInfo(evt.ROLE, evt.AMOUNT);
                    }
                }));
            }
        }

        /// <summary>
        /// Updates a role's tooltip with a new count and places it above the role's first worker
        /// base while its position is still zero. For a self-based base the anchor is the entity
        /// stored under the creator key in the base's blackboard; otherwise it is the base entity.
        /// Either way the anchor is raised by the top of its hotzone box divided by 1.5, so a
        /// hotzone max y of 3 lifts it by 2. If no base or creator is found the position stays
        /// zero, the tooltip is hidden, and the lookup repeats on the next update.
        /// </summary>
        protected void updateActorsAtBaseInfo(Str role, int actorsCount)
        {
            WorkerIconsTooltip tooltip = getOrCreateWorkerIconsTooltip(role);
            Vector3 position = tooltip.transform.position;
            if (position == Vector3.zero)
            {
                List<WorkerBaseFeature> bases = UnitWorkQueue.getWorkerBases(role);
                if (bases != null && bases.Count > 0)
                {
                    if (bases[0].mySelfBased)
                    {
                        EntityHandle cr = (EntityHandle)EntityUtils.getObjectFromBlackboard(bases[0].myWorkerBaseEntity, SystemStrings.str_creator);
                        if (cr != null)
                        {
                            TransformComponent posHolder = cr.get<TransformComponent>(TransformComponent.TransformComponentTypeId);
                            position = posHolder.GetPosition();
                            position.y += posHolder.Target().calculateMaxAABBForPartType(PartTypeEnum.hotzone).max.y / 1.5f;
                        }
                    }
                    else
                    {
                        TransformComponent posHolder = bases[0].myWorkerBaseEntity.get<TransformComponent>(TransformComponent.TransformComponentTypeId);
                        position = posHolder.Target().transform.position;
                        position.y += posHolder.Target().calculateMaxAABBForPartType(PartTypeEnum.hotzone).max.y/1.5f;
                    }
                }
                // The x is nudged by 0.2, and the z comes from the layer depth rather than the
                // anchor, so every tooltip gets the same depth.
                tooltip.transform.localPosition = new Vector3(position.x + 0.2f, position.y, TransformComponent.ComputeLayerDepth(30, 0f) + 750f);
            }
            tooltip.setIconsCount(actorsCount);
            // A tooltip is visible only once it has a position; a count of zero still shows it.
            if (position != Vector3.zero)
            {
                tooltip.setActive(true);
            }
            else
            {
                tooltip.setActive(false);
            }
        }

        /// <summary>
        /// Lazily creates and caches the tooltip for a role, so each role has at most one.
        /// </summary>
        private WorkerIconsTooltip getOrCreateWorkerIconsTooltip(Str role)
        {
            WorkerIconsTooltip tooltip = myActorHeadTooltipsMap.get(role);
            if (tooltip == null)
            {
                tooltip = WorkerIconsTooltip.create();
                tooltip.setDefaultMeshName(getIconNameByActorRole(role));
                myActorHeadTooltipsMap.set(role, tooltip);
            }
            return tooltip;
        }

         protected static readonly Str str_baseheadico1 = Str.create("baseheadico1");
        /// <summary>
        /// Hook for subclasses to pick the head icon per role; the base version returns the same
        /// mesh name for every role.
        /// </summary>
        protected virtual Str getIconNameByActorRole(Str role)
        {
            return str_baseheadico1;
        }

		/// <summary>
		/// Returns the stack for resName, creating and storing an empty one the first time, so
		/// callers never get null.
		/// </summary>
		private Stack<FlyingResourceCountWindow> getFlyingResourcePool(Str resName)
		{
			var pool = myFlyingResPool.get (resName);
			if (pool == null)
			{
				pool = new Stack<FlyingResourceCountWindow> ();
				myFlyingResPool.set (resName, pool);
			}

			return pool;
		}

        private bool myShowUI = true;

        /// <summary>
        /// Entering an entity adds the hover selector. Leaving it, a change of clicked entity,
        /// hiding it, or a check mark on it removes the selector.
        /// </summary>
        private void initListeners()
        {
            listenEvents<EntityHoverEnterEvent>((evt) =>
            {
                processEnterHover(evt.entity);
            });

            listenEvents<EntityHoverLeaveEvent>((evt) =>
            {
                processLeaveHover(evt.entity);
            });

            listenEvents<EntityChangedEvent>((evt) =>
            {
                processLeaveHover(evt.myClickedEntity);
            });

            listenEvents<ni.game.logic.actions.EntityShowHideEvent>((evt) =>
            {
                if(!evt.myIsShow)
                {
                    processLeaveHover(evt.myEntity.E());
                }
            });

            listenEvents<CheckMarkEvent>((evt) =>
            {
                processLeaveHover(evt.targetEntity);
            });
        }

        /// <summary>
        /// Flips the state last set through showUI, which starts as shown.
        /// </summary>
        public void toggleShowUI()
        {
            showUI(!myShowUI);
        }

        /// <summary>
        /// Registers the window as a HUD when shown and unregisters it when hidden, then matches
        /// its active state; myShowUI remembers the choice for toggleShowUI.
        /// </summary>
        public virtual void showUI(bool isShow = true)
        {
            myShowUI = isShow;
            if (isShow)
            {
                Game2.Windows.addWindow(this, WindowType.HUD);
            }
            else
            {
                Game2.Windows.removeWindow(this);
            }
            setActive(isShow);
        }

        protected bool myShowWorkerHeadsAtBase = true;
        private Str[] actorHeadsRoles = new Str[] { SystemStrings.str_worker };

        private void processEnterHover(GameEntity entity)
        {
            // Entities marked in the work queue and those under construction get no hover outline.
            if (UnitWorkQueue.isEntityMarked(entity) || EntityUtils.isUnderConstruction(entity))
            {
                return;
            }

            ObjectSelector.addObjectSelector(SystemStrings.str_ObjectSelectorHover, entity);
        }

        private void processLeaveHover(GameEntity entity)
        {
            removeHoverSelector(entity);

        }

        public void removeHoverSelector(GameEntity entity)
        {
            ObjectSelector.removeObjectSelector(SystemStrings.str_ObjectSelectorHover, entity);
        }
    }
}
