/*
 * Drives an automated player in two modes: a full bot that loads and finishes levels one after
 * another, and an entity scan that pokes at objects in the running level. Tick acts as a toggle.
 * It stops the full bot if it is running, toggles the scan while a numbered level is loaded, and
 * otherwise starts the full bot. The full bot's repeating job calls the current BotState, which
 * cycles load → start → complete/timeout → load and updates levelNumber and attempts. Scanning
 * repeatedly runs ScanContext.ScanEntities, which fires random features and queued clicks. The job
 * handles are static, so all instances share them, while the running flag and state are per
 * instance.
 */
using System;
using System.Collections.Generic;
using App.Trees;
using Application;
using Callbacks;
using EditorEvents;
using Gameplay;
using ni.animation.mesh;
using ni.game.logic.features;
using ni.ui;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Game
{
    public class LevelBot
    {
        /// <summary>
        /// Shared across every LevelBot instance; StopFullBot and Stop remove these from their
        /// loops and null them.
        /// </summary>
        private static Job fullBotJob;
        private static Job scanJob;
        private bool fullBotRunning;
        /// <summary>
        /// Counts level loads for the current level number; reset when the level is passed or given
        /// up.
        /// </summary>
        private int attempts;

        public void Tick()
        {
            if (fullBotRunning)
            {
                StopFullBot();
                return;
            }

            var levelObject = ni.game.based.LevelObject.getLevelObject();
            // A level object with a number above zero means a level is in play. There, Tick
            // toggles the entity scan instead of the full bot.
            if (levelObject != null && levelObject.getLevelNum() > 0)
            {
                if (scanJob != null)
                {
                    Stop();
                    return;
                }

                StartEntityScan();
                return;
            }

            StartFullBot();
        }

        private void StartFullBot()
        {
            // Tutorial scripts and the persisted hint checkbox are switched off before the bot
            // starts.
            ni.ui.OptionsWindow.lastTutorialScriptsState = false;
            Game2.Persistence.A("CURRENT_HINT_CHECKBOX_STATE", false);
            // The repeating job's handle is kept so StopFullBot can remove it from UpdateLoop.
            fullBotJob = Game2.UpdateLoop.A(3000, OnFullBotTick, "FullBotJob", true, 0);
            fullBotRunning = true;
        }

        private void StartEntityScan()
        {
            ScanContext context = new ScanContext();
            context.owner = this;
            // Any earlier scan job is removed first, so only one scan runs at a time.
            if (scanJob != null)
            {
                Game2.LateUpdateLoop.A(scanJob);
                scanJob = null;
            }

            // Phase 0 makes the first pass also try random features.
            context.scanPhase = 0;
            scanJob = Game2.LateUpdateLoop.A(3000, context.ScanEntities, "123", true, 0);
        }

        private void StopFullBot()
        {
            if (fullBotJob != null)
            {
                Debug.LogError("stop full bot");
                Game2.UpdateLoop.A(fullBotJob);
                fullBotJob = null;
                fullBotRunning = false;
            }

            // fullBotRunning is false by now, so Stop goes straight to removing the scan job
            // instead of calling back here.
            Stop();
        }

        public void Stop()
        {
            // While the full bot runs, Stop delegates to StopFullBot, which clears the flag before
            // calling Stop again.
            if (fullBotRunning)
            {
                StopFullBot();
                return;
            }

            if (scanJob != null)
            {
                Game2.LateUpdateLoop.A(scanJob);
                scanJob = null;
            }
        }

        /// <summary>
        /// Filled by ScanEntities with click delegates of visible entities and emptied at the end
        /// of the same pass.
        /// </summary>
        private List<Callback> pendingClicks = new List<Callback>();
        /// <summary>
        /// The state machine begins by loading level 1.
        /// </summary>
        private BotState state = new LevelLoadState();
        private int levelNumber = 1;

        private readonly PerfTimer timer = new PerfTimer("Bot");
        /// <summary>
        /// Shared hit buffer; at most 10 hits per ray are considered.
        /// </summary>
        private static readonly RaycastHit[] raycastHits = new RaycastHit[10];

        private static MeshAnimator PickMeshAnimator(Vector3 position)
        {
            // The world position, with z replaced by 1000, is mapped to screen space and cast back
            // as a camera ray. The first hit, in buffer order, whose collider is registered as a
            // MeshAnimator is returned. RaycastNonAlloc does not sort hits by distance.
            Ray ray = Game2.GameCamera().ScreenPointToRay(Game2.GameCamera().WorldToScreenPoint(new Vector3(position.x, position.y, 1000f)));
            int hitCount = Physics.RaycastNonAlloc(ray, raycastHits);
            for (int i = 0; i < hitCount; i++)
            {
                MeshAnimator meshAnimator = Game2.Windows.getRegisteredCollider(raycastHits[i].collider) as MeshAnimator;
                if (meshAnimator != null)
                {
                    return meshAnimator;
                }
            }

            return null;
        }

        private static void LoadLevel(int level)
        {
            string number;
            // Left-pads the number with zeros to three digits: 7 → "007", 42 → "042"; 1234 stays
            // "1234".
            for (number = level.ToString(); number.Length < 3; number = "0" + number)
            {
            }

            Game2.Levels.loadLevelAsync(ni.utils.str.Str.create("Data/Levels/level" + number), 0, true, false);
        }

        private void OnFullBotTick()
        {
            state.Act(this);
        }

        private static void TryRandomFeature(GameEntity entity)
        {
            // flag becomes true only when the entity has work-state vars, is not accepted for work
            // and does not have click actions disabled.
            bool flag = false;
            WorkStateComponent workState = entity.a<WorkStateComponent>(WorkStateComponent.TypeId);
            if (workState != null && workState.Vars != null)
            {
                flag = workState.Vars.B(ni.game.logic.SystemStrings.str_acceptedForWork) == null && !workState.Vars.a(ni.game.logic.SystemStrings.str_clickActionsDisabled);
            }

            if (!flag || ni.utils.EntityUtils.isUnderConstruction(entity))
            {
                return;
            }

            FeatureCallbackRegistry registry = entity.a<FeatureCallbackRegistry>(FeatureCallbackRegistry.TypeId);
            // The entity must also be bound to its descriptor's role before any feature is tried.
            if (registry == null || !Game2.Descriptors.isEntityBindedToRole(registry.descriptor.getRole(), entity))
            {
                return;
            }

            FeaturesMenuFeature featuresMenuFeature = registry.descriptor.getFeature(ni.game.logic.SystemStrings.str_featuresMenu) as FeaturesMenuFeature;
            if (featuresMenuFeature == null)
            {
                return;
            }

            List<FeatureBase> validFeatures = featuresMenuFeature.getValidFeatures();
            if (validFeatures == null || validFeatures.Count == 0)
            {
                return;
            }

            // Picks one of the menu's valid features at random.
            int num = ni.utils.math.NIMathUtils.randomNormal(0, validFeatures.Count);
            FeatureBase featureBase = validFeatures[num];
            // Demolish goes ahead only when a second draw from 0 to 100 is at most 10, so it is
            // chosen rarely.
            if (featureBase.getName().String == "demolish" && ni.utils.math.NIMathUtils.randomNormal(0, 100) > 10)
            {
                return;
            }

            // For an actor work feature whose return-to-base step changes variables, the feature
            // runs only while some global variable is below a threshold. The threshold is 5 when
            // that step's value is under 5, otherwise 100. Example: value 3 and global 4 → 4 < 5,
            // so it acts. If no variable qualifies, the method returns without reaching the
            // generic call below.
            ActorWorkFeature actorWorkFeature = featureBase as ActorWorkFeature;
            if (actorWorkFeature != null)
            {
                FeatureBase returnedToBaseFeature = actorWorkFeature.getReturnedToBaseFeature();
                if (returnedToBaseFeature != null)
                {
                    ni.game.logic.actions.ActionBase actionByType = returnedToBaseFeature.getActionByType(ni.game.logic.SystemStrings.str_changeVariables);
                    if (actionByType != null)
                    {
                        List<ni.utils.calc.CalcVarBase> myVariables = ((ni.game.logic.actions.ChangeVariablesAction)actionByType).myVariables;
                        for (int j = 0; j < myVariables.Count; j++)
                        {
                            ni.utils.calc.CalcVarBase calcVarBase = myVariables[j];
                            int num2 = 100;
                            if (calcVarBase.getValue() < 5f)
                            {
                                num2 = 5;
                            }

                            if (Game2.MainLogic.getVariable(calcVarBase.getName()).getValue() < num2 && featureBase.canDoActions(null))
                            {
                                featureBase.doActions(entity, null);
                                return;
                            }
                        }

                        return;
                    }
                }
            }

            // Every other feature runs whenever canDoActions allows it.
            if (featureBase.canDoActions(null))
            {
                featureBase.doActions(entity, null);
            }
        }

        public LevelBot()
        {
        }

        private abstract class BotState
        {
            public abstract void Act(LevelBot p);

            public bool TryClickButton(string buttonName)
            {
                // Searches the whole hierarchy by name and queues a click on its button component;
                // returns false when either is absent.
                Transform transform = ni.game.based.BaseObject._findChildByNameDeep(buttonName);
                if (transform != null)
                {
                    ni.game.based.ui.NIButtonMesh component = transform.GetComponent<ni.game.based.ui.NIButtonMesh>();
                    if (component != null)
                    {
                        component.createClickJob();
                        return true;
                    }
                }

                return false;
            }

            public bool TryClickAnyCloseButton()
            {
                // Short-circuiting clicks at most one dialog button per tick, tried in this order.
                // A true result makes the calling state wait for its next tick.
                return TryClickButton("Action_button") || TryClickButton("SkipComicsButton") || TryClickButton("SkipButton") || TryClickButton("OkButton");
            }
        }

        private class LevelLoadState : BotState
        {
            public override void Act(LevelBot p)
            {
                if (TryClickAnyCloseButton())
                {
                    return;
                }

                // After dialogs are cleared, one tick is skipped before the load. A fresh
                // LevelLoadState is created for each level, so the wait repeats every time.
                if (skippedTicks == 0)
                {
                    skippedTicks++;
                    return;
                }

                p.attempts++;
                LoadLevel(p.levelNumber);
                p.state = new StartLevelState();
            }

            private int skippedTicks;
        }

        private class StartLevelState : BotState
        {
            public override void Act(LevelBot p)
            {
                if (TryClickAnyCloseButton())
                {
                    return;
                }

                Transform transform = ni.game.based.BaseObject._findChildByNameDeep("StartButton");
                if (transform != null)
                {
                    ni.game.based.ui.NIButtonMesh component = transform.GetComponent<ni.game.based.ui.NIButtonMesh>();
                    if (component != null)
                    {
                        component.createClickJob();
                        // A one-off job after a 1000 delay sends a mouse click event, starts
                        // scanning and the timer, and grants cheat resources on the fourth
                        // attempt.
                        Game2.UpdateLoop.A(1000, OnClick, "click", false, 0);
                        // The state advances as soon as the start click is queued, without waiting
                        // for OnClick.
                        p.state = new LevelCompleteState();
                    }
                }

                void OnClick()
                {
                    Game2.Events.fireEvent<MouseClickEvent>(new MouseClickEvent(true));
                    p.StartEntityScan();
                    p.timer.Start();
                    if (p.attempts == 4)
                    {
                        DebugTools.GiveCheatResources(false);
                    }
                }
            }
        }

        private class LevelCompleteState : BotState
        {
            public override void Act(LevelBot p)
            {
                if (TryClickAnyCloseButton())
                {
                    return;
                }

                // A NextButton means the level is won: the time is logged, next is clicked, and
                // the bot moves to the following level.
                Transform transform = ni.game.based.BaseObject._findChildByNameDeep("NextButton");
                if (transform != null)
                {
                    ni.game.based.ui.NIButtonMesh component = transform.GetComponent<ni.game.based.ui.NIButtonMesh>();
                    if (component != null)
                    {
                        Debug.Log("Уровень " + p.levelNumber + " пройден за " + p.timer.Stop());
                        component.createClickJob();
                        Game2.UpdateLoop.A(0, delegate { Game2.Events.fireEvent<MouseClickEvent>(new MouseClickEvent(true)); }, "click", false, 0);
                    }

                    // Runs even when the NextButton has no button component, so the level still
                    // counts as passed.
                    p.attempts = 0;
                    p.levelNumber++;
                    p.state = new LevelLoadState();
                    return;
                }

                // While the value from timer.Stop() is at most 180, the bot keeps waiting for this
                // level to finish.
                if (p.timer.Stop() <= 180f)
                {
                    return;
                }

                // Attempts are counted in LevelLoadState, so a level is loaded up to four times.
                // After the fourth timeout it is skipped and the next number is loaded.
                if (p.attempts < 4)
                {
                    Debug.LogWarning("Уровень " + p.levelNumber + " прошло " + p.timer.Stop() + " попытка номер " + p.attempts + " провалена");
                }
                else
                {
                    Debug.LogError("не получается пройти уровень " + p.levelNumber);
                    p.attempts = 0;
                    p.levelNumber++;
                }

                p.state = new LevelLoadState();
            }
        }

        private sealed class ScanContext
        {
            public void ScanEntities()
            {
                // Collects every entity that has a mesh animator, a name and a feature registry.
                ReadOnlyList<EntityHandle> entities = Game2.Tweener.a(Game2.Tweener.A(new[]
                {
                    typeof(MeshAnimatorComponent),
                    typeof(NameComponent),
                    typeof(FeatureCallbackRegistry)
                }).a());

                for (int i = 0; i < entities.A(); i++)
                {
                    GameEntity entity = (GameEntity)entities.b(i).E();
                    // Decor entities are ignored entirely.
                    if (entity.a<NameComponent>(NameComponent.TypeId).IsDecor())
                    {
                        continue;
                    }

                    MeshAnimator animator = null;
                    MeshAnimatorComponent animatorComponent = entity.a<MeshAnimatorComponent>(MeshAnimatorComponent.TypeId);
                    // The animator is kept only when a ray at its own position picks this same
                    // animator, meaning it is the one hit there.
                    if (animatorComponent.MeshAnimator() != null && PickMeshAnimator(animatorComponent.MeshAnimator().transform.position) == animatorComponent.MeshAnimator())
                    {
                        animator = animatorComponent.MeshAnimator();
                    }

                    // Random features are tried only on phase 0 passes.
                    if (scanPhase == 0)
                    {
                        TryRandomFeature(entity);
                    }

                    if (animator != null && animator.myLBClickDelegate != null)
                    {
                        owner.pendingClicks.Add(animator.myLBClickDelegate);
                    }
                }

                // The phase cycles through 0–10, so features are tried on every 11th pass.
                scanPhase++;
                if (scanPhase > 10)
                {
                    scanPhase = 0;
                }

                // Invokes each queued click once in random order, removing each after it runs.
                while (owner.pendingClicks.Count > 0)
                {
                    int index = ni.utils.math.NIMathUtils.randomNormal(0, owner.pendingClicks.Count);
                    owner.pendingClicks[index]();
                    owner.pendingClicks.RemoveAt(index);
                }
            }

            public int scanPhase;
            public LevelBot owner;
        }
    }
}
