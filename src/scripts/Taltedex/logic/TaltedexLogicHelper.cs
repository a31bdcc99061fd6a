/*
 * Static helpers that derive gameplay numbers for Taltedex logic. They cover per-mode persisted
 * counters, whose keys join the gameplay mode name to a fixed suffix, and star ratings from level
 * time. They also find the first variable set by a changeVariables action, read purchased goods
 * from an actor's returned-to-base feature, read worker counts from an entity's blackboard, and
 * parse upgrade levels from role names. The two getFirstChangedVariable overloads chain: the
 * descriptor overload finds a feature and hands its changeVariables actions to the list overload,
 * which getPurchasedGoodsQuantity also calls directly.
 */
namespace taltedex.logic {

    using System.Collections.Generic;
    using Application;
    using EditorEvents;
    using ni.game.based;
    using ni.game.logic;
    using ni.game.logic.actions;
    using ni.game.logic.features;
    using ni.utils;
    using ni.utils.calc;
    using ni.utils.math;
    using ni.utils.str;

    public static class TaltedexLogicHelper {

        /// <summary>
        /// A null or empty gameplayMode falls back to Game2.GetCurrentModeName(), so mode "X" gives
        /// the key "X_GLOBAL_FAITH_IN_GODS". setFaithInGodsAmount builds the same key, so the two
        /// must stay in step.
        /// </summary>
        public static int getFaithInGodsAmount(string gameplayMode = null) {
            if (!string.IsNullOrEmpty(gameplayMode))
                return Game2.Persistence.a(gameplayMode + "_GLOBAL_FAITH_IN_GODS");
            else
                return Game2.Persistence.a(Game2.GetCurrentModeName() + "_GLOBAL_FAITH_IN_GODS");
        }

        public static void setFaithInGodsAmount(int value, string gameplayMode = null) {
            if (!string.IsNullOrEmpty(gameplayMode))
                Game2.Persistence.A(gameplayMode + "_GLOBAL_FAITH_IN_GODS", value);
            else
                Game2.Persistence.A(Game2.GetCurrentModeName() + "_GLOBAL_FAITH_IN_GODS", value);
        }

        /// <summary>
        /// The key is the current mode name, then "_EGGS_COUNT_ON_LVL_", then levelNum, so level 4
        /// ends in "_EGGS_COUNT_ON_LVL_4". Unlike the faith helpers, there is no way to pass
        /// another mode.
        /// </summary>
        public static int getMaxCollectedEggsCount(int levelNum) {
            return Game2.Persistence.a(Game2.GetCurrentModeName() + "_EGGS_COUNT_ON_LVL_" + levelNum);
        }

        /// <summary>
        /// Returns null when the descriptor has no such feature; otherwise defers to the list
        /// overload with the same optional name filter.
        /// </summary>
        public static CalcVarBase getFirstChangedVariable(GameObjectDescriptor gameObjectDescriptor, Str feature, Str varName = null) {
            var f = gameObjectDescriptor.getFeature(feature);
            if (f != null) {
                return getFirstChangedVariable(f.getActionsByType(SystemStrings.str_changeVariables), varName);
            }
            return null;
        }

        /// <summary>
        /// Thresholds are checked from strictest to loosest with strict less-than. If the 3-star
        /// time is 60 and the 2-star time is 90, a time of 59 gives 3, a time of 60 gives 2, and a
        /// time at or above the 1-star time gives 0.
        /// </summary>
        public static int getLevelStarsAmount(int levelTime, LevelObject levelObject) {
            int starsAmount = 0;
            if (levelTime < levelObject.getLevel3StarsTime()) {
                starsAmount = 3;
            }
            else if (levelTime < levelObject.getLevel2StarsTime()) {
                starsAmount = 2;
            }
            else if (levelTime < levelObject.getLevel1StarsTime()) {
                starsAmount = 1;
            }
            return starsAmount;
        }

        /// <summary>
        /// Scans actions in list order and returns the first variable, in the first changeVariables
        /// action, whose name matches varName. A null varName matches any variable, so the very
        /// first one is returned. Actions typed changeVariables that are not ChangeVariablesAction
        /// instances are skipped, and a null list or no match returns null.
        /// </summary>
        public static CalcVarBase getFirstChangedVariable(System.Collections.Generic.List<ActionBase> actions, Str varName = null) {
            if (actions != null) {
                for (int i = 0; i < actions.Count; i++) {
                    if (actions[i].getType() == SystemStrings.str_changeVariables) {
                        var action = actions[i] as ChangeVariablesAction;
                        if (action != null) {
                            var list = action.getVariables();
                            for (int j = 0; j < list.Count; j++) {
                                var cvb = list[j];
                                if (varName == null || cvb.getName() == varName) {
                                    return cvb;
                                }
                            }
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Reads the first changed variable of the returned-to-base feature as an int; a null
        /// feature at either step or no variable yields 0.
        /// </summary>
        public static int getPurchasedGoodsQuantity(ActorWorkFeature actorWorkFeature) {
            if (actorWorkFeature != null) {
                var returnedToBaseFeature = actorWorkFeature.getReturnedToBaseFeature();
                if (returnedToBaseFeature != null) {
                    var el = getFirstChangedVariable(returnedToBaseFeature.getActionsByType(SystemStrings.str_changeVariables));
                    if (el != null) {
                        return el.getValue().asInt();
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// The object stored under arrivedActorsCount must be a boxed int for this cast to succeed.
        /// </summary>
        public static int getWorkersAmountInBuilding(GameEntity entity) {
            return (int)entity.getObjectFromBlackboard(TaltedexStrings.str_arrivedActorsCount);
        }

        /// <summary>
        /// Only entities whose descriptor role type is building are parsed; anything else,
        /// including a missing descriptor, counts as level 0.
        /// </summary>
        public static int getUpgradeLevel(GameEntity entity) {
            var goDescriptor = EntityUtils.getGameObjectDescriptor(entity);
            if (goDescriptor != null && goDescriptor.getRoleType() == TaltedexStrings.str_building) {
                return getUpgradeLevel(goDescriptor.getRole());
            }

            return 0;
        }

        /// <summary>
        /// Matches a trailing "_N" or an inner "_N_" segment, checking 1 before 2 before 3. So
        /// "mill_2" gives 2, a role containing both "_1_" and "_3" gives 1, and a role with no
        /// match gives 0.
        /// </summary>
        public static int getUpgradeLevel(Str role) {
            if (role.String.EndsWith("_1") || role.String.Contains("_1_")) return 1;
            if (role.String.EndsWith("_2") || role.String.Contains("_2_")) return 2;
            if (role.String.EndsWith("_3") || role.String.Contains("_3_")) return 3;
            return 0;
        }
    }
}
