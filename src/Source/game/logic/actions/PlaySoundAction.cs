/*
 * Starts or stops sounds tied to an entity. loadFromJson decides between play and stop and reads
 * the path, label, count, delay and limit. process can build the path from the entity's display
 * name, then calls processAudioSource or stopAudioSource. Looping sounds are kept in the entity's
 * work-state variables under the label, so a stop action with the same label can find them.
 * Counted sounds play once and repeat through a scheduled job that is cancelled when the level
 * object is destroyed.
 */
using ni.events;
using ni.game.based;
using ni.game.gameresources.events;
using ni.game.logic.features;
using ni.game.logic.workqueue;
using ni.serialization;
using ni.utils;
using ni.utils.math;
using ni.utils.str;
using System;
using System.Collections.Generic;
using Gameplay;
using UnityEngine;

namespace ni.game.logic.actions
{
    public class PlaySoundAction : ActionBase
    {
        string mySoundPath;

        /// <summary>
        /// When random options exist, each read picks one of them by randomNormal over 0 and the
        /// option count, and mySoundPath is ignored.
        /// </summary>
        public string soundPath
        {
            get
            {
                if (mySoundPathOptions.Size() > 0)
                {
                    int randomNum = NIMathUtils.randomNormal(0, mySoundPathOptions.Size());
                    return mySoundPathOptions.Get(randomNum);
                }
                else
                {
                    return mySoundPath;
                }
            }
            set => mySoundPath = value;
        }

        public Str mySoundLabel;

        /// <summary>
        /// Number of plays. A value of 0 or less means loop until stopped.
        /// </summary>
        public int mySoundCount = 1;
        public int mySoundDelayBetweenSounds = 0;

        /// <summary>
        /// Passed to PlaySound for looping sounds. The default is -1.
        /// </summary>
        public int sameCountLimit = -1;

        public bool mySoundDuringAction;

        readonly App.Trees.IndexedList<string> mySoundPathOptions = new App.Trees.IndexedList<string>(8);

        bool isPlaySound = true;

        string generateMeshKey;

        /// <summary>
        /// The copy reads soundPath, so when random options exist it receives one chosen path
        /// rather than the option list.
        /// </summary>
        public override ActionBase createInstance() => new PlaySoundAction()
        {
            soundPath = soundPath,
            mySoundLabel = mySoundLabel,
            mySoundDelayBetweenSounds = mySoundDelayBetweenSounds,
            mySoundCount = mySoundCount,
            mySoundDuringAction = mySoundDuringAction
        };

        public override void loadFromJson(JsonSerializer actionJson)
        {
            base.loadFromJson(actionJson);
            string action = actionJson.getString("action", "");
            // Any action value other than "playSound" makes this a stop action.
            if (action == "playSound")
            {
                isPlaySound = true;
            }
            else
            {
                isPlaySound = false;
            }
            mySoundLabel = actionJson.getStr("soundLabel", Str.create("loopSound"));
            mySoundPath = actionJson.getString("playSound", "");

            JsonSerializer.Array randomSoundPathArray = actionJson.getArray("randomSoundPathOptions");

            if (randomSoundPathArray != null)
            {
                for (int i = 0; i < randomSoundPathArray.size(); i++)
                {
                    JsonSerializer opt = randomSoundPathArray.getItem(i);
                    mySoundPathOptions.Add(opt.getString("playSound", ""));
                }
            }

            mySoundDelayBetweenSounds = actionJson.getInt("soundDelayBetween", 0);
            mySoundCount = actionJson.getInt("soundCount", 1);
            sameCountLimit = actionJson.getInt("sameCountLimit", -1);
            mySoundDuringAction = actionJson.getBool("soundDuringAction", false);
            generateMeshKey = actionJson.getString("meshKeyWithString", "");
        }

        public override void process(FeatureBase feature, EditorEvents.GameEntity entity, Callbacks.Callback complete)
        {
            base.process(feature, entity, complete);
            
            // The generated path is the display name plus the suffix, so name "mill" and suffix
            // "_work" give "mill_work". It is written to this instance before the conditions are
            // checked.
            if (!string.IsNullOrEmpty(generateMeshKey))
            {
                Gameplay.NameComponent s = entity.GetComponent<Gameplay.NameComponent>(Gameplay.NameComponent.TypeId);
                soundPath = s.DisplayName() + generateMeshKey;
            }
            if (checkAllConditions(entity))
            {
                if (isPlaySound)
                {
                    processAudioSource(entity, soundPath, mySoundCount, mySoundDelayBetweenSounds, mySoundLabel, sameCountLimit);
                }
                else
                {
                    stopAudioSource(entity, mySoundLabel);
                }
            }

            complete();
        }

        public static void stopAudioSource(Game.EntityHandle entity, Str soundLabel)
        {
            // Stops only when the variable under the label holds an AudioSource. The variable
            // itself is left in place.
            if (entity.GetComponent<Gameplay.WorkStateComponent>(Gameplay.WorkStateComponent.TypeId).Vars.Get(soundLabel) is AudioSource source && source != null)
            {
                Application.Game2.GameRegistry.StopSound(source);
            }
        }

        public static void processAudioSource(Game.EntityHandle entity, string soundPath, int count, int delayBetweenSounds, Str soundLabel, int sameCountLimit = -1)
        {
            Gameplay.WorkStateComponent component = entity.GetComponent<Gameplay.WorkStateComponent>(Gameplay.WorkStateComponent.TypeId);
            // Any sound already stored under the label is stopped first, so at most one loop plays
            // per label.
            if (count <= 0)  //loop sound
            {
                if (component.Vars.Get(soundLabel) is AudioSource source && source != null)
                {
                    Application.Game2.GameRegistry.StopSound(source);
                }
                AudioSource audioSource = Application.Game2.GameRegistry.PlaySound(soundPath, true, sameCountLimit);
                
                if (audioSource == null)  //sound is muted
                {
                    // Clearing the label means a later stop action finds nothing to stop.
                    component.Vars.Remove(soundLabel);
                }
                else
                {
                    component.Vars.Set(soundLabel, audioSource);
                }



                return;
            }

            // The first play uses a fixed limit of 3 and also supplies the clip length. A missing
            // source or clip ends the call, with no repeats.
            AudioSource testSource = Application.Game2.GameRegistry.PlaySound(soundPath, false, 3);
            if (testSource == null) return;
            if (testSource.clip == null) return;

            float lenght = testSource.clip.length;
            if (count > 1)
            {
                // The job is scheduled with a repeat count of count - 1, at an interval of the
                // clip length in milliseconds plus the delay. For example, a 1.5 s clip with a 200
                // ms delay gives 1700.
                var job = Application.Game2.UpdateLoop.Schedule((int)(lenght * 1000 + delayBetweenSounds), delegate
                {        
                    Application.Game2.GameRegistry.PlaySound(soundPath, false, 8, sourceDeadEvent: false);
                }, "soundRepeater", true, count - 1);

                // The repeat job is cancelled when the level object is destroyed.
                LevelObject.getLevelObject().addDestroyHandler(new HookHandler(delegate { Application.Game2.UpdateLoop.Cancel(job); }));
            }
        }
    }
}
