/*
 * Sends every living character of the inherited role toward the acting entity. It reuses
 * SendCharacter's loading of role, dot and arrival actions and its per-character sendCharacter
 * step. Only process differs: it loops over all matches instead of stopping at the first.
 */
using System.Collections.Generic;
using Application;
using Callbacks;
using EditorEvents;
using ni.game.logic.features;
using ni.utils;

namespace ni.game.logic.actions
{
    /// <summary>
    /// "sendAllCharacters": like sendCharacter, for every character with the role "role".
    /// </summary>
    public class SendAllCharacters : SendCharacter
    {
        public override ActionBase createInstance()
        {
            return new SendAllCharacters();
        }

        public override void process(FeatureBase feature, GameEntity entity, Callback complete)
        {
            if (!EntityUtils.isEntityValid(entity))
            {
                complete();
                return;
            }
            if (checkAllConditions(entity))
            {
                List<GameEntity> characters = Game2.Descriptors.getEntitiesWithRole(myRole);
                if (characters != null)
                {
                    // a copy: sending may change the role lists
                    List<GameEntity> toSend = new List<GameEntity>(characters);
                    for (int i = 0; i < toSend.Count; i++)
                    {
                        // Dead characters in the copied list are skipped, so only living ones are
                        // sent. Each one gets its own arrival callback on its SpotPath.
                        if (toSend[i].isAlive())
                        {
                            sendCharacter(feature, toSend[i], entity);
                        }
                    }
                }
            }
            complete();
        }
    }
}
