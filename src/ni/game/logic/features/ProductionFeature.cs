/*
 * Runs two timed behaviours on a building entity: item production spawns an item that flies to a
 * spawn dot after a period, and auto production repeatedly commits resource expressions and
 * announces the gain. Timers live in the entity's work-state blackboard under two per-instance
 * ids. After an item appears, the itemProduction flag set to yes stops new item timers, and a
 * ProducedItemRemovedEvent for the building tries binding production again. An optional owner
 * entity is created or removed at bind, item creation and item removal, following
 * isOwnerDuringProduction.
 */
using System.Collections.Generic;
using App.Trees;
using Application;
using Behaviours;
using EditorEvents;
using Gameplay;
using ni.events;
using ni.game.based;
using ni.game.gameresources.events;
using ni.game.logic.workqueue;
using ni.game.units;
using ni.serialization;
using ni.utils;
using ni.utils.str;
using ni.utils.math;
using ni.utils.calc;
using UnityEngine;

namespace ni.game.logic.features
{
    public class ProductionFeature : FeatureBase
    {
        public int itemProductionPeriod
        {
            get { return myItemProductionPeriod; }
            set { myItemProductionPeriod = value; }
        }

        public int autoProductionPeriod
        {
            get { return myAutoProductionPeriod; }
            set { myAutoProductionPeriod = value; }
        }

        /// <summary>
        /// The field initialisers take two consecutive values from the shared counter, so each
        /// instance has two distinct keys for its timers on the blackboard.
        /// </summary>
        public readonly int myItemProductionId = _idGenerator++;
        public readonly int myAutoProductionId = _idGenerator++;

        private bool isItemProductionEnabled;
        /// <summary>
        /// Period in milliseconds; TimerTween divides it by 1000, so 60000 gives a 60 second base
        /// time before myTimerCoeff is applied.
        /// </summary>
        private int myItemProductionPeriod;
        private Str myItemProductionItemName;

        private bool isAutoProductionEnabled;
        private int myAutoProductionPeriod;
        private Str myAutoProductionVariablesStr;
        
        private bool isOwnerDuringProduction;
        private Str myOwnerName;

        /// <summary>
        /// Expressions parsed from autoProductionVariablesString and committed on each auto cycle;
        /// myAutoProductionVariables holds the variables parsed with them.
        /// </summary>
        private IndexedList<CalcVarOperation> myAutoProductionExpressions = new IndexedList<CalcVarOperation>(8);
        public List<CalcVarBase> myAutoProductionVariables = new List<CalcVarBase>();

        public override void loadFromJson(JsonSerializer json)
        {
            base.loadFromJson(json);

            isItemProductionEnabled = json.getBool("itemProductionEnabled", false);
            myItemProductionPeriod = json.getInt("itemProductionPeriod", 0);
            myItemProductionItemName = json.getStr("itemProductionItemName");

            isAutoProductionEnabled = json.getBool("autoProductionEnabled", false);
            myAutoProductionPeriod = json.getInt("autoProductionPeriod", 0);
            myAutoProductionVariablesStr = json.getStr("autoProductionVariablesString");
            
            // The expressions are built once here, while fireResourceAddedEvent splits the same
            // string again on every cycle.
            SerializerHelper.createExpressionsAndVariablesFromString(myAutoProductionVariablesStr.String, myAutoProductionExpressions, myAutoProductionVariables);

            isOwnerDuringProduction = json.getBool("ownerDuringProduction", false);
            myOwnerName = json.getStr("ownerName");
        }

