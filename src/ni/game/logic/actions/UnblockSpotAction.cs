/*
 * Releases the spots an entity has blocked. The list of SpotNodes stored under str_blockedSpot in
 * its WorkStateComponent vars is removed, then the entity is taken off each node as a blocker.
 */
using App.Trees;
using Callbacks;
using EditorEvents;
using Gameplay;
using ni.game.logic.features;
using ni.game.spots;
using ni.utils;

namespace ni.game.logic.actions
{
    /// <summary>
    /// "unblockSpot": frees the spots the entity blocks (those EELevelObject.blockSpotsForEntity recorded in its
    /// Vars[blockedSpot]), so paths may go through them again.
    /// </summary>
    public class UnblockSpotAction : ActionBase
    {
        public override ActionBase createInstance()
        {
            return new UnblockSpotAction();
        }

        public override void process(FeatureBase feature, GameEntity entity, Callback complete)
        {
            base.process(feature, entity, complete);
            if (!EntityUtils.isEntityValid(entity))
            {
                complete();
                return;
            }
            if (checkAllConditions(entity))
            {
                WorkStateComponent workState = entity.get<WorkStateComponent>(WorkStateComponent.TypeId);
                // A missing component, a missing entry or a value of another type all give null,
                // and nothing is unblocked.
                IndexedList<SpotNode> blockedSpots = workState == null ? null : workState.Vars.get(SystemStrings.str_blockedSpot) as IndexedList<SpotNode>;
                if (blockedSpots != null)
                {
                    // The entry is removed first, so a second run finds nothing and does not
                    // release the spots again.
                    workState.Vars.remove(SystemStrings.str_blockedSpot);
                    for (int i = 0; i < blockedSpots.size(); i++)
                    {
                        blockedSpots.get(i).removeBlocker(entity);
                    }
                }
            }
            complete();
        }
    }
}
