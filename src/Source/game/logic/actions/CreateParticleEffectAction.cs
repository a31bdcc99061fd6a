/*
 * Spawns a particle-effect prefab at a named dot on the entity and can destroy it after a set
 * lifetime. loadFromJson reads the name, prefab path, dot and lifetime. process finds the dot
 * position, builds and starts the effect, schedules its removal, and then completes at once.
 */
using ni.game.based;
using ni.game.logic.features;
using ni.serialization;
using ni.utils;
using ni.utils.str;
using System;
using UnityEngine;

namespace ni.game.logic.actions
{
    public class CreateParticleEffectAction : ActionBase
    {
        /// <summary>
        /// Default dot name, used when the JSON has no "dot" key.
        /// </summary>
        private static readonly Str effectDot = Str.create("effect");
        String myName;
        Str myPrefabPath;
        Str myDotName;
        int myLifeTime;

        public override ActionBase createInstance() => new CreateParticleEffectAction();

        public override void loadFromJson(JsonSerializer actionJson)
        {
            base.loadFromJson(actionJson);

            myName = actionJson.getString("name","");
            myPrefabPath = actionJson.getStr("prefabPath", Str.create("Prefabs/buildingFirework"));
            myDotName = actionJson.getStr("dot", effectDot);
            myLifeTime = actionJson.getInt("lifeTime", 0);
        }

        public override void process(FeatureBase feature, EditorEvents.GameEntity entity, Callbacks.Callback complete)
        {
            base.process(feature, entity, complete);

            if (checkAllConditions(entity) == false) { complete(); return; }

			Vector3 dot = Gameplay.DotManager.GetDotPosition(entity, myDotName);

			// The object is created before the name is checked. Only the "firework" case loads the
			// prefab, parks the object, places it and starts its particle system.
			PrefabObject myEffect = BaseObject.createObject<PrefabObject>(null);

			switch (myName)
			{
				case "firework":
					myEffect.setFromResource(myPrefabPath);
					Application.Game2.ParkObject(myEffect);
					// Only x and y come from the dot. Depth is fixed at 510 whatever the dot's own
					// z.
					myEffect.transform.localPosition = new Vector3(dot.x, dot.y, 510f);
					ParticleSystem pScontrol = myEffect.getPrefabInstance().GetComponent<ParticleSystem>();
					myEffect.setActive(true);
					pScontrol.Play();

                    break;
			}
            

            // A lifetime of 0 means the effect is never destroyed here. Any other value destroys
            // it that much later on the update loop. complete() does not wait for either.
            if (myLifeTime != 0)
            {
                Application.Game2.UpdateLoop.Schedule(myLifeTime, delegate
                {
                    myEffect.destroy();
                }, "deletingPrefub");
            }

            complete();        
        }

    }
}