        public override void bind(GameEntity entity)
        {
            base.bind(entity);
            
            // Both components are fetched once and captured by the cleanup callback below.
            var callbackRegistry = entity.get<FeatureCallbackRegistry>(FeatureCallbackRegistry.TypeId);
            var blackboardComponent = entity.get<WorkStateComponent>(WorkStateComponent.TypeId);

            if (isAutoProductionEnabled)
            {
                bindAutoProduction(entity);
            }

            // Stays null when item production is off, so the cleanup unlistens only when a
            // listener was registered.
            IListenerHolder listenerHolder = null;
            
            if (isItemProductionEnabled)
            {
                // The owner is resolved before the item timer starts; both read the same
                // itemProduction flag.
                resolveOwnerOnBind(entity);
                bindItemProduction(entity);
                
                listenerHolder = Game2.Events.registerListener((ProducedItemRemovedEvent evt) =>
                {
                    // The event is global, so only removals for this building rebind production
                    // here.
                    if (evt.myBuilding == entity)
                    {
                        Game2.GetCoreLogger(LogCategories.Database)?.Log("blue", "ProducedItemRemovedEvent for  entity: " + EntityUtils.getEntityNameForLog(entity));
                        resolveOwnerItemRemoved(entity);
                        bindItemProduction(entity);
                    }
                });
            }

            // Cleanup: writes the unbinded value under the unbind key, cancels both timers (only
            // the item timer has a progress bar), removes any owner and drops the listener.
            callbackRegistry.Register(this, () =>
            {
                blackboardComponent.Vars.setValueForKey(myUnbindKey, SystemStrings.str_unbinded);
                
                cancelTimerTween(blackboardComponent, myItemProductionId, myStrWorkProgressBar);
                cancelTimerTween(blackboardComponent, myAutoProductionId, null);

                removeOwner(entity);
                
                if (listenerHolder != null)
                {
                    listenerHolder.unlisten();
                }
            });
        }

        /// <summary>
        /// Runs when the item timer completes: creates the item, updates the owner, then removes
        /// the finished item timer from the blackboard.
        /// </summary>
        public void produceResource(GameEntity entity)
        {
            var blackboardComponent = entity.get<WorkStateComponent>(WorkStateComponent.TypeId);
            
            createItem(entity);
            resolveOwnerItemCreation(entity);

            removeTimer(blackboardComponent, myItemProductionId, myStrWorkProgressBar);
        }

        private void bindItemProduction(GameEntity entity)
        {
            Game2.GetCoreLogger(LogCategories.Database)?.Log("blue", "bindItemProduction for  entity: " + EntityUtils.getEntityNameForLog(entity));
            
            var blackboardComponent = entity.get<WorkStateComponent>(WorkStateComponent.TypeId);
            // An item is still waiting (flag yes), so no timer starts; this also keeps a rebind
            // from producing a second item.
            if (blackboardComponent.Vars.getValueForKey(SystemStrings.str_itemProduction) as string == SystemStrings.str_yes.String)
            {
                return;
            }
            
            // One-shot timer: progress updates drive the work progress bar, and completion
            // produces the item.
            var timerTween = new TimerTween(myItemProductionPeriod, value =>
            {
                updateProgressBar(blackboardComponent, value, myStrWorkProgressBar);
            }, () =>
            {
                produceResource(entity);
            }, false, myTimerCoeff);
            timerTween.start();
            
            addTimer(blackboardComponent, myItemProductionId, timerTween);
            setupTimerProgressBar(entity, SystemStrings.str_timerProgressBarHover);
        }

        private void resolveOwnerOnBind(GameEntity entity)
        {
            if (!Str.isNullOrEmpty(myOwnerName))
            {
                var blackboardComponent = entity.get<WorkStateComponent>(WorkStateComponent.TypeId);
                // The owner is created exactly when workOnProduce differs from
                // isOwnerDuringProduction: a production-time owner appears while no item waits, an
                // after-production owner while one does. This method never removes an owner.
                var workOnProduce = blackboardComponent.Vars.getValueForKey(SystemStrings.str_itemProduction) as string == SystemStrings.str_yes.String;
                if (!workOnProduce && isOwnerDuringProduction)
                {
                    createOwner(entity);
                }
                else if (workOnProduce && !isOwnerDuringProduction)
                {
                    createOwner(entity);
                }
            }
        }

        /// <summary>
        /// After an item appears, a production-time owner leaves and an after-production owner
        /// arrives; resolveOwnerItemRemoved does the reverse.
        /// </summary>
        private void resolveOwnerItemCreation(GameEntity entity)
        {
            if (!Str.isNullOrEmpty(myOwnerName))
            {
                if (isOwnerDuringProduction)
                {
                    removeOwner(entity);
                }
                else
                {
                    createOwner(entity);
                }
            }
        }

        private void resolveOwnerItemRemoved(GameEntity entity)
        {
            if (!Str.isNullOrEmpty(myOwnerName))
            {
                if (isOwnerDuringProduction)
                {
                    createOwner(entity);
                }
                else
                {
                    removeOwner(entity);
                }
            }
        }


        private void createItem(GameEntity entity)
        {
            var callbackRegistry = entity.get<FeatureCallbackRegistry>(FeatureCallbackRegistry.TypeId);
            
            // finishProcess calls bindEntity on this item after its move.
            var newEntity = Game2.Descriptors.createAndBindEntity(myItemProductionItemName, false);
            
            var transform = entity.get<TransformComponent>(TransformComponent.TransformComponentTypeId);
            var newTransform = newEntity.get<TransformComponent>(TransformComponent.TransformComponentTypeId);
            
            var newDepthComponent = newEntity.get<LayerComponent>(LayerComponent.LayerTypeId);
            var depthComponent = entity.get<LayerComponent>(LayerComponent.LayerTypeId);
            
            var spawnItemDot = DotManager.GetDotByData(entity, SystemStrings.str_spawn_item);
            // A spawn dot with non-zero z offsets the item's layer: building layer 10 with z 3
            // gives 13, and no dot or z 0 keeps 10. The z is cast to int, so 2.7 adds 2.
            if (spawnItemDot != null && spawnItemDot.myPosition.z != 0)
            {
                newDepthComponent.SetLayerNumber(depthComponent.GetLayerNumber() + (int)spawnItemDot.myPosition.z);
            }
            else
            {
                newDepthComponent.SetLayerNumber(depthComponent.GetLayerNumber());
            }

            newEntity.get<NameComponent>(NameComponent.TypeId).SetNameKey(myItemProductionItemName);
            
            // The move starts at the small selector dot, then the big one, and at the building
            // position when neither exists.
            var selector = DotManager.GetDotByData(entity, SystemStrings.str_smallSelector);
            if (selector == null)
            {
                selector = DotManager.GetDotByData(entity, SystemStrings.str_bigSelector);
            }
            
            Vector3 buildingStartPosition = transform.GetPosition();
            Vector3 buidlingFinishPosition = selector == null ? buildingStartPosition : buildingStartPosition + selector.myPosition;
            Vector3 itemFinishPosition = DotManager.GetDotPosition(entity, SystemStrings.str_spawn_item);
            // With no tween the item is finished at once.
            var tween = Tweens.CreateMoveTween(newEntity, buidlingFinishPosition, itemFinishPosition, true, 0.3f, null);
            if (tween != null)
            {
                tween.SetOnCompleted(() =>
                {
                    finishProcess(entity, newEntity);
                });
                
                tween.Restart();
                Application.TweenManager.Add(tween);
                // Also stored on the building's own tween manager under the produce key.
                entity.get<Behaviours.TweenManager>(Behaviours.TweenManager.TweenManagerTypeId).AddTween(SystemStrings.str_produceTween, tween);
            }
            else
            {
                finishProcess(entity, newEntity);
            }
            
            // Registered with the same registry as the bind cleanup; when run, it starts the move
            // again if it is not running.
            callbackRegistry.Register(this, () =>
            {
                if ((tween != null) && (!tween.IsRunning()))
                {
                    tween.Start(false);
                }
            });

            var particleComponent = entity.get<ParticlesCache>(ParticlesCache.ParticlesCacheTypeId);
            // With a particle cache, the item is placed at the start point at once and given a
            // trail effect at z -100, stored in the cache under the key test.
            if (particleComponent != null)
            {
                newTransform.Target().transform.localPosition = buidlingFinishPosition;
                newTransform.SetPosition(buidlingFinishPosition);
                var trailParticlesObject = ParticlesEffects.trailParticleSystem();
                newTransform.Target().addChild(trailParticlesObject);
                trailParticlesObject.transform.localPosition = TransformUtils.SetZ(trailParticlesObject.transform.localPosition, -100f);
                particleComponent.SetParticle(Str.create("test"), trailParticlesObject);
                trailParticlesObject.play();
            }
        }

        /// <summary>
        /// Final step for a produced item: places it at the spawn dot, fixes its upper parts for
        /// its layer and y, links it and the building both ways, binds it and announces it.
        /// </summary>
        private void finishProcess(GameEntity entity, GameEntity newEntity)
        {
            var newTransform = newEntity.get<TransformComponent>(TransformComponent.TransformComponentTypeId);
            var newDepthComponent = newEntity.get<LayerComponent>(LayerComponent.LayerTypeId);
            
            UnitsManager.placeEntityAtDot(newEntity, SystemStrings.str_spawn_item, entity, false, 0, 0, 0);
            newTransform.Target().updateUpPartsPosition(newDepthComponent.GetLayerNumber(), newTransform.PosY);
            EntityUtils.setBlackboardValue(newEntity, SystemStrings.str_creator, entity);
            Game2.Descriptors.bindEntity(newEntity, null, true);
            writeBlackBoardInfo(entity, newEntity);
            var evt = new EntityCreatedEvent(newEntity, entity);
            Game2.Events.fireEvent(evt);
        }

        private void writeBlackBoardInfo(GameEntity entity, GameEntity newEntity)
        {
            var productionFactoryBlackboard = entity.get<WorkStateComponent>(WorkStateComponent.TypeId);
            var createdItemBlackboard = newEntity.get<WorkStateComponent>(WorkStateComponent.TypeId);
            createdItemBlackboard.Vars.setValueForKey(SystemStrings.str_building, entity);
            productionFactoryBlackboard.Vars.setValueForKey(SystemStrings.str_itemCreated, newEntity);
            // This yes value is what makes bindItemProduction skip until production is bound
            // again.
            productionFactoryBlackboard.Vars.setValueForKey(SystemStrings.str_itemProduction, SystemStrings.str_yes.String);
        }

        /// <summary>
        /// At most one owner: an owner key that is present, even holding null, stops creation.
        /// </summary>
        private void createOwner(GameEntity entity)
        {
            var productionFactoryBlackboard = entity.get<WorkStateComponent>(WorkStateComponent.TypeId);
            if (productionFactoryBlackboard.Vars.hasValueForKey(SystemStrings.str_owner))
            {
                return;
            }
            
            // Spawned like the item, but at the character spawn dot and without a move tween.
            var newEntity = Game2.Descriptors.createAndBindEntity(myOwnerName, false);
            
            var newTransform = newEntity.get<TransformComponent>(TransformComponent.TransformComponentTypeId);
            var newDepthComponent = newEntity.get<LayerComponent>(LayerComponent.LayerTypeId);
            
            var depthComponent = entity.get<LayerComponent>(LayerComponent.LayerTypeId);
            
            var spawnCharacterDot = DotManager.GetDotByData(entity, SystemStrings.str_spawn_character);
            if (spawnCharacterDot != null && spawnCharacterDot.myPosition.z != 0)
            {
                newDepthComponent.SetLayerNumber(depthComponent.GetLayerNumber() + (int)spawnCharacterDot.myPosition.z);
            }
            else
            {
                newDepthComponent.SetLayerNumber(depthComponent.GetLayerNumber());
            }

            UnitsManager.placeEntityAtDot(newEntity, SystemStrings.str_spawn_character, entity, false, 0, 0, 0);
            newTransform.Target().updateUpPartsPosition(newDepthComponent.GetLayerNumber(), newTransform.PosY);
            EntityUtils.setBlackboardValue(newEntity, SystemStrings.str_creator, entity);
            Game2.Descriptors.bindEntity(newEntity, null, true);
            productionFactoryBlackboard.Vars.setValueForKey(SystemStrings.str_owner, newEntity);
            var evt = new EntityCreatedEvent(newEntity, entity);
            Game2.Events.fireEvent(evt);
        }
        
        /// <summary>
        /// Only a non-null owner value is destroyed and cleared; a key holding null is left in
        /// place.
        /// </summary>
        private void removeOwner(GameEntity entity)
        {
            var productionFactoryBlackboard = entity.get<WorkStateComponent>(WorkStateComponent.TypeId);
            if (productionFactoryBlackboard.Vars.hasValueForKey(SystemStrings.str_owner))
            {
                if (productionFactoryBlackboard.Vars.getValueForKey(SystemStrings.str_owner) != null)
                {
                    EntityUtils.destroyGameplayEntity(productionFactoryBlackboard.Vars.getValueForKey(SystemStrings.str_owner) as GameEntity, null);
                    productionFactoryBlackboard.Vars.removeValueForKey(SystemStrings.str_owner);
                }
            }
        }

        private void bindAutoProduction(GameEntity entity)
        {
            var blackboardComponent = entity.get<WorkStateComponent>(WorkStateComponent.TypeId);

            // Repeating timer with no progress delegate: each cycle commits every expression and
            // then fires ResourcesAddedEvent.
            var timerTween = new TimerTween(myAutoProductionPeriod, null, () =>
            {
                for (int i = 0; i < myAutoProductionExpressions.size(); i++)
                {
                    myAutoProductionExpressions.get(i).commit();
                }

                fireResourceAddedEvent(entity);
            }, true, myTimerCoeff);
            timerTween.start();
            
            addTimer(blackboardComponent, myAutoProductionId, timerTween);
        }
        
        /// <summary>
        /// Builds the gain list from the raw string. Only parts containing '+' are used: "gold+5"
        /// gives a variable gold from the string 5, and "gold+$bonus" gives a float gold holding
        /// the current value of the global variable bonus. Parts without '+' are left out of the
        /// event.
        /// </summary>
        private void fireResourceAddedEvent(GameEntity entity)
        {
            var changeVariables = new List<CalcVarBase>();

            var strings = myAutoProductionVariablesStr.split(';');
            foreach (var variableAndExpression in strings)
            {
                if (variableAndExpression.String.Contains("+"))
                {
                    var splittedStr = variableAndExpression.split('+');
                    CalcVarBase var;
                    if (splittedStr[1].String.StartsWith("$"))
                    {
                        // The leading $ is stripped before the lookup.
                        CalcVarBase foundVariable = Game2.MainLogic.getVariable(Str.create(splittedStr[1].String.Substring(1)));
                        var = new CalcVarFloat(splittedStr[0], TypeConvert.asFloat(foundVariable.getValue()), 0f, "");
                    }
                    else
                    {
                        var = CalcVarBase.createFromStringValue(splittedStr[0], splittedStr[1].String);
                    }
                    changeVariables.Add(var);
                }
            }

            var callerTransform = entity.get<TransformComponent>(TransformComponent.TransformComponentTypeId);
            // The event carries the building's world position.
            var resourcesAddedEvent = new ResourcesAddedEvent(changeVariables, callerTransform.Target().transform.position);
            Game2.Events.fireEvent(resourcesAddedEvent);
        }

        /// <summary>
        /// Returns the auto period in seconds with the speed coefficient applied, or 0 when no auto
        /// timer is stored.
        /// </summary>
        public float getAutoTimerTweenTimeInSeconds(GameEntity entity)
        {
            var blackboardComponent = entity.get<WorkStateComponent>(WorkStateComponent.TypeId);
            var timerTween = getTimerTweenForFeature(blackboardComponent, myAutoProductionId);
            if (timerTween != null)
            {
                return timerTween.getTime();
            }

            return 0;
        }
        
        public float getItemTimerTweenTimeInSeconds(GameEntity entity)
        {
            var blackboardComponent = entity.get<WorkStateComponent>(WorkStateComponent.TypeId);
            var timerTween = getTimerTweenForFeature(blackboardComponent, myItemProductionId);
            if (timerTween != null)
            {
                return timerTween.getTime();
            }

            return 0;
        }

        public Str getItemProductionItemName()
        {
            return myItemProductionItemName;
        }
        
        public Str getOwnerName()
        {
            return myOwnerName;
        }
    }
}
